/*
 * Adds a by-id lookup keyed on both a job id and a card id.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IJobReimburseContainerService : IObjectContainerBusinessService<IJobReimburseContainer>
    {
        ICompositeObject<IJobReimburseContainer> GetCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int jobId, int cardId);
    }
}
