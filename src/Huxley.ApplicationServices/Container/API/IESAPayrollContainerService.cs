/*
 * Adds deletion of an employee card by id to the standard payroll container service.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IESAPayrollContainerService : IObjectContainerBusinessService<IESAPayrollContainer>
    {
        bool DeleteEmployeeCard(int cardId);
    }
}
