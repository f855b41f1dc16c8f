/*
 * Declares the container for receiving items on top of the purchase container. It holds the
 * receipt event, the lines and freight line to add, and the supplier with its currency. It also
 * holds the business rules for each part, the bank or electronic payment account, and the tax and
 * account flags.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>Items received against a purchase order: the order, the lines received and what is paid today.</summary>
    public interface IReceiveItemsContainer : IPurchaseContainer
    {
        IPurchaseOrder PurchaseOrder { get; set; }
        IReceiveItemEvent ReceiveItemEvent { get; set; }
        List<PurchaseOrderReceiveItemLineContainer> PurchaseOrderReceiveItems { get; set; }
        /// <summary>
        /// New receipt lines sit in a mutable IList beside the per-line containers above.
        /// </summary>
        IList<IReceiveItemEventLine> NewReceiveItemLines { get; set; }
        IPurchaseOrderFreightLine NewFreightLine { get; set; }
        SavePurchaseOrderReceiveItem SavePurchaseOrderReceiveItem { get; set; }
        ISupplier SelectedSupplier { get; set; }
        ICurrency SupplierAssingedCurrency { get; set; }
        /// <summary>
        /// The currency appears twice, once as an ICurrency and once as an ICurrencyLookup.
        /// </summary>
        ICurrencyLookup SupplierAssignedCurrencyLookup { get; set; }
        IEnumerable<IPurchaseRegisterSummary> OrderAndQuoteSummaries { get; set; }
        IEnumerable<IBusinessRuleDescriptor> PurchaseOrderRules { get; set; }
        IEnumerable<IBusinessRuleDescriptor> PurchaseOrderFreightLineRules { get; set; }
        IEnumerable<IBusinessRuleDescriptor> PurchaseOrderLineBaseRules { get; set; }
        IEnumerable<IBusinessRuleDescriptor> CashReceiptEventLineRules { get; set; }
        /// <summary>
        /// Accounts come both as lookups and as plain int ids, with the IsBankAccount flag between
        /// them.
        /// </summary>
        IAccountLookup BankAccount { get; set; }
        IAccountLookup ElectronicPaymentAccount { get; set; }
        ComplianceRegion ComplianceRegion { get; set; }
        ProductCode ProductCode { get; set; }
        string NextEventId { get; set; }
        string CardName { get; set; }
        bool HasNonInventoriedItem { get; set; }
        bool IsTaxInclusive { get; set; }
        bool IsBankAccount { get; set; }
        int BankAccountId { get; set; }
        int ElectronicPaymentAccountId { get; set; }
        decimal PaidToday { get; set; }
        /// <summary>
        /// Unlike on the bill and order containers, the foreign amount paid today is not nullable
        /// here.
        /// </summary>
        decimal PaidTodayForeign { get; set; }
        string SpendMoney_AutoStatementText { get; set; }
    }
}
