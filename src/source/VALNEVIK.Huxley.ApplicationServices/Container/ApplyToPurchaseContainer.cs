/*
 * Holds, as one serializable object, a settle-purchase-return event together with the card,
 * account, line amount, discount and finance-charge values gathered around it. It exposes the
 * event's identity, type, date and newness through the two container interfaces it implements. It
 * performs no logic of its own; the four expression-bodied members at the end read straight
 * through SettleEvent.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Container.API.Events;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable()]
    public class ApplyToPurchaseContainer : IPublishableBusinessEventContainer, IApplyToPurchaseContainer
    {
        public ISettlePurchaseReturnEvent SettleEvent { get; set; }
        /// <summary>
        /// Setters marked internal can be assigned only from code in this assembly, so other
        /// callers can only read these five values.
        /// </summary>
        public IList<IBusinessRuleDescriptor> EventValidationRule { get; internal set; }
        public string NextEventId { get; internal set; }
        public bool? IsFinanciallyEditable { get; internal set; }
        public IPurchaseEvent LinkedPurchase { get; internal set; }
        public ISettlePurchaseReturnToPurchaseEventLine FinanceChargeLine { get; internal set; }

        public int? AccountId { get; set; }
        public string CardName { get; set; }
        public int CardId { get; set; }
        public string Memo { get; set; }
        public DateTime DateOccured { get; set; }
        public int? CategoryId { get; set; }
        public int? LineAccountId { get; set; }
        public decimal LineAmount { get; set; }
        public decimal? LineAmountForeign { get; set; }
        public KeyValuePair<string, PropertyObject> CreatedByScreen { get; set; }
        public KeyValuePair<string, PropertyObject> IsTaxInclusiveOnScreen { get; set; }
        public bool isFinanceChargeRequired { get; set; }
        public Dictionary<int, KeyValuePair<decimal, PurchaseRegisterType>> DiscountList { get; set; }
        public KeyValuePair<string, PropertyObject> DiscountCreatedByScreen { get; set; }
        public string TransactionsAutoIncrement { get; set; }
        public List<IPurchaseEvent> DiscountPrintList { get; set; }
        public IPurchaseEvent FinanceCharge { get; set; }

        /// <summary>
        /// These members dereference SettleEvent on every read, so reading any of them while
        /// SettleEvent is null throws a NullReferenceException.
        /// </summary>
        public string EventIdentifier => SettleEvent.EventId;
        /// <summary>
        /// Always yields the name of the SettlePurchaseReturn enum member, whatever SettleEvent
        /// contains.
        /// </summary>
        public string CompanyFileEventType => BusinessEventOfType.SettlePurchaseReturn.ToString();
        public DateTime? DateOccurred => SettleEvent.DateOccurred;
        public bool? IsNew => SettleEvent.IsNew;
    }
}
