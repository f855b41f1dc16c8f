/*
 * Declares the container for one employee's payment template, together with the payment event
 * built for it, its wages expense account, the pay run and its dates, and addresses keyed by int.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPayEmployeeTemplateContainer : IObjectContainer
    {
        IEmployeePaymentTemplate EmployeePaymentTemplate { get; set; }
        int? WagesExpenseAccountId { get; set; }
        IDictionary<int, IAddress> Addresses { get; set; }
        IEmployeePaymentEvent EmployeePaymentEventForTemplate { get; set; }
        DateTime PaymentDate { get; set; }
        DateTime PayPeriodEnd { get; set; }
        DateTime PayPeriodStart { get; set; }
        /// <summary>
        /// This is a decimal rather than an int, so a fractional number of pay periods can be held.
        /// </summary>
        decimal NumberOfPayPeriods { get; set; }
        VALNEVIK.Huxley.API.DTO.IPayRun PayRun { get; set; }
    }
}
