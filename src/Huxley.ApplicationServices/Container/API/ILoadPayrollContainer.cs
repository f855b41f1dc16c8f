/*
 * Holds the payroll setup status with two address lines, the post code and the ABN.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ILoadPayrollContainer : IObjectContainer
    {
        PayrollSetupStatus PayrollSetupStatus { get; set; }
        string Address1 { get; set; }
        string Address2 { get; set; }
        string PostCode { get; set; }
        string Abn { get; set; }
    }
}
