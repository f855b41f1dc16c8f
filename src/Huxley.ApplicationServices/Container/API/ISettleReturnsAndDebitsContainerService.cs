/*
 * Declares the service that loads a supplier refund for reversal by its id, or builds a new one
 * linked to a purchase by that purchase's id.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISettleReturnsAndDebitsContainerService : IObjectContainerBusinessService<ISettleReturnsAndDebitsContainer>
    {
        ICompositeObject<ISettleReturnsAndDebitsContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id);

        ICompositeObject<ISettleReturnsAndDebitsContainer> GetNewCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int linkPurchaseId);
    }
}
