// Stand-in for the product's API model (VALNEVIK.Huxley.API.Entities.Lines): the lines of a spend-money (cash payment) event.
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.Entities.Lines
{
    public interface ICashPaymentEventLineBase : IBusinessObject
    {
        int AccountId { get; set; }
        IMutableAmount Amount { get; }
    }

    /// <summary>A line of an electronic payment: it pays what another event (spend money, bill, pay, liability) owes.</summary>
    public interface ICashPaymentEventElectronicPaymentLine : ICashPaymentEventLineBase { }

    public interface ICashPaymentEventElectronicPaymentFromCashPaymentLine : ICashPaymentEventElectronicPaymentLine
    {
        int CashPaymentEventId { get; set; }
    }

    public interface ICashPaymentEventElectronicPaymentFromPayBillLine : ICashPaymentEventElectronicPaymentLine
    {
        int PayBillEventId { get; set; }
    }

    public interface ICashPaymentEventElectronicPaymentFromEmployeePaymentLine : ICashPaymentEventElectronicPaymentLine
    {
        int EmployeePaymentEventId { get; set; }
    }

    public interface ICashPaymentEventElectronicPaymentFromPayLiabilityLine : ICashPaymentEventElectronicPaymentLine
    {
        int PayLiabilityEventId { get; set; }
    }
}
