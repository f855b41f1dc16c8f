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

    /// <summary>A line of a sale: header, subtotal, freight, item or service line.</summary>
    public interface ISaleEventLineBase : IBusinessObject
    {
        string Description { get; set; }
    }

    public interface ITaxTransaction
    {
        int TaxCodeId { get; set; }
        IMutableAmount EffectiveTaxAmount { get; }
    }

    /// <summary>A sale line with an amount and the tax on it.</summary>
    public interface ISaleEventFinancialLine : ISaleEventLineBase
    {
        IMutableAmount Amount { get; }
        ITaxTransaction TaxTransaction { get; set; }
    }

    public interface ISaleEventHeaderLine : ISaleEventLineBase { }
    public interface ISaleEventSubTotalLine : ISaleEventLineBase { }
    public interface ISaleEventFreightLine : ISaleEventFinancialLine { }

    public interface ISaleEventItemLine : ISaleEventFinancialLine
    {
        decimal UnitCount { get; set; }
        string UnitOfMeasure { get; set; }
        IMutableAmount UnitAmount { get; }
        decimal? UnitAmountInclusive { get; set; }
    }

    public interface ISaleEventLine : ISaleEventFinancialLine
    {
        decimal? UnitCount { get; set; }
        string UnitOfMeasure { get; set; }
        decimal? UnitAmount { get; set; }
        decimal? UnitAmountInclusive { get; set; }
    }

    public interface IVoucherLine
    {
        decimal? PercentDiscount { get; set; }
    }

    public interface IVoucherItemLine
    {
        decimal PercentDiscount { get; set; }
    }
}
