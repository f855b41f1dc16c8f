/*
 * Declares the pay superannuation service: reversal loading, copying into a manage payments
 * container, processing with or without a reset against the client's cached state, a journal
 * recap, batch authorisation, and status checks and syncs against a super service.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.MSuper;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPaySuperannuationContainerService : IObjectContainerBusinessService<IPaySuperannuationContainer>
    {
        ICompositeObject<IPaySuperannuationContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id);
        IManagePaymentsContainer CopyPaySuperContainerToManagePaymentsContainer(IPaySuperannuationContainer container);
        /// <summary>
        /// This has the same shape as the pay liabilities ProcessContainer: a bool, validation
        /// results, and a nullable updated id.
        /// </summary>
        bool ProcessContainer(IPaySuperannuationContainer container, out IEnumerable<IValidationResult> results, out int? updatedId);
        IJournalTransaction RecapJournalTransaction(IPaySuperannuationContainer container);
        ISuperBatchPayment AuthorisePayment(ISuperBatchPayment batchPayment);
        /// <summary>
        /// Unlike ProcessContainer, this takes the client's cached object set versions and returns
        /// a composite object instead of an updated id.
        /// </summary>
        ICompositeObject<IPaySuperannuationContainer> ProcessContainerWithReset(IPaySuperannuationContainer container, IEnumerable<IObjectSetVersion> clientCacheState, out IEnumerable<IValidationResult> results);
        LiveSuperServiceRegisterStatus CheckAndUpdateLiveSuperRegistrationStatus();
        LiveSuperServiceAvailabilityStatus CheckAvailabilityOfSuperService();
        void GetSuperServiceBatchValidationError(IGetBatchValidationContainer containerToFetchValidation);
        EmployeePaySuperSyncResult SyncEmployeeRegistration(int cardId, string authenticationToken);
    }
}
