// Stand-in for the product's API model (VALNEVIK.Huxley.API.Entities), its purchase part: bills (purchase events), orders, quotes,
// items received, paying bills and settling supplier debits. Their instances are the generic entity stand-in (GenericEntity).
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.Entities
{
    /// <summary>The currency a document is in, when it is not the company's own.</summary>
    public interface IForeignCurrencyDetails
    {
        int? ForeignCurrencyId { get; set; }
        string ForeignCurrencyCode { get; set; }
        decimal? CurrencyExchangeRate { get; set; }
    }

    public interface ITerm : IDomainObject
    {
    }

    public enum PurchaseOrderStatus
    {
        Open,
        Closed
    }

    public interface IPurchaseOrder : IAggregateRoot, IForeignCurrencyDetails
    {
        string Address { get; set; }
        DocumentAction DocumentActionIntended { get; set; }
        string DateInvoices { get; set; }
        string DeliveryStatus { get; set; }
        string EventId { get; set; }
        int? CardId { get; set; }
        int? CategoryId { get; set; }
        DateTime DateOccurred { get; set; }
        string Memo { get; set; }
        PurchaseOrderStatus Status { get; set; }
        DateTime? PromisedDate { get; set; }
        bool IsForeignPurchase { get; }
        IList<IPurchaseOrderLineBase> Lines { get; }
        IDictionary<string, PropertyObject> Properties { get; }
        int? BackOrderedEventId { get; set; }
        bool ViaBackOrder { get; set; }
        bool NotInvolveReceiveItem { get; set; }
        int? SourceTemplateId { get; set; }
        ITerm CreditTerms { get; set; }
        Guid? UID { get; set; }
    }

    public interface IPurchaseQuote : IAggregateRoot, IForeignCurrencyDetails
    {
        string Address { get; set; }
        bool IsForeignPurchase { get; }
        DocumentAction DocumentActionIntended { get; set; }
        IList<VALNEVIK.Huxley.API.Entities.Lines.IPurchaseQuoteFinancialLine> Lines { get; }
        IDictionary<string, PropertyObject> Properties { get; }
        string DateInvoices { get; set; }
        string DeliveryStatus { get; set; }
        int? CardId { get; set; }
        DateTime DateOccurred { get; set; }
        string EventId { get; set; }
        Guid? UID { get; set; }
    }

    /// <summary>Items received against a purchase order before they are billed.</summary>
    public interface IReceiveItemEvent : IAggregateRoot, IForeignCurrencyDetails
    {
        string EventId { get; set; }
        int? SourcePurchaseOrderId { get; set; }
        int? AccountId { get; set; }
        int? CardId { get; set; }
        int? CategoryId { get; set; }
        DateTime DateOccurred { get; set; }
        string Memo { get; set; }
        IList<IReceiveItemEventLine> Lines { get; }
    }

    /// <summary>A supplier debit (negative bill) applied to the bills or orders it settles.</summary>
    public interface ISettlePurchaseReturnEvent : IAggregateRoot, IForeignCurrencyDetails
    {
        string EventId { get; set; }
        int? PurchaseEventId { get; set; }
        int? AccountId { get; set; }
        int? CardId { get; set; }
        int? CategoryId { get; set; }
        DateTime DateOccurred { get; set; }
        string Memo { get; set; }
        bool IsForeignPayment { get; }
        IDictionary<string, PropertyObject> Properties { get; }
        IList<ISettlePurchaseReturnEventLineBase> Lines { get; }
    }

    /// <summary>A refund a supplier pays back for a returned purchase (a debit).</summary>
    public interface IReceiveRefundEvent : IAggregateRoot
    {
        string EventId { get; set; }
        int? CardId { get; set; }
        DateTime DateOccurred { get; set; }
        IPaymentDetails PaymentBankingDetails { get; set; }
    }
}
