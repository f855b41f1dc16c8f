/*
 * Holds an invoice with what its screen saves or shows beside it: its template, its email content,
 * the order or quote it came from, totals and next numbers. It also holds a payment made today
 * with its method, details and accounts, the item lines and the editing flags.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>An invoice (sale event) with what the screen saves or shows beside it: a payment made today, back orders, the order or quote it came from.</summary>
    public interface ISaleEventContainer : ISaleContainer
    {
        ISaleEvent SaleEvent { get; set; }
        ISaleEventTemplate SaleEventTemplate { get; set; }
        ICustomEmailContent CustomEmailContent { get; set; }
        bool IsFinancialEditable { get; set; }
        bool IsSaleEventReconciled { get; set; }
        IAccount SaleEventAccount { get; set; }
        ISaleOrder SaleOrdersByBackOrder { get; set; }
        ISaleOrder ConvertedSaleOrder { get; set; }
        ISaleQuote ConvertedSaleQuote { get; set; }
        decimal TotalPaymentTowardsOrderInLocal { get; set; }
        decimal MigratedGainLoss { get; set; }
        decimal DiscountLinesTotal { get; set; }
        bool UpdateTemplateOnSave { get; set; }
        /// <summary>
        /// NextSaleEventId and NextMiscSaleEventId are kept side by side, one for each numbering
        /// sequence.
        /// </summary>
        string NextSaleEventId { get; set; }
        string NextMiscSaleEventId { get; set; }
        IAccountLookup BankAccount { get; set; }
        IAccountLookup UnDepositedFundAccount { get; set; }
        int PaymentMethodId { get; set; }
        IPaymentDetails PaymentDetails { get; set; }
        IList<SaleEventItemLineObject> ItemLines { get; set; }
        bool IsTaxInclusive { get; set; }
        bool HasPayment { get; set; }
        /// <summary>
        /// PaidToday is a plain decimal while PaidTodayForeign is nullable, so only the foreign
        /// amount can be absent.
        /// </summary>
        decimal PaidToday { get; set; }
        decimal? PaidTodayForeign { get; set; }
        int? AccountId { get; set; }
        string PaymentMemo { get; set; }
        bool UpdateCustomerPaymentDetails { get; set; }
    }
}
