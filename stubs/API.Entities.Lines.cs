// Stand-in for the product's API model (VALNEVIK.Huxley.API.Entities.Lines): the lines of spend-money (cash payment), purchase and pay-bill events.
using System;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.API.Entities.Lines
{
    public interface ICashPaymentEventLineBase : IBusinessObject
    {
        decimal? AmountForeign { get; set; }
        int? AccountId { get; set; }
        IMutableAmount Amount { get; }
        int? JobId { get; set; }
        string Description { get; set; }
        ITaxTransaction TaxTransaction { get; set; }
    }

    public interface ICashReceiptEventLineBase : IBusinessObject
    {
        decimal? AmountForeign { get; set; }
        int? AccountId { get; set; }
        IMutableAmount Amount { get; }
        int? JobId { get; set; }
        string Description { get; set; }
        ITaxTransaction TaxTransaction { get; set; }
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

    /// <summary>A sale line with an amount and the tax on it.</summary>
    public interface ISaleEventFinancialLine : ISaleEventLineBase
    {
        int? AccountId { get; set; }
        int? JobId { get; set; }
        IMutableAmount Amount { get; }
        ITaxTransaction TaxTransaction { get; set; }
    }

    public interface ISaleEventProfessionalLine : ISaleEventFinancialLine
    {
        DateTime? Date { get; set; }
    }

    /// <summary>A time billing invoice's line for an activity: the units of it and their rate.</summary>
    public interface ISaleEventTimeBillingLine : ISaleEventFinancialLine
    {
        DateTime? Date { get; set; }
        int? ActivityId { get; set; }
        decimal UnitCount { get; set; }
        IMutableAmount UnitAmount { get; }
        decimal? CostOfSales { get; set; }
    }

    /// <summary>A sale order line with an amount and the tax on it.</summary>
    public interface ISaleOrderFinancialLine : IBusinessObject
    {
        int? AccountId { get; set; }
        int? JobId { get; set; }
        string Description { get; set; }
        IMutableAmount Amount { get; }
        ITaxTransaction TaxTransaction { get; set; }
    }

    public interface ISaleOrderItemLine : ISaleOrderFinancialLine
    {
        int? ItemId { get; set; }
        int? LocationId { get; set; }
        decimal UnitCount { get; set; }
        IMutableAmount UnitAmount { get; }
        decimal PercentDiscount { get; set; }
        DateTime? Date { get; set; }
        decimal? AmountForeign { get; set; }
        decimal? UnitAmountForeign { get; set; }
    }

    public interface ISaleOrderProfessionalLine : ISaleOrderFinancialLine
    {
        DateTime? Date { get; set; }
    }

    public interface ISaleOrderTimeBillingLine : ISaleOrderFinancialLine
    {
        DateTime? Date { get; set; }
        int? ActivityId { get; set; }
        decimal UnitCount { get; set; }
        IMutableAmount UnitAmount { get; }
    }

    /// <summary>A quote line with an amount and the tax on it.</summary>
    public interface ISaleQuoteFinancialLine : IBusinessObject
    {
        int? AccountId { get; set; }
        int? JobId { get; set; }
        string Description { get; set; }
        IMutableAmount Amount { get; }
        ITaxTransaction TaxTransaction { get; set; }
    }

    public interface ISaleQuoteItemLine : ISaleQuoteFinancialLine
    {
        int? ItemId { get; set; }
        decimal UnitCount { get; set; }
        IMutableAmount UnitAmount { get; }
        decimal PercentDiscount { get; set; }
        DateTime? Date { get; set; }
    }

    public interface ISaleQuoteProfessionalLine : ISaleQuoteFinancialLine
    {
        DateTime? Date { get; set; }
    }

    public interface ISaleQuoteTimeBillingLine : ISaleQuoteFinancialLine
    {
        DateTime? Date { get; set; }
        int? ActivityId { get; set; }
        decimal UnitCount { get; set; }
        IMutableAmount UnitAmount { get; }
    }

    public interface ISaleEventHeaderLine : ISaleEventLineBase { }

    public interface ISaleEventMiscellaneousLine : ISaleEventFinancialLine
    {
        int? AccountId { get; set; }
        int? JobId { get; set; }
    }

    public interface ISaleEventSubTotalLine : ISaleEventLineBase { }
    public interface ISaleEventFreightLine : ISaleEventFinancialLine { }

    public interface ISaleEventItemLine : ISaleEventFinancialLine
    {
        int? ItemId { get; set; }
        int? LocationId { get; set; }
        decimal PercentDiscount { get; set; }
        IMutableAmount TotalAmount { get; }
        DateTime? Date { get; set; }
        decimal UnitCount { get; set; }
        string UnitOfMeasure { get; set; }
        IMutableAmount UnitAmount { get; }
        decimal? UnitAmountInclusive { get; set; }
        decimal? UnitAmountForeign { get; set; }
        decimal? UnitAmountInclusiveForeign { get; set; }
        decimal UnitBackOrder { get; set; }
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
    public interface IPurchaseEventLineBase : IBusinessObject
    {
        int LineNumber { get; set; }
        int? AccountId { get; set; }
        string Description { get; set; }
        int? JobId { get; set; }
        IMutableAmount Amount { get; }
        decimal? AmountForeign { get; set; }
        ITaxTransaction TaxTransaction { get; set; }
    }

    /// <summary>A bill's expense line (a miscellaneous bill's line, a finance charge's line).</summary>
    /// <summary>A bill's line with an amount and the tax on it.</summary>
    public interface IPurchaseEventFinancialLine : IPurchaseEventLineBase
    {
    }

    public interface IPurchaseEventLine : IPurchaseEventFinancialLine { }

    public interface IPurchaseEventProfessionalLine : IPurchaseEventFinancialLine
    {
        DateTime? Date { get; set; }
    }

    public interface IPurchaseOrderProfessionalLine : IPurchaseOrderFinancialLine
    {
        DateTime? Date { get; set; }
    }

    public interface IPurchaseQuoteProfessionalLine : IPurchaseQuoteFinancialLine
    {
        DateTime? Date { get; set; }
    }

    public interface IPurchaseQuoteItemLine : IPurchaseQuoteFinancialLine
    {
        decimal? UnitAmountForeign { get; set; }
        decimal? AmountForeign { get; set; }
        int? ItemId { get; set; }
        decimal UnitCount { get; set; }
        IMutableAmount UnitAmount { get; }
        decimal PercentDiscount { get; set; }
    }

    public interface IPurchaseEventMiscellaneousLine : IPurchaseEventFinancialLine { }

    public interface IPurchaseEventFreightLine : IPurchaseEventFinancialLine { }

    public interface IPurchaseEventItemLine : IPurchaseEventFinancialLine
    {
        int? LocationId { get; set; }
        decimal PercentDiscount { get; set; }
        decimal? UnitAmountForeign { get; set; }
        decimal? TotalAmountForeign { get; set; }
        IMutableAmount TotalAmount { get; }
        int? ItemId { get; set; }
        decimal UnitCount { get; set; }
        IMutableAmount UnitAmount { get; }
    }

    public interface IPurchaseOrderLineBase : IBusinessObject
    {
        int LineNumber { get; set; }
        int? AccountId { get; set; }
        string Description { get; set; }
        int? JobId { get; set; }
        IMutableAmount Amount { get; }
        decimal? AmountForeign { get; set; }
        ITaxTransaction TaxTransaction { get; set; }
    }

    public interface IPurchaseOrderFreightLine : IPurchaseOrderLineBase { }

    /// <summary>A purchase order's line with an amount and the tax on it.</summary>
    public interface IPurchaseOrderFinancialLine : IPurchaseOrderLineBase
    {
    }

    /// <summary>A supplier quote's line with an amount and the tax on it.</summary>
    public interface IPurchaseQuoteFinancialLine : IBusinessObject
    {
        decimal? AmountForeign { get; set; }
        int? AccountId { get; set; }
        string Description { get; set; }
        int? JobId { get; set; }
        IMutableAmount Amount { get; }
        ITaxTransaction TaxTransaction { get; set; }
    }

    /// <summary>A line of a payment to a supplier: what it pays of a bill or an order.</summary>
    public interface IPayBillEventLineBase : IBusinessObject
    {
    }

    /// <summary>A line of a customer payment: what it pays of an invoice or an order.</summary>
    public interface IReceivePaymentEventLineBase : IBusinessObject
    {
    }

    public interface IPurchaseOrderItemLine : IPurchaseOrderFinancialLine
    {
        int? ItemId { get; set; }
        int? LocationId { get; set; }
        decimal UnitCount { get; set; }
        IMutableAmount UnitAmount { get; set; }
        decimal? UnitAmountForeign { get; set; }
        decimal? UnitAmountInclusive { get; set; }
        decimal PercentDiscount { get; set; }
    }

    public interface IReceiveItemEventLine : IBusinessObject
    {
        string Description { get; set; }
        int? ItemId { get; set; }
        int? LocationId { get; set; }
        int? AccountId { get; set; }
        int? JobId { get; set; }
        int? PurchaseOrderItemLineId { get; set; }
        decimal UnitCount { get; set; }
        IMutableAmount Amount { get; }
        decimal? AmountForeign { get; set; }
        IMutableAmount UnitAmount { get; }
        decimal? UnitAmountForeign { get; set; }
    }

    /// <summary>What a bill payment pays of one bill.</summary>
    public interface IPayBillToPurchaseEventLine : IPayBillEventLine
    {
    }

    /// <summary>What a bill payment pays towards an order (a deposit).</summary>
    public interface IPayBillToPurchaseOrderLine : IPayBillEventLine
    {
        int PurchaseOrderId { get; set; }
    }

    public interface ISettlePurchaseReturnEventLineBase : IBusinessObject
    {
        int? AccountId { get; set; }
        IMutableAmount Amount { get; }
        decimal? AmountForeign { get; set; }
    }

    public interface ISettlePurchaseReturnToPurchaseEventLine : ISettlePurchaseReturnEventLineBase
    {
        int PurchaseEventId { get; set; }
    }

    public interface ISettlePurchaseReturnToPurchaseOrderLine : ISettlePurchaseReturnEventLineBase
    {
        int PurchaseOrderId { get; set; }
    }


    public interface ISettleSaleReturnEventLineBase : IBusinessObject
    {
        int? AccountId { get; set; }
        IMutableAmount Amount { get; }
        decimal? AmountForeign { get; set; }
    }

    /// <summary>What a settled return pays towards an order.</summary>
    public interface ISettleSaleReturnToSaleOrderLine : ISettleSaleReturnEventLineBase
    {
        int SaleOrderId { get; set; }
    }

    /// <summary>What a settled return pays of one invoice.</summary>
    public interface ISettleSaleReturnToSaleEventLine : ISettleSaleReturnEventLineBase
    {
        int SaleEventId { get; set; }
    }

    public interface IBuildItemEventLine
    {
        int? LocationId { get; set; }
        int? ItemId { get; set; }
        decimal? UnitCount { get; set; }
        decimal? Amount { get; set; }
        decimal? UnitAmount { get; set; }
        int? AccountId { get; set; }
    }

    public interface IInventoryAdjustmentEventLine : IBusinessObject
    {
        int? ItemId { get; set; }
        int? LocationId { get; set; }
        decimal? UnitCount { get; set; }
        decimal? UnitAmount { get; set; }
        decimal? TotalAmount { get; set; }
        int? AccountId { get; set; }
        int? JobId { get; set; }
        string Description { get; set; }
    }

    public interface IReceiveRefundForPurchaseEventLine : IBusinessObject
    {
    }

    public interface ISaleOrderFreightLine : ISaleOrderFinancialLine { }

    public interface IPurchaseOrderMiscellaneousLine : IPurchaseOrderLineBase { }


    public interface IPurchaseQuoteLineBase : IBusinessObject { }

    public interface IPurchaseQuoteFreightLine : IPurchaseQuoteLineBase { }
}
