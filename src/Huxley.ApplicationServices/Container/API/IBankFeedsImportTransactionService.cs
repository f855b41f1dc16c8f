/*
 * Declares bank feed import operations: every import or read returns the same
 * IBankFeedsImportTransactionObject shape, while deletion returns nothing.
 */
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IBankFeedsImportTransactionService : IService
    {
        /// <summary>
        /// The file arrives as a raw byte array with its name; callers that omit dateFormat get
        /// ImportDateFormat.AutoDetect.
        /// </summary>
        IBankFeedsImportTransactionObject ImportTransactions(int accountId, string fileName, byte[] data, ImportDateFormat dateFormat = ImportDateFormat.AutoDetect);
        IBankFeedsImportTransactionObject GetImportFileHistoryForAccount(int accountId);
        IBankFeedsImportTransactionObject GetImportedTransactionsFromFile(int bankFeedEventId);
        void DeleteImport(int bankFeedEventId);
    }
}
