/*
 * Standard container service for an entitlement payroll category, a PayrollAU entity type, adding
 * nothing.
 */
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IEntitlementPayrollCategoryContainerService : IObjectContainerBusinessService<IEntitlementPayrollCategoryContainer>
    {
    }
}
