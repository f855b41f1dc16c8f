/*
 * A plain service with one call that reports payroll setup as a PayrollSetupStatus value.
 */
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICheckPayrollLoadedContainerService : IService
    {
        PayrollSetupStatus CheckPayrollLoaded();
    }
}
