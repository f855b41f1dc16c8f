/*
 * Container business service for the state payroll tax container: it returns the container wrapped
 * as a composite object, and builds the requested number of new payroll category references.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IStatePayrollTaxContainerService : IObjectContainerBusinessService<IStatePayrollTaxContainer>
    {
        IEnumerable<IStatePayrollTaxPayrollCategoryRef> GetNewStatePayrollTaxPayrollCategoryRef(int numberOfNewRef);
        ICompositeObject<IStatePayrollTaxContainer> GetStatePayrollTaxContainer();
    }
}
