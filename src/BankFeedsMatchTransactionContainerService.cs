/*
 * Loads bank-feed match candidates for one bank account into a BankFeedsMatchTransactionContainer.
 * It also approves or allocates bank transactions against journal lines, rules, sales, purchases
 * and transfers, either on request or automatically. The read path goes from
 * GetMatchTransactionsByAccountId or GetMatchTransactionsByTransferEvents into
 * SetMatchTransactions, which asks the match service for candidates and then calls
 * SetContainerValues for balances and rules. Auto-approval starts at MatchAndApproveTransactions,
 * which picks a date window, takes a SQL Azure distributed lock when available and calls
 * MatchAndApproveBankFeed; that method filters and de-duplicates candidates, then runs the Auto*
 * methods, each approving items one at a time in its own transaction scope. Allocation and
 * approval calls on SQL Azure connections are serialized across processes by named locks, and the
 * helper services are created lazily and cached per instance.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.BankFeeds;
using SqlServer = VALNEVIK.Huxley.ApplicationServices.BankFeeds.DistributedLock.SqlServer;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.Core.Extensions;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;
using BankFeedApproveJournalLine = VALNEVIK.Huxley.Domain.LLBLGen.DTOs.BankFeedApproveJournalLine;
using MatchBankTransactionWithBusinessEvent
    = VALNEVIK.Huxley.Domain.LLBLGen.DTOs.MatchBankTransactionWithBusinessEvent;

#endregion

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Registered as the service behind IBankFeedsMatchTransactionContainerService for
    /// ProductCode.Common. The base class is parameterized with the concrete container, which is
    /// why the composite-based methods below cast ObjectContainer to
    /// BankFeedsMatchTransactionContainer and return null when the cast fails.
    /// </summary>
    [EndpointContract(typeof (IBankFeedsMatchTransactionContainerService))]
    [RegisterProfiledType(typeof (IBankFeedsMatchTransactionContainerService), ProductCode.Common)]
    public class BankFeedsMatchTransactionContainerService :
        ObjectContainerBusinessServiceBase<BankFeedsMatchTransactionContainer, IBankFeedsMatchTransactionContainer>,
        IBankFeedsMatchTransactionContainerService
    {
        /// <summary>
        /// Shared by all instances. Every use logs an exception that is being swallowed, so failed
        /// auto-approval items and ignored validation errors leave a trace only here.
        /// </summary>
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Backing fields for the lazy service properties below; each stays null until its property
        /// is first read and then holds the created service for the rest of this instance's life.
        /// </summary>
        private ITransferMoneyEventService _transferMoneyEventService;
        private ITransferMoneyEventContainerService _transferMoneyEventContainerService;
        private IMatchTransactionsService _matchTransactionsService;
        private IBankFeedsService _bankFeedsService;
        private IBankFeedRuleService _bankFeedRuleService;
        private IBankFeedAccountService _bankFeedAccountService;
        private IDefaultAccountSettingsService _defaultAccountService;
        private IAccountService _accountService;
        private IPresentationLookupService _presentationLookupService;
        private IUserPreferencesService _userPreferencesService;
        private IReceivePaymentEventService _receivePaymentEventService;
        private IPayBillEventService _payBillEventService;

        /// <summary>
        /// Creates no services; the company file is handed to the base class and every helper
        /// service is created on first use.
        /// </summary>
        public BankFeedsMatchTransactionContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        /// <summary>
        /// Same pattern for every property in this group: the ?? returns the cached field,
        /// otherwise the assignment inside the parentheses creates the service through
        /// CreateService, stores it and returns it. Code that needs a service must go through the
        /// property, not the field, or it may read null.
        /// </summary>
        private ITransferMoneyEventService TransferMoneyEventService
        {
            get { return _transferMoneyEventService ?? (_transferMoneyEventService = CreateService<ITransferMoneyEventService>()); }
        }
        private ITransferMoneyEventContainerService TransferMoneyEventContainerService
        {
            get { return _transferMoneyEventContainerService ?? (_transferMoneyEventContainerService = CreateService<ITransferMoneyEventContainerService>()); }
        }

        private IMatchTransactionsService MatchTransactionsService
        {
            get { return _matchTransactionsService ?? (_matchTransactionsService = CreateService<IMatchTransactionsService>()); }
        }

        private IBankFeedsService BankFeedsService
        {
            get { return _bankFeedsService ?? (_bankFeedsService = CreateService<IBankFeedsService>()); }
        }

        private IBankFeedRuleService BankFeedRuleService
        {
            get { return _bankFeedRuleService ?? (_bankFeedRuleService = CreateService<IBankFeedRuleService>()); }
        }

        private IBankFeedAccountService BankFeedAccountService
        {
            get { return _bankFeedAccountService ?? (_bankFeedAccountService = CreateService<IBankFeedAccountService>()); }
        }

        private IDefaultAccountSettingsService DefaultAccountService
        {
            get { return _defaultAccountService ?? (_defaultAccountService = CreateService<IDefaultAccountSettingsService>()); }
        }

        private IAccountService AccountService
        {
            get { return _accountService ?? (_accountService = CreateService<IAccountService>()); }
        }

        private IPresentationLookupService PresentationLookupService
        {
            get { return _presentationLookupService ?? (_presentationLookupService = CreateService<IPresentationLookupService>()); }
        }

        private IUserPreferencesService UserPreferencesService
        {
            get { return _userPreferencesService ?? (_userPreferencesService = CreateService<IUserPreferencesService>()); }
        }

        private IReceivePaymentEventService ReceivePaymentEventService
        {
            get { return _receivePaymentEventService ?? (_receivePaymentEventService = CreateService<IReceivePaymentEventService>()); }
        }

        private IPayBillEventService PayBillEventService
        {
            get { return _payBillEventService ?? (_payBillEventService = CreateService<IPayBillEventService>()); }
        }

        #region Setup Methods
        /// <summary>
        /// Runs while the base class builds a composite. Base setup is called first, then the
        /// bank-feed lookup set and the company settings are added to the composite.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<BankFeedsMatchTransactionContainer> composite)
        {
            base.SetupCompositeObject(composite);
            SetLookupValues(composite, SetType.BankFeeds);
            SetCompanySettings(composite);
        }

        /// <summary>
        /// Used only by MatchAndApproveBankFeed. Passing true makes SetMatchTransactions call
        /// GetAutoMatchTransactions instead of GetMatchTransactions on the match service.
        /// </summary>
        private ICompositeObject<IBankFeedsMatchTransactionContainer> GetAutoMatchTransactionsByAccountId(IEnumerable<IObjectSetVersion> objectSetVersions, IBankFeedsMatchTransactionFilter filter)
        {
            return GetMatchTransactionsByAccountIdCore(objectSetVersions, filter, true);
        }

        /// <summary>
        /// Interactive variant: same flow as the automatic one, but with ordinary match candidates.
        /// </summary>
        public ICompositeObject<IBankFeedsMatchTransactionContainer> GetMatchTransactionsByAccountId(IEnumerable<IObjectSetVersion> objectSetVersions, IBankFeedsMatchTransactionFilter filter)
        {
            return GetMatchTransactionsByAccountIdCore(objectSetVersions, filter);
        }

        /// <summary>
        /// Returns null both when no composite is found for the given versions and when its
        /// container is not the concrete BankFeedsMatchTransactionContainer. Otherwise the
        /// container is filled in place and the same composite is returned. The filter object is
        /// shared with the caller and may come back with AccountId set.
        /// </summary>
        private ICompositeObject<IBankFeedsMatchTransactionContainer> GetMatchTransactionsByAccountIdCore(IEnumerable<IObjectSetVersion> objectSetVersions, IBankFeedsMatchTransactionFilter filter, bool isAutoMatch = false)
        {
            var composite = GetCompositeObject(objectSetVersions);
            if (composite == null)
                return null;

            var bankFeedsMatchTransactionContainer = composite.ObjectContainer as BankFeedsMatchTransactionContainer;
            if (bankFeedsMatchTransactionContainer == null)
                return null;

            SetMatchTransactions(bankFeedsMatchTransactionContainer, filter, isAutoMatch);
            return composite;
        }

        /// <summary>
        /// Builds a standalone container with no composite or object set versions, then fills it
        /// through the same SetMatchTransactions path; the caller's filter may be changed when
        /// AccountId was missing.
        /// </summary>
        public IBankFeedsMatchTransactionContainer GetMatchTransactionsByAccountId(IBankFeedsMatchTransactionFilter filter)
        {
            var container = new BankFeedsMatchTransactionContainer();

            SetMatchTransactions(container, filter);
            return container;
        }

        /// <summary>
        /// Same null rules as GetMatchTransactionsByAccountIdCore, but only the transfer-event
        /// matches are set; balances, selected account and rules are not touched.
        /// </summary>
        public ICompositeObject<IBankFeedsMatchTransactionContainer> GetMatchTransactionsByTransferEvents(
            IEnumerable<IObjectSetVersion> objectSetVersions,
            IBankFeedsMatchTransactionWithTransferEventsFilter filter)
        {
            var composite = GetCompositeObject(objectSetVersions);
            if (composite == null) return null;

            var container = composite.ObjectContainer as BankFeedsMatchTransactionContainer;
            if (container == null) return null;

            SetMatchBankFeedTransactionsWithTransferEvents(container, filter);

            return composite;
        }

        /// <summary>
        /// Standalone form: a new container whose only populated member is
        /// MatchBankFeedTransactionsWithTransferEvents.
        /// </summary>
        public IBankFeedsMatchTransactionContainer GetMatchTransactionsByTransferEvents(
            IBankFeedsMatchTransactionWithTransferEventsFilter filter)
        {
            var container = new BankFeedsMatchTransactionContainer();
            SetMatchBankFeedTransactionsWithTransferEvents(container, filter);
            return container;
        }

        /// <summary>
        /// On a SQL Azure connection, reallocation runs under a distributed lock named
        /// lock_bank_transaction_allocate, the same name AllocateBankTransaction uses, so
        /// allocations and reallocations on that database run one at a time across processes. Other
        /// connections call the service directly with no lock. If the lock is not granted within 60
        /// seconds, the TimeoutException becomes a response carrying
        /// DistributedLockAcquireTimeoutError and the bank transaction id instead of an exception.
        /// </summary>
        public IBankFeedAllocationResponse ReallocateBankTransaction(IBankTransactionAllocationLine bankFeedTransactionLine, int businessEventId, bool shouldPersistMatchingType = false)
        {
            try
            {
                // The pattern match binds sapiConnection only when the connection implements
                // ISAPIConnection; any other connection type falls through to the unlocked call.
                if (CompanyFile.Connection is ISAPIConnection sapiConnection && sapiConnection.IsSqlAzureConnection)
                {
                    var sqlDistributedLock = new SqlServer.SqlDistributedLock("lock_bank_transaction_allocate", sapiConnection.ConnectionString);

                    // Disposing the handle at the end of the using block releases the lock, also
                    // when the service call throws; the service result is computed before the
                    // release happens.
                    using (sqlDistributedLock.Acquire(TimeSpan.FromSeconds(60)))
                    {
                        return BankFeedsService.ReallocateBankTransaction(bankFeedTransactionLine, businessEventId, shouldPersistMatchingType);
                    }
                }

                return BankFeedsService.ReallocateBankTransaction(bankFeedTransactionLine, businessEventId, shouldPersistMatchingType);
            }
            catch (TimeoutException e)
            {
                return new BankFeedAllocationResponse
                {
                    BankFeedTransactionId = bankFeedTransactionLine.BankFeedTransactionId,
                    Error = new BankTransactionOperationError
                    {
                        Code = BankTransactionOperationErrorCode.DistributedLockAcquireTimeoutError,
                        Exception = e
                    }
                };
            }
        }

        /// <summary>
        /// Mirrors ReallocateBankTransaction with the same lock name and 60-second wait, so an
        /// allocation waits for any running reallocation and vice versa. Timeout handling is
        /// identical: the caller gets an error response for the given BankFeedTransactionId.
        /// </summary>
        public IBankFeedAllocationResponse AllocateBankTransaction(IBankTransactionAllocationLine bankFeedTransactionLine)
        {
            try
            {
                if (CompanyFile.Connection is ISAPIConnection sapiConnection && sapiConnection.IsSqlAzureConnection)
                {
                    var sqlDistributedLock = new SqlServer.SqlDistributedLock("lock_bank_transaction_allocate", sapiConnection.ConnectionString);

                    using (sqlDistributedLock.Acquire(TimeSpan.FromSeconds(60)))
                    {
                        return BankFeedsService.AllocateBankTransaction(bankFeedTransactionLine);
                    }
                }

                return BankFeedsService.AllocateBankTransaction(bankFeedTransactionLine);
            }
            catch (TimeoutException e)
            {
                return new BankFeedAllocationResponse
                {
                    BankFeedTransactionId = bankFeedTransactionLine.BankFeedTransactionId,
                    Error = new BankTransactionOperationError
                    {
                        Code = BankTransactionOperationErrorCode.DistributedLockAcquireTimeoutError,
                        Exception = e
                    }
                };
            }
        }

        /// <summary>
        /// Overwrites any earlier transfer-event matches on the container with the match service's
        /// result for the filter.
        /// </summary>
        private void SetMatchBankFeedTransactionsWithTransferEvents(BankFeedsMatchTransactionContainer container,
                                                            IBankFeedsMatchTransactionWithTransferEventsFilter filter)
        {
            container.MatchBankFeedTransactionsWithTransferEvents
                     = MatchTransactionsService.GetMatchBankFeedTransactionsWithTransferEvents(filter);
        }

        /// <summary>
        /// When the filter has no AccountId, the first bank-feed account from
        /// GetFirstBankFeedAccountId is written back into the filter, so SetContainerValues and the
        /// caller see the chosen account. If there is still no account, for example because no
        /// account is associated with a bank feed, MatchTransactions stays unset and
        /// SetContainerValues only sets the unassociated-account flag.
        /// </summary>
        private void SetMatchTransactions(BankFeedsMatchTransactionContainer container,
                                          IBankFeedsMatchTransactionFilter filter,
                                          bool isAutoMatch = false)
        {
            if (!filter.AccountId.HasValue)
                filter.AccountId = GetFirstBankFeedAccountId();

            // Auto matching and ordinary matching share the same filter; only the service method
            // differs.
            if (filter.AccountId.HasValue)
                container.MatchTransactions = isAutoMatch ? MatchTransactionsService.GetAutoMatchTransactions(filter) : MatchTransactionsService.GetMatchTransactions(filter);

            SetContainerValues(container, filter);
        }

        /// <summary>
        /// Relies on container.MatchTransactions being set whenever filter.AccountId has a value,
        /// which is the case after SetMatchTransactions has run with an account. During
        /// auto-approval it is called twice, so the second call reads balances after the approvals
        /// have been written.
        /// </summary>
        private void SetContainerValues(IBankFeedsMatchTransactionContainer container, IBankFeedsMatchTransactionFilter filter)
        {
            if (filter.AccountId.HasValue)
            {
                container.SelectedBankFeedAccount = filter.AccountId;
                // Item1 holds the balance date and Item2 the closing balance, as their
                // destinations show; both are copied even when null.
                var clientBalanceValues = BankFeedAccountService.GetLatestClosingBalance(filter.AccountId.Value);
                container.BankBalanceDate = clientBalanceValues.Item1;
                container.BankLatestClosingBalance = clientBalanceValues.Item2;
                // The reconciliation balance is computed only when both the date and the closing
                // balance are known, and it is calculated as at that same bank balance date.
                // Otherwise CalculatedBalance keeps whatever value it already had.
                if (clientBalanceValues.Item1 != null && clientBalanceValues.Item2 != null)
                    container.CalculatedBalance = AccountService.GetReconcileCalculatedBalance(filter.AccountId.Value, clientBalanceValues.Item1.Value);
                if (container.MatchTransactions.MatchBankTransactionsProposedFromRule != null)
                {
                    // Refund-rule proposals are left out, so AppliedTransactionRules describes
                    // only the other rule types; duplicate rule ids are passed on as they are.
                    var ruleIds =
                        container.MatchTransactions.MatchBankTransactionsProposedFromRule.Where(
                            a => a.BankFeedRuleType != BankFeedRuleType.RefundRule).Select(a => a.BankFeedRuleId).ToArray();
                    container.AppliedTransactionRules = BankFeedRuleService.GetRuleByIdWithAccountsAllocationsConditions(ruleIds);
                }
            }

            // Evaluated on every call, with or without a selected account.
            container.HasUnassociatedAccountWithBankTransaction = BankFeedAccountService.HasUnassociatedAccountWithBankTransaction();
        }

        #endregion

        #region Approve Methods
        /// <summary>
        /// Returns null when the composite is missing or its container has the wrong type;
        /// otherwise approves and stores the resulting journal lines on the container before
        /// returning the same composite.
        /// </summary>
        public ICompositeObject<IBankFeedsMatchTransactionContainer> ApproveTransaction(IEnumerable<IObjectSetVersion> objectSetVersions,
                                                                                         int accountId,
                                                                                         IEnumerable<IBankFeedApproveJournalLine> bankFeedJournalLines)
        {
            var composite = GetCompositeObject(objectSetVersions);
            if (composite == null) return null;

            var container = composite.ObjectContainer as BankFeedsMatchTransactionContainer;
            if (container == null) return null;

            ApproveTransaction(container, accountId, bankFeedJournalLines);

            return composite;
        }

        /// <summary>
        /// Standalone form: the new container holds only the BankFeedJournalLines returned by the
        /// approval.
        /// </summary>
        public IBankFeedsMatchTransactionContainer ApproveTransaction(
            int accountId,
            IEnumerable<IBankFeedApproveJournalLine> bankFeedJournalLines)
        {
            var container = new BankFeedsMatchTransactionContainer();
            ApproveTransaction(container, accountId, bankFeedJournalLines);
            return container;
        }

        /// <summary>
        /// Entry point for automatic approval of one bank-feed account identified by its translator
        /// account id. It returns null without doing anything when the company preference
        /// AutoApproveBankFeedMatches is off. SingleOrDefault throws InvalidOperationException if
        /// more than one bank-feed account has this translator id; no match, or a match without
        /// AccountId, raises BSB_NO_BANK_ACCOUNT_MATCH.
        /// </summary>
        public ICompositeObject<IBankFeedsMatchTransactionContainer>
            MatchAndApproveTransactions(IEnumerable<IObjectSetVersion> objectSetVersions, string translatorAccountId)
        {
            var companyPreference = (IIntCompanyPreferences) CompanyFile.Application.CreateService<ICompanyPreferencesService>(CompanyFile).GetPreferences();
            if (!companyPreference.AutoApproveBankFeedMatches)
                return null;

            var accountMapping = CompanyFile.Application.CreateService<IBankFeedAccountService>(CompanyFile).GetBankFeedAccounts()
                              .SingleOrDefault(a => a.TranslatorAccountId == translatorAccountId);

            if (accountMapping?.AccountId == null)
                throw new HuxleyApplicationException(ExceptionCodes.BSB_NO_BANK_ACCOUNT_MATCH, $"No matching bank account for TranslatorAccountId {translatorAccountId} found");

            // With period locking off, null is passed as the lock-date candidate; with it on, the
            // lock date takes part in the maximum below.
            var lockDateForAutoApprove = companyPreference.LockPeriods ? companyPreference.LockDate : null;
            var financialYearStartDate = CompanyFile.AccountingProperties.StartOfFinancialYear;
            var currentDate = DateUtility.TodayForServices();
            // The window starts at the latest of today minus 30 days, the start of the financial
            // year and the lock date, and it ends today. Example: if the financial year began 200
            // days ago and the lock date is 10 days ago, the candidates are today-30, today-200
            // and today-10, so only the last 10 days are auto-approved.
            var startDate = DateUtility.Max(DateUtility.Max(currentDate.AddDays(-30), financialYearStartDate), lockDateForAutoApprove);
            var endDate = currentDate;
            // Happens when the lock date or the financial year start lies after today. No matching
            // or approval is run; the composite is returned with an empty journal line list, or
            // null when no composite is found.
            if (startDate > endDate)
            {
                var noAutoApprovalResult = GetCompositeObject(objectSetVersions);
                if (noAutoApprovalResult?.ObjectContainer != null)
                {
                    noAutoApprovalResult.ObjectContainer.BankFeedJournalLines = Enumerable.Empty<IBankFeedJournalLine>();
                }
                return noAutoApprovalResult;
            }

            // Only unapproved bank transactions of the mapped account inside the window are
            // considered.
            var filter = new BankFeedsMatchTransactionFilterDTO()
            {
                AccountId = accountMapping.AccountId,
                StartDate = startDate,
                EndDate = endDate,
                SelectedTransactionType = BankFeedMatchTransactionFilterType.Unapproved
            };

            return MatchAndApproveTransactions(objectSetVersions, filter);
        }

        /// <summary>
        /// On SQL Azure the whole match-and-approve run holds lock_bank_feed_auto_approve, waiting
        /// up to 90 seconds for it, so auto-approval runs on the same database do not overlap.
        /// Unlike the allocation methods, a lock timeout is not turned into a response: every
        /// exception, timeout included, is rethrown wrapped in a plain Exception whose message
        /// names the company file id and the filter's AccountId, with the original as inner
        /// exception.
        /// </summary>
        public ICompositeObject<IBankFeedsMatchTransactionContainer>
            MatchAndApproveTransactions(IEnumerable<IObjectSetVersion> objectSetVersions, IBankFeedsMatchTransactionFilter filter)
        {
            try
            {
                if (CompanyFile.Connection is ISAPIConnection sapiConnection && sapiConnection.IsSqlAzureConnection)
                {
                    var sqlDistributedLock = new SqlServer.SqlDistributedLock("lock_bank_feed_auto_approve", sapiConnection.ConnectionString);
                    using (sqlDistributedLock.Acquire(TimeSpan.FromSeconds(90)))
                    {
                        return MatchAndApproveBankFeed(objectSetVersions, filter);
                    }
                }

                return MatchAndApproveBankFeed(objectSetVersions, filter);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("An error occurred while auto approving bank feed transactions for company file:{0}, bank account: ${1}.",
                    CompanyFile.Id, filter.AccountId), e);
            }
        }

        /// <summary>
        /// Steps, in order: load auto-match candidates, filter them for auto-approval, de-duplicate
        /// journal-line matches, create and approve allocations, transfers, rule applications and
        /// plain matches, then store all resulting journal lines and refresh balances. Each Auto*
        /// method returns a filled List, so their database work happens in the order they are
        /// called here, not when the results are concatenated.
        /// </summary>
        private ICompositeObject<IBankFeedsMatchTransactionContainer> MatchAndApproveBankFeed(IEnumerable<IObjectSetVersion> objectSetVersions,
                                                                                              IBankFeedsMatchTransactionFilter filter)
        {
            var composite = GetAutoMatchTransactionsByAccountId(objectSetVersions, filter);

            // SetMatchTransactions has already tried to fill AccountId from the user's first
            // bank-feed account, so this throws only when no account could be found at all; the
            // check comes after the load because that load is what may supply the account.
            if (!filter.AccountId.HasValue)
                throw new ArgumentOutOfRangeException(nameof(filter), "AccountId is required");

            var matchTransactions = composite.ObjectContainer.MatchTransactions;

            // The preference is read here as well because the filter overload of
            // MatchAndApproveTransactions reaches this method without the translator-id overload's
            // checks.
            var companyPreference = (IIntCompanyPreferences) CompanyFile.Application.CreateService<ICompanyPreferencesService>(CompanyFile).GetPreferences();

            var matchedBankFeedTransactions = matchTransactions.MatchBankTransactionsWithJournalLines;
            // With AutoAllocateBankFeedInvoiceBill off, no sale or purchase candidates enter the
            // filter and no allocations are attempted below.
            var bankTransactionsWithBusinessEvents = companyPreference.AutoAllocateBankFeedInvoiceBill
                ? matchTransactions.MatchBankTransactionsWithAllocatableBusinessEvents
                : Enumerable.Empty<IMatchBankTransactionWithAllocatableBusinessEvent>();

            // The filter may replace matchedBankFeedTransactions through ref, and returns through
            // out the business-event candidates that AutoAllocateMatchLines will allocate.
            AutoApprovalRecordDismissalFilter.ApplyFilterForAutoApproval(
                BankFeedsService,
                ref matchedBankFeedTransactions,
                bankTransactionsWithBusinessEvents,
                matchTransactions.JournalLines,
                out var dismissedBankTransactionsWithBusinessEvents);

            //Bankfeed Journal lines doesn't have unique matches somehow. This might happen in some scenarios
            //that include rules, eg: spend and reveive money journal lines can be matched on a single line
            matchedBankFeedTransactions = GetUniqueMatches(matchedBankFeedTransactions);

            // Only spend/receive and contact-based spend/receive rule proposals are auto-applied;
            // refund rules and any other rule types are not applied here.
            var matchesFromCustomRules = matchTransactions.MatchBankTransactionsProposedFromRule.Where(a => a.BankFeedRuleType == BankFeedRuleType.SpendReceiveRule ||
                    a.BankFeedRuleType == BankFeedRuleType.ContactsBasedSpendReceiveRule);

            // AutoAllocateMatchLines needs a concrete account id; AccountId is known to have a
            // value after the check above.
            var autoAllocateBankTransactionWithBusinessEvents = companyPreference.AutoAllocateBankFeedInvoiceBill
                ? AutoAllocateMatchLines(dismissedBankTransactionsWithBusinessEvents, filter.AccountId.Value)
                : new List<IBankFeedJournalLine>();

            // Transfers are approved under their own From and To account ids, not under the
            // filter's account.
            var autoApproveTransfers = AutoCreateAndApproveTransferLines(matchTransactions.MatchMultiBankTransactionsToCreateTransfer, filter.AccountId.Value);

            var autoApplyRules = AutoApplyRules(matchesFromCustomRules, filter.AccountId.Value);

            // Journal-line matches run last, after allocations, transfers and rules have already
            // been approved.
            var autoMatchAndApproveLines = AutoMatchLines(matchedBankFeedTransactions, matchTransactions, filter.AccountId.Value);

            // Concatenates the four already-built lists; items that failed and were logged inside
            // the Auto* methods are simply absent.
            var bankFeedApproveJournalLines = autoAllocateBankTransactionWithBusinessEvents
                                                   .Concat(autoApproveTransfers)
                                                   .Concat(autoApplyRules)
                                                   .Concat(autoMatchAndApproveLines);

            composite.ObjectContainer.BankFeedJournalLines = bankFeedApproveJournalLines;

            // Second call: refreshes the selected account, balances and applied rules now that the
            // approvals are stored.
            SetContainerValues(composite.ObjectContainer, filter);

            return composite;
        }

        /// <summary>
        /// Lazy iterator: nothing is read or inserted until the result is enumerated, and each
        /// MoveNext inserts at most one payment event. Only Sale and Purchase candidates with a
        /// positive AmountToAllocate are processed. AccountId.Value on the trade-debtors default
        /// throws InvalidOperationException when that default has no account, and this happens at
        /// the first enumeration, not at the call.
        /// </summary>
        private IEnumerable<IMatchBankTransactionWithBusinessEvent> AllocateBankTransactionsWithBusinessEvents(
            IEnumerable<IMatchBankTransactionWithAllocatableBusinessEvent> bankTransactionsWithBusinessEvents,
            int accountId,
            bool ignoreErrors)
        {
            var tradeDebtorsAccountId = DefaultAccountService.GetDefaultAccount(DefaultAccountSettingType.TradeDebtors).AccountId.Value;
            // The trade-creditors default falls back to 0 when it has no account.
            var tradeCreditorsAccountId = DefaultAccountService.GetDefaultAccount(DefaultAccountSettingType.TradeCreditors).AccountId.GetValueOrDefault();
            var filteredTransactionsWithBusinessEvents = bankTransactionsWithBusinessEvents.Where(x =>
                                                                                                       (x.EventType == BusinessEventOfType.Sale ||
                                                                                                        x.EventType == BusinessEventOfType.Purchase) &&
                                                                                                       x.AmountToAllocate > 0);
            foreach (var bankTransactionWithBusinessEvent in filteredTransactionsWithBusinessEvents)
            {
                int? eventResultEntityId;
                try
                {
                    // Sales are settled by a receive-payment event posted to trade debtors, and
                    // purchases by a pay-bill event posted to trade creditors. Both use the bank
                    // account as the paying account, take the card and memo from the candidate,
                    // and use the bank transaction date.
                    if (bankTransactionWithBusinessEvent.EventType == BusinessEventOfType.Sale)
                    {
                        var saleEventLine = ReceivePaymentEventService.GetNewSaleEventLine();
                        saleEventLine.SaleEventId = bankTransactionWithBusinessEvent.BusinessEventId;
                        saleEventLine.AccountId = tradeDebtorsAccountId;
                        saleEventLine.Amount.Value = bankTransactionWithBusinessEvent.AmountToAllocate;

                        var receivePaymentEvent = ReceivePaymentEventService.GetNewItem();
                        receivePaymentEvent.AccountId = accountId;
                        receivePaymentEvent.CardId = bankTransactionWithBusinessEvent.CardId;
                        receivePaymentEvent.Memo = bankTransactionWithBusinessEvent.TextField;
                        receivePaymentEvent.DateOccurred = bankTransactionWithBusinessEvent.BankFeedTransactionDate;
                        receivePaymentEvent.Lines.Add(saleEventLine);

                        // InsertItem persists the event; its new Id is what the returned pair
                        // links to the bank transaction.
                        var newReceivePaymentEvent = ReceivePaymentEventService.InsertItem(receivePaymentEvent);
                        eventResultEntityId = newReceivePaymentEvent.Id;
                    }
                    else
                    {
                        var purchaseEventLine = PayBillEventService.GetNewEventLine();
                        purchaseEventLine.PurchaseEventId = bankTransactionWithBusinessEvent.BusinessEventId;
                        purchaseEventLine.AccountId = tradeCreditorsAccountId;
                        purchaseEventLine.Amount.Value = bankTransactionWithBusinessEvent.AmountToAllocate;

                        var payBillEvent = PayBillEventService.GetNewItem();
                        payBillEvent.AccountId = accountId;
                        payBillEvent.CardId = bankTransactionWithBusinessEvent.CardId;
                        payBillEvent.Memo = bankTransactionWithBusinessEvent.TextField;
                        payBillEvent.DateOccurred = bankTransactionWithBusinessEvent.BankFeedTransactionDate;
                        payBillEvent.Lines.Add(purchaseEventLine);

                        var newPayBillEvent = PayBillEventService.InsertItem(payBillEvent);
                        eventResultEntityId = newPayBillEvent.Id;
                    }
                }
                catch (HuxleyValidationException e)
                {
                    // Only HuxleyValidationException is handled here: with ignoreErrors false it
                    // propagates and stops the enumeration, with true the candidate is logged and
                    // skipped. Any other exception type always propagates.
                    if (!ignoreErrors)
                        throw;
                    _logger.InformationException("Validation error occurred while creating transaction, but has been ignored.", e);
                    eventResultEntityId = null;
                }

                // Candidates whose insert was skipped produce no pair, so the output can be
                // shorter than the filtered input.
                if (eventResultEntityId != null)
                {
                    yield return
                       new MatchBankTransactionWithBusinessEvent
                       {
                           BankFeedTransactionId = bankTransactionWithBusinessEvent.BankFeedTransactionId,
                           BusinessEventId = eventResultEntityId.Value
                       };
                }
            }
        }

        /// <summary>
        /// For each proposed transfer, creates and saves a transfer money event from the From
        /// account to the To account, dated at the From-side bank transaction. Only transfers that
        /// came back with a SavedTransferMoneyId are returned, each with TransferEventId set;
        /// others are dropped without error. No transaction scope is opened here, unlike
        /// AutoCreateAndApproveTransferLines.
        /// </summary>
        public IEnumerable<IMatchMultiBankTransactionsToCreateTransfer> CreateTransferMoneyBasedMatchedTransactions(
            IEnumerable<IMatchMultiBankTransactionsToCreateTransfer> matchMultiBankTransactionsToCreateTransfer)
        {
            var result = new List<MatchMultiBankTransactionsToCreateTransfer>();
            foreach (var txn in matchMultiBankTransactionsToCreateTransfer)
            {

                var transferMoneyEvent = TransferMoneyEventService.GetNewItem();
                transferMoneyEvent.FromAccountId = txn.FromAccountId;
                transferMoneyEvent.ToAccountId = txn.ToAccountId;
                transferMoneyEvent.Amount = txn.Amount;
                transferMoneyEvent.DateOccurred = txn.FromBankFeedTransactionDate;
                // containerResultWithValidation is the out result; a null result or one without
                // SavedTransferMoneyId means nothing was saved for this item.
                TransferMoneyEventContainerService.ProcessContainerTransferMoney(
                    new TransferMoneyEventContainer { TransferMoneyEvent = transferMoneyEvent }, out var containerResultWithValidation);
                if (containerResultWithValidation != null
                    && containerResultWithValidation.SavedTransferMoneyId.HasValue)
                {
                    var transferMoneyEventId = containerResultWithValidation.SavedTransferMoneyId.GetValueOrDefault();
                    // The cast requires the concrete MatchMultiBankTransactionsToCreateTransfer
                    // type and throws InvalidCastException for any other implementation; the input
                    // object itself is updated and returned, not a copy.
                    var multiMatchTransaction = (MatchMultiBankTransactionsToCreateTransfer)txn;
                    multiMatchTransaction.TransferEventId = transferMoneyEventId;
                    result.Add(multiMatchTransaction);
                }
            }
            return result;
        }

        /// <summary>
        /// Lines without an AccountId are dropped, the rest are grouped by account, each group is
        /// approved in one service call, and the returned journal lines are flattened into one
        /// list. Example: lines for accounts 5, 5 and 7 plus one with null give two calls, one with
        /// the two account-5 lines and one with the account-7 line. No lock or transaction scope is
        /// used here.
        /// </summary>
        public List<IBankFeedJournalLine> ApproveTransactions(IEnumerable<IBankFeedApproveJournalLine> bankFeedApproveTransferJournalLines)
        {
            return bankFeedApproveTransferJournalLines.Where(a => a.AccountId != null)
                .GroupBy(a => a.AccountId.Value).SelectMany(group =>
                {
                    var accountId = group.Key;
                    var bankfeedJournalLine = group.ToList();
                    return BankFeedsService.ApproveTransaction(accountId, bankfeedJournalLine, returnJournalLines: true);
                }).ToList();
        }

        /// <summary>
        /// Builds the approval lines for every auto source in one list without approving anything.
        /// Journal-line matches copy their ids from the matching entry in
        /// matchTransactions.JournalLines, rule proposals carry only the rule id, and allocations
        /// carry the created event id. Each transfer yields two lines, one per side, both pointing
        /// at the transfer event and using their own From and To accounts; all other lines use the
        /// given account.
        /// </summary>
        private List<IBankFeedApproveJournalLine> PrepareBankFeedApproveJournalLines(
            IEnumerable<IMatchBankTransactionsWithJournalLines> autoMatchLines,
            IEnumerable<IBankFeedMatchProposedLine> matchesFromCustomRules,
            IEnumerable<IMatchBankTransactionWithBusinessEvent> autoCreateMatchLines,
            IEnumerable<IMatchMultiBankTransactionsToCreateTransfer> autoCreateTransferLines,
            IBankFeedMatchTransactions matchTransactions,
            int accountId)
        {
            var bankFeedTransactions = new List<IBankFeedApproveJournalLine>();
            foreach (var line in autoMatchLines)
            {
                // First throws InvalidOperationException when the match refers to a journal line
                // id that is not in JournalLines.
                var journalLine = matchTransactions.JournalLines.First(a => a.JournalLineId == line.JournalLineId);
                bankFeedTransactions.Add(new BankFeedApproveJournalLine
                {
                    BankFeedTransactionId = line.BankFeedTransactionId,
                    JournalLineId = journalLine.JournalLineId,
                    BusinessEventId = journalLine.BusinessEventId,
                    EventId = journalLine.EventId,
                    BankFeedRuleId = null,
                    MatchingType = BankFeedMatchingType.AutoMatch,
                    AccountId = accountId
                });
            }

            foreach (var line in matchesFromCustomRules)
            {
                bankFeedTransactions.Add(new BankFeedApproveJournalLine
                {
                    BankFeedTransactionId = line.BankFeedTransactionId,
                    JournalLineId = null,
                    BusinessEventId = null,
                    EventId = null,
                    BankFeedRuleId = line.BankFeedRuleId,
                    MatchingType = BankFeedMatchingType.ProposedFromRule,
                    AccountId = accountId
                });
            }

            foreach (var line in autoCreateMatchLines)
            {
                bankFeedTransactions.Add(new BankFeedApproveJournalLine
                {
                    BankFeedTransactionId = line.BankFeedTransactionId,
                    JournalLineId = null,
                    BusinessEventId = line.BusinessEventId,
                    EventId = null,
                    BankFeedRuleId = null,
                    MatchingType = BankFeedMatchingType.AutoCreate,
                    AccountId = accountId
                });
            }

            foreach (var line in autoCreateTransferLines)
            {
                var fromLine = new BankFeedApproveJournalLine
                {
                    BankFeedTransactionId = line.FromBankFeedTransactionId,
                    JournalLineId = null,
                    BusinessEventId = line.TransferEventId,
                    EventId = null,
                    BankFeedRuleId = null,
                    MatchingType = BankFeedMatchingType.AutoCreate,
                    AccountId = line.FromAccountId
                };
                var toLine = new BankFeedApproveJournalLine
                {
                    BankFeedTransactionId = line.ToBankFeedTransactionId,
                    JournalLineId = null,
                    BusinessEventId = line.TransferEventId,
                    EventId = null,
                    BankFeedRuleId = null,
                    MatchingType = BankFeedMatchingType.AutoCreate,
                    AccountId = line.ToAccountId
                };
                bankFeedTransactions.Add(fromLine);
                bankFeedTransactions.Add(toLine);
            }

            return bankFeedTransactions;

        }

        /// <summary>
        /// Approves each journal-line match separately. Every item gets its own
        /// HuxleyTransactionScope, and Complete is reached only when lookup and approval both
        /// succeed; any exception is logged and the loop moves on, so one bad match does not stop
        /// the rest. The returned list holds the journal lines from each successful approval, in
        /// input order.
        /// </summary>
        public List<IBankFeedJournalLine> AutoMatchLines(IEnumerable<IMatchBankTransactionsWithJournalLines> matchedBankFeedTransactions, IBankFeedMatchTransactions matchTransactions, int accountId)
        {
            var autoMatchAndApproveLines = new List<IBankFeedJournalLine>();
            foreach (var line in matchedBankFeedTransactions)
            {
                using (var scope = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
                {
                    try
                    {
                        // A match whose journal line id is not in JournalLines makes First throw;
                        // that item is caught below and skipped.
                        var journalLine = matchTransactions.JournalLines.First(a => a.JournalLineId == line.JournalLineId);
                        var bankFeedApproveJournalLine = CreateBankFeedApproveJournalLines(line.BankFeedTransactionId, journalLine.JournalLineId,
                            journalLine.BusinessEventId, journalLine.EventId, null, BankFeedMatchingType.AutoMatch, accountId);

                        // true is passed in the position that the transfer calls name
                        // returnJournalLines, so the approved journal lines come back and are
                        // collected.
                        autoMatchAndApproveLines.AddRange(
                            BankFeedsService.ApproveTransaction(accountId, bankFeedApproveJournalLine, true));
                        scope.Complete();
                    }
                    catch (Exception e)
                    {
                        _logger.InformationException("BankFeed AutoApprove AutoMatchLines throw exception", e);
                    }
                }
            }
            return autoMatchAndApproveLines;
        }

        /// <summary>
        /// Approves each rule proposal by rule id alone, with no journal line, business event or
        /// event id, using matching type ProposedFromRule. Scope and error handling per item are
        /// the same as in AutoMatchLines: a failing proposal is logged and skipped while the rest
        /// continue.
        /// </summary>
        public List<IBankFeedJournalLine> AutoApplyRules(
            IEnumerable<IBankFeedMatchProposedLine> matchesFromCustomRules,
            int accountId)
        {
            var autoApproveCustomRules = new List<IBankFeedJournalLine>();
            foreach (var line in matchesFromCustomRules)
            {
                using (var scope = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
                {
                    try
                    {
                        var bankFeedApproveJournalLine = CreateBankFeedApproveJournalLines(line.BankFeedTransactionId, null, null, null,
                            line.BankFeedRuleId, BankFeedMatchingType.ProposedFromRule, accountId);

                        autoApproveCustomRules.AddRange(
                            BankFeedsService.ApproveTransaction(accountId, bankFeedApproveJournalLine, true));
                        scope.Complete();
                    }
                    catch (Exception e)
                    {
                        _logger.InformationException("BankFeed AutoApprove AutoApplyRules throw exception", e);
                    }
                }
            }

            return autoApproveCustomRules;
        }

        /// <summary>
        /// Each proposed transfer is first saved as a transfer money event, then both bank
        /// transactions are approved against it, each under its own account. Creation and both
        /// approvals share one scope, so Complete is reached only when all three steps succeed; a
        /// failure on either side is logged and the item is skipped.
        /// </summary>
        public List<IBankFeedJournalLine> AutoCreateAndApproveTransferLines(
            IEnumerable<IMatchMultiBankTransactionsToCreateTransfer> matchMultiBankTransactionsToCreateTransfers,
            int accountId)
        {
            var autoCreateTransferLines = new List<IBankFeedJournalLine>();
            foreach (var line in matchMultiBankTransactionsToCreateTransfers)
            {
                using (var scope = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
                {
                    try
                    {
                        var multiMatchTransaction = CreateTransferMoneyBasedMatchedTransaction(line);
                        if (multiMatchTransaction == null)
                            continue;

                        var fromLine = CreateBankFeedApproveJournalLines(multiMatchTransaction.FromBankFeedTransactionId, null,
                            multiMatchTransaction.TransferEventId, null, null, BankFeedMatchingType.AutoCreate, multiMatchTransaction.FromAccountId);
                        var toLine = CreateBankFeedApproveJournalLines(multiMatchTransaction.ToBankFeedTransactionId, null,
                            multiMatchTransaction.TransferEventId, null, null, BankFeedMatchingType.AutoCreate, multiMatchTransaction.ToAccountId);

                        autoCreateTransferLines.AddRange(
                            BankFeedsService.ApproveTransaction(multiMatchTransaction.FromAccountId, fromLine, returnJournalLines: true));
                        autoCreateTransferLines.AddRange(
                            BankFeedsService.ApproveTransaction(multiMatchTransaction.ToAccountId, toLine, returnJournalLines: true));

                        scope.Complete();
                    }
                    catch (Exception e)
                    {
                        _logger.InformationException("BankFeed AutoApprove AutoCreateTransferLines throw exception", e);
                    }
                }
            }
            return autoCreateTransferLines;
        }
        /// <summary>
        /// Creates a receive-payment or pay-bill event for each sale or purchase candidate with a
        /// positive amount, then approves the bank transaction against it with matching type
        /// AutoCreate. Trade-debtors or trade-creditors defaults without an account become account
        /// 0 here rather than throwing. Creation and approval share one scope per candidate, and
        /// failures are logged and skipped.
        /// </summary>
        public List<IBankFeedJournalLine> AutoAllocateMatchLines(IEnumerable<IMatchBankTransactionWithAllocatableBusinessEvent> matchBankTransactionWithAllocatableBusinessEvents, int accountId)
        {
            var tradeDebtorsAccountId = DefaultAccountService.GetDefaultAccount(DefaultAccountSettingType.TradeDebtors).AccountId.GetValueOrDefault();
            var tradeCreditorsAccountId = DefaultAccountService.GetDefaultAccount(DefaultAccountSettingType.TradeCreditors).AccountId.GetValueOrDefault();
            var filteredTransactionsWithBusinessEvents = matchBankTransactionWithAllocatableBusinessEvents.Where(x =>
                  (x.EventType == BusinessEventOfType.Sale || x.EventType == BusinessEventOfType.Purchase) &&
                  x.AmountToAllocate > 0);

            var bankFeedTransactions = new List<IBankFeedJournalLine>();
            foreach (var bankTransactionWithBusinessEvent in filteredTransactionsWithBusinessEvents)
            {
                using (var scope = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
                {
                    try
                    {

                        var businessEventResultId = AllocateBankTransactionWithBusinessEvent(bankTransactionWithBusinessEvent, accountId, tradeDebtorsAccountId, tradeCreditorsAccountId);
                        var bankFeedApproveJournalLine = CreateBankFeedApproveJournalLines(bankTransactionWithBusinessEvent.BankFeedTransactionId, null, businessEventResultId, null, null, BankFeedMatchingType.AutoCreate,
                            accountId);
                        bankFeedTransactions.AddRange(
                            BankFeedsService.ApproveTransaction(accountId, bankFeedApproveJournalLine, true));
                        scope.Complete();
                    }
                    catch (Exception e)
                    {
                        _logger.InformationException("BankFeed AutoApprove AutoAllocateMatchLines throw exception", e);
                    }
                }
            }
            return bankFeedTransactions;
        }

        /// <summary>
        /// Wraps one approval line in a single-item list because
        /// BankFeedsService.ApproveTransaction takes a sequence. Parameters map one to one onto the
        /// line's properties; businessEventResultId becomes BusinessEventId.
        /// </summary>
        private List<IBankFeedApproveJournalLine> CreateBankFeedApproveJournalLines(int bankFeedTransactionId, int? journalLineId, int? businessEventResultId, string eventId, int? bankFeedRuleId, BankFeedMatchingType bankFeedMatchingType, int? accountId)
        {
            return new List<IBankFeedApproveJournalLine>
            {
                new BankFeedApproveJournalLine
                {
                    BankFeedTransactionId = bankFeedTransactionId,
                    JournalLineId = journalLineId,
                    BusinessEventId = businessEventResultId,
                    EventId = eventId,
                    BankFeedRuleId = bankFeedRuleId,
                    MatchingType = bankFeedMatchingType,
                    AccountId = accountId
                }
            };
        }

        /// <summary>
        /// Inserts one payment event for a candidate and returns its new id. Any EventType other
        /// than Sale is handled as a purchase, so callers must first filter to Sale and Purchase,
        /// as AutoAllocateMatchLines does. The amount paid is AmountToAllocate, linked through the
        /// event line to the sale or purchase event given by BusinessEventId.
        /// </summary>
        private int AllocateBankTransactionWithBusinessEvent(
            IMatchBankTransactionWithAllocatableBusinessEvent bankTransactionWithBusinessEvent,
            int accountId,
            int tradeDebtorsAccountId,
            int tradeCreditorsAccountId)
        {
            int businessEventResultId;
            if (bankTransactionWithBusinessEvent.EventType == BusinessEventOfType.Sale)
            {
                var saleEventLine = ReceivePaymentEventService.GetNewSaleEventLine();
                saleEventLine.SaleEventId = bankTransactionWithBusinessEvent.BusinessEventId;
                saleEventLine.AccountId = tradeDebtorsAccountId;
                saleEventLine.Amount.Value = bankTransactionWithBusinessEvent.AmountToAllocate;

                var receivePaymentEvent = ReceivePaymentEventService.GetNewItem();
                receivePaymentEvent.AccountId = accountId;
                receivePaymentEvent.CardId = bankTransactionWithBusinessEvent.CardId;
                receivePaymentEvent.Memo = bankTransactionWithBusinessEvent.TextField;
                receivePaymentEvent.DateOccurred = bankTransactionWithBusinessEvent.BankFeedTransactionDate;
                receivePaymentEvent.Lines.Add(saleEventLine);

                var newReceivePaymentEvent = ReceivePaymentEventService.InsertItem(receivePaymentEvent);
                businessEventResultId = newReceivePaymentEvent.Id;
            }
            else
            {
                var purchaseEventLine = PayBillEventService.GetNewEventLine();
                purchaseEventLine.PurchaseEventId = bankTransactionWithBusinessEvent.BusinessEventId;
                purchaseEventLine.AccountId = tradeCreditorsAccountId;
                purchaseEventLine.Amount.Value = bankTransactionWithBusinessEvent.AmountToAllocate;

                var payBillEvent = PayBillEventService.GetNewItem();
                payBillEvent.AccountId = accountId;
                payBillEvent.CardId = bankTransactionWithBusinessEvent.CardId;
                payBillEvent.Memo = bankTransactionWithBusinessEvent.TextField;
                payBillEvent.DateOccurred = bankTransactionWithBusinessEvent.BankFeedTransactionDate;
                payBillEvent.Lines.Add(purchaseEventLine);

                var newPayBillEvent = PayBillEventService.InsertItem(payBillEvent);
                businessEventResultId = newPayBillEvent.Id;
            }

            return businessEventResultId;
        }

        /// <summary>
        /// Single-item form of the loop body in CreateTransferMoneyBasedMatchedTransactions: saves
        /// a transfer money event dated at the From-side bank transaction and returns the same
        /// input object with TransferEventId set, or null when no saved id came back. The cast has
        /// the same concrete-type requirement.
        /// </summary>
        private MatchMultiBankTransactionsToCreateTransfer CreateTransferMoneyBasedMatchedTransaction(
            IMatchMultiBankTransactionsToCreateTransfer matchMultiBankTransactionToCreateTransfer)
        {
            var transferMoneyEvent = TransferMoneyEventService.GetNewItem();
            transferMoneyEvent.FromAccountId = matchMultiBankTransactionToCreateTransfer.FromAccountId;
            transferMoneyEvent.ToAccountId = matchMultiBankTransactionToCreateTransfer.ToAccountId;
            transferMoneyEvent.Amount = matchMultiBankTransactionToCreateTransfer.Amount;
            transferMoneyEvent.DateOccurred = matchMultiBankTransactionToCreateTransfer.FromBankFeedTransactionDate;
            TransferMoneyEventContainerService.ProcessContainerTransferMoney(new TransferMoneyEventContainer { TransferMoneyEvent = transferMoneyEvent }, out var containerResultWithValidation);
            if (containerResultWithValidation != null
                && containerResultWithValidation.SavedTransferMoneyId.HasValue)
            {
                var transferMoneyEventId = containerResultWithValidation.SavedTransferMoneyId.GetValueOrDefault();
                var multiMatchTransaction = (MatchMultiBankTransactionsToCreateTransfer)matchMultiBankTransactionToCreateTransfer;
                multiMatchTransaction.TransferEventId = transferMoneyEventId;
                return multiMatchTransaction;
            }

            return null;
        }

        /// <summary>
        /// Returns null for null input. Refund-rule matches are set aside first so they do not
        /// count in the key sets, and they are appended unchanged at the end. A remaining line is
        /// kept when its bank transaction id is in the set SelectUniqueKeys builds over bank
        /// transaction ids and its journal line id is in the set built over journal line ids. Lines
        /// that share a non-empty SettlementId with another line for the same bank transaction are
        /// kept as a group, subject to the journal-line set.
        /// </summary>
        internal IEnumerable<IMatchBankTransactionsWithJournalLines> GetUniqueMatches(
            IEnumerable<IMatchBankTransactionsWithJournalLines> matchedBankFeedTransactions)
        {
            if (matchedBankFeedTransactions == null)
            {
                return null;
            }

            var txnData = matchedBankFeedTransactions.ToList();
            var refundRuleMatchedTransactions =
                txnData.Where(item => item.IsMatchedByRefundRule)
                    .ToList();

            var refundRuleMatchedTransactionsIds =
                refundRuleMatchedTransactions.Select(item => item.BankFeedTransactionId).ToList();

            //Remove matched bank feed transaction(when IsMatchedByRefundRule is true) with line from txnData,
            //which will be addded to txnData later if necessary 
            txnData = txnData.Where(item => !refundRuleMatchedTransactionsIds.Contains(item.BankFeedTransactionId))
                .ToList();

            var uniqueMatchedBankFeedTransactionIds = txnData.SelectUniqueKeys(item => item.BankFeedTransactionId);
            var uniqueMatchedJournalLineIds = txnData.SelectUniqueKeys(item => item.JournalLineId);

            var nonSettlementIdLines = txnData.Where(item => uniqueMatchedBankFeedTransactionIds.Contains(item.BankFeedTransactionId)
                                && uniqueMatchedJournalLineIds.Contains(item.JournalLineId));
            var settlementIdLines = txnData.Where(item => !string.IsNullOrEmpty(item.SettlementId))
                                 .GroupBy(item => new { item.BankFeedTransactionId, item.SettlementId })
                                 .Where(group => group.Count() > 1).SelectMany(group => group)
                                 .Where(item => uniqueMatchedJournalLineIds.Contains(item.JournalLineId));

            // The result is a deferred LINQ query over the local lists, so it is evaluated again
            // each time it is enumerated.
            return nonSettlementIdLines.Concat(settlementIdLines).Concat(refundRuleMatchedTransactions);
        }

        /// <summary>
        /// Replaces the container's BankFeedJournalLines with whatever the service returns for the
        /// approval; no lock or transaction scope is taken here.
        /// </summary>
        private void ApproveTransaction(
            IBankFeedsMatchTransactionContainer container,
            int accountId,
            IEnumerable<IBankFeedApproveJournalLine> bankFeedJournalLines)
        {
            container.BankFeedJournalLines = BankFeedsService.ApproveTransaction(accountId, bankFeedJournalLines);
        }

        /// <summary>
        /// This and the next few methods forward directly to BankFeedsService, with no lock, scope
        /// or checks of their own.
        /// </summary>
        public void UnapproveTransaction(IEnumerable<IBankFeedJournalLine> bankFeedJournalLines)
        {
            BankFeedsService.UnapproveTransaction(bankFeedJournalLines);
        }

        public void HideTransactions(IEnumerable<int> bankFeedTransactionIds)
        {
            BankFeedsService.HideTransactions(bankFeedTransactionIds);
        }

        public void UnhideTransactions(IEnumerable<int> bankFeedTransactionIds)
        {
            BankFeedsService.UnhideTransactions(bankFeedTransactionIds);
        }

        public void SaveNoteForTransaction(int bankFeedTransactionId, string note)
        {
            BankFeedsService.UpdateBankFeedsTransactionNote(bankFeedTransactionId, note);
        }

        /// <summary>
        /// Forwards to the match service and returns the proposals that the given rules produce for
        /// one account.
        /// </summary>
        public IEnumerable<IBankFeedMatchProposedLine> GetProposedTransactionsBasedOnRules(int accountId, int[] ruleIds)
        {
            return MatchTransactionsService.GetProposedTransactionsBasedOnRules(accountId, ruleIds);
        }

        /// <summary>
        /// Uses its own lock name, lock_bank_transaction_approve, so approvals run one at a time on
        /// a SQL Azure database but do not wait for allocations, which use a different lock. On a
        /// 60-second lock timeout, the caller gets a response with a single approval line plus the
        /// error.
        /// </summary>
        public IBankTransactionApprovalResponse ApproveBankTransaction(IBankTransactionApprovalRequest request)
        {
            try
            {
                if (CompanyFile.Connection is ISAPIConnection sapiConnection && sapiConnection.IsSqlAzureConnection)
                {
                    var sqlDistributedLock = new SqlServer.SqlDistributedLock("lock_bank_transaction_approve", sapiConnection.ConnectionString);

                    using (sqlDistributedLock.Acquire(TimeSpan.FromSeconds(60)))
                    {
                        return BankFeedsService.ApproveBankTransaction(request);
                    }
                }

                return BankFeedsService.ApproveBankTransaction(request);
            }
            catch (TimeoutException e)
            {
                return new BankTransactionApprovalResponse
                {
                    JournalLines = new[]
                    {
                        new BankTransactionApprovalLine
                        {
                            // A null request still yields a response, with transaction id 0.
                            BankFeedTransactionId = request?.BankFeedTransactionId ?? 0
                        }
                    },
                    Error = new BankTransactionOperationError
                    {
                        Code = BankTransactionOperationErrorCode.DistributedLockAcquireTimeoutError,
                        Exception = e
                    }
                };
            }
        }
        #endregion

        /// <summary>
        /// Picks the default bank-feed account for a user who has not selected one. With
        /// SearchAccountsByName set, the alphabetically first account name wins; otherwise accounts
        /// are ordered by AccountType, then by Identifier. Returns null when no account is
        /// associated with a bank feed.
        /// </summary>
        public int? GetFirstBankFeedAccountId()
        {
            var userPref = UserPreferencesService.GetPreferences(CompanyFile.CurrentUser.Id);
            var lookupValues = PresentationLookupService.GetDetailAccountLookupsForAssociatedBankFeeds();
            return userPref.SearchAccountsByName ?
                lookupValues.OrderBy(a => a.AccountName).FirstOrDefault()?.Id
              : lookupValues.OrderBy(a => a.AccountType).ThenBy(a => a.Identifier).FirstOrDefault()?.Id;
        }

    }
}
