// Stand-in for the product's API model (VALNEVIK.Huxley.API.Enums.Payroll).
namespace VALNEVIK.Huxley.API.Enums.Payroll
{
    /// <summary>How often employees are paid; Group (0, the stored default) processes every frequency together.</summary>
    public enum EmployeePaymentFrequency
    {
        Group,
        Weekly
    }

    public enum ProcessPayrollEmployeeOptions
    {
        MultipleEmployees,
        IndividualEmployee
    }

    public enum PayLiabilityType
    {
        Deduction,
        Expense,
        Superannuation,
        Tax
    }

    public enum StpPayRunStatus
    {
        NoneYet
    }
}
