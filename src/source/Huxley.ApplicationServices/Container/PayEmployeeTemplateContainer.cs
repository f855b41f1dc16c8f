using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Serializable container for one pay template, together with the employee and pay run data
    /// needed to preview withholdings.
    /// </summary>
    [Serializable]
    public class PayEmployeeTemplateContainer : IPayEmployeeTemplateContainer
    {
        /// <summary>
        /// Addresses starts as an empty dictionary rather than null, so lookups work until a setter
        /// replaces it.
        /// </summary>
        public PayEmployeeTemplateContainer()
        {
            Addresses = new Dictionary<int, IAddress>();
        }

        public IEmployeePaymentTemplate EmployeePaymentTemplate { get; set; }

        /// <summary>
        /// Wages Expense for the employee.
        /// </summary>
        public int? WagesExpenseAccountId { get; set; }

        /// <summary>
        /// Addresses for the employee. Used to determine the withholding amounts for the employee.
        /// </summary>
        public IDictionary<int, IAddress> Addresses { get; set; }

        /// <summary>
        /// Temporary payment event used to generate preview of withholdings.
        /// </summary>
        public IEmployeePaymentEvent EmployeePaymentEventForTemplate { get; set; }

        /// <summary>
        /// Payment Date of the employee. Correlates to the payrun.
        /// </summary>
        public DateTime PaymentDate { get; set; }

        /// <summary>
        /// Pay period end date of the employee. Correlates to the payrun.
        /// </summary>
        public DateTime PayPeriodEnd { get; set; }

        /// <summary>
        /// Pay period start date of the employee. Correlates to the payrun.
        /// </summary>
        public DateTime PayPeriodStart { get; set; }

        /// <summary>
        /// Total standard and advance pay periods for the employee. Correlates to the payrun.
        /// </summary>
        public decimal NumberOfPayPeriods { get; set; }

        public VALNEVIK.Huxley.API.DTO.IPayRun PayRun { get; set; }
    }
}
