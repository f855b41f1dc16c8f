/*
 * Manages bank feed accounts through a container service. Setup loads the bank feed lookup values
 * and the current bank feed accounts into the container. Processing first associates the submitted
 * feed accounts with ledger accounts. It then bulk-deletes every account id that association
 * returns, and only logs the validation codes from that delete before handing over to base
 * processing. The bank feed account service is created on first use and reused for the life of the
 * instance. DeleteBankFeedAccount removes a feed and, when its linked account was auto-created,
 * that account as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Security;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Domain.LLBLGen;
using VALNEVIK.Huxley.PresentationDomain;
using VALNEVIK.Huxley.Services.API.Configuration;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.Services.Configuration;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IManageBankFeedsContainerService), ProductCode.Any, ComplianceRegion.Any)]
	[EndpointContract(typeof(IManageBankFeedsContainerService))]
    public class ManageBankFeedsContainerService : ObjectContainerBusinessServiceBase<ManageBankFeedsContainer, IManageBankFeedsContainer>, IManageBankFeedsContainerService
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Backing field for BankFeedAccountService; it stays null until the property is first
        /// read.
        /// </summary>
        private IBankFeedAccountService _bankfeedAccountService;

        public ManageBankFeedsContainerService(ICompanyFile cf) : base(cf)
        {
            _logger = LogManager.GetCurrentClassLogger();
        }

        private IBankFeedAccountService BankFeedAccountService
        {
            // Creates the service on first access and caches it, so setup, processing, merge and
            // delete all share one instance.
            get { return _bankfeedAccountService ?? (_bankfeedAccountService = CreateService<IBankFeedAccountService>()); }
        }

        /// <summary>
        /// Base setup runs first, then the bank feed lookup values, then the live account list, so
        /// a new composite starts with the accounts as they are now.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<ManageBankFeedsContainer> composite)
        {
            base.SetupCompositeObject(composite);

            SetLookupValues(composite, SetType.BankFeedAccount);

            composite.ObjectContainer.BankFeedAccounts = BankFeedAccountService.GetBankFeedAccounts();
            
        }

        /// <summary>
        /// Processes the manage bank feeds container. Main 'submit' endpoint.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="context"></param>
        /// <param name="container"></param>
        /// <param name="ignoreWarnings">Ignore warning validations if set to true.</param>
        /// <returns></returns>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IManageBankFeedsContainer container, bool ignoreWarnings)
        {
            // The ids returned here are treated as accounts to remove. An empty result skips the
            // bulk delete entirely.
            var deletedAccountIds = BankFeedAccountService.AssociateBankFeedWithAccount(container.BankFeedAccounts);

            if (deletedAccountIds.Any())
            {
                // It could be that we manually merged an existing bank feed with an existing account, which meant that account b/c redundant and were deleted.
                var deleteResult = InvokeBulkDeleteAccountNewStack(CompanyFile, deletedAccountIds.ToArray(), 
                                                                   returnValidationWarnings: false, ignoreHeaderAccountDeleteRegisterValuesRule: false);

                // A null or empty result means the delete raised nothing. Otherwise the codes are
                // joined, e.g. "A; B", and only logged; they are not added to the results this
                // method returns.
                if (deleteResult != null && deleteResult.Any())
                {
                    var deleteAccErrors = string.Join("; ", deleteResult.Select(v => v.Code));
                    _logger.Warning("Validation errors when deleting auto-created accounts: {0}", deleteAccErrors);
                }
            }

            // The returned results come from base processing alone; warnings from the account
            // delete above never appear in them.
            return base.PerformProcessing(session, context, container, ignoreWarnings);
        }

        private IEnumerable<IValidationResult> InvokeBulkDeleteAccountNewStack(ICompanyFile companyFile, int[] accountIds, bool returnValidationWarnings, bool ignoreHeaderAccountDeleteRegisterValuesRule)
        {
            // The named operation runs through RunNewStack. returnValidationWarnings is negated
            // first, so the callers here, which pass false, send true as that argument.
            return RunNewStack.Execute<IEnumerable<IValidationResult>>("InvokeBulkDeleteAccount", companyFile, accountIds, !returnValidationWarnings, ignoreHeaderAccountDeleteRegisterValuesRule);
        }

        /// <summary>
        /// Out parameter accepting list of bank feed accounts updated.
        /// </summary>
        /// <param name="container"></param>
        /// <param name="results"></param>
        /// <param name="updatedAccounts"></param>
        /// <returns></returns>
        public bool ProcessContainer(IManageBankFeedsContainer container, out IEnumerable<IValidationResult> results,
            out IEnumerable<IBankFeedAccount> updatedAccounts)
        {
            // The finally block sets updatedAccounts even when base processing throws, and it
            // reads the container after processing, so any changes made during it are reflected.
            try
            {
                return base.ProcessContainer(container, out results);
            }
            finally
            {
                updatedAccounts = container.BankFeedAccounts;
            }
        }

        /// <summary>
        /// Same as the overload above, but without a results out parameter; updatedAccounts is
        /// again read in a finally block.
        /// </summary>
        public void ProcessContainer(IManageBankFeedsContainer container, out IEnumerable<IBankFeedAccount> updatedAccounts)
        {
            try
            {
                ProcessContainer(container);
            }
            finally
            {
                updatedAccounts = container.BankFeedAccounts;
            }
        }

        public void MergeBankFeedAccounts(int bankFeedAccountId1, int bankFeedAccountId2)
        {
            // Passes both ids straight to the service, with no checks here.
            BankFeedAccountService.MergeBankFeedAccounts(bankFeedAccountId1, bankFeedAccountId2);
        }

        public IEnumerable<IValidationResult> DeleteBankFeedAccount(IBankFeedAccount bankFeedAccount)
        {
            // Collects only results from deleting the auto-created account; the feed deletion adds
            // none.
            var results = new List<IValidationResult>();

            try
            {
                BankFeedAccountService.DeleteBankFeedWithAccount(new[] { bankFeedAccount.Id });
            }
            catch (Exception ex)
            {
                // A failed feed delete is logged and rethrown, so the linked account is never
                // touched in that case.
                _logger.Error("Failed to delete BankFeedAccount {0} with error message: {1}", bankFeedAccount.Id,
                              ex.Message);
                throw;
                
            }

            // The account is deleted only when an account id is present and the link is flagged as
            // auto-created; in every other case an empty list is returned.
            if (bankFeedAccount.AccountIdDbValue.HasValue && bankFeedAccount.IsLinkedAccountAutoCreated)
            {
                try
                {
                    var results2 = InvokeBulkDeleteAccountNewStack(CompanyFile, new[] { bankFeedAccount.AccountIdDbValue.Value }, false, false);
                    if (results2 != null && results2.Any())
                    {
                        results.AddRange(results2);

                        var deleteAccErrors = string.Join("; ", results2.Select(v => v.Code));
                        _logger.Warning("Validation errors when deleting auto-created account {0}: {1}", bankFeedAccount.AccountIdDbValue.Value, deleteAccErrors);
                    }
                }
                catch (Exception ex)
                {
                    // A failure here is logged and swallowed, because the feed itself is already
                    // deleted; the caller then gets whatever results were gathered so far.
                    _logger.Error("Failed to delete auto-created account {0} with error message: {1}", bankFeedAccount.AccountIdDbValue.Value, ex.Message);
                }
            }

            return results;
        }
    }
}
