/*
 * Standard container service for loading payroll, with no added members.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ILoadPayrollContainerService : IObjectContainerBusinessService<ILoadPayrollContainer>
    {
    }
}
