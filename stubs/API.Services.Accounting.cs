// Stand-in for the product's API model (VALNEVIK.Huxley.API.Services.Accounting).
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Events;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface ICashPaymentService : IBusinessObjectService<ICashPaymentEvent>
    {
        ICashPaymentEventLine GetNewLine();
        ICashPaymentEvent SetTax(ICashPaymentEvent cashPaymentEvent, int lineNumber, ITaxCode taxCode, decimal amount);
        ICashPaymentEvent SetTax(ICashPaymentEvent cashPaymentEvent, int lineNumber, ITaxCode taxCode);
        IEnumerable<IJournalTransaction> PreviewEvent(ICashPaymentEvent cashPaymentEvent);
        ICashPaymentEventElectronicPaymentFromCashPaymentLine GetNewElectronicPaymentFromCashPaymentLine();
        ICashPaymentEventElectronicPaymentFromPayBillLine GetNewElectronicPaymentFromPayBillLine();
        ICashPaymentEventElectronicPaymentFromEmployeePaymentLine GetNewElectronicPaymentFromEmployeePaymentLine();
        ICashPaymentEventElectronicPaymentFromPayLiabilityLine GetNewElectronicPaymentFromPayLiabilityLine();
    }

    public interface IIntCashPaymentEventService : IIntBusinessObjectService<ICashPaymentEvent>
    {
        bool IsDuplicateChequeExists(ICashPaymentEvent cashPaymentEvent);
        string GetNextEventId(int accountId);
    }

    public interface IIntCashReceiptEventService : IIntBusinessObjectService<ICashReceiptEvent>
    {
        string GetNextEventId();
    }

    public interface ICashReceiptService : IBusinessObjectService<ICashReceiptEvent>
    {
        ICashReceiptEventLine GetNewLine();
        ICashReceiptEvent SetTax(ICashReceiptEvent cashReceiptEvent, int lineNumber, ITaxCode taxCode, decimal amount);
        ICashReceiptEvent SetTax(ICashReceiptEvent cashReceiptEvent, int lineNumber, ITaxCode taxCode);
        IEnumerable<IJournalTransaction> PreviewEvent(ICashReceiptEvent cashReceiptEvent);
        IPaymentDetails GetNewPaymentDetails();
    }

    public interface IPayBillEventService : IBusinessObjectService<IPayBillEvent>
    {
        IPayBillToPurchaseEventLine GetNewEventLine();
        IPayBillToPurchaseOrderLine GetNewOrderLine();
        string GetNextEventId(int accountId);
        IEnumerable<IJournalTransaction> PreviewEvent(IPayBillEvent payBillEvent);
    }

    public interface IReceivePaymentEventService : IBusinessObjectService<IReceivePaymentEvent>
    {
        IReceivePaymentEventLine GetNewSaleEventLine();
        IReceivePaymentToSaleOrderLine GetNewSaleOrderLine();
        IPaymentDetails GetNewPaymentDetails();
        IEnumerable<IReceivePaymentEvent> GetPaymentsBySaleEventId(int saleEventId);
        IEnumerable<ICashPaymentEventSummary> GetCashPaymentEventsByPaymentIds(int[] paymentIds);
    }

    public interface ITransferMoneyEventService : IBusinessObjectService<ITransferMoneyEvent> { }

    public interface ISaleEventService : IBusinessObjectService<ISaleEvent>
    {
        IEnumerable<ISaleEvent> GetSaleEventsByInvoiceNo(string eventId);
        IEnumerable<ISaleEvent> GetSaleEventsByReferenceForCard(string referenceForCard);
        ISaleEventMiscellaneousLine GetNewMiscellaneousLine();
        ISaleEvent SetTax(ISaleEvent saleEvent, int lineIndex, ITaxCode taxCode, decimal amountInclusive);
        ISaleEventLine GetNewLine();
        ISaleEventFreightLine GetNewFreightLine();
        ISaleEventItemLine GetNewItemLine();
        ISaleEventProfessionalLine GetNewProfessionalLine();
        ISaleEventTimeBillingLine GetNewTimeBillingLine();
    }

    public interface IIntSaleEventService : IBusinessObjectService<ISaleEvent>
    {
        bool IsDuplicateSaleEvent(string invoiceNumber);
        bool IsDuplicateCustomerPo(int cardId, string customerPo, int saleEventId);
        string GetNextEventId();
        string GetNextMiscEventId();
        ISaleEvent GetReversal(ISaleEvent saleEvent);
        ISaleEvent GetSaleEvent(ISaleOrder saleOrder);
        ISaleEvent GetSaleEvent(ISaleQuote saleQuote);
        IEnumerable<ISaleEvent> InsertItemsWithActivitySlipTransactions(List<ISaleEvent> items, IList<IActivitySlipTransaction> activitySlipTransactions);
        ISaleEvent SetTax(ISaleEvent saleEvent, int lineIndex, ITaxCode taxCode);
        ISaleEvent SetTax(ISaleEvent saleEvent, int lineIndex, ITaxCode taxCode, decimal amount);
    }

    public interface IPurchaseEventService : IBusinessObjectService<IPurchaseEvent>
    {
        IPurchaseEventLine GetNewLine();
        IPurchaseEventFreightLine GetNewFreightLine();
        IPurchaseEventItemLine GetNewItemLine();
        IPurchaseEventProfessionalLine GetNewProfessionalLine();
        IPurchaseEventMiscellaneousLine GetNewMiscellaneousLine();
        IPurchaseEvent SetTax(IPurchaseEvent purchaseEvent, int lineIndex, ITaxCode taxCode, decimal amountInclusive);
        IEnumerable<IJournalTransaction> PreviewEvent(IPurchaseEvent purchaseEvent);
    }

    public interface IIntPurchaseEventService : IIntBusinessObjectService<IPurchaseEvent>
    {
        bool IsDuplicatePurchaseEvent(string eventId);
        bool IsDuplicateSupplierInvoice(int cardId, string supplierInvoice, int purchaseEventId);
        IEnumerable<int> GetPurchasesIdByReferenceForCard(string referenceForCard);
        IEnumerable<int> GetPurchasesIdByEventId(string eventId);
        string GetNextEventId();
        IPurchaseEventLine GetNewHistoricalLine();
        IPurchaseEvent GetReversal(IPurchaseEvent purchaseEvent);
    }

    /// <summary>The general journal's business service: its lines, and the tax of its lines (SetTax: for each line its tax code id, whether it is reported as a sale, and its amount).</summary>
    public interface IGeneralAccountingService : IBusinessObjectService<IGeneralAccountingEvent>
    {
        IGeneralAccountingEventLine GetLine();
        IGeneralAccountingEvent SetTax(IGeneralAccountingEvent generalAccountingEvent, int[] taxCodeIds, bool[] isSales, decimal[] amounts, bool isTaxInclusive);
    }

    /// <summary>Spreads the rounding left over converting a foreign currency journal's lines to the local currency.</summary>
    public interface IGeneralAccountingServiceDistributeRemainder : IService
    {
        void DistributeRemainders(IGeneralAccountingEvent generalAccountingEvent);
    }

    public interface IIntGeneralAccountingEventService : IBusinessObjectService<IGeneralAccountingEvent>, IDeletingService { }

    public interface ISaleOrderService : IBusinessObjectService<ISaleOrder>
    {
        ISaleOrderFinancialLine GetNewLine();
        ISaleOrderFreightLine GetNewFreightLine();
        ISaleOrder GetSaleOrdersByBackOrderSaleEventId(int backOrderedEventId);
        ISaleOrderItemLine GetNewItemLine();
        ISaleOrderProfessionalLine GetNewProfessionalLine();
        ISaleOrderFinancialLine GetNewMiscellaneousLine();
        ISaleOrderTimeBillingLine GetNewTimeBillingLine();
    }

    public interface ISaleQuoteService : IBusinessObjectService<ISaleQuote>
    {
        bool HasQuoteRecord(string eventId);
        ISaleQuoteFinancialLine GetNewLine();
        ISaleQuoteFinancialLine GetNewFreightLine();
        ISaleQuoteItemLine GetNewItemLine();
        ISaleQuoteProfessionalLine GetNewProfessionalLine();
        ISaleQuoteFinancialLine GetNewMiscellaneousLine();
        ISaleQuoteTimeBillingLine GetNewTimeBillingLine();
    }

    /// <summary>Sets the tax of a document's line from the tax codes it is given, without reading them again (the imports' tax).</summary>
    public interface ITaxLocalOnlyService<T> : IService where T : class
    {
        T SetTaxLocally(T entity, int lineIndex, ITaxCode taxCode, IDictionary<int, ITaxCode> taxCodes);
    }

    public interface ISaleEventServiceLocalTax : ITaxLocalOnlyService<ISaleEvent> { }
    public interface IPurchaseEventServiceLocalTax : ITaxLocalOnlyService<IPurchaseEvent> { }
    public interface IPurchaseOrderServiceLocalTax : ITaxLocalOnlyService<IPurchaseOrder> { }
    public interface IPurchaseQuoteServiceLocalTax : ITaxLocalOnlyService<IPurchaseQuote> { }
    public interface ISaleOrderServiceLocalTax : ITaxLocalOnlyService<ISaleOrder> { }
    public interface ISaleQuoteServiceLocalTax : ITaxLocalOnlyService<ISaleQuote> { }

    public interface IIntPayBillEventService : IBusinessObjectService<IPayBillEvent>, IDeletingService
    {
        bool IsDuplicateChequeExists(IPayBillEvent payBillEvent);
    }

    public interface IReceiveItemEventService : IBusinessObjectService<IReceiveItemEvent>
    {
        IReceiveItemEventLine GetNewLine();
        IReceiveItemEvent GetNewReceiveItemFromPurchaseOrder(IPurchaseOrder purchaseOrder);
    }

    public interface IPurchaseOrderService : IBusinessObjectService<IPurchaseOrder>
    {
        IPurchaseOrderFinancialLine GetNewLine();
        IPurchaseOrderFinancialLine GetNewFreightLine();
        IPurchaseOrderItemLine GetNewItemLine();
        IPurchaseOrderProfessionalLine GetNewProfessionalLine();
        IPurchaseOrderFinancialLine GetNewMiscellaneousLine();
    }

    public interface ITaxService : IService
    {
        ITaxTransaction CreateTaxTransaction(ITaxCode taxCode, DateTime dateOccurred, decimal amount, bool isTaxExclusive, bool isPurchase, int? foreignCurrencyId = null);
        ITaxTransaction CreateTaxTransaction(ITaxCode taxCode, DateTime dateOccurred, decimal amount, bool isTaxExclusive);
    }

    public interface IPayRefundEventService : IService
    {
        IEnumerable<IPayRefundEvent> GetRefundsBySaleEventId(int saleEventId);
        IEnumerable<ICashPaymentEventSummary> GetCashPaymentEventsByRefundIds(int[] refundIds);
    }
}
