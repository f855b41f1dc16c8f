/*
 * Declares the bill's container on top of the purchase container. It holds the purchase event and
 * its item lines, the receipt of items, the order or quote the bill was converted from, and the
 * supplier and currency. It also holds the business rules for each part and the payment, tax and
 * reconciliation state the screen works with.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>A supplier's bill on the purchase screen: the bill, the order or quote it came from, what is paid today and what stays on back order.</summary>
    public interface IPurchaseBillContainer : IPurchaseContainer
    {
        IPurchaseEvent PurchaseEvent { get; set; }
        List<PurchaseEventItemLineContainer> PurchaseEventItemLines { get; set; }
        IReceiveItemEvent ReceiveItemEvent { get; set; }
        /// <summary>
        /// An order and a quote may each be set here; nothing in the interface stops both from
        /// being set at once.
        /// </summary>
        IPurchaseOrder ConvertedFromOrder { get; set; }
        IPurchaseQuote ConvertedFromQuote { get; set; }
        ISupplier SelectedSupplier { get; set; }
        ICurrency SupplierAssingedCurrency { get; set; }
        /// <summary>
        /// A card lookup, unlike SelectedSupplier, which holds the full supplier.
        /// </summary>
        ICardLookup CreateFromCard { get; set; }
        IEnumerable<IPurchaseRegisterSummary> OrderAndQuoteSummaries { get; set; }
        /// <summary>
        /// Four rule sets: one for the event, its freight line, its base lines and cash receipt
        /// events.
        /// </summary>
        IEnumerable<IBusinessRuleDescriptor> PurchaseEventRules { get; set; }
        IEnumerable<IBusinessRuleDescriptor> PurchaseEventFreightLineRules { get; set; }
        IEnumerable<IBusinessRuleDescriptor> PurchaseEventLineBaseRules { get; set; }
        IEnumerable<IBusinessRuleDescriptor> CashReceiptEventRules { get; set; }
        ComplianceRegion ComplianceRegion { get; set; }
        string NextEventId { get; set; }
        string NextMiscEventId { get; set; }
        int ActionId { get; set; }
        bool IsInEditTemplateMode { get; set; }
        bool UpdateTemplateOnSave { get; set; }
        bool IsReversal { get; set; }
        bool IsCalledFromApi { get; set; }
        bool IsFinanciallyEditable { get; set; }
        bool IsReconciled { get; set; }
        bool HasBackOrderLink { get; set; }
        bool IsTaxInclusive { get; set; }
        bool IsBankAccount { get; set; }
        int BankAccountId { get; set; }
        int ElectronicPaymentsAccountId { get; set; }
        /// <summary>
        /// PaidToday always holds a value, while its foreign amount is nullable and may be absent.
        /// </summary>
        decimal PaidToday { get; set; }
        decimal? PaidTodayForeign { get; set; }
        string SpendMoneyAutoStatementText { get; set; }
        decimal TotalPaymentTowardsOrderInLocal { get; set; }
        decimal MigratedGainLoss { get; set; }
        decimal DiscountLinesTotal { get; set; }
    }
}
