/*
 * Serializable result carrier for the bank-feed import service. Depending on the call, it holds
 * the found and imported transaction counts, an account's import history, or one import's
 * transaction lines, and each call fills only part of it.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.BankFeeds;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    [Serializable]
    public class BankFeedsImportTransactionObject : IBankFeedsImportTransactionObject
    {
        public int TotalTransactions { get; set; }
        public int ImportedTransactions { get; set; }
        public IList<IBankFeedImportInformation> BankFeedImportInformationLines { get; set; }
        public IList<IBankFeedTransactionLine> BankFeedTransactionLines { get; set; }
    }
}
