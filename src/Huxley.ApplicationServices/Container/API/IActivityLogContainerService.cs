/*
 * Builds an activity log container for one provider card over the dates from fromDate to toDate.
 */
using System;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IActivityLogContainerService : IObjectContainerBusinessService<IActivityLogContainer>
    {
        ICompositeObject<IActivityLogContainer> GetActivityLogContainer(int providerCardId, DateTime fromDate, DateTime toDate);
    }
}
