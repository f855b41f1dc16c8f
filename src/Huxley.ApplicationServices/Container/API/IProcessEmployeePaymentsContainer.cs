/*
 * Declares the input for processing employee payments. It carries the pay run, the payment
 * templates and frequency, flags for warnings, adjustments and zero pay runs, and the user's
 * token, name and id.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums.Payroll;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IProcessEmployeePaymentsContainer : IObjectContainer
    {
        IPayRun PayRun { get; set; }
        IEnumerable<IEmployeePaymentTemplate> EmployeePaymentTemplates { get; set; }
        EmployeePaymentFrequency PaymentFrequency { get; set; }
        bool MultipleEmployees { get; set; }
        bool IgnoreWarnings { get; set; }
        DateTime DateOccurred { get; set; }
        string AuthToken { get; set; }
        string Username { get; set; }
        /// <summary>
        /// Nullable, unlike PayrunId, so a container may carry no user id.
        /// </summary>
        Guid? UserId { get; set; }
        bool IsStpRegistered { get; set; }
        Guid PayrunId { get; set; }
        bool IsAdjustment { get; set; }
        bool IsAutoSendingZeroPayRun { get; set; }
    }
}
