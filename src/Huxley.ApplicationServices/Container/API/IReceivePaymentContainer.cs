/*
 * Declares the container for receiving a customer payment. It holds the payment event and its
 * related sale, receipt and payment events, the discounts for each sale, the settle memo, screen
 * properties as strings and the sale return events to settle. It also holds the new lines and
 * details to add, and the discount summaries for sales and orders.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>A customer payment with what the screen saves beside it: a finance charge, a surcharge, a merchant fee and discounts.</summary>
    public interface IReceivePaymentContainer : IObjectContainer
    {
        IReceivePaymentEvent ReceivePayment { get; set; }
        ISaleEvent financeCharge { get; set; }
        ICashReceiptEvent Surcharge { get; set; }
        ICashPaymentEvent MerchantExpense { get; set; }
        /// <summary>
        /// Maps each sale event to a pair of an int and a bool, so the sale event objects are the
        /// keys.
        /// </summary>
        Dictionary<ISaleEvent, KeyValuePair<int, bool>> SaleDiscount { get; set; }
        string SettleMemoText { get; set; }
        string BUSINESSEVENTPROPERTY_CREATEDBYSCREEN { get; set; }
        string BUSINESSEVENTPROPERTY_ISTAXINCLUSIVEONSCREEN { get; set; }
        string CardName { get; set; }
        int SettleReturnsandCreditsWindowID { get; set; }
        IEnumerable<ISettleSaleReturnEvent> SettleSaleReturnEventList { get; set; }
        bool IsApplyToSale { get; set; }
        /// <summary>
        /// These three are get-only, so a caller can read them but cannot set them through this
        /// interface.
        /// </summary>
        bool IsFinanciallyEditable { get; }
        bool IsFinanciallyDeletable { get; }
        int[] UnPurgeTransactionIds { get; }
        IReceivePaymentToSaleEventLine NewFinanceChargeLine { get; set; }
        string NextEventId { get; set; }
        IPaymentDetails NewPaymentDetails { get; set; }
        ICardSaleSummary CardSaleSummary { get; set; }
        ISaleEvent NewSaleEvent { get; set; }
        ISaleEventLine NewSaleEventLine { get; set; }
        /// <summary>
        /// Both are nullable, so either can hold no value; only IsApprovedMatchTransaction can be
        /// set.
        /// </summary>
        bool? IsBusinessEventReconciled { get; }
        bool? IsApprovedMatchTransaction { get; set; }
        /// <summary>
        /// Discount summaries are keyed by int, with one map for sales and one for sale orders.
        /// </summary>
        Dictionary<int, ISaleDiscountSummary> SaleEventDiscountSummaries { get; set; }
        Dictionary<int, ISaleDiscountSummary> SaleOrderDiscountSummaries { get; set; }
    }
}
