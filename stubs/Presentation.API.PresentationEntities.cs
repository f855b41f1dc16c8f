// Stand-in for the presentation layer's lookup entities (VALNEVIK.Huxley.Presentation.API.PresentationEntities).
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.BusinessLayer.Infrastructure;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.Presentation.API.PresentationEntities
{
    public interface ILookupKey : IEntity
    {
    }

    public interface ICardLookup : ILookupKey
    {
        CardType Type { get; set; }
        bool IsIndividual { get; set; }
        string Name { get; set; }
        string Name2 { get; set; }
        string CompanyName { get; set; }
    }

    /// <summary>A category of the category list.</summary>
    public interface ICategorySummary : IEntity
    {
        string Identifier { get; set; }
        string Name { get; set; }
    }

    /// <summary>A contact log of the contact log list: the card contacted and whom.</summary>
    public interface IContactLogLookup : ILookupKey
    {
        int CardId { get; set; }
        string ContactName { get; set; }
    }

    /// <summary>An unreconciled journal line a bank feed transaction may be matched to.</summary>
    public interface IBankFeedsFindTransactionJournalLineSummary : IEntity
    {
        int JournalTransactionId { get; set; }
        int? AccountId { get; set; }
        DateTime? DateOccurred { get; set; }
        decimal Amount { get; set; }
        bool IsCredit { get; set; }
    }

    /// <summary>An unreconciled journal line of the account being reconciled, with the transaction it belongs to and its row version.</summary>
    public interface IReconcileTransactionJournalLineSummary : IEntity
    {
        int JournalLineId { get; set; }
        byte[] JournalLineChangeCtr { get; set; }
        IReconcileTransactionJournalParent JournalParent { get; set; }
    }

    public interface IReconcileTransactionJournalParent
    {
        int JournalTransactionId { get; set; }
        int? GroupId { get; set; }
    }

    /// <summary>Which account's unreconciled lines to list, up to which statement date, and what the client already holds of them.</summary>
    public interface IReconcileAccountsFilter
    {
        int? AccountId { get; }
        DateTime? StatementDate { get; }
        DeltaRefreshVersion DeltaRefreshVersionInfo { get; }
    }

    public class ReconcileAccountsFilterDTO : IReconcileAccountsFilter
    {
        public ReconcileAccountsFilterDTO(int accountId)
        {
            AccountId = accountId;
        }

        public int? AccountId { get; set; }
        public DateTime? StatementDate { get; set; }
        public DeltaRefreshVersion DeltaRefreshVersionInfo { get; set; }
    }

    /// <summary>What the client holds of a list: its highest row version and record id and its row count (valid when neither count is negative).</summary>
    public class DeltaRefreshVersion
    {
        public ulong MaxVersion { get; set; }
        public int MaxRecordId { get; set; }
        public int RowCount { get; set; }

        public bool IsValid()
        {
            return RowCount >= 0 && MaxRecordId >= 0;
        }
    }

    /// <summary>A recurring schedule, with the template it creates its transactions from.</summary>
    public interface IScheduleSummary : IEntity
    {
        int TemplateId { get; set; }
    }

    public enum ScheduleType
    {
        PeriodicSchedule,
        SubPeriodicSchedule
    }

    public enum TemplateType
    {
        CashPaymentEventTemplate,
        CashReceiptEventTemplate,
        GeneralAccountingEventTemplate,
        PurchaseEventTemplate,
        PurchaseOrderTemplate,
        PurchaseQuoteTemplate,
        SaleEventTemplate,
        SaleOrderTemplate,
        SaleQuoteTemplate,
        TransferMoneyEventTemplate
    }

    public interface IPrintAdvicesSummary : IEntity
    {
    }

    public interface IPrintAdvicesEmailSummary : IEntity
    {
    }

    [Serializable]
    public class CurrencyPresentationEntity
    {
    }

    public interface IAccountLookup : ILookupKey
    {
        string AccountName { get; }
        string Identifier { get; }
        int AccountType { get; }
        bool IsHeader { get; set; }
        /// <summary>The account's sub type, which the detail account lookups are asked by.</summary>
        SubAccountType SubAccountType { get; set; }
    }

    public interface IBankRegisterSummary : IEntity
    {
        int AccountId { get; set; }
    }

    public interface IAccountSummary : IEntity
    {
        bool IsCredit { get; set; }
    }

    public interface IBuildOrBuySummary : IEntity
    {
        int ItemId { get; set; }
        int? LocationId { get; set; }
        decimal Quantity { get; set; }
    }

    public interface IEmploymentClassificationSummary : IEntity
    {
    }

    public interface ISuperannuationFundSummary : IEntity
    {
    }

    public interface IItemSummary : IEntity
    {
    }

    public interface IJobSummary : IEntity
    {
    }

    public interface ICommentSummary : IEntity
    {
        string Description { get; set; }
    }

    public interface IShippingMethodSummary : IEntity
    {
        string Description { get; set; }
    }

    public interface IReferralSourceSummary : IEntity
    {
        string Description { get; set; }
    }

    public interface IPaymentMethodSummary : IEntity
    {
        string Description { get; set; }
    }

    public interface IPrintingChequeSummary : IEntity
    {
        DateTime DateOccurred { get; }
        string ChequeNumber { get; }
        PrintingChequeType ChequeType { get; }
        bool IsDeletable { get; }
    }

    public enum PrintingChequeType
    {
        CashPayment,
        PayBill,
        PayRefund,
        EmployeePayment
    }

    [Serializable]
    public class ObjectSetDetails
    {
        public bool IsDeltaUpdate { get; set; }
    }

    public interface ITaxCodeSummary : IEntity
    {
    }

    /// <summary>An account of the accounts list; a balance sheet account or a profit and loss one.</summary>
    public interface IAccountsSummary : IEntity, IHaveProfitSplit
    {
        bool IsBalanceSheet { get; set; }
        bool IsProfitAndLoss { get; set; }
    }

    public interface IActivitySummary : IEntity
    {
    }

    public interface IActivityLogSummary : IEntity
    {
        DateTime ActivitySlipDate { get; set; }
    }

    public interface ICountInventorySummary : IEntity
    {
    }

    public interface IAutoBuildItemSummary : IEntity
    {
    }

    /// <summary>A movement of an item's stock: the transaction (its id), when, how many units and their value (negative out of stock).</summary>
    public interface IItemRegisterSummary : IEntity
    {
        int ItemId { get; set; }
        DateTime DateOccurred { get; set; }
        decimal Quantity { get; set; }
        decimal Amount { get; set; }
    }

    public interface IReportableTransactionsSummary : IEntity
    {
    }

    public interface IOpenSaleList : IEntity
    {
        DateTime? DueDate { get; set; }
    }

    public interface IOpenPurchaseList : IEntity
    {
        DateTime? DueDate { get; set; }
    }

    public interface IScheduleList : IEntity
    {
        DateTime? NextDue { get; set; }
        string Name { get; set; }
        int ActionId { get; set; }
    }

    public interface ISaleOrderList : IEntity
    {
        DateTime? PromisedDate { get; set; }
    }

    public interface IPurchaseOrderList : IEntity
    {
        DateTime? PromisedDate { get; set; }
    }

    public interface IContactAlertList : IEntity
    {
        DateTime? RecontactDate { get; set; }
    }

    /// <summary>The customer a statement is emailed to.</summary>
    public interface IPrintStatementsEmailSummary
    {
        string FirstName { get; }
        string LastName { get; }
        string CompanyName { get; }
    }

    /// <summary>The card a receipt is emailed to.</summary>
    public interface IPrintReceiptsEmailSummary : IPrintReceiptsSummary
    {
        int? CardId { get; }
    }

    public interface ICurrencyLookup : ILookupKey
    {
    }

    public enum PurchaseRegisterType
    {
        PurchaseEvent,
        PurchaseOrder,
        PurchaseQuote
    }

    /// <summary>A bill, order, quote or supplier debit as the purchase registers list it.</summary>
    public interface IPurchaseRegisterSummary : IEntity
    {
        PurchaseRegisterType PurchaseType { get; set; }
        int? CardId { get; set; }
        DateTime DateOccurred { get; set; }
        decimal BalanceDue { get; set; }
        string SupplierName { get; set; }
        string EventId { get; set; }
    }

    /// <summary>What is left to pay of a bill or order, and the discount that may still be taken on it.</summary>
    public interface IPurchaseDiscountSummary : IBaseBusinessEventSummary
    {
        PurchaseRegisterType PurchaseType { get; set; }
        DateTime DateOccurred { get; set; }
        decimal BalanceDue { get; set; }
        decimal BalanceDueForeign { get; set; }
    }

    public interface IBusinessEventStateSummary : IEntity
    {
    }

    public interface IBaseBusinessEventSummary : IEntity
    {
    }

    public enum PrintSource
    {
        SaleInvoice,
        SaleOrder,
        SaleQuote,
        PurchaseInvoice,
        PurchaseOrder,
        PurchaseQuote
    }

    /// <summary>Which purchases the print and email lists show.</summary>
    public enum PurchaseType
    {
        All,
        Print,
        Email
    }

    public interface IPrintPurchasesSummary : IEntity
    {
        PrintSource Type { get; set; }
        DateTime DateOccurred { get; set; }
        string PurchaseNumber { get; set; }
    }

    public interface IPrintPurchasesEmailSummary : IPrintPurchasesSummary
    {
    }

    public interface IPurchaseSummaryFilter
    {
        PurchaseType PurchaseType { get; set; }
        bool IsBlankType { get; }
    }

    /// <summary>The filter of the print and email purchase lists, as the client sends it.</summary>
    [Serializable]
    public class PurchaseSummaryFilterDTO : IPurchaseSummaryFilter
    {
        public PurchaseType PurchaseType { get; set; }
        public bool IsBlankType { get; set; }
    }
    public interface IEmployeePaymentTemplateSummary : IEntity
    {
        int EmployeePaymentTemplateId { get; set; }
        int PayRunId { get; set; }
    }

    public interface IEmploymentClassificationLookup : IEntity
    {
    }

    /// <summary>An employee's timesheet of a day (or a week) that a pay run may pay.</summary>
    public interface IPayrollTimesheetSummary : IEntity
    {
        int EmployeeId { get; set; }
        DateTime Date { get; set; }
        DateTime StartDate { get; set; }
        DateTime EndDate { get; set; }
    }

    /// <summary>A timesheet (or, with an activity, an activity slip) and how many of its hours are paid already.</summary>
    public interface ITimesheetSummary : IEntity
    {
        int EmployeeId { get; set; }
        int? Activity { get; set; }
        int? Customer { get; set; }
        int? Job { get; set; }
        decimal? Hour { get; set; }
        decimal? HoursPaid { get; set; }
    }

    public interface IPayLiabilitySummary : IEntity
    {
    }
    public interface IActivitySlipSummary : IEntity
    {
        int? JobId { get; set; }
        int CustomerId { get; set; }
        DateTime Date { get; set; }
    }

    public interface ISaleRegisterSummary : IEntity
    {
        string CustomerName { get; set; }
        DateTime DateOccurred { get; set; }
        string EventId { get; set; }
    }

    public interface ISetItemPriceSummary : IEntity
    {
        decimal SellPrice { get; set; }
    }

    public interface ICardSummary : IEntity
    {
        CardType Type { get; set; }
    }

    public interface ICardSaleSummary : IEntity
    {
    }

    public interface ISaleDiscountSummary : IEntity
    {
    }

    public interface IPrintStatementsSummary : IEntity
    {
    }

    /// <summary>A cash receipt or customer payment as the receipts to print list it.</summary>
    public interface IPrintReceiptsSummary : IEntity
    {
        PrintingReceiptType ReceiptType { get; set; }
        string ReceiptNumber { get; set; }
        DateTime ReceiptDate { get; set; }
    }

    /// <summary>A sale invoice, order or quote as the sales to print list it.</summary>
    public interface IPrintInvoicesSummary : IEntity
    {
        PrintSource Type { get; set; }
        DateTime DateOccurred { get; set; }
    }

    /// <summary>A sale invoice, order or quote as the sales to email list it.</summary>
    public interface IPrintInvoicesEmailSummary : IPrintInvoicesSummary
    {
    }

    /// <summary>Which sales to list: of one sale type, or the sale type last chosen where it is blank (PropertyValue is the type's detailed layout).</summary>
    public interface IInvoiceSummaryFilter
    {
        bool IsSaleTypeBlank { get; }
        int? PropertyValue { get; }
        SaleType SaleType { get; }
    }

    /// <summary>Which receipts to list.</summary>
    public interface IReceiptSummaryFilter
    {
    }

    /// <summary>Which payments' advices to list for emailing.</summary>
    public interface IPrintAdvicesEmailFilter
    {
        int? PaymentType { get; set; }
        int? CardId { get; set; }
        string ChequeFromId { get; set; }
        string ChequeToId { get; set; }
        int? CustomListValue1 { get; set; }
        int? CustomListValue2 { get; set; }
        int? CustomListValue3 { get; set; }
        DateTime? FromDate { get; set; }
        DateTime? ToDate { get; set; }
        string Identifiers { get; set; }
        bool SelectUnprintedOnly { get; set; }
    }

    /// <summary>Which payments' advices to list for printing.</summary>
    public interface IPrintAdvicesFilter
    {
        int PaymentType { get; set; }
        int? CardId { get; set; }
        string ChequeFromId { get; set; }
        string ChequeToId { get; set; }
        int? CustomListValue1 { get; set; }
        int? CustomListValue2 { get; set; }
        int? CustomListValue3 { get; set; }
        DateTime? FromDate { get; set; }
        DateTime? ToDate { get; set; }
        string Identifiers { get; set; }
        bool SelectUnprintedOnly { get; set; }
    }

    /// <summary>Which statements to list: of invoices or of activity (the statement type), or the type last chosen.</summary>
    public interface IStatementSummaryFilter
    {
        int? CurrentFilterType { get; set; }
        bool IsBlankType { get; set; }
    }

    public interface IItemLocationSummary : IEntity
    {
        int LocationId { get; set; }
    }

    public interface IItemLookup : IEntity
    {
    }

    public interface ILocationLookup : ILookupKey
    {
    }

    /// <summary>A component of an item to build: how many of it go into the build, at what unit cost, from which location.</summary>
    public interface IAutoBuildItemComponent : IEntity
    {
        int ItemId { get; set; }
        int? LocationId { get; set; }
        decimal? ComponentQty { get; set; }
        decimal UnitCost { get; set; }
    }

    /// <summary>A payment a card made or received, as its payment history lists it.</summary>
    public interface ICardPaymentHistory : IEntity
    {
    }

    public interface ICardJobSummary : IEntity
    {
    }

    /// <summary>A job's expense line (of a spend money, a bill or a pay) that may be reimbursed.</summary>
    public interface IJobReimburseSummary : IEntity
    {
        Type DomainType { get; set; }
        int EventId { get; set; }
        int LineId { get; set; }
        int JobId { get; set; }
    }

    /// <summary>An item a sale has too few of: what to build, buy or back order.</summary>
    public interface IBackOrderListSummary : IEntity
    {
        int ItemId { get; set; }
        string ItemName { get; set; }
        string ItemNumber { get; set; }
        int LocationId { get; set; }
        string LocationIdentifier { get; set; }
        decimal Quantity { get; set; }
        bool CanBuy { get; set; }
        bool CanBuild { get; set; }
        bool CanBackOrder { get; set; }
        decimal BuyRatio { get; set; }
        decimal SellRatio { get; set; }
        BackOrderListAction Action { get; set; }
    }

    public enum BackOrderListAction
    {
        Build,
        Buy,
        BackOrder
    }

    public interface IPaymentMethodLookup : ILookupKey
    {
        PaymentType Type { get; set; }
    }

    public interface ICustomerSellingDetailsSummary : IEntity
    {
        decimal? BillingRate { get; set; }
    }
}
