/*
 * Adds a bulk insert of NZ employee payment events, returning results that pair external ids with
 * business event ids.
 */
using System.Collections.Generic;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface INZEmployeePaymentEventContainerService : IObjectContainerBusinessService<INZEmployeePaymentEventContainer>
    {
        IEnumerable<INZEmployeePaymentEventResult> InsertNZEmployeePaymentEvents(INZEmployeePaymentEventContainer container);
    }
}
