// Stand-in for the business layer's payroll entity classes (VALNEVIK.Huxley.BusinessLayer.Entities.PayrollAU) that this layer constructs
// or casts to: an entitlement accrual it builds, and pay history registers and standard pay lines it reads by their classes' members.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.Huxley.BusinessLayer.Entities.PayrollAU
{
    public class EmployeePayrollDetailsEntitlementAccrual : IEmployeePayrollDetailsEntitlementAccrual
    {
        public int EntitlementPayrollCategoryId { get; set; }
        public int PayrollYear { get; set; }
        public decimal CarryOver { get; set; }
    }

    public class EmployeePayrollCategoryRegisters : IEmployeePayrollCategoryRegisters
    {
        private readonly List<EmployeePayrollCategoryRegister> _registers = new List<EmployeePayrollCategoryRegister>();

        public int Id { get; set; }
        public bool IsNew { get; set; }
        public int RecordID { get; set; }
        public int EmployeePayrollDetailsId { get; set; }
        public int PayrollCategoryId { get; set; }
        public int? WageType { get; set; }
        public IList<EmployeePayrollCategoryRegister> EmployeePayrollCategoryRegister { get { return _registers; } }
    }

    /// <summary>A month of an employee's pay history of a payroll category (month 0 is the payroll year's first).</summary>
    public class EmployeePayrollCategoryRegister
    {
        public int Month { get; set; }
        public decimal Activity { get; set; }
        public decimal Adjustment { get; set; }
    }

    public class EmployeePayrollDetailsLineBase : IEmployeePayrollDetailsLineBase
    {
        public bool IsNew { get; set; }
        public int PayrollCategoryId { get; set; }
        public decimal Amount { get; set; }
    }

    public class EmployeePayrollDetailsUserDefinedEntitlementLine : EmployeePayrollDetailsLineBase, IEmployeePayrollDetailsUserDefinedEntitlementLine
    {
        public int EntitlementPayrollCategoryId { get; set; }
        public decimal Hours { get; set; }
    }

}
