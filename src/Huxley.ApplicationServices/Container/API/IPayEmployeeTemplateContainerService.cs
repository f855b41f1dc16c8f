/*
 * Declares the employee template service: it stores an employee's pay method with template
 * allocations keyed by int, and builds the payment journal transaction from a template container.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPayEmployeeTemplateContainerService : IObjectContainerBusinessService<IPayEmployeeTemplateContainer>
    {
        void UpdateEmployeePaymentDetails(int employeeId, PayMethod payMethod, IDictionary<int, IEmployeePaymentTemplateAllocation> employeePaymentTemplateAllocations);
        IJournalTransaction GetEmployeePaymentJournalTransaction(IPayEmployeeTemplateContainer container);
    }
}
