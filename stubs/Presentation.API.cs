// Stand-in for the presentation layer's services (VALNEVIK.Huxley.Presentation.API).
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.API.Compliance;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Presentation.PresentationEntities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Payroll;

namespace VALNEVIK.Huxley.Presentation.API
{
    public interface IPresentationService : IService
    {
        IEnumerable<ICategorySummary> GetCategorySummary();
        IEnumerable<IAccountSummary> GetAccountSummary();
        IEnumerable<IScheduleSummary> GetSchedulesByEventTemplateId(int templateId);
        IEnumerable<IScheduleSummary> GetSchedulesByPurchaseOrderTemplateId(int templateId);
        IEnumerable<IScheduleSummary> GetSchedulesByPurchaseQuoteTemplateId(int templateId);
        IEnumerable<IScheduleSummary> GetSchedulesBySaleOrderTemplateId(int templateId);
        IEnumerable<IScheduleSummary> GetSchedulesBySaleQuoteTemplateId(int templateId);
        IEnumerable<IScheduleSummary> GetSchedulesByTransferMoneyTemplateId(int templateId);
        IEnumerable<IBankRegisterSummary> GetBankRegisterSummary(int accountId, DateTime fromDate, DateTime toDate);
        IEnumerable<ITaxCodeSummary> GetTaxCodeSummary();
        IEnumerable<ICardJobSummary> GetCardJobs(int cardId);
        IEnumerable<IJobReimburseSummary> GetJobReimburseSummary(int jobId, bool isReimbursed);
        bool JournalTransactionHasReconciledLineItemByBusinessEventId(int businessEventId);
        IEnumerable<IOpenSaleList> GetOpenSaleEvents();
        IEnumerable<IOpenPurchaseList> GetOpenPurchaseEvents();
        IEnumerable<IScheduleList> GetRecurringTransactions();
        IEnumerable<IScheduleList> GetRecurringTransactionsExceptSalesPurchases();
        IEnumerable<IScheduleList> GetRecurringSales();
        IEnumerable<IScheduleList> GetRecurringPurchases();
        IEnumerable<IOpenPurchaseList> GetExpiringDiscounts();
        IEnumerable<ISaleOrderList> GetSaleOrders();
        IEnumerable<IPurchaseOrderList> GetPurchaseOrders();
        IEnumerable<IStockAlertList> GetStockAlert();
        IEnumerable<IContactAlertList> GetContactAlert();
        IEnumerable<IBankFeedsFindTransactionJournalLineSummary> GetUnreconciledJournalTransactions(VALNEVIK.Huxley.API.BankFeeds.IBankFeedsFindTransactionFilter filter);
        IEnumerable<IReconcileTransactionJournalLineSummary> GetUnreconciledJournalTransactions(IReconcileAccountsFilter filter);
        IEnumerable<IFindTransactionDebitCredit> FindTransactionsByAccount(int? accountId, DateTime? dateFrom, DateTime? dateTo, VALNEVIK.Huxley.API.SourceJournalType? sourceJournalType,
            string eventIdFrom, string eventIdTo, decimal? amountFrom, decimal? amountTo, string memo, Period13Options period13Options);

        BusinessEventApprovedReconciledStatus GetBusinessEventApprovedReconciledStatus(int businessEventId);
        IEnumerable<IBusinessEventStateSummary> GetBusinessEventsStateSummaryByIds(List<int?> businessEventIds);
        bool AnyForeignCurrencyJournalTransactions();
        IEnumerable<IJobSummary> GetJobSummary();
        IEnumerable<ICommentSummary> GetCommentSummary();
        IEnumerable<IPaymentMethodSummary> GetPaymentMethodSummary();
        IEnumerable<IReferralSourceSummary> GetReferralSourceSummary();
        IEnumerable<IShippingMethodSummary> GetShippingMethodSummary();
        int[] GetUnPurgeTransactionIdForCard(int cardId);
    }

    public interface IPresentationPayrollService : IService
    {
        IEnumerable<IEntitlementsPayrollCategorySummary> GetCurrentPayrollYearEntitlementsWithAccrualsSummary(int employeePayrollDetailsId);
        IEnumerable<IEmploymentClassificationSummary> GetEmploymentClassificationSummary();
        IEnumerable<ISuperannuationFundSummary> GetSuperannuationFundSummary();
        IEnumerable<IEmployeePaymentTemplateSummary> GetEmployeePaymentTemplatesByPayRun(int payRunId);
        IEnumerable<int> GetEmployeeIdsByPaymentFrequency(EmployeePaymentFrequency paymentFrequency, int basis, int status, IList<int> employmentClassifications, IList<int> customList1, IList<int> customList2, IList<int> customList3, string identifiers, bool applyFilters = true);
        IEnumerable<IPayrollTimesheetSummary> GetTimesheetForPayroll(IList<int> employeeIds, DateTime payPeriodStart, DateTime payPeriodEnd, DayOfWeek weekStarts);
        IEnumerable<IPayLiabilitySummary> GetPayLiabilitySummary();
        IEnumerable<IPayLiabilitySummary> GetPayLiabilitySummary(int payLiabilityEventId);
        IEnumerable<ISuperannuationPayrollCategorySummary> GetSuperannuationPayrollCategorySummary();
    }

