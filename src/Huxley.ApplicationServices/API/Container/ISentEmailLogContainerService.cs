/*
 * Business service over sent email log containers. GetSentEmailLog turns one container's time
 * window and user name into a list of log projections.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface ISentEmailLogContainerService : IObjectContainerBusinessService<ISentEmailLogContainer>
    {
        IList<ISentEmailLogProjection> GetSentEmailLog(ISentEmailLogContainer container);
    }
}
