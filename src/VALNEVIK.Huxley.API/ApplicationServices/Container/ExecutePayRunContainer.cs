/*
 * Bundles what an execute-pay-run call needs into one serializable object: the pay run and its
 * employee templates, the caller's identity and token, and several flags. It holds no logic, since
 * every member is a plain settable auto-property.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums.Payroll;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// The Serializable attribute lets the whole bundle, token included, be used with serializers
    /// that require it.
    /// </summary>
    [Serializable]
    public class ExecutePayRunContainer : IExecutePayRunContainer
    {
        public IPayRun PayRun { get; set; }
        public IEnumerable<IEmployeePaymentTemplate> EmployeePaymentTemplates { get; set; }
        public EmployeePaymentFrequency PaymentFrequency { get; set; }
        public bool MultipleEmployees { get; set; }
        public DateTime DateOccurred { get; set; }
        public string AuthToken { get; set; }
        public string Username { get; set; }
        public Guid? UserId { get; set; }

        public bool IsStpRegistered { get; set; }
        public Guid PayrunId { get; set; }
        public bool IsAdjustment { get; set; }
        public bool IsAutoSendingZeroPayRun { get; set; }
    }
}
