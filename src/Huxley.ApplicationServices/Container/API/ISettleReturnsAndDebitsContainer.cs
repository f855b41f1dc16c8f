using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>A refund a supplier pays for a returned purchase (a debit), with the purchase it settles.</summary>
    public interface ISettleReturnsAndDebitsContainer : IObjectContainer
    {
        IReceiveRefundEvent ReceiveRefundEvent { get; set; }
        IList<IBusinessRuleDescriptor> EventValidationRule { get; }
        string NextEventId { get; }
        bool? IsFinanciallyEditable { get; }
        IPurchaseEvent LinkedPurchase { get; }
        ICard PurchaseCard { get; }
        IReceiveRefundForPurchaseEventLine RefundEventLine { get; }
        IPaymentMethod PaymentMethod { get; }
    }
}
