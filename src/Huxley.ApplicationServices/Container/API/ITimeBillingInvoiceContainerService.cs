/*
 * Process service for the time billing invoice container. GetFilteredList loads the slips for one
 * customer, optionally narrowed by provider card and job, along with the allJobs and allEmployees
 * flags. ProcessContainer comes in a void form and a bool form that adds validation results; both
 * forms hand back the activity slip transaction.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.TimeBilling;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ITimeBillingInvoiceContainerService : IObjectContainerProcessService<ITimeBillingInvoiceContainer>
    {
        ICompositeObject<ITimeBillingInvoiceContainer> GetFilteredList(IEnumerable<IObjectSetVersion> objectSetVersions, int customerId, int? providerCardId, int? jobId, bool allJobs, bool allEmployees);

        void ProcessContainer(ITimeBillingInvoiceContainer container, out IActivitySlipTransaction activitySlipTransaction);

        bool ProcessContainer(ITimeBillingInvoiceContainer container, out IEnumerable<IValidationResult> results, out IActivitySlipTransaction activitySlipTransaction);
    }
}
