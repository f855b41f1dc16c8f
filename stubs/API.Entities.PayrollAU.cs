// Stand-in for the product's API model (VALNEVIK.Huxley.API.Entities.PayrollAU).
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.Entities.PayrollAU
{
    public interface IPayrollSettings : IBusinessObject { }

    public interface IEmploymentClassification : IAggregateRoot
    {
        string Description { get; set; }
    }

    public interface ISuperannuationFund : IAggregateRoot
    {
        string Description { get; set; }
    }

    public interface ISuperannuationProduct
    {
        string SuperannuationProductName { get; }
    }

    public interface IElectronicServiceAddress
    {
        string Alias { get; }
    }

    public interface IWagesPayrollCategory : IAggregateRoot { }
    public interface IEntitlementPayrollCategory : IAggregateRoot { }
    public interface ITaxPayrollCategory : IAggregateRoot { }
    public interface IDeductionPayrollCategory : IAggregateRoot { }
    public interface IExpensePayrollCategory : IAggregateRoot { }
    public interface ISuperannuationPayrollCategory : IAggregateRoot { }
}
