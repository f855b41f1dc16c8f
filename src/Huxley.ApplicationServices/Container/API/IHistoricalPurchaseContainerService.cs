/*
 * Adds a reversal composite object lookup, taking the same arguments as GetCompositeObjectById for
 * historical purchases.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IHistoricalPurchaseContainerService : IObjectContainerBusinessService<IHistoricalPurchaseContainer>
    {
        ICompositeObject<IHistoricalPurchaseContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id);
    }
}
