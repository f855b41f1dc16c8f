using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>One bank account of an employee's pay, as sent with the onboarding invitation.</summary>
    public interface IEmployeeOnboardingBankAccount
    {
        int AllocationIndex { get; set; }
        string AccountNumberAU { get; set; }
        string BankNumber { get; set; }
        string AccountName { get; set; }
        decimal AllocationAmount { get; set; }
        AllocationType AllocationType { get; set; }
    }
}
