/*
 * Builds the customer balances container, or a container of all invoices, from the given object
 * set versions, on top of its base interface's processing.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IBalancesCustomerContainerService : IObjectContainerBusinessService<IBalancesCustomerContainer>
    {
        ICompositeObject<IBalancesCustomerContainer> GetBalancesCustomerContainer(IEnumerable<IObjectSetVersion> objectSetVersions);

        ICompositeObject<IBalancesCustomerContainer> GetBalancesCustomerAllInvoices(IEnumerable<IObjectSetVersion> objectSetVersions);
    }
}
