// Stand-in for the product's data transfer objects (VALNEVIK.Huxley.Domain.LLBLGen.DTOs): the bank feed matches, approvals and
// responses this layer builds, as plain classes with the properties it sets.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Services.BankFeeds;

namespace VALNEVIK.Huxley.Domain.LLBLGen
{
}

namespace VALNEVIK.Huxley.Domain.LLBLGen.DTOs
{
    public class BankFeedApproveJournalLine : IBankFeedApproveJournalLine
    {
        public int BankFeedTransactionId { get; set; }
        public int? JournalLineId { get; set; }
        public int? BusinessEventId { get; set; }
        public string EventId { get; set; }
        public int? BankFeedRuleId { get; set; }
        public BankFeedMatchingType MatchingType { get; set; }
        public int? AccountId { get; set; }
    }

    public class MatchBankTransactionWithBusinessEvent : IMatchBankTransactionWithBusinessEvent
    {
        public int BankFeedTransactionId { get; set; }
        public int BusinessEventId { get; set; }
    }

    public class MatchMultiBankTransactionsToCreateTransfer : IMatchMultiBankTransactionsToCreateTransfer
    {
        public int FromAccountId { get; set; }
        public int ToAccountId { get; set; }
        public int FromBankFeedTransactionId { get; set; }
        public int ToBankFeedTransactionId { get; set; }
        public DateTime FromBankFeedTransactionDate { get; set; }
        public decimal Amount { get; set; }
        public int TransferEventId { get; set; }
    }

    public class BankFeedRecordSuggestionDismissalPair : IBankFeedRecordSuggestionDismissalPair
    {
        public int BankFeedTransactionId { get; set; }
        public int BusinessEventId { get; set; }
    }

    public class BankFeedsMatchTransactionFilterDTO : IBankFeedsMatchTransactionFilter
    {
        public int? AccountId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public BankFeedMatchTransactionFilterType SelectedTransactionType { get; set; }
    }

    public class BankTransactionOperationError
    {
        public BankTransactionOperationErrorCode Code { get; set; }
        public Exception Exception { get; set; }
    }

    public class BankFeedAllocationResponse : IBankFeedAllocationResponse
    {
        public int BankFeedTransactionId { get; set; }
        public BankTransactionOperationError Error { get; set; }
    }

    public class BankTransactionApprovalLine
    {
        public int BankFeedTransactionId { get; set; }
    }

    public class BankTransactionApprovalResponse : IBankTransactionApprovalResponse
    {
        public IEnumerable<BankTransactionApprovalLine> JournalLines { get; set; }
        public BankTransactionOperationError Error { get; set; }
    }
}
