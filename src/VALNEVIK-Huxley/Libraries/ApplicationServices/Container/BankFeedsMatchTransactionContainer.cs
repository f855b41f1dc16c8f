/*
 * Holds the data for matching bank feed transactions: match results, transfer-event matches,
 * journal lines, applied rules, the selected account and balance figures, all set by callers.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    public class BankFeedsMatchTransactionContainer : IBankFeedsMatchTransactionContainer
    {
        public IBankFeedMatchTransactions MatchTransactions { get; set; }

        public IEnumerable<IMatchBankFeedTransactionsWithTransferEvents> MatchBankFeedTransactionsWithTransferEvents { get; set; }

        /// <summary>
        /// Nullable, so callers can leave the selected account unset.
        /// </summary>
        public int? SelectedBankFeedAccount { get; set; }

        public IEnumerable<IBankFeedJournalLine> BankFeedJournalLines { get; set; }

        public bool HasUnassociatedAccountWithBankTransaction { get; set; }

        public IEnumerable<IBankFeedRule> AppliedTransactionRules { get; set; }

        public DateTime? BankBalanceDate { get; set; }

        public decimal? BankLatestClosingBalance { get; set; }

        /// <summary>
        /// Nothing here derives this from the other balance fields; it stays null until a caller
        /// sets it.
        /// </summary>
        public decimal? CalculatedBalance { get; set; }
    }
}
