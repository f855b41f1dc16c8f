/*
 * Holds the state of a bank feed matching screen: the match set, transfer-event matches, journal
 * lines and applied rules, plus balance figures that may be absent.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IBankFeedsMatchTransactionContainer : IObjectContainer
    {
        IBankFeedMatchTransactions MatchTransactions { get; set; }
        IEnumerable<IMatchBankFeedTransactionsWithTransferEvents> MatchBankFeedTransactionsWithTransferEvents { get; set; }
        int? SelectedBankFeedAccount { get; set; }
        IEnumerable<IBankFeedJournalLine> BankFeedJournalLines { get; set; }
        bool HasUnassociatedAccountWithBankTransaction { get; set; }
        IEnumerable<IBankFeedRule> AppliedTransactionRules { get; set; }
        /// <summary>
        /// The balance date, latest closing balance and calculated balance are nullable, so callers
        /// must handle null separately from a zero balance.
        /// </summary>
        DateTime? BankBalanceDate { get; set; }
        decimal? BankLatestClosingBalance { get; set; }
        decimal? CalculatedBalance { get; set; }
    }
}
