/*
 * Adds one void call that takes the new payroll year as an int.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICloseAPayrollYearContainerService : IObjectContainerBusinessService<ICloseAPayrollYearContainer>
    {
        void CloseAPayrollYear(int newYear);
    }
}
