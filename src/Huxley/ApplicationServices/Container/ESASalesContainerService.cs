/*
 * Builds and saves the ESA sales and purchase container. SetupCompositeObject fills the composite
 * with preferences, company settings, default accounts, remittance method lookups and validation
 * rules. GetEsaSalesContainerObject and GetEsaPurchaseContainerObject then take that composite and
 * add one side's data: a register summary sorted by card name, date and event id, the total and
 * linked control account balances, and the matching cards. On save, PerformProcessing writes
 * company preferences, user preferences, company settings and default accounts in that order, and
 * stops at the first step whose results block the save. Each helper service is created on first
 * use and reused afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Presentation.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	/// <summary>
	/// Provides business service operations for the information that is required for sales and purchases, including default accounts, cards, register summaries and balances
	/// </summary>
	[EndpointContract(typeof(IESASalesContainerService))]
	[RegisterProfiledType(typeof(IESASalesContainerService), VALNEVIK.Huxley.API.Configuration.ProductCode.Huxley, VALNEVIK.Huxley.API.Configuration.ComplianceRegion.Esa)]
	public class ESASalesContainerService : ObjectContainerBusinessServiceBase<ESASalesContainer, IESASalesContainer>, IESASalesContainerService
	{
		/// <summary>
		/// These start null and are filled lazily by the accessors below.
		/// </summary>
		private IPresentationSalesService _presentationSalesService;
		private ISAPIAccountService _accountService;
		private IPresentationPurchasesService _presentationPurchaseService;
		private ICompanyPreferencesService _companyPreferencesService;
		private IUserPreferencesService _userPreferencesService;
		private ISAPICompanySettingsService _companySettingsService;
		private IPresentationCardFileService _cardPresentationService;
		private IPresentationLookupService _presentationLookupService;
		private IDefaultAccountSettingsService _defaultAccountSettingsService;

		/// <summary>
		/// Initialises a new instance of the <see cref="ESASalesContainerService" /> class.
		/// </summary>
		/// <param name="cf">The company file.</param>
		public ESASalesContainerService(ICompanyFile cf)
			: base(cf)
		{ }


		/// <summary>
		/// Runs the base setup first, then the base helpers that load preferences, settings,
		/// default accounts and remittance method lookups. Last, it attaches the validation rules
		/// for company preferences and default account settings to the container.
		/// </summary>
		protected override void SetupCompositeObject(CompositeObjectBase<ESASalesContainer> composite)
		{
			base.SetupCompositeObject(composite);
			SetCompanyPreferences(composite);
			SetUserPreferences(composite);
			SetCompanySettings(composite);
			SetDefaultAccounts(composite);
			SetLookupValues(composite, SetType.RemittanceMethod);

			ESASalesContainer objectContainer = composite.ObjectContainer;

			objectContainer.CompanyPreferenceRules = GetCompanyPreferencesService().GetValidationRules(typeof(ICompanyPreferences));
			objectContainer.DefaultAccountsRules = DefaultAccountSettingsService.GetValidationRules(typeof(IDefaultAccountSetting));
		}

		/// <summary>
		/// Returns null when there is no composite or no container. Otherwise it adds purchase data
		/// to the composite's container and returns that same composite.
		/// </summary>
		public ICompositeObject<IESASalesContainer> GetEsaPurchaseContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions)
		{
			var composite = GetCompositeObject(objectSetVersions);
			if (composite == null)
			{
				return null;
			}

			var esaSalesContainer = composite.ObjectContainer;
			if (esaSalesContainer == null)
			{
				return null;
			}

			// SqlDateTime.MinValue and MaxValue span the full SQL datetime range, so the summary
			// has no date limit. The first argument is passed as null.
			var purchaseRegister = GetPresentationPurchaseService().GetPurchaseInvoiceSummary(null, SqlDateTime.MinValue.Value, SqlDateTime.MaxValue.Value);
			var returnList = GetPresentationPurchaseService().GetPurchaseReturnsSummary();

			esaSalesContainer.DefaultAccountSettingList = GetDefaultAccounts().ToList();

			// Except removes rows that are equal to rows in the returns summary, and it also drops
			// duplicate rows. For example, rows {A, B, R} with returns {R} give {A, B}. The result
			// is sorted and materialised, so the Sum below works on a fixed list.
			esaSalesContainer.PurchaseRegisterSummary = purchaseRegister.Except(returnList).OrderBy(x => x.SupplierName).ThenBy(x => x.DateOccurred).ThenBy(x => x.EventId).ToList();

			// An empty register gives a total of 0.
			esaSalesContainer.SupplierTotalBalance = esaSalesContainer.PurchaseRegisterSummary.Sum(x => x.BalanceDue);
			// Reads the default account list set just above, so that list must be assigned first.
			esaSalesContainer.SupplierLinkedAccountBalance = GetLinkedAccountBalance(esaSalesContainer.DefaultAccountSettingList, DefaultAccountSettingType.TradeCreditorsControlAccount);

			var cards = GetCardPresentationService().GetCardSummary();

			// The card summary holds every card type, and only suppliers are kept here.
			esaSalesContainer.Suppliers = cards.Where((x) => x.Type == CardType.Supplier).ToList();

			return composite;
		}

		/// <summary>
		/// The sales counterpart, returning null in the same cases. Unlike the purchase path, it
		/// removes no returns and takes the customer total from the lookup service.
		/// </summary>
		public ICompositeObject<IESASalesContainer> GetEsaSalesContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions)
		{
			var composite = GetCompositeObject(objectSetVersions);
			if (composite == null)
			{
				return null;
			}

			var esaSalesContainer = composite.ObjectContainer;
			if (esaSalesContainer == null)
			{
				return null;
			}

			// Loaded before the balances because GetLinkedAccountBalance searches this list for
			// the trade debtors control account. The sales register that follows is sorted by
			// customer name, then date, then event id.
			esaSalesContainer.DefaultAccountSettingList = GetDefaultAccounts().ToList();

			//Sales
			esaSalesContainer.SalesRegisterSummary = GetPresentationSalesService().GetSaleInvoiceSummary(null, SqlDateTime.MinValue.Value, SqlDateTime.MaxValue.Value).OrderBy(x => x.CustomerName).ThenBy(x => x.DateOccurred).ThenBy(x => x.EventId).ToList();

			esaSalesContainer.CustomerTotalBalance = GetPresentationLookupService().GetCustomerCardTotalBalance();
			esaSalesContainer.CustomerLinkedAccountBalance = GetLinkedAccountBalance(esaSalesContainer.DefaultAccountSettingList, DefaultAccountSettingType.TradeDebtorsControlAccount);

			var allCards = GetCardPresentationService().GetCardSummary();
			esaSalesContainer.Customers = allCards.Where((x) => x.Type == CardType.Customer).ToList();

			return composite;
		}

		/// <summary>
		/// Takes the first default account setting of the given type and returns its account's
		/// current balance. For example, if the matching setting has AccountId 12, the result is
		/// GetCurrentBalance(12). If no setting matches, or AccountId is null, it returns 0 without
		/// calling the account service.
		/// </summary>
		private decimal GetLinkedAccountBalance(IEnumerable<IDefaultAccountSetting> defaultAccounts, DefaultAccountSettingType settingType)
		{
			var defaultAccountSetting = defaultAccounts.FirstOrDefault(a => a.SettingType == settingType);
			if (defaultAccountSetting != null)
			{
				var accountId = defaultAccountSetting.AccountId;
				if (accountId.HasValue)
				{
					return GetAccountService().GetCurrentBalance(accountId.Value);
				}
			}
			return 0;
		}

		#region Private Methods

		private IPresentationSalesService GetPresentationSalesService()
		{
			return _presentationSalesService ?? (_presentationSalesService = CreateService<IPresentationSalesService>());
		}

		private ISAPIAccountService GetAccountService()
		{
			return _accountService ?? (_accountService = CreateService<ISAPIAccountService>());
		}

		private IPresentationPurchasesService GetPresentationPurchaseService()
		{
			return _presentationPurchaseService ?? (_presentationPurchaseService = CreateService<IPresentationPurchasesService>());
		}

		private ICompanyPreferencesService GetCompanyPreferencesService()
		{
			return _companyPreferencesService ?? (_companyPreferencesService = CreateService<ICompanyPreferencesService>());
		}

		private VALNEVIK.Huxley.API.Services.Core.IUserPreferencesService GetUserPreferencesService()
		{
			return _userPreferencesService ?? (_userPreferencesService = CreateService<IUserPreferencesService>());
		}

		/// <summary>Gets the company settings service.</summary>
		/// <returns>The service instance</returns>
		private ISAPICompanySettingsService GetCompanySettingsService()
		{
			return _companySettingsService ?? (_companySettingsService = CreateService<ISAPICompanySettingsService>());
		}

		private IPresentationCardFileService GetCardPresentationService()
		{
			// Unlike the other accessors, this one creates the service through the company file's
			// application object and passes this company file in, instead of using CreateService.
			return _cardPresentationService ?? (_cardPresentationService = CompanyFile.Application.CreateService<IPresentationCardFileService>(this.CompanyFile));
		}

		/// <summary>Gets the lookup service</summary>
		private IPresentationLookupService GetPresentationLookupService()
		{
			return _presentationLookupService ?? (_presentationLookupService = CreateService<IPresentationLookupService>());
		}


		/// <summary>Gets the Default Account Setting service</summary>
		/// <returns>The service instance</returns>
		private IDefaultAccountSettingsService DefaultAccountSettingsService
		{
			get { return _defaultAccountSettingsService ?? (_defaultAccountSettingsService = CreateService<IDefaultAccountSettingsService>()); }
		}

		private IList<IDefaultAccountSetting> GetDefaultAccounts()
		{
			return DefaultAccountSettingsService.GetDefaultAccounts().ToList();
		}

		/// <summary>
		/// Validates the container's company preferences and saves them only when no result has
		/// Error severity, so warnings are returned after a successful save. A null preferences
		/// object is skipped and yields no results. ignoreWarnings is not read here, because
		/// PerformProcessing applies it.
		/// </summary>
		private IEnumerable<VALNEVIK.Huxley.API.Core.Validation.IValidationResult> SaveChangesCompanyPreference(IESASalesContainer container, bool ignoreWarnings)
		{
			var errors = Enumerable.Empty<VALNEVIK.Huxley.API.Core.Validation.IValidationResult>();

			if (container.CompanyPreferences == null)
			{
				return errors;
			}

			var companyPreferencesService = GetCompanyPreferencesService();
			errors = companyPreferencesService.Validate(container.CompanyPreferences);
			//if we have any errors (severity = Error) then stop the update
			if (errors.Any(x => x.Severity == VALNEVIK.Huxley.API.Core.Validation.Severity.Error))
			{
				return errors;
			}

			companyPreferencesService.SetPreferences(container.CompanyPreferences);

			return errors;
		}

		/// <summary>
		/// Follows the same validate-then-save pattern, applied to user preferences.
		/// </summary>
		private IEnumerable<VALNEVIK.Huxley.API.Core.Validation.IValidationResult> SaveChangesUserPreference(IESASalesContainer container, bool ignoreWarnings)
		{
			var errors = Enumerable.Empty<VALNEVIK.Huxley.API.Core.Validation.IValidationResult>();

			if (container.UserPreferences == null)
			{
				return errors;
			}

			var userPreferencesService = GetUserPreferencesService();
			errors = userPreferencesService.Validate(container.UserPreferences);
			//if we have any errors (severity = Error) then stop the update
			if (errors.Any(x => x.Severity == VALNEVIK.Huxley.API.Core.Validation.Severity.Error))
			{
				return errors;
			}

			userPreferencesService.SetPreferences(container.UserPreferences);

			return errors;
		}

		/// <summary>
		/// Follows the same validate-then-save pattern, applied to company settings through
		/// SetSettings.
		/// </summary>
		private IEnumerable<VALNEVIK.Huxley.API.Core.Validation.IValidationResult> SaveChangesCompanySettings(IESASalesContainer container, bool ignoreWarnings)
		{
			var errors = Enumerable.Empty<VALNEVIK.Huxley.API.Core.Validation.IValidationResult>();

			if (container.CompanySettings == null)
			{
				return errors;
			}

			var companySettingsService = GetCompanySettingsService();
			errors = companySettingsService.Validate(container.CompanySettings);
			//if we have any errors (severity = Error) then stop the update
			if (errors.Any(x => x.Severity == VALNEVIK.Huxley.API.Core.Validation.Severity.Error))
			{
				return errors;
			}

			companySettingsService.SetSettings(container.CompanySettings);

			return errors;
		}

		private IEnumerable<VALNEVIK.Huxley.API.Core.Validation.IValidationResult> SaveChangesDefaultAccounts(IESASalesContainer container)
		{
			var errors = Enumerable.Empty<VALNEVIK.Huxley.API.Core.Validation.IValidationResult>();

			// Settings are validated and saved one at a time. Settings before the first failing
			// one are already updated when its errors are returned. When all pass, only the last
			// setting's results are returned, so warnings from earlier settings are lost.
			if (container.DefaultAccountSettingList.Any())
			{
				foreach (IDefaultAccountSetting account in container.DefaultAccountSettingList)
				{
					errors = DefaultAccountSettingsService.Validate(account);
					//if we have any errors (severity = Error) then stop the update
					if (errors.Any(x => x.Severity == VALNEVIK.Huxley.API.Core.Validation.Severity.Error))
					{
						return errors;
					}

					// UpdateDefaultAccounts takes a list, so each setting is wrapped in a list of
					// one.
					DefaultAccountSettingsService.UpdateDefaultAccounts(new List<IDefaultAccountSetting> { account });
				}
			}
			return errors;
		}
		#endregion



		/// <inheritdoc />
		protected override IEnumerable<VALNEVIK.Huxley.API.Core.Validation.IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IESASalesContainer container, bool ignoreWarnings)
		{
			var emptyResults = Enumerable.Empty<VALNEVIK.Huxley.API.Core.Validation.IValidationResult>();
			var errorResults = SaveChangesCompanyPreference(container, ignoreWarnings);
			// A step blocks the save when any result is an Error, or when ignoreWarnings is false
			// and there is any result at all. For example, if company preferences return one
			// warning and ignoreWarnings is false, that warning is returned and the later steps do
			// not run. Those preferences were already set by SaveChangesCompanyPreference.
			if (errorResults.Any(x => x.Severity == VALNEVIK.Huxley.API.Core.Validation.Severity.Error) || (!ignoreWarnings && errorResults.Any()))
			{
				return errorResults;
			}
			errorResults = SaveChangesUserPreference(container, ignoreWarnings);
			if (errorResults.Any(x => x.Severity == VALNEVIK.Huxley.API.Core.Validation.Severity.Error) || (!ignoreWarnings && errorResults.Any()))
			{
				return errorResults;
			}
			errorResults = SaveChangesCompanySettings(container, ignoreWarnings);
			if (errorResults.Any(x => x.Severity == VALNEVIK.Huxley.API.Core.Validation.Severity.Error) || (!ignoreWarnings && errorResults.Any()))
			{
				return errorResults;
			}
			errorResults = SaveChangesDefaultAccounts(container);
			if (errorResults.Any(x => x.Severity == VALNEVIK.Huxley.API.Core.Validation.Severity.Error) || (!ignoreWarnings && errorResults.Any()))
			{
				return errorResults;
			}
			// When every step passes, an empty sequence is returned, so warnings accepted under
			// ignoreWarnings are not reported.
			return emptyResults;
		}
	}
}
