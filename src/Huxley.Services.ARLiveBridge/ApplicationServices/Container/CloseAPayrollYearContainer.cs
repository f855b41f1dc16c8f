/*
 * A serializable snapshot of what closing a payroll year needs to check: the payroll settings,
 * whether payment events or category registers exist, and the current pay run status.
 */
using System;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class CloseAPayrollYearContainer : ICloseAPayrollYearContainer
    {
        public IPayrollSettings PayrollSettings { get; set; }
        public bool HasEvents { get; set; }
        public bool HasRegisters { get; set; }
        public IPayRunStatus PayRunStatus { get; set; }
    }
}
