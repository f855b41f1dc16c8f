/*
 * Carries the pay period bounds, a single employee id, basis, status, identifiers and frequency,
 * plus id lists for employment classifications and three custom lists.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Enums.Payroll;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>Which employees and pay period the process payroll screen shows, as the user chose them.</summary>
    public interface IProcessPayrollFilter
    {
        bool IsFirstLoad { get; set; }
        DateTime PayPeriodStart { get; set; }
        DateTime PayPeriodEnd { get; set; }
        int PayEmployeeId { get; set; }
        /// <summary>
        /// Basis and Status are plain ints, so their meanings are set by the code that reads them.
        /// </summary>
        int Basis { get; set; }
        int Status { get; set; }
        string Identifiers { get; set; }
        ProcessPayrollEmployeeOptions Options { get; set; }
        EmployeePaymentFrequency PaymentFrequency { get; set; }
        IList<int> EmploymentClassificationFilter { get; set; }
        IList<int> CustomList1Filter { get; set; }
        IList<int> CustomList2Filter { get; set; }
        IList<int> CustomList3Filter { get; set; }
    }
}
