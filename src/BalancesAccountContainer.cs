/*
 * Loads a set of accounts and their balances into a container, then validates and saves edits to
 * those accounts. Both setup overrides run the base setup first and then
 * SetupBalancesAccountContainer. That method picks balance sheet or detail accounts by the
 * container's conversion-month flag, can narrow them to one id, and attaches only the balances of
 * the chosen accounts. GetBalancesAccountContainer sets that flag and refills the container, so
 * the account choice follows the caller's argument. PerformProcessing validates, updates,
 * recalculates historical opening balances and submits, stopping early on errors.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.DataAccessLayer.Sql;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.API.Configuration;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IBalancesAccountContainerService), ProductCode.AccountRight, ComplianceRegion.Australia)]
    [EndpointContract(typeof(IBalancesAccountContainerService))]
    public class BalancesAccountContainerService : ObjectContainerBusinessServiceBase<BalancesAccountContainer, IBalancesAccountContainer>, IBalancesAccountContainerService
    {
        #region Fields (2)

        private ISAPIAccountService _accountService;
        private ISAPIAccountBalanceService _accountBalanceService;

        #endregion

        #region Constructors (1)

        public BalancesAccountContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        #endregion

        #region Functions (8)

        /// <summary>
        /// With an id, only accounts whose Id matches are loaded, so an unknown id leaves both
        /// lists empty.
        /// </summary>
        protected override void SetupContainerObjectById(BalancesAccountContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);
            SetupBalancesAccountContainer(container, id);
        }

        public override void SetupContainerObjectNewContainer(BalancesAccountContainer container)
        {
            base.SetupContainerObjectNewContainer(container);
            SetupBalancesAccountContainer(container);
        }

        /// <summary>
        /// All reads share one data session, which is disposed when the lookup ends; with no
        /// accountId every account of the chosen kind is loaded.
        /// </summary>
        private void SetupBalancesAccountContainer(BalancesAccountContainer container, int? accountId = null)
        {
            // Fresh lists replace any earlier contents, so the second call made by
            // GetBalancesAccountContainer reloads rather than appending duplicates.
            container.Accounts = new List<IAccount>();
            container.AccountBalances = new List<IAccountBalance>();

            using (IDataSession session = ((ISAPICompanyFile)CompanyFile).GetNewUnitOfWork(false))
            {
                var accounts = container.IsConversionMonthTheStartMonthOfFinancialYear
                               ? AccountService.GetBalanceSheetAccounts(session).ToList()
                               : AccountService.GetDetailAccounts(session).ToList();

                // Filtering happens in memory after the full query: accountId 42 keeps just the
                // account with Id 42, or nothing if none matches.
                var list = accountId != null ? accounts.Where(a => a.Id == accountId).ToList() : accounts;

                container.Accounts.AddRange(list);

                // Balances are queried only when at least one account was kept; otherwise
                // AccountBalances stays empty.
                if (list.Any())
                {
                    var accountBalances = AccountBalanceService.GetAllItems(session).ToList();

                    // The inner join on AccountId keeps only balances of listed accounts. With
                    // accounts 1 and 2 and balances for accounts 1, 1 and 3, both balances for
                    // account 1 are kept and the one for account 3 is dropped.
                    var accountBalanceCollection = accountBalances
                       .Join(list, acctBal => acctBal.AccountId,
                             acct => acct.Id,
                             (acctBal, acct) => acctBal);

                    container.AccountBalances.AddRange(accountBalanceCollection);
                }
            }
        }

        private ISAPIAccountService AccountService
        {
            get
            {
                if (_accountService == null)
                {
                    _accountService = CreateService<ISAPIAccountService>();
                }
                return _accountService;
            }
        }

        private ISAPIAccountBalanceService AccountBalanceService
        {
            get
            {
                if (_accountBalanceService == null)
                {
                    _accountBalanceService = CreateService<ISAPIAccountBalanceService>();
                }
                return _accountBalanceService;
            }
        }

        /// <summary>
        /// Only a null Accounts list is rejected; an empty list passes, and PerformProcessing then
        /// returns no results and saves nothing.
        /// </summary>
        protected override void PreValidateContainer(IBalancesAccountContainer container)
        {
            if (container.Accounts == null)
            {
                throw new ArgumentException("You must provide Accounts list to process", "container");
            }
        }

        /// <summary>
        /// Returns null when no composite or container is found. The flag is stored before the
        /// refill so the setup picks the matching account set.
        /// </summary>
        public ICompositeObject<IBalancesAccountContainer> GetBalancesAccountContainer(IEnumerable<IObjectSetVersion> objectSetVersions, bool isConversionMonthTheStartMonthOfFinancialYear)
        {
            var composite = GetCompositeObject(objectSetVersions);

            if (composite == null) return null;

            var container = composite.ObjectContainer;

            if (container == null) return null;

            container.IsConversionMonthTheStartMonthOfFinancialYear = isConversionMonthTheStartMonthOfFinancialYear;

            SetupBalancesAccountContainer((BalancesAccountContainer)container);

            return composite;
        }

        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IBalancesAccountContainer container, bool ignoreWarnings)
        {
            var results = new List<IValidationResult>();

            var accounts = container.Accounts;

            if (accounts == null || !accounts.Any())
            {
                return Enumerable.Empty<IValidationResult>();
            }

            var result1 = ValidateList(accounts, session, context);
            results.AddRange(result1);
            // Any validation error ends processing before accounts are written.
            if (results.Any(x => x.Severity == Severity.Error)) return results;

            // Warnings also stop processing unless the caller ignores them, so a caller can show
            // them and resubmit with ignoreWarnings set.
            if (!ignoreWarnings)
            {
                if (results.Any(x => x.Severity == Severity.Warning)) return results;
            }

            var result2 = UpdateServiceObjects(accounts, AccountService);
            results.AddRange(result2);
            if (results.Any(x => x.Severity == Severity.Error)) return results;

            // Runs after the account updates so the recalculation sees the updated accounts, and
            // only when no error was reported.
            AccountService.RecalculateHistoricalOpeningBalance(session, accounts);

            session.SubmitChanges();

            return results;
        }

        #endregion
    }
}
