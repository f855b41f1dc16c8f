// Stand-in for the product's API model of bank feeds (VALNEVIK.Huxley.API.BankFeeds): the bank feed entities, the matches the
// business layer proposes and the enums that name them. Their instances are the generic entity stand-in or the DTO classes.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.BankFeeds
{
    public enum BankFeedMatchingType
    {
        AutoMatch,
        ProposedFromRule,
        AutoCreate
    }

    public enum BankFeedRuleType
    {
        SpendReceiveRule,
        ContactsBasedSpendReceiveRule,
        RefundRule
    }

    public enum BankFeedMatchTransactionFilterType
    {
        Unapproved
    }

    public enum BankTransactionOperationErrorCode
    {
        DistributedLockAcquireTimeoutError
    }

    public interface IBankFeedRule : IAggregateRoot
    {
    }

    public interface IBankFeedAccount : IAggregateRoot
    {
        int? AccountId { get; set; }
        int? AccountIdDbValue { get; set; }
        bool IsLinkedAccountAutoCreated { get; set; }
        string TranslatorAccountId { get; set; }
    }

    public interface IBankFeedLocation : IEntity
    {
    }

    public interface IBankFeedJob : IEntity
    {
    }

    public interface IBankFeedJournalLine : IEntity
    {
    }

    /// <summary>A statement file imported into an account's bank feed (the import history lists them).</summary>
    public interface IBankFeedImportInformation : IEntity
    {
        int AccountId { get; set; }
        string FileName { get; set; }
    }

    /// <summary>A line of an account's bank feed; one imported from a file names the import it came with.</summary>
    public interface IBankFeedTransactionLine : IEntity
    {
        int? AccountId { get; set; }
        int? BankFeedEventId { get; set; }
        DateTime Date { get; set; }
        decimal Amount { get; set; }
        string Description { get; set; }
    }

    public interface IBankFeedMatchTransactions
    {
        IEnumerable<IBankFeedMatchProposedLine> MatchBankTransactionsProposedFromRule { get; }
        IEnumerable<IMatchBankTransactionsWithJournalLines> MatchBankTransactionsWithJournalLines { get; }
        IEnumerable<IMatchBankTransactionWithAllocatableBusinessEvent> MatchBankTransactionsWithAllocatableBusinessEvents { get; }
        IEnumerable<IMatchMultiBankTransactionsToCreateTransfer> MatchMultiBankTransactionsToCreateTransfer { get; }
        IEnumerable<IBankFeedMatchJournalLine> JournalLines { get; }
    }

    public interface IBankFeedMatchProposedLine
    {
        int BankFeedTransactionId { get; }
        int BankFeedRuleId { get; }
        BankFeedRuleType BankFeedRuleType { get; }
    }

    public interface IBankFeedMatchJournalLine
    {
        int JournalLineId { get; }
        int? BusinessEventId { get; }
        string EventId { get; }
    }

    public interface IMatchBankTransactionsWithJournalLines
    {
        int BankFeedTransactionId { get; }
        int JournalLineId { get; }
        int? BusinessEventId { get; }
        bool IsMatchedByRefundRule { get; }
        string SettlementId { get; }
    }

    public interface IMatchBankTransactionWithAllocatableBusinessEvent
    {
        int BankFeedTransactionId { get; }
        DateTime BankFeedTransactionDate { get; }
        int BusinessEventId { get; }
        BusinessEventOfType EventType { get; }
        decimal AmountToAllocate { get; }
        int? CardId { get; }
        string TextField { get; }
    }

    public interface IMatchBankTransactionWithBusinessEvent
    {
        int BankFeedTransactionId { get; }
        int BusinessEventId { get; }
    }

    public interface IMatchMultiBankTransactionsToCreateTransfer
    {
        int FromAccountId { get; }
        int ToAccountId { get; }
        int FromBankFeedTransactionId { get; }
        int ToBankFeedTransactionId { get; }
        DateTime FromBankFeedTransactionDate { get; }
        decimal Amount { get; }
        int TransferEventId { get; }
    }

    public interface IMatchBankFeedTransactionsWithTransferEvents
    {
    }

    public interface IBankFeedApproveJournalLine
    {
        int BankFeedTransactionId { get; }
        int? JournalLineId { get; }
        int? BusinessEventId { get; }
        string EventId { get; }
        int? BankFeedRuleId { get; }
        BankFeedMatchingType MatchingType { get; }
        int? AccountId { get; }
    }

    public interface IBankFeedRecordSuggestionDismissalPair
    {
        int BankFeedTransactionId { get; }
        int BusinessEventId { get; }
    }

    /// <summary>Which unreconciled journal lines a bank feed transaction may be matched to: of an account, within dates.</summary>
    public interface IBankFeedsFindTransactionFilter
    {
        int? AccountId { get; set; }
        DateTime? DateFrom { get; set; }
        DateTime? DateTo { get; set; }
    }
}