    public interface IPresentationTimesheetService : IService
    {
        IEnumerable<ITimesheetSummary> GetTimesheetSummary(int employeeId, int? customerId, DateTime startDate, DateTime endDate);
        IEnumerable<ITimesheetSummary> GetPreviousTimesheetSummary(int employeeId, DateTime startDate);
    }

    public enum ItemType
    {
    }

    public interface IPresentationLookupService : IService
    {
        KeyValuePair<ulong, int> GetLatestRowVersion(SetType setType);
        IRowVersionSummary GetLatestRowVersionSummary(SetType setType, int maxRecordId);
        IEnumerable<ILookupKey> GetAllLookups(SetType setType, LookupRangeFilter rangeFilter);
        IList<ILocationLookup> GetAllLocationLookups();
        IItemLookup GetItemLookupById(int itemId);
        ILocationLookup GetLocationLookupById(int locationId);
        IEnumerable<ICardLookup> GetAllCardLookups();
        IEnumerable<IAccountLookup> GetDetailAccountLookupsForAssociatedBankFeeds();
        ICardLookup GetCardLookupById(int id);
        ICurrencyLookup GetCurrencyLookupById(int id);
        IList<IAccountLookup> GetDetailAccountLookupsBySubAccountTypes(IEnumerable<SubAccountType> subAccountTypes);
        IEnumerable<ICardLookup> GetAllSupplierLookups();
        IEnumerable<IEmploymentClassificationLookup> GetAllEmploymentClassificationLookups();
        IEnumerable<ICardLookup> GetAllEmployeeLookups();
        decimal GetCustomerCardTotalBalance();
        IEnumerable<IPaymentMethodLookup> GetAllPaymentMethodLookups();
    }

    public interface IPresentationPrintEmailService : IService
    {
        IEnumerable<IPrintPurchasesSummary> GetPrintSummaryForPurchaseOrders(IPurchaseSummaryFilter filter);
        IEnumerable<IPrintPurchasesEmailSummary> GetEmailSummaryForPurchaseOrders(IPurchaseSummaryFilter filter);
        IEnumerable<IPrintAdvicesEmailSummary> GetPrintAdviceEmailSummaryForCashPayments(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2, int? customListValue3, DateTime? fromDate, DateTime? toDate, string identifiers, bool selectUnprintedOnly, string propertyKey, string propertyValue);
        IEnumerable<IPrintAdvicesSummary> GetPrintAdviceSummaryForCashPayments(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2, int? customListValue3, DateTime? fromDate, DateTime? toDate, string identifiers, bool selectUnprintedOnly, string propertyKey, string propertyValue);
        IEnumerable<IPrintingChequeSummary> GetPrintingChequeSummaries(int? accountId, string chequeFromId, string chequeToId, ChequeTypeFilter chequeTypeFilter, DateTime? fromDate, DateTime? toDate, bool selectUnprintedOnly);
        IEnumerable<IPrintAdvicesSummary> GetPrintAdviceSummaryForPayBills(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2, int? customListValue3, DateTime? fromDate, DateTime? toDate, string identifiers, bool selectUnprintedOnly);
        IEnumerable<IPrintAdvicesSummary> GetPrintAdviceSummaryForRefunds(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2, int? customListValue3, DateTime? fromDate, DateTime? toDate, string identifiers, bool selectUnprintedOnly);
        IEnumerable<IPrintAdvicesEmailSummary> GetPrintAdviceEmailSummaryForPayBills(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2, int? customListValue3, DateTime? fromDate, DateTime? toDate, string identifiers, bool selectUnprintedOnly);
        IEnumerable<IPrintAdvicesEmailSummary> GetPrintAdviceEmailSummaryForRefunds(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2, int? customListValue3, DateTime? fromDate, DateTime? toDate, string identifiers, bool selectUnprintedOnly);
        IEnumerable<IPrintStatementsSummary> GetPrintStatementSummaryForInvoices(IStatementSummaryFilter filter);
        IEnumerable<IPrintStatementsSummary> GetPrintStatementSummaryForActivities(IStatementSummaryFilter filter);
        IEnumerable<IPrintStatementsEmailSummary> GetPrintStatementEmailSummaryForInvoices(IStatementSummaryFilter filter);
        IEnumerable<IPrintStatementsEmailSummary> GetPrintStatementEmailSummaryForActivities(IStatementSummaryFilter filter);
        IEnumerable<IPrintReceiptsSummary> GetPrintReceipts(IReceiptSummaryFilter filter);
        IEnumerable<IPrintReceiptsEmailSummary> GetEmailReceipts(IReceiptSummaryFilter filter);
        IEnumerable<IPrintInvoicesSummary> GetPrintSummaryForInvoices(IInvoiceSummaryFilter filter);
        IEnumerable<IPrintInvoicesEmailSummary> GetEmailSummaryForInvoices(IInvoiceSummaryFilter filter);
    }

