/*
 * Declares the order's container on top of the purchase container. It holds the order and its item
 * lines, the supplier and its currency, the open orders and quotes, the received items and their
 * reversal flags, the template state, the next ids and the accounts used for payment.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>A purchase order with its items' quantities and prices as entered, the deposit paid today and the items received against it.</summary>
    public interface IPurchaseOrderContainer : IPurchaseContainer
    {
        IPurchaseOrder PurchaseOrder { get; set; }
        List<PurchaseOrderItemLineContainer> PurchaseOrderItemLines { get; set; }
        ISupplier SelectedSupplier { get; set; }
        ICurrency SupplierAssingedCurrency { get; set; }
        ICustomer ConvertedSalesCustomerId { get; set; }
        IEnumerable<IPurchaseRegisterSummary> OrderAndQuoteSummaries { get; set; }
        IReceiveItemEvent ReceiveItemEvent { get; set; }
        bool IsReceiveItemHasReversal { get; set; }
        bool IsReceiveItemReversal { get; set; }
        int ActionId { get; set; }
        bool IsInEditTemplateMode { get; set; }
        string NextEventId { get; set; }
        string NextMiscEventId { get; set; }
        decimal PaidToday { get; set; }
        /// <summary>
        /// As on the bill container, PaidToday always holds a value and its foreign amount is
        /// nullable.
        /// </summary>
        decimal? PaidTodayForeign { get; set; }
        bool IsBankAccount { get; set; }
        int BankAccountId { get; set; }
        /// <summary>
        /// This property is named ElectronicPaymentAccountId, in the singular, where the bill
        /// container names it ElectronicPaymentsAccountId.
        /// </summary>
        int ElectronicPaymentAccountId { get; set; }
        string SpendMoney_AutoStatementText { get; set; }
        ComplianceRegion ComplianceRegion { get; set; }
    }
}
