// Stand-in for the service layer's entity services (VALNEVIK.Huxley.Services.API.EntityServices).
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Compliance;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.EventTemplates;

namespace VALNEVIK.Huxley.Services.API.EntityServices
{
    public interface ISAPICategoryService : IIntBusinessObjectService<ICategory> { }

    public interface ISAPITransferMoneyEventService : ITransferMoneyEventService, IIntBusinessObjectService<ITransferMoneyEvent>
    {
        bool IsFinanciallyEditable(ITransferMoneyEvent transferMoneyEvent);
        string GetNextEventId();
        ITransferMoneyEvent GetReversal(ITransferMoneyEvent transferMoneyEvent);
    }

    public interface ISAPITransferMoneyTemplateService : ITransferMoneyTemplateService { }

    public interface ISAPICreateFromTemplateActionService : IService
    {
        ICreateFromTemplateAction GetItemById(int id);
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

    public interface ISAPIAccountService : IAccountService
    {
        IEnumerable<IAccount> GetAllItems(bool includeInactive);
        IAccount GetItemById(IDataSession session, int id);
    }

    public interface ISAPICardService : ICardService
    {
        ICard GetItemById(IDataSession session, int id);
    }

    public interface ISAPICashPaymentEventService : ICashPaymentService, ISAPIBusinessObjectService<ICashPaymentEvent>
    {
        ICashPaymentEvent GetItemById(IDataSession session, int id);
        string GetNextElectronicPaymentEventId();
        ICashPaymentEvent GetReversal(ICashPaymentEvent cashPaymentEvent);
        void UpdateChequeAlreadyPrinted(List<int> ids, List<string> chequeNumbers);
    }

    public interface ISAPIPayBillEventService : IPayBillEventService
    {
        IPayBillEvent GetItemById(IDataSession session, int id);
        void UpdateChequeAlreadyPrinted(List<int> ids, List<string> chequeNumbers);
    }

    public interface ISAPIPayLiabilityEventService : IPayLiabilityEventService
    {
        IPayLiabilityEvent GetItemById(IDataSession session, int id);
    }

    public interface ISAPIPayRefundEventService : IService
    {
        void UpdateChequeAlreadyPrinted(List<int> ids, List<string> chequeNumbers);
    }

    public interface ISAPITaxCodeService : ITaxCodeService, IIntBusinessObjectService<ITaxCode>
    {
        IEnumerable<ITaxCode> GetAllItems(bool includeInactive);
    }

    public interface ISAPIPaymentMethodService : IService
    {
        IEnumerable<IPaymentMethod> GetAllItems();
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

    public interface ISAPIPurchaseOrderService : IService
    {
        void UpdateReportableStatus(IEnumerable<IReportablePaymentDTO> changedTransactions);
    }
    public interface ISAPICompanySettingsService : ICompanySettingsService { }
}
