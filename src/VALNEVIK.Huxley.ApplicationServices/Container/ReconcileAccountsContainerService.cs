/*
 * Builds the data a reconciliation screen needs and carries out reconcile, empty-account reconcile
 * and undo requests against the journal. Setup runs the base steps first, then fills in the
 * account, its reconciled total and balance, and, once a statement date is known, the unreconciled
 * journal lines. When the caller sends version details for the list it already holds,
 * IsDeltaRefresh decides whether only the changed transactions need to go back. Supporting
 * services are created on first use and cached for the life of this instance.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.ServiceModel;
    using VALNEVIK.Huxley.API.Configuration;
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Core.Validation;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Enums;
    using VALNEVIK.Huxley.API.Services;
    using VALNEVIK.Huxley.API.Services.Accounting;
    using VALNEVIK.Huxley.API.Services.Core;
    using VALNEVIK.Huxley.API.Services.Entities;
    using VALNEVIK.Huxley.ApplicationServices.Container.API;
    using VALNEVIK.Huxley.ApplicationServices.Core;
    using VALNEVIK.Huxley.BusinessLayer.Entities;
    using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
    using VALNEVIK.Huxley.Presentation.API;
    using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
    using VALNEVIK.Huxley.Services.API.EntityServices;
    using VALNEVIK.Huxley.Services.API.Journal;
    using VALNEVIK.Huxley.ServiceModel;
    using VALNEVIK.Huxley.Utilities.General;

    [RegisterProfiledType(typeof(IReconcileAccountsContainerService), ProductCode.Core,
        ComplianceRegion.Australia)]
    [EndpointContract(typeof(IReconcileAccountsContainerService))]
    public class ReconcileAccountsContainerService : ObjectContainerBusinessServiceBase<ReconcileAccountsContainer, IReconcileAccountsContainer>,
                                                     IReconcileAccountsContainerService
    {
        #region Services

        /// <summary>
        /// Cached service instances. Each stays null until its Get...Service accessor below first
        /// creates it through CreateService.
        /// </summary>
        private ISAPIJournalService _journalService;
        private ISAPIAccountService _accountService;
        private IAccountBalanceService _accountBalanceService;
        private IPresentationService _presentationService;

        #endregion

        /// <summary>Public Constructor</summary>
        public ReconcileAccountsContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        #region Container Setup

        /// <summary>
        /// Base setup runs first, so the composite exists before the defaults, user preferences and
        /// AccountStatement lookup values are added to it.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<ReconcileAccountsContainer> composite)
        {
            base.SetupCompositeObject(composite);

            // Setup auxilliary information
            this.SetDefaultAccounts(composite);
            this.SetUserPreferences(composite);
            this.SetLookupValues(composite, SetType.AccountStatement);
        }

        protected override void SetupContainerObjectById(ReconcileAccountsContainer container, int accountId)
        {
            base.SetupContainerObjectById(container, accountId);

            // Setup reconcile account information
            this.SetupReconcileAccountsData(container, new ReconcileAccountsFilterDTO(accountId));
        }

        /// <summary>
        /// A new container gets a blank account from the account service and a reconciled total of
        /// zero. No journal lines are loaded.
        /// </summary>
        public override void SetupContainerObjectNewContainer(ReconcileAccountsContainer container)
        {
            base.SetupContainerObjectNewContainer(container);

            // Setup reconcile account information
            container.Account = GetAccountService().GetNewItem();
            container.ReconcileTotal = 0;
        }

        #endregion

        /// <summary>
        /// Returns null when no composite is found for the given object set versions, or when its
        /// container is not a ReconcileAccountsContainer. Otherwise the container is refilled from
        /// the caller's filter before it is returned.
        /// </summary>
        public ICompositeObject<IReconcileAccountsContainer> GetReconcileAccountsContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions, IReconcileAccountsFilter uiFilter)
        {
            ICompositeObject<IReconcileAccountsContainer> composite = this.GetCompositeObject(objectSetVersions);

            if (composite == null)
            {
                return null;
            }

            if (!(composite.ObjectContainer is ReconcileAccountsContainer container))
            {
                return null;
            }

            //Setup reconcile account information
            this.SetupReconcileAccountsData(container, uiFilter);

            return composite;
        }

        /// <summary>Setup the containers data.</summary>
        private void SetupReconcileAccountsData(ReconcileAccountsContainer container,
            IReconcileAccountsFilter recAcctsFilter)
        {
            // Without an account id there is nothing to look up, so the container is left as the
            // earlier setup steps produced it.
            if (!recAcctsFilter.AccountId.HasValue)
            {
                return;
            }

            IAccount account = this.GetAccountService().GetItemById(recAcctsFilter.AccountId.Value);
            // An unknown account id resets the container to an empty account, a zero total and an
            // empty line list. AccountBalance and BankStatementDate are not changed on this path.
            if (account == null)
            {
                container.Account = new Account();
                container.ReconcileTotal = 0;
                container.ReconcileAccountSummaryList = new List<IReconcileTransactionJournalLineSummary>();
                return;
            }
            container.Account = account;
            container.ReconcileTotal = this.GetAccountService().GetReconciledTotal(recAcctsFilter.AccountId.Value);
            container.AccountBalance = this.GetAccountBalanceService().GetItemByAccountId(recAcctsFilter.AccountId.Value);

            container.BankStatementDate = recAcctsFilter.StatementDate;

            // Get the information based on the date passed
            if (recAcctsFilter.StatementDate.HasValue)
            {
                // Unreconciled lines are fetched only when a statement date is given. Without one,
                // ReconcileAccountSummaryList keeps whatever it already held.
                var unreconciledLines =
                    this.GetPresentationService().GetUnreconciledJournalTransactions(recAcctsFilter).ToList();

                container.IsDeltaListRefresh = false;

                // Check if we have valid DeltaRefresh data
                if (recAcctsFilter.DeltaRefreshVersionInfo != null
                    && recAcctsFilter.DeltaRefreshVersionInfo.IsValid()
                    && unreconciledLines.Any())
                {
                    // Counts lines whose id is above the highest id the caller already holds and
                    // whose parent has no GroupId. This is the added count that IsDeltaRefresh
                    // weighs against the row totals.
                    var newParentCount = unreconciledLines.Count(x =>
                        x.JournalLineId > recAcctsFilter.DeltaRefreshVersionInfo.MaxRecordId &&
                        x.JournalParent.GroupId == null);

                    // The current highest change counter and row count are compared with the
                    // caller's saved MaxVersion and RowCount.
                    ulong blMaxVersion = unreconciledLines.Max(x => x.JournalLineChangeCtr.ToUlong());
                    var blRowCount = unreconciledLines.Count();

                    container.IsDeltaListRefresh = this.IsDeltaRefresh(recAcctsFilter.DeltaRefreshVersionInfo,
                        blMaxVersion, blRowCount, newParentCount);
                }

                if (container.IsDeltaListRefresh)
                {
                    // Finds each transaction with at least one line changed since the caller's
                    // MaxVersion, then takes every unreconciled line of those transactions, so a
                    // transaction is always sent whole. For example, if one of the three lines of
                    // transaction 7 changed, all three lines of transaction 7 are in the delta.
                    var changedParentIds =
                        unreconciledLines
                            .Where(jt => jt.JournalLineChangeCtr.ToUlong() > recAcctsFilter.DeltaRefreshVersionInfo.MaxVersion)
                            .Select(l => l.JournalParent.JournalTransactionId).Distinct();

                    var delta =
                        unreconciledLines
                            .Where(unreconciledLine =>
                                changedParentIds.Contains(unreconciledLine.JournalParent.JournalTransactionId));
                    container.ReconcileAccountSummaryList = delta.ToList();
                }
                else
                {
                    container.ReconcileAccountSummaryList = unreconciledLines;
                }
            }
        }

        /// <summary>
        /// A delta is allowed only when the saved state is valid, the lists are not both empty, no
        /// version has gone backwards, no rows have been lost, and the added lines account exactly
        /// for the change in row count. For example, the caller had 10 rows at MaxVersion 50 and
        /// there are now 12 rows at 55 with 2 added: 10 + 2 - 12 = 0, so a delta is used. With 11
        /// rows and 2 added the result is 1, which forces a full refresh.
        /// </summary>
        public bool IsDeltaRefresh(DeltaRefreshVersion uiDeltaRefreshInfo, ulong blMaxVersion, int blRowCount, int blAddedCount)
        {
            if (uiDeltaRefreshInfo == null || !uiDeltaRefreshInfo.IsValid())
            {
                return false;
            }

            if (uiDeltaRefreshInfo.RowCount == 0 && blRowCount == 0)
            {
                return false;
            }

            if (uiDeltaRefreshInfo.MaxVersion > blMaxVersion)
            {
                return false;
            }

            if (uiDeltaRefreshInfo.RowCount > blRowCount)
            {
                return false;
            }

            // Any nonzero result means the change in row count is not explained by the added lines
            // alone.
            if (uiDeltaRefreshInfo.RowCount  + blAddedCount - blRowCount != 0)
            {
                return false;
            }

            return true;
        }

        #region Container Services

        private ISAPIJournalService GetJournalService()
        {
            // Each accessor creates its service on the first call and reuses the cached instance
            // after that.
            return this._journalService ?? (this._journalService = this.CreateService<ISAPIJournalService>());
        }

        private ISAPIAccountService GetAccountService()
        {
            return _accountService ?? (_accountService = this.CreateService<ISAPIAccountService>());
        }

        private IAccountBalanceService GetAccountBalanceService()
        {
            return this._accountBalanceService ?? (this._accountBalanceService = this.CreateService<IAccountBalanceService>());
        }

        private IPresentationService GetPresentationService()
        {
            return this._presentationService ?? (this._presentationService = this.CreateService<IPresentationService>());
        }

        #endregion

        #region Validation Methods

        protected override void PreValidateContainer(IReconcileAccountsContainer container)
        {
            // A null container is rejected before any processing with an ArgumentException that
            // names the container parameter.
            if (container == null)
            {
                throw new ArgumentException("You must provide Reconcile statement to process", "container");
            }
        }

        #endregion

        #region Process Methods

        /// <summary>
        /// Each summary line is reduced to its parent transaction id and line id, and the journal
        /// service then reconciles them as of the statement date. Without a statement date nothing
        /// is reconciled and false is returned.
        /// </summary>
        public bool Reconcile(IEnumerable<IReconcileTransactionJournalLineSummary> journalLine, DateTime? statementDate)
        {
            if (statementDate.HasValue)
            {
                this.GetJournalService()
                    .Reconcile(
                        journalLine.Select(
                            line => new JournalTransactionLineSummary(line.JournalParent.JournalTransactionId, line.JournalLineId))
                            .Cast<IJournalTransactionLineSummary>()
                            .ToList(), statementDate.Value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works like the overload above but validates the statement date first. Any Failure result
        /// returns false, and Warning results also return false unless ignoreWarnings is set.
        /// Results reach the caller through results, which stays an empty list when no statement
        /// date is given.
        /// </summary>
        public bool Reconcile(IEnumerable<IReconcileTransactionJournalLineSummary> journalLine, DateTime? statementDate, out IEnumerable<IValidationResult> results, bool ignoreWarnings)
        {
            results = new List<IValidationResult>();
            if (statementDate.HasValue)
            {
                // Validation uses a newly created IJournalService, separate from the cached
                // ISAPIJournalService that performs the reconcile.
                this.CreateService<IJournalService>().ValidateReconcile(statementDate.Value, ref results);
                if (results.Any(v => v.Severity == Severity.Failure))
                {
                    return false;
                }
                if (results.Any(v => v.Severity == Severity.Warning)
                    && !ignoreWarnings)
                {
                    return false;
                }

                this.GetJournalService()
                    .Reconcile(
                        journalLine.Select(
                            line => new JournalTransactionLineSummary(line.JournalParent.JournalTransactionId, line.JournalLineId))
                            .Cast<IJournalTransactionLineSummary>()
                            .ToList(), statementDate.Value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// This method and the one below act only when a statement date is given. They pass the id
        /// and date to the journal service and return true; otherwise they do nothing and return
        /// false.
        /// </summary>
        public bool ReconcileEmptyAccount(int id, DateTime? statementDate)
        {
            if (statementDate.HasValue)
            {
                this.GetJournalService().ReconcileEmptyAccount(id, statementDate.Value);
                return true;
            }
            return false;
        }

        public bool UndoReconciliation(int id, DateTime? statementDate)
        {
            if (statementDate.HasValue)
            {
                this.GetJournalService().UndoReconciliation(id, statementDate.Value);
                return true;
            }
            return false;
        }

        #endregion
    }
}
