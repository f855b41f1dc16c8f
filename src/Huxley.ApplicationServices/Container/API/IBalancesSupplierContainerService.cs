/*
 * Builds the supplier balances container from the given object set versions, on top of its base
 * interface's processing.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IBalancesSupplierContainerService : IObjectContainerBusinessService<IBalancesSupplierContainer>
    {
        ICompositeObject<IBalancesSupplierContainer> GetBalancesSupplierContainer(IEnumerable<IObjectSetVersion> objectSetVersions);
    }
}
