/*
 * Adds to the generic business service one call that builds a composite deposit-adjustment
 * container from object set versions and an int id.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IBankDepositAdjustmentsContainerService : IObjectContainerBusinessService<IBankDepositAdjustmentsContainer>
    {
        ICompositeObject<IBankDepositAdjustmentsContainer> GetCompositeObjectNewContainerByAccountId(IEnumerable<IObjectSetVersion> objectSetVersions, int id);
    }
}
