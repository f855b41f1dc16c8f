/*
 * Carries a purchase order with the item lines as entered, the supplier and its currency, a
 * receive items event, the paid-today amounts with a bank or electronic payment account, and four
 * sets of business rule descriptors. It also has the reset parameters, multi-location flag and
 * layouts of its base. As a [Serializable] type, it serializes all of these as one object graph,
 * so any object set on an interface-typed property must be serializable too.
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
    public class PurchaseOrderContainer : PurchaseContainer, IPurchaseOrderContainer
    {
        public IPurchaseOrder PurchaseOrder { get; set; }
        /// <summary>
        /// This has no initializer, so it is null until set; code that adds lines must create the
        /// list first.
        /// </summary>
        public List<PurchaseOrderItemLineContainer> PurchaseOrderItemLines { get; set; }
        public ISupplier SelectedSupplier { get; set; }
        public ICurrency SupplierAssingedCurrency { get; set; }
        public ICustomer ConvertedSalesCustomerId { get; set; }
        public IEnumerable<IPurchaseRegisterSummary> OrderAndQuoteSummaries { get; set; }
        public IReceiveItemEvent ReceiveItemEvent { get; set; }
        public bool IsReceiveItemHasReversal { get; set; }
        public bool IsReceiveItemReversal { get; set; }
        public int ActionId { get; set; }
        public bool IsInEditTemplateMode { get; set; }
        public string NextEventId { get; set; }
        public string NextMiscEventId { get; set; }
        public decimal PaidToday { get; set; }
        /// <summary>
        /// This is nullable, unlike PaidToday, so an unset foreign amount reads null rather than 0.
        /// </summary>
        public decimal? PaidTodayForeign { get; set; }
        public bool IsBankAccount { get; set; }
        public int BankAccountId { get; set; }
        public int ElectronicPaymentAccountId { get; set; }
        public string SpendMoney_AutoStatementText { get; set; }
        public ComplianceRegion ComplianceRegion { get; set; }
        public IEnumerable<IBusinessRuleDescriptor> PurchaseOrderRules { get; set; }
        public IEnumerable<IBusinessRuleDescriptor> PurchaseOrderFreightLineRules { get; set; }
        public IEnumerable<IBusinessRuleDescriptor> PurchaseOrderLineBaseRules { get; set; }
        public IEnumerable<IBusinessRuleDescriptor> CashReceiptEventLineRules { get; set; }
    }
}
