/*
 * Wraps bank-feed file imports. It parses a statement file and imports its lines into an account,
 * lists an account's import history, lists the transactions from one import, and deletes an
 * import. Each method packs its result into a new BankFeedsImportTransactionObject and fills only
 * the fields that operation concerns. The statement import and bank feed import services are
 * created on first use and kept for the lifetime of this instance.
 */
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.API.Services.BankFeeds.Import;
using VALNEVIK.Huxley.API.Services.Banking;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.IAPI;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    [RegisterProfiledTypeAttribute(typeof (IBankFeedsImportTransactionService), ProductCode.ACCOUNTRIGHT, ComplianceRegion.AU)]
    [EndpointContract(typeof (IBankFeedsImportTransactionService))]
    public class BankFeedsImportTransactionService : Service, IBankFeedsImportTransactionService
    {
        private IBankFeedImportService _bankFeedImportService;
        private IStatementImportService _statementImportService;

        public BankFeedsImportTransactionService(ICompanyFile cf) : base(cf)
        {
        }

        /// <summary>
        /// An accountId of 0 returns an object with both counts at 0, without reading the file.
        /// fileName and dateFormat are used only by the final Import call.
        /// </summary>
        public IBankFeedsImportTransactionObject ImportTransactions(int accountId, string fileName, byte[] data, ImportDateFormat dateFormat = ImportDateFormat.AutoDetect)
        {
            var returnObject = new BankFeedsImportTransactionObject();

            if (accountId != 0)
            {
                var statementImportResult = StatementImportService.ImportTransactionsFromFile(data);
                var count = statementImportResult.BankStatementLines.Count();
                var failedImportCount = statementImportResult.StatementImportResults.Count(x => x.Type == ImportResultType.Error);
                // The total counts failed entries as well as parsed lines. For example, 8 parsed
                // lines and 2 error results give a TotalTransactions of 10. A file whose entries
                // all failed still passes the check below and reaches Import with no lines.
                count = count + failedImportCount;

                if (count > 0)
                {
                    returnObject.TotalTransactions = count;

                    var fileImportObject = BankFeedImportService.GetNewBankFeedFileImportObject();
                    fileImportObject.BankStatementInformation = statementImportResult.BankStatementInformation;
                    fileImportObject.BankStatementLines = statementImportResult.BankStatementLines;

                    // ImportedTransactions is whatever number Import reports, so it can be lower
                    // than TotalTransactions.
                    returnObject.ImportedTransactions = BankFeedImportService.Import(accountId, fileName, fileImportObject, dateFormat);
                }
                else
                {
                    // Thrown only when the file produced neither lines nor error results.
                    throw new HuxleyServiceException(ExceptionCodes.BankFeedNoTransactionsToImportFromFile, "No transactions to import from file");
                }
            }

            return returnObject;
        }

        /// <summary>
        /// With an accountId of 0, BankFeedImportInformationLines is left null rather than empty.
        /// </summary>
        public IBankFeedsImportTransactionObject GetImportFileHistoryForAccount(int accountId)
        {
            var returnObject = new BankFeedsImportTransactionObject();

            if (accountId != 0)
            {
                returnObject.BankFeedImportInformationLines = BankFeedImportService.GetBankFeedImportInformation(accountId).ToList();
            }
            

            return returnObject;
        }

        /// <summary>
        /// Unlike the account-based methods, this one has no zero check and always queries the
        /// import service.
        /// </summary>
        public IBankFeedsImportTransactionObject GetImportedTransactionsFromFile(int bankFeedEventId)
        {
            var returnObject = new BankFeedsImportTransactionObject();
            var importedTransactions = BankFeedImportService.GetBankFeedImportTransactions(bankFeedEventId).ToList();
            returnObject.BankFeedTransactionLines = importedTransactions;
            return returnObject;
        }

        /// <summary>
        /// Removes an import's information together with its transactions through the import
        /// service.
        /// </summary>
        public void DeleteImport(int bankFeedEventId)
        {
            BankFeedImportService.DeleteImportInformationAndTransactions(bankFeedEventId);
        }

        #region Private Members

        private IBankFeedImportService BankFeedImportService
        {
            // The ?? assignment creates the service on the first read and returns that same
            // instance on later reads.
            get { return _bankFeedImportService ?? (_bankFeedImportService = CompanyFile.Application.CreateService<IBankFeedImportService>(CompanyFile)); }
        }

        private IStatementImportService StatementImportService
        {
            get { return _statementImportService ?? (_statementImportService = CompanyFile.Application.CreateService<IStatementImportService>(CompanyFile)); }
        }

        #endregion
    }
}
