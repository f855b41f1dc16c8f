/*
 * Adds a reversal composite object lookup for historical sales, taking the same arguments as
 * GetCompositeObjectById.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IHistoricalSaleContainerService : IObjectContainerBusinessService<IHistoricalSaleContainer>
    {
        ICompositeObject<IHistoricalSaleContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id);
    }
}
