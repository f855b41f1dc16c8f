/*
 * Carries what the bank feed import service returns: two int counters plus settable lists of
 * import information lines and bank feed transaction lines.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IBankFeedsImportTransactionObject
    {
        int TotalTransactions { get; set; }
        int ImportedTransactions { get; set; }
        IList<IBankFeedImportInformation> BankFeedImportInformationLines { get; set; }
        IList<IBankFeedTransactionLine> BankFeedTransactionLines { get; set; }
    }
}
