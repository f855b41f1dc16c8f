// Stand-in for the business layer's bank feed services (VALNEVIK.Huxley.API.Services.BankFeeds and .Import): their contracts,
// answered by the generic service stand-in; the bank feeds' matching and approving rules are not rebuilt.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Services.Banking;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.BankFeeds
{
    public enum ImportDateFormat
    {
        AutoDetect
    }

    public interface IBankFeedsMatchTransactionFilter
    {
        int? AccountId { get; set; }
        DateTime? StartDate { get; set; }
        DateTime? EndDate { get; set; }
        BankFeedMatchTransactionFilterType SelectedTransactionType { get; set; }
    }

    public interface IBankFeedsMatchTransactionWithTransferEventsFilter
    {
    }

    public interface IBankTransactionAllocationLine
    {
        int BankFeedTransactionId { get; }
    }

    public interface IBankFeedAllocationResponse
    {
    }

    public interface IBankTransactionApprovalRequest
    {
        int BankFeedTransactionId { get; }
    }

    public interface IBankTransactionApprovalResponse
    {
    }

    public interface IBankFeedsService : IService
    {
        IBankFeedAllocationResponse ReallocateBankTransaction(IBankTransactionAllocationLine bankFeedTransactionLine, int businessEventId, bool shouldPersistMatchingType);
        IBankFeedAllocationResponse AllocateBankTransaction(IBankTransactionAllocationLine bankFeedTransactionLine);
        IEnumerable<IBankFeedJournalLine> ApproveTransaction(int accountId, IEnumerable<IBankFeedApproveJournalLine> bankFeedJournalLines, bool returnJournalLines = false);
        void UnapproveTransaction(IEnumerable<IBankFeedJournalLine> bankFeedJournalLines);
        void HideTransactions(IEnumerable<int> bankFeedTransactionIds);
        void UnhideTransactions(IEnumerable<int> bankFeedTransactionIds);
        void UpdateBankFeedsTransactionNote(int bankFeedTransactionId, string note);
        IBankTransactionApprovalResponse ApproveBankTransaction(IBankTransactionApprovalRequest request);
        IEnumerable<IBankFeedRecordSuggestionDismissalPair> FilterRecordDismissals(IEnumerable<IBankFeedRecordSuggestionDismissalPair> candidates);
    }

    public interface IMatchTransactionsService : IService
    {
        IEnumerable<IMatchBankFeedTransactionsWithTransferEvents> GetMatchBankFeedTransactionsWithTransferEvents(IBankFeedsMatchTransactionWithTransferEventsFilter filter);
        IBankFeedMatchTransactions GetMatchTransactions(IBankFeedsMatchTransactionFilter filter);
        IBankFeedMatchTransactions GetAutoMatchTransactions(IBankFeedsMatchTransactionFilter filter);
        IEnumerable<IBankFeedMatchProposedLine> GetProposedTransactionsBasedOnRules(int accountId, int[] ruleIds);
    }

    public interface IBankFeedRuleService : IService
    {
        IEnumerable<IBankFeedRule> GetRuleByIdWithAccountsAllocationsConditions(int[] ruleIds);
        IEnumerable<IBankFeedRule> GetAllRulesWithAccounts();
        void SaveChanges(IBankFeedRule rule);
    }

    public interface IBankFeedAccountService : IService
    {
        IEnumerable<IBankFeedAccount> GetBankFeedAccounts();
        Tuple<DateTime?, decimal?> GetLatestClosingBalance(int accountId);
        bool HasUnassociatedAccountWithBankTransaction();
        IEnumerable<int> AssociateBankFeedWithAccount(IEnumerable<IBankFeedAccount> bankFeedAccounts);
        void MergeBankFeedAccounts(int bankFeedAccountId1, int bankFeedAccountId2);
        void DeleteBankFeedWithAccount(int[] bankFeedAccountIds);
    }
}

namespace VALNEVIK.Huxley.API.Services.BankFeeds.Import
{
    /// <summary>A bank feed's transactions, handed to the import to store.</summary>
    public interface IBankFeedImportObject
    {
        IEnumerable<IBankFeedTransactionLine> BankFeedTransactionLines { get; set; }
    }

    public interface IBankFeedFileImportObject
    {
        IBankStatementInformation BankStatementInformation { get; set; }
        IEnumerable<IBankStatementLine> BankStatementLines { get; set; }
    }

    public interface IBankFeedImportService : IService
    {
        int Import(IBankFeedImportObject importObject);
        int Import(int accountId, string fileName, IBankFeedFileImportObject fileImportObject, ImportDateFormat dateFormat);
        IBankFeedFileImportObject GetNewBankFeedFileImportObject();
        IEnumerable<IBankFeedImportInformation> GetBankFeedImportInformation(int accountId);
        IEnumerable<IBankFeedTransactionLine> GetBankFeedImportTransactions(int bankFeedEventId);
        void DeleteImportInformationAndTransactions(int bankFeedEventId);
    }
}
