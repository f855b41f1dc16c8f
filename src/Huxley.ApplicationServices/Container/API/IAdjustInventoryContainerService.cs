/*
 * Builds inventory adjustment containers from object set versions: a new one for a set of
 * inventory count item ids, or a reversal of an existing adjustment by id.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IAdjustInventoryContainerService : IObjectContainerBusinessService<IAdjustInventoryContainer>
    {
        ICompositeObject<IAdjustInventoryContainer> GetCompositeObjectNewContainer(IEnumerable<IObjectSetVersion> objectSetVersions, IEnumerable<int> inventoryCountItemIds);

        ICompositeObject<IAdjustInventoryContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id);
    }
}
