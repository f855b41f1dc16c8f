/*
 * Imports bank feed transactions through the bank feed import service. On a SQL Azure connection,
 * the import runs inside a named distributed lock.
 */
using System;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.BankFeeds.Import;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.BankFeeds.DistributedLock.SqlServer;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Implementation of the operations provided by the BankFeedsInsertTransactions endpoint
    /// </summary>
    [RegisterProfiledType(typeof(IBankFeedsInsertTransactionContainerService), ProductCode.Everything, ComplianceRegion.All)]
    [EndpointContract(typeof(IBankFeedsInsertTransactionContainerService))]
    public class BankFeedsInsertTransactionContainerService : ApplicationServiceBase, IBankFeedsInsertTransactionContainerService
    {
        private IBankFeedImportService _bankFeedImportService;

        public BankFeedsInsertTransactionContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        public int InsertBankFeedTransactions(IBankFeedImportObject importObject)
        {
            // Any connection that is not an ISAPIConnection, or is not SQL Azure, takes the
            // unlocked path at the end.
            var connection = CompanyFile.Connection as ISAPIConnection;
            if (connection != null && connection.IsSqlAzureConnection)
            {
                // The lock name is fixed and the lock uses the company's connection string, so
                // concurrent inserts against the same database run one at a time.
                var dLock = new SqlDistributedLock("lock_bank_transaction_insert", connection.ConnectionString);

                // Waits up to 90 seconds to acquire the lock. The using block releases it when the
                // import returns or throws.
                using (dLock.Acquire(TimeSpan.FromSeconds(90)))
                {
                    return BankFeedImportService.Import(importObject);
                }
            }

            return BankFeedImportService.Import(importObject);
        }

        /// <summary>
        /// Created through the application factory with the company file on first use, then reused
        /// for this instance.
        /// </summary>
        private IBankFeedImportService BankFeedImportService => _bankFeedImportService ?? (_bankFeedImportService = CompanyFile.Application.CreateService<IBankFeedImportService>(CompanyFile));
    }
}
