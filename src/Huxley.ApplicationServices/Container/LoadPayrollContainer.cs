using System;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>The load payroll screen: how far payroll is set up, and the company's address and ABN from the payment summary template.</summary>
    [Serializable]
    public class LoadPayrollContainer : ILoadPayrollContainer
    {
        public PayrollSetupStatus PayrollSetupStatus { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string PostCode { get; set; }
        public string Abn { get; set; }
    }
}
