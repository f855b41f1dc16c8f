/*
 * Carries a settle purchase return event with its validation rules and the linked purchase it is
 * applied to. Alongside come the card, account, category, memo and date, and one line's account
 * with its amount and an optional foreign amount. An optional finance charge appears both as a
 * line and as a purchase, with a flag saying whether it is required. Discounts map an int key to
 * an amount and purchase register type, with a list of purchases to print. Name-and-PropertyObject
 * pairs record screen origin and tax inclusiveness, and a string holds the transactions
 * auto-increment.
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
    /// <summary>A supplier debit applied to bills, with the finance charge and the discounts recorded with it.</summary>
    public interface IApplyToPurchaseContainer : IObjectContainer
    {
        ISettlePurchaseReturnEvent SettleEvent { get; set; }
        IList<IBusinessRuleDescriptor> EventValidationRule { get; }
        string NextEventId { get; }
        bool? IsFinanciallyEditable { get; }
        IPurchaseEvent LinkedPurchase { get; }
        ISettlePurchaseReturnToPurchaseEventLine FinanceChargeLine { get; }
        int? AccountId { get; set; }
        string CardName { get; set; }
        int CardId { get; set; }
        string Memo { get; set; }
        DateTime DateOccured { get; set; }
        int? CategoryId { get; set; }
        int? LineAccountId { get; set; }
        decimal LineAmount { get; set; }
        decimal? LineAmountForeign { get; set; }
        KeyValuePair<string, PropertyObject> CreatedByScreen { get; set; }
        KeyValuePair<string, PropertyObject> IsTaxInclusiveOnScreen { get; set; }
        bool isFinanceChargeRequired { get; set; }
        Dictionary<int, KeyValuePair<decimal, PurchaseRegisterType>> DiscountList { get; set; }
        KeyValuePair<string, PropertyObject> DiscountCreatedByScreen { get; set; }
        string TransactionsAutoIncrement { get; set; }
        List<IPurchaseEvent> DiscountPrintList { get; set; }
        IPurchaseEvent FinanceCharge { get; set; }
    }
}
