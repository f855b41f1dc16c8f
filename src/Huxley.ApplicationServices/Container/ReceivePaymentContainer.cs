/*
 * Holds one receive-payment business event together with the related events and values that go
 * with it, such as a finance charge sale, a card surcharge receipt, a merchant expense payment,
 * sale discounts and settled returns. The identity members read straight through to
 * ReceivePayment, so that property must be set before they are used. Setters marked internal can
 * only be assigned from within this assembly, while the rest are open to any caller.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Container.API.Events;
using VALNEVIK.Huxley.ApplicationServices.Container.API.Service;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.ServiceModel.Contract.DataContracts;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Serializable marks the type for binary serialization, which also requires each assigned
    /// member value to be serializable at the time it is written.
    /// </summary>
    [Serializable]
    public class ReceivePaymentContainer : IReceivePaymentContainer
    {
        public IReceivePaymentEvent ReceivePayment { get; set; }
        public ISaleEvent financeCharge { get; set; }
        public ICashReceiptEvent Surcharge { get; set; }
        public ICashPaymentEvent MerchantExpense { get; set; }
        /// <summary>
        /// A sale event can appear only once as a key, so adding the same sale event twice throws
        /// with Add but replaces the stored pair with the indexer.
        /// </summary>
        public Dictionary<ISaleEvent, KeyValuePair<int, bool>> SaleDiscount { get; set; }
        public string SettleMemoText { get; set; }
        public string BUSINESSEVENTPROPERTY_CREATEDBYSCREEN { get; set; }
        public string BUSINESSEVENTPROPERTY_ISTAXINCLUSIVEONSCREEN { get; set; }
        public string CardName { get; set; }
        public int SettleReturnsandCreditsWindowID { get; set; }
        public IEnumerable<ISettleSaleReturnEvent> SettleSaleReturnEventList { get; set; }
        public bool IsApplyToSale { get; set; }
        public bool IsFinanciallyEditable { get; internal set; }
        public bool IsFinanciallyDeletable { get; internal set; }
        public int[] UnPurgeTransactionIds { get; internal set; }
        public IReceivePaymentToSaleEventLine NewFinanceChargeLine { get; set; }
        public string NextEventId { get; set; }
        public IPaymentDetails NewPaymentDetails { get; set; }
        public IAccountBalance AccountBalance { get; set; }

        public string EventIdentifier
        {
            // Throws NullReferenceException when ReceivePayment is still null; DateOccurred and
            // IsNew read it the same way.
            get { return ReceivePayment.EventId; }
        }

        public string CompanyFileEventType
        {
            // Fixed for every instance as the enum member's name in text, independent of
            // ReceivePayment.
            get { return BusinessEventOfType.ReceivePayment.ToString(); }
        }

        public DateTime? DateOccurred
        {
            get { return ReceivePayment.DateOccurred; }
        }

        public bool? IsNew
        {
            get { return ReceivePayment.IsNew; }
        }

        public ICardSaleSummary CardSaleSummary { get; set; }
        public ISaleEvent NewSaleEvent { get; set; }
        public ISaleEventLine NewSaleEventLine { get; set; }
        public bool? IsLinkedToConvertedDeposit { get; internal set; }
        public bool? IsBusinessEventReconciled { get; internal set; }

        public bool? IsApprovedMatchTransaction { get; set; }
        public Dictionary<int, ISaleDiscountSummary> SaleEventDiscountSummaries { get; set; }
        public Dictionary<int, ISaleDiscountSummary> SaleOrderDiscountSummaries { get; set; }
    }
}
