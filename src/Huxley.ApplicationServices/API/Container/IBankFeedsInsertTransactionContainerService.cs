/*
 * Service contract that inserts the transactions of one bank feed import object and answers with
 * an int.
 */
using VALNEVIK.Huxley.API.Services.BankFeeds.Import;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface IBankFeedsInsertTransactionContainerService : IService
    {
        int InsertBankFeedTransactions(IBankFeedImportObject importObject);
    }
}
