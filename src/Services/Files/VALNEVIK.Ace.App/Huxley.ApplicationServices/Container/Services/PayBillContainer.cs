/*
 * Holds the data for paying a bill as one serializable container: the pay-bill event itself,
 * validation rules, finance-charge and discount details, screen-supplied values and state
 * summaries. Most flags and identifiers are set only inside the assembly, while screen-facing
 * values stay publicly settable. The event identity, type name, date and new-record flag are all
 * read through to the wrapped PayBill, so that property must be set before any of them is read.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API.Events.PurchaseEvents;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.ApplicationServices.Container.API.Events;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	[Serializable]
	public class PayBillContainer: IPayBillContainer, IPublishableBusinessEventContainer
	{
        /// <summary>
        /// Starts the three summary collections as empty lists, so readers can enumerate them
        /// without a null check; DiscountList and DiscountPrintList are not set here and stay null
        /// until assigned.
        /// </summary>
        public PayBillContainer()
        {
            PurchaseEventDiscounts = new List<IPurchaseDiscountSummary>();
            PurchaseOrderDiscounts = new List<IPurchaseDiscountSummary>();
            PurchaseEventStateSummary = new List<IBusinessEventStateSummary>();
        }

        public IPayBillEvent PayBill { get; set; }
		public IList<IBusinessRuleDescriptor> EventValidationRule { get; internal set; }
		public string NextEventId { get; internal set; }
		public bool IsFinanciallyEditable { get; internal set; }
		public IPayBillToPurchaseEventLine FinanceChargeLine { get; internal set; }
		public bool HasReconciledLineItem { get; internal set; }
		public bool IsApprovedMatchTransaction { get; internal set; }

		public bool IsLinkedToConvertedDeposit { get; internal set; }

        public int? AccountId { get; set; }
        public string CardName { get; set; }
        public string Memo { get; set; }

        public DateTime DateOccured { get; set; }

        public int? CategoryId { get; set; }
        public int? LineAccountId { get; set; }
        public decimal LineAmount { get; set; }
        public KeyValuePair<string, PropertyObject> CreatedByScreen { get; set; }
        public KeyValuePair<string, PropertyObject> IsTaxInclusiveOnScreen { get; set; }

        public bool isFinanceChargeRequired { get; set; }
        public Dictionary<int, KeyValuePair<decimal, PurchaseRegisterType>> DiscountList { get; set; }
        public KeyValuePair<string, PropertyObject> DiscountCreatedByScreen { get; set; }
        public string TransactionsAutoIncrement { get; set; }
        public List<IPurchaseEvent> DiscountPrintList { get; set; }

        public IPurchaseEvent FinanceCharge { get; set; }

        public IEnumerable<IPurchaseDiscountSummary> PurchaseEventDiscounts { get; set; }
        public IEnumerable<IPurchaseDiscountSummary> PurchaseOrderDiscounts { get; set; }

        public IEnumerable<IBusinessEventStateSummary> PurchaseEventStateSummary { get; set; }

        /// <summary>
        /// Reads straight from PayBill, so reading this while PayBill is null throws a
        /// NullReferenceException.
        /// </summary>
        public string EventIdentifier => this.PayBill.EventId;

        public string CompanyFileEventType => BusinessEventOfType.PayBill.ToString();

        public DateTime? DateOccurred => this.PayBill.DateOccurred;
        /// <summary>
        /// Casts PayBill to IBusinessObject, so the assigned event must implement that interface or
        /// the cast throws InvalidCastException.
        /// </summary>
        public bool? IsNew => ((IBusinessObject)PayBill).IsNew;
    }
}
