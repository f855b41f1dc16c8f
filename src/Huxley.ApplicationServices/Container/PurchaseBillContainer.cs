/*
 * Serializable state for the purchase bill screen, built on PurchaseContainer. It holds the
 * purchase event and its item lines, any receive item event, the order or quote it was converted
 * from, and the chosen supplier with a currency. It also holds business rules for each part of the
 * event, next event ids, and flags for templates, reversals, reconciliation and tax-inclusive
 * entry. Bank account ids and paid-today amounts cover paying part of the bill at once.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class PurchaseBillContainer : PurchaseContainer, IPurchaseBillContainer
    {
        public IPurchaseEvent PurchaseEvent { get; set; }
        public List<PurchaseEventItemLineContainer> PurchaseEventItemLines { get; set; }
        public IReceiveItemEvent ReceiveItemEvent { get; set; }
        public IPurchaseOrder ConvertedFromOrder { get; set; }
        public IPurchaseQuote ConvertedFromQuote { get; set; }
        public ISupplier SelectedSupplier { get; set; }
        public ICurrency SupplierAssingedCurrency { get; set; }
        public ICardLookup CreateFromCard { get; set; }
        public IEnumerable<IPurchaseRegisterSummary> OrderAndQuoteSummaries { get; set; }
        public IEnumerable<IBusinessRuleDescriptor> PurchaseEventRules { get; set; }
        /// <summary>
        /// The rules are split by target: the event itself, its freight line, its base lines, and a
        /// cash receipt event.
        /// </summary>
        public IEnumerable<IBusinessRuleDescriptor> PurchaseEventFreightLineRules { get; set; }
        public IEnumerable<IBusinessRuleDescriptor> PurchaseEventLineBaseRules { get; set; }
        public IEnumerable<IBusinessRuleDescriptor> CashReceiptEventRules { get; set; }
        public ComplianceRegion ComplianceRegion { get; set; }
        /// <summary>
        /// There are two next ids: NextEventId, and NextMiscEventId for a second numbering
        /// sequence.
        /// </summary>
        public string NextEventId { get; set; }
        public string NextMiscEventId { get; set; }
        public int ActionId { get; set; }
        public bool IsInEditTemplateMode { get; set; }
        public bool UpdateTemplateOnSave { get; set; }
        public bool IsReversal { get; set; }
        public bool IsCalledFromApi { get; set; }
        public bool IsFinanciallyEditable { get; set; }
        public bool IsReconciled { get; set; }
        public bool HasBackOrderLink { get; set; }
        public bool IsTaxInclusive { get; set; }
        public bool IsBankAccount { get; set; }
        public int BankAccountId { get; set; }
        public int ElectronicPaymentsAccountId { get; set; }
        public decimal PaidToday { get; set; }
        /// <summary>
        /// Unlike PaidToday, the foreign amount is nullable, so having no foreign figure shows as
        /// null rather than as zero.
        /// </summary>
        public decimal? PaidTodayForeign { get; set; }
        public string SpendMoneyAutoStatementText { get; set; }
        public decimal TotalPaymentTowardsOrderInLocal { get; set; }
        public decimal MigratedGainLoss { get; set; }
        public decimal DiscountLinesTotal { get; set; }
    }
}
