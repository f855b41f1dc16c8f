/*
 * Carries payroll settings, two bool flags and a pay run status, all settable, for closing a
 * payroll year.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICloseAPayrollYearContainer : IObjectContainer
    {
        IPayrollSettings PayrollSettings { get; set; }
        bool HasEvents { get; set; }
        bool HasRegisters { get; set; }
        IPayRunStatus PayRunStatus { get; set; }
    }
}
