using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.ProfitSplit;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Infrastructure;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Utilities;
using RSAPIService = VALNEVIK.Huxley.Services.API.EntityServices.ISAPIAccountService;
using IAccountsService = VALNEVIK.Huxley.Presentation.API.IPresentationAccountsService;
using RSAPIAccountBalanceService = VALNEVIK.Huxley.Services.API.EntityServices.ISAPIAccountBalanceService;
using RSAPIAccountRegisterService = VALNEVIK.Huxley.Services.API.EntityServices.ISAPIAccountRegisterService;
using RuleNSubstitute = VALNEVIK.Huxley.Services.ARLiveBridge.RunNewStack;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	[RegisterProfiledType(typeof(IAccountContainerService), ProductCode.None, ComplianceRegion.None)]
	[EndpointContract(typeof(IAccountContainerService))]
	public class AccountContainerService
		: ObjectContainerBusinessServiceBase<AccountContainer, IAccountContainer>, IAccountContainerService
	{
		private ICompanyPreferencesService _companyPreferencesService;

		/// <summary>
		/// Constuctor for the account container service.
		/// </summary>
		/// <param name="cf"></param>
		public AccountContainerService(ICompanyFile cf)
			: base(cf)
		{
		}

		/// <summary>
		/// Setup the account container cached data
		/// </summary>
		/// <param name="composite"></param>
		protected override void SetupCompositeObject(CompositeObjectBase<AccountContainer> composite)
		{
			base.SetupCompositeObject(composite);
			SetDefaultAccounts(composite);
			SetUserPreferences(composite);
			SetCompanySettings(composite);
			SetCompanyPreferences(composite);
			SetAccountingProperties(composite);
		}

		/// <summary>
		/// Populate the container with an account with associated balance and registers
		/// </summary>
		/// <param name="container"></param>
		/// <param name="id">The account id</param>
		protected override void SetupContainerObjectById(AccountContainer container, int id)
		{
			base.SetupContainerObjectById(container, id);

			// refresh account data
			var acntServ = GetAccountService();
			container.Account = acntServ.GetItemById(id);

			// refresh balance data
			var balServ = GetAccountBalanceService();
			container.AccountBalance = balServ.GetItemByAccountId(id);

			// Find whatever registers we can get and stick them in the container.
			container.AccountRegisters = BuildAccountRegisters(id).ToList();

			// Registers are built from dates one year before the current financial year start, the
			// same base BuildAccountRegisters uses.
			var startOfLastFinancialYear = CompanyFile.AccountingProperties.StartOfFinancialYear.AddYears(-1);
			var convertDate = CompanyFile.AccountingProperties.ConvertDate;

			this.SetupConvertUnlistedValues(container, id, startOfLastFinancialYear, convertDate);

			var profitSplitLogic = new AccountContainerProfitSplit(
				CreateService<IAccountsService>(),
				CreateService<IProfitSplitContainerService>());
			profitSplitLogic.ApplyProfitSplitLogic(container, id);
		}

		private void SetupConvertUnlistedValues(AccountContainer container, int id, DateTime startOfLastFinancialYear, DateTime convertDate)
		{
			// Last month's accounting period finish (depends on what is the "last" fiscal year depending on running period)
			var lastAccountingPeriod = startOfLastFinancialYear.AddMonths(-1);
			// Limit the pre convert month to the last month of accounting period, otherwise no postConvert needed
			var endMonthForPreConvert = DateUtility.Min(convertDate.AddMonths(-1), lastAccountingPeriod);
			// Is the conver date before? Needed to define either pre- or post-convert totals
			var convertDateIsBefore = convertDate <= lastAccountingPeriod;

			// default(DateTime) is 1 Jan 0001, so the pre-convert total starts at the earliest
			// possible year and month.
			var minDateTime = default(DateTime);

			var presentationAccountRegisterService = CreateService<IPresentationAccountRegisterService>();
			container.PreConvertUnlistedValue = presentationAccountRegisterService
				.GetTotalValueBetweenDateRange(id, minDateTime.Year, minDateTime.Month, endMonthForPreConvert.Year, endMonthForPreConvert.Month);

			// PostConvertUnlistedValue is assigned only when conversion falls on or before the
			// last accounting period. Otherwise it keeps whatever value the container already had.
			if (convertDateIsBefore)
			{
				container.PostConvertUnlistedValue = presentationAccountRegisterService
						.GetTotalValueBetweenConversionDateAndDate(id, lastAccountingPeriod.Year, lastAccountingPeriod.Month);
			}
		}

		/// <summary>
		/// Setup the account container object with some blank objects for new containers.
		/// </summary>
		/// <param name="container"></param>
		public override void SetupContainerObjectNewContainer(AccountContainer container)
		{
			base.SetupContainerObjectNewContainer(container);

			// get a new account
			var acntServ = GetAccountService();
			container.Account = acntServ.GetNewItem();


			// get a new balance
			var balServ = GetAccountBalanceService();
			container.AccountBalance = balServ.GetNewItem();

			// create account registers and store it in the container.
			container.AccountRegisters = BuildAccountRegisters(0).ToList();
		}

		/// <summary>
		/// Build 24 months of registers for display.
		/// </summary>
		/// <param name="accountId">Account Id to be associated with the registers (should be 0 if it does not exist)</param>
		/// <returns>A standard start-of-last-financial-year 24-month list of account registers</returns>
		private IEnumerable<IAccountRegister> BuildAccountRegisters(int accountId)
		{
			var m_properties = CreateService<IAccountingPropertiesService>().GetAccountingProperties();
			// Example: a financial year starting 1 Jul 2024 gives keys from Jul 2023 through Jun
			// 2025, which is 24 months.
			var startofLastFiscalYear = m_properties.StartOfFinancialYear.AddYears(-1);
			var endofnextFiscalYear = startofLastFiscalYear.AddYears(2).AddDays(-1);

			var date = startofLastFiscalYear;
			var accountRegisterKeys = new List<AccountRegisterKey>();
			// for each of the next 24 months starting from last Fiscal Year Start
			while (date.CompareTo(startofLastFiscalYear) >= 0
			    && date.CompareTo(endofnextFiscalYear) <= 0)
			{
				var arKey = new AccountRegisterKey(accountId, date.Year, date.Month);
				accountRegisterKeys.Add(arKey);
				date = date.AddMonths(1);
			}

			var servReg = GetAccountRegisterService();
			return servReg.GetItems(accountRegisterKeys);
		}

		protected override void PreValidateContainer(IAccountContainer container)
		{
			if (container.Account != null)
			{
				return;
			}

			const string ContribSvcArgErrMsgAccount = "You must provide an account to process";
			// Processing requires an account. Registers alone are rejected before any saving
			// starts.
			throw new ArgumentException(ContribSvcArgErrMsgAccount, "container");
		}

		protected override IEnumerable<IValidationResult> PerformProcessing(
			IDataContext session,
			Services.API.Validation.IValidationContext context,
			IAccountContainer container,
			bool ignoreWarnings)
		{
			var useNewStack = CanRunNewStack();

			var container1 = container as IAccountContainer;
			if (useNewStack)
			{
				// A null result from the new stack is treated as a failure rather than as an empty
				// result set.
				var result = AccountContainerService.RunInNewStack(CompanyFile, container1, ignoreWarnings);
				if (result == null)
				{
					throw new InvalidOperationException("Account container service returned no value");
				}

				return result.ValidationResults;
			}

			var results = new List<IValidationResult>();

			// save the account first
			results.AddRange(SaveAccount(session, context, container1, ignoreWarnings));
			// save the register second
			results.AddRange(SaveAccountRegisters(session, context, container1, ignoreWarnings));

			// Child accounts are updated only after both saves produce no error, and only when
			// alpha account identifiers are off.
			if (results.All(a => a.Severity != Severity.Error)
				&& !UseAlphaAccountIdentifier)
			{
				// update any children of these registers with the change.
				SetChildrenAccounts(session, container1);
			}

			return results;
		}

		/// <summary>
		/// Delete an account
		/// </summary>
		/// <param name="accountId">Id of the account to delete</param>
		public void DeleteItem(int accountId)
		{
			IEnumerable<IValidationResult> results;
			DeleteCore(new[] { accountId }, out results, false);
		}

		/// <summary>
		/// Delete an account and return the results
		/// </summary>
		/// <param name="accountId">Id of the account to delete</param>
		/// <param name="results">Any validation errors and warnings that were raised</param>
		public bool DeleteItem(int accountId, out IEnumerable<IValidationResult> results)
		{
			DeleteCore(new[] { accountId }, out results, true);
			// Errors never reach here because DeleteCore throws on them. Any warning makes this
			// return false.
			return results.Any(v => v.Severity == Severity.Warning) ? false : true;
		}

		/// <summary>
		/// Delete multiple accounts in one call
		/// </summary>
		/// <param name="accountIds">Ids of accounts to delete (in reverse order)</param>
		/// <param name="results">Any error and warning validation results that occurred</param>
		public void DeleteItems(int[] accountIds, out IEnumerable<IValidationResult> results)
		{
			DeleteCore(accountIds, out results, false);
		}

        /// <summary>
        /// Delete multiple accounts in one call
        /// </summary>
        /// <param name="accountIds">Ids of accounts to delete (in reverse order)</param>
        /// <param name="results">Any error and warning validation results that occurred</param>
        /// <param name="ignoreHeaderAccountDeleteRegisterValuesRule">Ignore Header Account Delete Register Values Rul when deleting Chart of Account.</param>
        public void DeleteItems(int[] accountIds, out IEnumerable<IValidationResult> results, bool ignoreHeaderAccountDeleteRegisterValuesRule)
        {
            DeleteCore(accountIds, out results, false, ignoreHeaderAccountDeleteRegisterValuesRule);
        }

        private void DeleteCore(int[] accountIds, out IEnumerable<IValidationResult> results, bool returnValidationWarnings, bool ignoreHeaderAccountDeleteRegisterValuesRule = false)
		{
			var useNewStack = CanRunNewStack();

			RSAPIService accountService;
			List<IValidationResult> errors;
			if (useNewStack)
			{
				results = this.InvokeBulkDeleteAccountNewStack(CompanyFile, accountIds, returnValidationWarnings, ignoreHeaderAccountDeleteRegisterValuesRule);
			}
			else
			{
				accountService = CreateService<RSAPIService>();
				errors = new List<IValidationResult>();

				accountIds.Reverse().ForEach(
					id =>
						{
							// delete in reverse order so accounts with children get deleted in correct order
							try
							{
								if (returnValidationWarnings)
								{
									IEnumerable<IValidationResult> validationResults;
									accountService.DeleteItem(id, out validationResults);
									errors.Concat(validationResults);
								}
								else
								{
									accountService.DeleteItem(id);
								}
							}
							catch (HuxleyValidationException ex)
							{
								// A validation failure on one id is collected, and deletion
								// continues with the remaining ids.
								ex.ValidationResults.ForEach(
									res => errors.Add(res));
							}
						});

				results = errors;
			}

			// Error-severity results are thrown together in one exception. Warnings reach the
			// caller through results only when there are no errors.
			var list = results.Where(v => v.Severity == Severity.Error).ToList();
			if (list.Any())
			{
				throw new HuxleyValidationException(list);
			}
		}

		/// <summary>
		/// Gets an account container with only the account in it.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public IAccountContainer GetAccountContainerWithAccountInfo(int id)
		{
			var containerWithAccountInfo = new AccountContainer();

			// refresh account data
			var acntServ = GetAccountService();
			containerWithAccountInfo.Account = acntServ.GetItemById(id);

			return containerWithAccountInfo;
		}
		
		/// <summary>
		/// Invoke bulk delete account through a new stack framework
		/// </summary>
		/// <param name="companyFile">Company file being used to work on the account</param>
		/// <param name="accountIds">Ids of accounts to delete (in reverse order)</param>
		/// <returns>The error and warning validation results that occurred.</returns>
		private IEnumerable<IValidationResult> InvokeBulkDeleteAccountNewStack(ICompanyFile companyFile, int[] accountIds, bool returnValidationWarnings, bool ignoreHeaderAccountDeleteRegisterValuesRule)
		{
			// The bulk operation receives the inverse of returnValidationWarnings.
			return RuleNSubstitute.Execute<IEnumerable<IValidationResult>>("InvokeBulkDeleteAccount", new object[]{companyFile, accountIds, !returnValidationWarnings, ignoreHeaderAccountDeleteRegisterValuesRule});
		}

		private bool UseAlphaAccountIdentifier
		{
			get { return CompanyPreferencesService.GetPreferences().UseAlphaAccountIdentifier; }
		}

		private ICompanyPreferencesService CompanyPreferencesService
		{
			get
			{
				// The preferences service is created on first use and then cached for the lifetime
				// of this instance.
				return this._companyPreferencesService ?? (this._companyPreferencesService = this.CompanyFile.Application.CreateService<ICompanyPreferencesService>(this.CompanyFile));
			}
		}

		private RSAPIService GetAccountService()
		{
			return CreateService<RSAPIService>();
		}

		private RSAPIAccountBalanceService GetAccountBalanceService()
		{
			return CreateService<RSAPIAccountBalanceService>();
		}

		private RSAPIAccountRegisterService GetAccountRegisterService()
		{
			return CreateService<RSAPIAccountRegisterService>();
		}

		private IEnumerable<IValidationResult> SaveAccount(IDataContext session, Services.API.Validation.IValidationContext context, IAccountContainer container, bool ignoreWarnings)
		{
			var account = container.Account;
			if (account == null)
			{
				return Enumerable.Empty<IValidationResult>();
			}

			IEnumerable<IValidationResult> validResults = ValidateObject(container.Account, session, context);

			// Errors always stop the save. Warnings stop it unless ignoreWarnings is set. In both
			// cases nothing is updated and the results are returned.
			if (validResults.Any(x => x.Severity == Severity.Error)) return validResults;

			if (!ignoreWarnings)
			{
				if (validResults.Any(x => x.Severity == Severity.Warning)) return validResults;
			}

			IAccount returnedItem;
			// The saved item replaces the one in the container. SaveAccountRegisters reads
			// container.Account.Id from it, which is why the account is saved before the
			// registers.
			validResults = UpdateServiceObject<RSAPIService, IAccount>(account, out returnedItem);

			container.Account = returnedItem;
			// Changes are submitted only after a successful update call.
			session.SubmitChanges();

			return validResults;
		}

		private IEnumerable<IValidationResult> SaveAccountRegisters(IDataContext session, Services.API.Validation.IValidationContext context, IAccountContainer container, bool ignoreWarnings)
		{
			var accountRegisters = container.AccountRegisters;
			if (accountRegisters == null)
			{
				return Enumerable.Empty<IValidationResult>();
			}

			// A null or empty register list returns no results, and new registers are not tied to
			// the account.
			if (!accountRegisters.Any())
			{
				return Enumerable.Empty<IValidationResult>();
			}

			var servReg = GetAccountRegisterService();
			// Month 13 registers are excluded from account assignment and from the update, yet
			// they are still validated below with the rest.
			var newRegisters = accountRegisters.Where(l => l.Month != 13 && l.IsNew);
			servReg.SetAccountOnNewItems(container.Account.Id, newRegisters);

			IEnumerable<IValidationResult> validResults = ValidateList(accountRegisters, session, context);

			if (validResults.Any(x => x.Severity == Severity.Error)) return validResults;

			if (!ignoreWarnings)
			{
				if (validResults.Any(x => x.Severity == Severity.Warning)) return validResults;
			}

			return UpdateServiceObjects(accountRegisters.Where(x => x.Month != 13), servReg);
		}

		private void SetChildrenAccounts(IDataContext session, IAccountContainer container)
		{
			// New or missing accounts have no children to update.
			if (container.Account == null || container.Account.IsNew)
			{
				return;
			}

			var accountService = GetAccountService();
			accountService.SetChildrenOnAccount(session, container.Account.Id);
		}

		public static AccountContainerResult RunInNewStack(ICompanyFile companyFile, IAccountContainer container, bool ignoreWarnings)
		{
			return RuleNSubstitute.Execute<AccountContainerResult>("InvokeAccountProcess", new object[]{companyFile, container, ignoreWarnings});
		}

		private bool CanRunNewStack()
		{
			return true;
		}

		public class AccountContainerResult
		{
			public AccountContainerResult()
			{
				// ValidationResults starts as an empty sequence, so callers get no null unless one
				// is assigned.
				ValidationResults = Enumerable.Empty<IValidationResult>();
			}

			public IEnumerable<IValidationResult> ValidationResults { get; set; }
		}

		class AccountContainerProfitSplit
		{
			private readonly IPresentationAccountsService _accountsService;
			private readonly IProfitSplitContainerService _profitSplitContainerService;
			public AccountContainerProfitSplit(
				IPresentationAccountsService accountsService,
				IProfitSplitContainerService profitSplitContainerService)
			{
				_accountsService = accountsService;
				_profitSplitContainerService = profitSplitContainerService;
			}

			public void ApplyProfitSplitLogic(AccountContainer container, int accountId)
			{
				SetProfitSplitFlagIntoContainer(container, accountId);
				UpdateCurrentBalance(container, accountId);
			}

			private void UpdateCurrentBalance(AccountContainer container, int accountId)
			{
				var accountsList = _accountsService
					.GetAccountsSummary(AccountType.Equity)
					.Cast<IHaveProfitSplit>()
					.ToList();

				// If the account is not among the equity summaries, the balance is left untouched
				// and no reflection lookup runs.
				var currentAccount = accountsList.FirstOrDefault(x => x.AccountRecordId == accountId);
				if (currentAccount == null)
				{
					return;
				}

				// The balance is swapped only when the split call returns true. currentAccount is
				// the same object held in the list passed to the call, so its CurrentBalance is
				// read after any change the call makes to that item.
				if (ApplyProfitSplit(accountsList, _accountsService.CompanyFile))
				{
					var original = container.AccountBalance;
					// Only AccountId, ChangeCtr and CurrentBalance go into the new balance. Any
					// other values on the original are not copied.
					container.AccountBalance = new Huxley.BusinessLayer.Entities.AccountBalance
					{
						AccountId = original.AccountId,
						ChangeCtr = original.ChangeCtr,
						CurrentBalance = currentAccount.CurrentBalance
					};
				}
			}

			private bool ApplyProfitSplit(List<IHaveProfitSplit> list, ICompanyFile companyFile)
			{
				// Type.GetType is called with throwOnError true, so a missing assembly or type
				// throws here. The ServerException below is raised only when the type loads but
				// has no method of that name.
				List<MethodInfo> mis = Type.GetType("VALNEVIK.ARLive.CommonLedger.ProfitSplitExtensions, VALNEVIK.ARLive.CommonLedger.Utility", true)
				.GetMethods()
				.Where(x => x.Name == "ApplyProfitSplit")
				.ToList();

				if (!mis.Any())
				{
					throw new System.Runtime.Remoting.ServerException("ApplyProfitSplit method could not be found");
				}

				// Parameter 0 is not checked. Only the count of 5 and the types of parameters 1 to
				// 4 pick the overload. The match must be a generic method with one type parameter,
				// or MakeGenericMethod below throws.
				var method = mis
					.Select(c => new { c, param = c.GetParameters() })
					.Where(a => a.param.Count() == 5 &&
						a.param[1].ParameterType == typeof(ICompanyFile) &&
						a.param[2].ParameterType == typeof(decimal?) &&
						a.param[3].ParameterType == typeof(DateTime?) &&
						a.param[4].ParameterType == typeof(ProfitSplitOptions))
						.Select(a => a.c)
						.FirstOrDefault();

				if (method == null)
				{
					throw new System.Runtime.Remoting.ServerException("ApplyProfitSplit method match could not be found");
				}

				// Populate the fiscal year, last fiscal month, and the actual and retained earnings balances
				// for use by the profit split calculations.
				var newMethod = method.MakeGenericMethod(typeof(IHaveProfitSplit)).Invoke(
					null, new object[] { list, companyFile, default(decimal?), default(DateTime?), ProfitSplitOptions.None });

				// Invoke returns object, so a boxed bool is required. Any other return type,
				// including null, fails here rather than at the cast.
				if (!(newMethod is bool))
				{
					throw new System.Runtime.Remoting.ServerException("ApplyProfitSplit method expect to return boolean result");
				}

				return (bool)newMethod;
			}

			/// <summary>
			/// Retrieves the allocation status for the given accountId.
			/// </summary>
			/// <param name="container">Container holding account info and ProfitSplitStatus</param>
			/// <param name="accountId">AccountId to get status for</param>
			private void SetProfitSplitFlagIntoContainer(IAccountContainer container, int accountId)
			{
				var profitSplits = _profitSplitContainerService.GetAllProfitSplits();
				var accountingProperties = _profitSplitContainerService.CompanyFile.AccountingProperties;
				// Only the split whose fiscal year and last fiscal month both match the current
				// accounting properties counts as the current allocation.
				var profitSplit = profitSplits.FirstOrDefault(ps => ps.FiscalYear == accountingProperties.CurrentFiscalYear
					&& ps.LastFiscalMonth == accountingProperties.LastFiscalMonth);

				container.ProfitSplitStatus = ProfitSplitStatus.IsNotAllocated;

				if (profitSplit != null && profitSplit.CompanyType != ProfitSplitCompanyType.None)
				{
					// Current earnings is checked before retained earnings, so an account named as
					// both is reported as current earnings.
					if (profitSplit.ProfitSplitAllocations.Any(alloc => alloc.CurrentEarningsAccountRecordId == accountId))
					{
						container.ProfitSplitStatus = ProfitSplitStatus.IsCurrentEarnings;
					}
					else if (profitSplit.ProfitSplitAllocations.Any(alloc => alloc.RetainedEarningsAccountRecordId == accountId))
					{
						container.ProfitSplitStatus = ProfitSplitStatus.IsRetainedEarnings;
					}
				}

				// check for profit split flags that do not apply to the current allocation but have started
				// new allocation(s) in the meantime. 
				if (container.ProfitSplitStatus == ProfitSplitStatus.IsNotAllocated)
				{
					if (profitSplits.Any(ps => ps.ProfitSplitAllocations.Any(alloc => alloc.CurrentEarningsAccountRecordId == accountId)))
					{
						container.ProfitSplitStatus = ProfitSplitStatus.HasNotSnapshotted;
					}
					else if (profitSplits.Any(ps => ps.ProfitSplitAllocations.Any(alloc => alloc.RetainedEarningsAccountRecordId == accountId)))
					{
						container.ProfitSplitStatus = ProfitSplitStatus.HasNotSnapshottedRetainedEarnings;
					}
				}
			}
		}
	}
}
