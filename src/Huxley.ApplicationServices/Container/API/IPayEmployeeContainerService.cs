/*
 * Declares the employee payment service, which adds to the generic business service a reversal
 * loader and a lookup of the Stp pay run status for a payment event id, given a string auth token.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums.Payroll;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPayEmployeeContainerService : IObjectContainerBusinessService<IPayEmployeeContainer>
    {
        ICompositeObject<IPayEmployeeContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id);
        StpPayRunStatus GetStpPayRunStatus(int paymentEventId, string authToken);
    }
}
