/*
 * Standard container service for an expense payroll category; it adds no members.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IExpensePayrollCategoryContainerService : IObjectContainerBusinessService<IExpensePayrollCategoryContainer>
    {
    }
}