    public interface IPresentationTimeBillingService : IService
    {
        IEnumerable<IActivitySummary> GetActivitySummary();
        IEnumerable<IActivityLogSummary> GetActivityLogSummary(int providerCardId, DateTime fromDate, DateTime toDate);
        IEnumerable<IActivitySlipSummary> GetWorkProgActivitySlipSummary(int customerId, int? providerCardId, int? jobId, bool allJobs, bool allEmployees);
        IEnumerable<IActivitySlipSummary> GetCompletedActivitySlipSummary(int customerId, int? providerCardId, int? jobId, bool allJobs, bool allEmployees);
    }

    public interface IPresentationInventoryService : IService
    {
        IEnumerable<IItemSummary> GetItemList(ItemType itemType, string itemDescription, string primarySupplier, string supplierItemNo);
        IEnumerable<ICountInventorySummary> GetCountInventorySummary();
        double GetOnHandQuantity(int itemId);
        decimal GetOnOrderQuantity(int itemId);
        decimal GetCommittedQuantity(int itemId);
        decimal GetCurrentValue(int itemId);
        IEnumerable<IItemLocationSummary> GetItemLocationSummary(int itemId);
        bool HasSaleTransactionsByItem(int itemId);
        bool HasPurchaseTransactionsByItem(int itemId);
        IEnumerable<IAutoBuildItemComponent> GetAutoBuildItemComponent(IList<IAutoBuildItemSummary> autoBuildItems);
        IEnumerable<IAutoBuildItemSummary> GetAutoBuildItemSummary();
        IEnumerable<IAutoBuildItemSummary> GetAutoBuildItemSummary(IList<int> itemIdList);
        IEnumerable<IItemRegisterSummary> GetItemRegisterItemList(DateTime fromDate, DateTime toDate, int? itemId);
        decimal GetCurrentValueOfLastSelectedDate(DateTime date, int itemId);
        double GetOnHandOfLastSelectedDate(DateTime date, int itemId);
        IEnumerable<ISetItemPriceSummary> GetSetItemPricesList();
    }

    public interface IPresentationAccountsService : IService
    {
        IEnumerable<IAccountsSummary> GetAccountsSummary(AccountType accountType);
        IEnumerable<IAccountsSummary> GetBalanceSheetAccountsSummary();
        IEnumerable<IAccountsSummary> GetProfitAndLossAccountsSummary();
    }

    public interface IPresentationAccountRegisterService : IService
    {
        decimal? GetTotalValueBetweenDateRange(int accountId, int fromYear, int fromMonth, int toYear, int toMonth);
        decimal? GetTotalValueBetweenConversionDateAndDate(int accountId, int year, int month);
    }

    public interface IPresentationCardFileService : IService
    {
        IAgedAnalysis GetAgedReceivableAnalysis(int cardId, DateTime asOfDate, bool isUseTransactionTerms);
        Tuple<decimal, decimal> GetCardBalanceDue(int cardId, DateTime asOfDate);
        IEnumerable<ICardPaymentHistory> GetCardPaymentHistory(int cardId);
        decimal GetSupplierCurrentlyPastDue(int cardId);
        IAgedAnalysis GetAgedPayableAnalysis(int cardId, DateTime asOfDate, bool isUseTransactionTerms);
        IEnumerable<ICardSummary> GetCardSummary(DateTime clientTime);
        IEnumerable<ICardSummary> GetCardSummary();
        ICustomerSellingDetailsSummary GetCustomerSellingDetailsSummary(int cardId);
    }

    public interface IPresentationReportablePaymentsService : IService
    {
        IEnumerable<IReportableTransactionsSummary> GetReportableTransactions(IReviewReportableTransactionsFilter filter);
    }

