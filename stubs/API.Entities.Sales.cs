// Stand-in for the product's API model (VALNEVIK.Huxley.API.Entities), its sales part: invoices (sale events), orders, quotes,
// payments received, settling customer returns and cash receipts. Their instances are the generic entity stand-in (GenericEntity).
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.Entities
{
    /// <summary>Settles a customer's return (credit) against invoices, a finance charge or a discount.</summary>
    public interface ISettleSaleReturnEvent : IAggregateRoot, IForeignCurrencyDetails
    {
        string EventId { get; set; }
        DateTime DateOccurred { get; set; }
        int? AccountId { get; set; }
        int? CardId { get; set; }
        int? CategoryId { get; set; }
        string Memo { get; set; }
        bool IsForeignPayment { get; }
        IDictionary<string, PropertyObject> Properties { get; }
        IList<ISettleSaleReturnEventLineBase> Lines { get; }
    }

    /// <summary>How a payment was made: its method (and, for a card, the card's details).</summary>
    public interface IPaymentDetails
    {
        int PaymentMethodId { get; set; }
        string Notes { get; set; }
    }

    /// <summary>What a customer payment pays of one invoice.</summary>
    public interface IReceivePaymentToSaleEventLine : IReceivePaymentEventLine
    {
        string Description { get; set; }
    }

    /// <summary>What a customer payment pays towards an order (a deposit).</summary>
    public interface IReceivePaymentToSaleOrderLine : IReceivePaymentEventLine
    {
        int SaleOrderId { get; set; }
        string Description { get; set; }
    }
}
