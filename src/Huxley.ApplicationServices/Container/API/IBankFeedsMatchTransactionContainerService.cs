/*
 * Declares the bank feed matching operations on a match-transaction container. Reads and approval
 * come in overload pairs: one takes object set versions and returns the container inside an
 * ICompositeObject, the other returns the bare container.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.BankFeeds;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IBankFeedsMatchTransactionContainerService : IObjectContainerBusinessService<IBankFeedsMatchTransactionContainer>
    {
        /// <summary>
        /// Pick this overload when the composite's lookup and reference maps are needed as well as
        /// the container.
        /// </summary>
        ICompositeObject<IBankFeedsMatchTransactionContainer> GetMatchTransactionsByAccountId(IEnumerable<IObjectSetVersion> objectSetVersions, IBankFeedsMatchTransactionFilter filter);
        IBankFeedsMatchTransactionContainer GetMatchTransactionsByAccountId(IBankFeedsMatchTransactionFilter filter);
        ICompositeObject<IBankFeedsMatchTransactionContainer> GetMatchTransactionsByTransferEvents(IEnumerable<IObjectSetVersion> objectSetVersions, IBankFeedsMatchTransactionWithTransferEventsFilter filter);
        IBankFeedsMatchTransactionContainer GetMatchTransactionsByTransferEvents(IBankFeedsMatchTransactionWithTransferEventsFilter filter);
        /// <summary>
        /// Unlike AllocateBankTransaction, this also takes an existing business event id;
        /// shouldPersistMatchingType is false when omitted.
        /// </summary>
        IBankFeedAllocationResponse ReallocateBankTransaction(IBankTransactionAllocationLine bankFeedTransactionLine, int businessEventId, bool shouldPersistMatchingType = false);
        IBankFeedAllocationResponse AllocateBankTransaction(IBankTransactionAllocationLine bankFeedTransactionLine);
        ICompositeObject<IBankFeedsMatchTransactionContainer> ApproveTransaction(IEnumerable<IObjectSetVersion> objectSetVersions, int accountId, IEnumerable<IBankFeedApproveJournalLine> bankFeedJournalLines);
        IBankFeedsMatchTransactionContainer ApproveTransaction(int accountId, IEnumerable<IBankFeedApproveJournalLine> bankFeedJournalLines);
        /// <summary>
        /// MatchAndApproveTransactions is keyed either by a string account id or by a match filter;
        /// both overloads return a composite.
        /// </summary>
        ICompositeObject<IBankFeedsMatchTransactionContainer> MatchAndApproveTransactions(IEnumerable<IObjectSetVersion> objectSetVersions, string translatorAccountId);
        ICompositeObject<IBankFeedsMatchTransactionContainer> MatchAndApproveTransactions(IEnumerable<IObjectSetVersion> objectSetVersions, IBankFeedsMatchTransactionFilter filter);
        IEnumerable<IMatchMultiBankTransactionsToCreateTransfer> CreateTransferMoneyBasedMatchedTransactions(IEnumerable<IMatchMultiBankTransactionsToCreateTransfer> matchMultiBankTransactionsToCreateTransfer);
        /// <summary>
        /// Returns a concrete List of journal lines rather than a container.
        /// </summary>
        List<IBankFeedJournalLine> ApproveTransactions(IEnumerable<IBankFeedApproveJournalLine> bankFeedApproveTransferJournalLines);
        /// <summary>
        /// Unapprove takes full journal lines, while hide and unhide take only bank feed
        /// transaction ids.
        /// </summary>
        void UnapproveTransaction(IEnumerable<IBankFeedJournalLine> bankFeedJournalLines);
        void HideTransactions(IEnumerable<int> bankFeedTransactionIds);
        void UnhideTransactions(IEnumerable<int> bankFeedTransactionIds);
        void SaveNoteForTransaction(int bankFeedTransactionId, string note);
        /// <summary>
        /// Rule ids arrive as an array; the proposed lines come back as a sequence.
        /// </summary>
        IEnumerable<IBankFeedMatchProposedLine> GetProposedTransactionsBasedOnRules(int accountId, int[] ruleIds);
        IBankTransactionApprovalResponse ApproveBankTransaction(IBankTransactionApprovalRequest request);
        /// <summary>
        /// The return is nullable, so callers must handle null.
        /// </summary>
        int? GetFirstBankFeedAccountId();
    }
}