    /// <summary>An item whose stock on hand has fallen to its restocking level.</summary>
    public interface IStockAlertList : IEntity
    {
        string Name { get; set; }
    }

    public enum ChequeTypeFilter
    {
        All
    }

    public class LookupRangeFilter
    {
        public ulong MinRowVersion { get; set; }
    }

    /// <summary>The purchase registers: bills, orders, quotes and supplier debits as the screens list them.</summary>
    public interface IPresentationPurchasesService : IService
    {
        IEnumerable<IPurchaseRegisterSummary> GetPurchaseOrderAndQuoteSummary(int cardId, DateTime? from = null, DateTime? to = null);
        IEnumerable<IPurchaseRegisterSummary> GetPurchaseOrderSummary(int? cardId, DateTime? from, DateTime? to);
        IEnumerable<IPurchaseRegisterSummary> GetPurchaseQuoteSummary(int? cardId, DateTime? from, DateTime? to);
        IEnumerable<IPurchaseRegisterSummary> GetPurchaseInvoiceSummary(int? cardId, DateTime? from, DateTime? to, InvoiceStatus status = InvoiceStatus.All);
        IEnumerable<IPurchaseRegisterSummary> GetPurchaseReturnsSummary(int? cardId = null);
        IOrderPaymentTotal GetTotalPaymentTowardsOrderInLocalWithOptionalMigratedGainLoss(int orderId);
        decimal GetDiscountOrderTotal(int orderId);
        IEnumerable<IBaseBusinessEventSummary> GetEventSummariesForPurchases(int cardId, bool includeClosedLines);
        decimal GetOutStandingAmount(int cardId);
        decimal GetAmountDue(int cardId);
        IEnumerable<IPurchaseDiscountSummary> GetPurchaseOpenDiscount(int cardId);
        IEnumerable<IPurchaseDiscountSummary> GetPurchaseClosedDiscount(int cardId);
        IEnumerable<IPurchaseDiscountSummary> GetPurchaseOpenDiscountEvents(int cardId);
        IPurchaseDiscountSummary GetPurchaseEventDiscountById(int id);
        IEnumerable<IPurchaseDiscountSummary> GetPurchaseEventDiscountByIds(List<int?> ids);
        IEnumerable<IPurchaseDiscountSummary> GetPurchaseOrderDiscountByIds(List<int?> ids);
    }

    public interface IPresentationLocationService : IService
    {
        bool IsMultiLocation();
    }

    /// <summary>What has been paid towards an order, in the company's currency, with any gain or loss migrated from an older file.</summary>
    public interface IOrderPaymentTotal
    {
        decimal Amount { get; }
        decimal MigratedGainLoss { get; }
    }

    public interface IPresentationSalesService : IService
    {
        IEnumerable<ISaleRegisterSummary> GetSaleOrderSummary(int? customerId, DateTime fromDate, DateTime toDate);
        IEnumerable<ISaleRegisterSummary> GetSaleInvoiceSummary(int? customerId, DateTime? fromDate, DateTime? toDate, InvoiceStatus invoiceStatus = InvoiceStatus.All);
        IEnumerable<ISaleRegisterSummary> GetSaleReturnsSummary(int? customerId);
        ISaleDiscountSummary GetSaleEventDiscountById(int saleEventId);
        ISaleDiscountSummary GetSaleOrderDiscountById(int saleOrderId);
        ICardSaleSummary GetCardSaleSummary(int cardId, DateTime? from, DateTime? to, InvoiceStatus invoiceStatus);
        IBackOrderListSummary GetBackOrderListSummary();
        IBuildOrBuySummary GetBuildOrBuySummary(int itemId, int? locationId, decimal quantity);
        decimal GetDiscountOrderTotal(int saleOrderId);
        IEnumerable<ISaleRegisterSummary> GetSaleOrderAndQuoteSummary(int? cardId, DateTime? from, DateTime? to);
        IOrderPaymentTotal GetTotalPaymentTowardsOrderInLocalWithOptionalMigratedGainLoss(int saleOrderId);
    }

    public enum InvoiceStatus
    {
        All,
        Open,
        OpenOrInStock,
        UnpaidAndPartiallyPaid
    }

    [Flags]
    public enum BusinessEventApprovedReconciledStatus
    {
        None = 0,
        Reconciled = 1,
        ApprovedMatch = 2,
        JournalTransactionWithReconciledLine = Reconciled,
        ApprovedJournalTransaction = ApprovedMatch,
        ApprovedReconciledItems = Reconciled,
        ApprovedMatchedItems = ApprovedMatch
    }
}
