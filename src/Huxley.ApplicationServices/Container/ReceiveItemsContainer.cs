/*
 * Carries a receive items event against a purchase order: the order, the event, one entry per
 * order line as the screen shows it, the new event lines and freight line to save, and a save
 * descriptor. With these go the supplier and its currency as entity and as lookup, the bank and
 * electronic payment accounts as lookups and as ids, and the paid-today amounts. It also has the
 * four sets of business rule descriptors that the purchase order container carries.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class ReceiveItemsContainer : PurchaseContainer, IReceiveItemsContainer
    {
        public IPurchaseOrder PurchaseOrder { get; set; }
        public IReceiveItemEvent ReceiveItemEvent { get; set; }
        /// <summary>
        /// Each entry wraps a purchase order line for display, while NewReceiveItemLines holds
        /// event lines; neither list has an initializer, so both are null until set.
        /// </summary>
        public List<PurchaseOrderReceiveItemLineContainer> PurchaseOrderReceiveItems { get; set; }
        public IList<IReceiveItemEventLine> NewReceiveItemLines { get; set; }
        public IPurchaseOrderFreightLine NewFreightLine { get; set; }
        public SavePurchaseOrderReceiveItem SavePurchaseOrderReceiveItem { get; set; }
        public ISupplier SelectedSupplier { get; set; }
        public ICurrency SupplierAssingedCurrency { get; set; }
        public ICurrencyLookup SupplierAssignedCurrencyLookup { get; set; }
        public IEnumerable<IPurchaseRegisterSummary> OrderAndQuoteSummaries { get; set; }
        public IEnumerable<IBusinessRuleDescriptor> PurchaseOrderRules { get; set; }
        public IEnumerable<IBusinessRuleDescriptor> PurchaseOrderFreightLineRules { get; set; }
        public IEnumerable<IBusinessRuleDescriptor> PurchaseOrderLineBaseRules { get; set; }
        public IEnumerable<IBusinessRuleDescriptor> CashReceiptEventLineRules { get; set; }
        public IAccountLookup BankAccount { get; set; }
        public IAccountLookup ElectronicPaymentAccount { get; set; }
        public ComplianceRegion ComplianceRegion { get; set; }
        public ProductCode ProductCode { get; set; }
        public string NextEventId { get; set; }
        public string CardName { get; set; }
        public bool HasNonInventoriedItem { get; set; }
        public bool IsTaxInclusive { get; set; }
        public bool IsBankAccount { get; set; }
        public int BankAccountId { get; set; }
        public int ElectronicPaymentAccountId { get; set; }
        public decimal PaidToday { get; set; }
        /// <summary>
        /// This is not nullable here, so it reads 0 until set.
        /// </summary>
        public decimal PaidTodayForeign { get; set; }
        public string SpendMoney_AutoStatementText { get; set; }
    }
}
