// Stand-in for the service layer's entity services (VALNEVIK.Huxley.Services.API.EntityServices): their contracts, and one rule the generic
// service applies to them (DocumentActions): printing or emailing documents from the print and email screens (UpdateDocumentAction(ids, action),
// UpdateReceiptAlreadyPrinted(ids, numbers)) records it on each stored document of the ids: a print takes the print out of the action intended for
// it (to be printed: none left; printed and emailed: to be emailed), an email the email; a receipt is marked printed (emailed); a cheque printed.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Services.API.Events;
using VALNEVIK.Huxley.Services.API.Entities;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Entities.Events;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.Services.API.TimeBilling.Services;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Compliance;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.EventTemplates;
using System;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Services.TimeBilling;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using System.Linq;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.Huxley.Services.API.EntityServices
{
    /// <summary>Records that the stored documents of the ids were printed or emailed (this file's header says how).</summary>
    public static class DocumentActions
    {
        public static void Update(CompanyFile companyFile, string name, object[] args)
        {
            if (name != "UpdateDocumentAction" && name != "UpdateReceiptAlreadyPrinted")
            {
                return;
            }
            var ids = args.OfType<IEnumerable<int>>().First().ToList();
            var done = name == "UpdateReceiptAlreadyPrinted" ? DocumentAction.Print : args.OfType<DocumentAction>().First();
            var printed = done == DocumentAction.Print || done == DocumentAction.PrintForm || done == DocumentAction.PrintDocument;
            var emailed = done == DocumentAction.Email || done == DocumentAction.EmailDocument || done == DocumentAction.PrintAdvice;
            foreach (var document in companyFile.Entities(typeof(IEntity)).Where(e => ids.Contains(e.Id)))
            {
                var intended = Property(document, "DocumentActionIntended");
                var left = intended == null ? DocumentAction.None : (DocumentAction)intended.GetValue(document);
                if (intended != null && (printed || emailed) && (left == DocumentAction.PrintAndEmail || left == (printed ? DocumentAction.Print : DocumentAction.Email)))
                {
                    intended.SetValue(document, left != DocumentAction.PrintAndEmail ? DocumentAction.None : printed ? DocumentAction.Email : DocumentAction.Print);
                }
                foreach (var flag in new[] { Tuple.Create("ReceiptAlreadyPrinted", printed), Tuple.Create("ReceiptAlreadyEmailed", emailed), Tuple.Create("ChequeAlreadyPrinted", done == DocumentAction.PrintCheque) })
                {
                    if (flag.Item2 && Property(document, flag.Item1) != null)
                    {
                        Property(document, flag.Item1).SetValue(document, true);
                    }
                }
            }
        }

        private static System.Reflection.PropertyInfo Property(IEntity document, string name)
        {
            return document.GetType().GetInterfaces().Select(t => t.GetProperty(name)).FirstOrDefault(p => p != null);
        }
    }

    public interface ISAPICategoryService : IIntBusinessObjectService<ICategory> { }

    public interface ISAPITransferMoneyEventService : ITransferMoneyEventService, IIntBusinessObjectService<ITransferMoneyEvent>
    {
        bool IsFinanciallyEditable(ITransferMoneyEvent transferMoneyEvent);
        string GetNextEventId();
        ITransferMoneyEvent GetReversal(ITransferMoneyEvent transferMoneyEvent);
    }

    public interface ISAPITransferMoneyTemplateService : ITransferMoneyTemplateService { }

    public interface ISAPIGeneralAccountingEventService : IIntBusinessObjectService<IGeneralAccountingEvent>
    {
        string GetNextEventId();
        IGeneralAccountingEvent GetReversal(IGeneralAccountingEvent generalAccountingEvent);
        bool IsFinanciallyEditable(IGeneralAccountingEvent generalAccountingEvent);
        bool IsFinanciallyDeletable(IGeneralAccountingEvent generalAccountingEvent);
        void DeleteItem(int id);
        bool DeleteItem(int id, out IEnumerable<IValidationResult> results);
    }

    public interface ISAPIGeneralAccountingEventTemplateService : IGeneralAccountingEventTemplateService
    {
        IAggregateRoot CreateEventFromTemplate(IGeneralAccountingEventTemplate template);
        void CopyEventToTemplate(IGeneralAccountingEvent generalAccountingEvent, IGeneralAccountingEventTemplate template);
        void Save2Template(IDataSession session, ISAPIGeneralAccountingEvent generalAccountingEvent);
    }

    public interface ISAPICashPaymentEventTemplateService : ICashPaymentEventTemplateService
    {
        ICashPaymentEventTemplate GetItemById(IDataSession session, int id);
        ICashPaymentEventTemplate UpdateItem(IDataSession session, ICashPaymentEventTemplate template);
        ICashPaymentEvent CreateEventFromTemplate(ICashPaymentEventTemplate template);
        void CopyEventToTemplate(ICashPaymentEvent cashPaymentEvent, ICashPaymentEventTemplate template);
    }

    public interface ISAPICashReceiptEventTemplateService : ICashReceiptEventTemplateService
    {
        ICashReceiptEventTemplate UpdateItem(IDataSession session, ICashReceiptEventTemplate template);
        ICashReceiptEvent CreateEventFromTemplate(ICashReceiptEventTemplate template);
        void CopyEventToTemplate(ICashReceiptEvent cashReceiptEvent, ICashReceiptEventTemplate template);
    }

    public interface ISAPICurrencyService : IIntBusinessObjectService<ICurrency> { }

    public interface ISAPICreateFromTemplateActionService : IService
    {
        ICreateFromTemplateAction GetItemById(int id);
        int GetTemplateIdById(int id);
    }

    public interface ISAPICustomListService : IService
    {
        IEnumerable<ICustomList> GetAllCustomLists();
        IEnumerable<ICustomList> GetCustomListByType(CustomListType type);
    }

    public interface ISAPICustomListValueService : IService
    {
        IEnumerable<ICustomListValue> GetAllItems();
    }

    public interface ISAPIAccountService : IAccountService, IIntAccountService
    {
        void DeleteItem(int id);
        void DeleteItem(int id, out IEnumerable<IValidationResult> validationResults);
        IEnumerable<IAccount> GetBalanceSheetAccounts(IDataSession session);
        IEnumerable<IAccount> GetDetailAccounts(IDataSession session);
        void RecalculateHistoricalOpeningBalance(IDataSession session, IEnumerable<IAccount> accounts);
        void SetChildrenOnAccount(IDataSession session, int accountId);
        IEnumerable<IAccount> GetAllItems(bool includeInactive);
        IAccount GetItemById(IDataSession session, int id);
        decimal GetCurrentBalance(int accountId);
        IAccount GetVisibleItemWithBankOrCredit();
        decimal GetReconciledTotal(int accountId);
        IEnumerable<IAccount> GetAllVisibleItemsWithCreditOrPaymentAccount();
    }

    public interface ISAPICardService : IIntCardService, IDeletingService
    {
        void SetAllTransactionAsTaxablePaymentsReporting(IDataContext session, int[] supplierIds);
        ICard GetItemById(IDataSession session, int id);
    }

    public interface ISAPICashPaymentEventService : ICashPaymentService, ISAPIBusinessObjectService<ICashPaymentEvent>, IIntBusinessObjectService<ICashPaymentEvent>
    {
        void ReimburseExpenses(int eventId, int lineId);
        void UnReimburseExpenses(int eventId, int lineId);
        ICashPaymentEvent GetItemById(IDataSession session, int id);
        ICashPaymentEvent GetItemById(int id, bool includeDeleted);
        bool IsFinanciallyEditable(ICashPaymentEvent cashPaymentEvent);
        string GetNextEventId(int accountId);
        string GetNextReversalEventId();
        string GetNextElectronicPaymentEventId();
        ICashPaymentEvent GetReversal(ICashPaymentEvent cashPaymentEvent);
        void UpdateChequeAlreadyPrinted(List<int> ids, List<string> chequeNumbers);
        ICashPaymentEvent InsertItem(IDataSession session, ICashPaymentEvent item, bool assignEventId);
        void UpdateDocumentAction(IDataContext session, int[] eventIds, DocumentAction documentAction);
    }

    public interface ISAPIPayBillEventService : IPayBillEventService, IIntBusinessObjectService<IPayBillEvent>
    {
        IPayBillEvent GetItemById(IDataSession session, int id);
        IPayBillEvent InsertItem(IDataSession session, IPayBillEvent item, bool validate);
        string GetNextReversalEventId();
        IPayBillEvent GetReversal(IPayBillEvent payBillEvent);
        bool IsFinanciallyEditable(IPayBillEvent payBillEvent);
        bool IsLinkedToConvertedDeposit(IPayBillEvent payBillEvent);
        void UpdateChequeAlreadyPrinted(List<int> ids, List<string> chequeNumbers);
        void UpdateDocumentAction(IDataContext session, int[] eventIds, DocumentAction documentAction);
    }

    public interface ISAPIPayLiabilityEventService : IPayLiabilityEventService, IIntBusinessObjectService<IPayLiabilityEvent>
    {
        IPayLiabilityEvent GetItemById(IDataSession session, int id);
        string GetNextEventId(int accountId);
        IPayLiabilityEvent GetReversal(IPayLiabilityEvent payLiabilityEvent);
        string GetNextReversalEventId();
        bool IsFinanciallyEditable(IPayLiabilityEvent payLiabilityEvent);
        IPayLiabilityEventDeductionLine GetNewDeductionLine(IEnumerable<IEmployeePaymentEvent> employeePayments, int payrollCategoryId);
        IPayLiabilityEventExpenseLine GetNewExpenseLine(IEnumerable<IEmployeePaymentEvent> employeePayments, int payrollCategoryId);
        IPayLiabilityEventTaxLine GetNewTaxLine(IEnumerable<IEmployeePaymentEvent> employeePayments, int payrollCategoryId);
        IPayLiabilityEventSuperannuationDeductionAfterTaxLine GetNewSuperannuationDeductionAfterTaxLine(IEnumerable<IEmployeePaymentEvent> employeePayments, int payrollCategoryId, int cardId);
        IPayLiabilityEventSuperannuationDeductionBeforeTaxLine GetNewSuperannuationDeductionBeforeTaxLine(IEnumerable<IEmployeePaymentEvent> employeePayments, int payrollCategoryId, int cardId);
        IPayLiabilityEventSuperannuationExpenseLine GetNewSuperannuationExpenseLine(IEnumerable<IEmployeePaymentEvent> employeePayments, int payrollCategoryId, int cardId);
    }

    public interface ISAPIPayRefundEventService : IService
    {
        void UpdateChequeAlreadyPrinted(List<int> ids, List<string> chequeNumbers);
        IPayRefundEvent InsertItem(IDataSession session, IPayRefundEvent item, bool assignEventId);
        void UpdateDocumentAction(IDataContext session, int[] eventIds, DocumentAction documentAction);
    }

    public interface ISAPITaxCodeService : ITaxCodeService, IIntBusinessObjectService<ITaxCode>
    {
        IEnumerable<ITaxCode> GetAllItems(bool includeInactive);
        ITaxCode GetItemById(IDataSession session, int id);
    }

    public interface ISAPIPaymentMethodService : IService
    {
        IEnumerable<IPaymentMethod> GetAllPaymentMethods();
        IEnumerable<IPaymentMethod> GetAllItems();
        IPaymentMethod GetItemById(int id);
    }

    public interface ISAPIUserPreferencesService : IService
    {
        ulong GetCurrentUserPreferenceVersion();
        IUserPreferences GetPreferences(int userId);
    }

    public interface ISAPIContactLogService : IContactLogService, IIntBusinessObjectService<IContactLog> { }

    public interface ISAPIJobBudgetService : IIntBusinessObjectService<IJobBudget> { }

    public interface ISAPIAccountBudgetService : IService
    {
        IEnumerable<IAccountBudget> GetAllBalanceSheetItemsByDateRange(int fromYear, int fromMonth, int toYear, int toMonth);
        IEnumerable<IAccountBudget> GetAllProfitAndLossItemsByDateRange(int fromYear, int fromMonth, int toYear, int toMonth);
    }

    public interface ISAPIBusinessEventService : IService
    {
        void UpdateReportableStatus(IEnumerable<IReportablePaymentDTO> changedTransactions);
    }
    public interface ISAPIPurchaseEventService : IPurchaseEventService, IIntBusinessObjectService<IPurchaseEvent>
    {
        void ReimburseExpenses(int eventId, int lineId);
        void UnReimburseExpenses(int eventId, int lineId);
        IPurchaseEvent GetItemById(int id, bool includeDeleted);
        IPurchaseEvent GetReversal(IPurchaseEvent purchaseEvent);
        string GetNextEventId();
        string GetNextMiscEventId();
        IPurchaseEvent GetPurchaseEvent(IPurchaseOrder purchaseOrder);
        IPurchaseEvent GetPurchaseEvent(IPurchaseQuote purchaseQuote);
        IPurchaseEvent GetNewFinanceCharge();
        IPurchaseEventLine GetNewLine();
        IPurchaseEvent GetNewDiscount(IPurchaseEvent purchaseEvent, decimal amount);
        IPurchaseEvent GetNewDiscount(IPurchaseOrder purchaseOrder, decimal amount);
        IPurchaseEvent SetTax(IPurchaseEvent purchaseEvent, int lineIndex, ITaxCode taxCode, decimal amountInclusive);
        bool IsFinanciallyEditable(IPurchaseEvent purchaseEvent);
        Dictionary<int, int> GetPurchaseEventIdListBySourcePurchaseOrderIdList(List<int> purchaseOrderIds);
        void UpdatingOriginatingQuote(IDataSession session, ISAPIPurchaseEvent purchaseEvent);
        void UpdateSourceOrder(ISAPIPurchaseEvent purchaseEvent);
        void MovePaymentsAgainstPurchase(IDataSession session, ISAPIPurchaseEvent purchaseEvent);
        void UpdatePurchaseTemplate(IDataSession session, IPurchaseEvent purchaseEvent, bool updateTemplate);
        void UpdateDocumentAction(IDataSession session, List<int> ids, DocumentAction documentAction);
    }

    public interface ISAPIPurchaseOrderService : IIntBusinessObjectService<IPurchaseOrder>
    {
        IPurchaseOrder GetItemById(IDataSession session, int id);
        IPurchaseOrder GetPurchaseOrdersByBackOrderPurchaseEventId(int backOrderedEventId);
        IPurchaseOrderItemLine GetNewItemLine();
        IPurchaseOrderFreightLine GetNewFreightLine();
        string GetNextEventId();
        IPurchaseOrder SetTax(IPurchaseOrder purchaseOrder, int lineIndex, ITaxCode taxCode);
        IPurchaseOrder SetTax(IPurchaseOrder purchaseOrder, int lineIndex, ITaxCode taxCode, decimal amountInclusive);
        IPurchaseOrder InsertItem(IDataSession session, IPurchaseOrder item, bool validate);
        IPurchaseOrder InsertItem(IDataSession session, IPurchaseOrder item, bool validate, ref IEnumerable<IValidationResult> validationResults);
        IPurchaseOrder UpdateItem(IDataSession session, IPurchaseOrder item, bool validate);
        void ReverseAndCreateNewReceiveItemEvent(IPurchaseOrder purchaseOrder);
        void UpdateDocumentAction(IDataSession session, List<int> ids, DocumentAction documentAction);
        void UpdateReportableStatus(IEnumerable<IReportablePaymentDTO> changedTransactions);
        new IEnumerable<IPurchaseOrder> InsertItems(IEnumerable<IPurchaseOrder> items);
        string GetNextMiscEventId();
        IPurchaseOrder GetPurchaseOrder(IPurchaseQuote purchaseQuote);
        IPurchaseOrder GetPurchaseOrder(ISaleOrder saleOrder);
        IPurchaseOrder GetPurchaseOrder(ISaleQuote saleQuote);
        IPurchaseOrder GetPurchaseOrder(IEnumerable<int> purchaseEventIds);
    }

    public interface ISAPIAccountBalanceService : IIntBusinessObjectService<IAccountBalance>
    {
        IAccountBalance GetItemByAccountId(int accountId);
        IEnumerable<IAccountBalance> GetAllItems(IDataSession session);
    }

    public interface ISAPIAccountRegisterService : IIntBusinessObjectService<IAccountRegister>
    {
        IEnumerable<IAccountRegister> GetItems(IEnumerable<AccountRegisterKey> keys);
        void SetAccountOnNewItems(int accountId, IEnumerable<IAccountRegister> registers);
    }

    public interface ISAPIItemRegisterService : IIntBusinessObjectService<IItemRegister>
    {
        void SetItemOnNewItemRegister(int itemId, IItemRegister register);
        IEnumerable<IItemRegister> GetItemRegisterByItemId(int itemId);
    }


    public interface ISAPITimeBillingTaskRegistersService : IService
    {
        IEnumerable<ITimeBillingTaskRegisters> GetRegistersByTimeBillingTaskandYear(int timeBillingTaskId, int yearFrom, int yearTo);
        ITimeBillingTaskRegisters GetItemByKey(TimeBillingTaskRegistersKey key);
        void DeleteRegistersByTimeBillingTask(int timeBillingTaskId);
    }

    public interface ISAPIActivityService : IActivityService, IIntBusinessObjectService<IActivity>
    {
        decimal GetDefaultRate(IDataSession session, int activityId, int employeeId, int? customerId);
    }

    public interface ISAPICompanySettingsService : ICompanySettingsService, IValidator
    {
        void SetSettings(ICompanySettings settings);
    }


    public interface ISAPIPurchaseQuoteService : IIntBusinessObjectService<IPurchaseQuote>
    {
        void UpdateDocumentAction(IDataSession session, List<int> ids, DocumentAction documentAction);
        IPurchaseQuote GetItemById(int id, bool forEdit);
        string GetNextEventId();
        string GetNextMiscEventId();
    }

    public interface ISAPIPurchaseOrderTemplateService : IIntBusinessObjectService<IPurchaseOrderTemplate>
    {
        void CopyEventToTemplate(IPurchaseOrder purchaseOrder, IPurchaseOrderTemplate template);
    }

    public interface ISAPIReceiveItemEventService : IIntBusinessObjectService<IReceiveItemEvent>
    {
        IReceiveItemEvent GetItemByOrderId(int sourcePurchaseOrderId);
        IReceiveItemEvent GetItemByOrderId(IDataSession session, int sourcePurchaseOrderId);
        int GetReceiveItemIdByOrderId(int sourcePurchaseOrderId);
        IReceiveItemEventLine GetNewLine();
        IReceiveItemEvent InsertItem(IDataSession session, IReceiveItemEvent item, bool validate);
        IReceiveItemEvent UpdateItem(IDataSession session, IReceiveItemEvent item, bool validate);
        void UnlinkReceiveItemEventLineToPurchaseOrderItemLine(int receiveItemId);
        bool IsReceiveItemHasReversalByOrderId(int purchaseOrderId);
        bool IsReceiveItemReversalByOrderId(int purchaseOrderId);
    }

    public interface ISAPISettlePurchaseReturnEventService : IIntBusinessObjectService<ISettlePurchaseReturnEvent>
    {
        ISettlePurchaseReturnEvent GetNewItem(IPurchaseEvent purchaseEvent);
        ISettlePurchaseReturnToPurchaseEventLine GetNewPurchaseEventLine();
        ISettlePurchaseReturnToPurchaseOrderLine GetNewPurchaseOrderLine();
        string GetNextEventId();
        ISettlePurchaseReturnEvent GetReversal(ISettlePurchaseReturnEvent settleEvent);
        bool IsFinanciallyEditable(ISettlePurchaseReturnEvent settleEvent);
    }

    public interface ISAPITaxService : ITaxService { }

    public interface ISAPILocationService : IService
    {
        int? GetDefaultLocationId();
    }

    public interface ISAPIItemService : IItemService, IIntBusinessObjectService<IItem>
    {
        IItemImage GetItemImage(int itemId);
        IItemImage GetNewItemImage(int itemId);
        ISoldItem GetSoldItem();
        void SetItemImage(IItemImage itemImage);
        void RemoveItemImage(IItemImage itemImage);
        bool IsItemExistIsInventoriedItem(int itemId);
        IItem UpdateItem(IDataSession session, IItem item, bool ignoreWarnings);
        IDictionary<int, double> GetSoldItemWithNumberItemsPerSellingUnit();
    }

    public interface ISAPISaleEventService : IIntBusinessObjectService<ISaleEvent>
    {
        ISaleEventLine GetNewHistoricalLine();
        string GetNextEventId();
        ISaleEvent GetReversal(ISaleEvent saleEvent);
        ISaleEventLine GetNewLine();
        ISaleEvent GetNewFinanceCharge();
        Dictionary<int, int> GetSaleEventIdListBySourceSaleOrderIdList(List<int> saleOrderIds);
        void UpdateDocumentAction(IDataSession session, List<int> ids, DocumentAction documentAction);
        IEnumerable<ISAPISaleLineProjection> GetSaleEventLines(int saleEventId);
        void MovePaymentsAgainstSale(ISaleEvent saleEvent, IDataSession session);
        void UpdateSaleTemplate(IDataSession session, ISaleEvent saleEvent, bool updateTemplate);
        void UpdateSourceOrder(IDataSession session, ISAPISaleEvent saleEvent);
        void UpdatingOriginatingQuote(IDataSession session, ISAPISaleEvent saleEvent);
    }

    public interface ISAPISettleSaleReturnEventService : IIntBusinessObjectService<ISettleSaleReturnEvent>
    {
        ISettleSaleReturnEvent GetNewItem(ISaleEvent source);
        ISettleSaleReturnToSaleEventLine GetNewSaleEventLine();
        ISettleSaleReturnToSaleOrderLine GetNewSaleOrderLine();
    }

    public interface ISAPICashReceiptEventService : IIntBusinessObjectService<ICashReceiptEvent>
    {
        ICardPaymentDetails GetNewPaymentDetails();
        string GetNextEventId();
        ICashReceiptEvent GetReversal(ICashReceiptEvent cashReceiptEvent);
        bool IsFinanciallyEditable(ICashReceiptEvent cashReceiptEvent);
        ICashReceiptEvent InsertItem(IDataSession session, ICashReceiptEvent item, bool assignEventId);
        ICashReceiptEvent InsertItem(ICashReceiptEvent item);
        void UpdateDocumentAction(IDataSession session, IEnumerable<int> ids, DocumentAction documentAction);
        void UpdateReceiptAlreadyPrinted(IEnumerable<int> ids, IEnumerable<string> receiptNumbers);
    }

    public interface ISAPIActivitySlipTransactionService : IActivitySlipTransactionService, IValidator
    {
        IActivitySlipTransaction GetNewItem();
        IActivitySlipTransaction UpdateItem(IDataSession session, IActivitySlipTransaction item, bool ignoreWarnings);
    }

    public interface ISAPIReceiveRefundEventService : IIntBusinessObjectService<IReceiveRefundEvent>
    {
        IReceiveRefundEvent GetReversal(IReceiveRefundEvent receiveRefund);
        IReceiveRefundForPurchaseEventLine GetNewEventLine();
        string GetNextEventId();
        bool IsFinanciallyEditable(IReceiveRefundEvent receiveRefund);
    }

    public interface ISAPIReceivePaymentEventService : IIntBusinessObjectService<IReceivePaymentEvent>
    {
        IReceivePaymentToSaleEventLine GetNewSaleEventLine();
        bool IsFinanciallyEditable(IReceivePaymentEvent receivePayment);
        bool IsFinanciallyDeletable(IReceivePaymentEvent receivePayment);
        bool? IsLinkedToConvertedDeposit(IReceivePaymentEvent receivePayment);
        string GetNextEventId();
        IPaymentDetails GetNewPaymentDetails();
        IReceivePaymentEvent GetReversal(IReceivePaymentEvent receivePayment);
        void UpdateDocumentAction(IDataSession session, IEnumerable<int> ids, DocumentAction documentAction);
        void UpdateReceiptAlreadyPrinted(IEnumerable<int> ids, IEnumerable<string> receiptNumbers);
        IReceivePaymentToSaleOrderLine GetNewSaleOrderLine();
    }

    public interface ISAPISaleOrderService : IIntBusinessObjectService<ISaleOrder>
    {
        void UpdateDocumentAction(IDataSession session, List<int> ids, DocumentAction documentAction);
        ISaleOrderItemLine GetNewItemLine();
        string GetNextEventId();
        string GetNextMiscEventId();
        ISaleOrder GetSaleOrder(ISaleQuote saleQuote);
        IEnumerable<ISAPISaleLineProjection> GetSaleOrderLines(int saleOrderId);
        ISaleOrder GetSaleOrdersByBackOrderSaleEventId(int backOrderedEventId);
        IEnumerable<ISaleOrder> InsertItems(List<ISaleOrder> items, ref IEnumerable<IValidationResult> results);
        IEnumerable<ISaleOrder> InsertItemsWithActivitySlipTransactions(List<ISaleOrder> items, IEnumerable<IActivitySlipTransaction> activitySlipTransactions, ref IEnumerable<IValidationResult> results);
        ISaleOrder SetTax(ISaleOrder saleOrder, int lineIndex, ITaxCode taxCode);
        ISaleOrder SetTax(ISaleOrder saleOrder, int lineIndex, ITaxCode taxCode, decimal amount);
    }

    public interface ISAPISaleOrderTemplateService : IIntBusinessObjectService<ISaleOrderTemplate>
    {
        void CopyEventToTemplate(ISaleOrder saleOrder, ISaleOrderTemplate template);
        IEnumerable<ISAPISaleLineProjection> GetSaleOrderLines(int templateId);
    }

    public interface ISAPISaleQuoteService : IIntBusinessObjectService<ISaleQuote>
    {
        void UpdateDocumentAction(IDataSession session, List<int> ids, DocumentAction documentAction);
        IEnumerable<ISAPISaleLineProjection> GetSaleQuoteLines(int saleQuoteId);
    }

    public interface ISAPISaleQuoteTemplateService : IIntBusinessObjectService<ISaleQuoteTemplate>
    {
        void CopyEventToTemplate(ISaleQuote saleQuote, ISaleQuoteTemplate template);
        IEnumerable<ISAPISaleLineProjection> GetSaleQuoteLines(int templateId);
    }

    public interface ISAPISaleEventTemplateService : IIntBusinessObjectService<ISaleEventTemplate>
    {
        IEnumerable<ISAPISaleLineProjection> GetSaleEventLines(int templateId);
        ISaleEventTemplate GetItemById(IDataSession session, int id);
        void CopyEventToTemplate(ISaleEvent saleEvent, ISaleEventTemplate template);
        ISaleEventTemplate UpdateItem(IDataSession session, ISaleEventTemplate template, bool ignoreWarnings);
    }

    public interface ISAPICardRegisterService : IIntBusinessObjectService<ICardRegister>
    {
        void SetCardOnNewItems(int cardId, IEnumerable<ICardRegister> registers);
    }

    public interface ISAPIJobService : IJobService, IIntBusinessObjectService<IJob>
    {
    }

    public interface ISAPIJobBalanceService : IService
    {
        IEnumerable<IJobBalance> GetAllJobBalancesByJobId(int jobId);
        void SetOpeningBalanceAndUpdateChanges(IJob job, int accountId, decimal openingBalance);
    }
}
