/*
 * Declares what a bill payment container exposes: the payment event, read-only facts about it
 * (next event id, editability, reconciliation, matching and deposit links, the finance charge
 * line), and settable header and single-line values. Discounts appear in three forms: a dictionary
 * of amounts by id, purchase events kept for printing, and discount summaries for purchase events
 * and for purchase orders.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>A payment of supplier bills, with the finance charge and the discounts recorded with it.</summary>
    public interface IPayBillContainer : IObjectContainer
    {
        IPayBillEvent PayBill { get; set; }
        IList<IBusinessRuleDescriptor> EventValidationRule { get; }
        string NextEventId { get; }
        bool IsFinanciallyEditable { get; }
        /// <summary>
        /// A read-only line type that ties the payment to a purchase event; the settable
        /// FinanceCharge further down is a whole purchase event instead.
        /// </summary>
        IPayBillToPurchaseEventLine FinanceChargeLine { get; }
        bool HasReconciledLineItem { get; }
        bool IsApprovedMatchTransaction { get; }
        bool IsLinkedToConvertedDeposit { get; }
        int? AccountId { get; set; }
        string CardName { get; set; }
        string Memo { get; set; }
        DateTime DateOccured { get; set; }
        int? CategoryId { get; set; }
        int? LineAccountId { get; set; }
        decimal LineAmount { get; set; }
        KeyValuePair<string, PropertyObject> CreatedByScreen { get; set; }
        KeyValuePair<string, PropertyObject> IsTaxInclusiveOnScreen { get; set; }
        bool isFinanceChargeRequired { get; set; }
        /// <summary>
        /// Each entry maps an int key to a decimal amount paired with the PurchaseRegisterType it
        /// is recorded under.
        /// </summary>
        Dictionary<int, KeyValuePair<decimal, PurchaseRegisterType>> DiscountList { get; set; }
        KeyValuePair<string, PropertyObject> DiscountCreatedByScreen { get; set; }
        string TransactionsAutoIncrement { get; set; }
        List<IPurchaseEvent> DiscountPrintList { get; set; }
        IPurchaseEvent FinanceCharge { get; set; }
        IEnumerable<IPurchaseDiscountSummary> PurchaseEventDiscounts { get; set; }
        IEnumerable<IPurchaseDiscountSummary> PurchaseOrderDiscounts { get; set; }
        IEnumerable<IBusinessEventStateSummary> PurchaseEventStateSummary { get; set; }
    }
}
