/*
 * Carries a sale with its template, custom email content, the sale order or quote it came from,
 * and the paid-today amounts with bank and undeposited funds accounts. It also holds per-line
 * stock data and the activities and slip costs for time billing. Because it extends SaleContainer,
 * the card, template mode, slip transactions and layouts travel with it.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class SaleEventContainer : SaleContainer, ISaleEventContainer
    {
        public ISaleEvent SaleEvent { get; set; }
        public ISaleEventTemplate SaleEventTemplate { get; set; }
        public ICustomEmailContent CustomEmailContent { get; set; }
        public bool IsFinancialEditable { get; set; }
        public bool IsSaleEventReconciled { get; set; }
        public IAccount SaleEventAccount { get; set; }
        public ISaleOrder SaleOrdersByBackOrder { get; set; }
        public ISaleOrder ConvertedSaleOrder { get; set; }
        public ISaleQuote ConvertedSaleQuote { get; set; }
        public decimal TotalPaymentTowardsOrderInLocal { get; set; }
        public decimal MigratedGainLoss { get; set; }
        public decimal DiscountLinesTotal { get; set; }
        public bool UpdateTemplateOnSave { get; set; }
        public string NextSaleEventId { get; set; }
        public string NextMiscSaleEventId { get; set; }
        public IAccountLookup BankAccount { get; set; }
        public IAccountLookup UnDepositedFundAccount { get; set; }
        public int PaymentMethodId { get; set; }
        public IPaymentDetails PaymentDetails { get; set; }
        /// <summary>
        /// Each entry pairs an item line with its location and back-order quantity; the list has no
        /// initializer and is null until set.
        /// </summary>
        public IList<SaleEventItemLineObject> ItemLines { get; set; }
        public bool IsTaxInclusive { get; set; }
        public bool HasPayment { get; set; }
        public decimal PaidToday { get; set; }
        /// <summary>
        /// This is nullable, unlike PaidToday, so an unset foreign amount reads null.
        /// </summary>
        public decimal? PaidTodayForeign { get; set; }
        /// <summary>
        /// This is nullable, so an unset account id reads null rather than 0.
        /// </summary>
        public int? AccountId { get; set; }
        public string PaymentMemo { get; set; }
        public bool UpdateCustomerPaymentDetails { get; set; }

        /// <summary>The activities of the slips being billed, with the rate each bills at.</summary>
        public IDictionary<IActivity, decimal?> Activities { get; set; }

        /// <summary>What each billed slip costs an hour, by slip id.</summary>
        public IDictionary<int, decimal> CostPerHourBySlipId { get; set; }
    }
}
