/*
 * Adds a batch payment status lookup that takes the whole container.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Projections;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IManagePaymentsContainerService : IObjectContainerBusinessService<IManagePaymentsContainer>
    {
        IList<IBatchPaymentStatusProjection> GetBatchPaymentStatus(IManagePaymentsContainer container);
    }
}
