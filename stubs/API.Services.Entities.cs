// Stand-in for the product's API model (VALNEVIK.Huxley.API.Services.Entities): the business services of the entities this layer uses.
// Their instances are the generic service stand-in (GenericService) over the company file's store.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.API.Entities.Lines;

namespace VALNEVIK.Huxley.API.Services.Entities
{
    /// <summary>
    /// Declares the entity services as interfaces over IBusinessObjectService&lt;T&gt; or IService.
    /// Many have an Int counterpart with extra calls. AccountBudgetService is the one concrete
    /// class. It reads budgets from the company file's entity list and writes them back through the
    /// company file's Insert.
    /// </summary>
    public interface IAccountService : IBusinessObjectService<IAccount>
    {
        IAccount GetAccountByIdentifier(string identifier);
        IAccountBankingDetails GetNewAccountBankDetail();
        void InsertChequeSequenceNumber(long chequeNumber, int accountId);
        decimal? GetReconcileCalculatedBalance(int accountId, DateTime date);
        IList<IAccount> GetPostableAccounts();
    }

    public interface IJournalService : IBusinessObjectService<IJournalTransaction>
    {
        IEnumerable<IJournalTransaction> GetAllTransactions();
        IEnumerable<IJournalTransaction> GetTransactionsByEvent(int eventId);
        void UpdateJournalLinesClearStatus(IEnumerable<IJournalTransaction> transactions);
        void ValidateReconcile(DateTime statementDate, ref IEnumerable<IValidationResult> results);
    }

    public interface IJobBalanceService : IService
    {
        IEnumerable<IJobBalance> GetItemsByJobId(int jobId);
    }

    public interface IAccountBalanceService : IService
    {
        IAccountBalance GetItemByAccountId(int accountId);
    }

    public interface IIntAccountBudgetService : IService
    {
        bool HasNonZeroBudget(int accountId);
    }

    public interface IIntAccountService : IIntBusinessObjectService<IAccount>
    {
        bool IsDefaultAccount(int accountId);
        bool HasLinkedTransaction(int accountId);
        bool HasLinkedCashTemplate(int accountId);
        bool HasLinkedInventory(int accountId);
        bool HasLinkedTaxCode(int accountId);
        bool HasLinkedCard(int accountId);
        bool HasLinkedSaleOrPurchase(int accountId);
        bool HasLinkedTemplate(int accountId);
        IAccount InsertCurrencyGainLossAccount();
        void DeleteCurrencyGainLossAccount(int accountId);
        decimal GetCurrentBalance(int accountId);
        IEnumerable<IAccount> GetForeignCurrencyAccounts();
    }

    public interface ITaxCodeService : IBusinessObjectService<ITaxCode>
    {
        ITaxCode GetTaxCodeByCode(string code);
        ITaxCode GetDefaultTaxCode();
    }

    public interface IIntTaxCodeService : IIntBusinessObjectService<ITaxCode>
    {
        bool IsTaxCodeUsedOnTransaction(int taxCodeId);
    }

    public interface ICardService : IBusinessObjectService<ICard>
    {
        ICustomer GetNewCustomer();
        ICard GetCardByIdentifier(string identifier);
        IEnumerable<ICard> GetCardsByName(string name2, string name);
        IEnumerable<ICustomer> GetAllCustomers();
        IEnumerable<ISupplier> GetAllSuppliers();
        ISupplier GetNewSupplier();
        IEmployee GetNewEmployee();
        IPersonal GetNewPersonal();
        IEmployeePayAllocation GetNewEmployeePayAllocation();
        ICardImage GetCardImage(int cardId);
        ICardImage GetNewCardImage(int cardId);
        void SetCardImage(ICardImage cardImage);
        void RemoveCardImage(ICardImage cardImage);
    }

    public interface IIntCardService : ICardService, IIntBusinessObjectService<ICard>
    {
        IEnumerable<ISupplier> GetAllSuppliers();
        IEnumerable<IEmployee> GetAllEmployees();
        IEnumerable<IIntCard> GetCardsByNameAndType(string name2, string name, CardType type);
        IEnumerable<ICustomer> GetAllCustomers();
        IIntCard GetCardByIdentifier(string identifier);
        IEnumerable<IIntCard> GetCardsByName(string name2, string name);
        IEnumerable<ICard> GetCardByTaxCodeId(int taxCodeId);
        IEnumerable<ICard> GetAllForeignCurrencyCards();
        IAddress GetNewAddress();
        ICardCustomFieldValue GetNewCardCustomFieldValue();
        void SetAllTransactionAsTaxablePaymentsReporting(int[] supplierIds);
    }

    /// <summary>Keeps each card's balance and history; a new card gets its history when it is stored.</summary>
    public interface ICardBalanceAndHistoryService : IService
    {
        void CreateItem(int cardId);
    }

    public interface ITagService : IService
    {
        ITag GetTagByName(string name);
    }

    public interface IIntCurrencyService : IService
    {
        void CreateCurrencyList();
    }

    public interface ICategoryService : IBusinessObjectService<ICategory>
    {
        ICategory GetCategoryByIdentifier(string identifier);
    }
    public interface ICommentService : IBusinessObjectService<IComment> { }
    public interface IIntCommentService : IIntBusinessObjectService<IComment> { }
    public interface ICustomListValueService : IBusinessObjectService<ICustomListValue>
    {
        IEnumerable<ICustomListValue> GetValuesByList(int customListId);
    }
    public interface IInventoryAdjustmentEventService : IBusinessObjectService<IInventoryAdjustmentEvent>
    {
        IInventoryAdjustmentEventLine GetNewLine();
    }

    /// <summary>The item quantities and values the inventory holds.</summary>
    public interface IInventoryPoolService : IService
    {
        double GetQuantityOnHandForPurchasesAndAdjustments(int itemId);
        decimal GetCurrentValueOnHandForPurchasesAndAdjustments(int itemId);
        IInventoryPool GetItemById(int id);
        decimal GetQuantityOnHandByItemAndLocation(int itemId, int? locationId);
    }

    public interface IItemService : IBusinessObjectService<IItem>
    {
        bool AreAnyInventoriedItem(int[] itemIds);
        IItem GetItemByNumber(string itemNumber);
        IItem MakePurchased(IItem item, bool isPurchased);
        IItem MakeSold(IItem item, bool isSold);
        IItem MakeInventoried(IItem item, bool isInventoried);
        ISoldItemPriceMatrixLine GetNewSoldItemPriceMatrixLineForSoldItem();
        IItemCustomFieldValue GetNewItemCustomFieldValue();
        IEnumerable<IItem> GetItemByIds(IDataSession session, int[] ids);
        IEnumerable<IItem> GetItemByNumbers(IEnumerable<string> itemNumber);
    }

    public interface IIntItemService : IIntBusinessObjectService<IItem>
    {
        IEnumerable<IItem> GetItemByTaxCodeId(int taxCodeId);
    }

    public interface IJobService : IBusinessObjectService<IJob>
    {
        IJob GetJobByIdentifier(string identifier);
    }
    public interface ILocationService : IBusinessObjectService<ILocation>
    {
        ILocation GetDefaultLocation();
        int GetDefaultLocationId();
        ILocation GetLocationByIdentifier(string identifier);
        int ItemCount();
    }

    public interface IPaymentMethodService : IBusinessObjectService<IPaymentMethod> { }

    public interface IIntJobService : IIntBusinessObjectService<IJob>
    {
        IJob GetJobByIdentifier(string identifier);
    }

    /// <summary>The quantities of items on hand, in all locations or one.</summary>
    public interface IIntInventoryPoolService : IService
    {
        decimal GetQuantityOnHandByItem(int itemId);
        decimal GetQuantityOnHandByItemAndLocation(int itemId, int locationId);
    }
    public interface IReferralSourceService : IBusinessObjectService<IReferralSource> { }
    public interface IIntReferralSourceService : IIntBusinessObjectService<IReferralSource> { }
    public interface IShippingMethodService : IBusinessObjectService<IShippingMethod> { }
    public interface IIntShippingMethodService : IIntBusinessObjectService<IShippingMethod> { }

    public interface ICustomListService : IBusinessObjectService<ICustomList>
    {
        IEnumerable<ICustomList> GetAllCustomLists();
        IEnumerable<ICustomList> GetCustomListByType(CustomListType type);
        ICustomList GetCustomListByTypeIndex(CustomListType type, int index);
    }

    public interface IIntCustomListService : IIntBusinessObjectService<ICustomList> { }

    public interface ICustomFieldService : IBusinessObjectService<ICustomField>
    {
        IEnumerable<ICustomField> GetAllCustomFields();
    }

    public interface IIntCustomFieldService : IIntBusinessObjectService<ICustomField> { }
    public interface IPriceLevelService : IBusinessObjectService<IPriceLevel> { }
    public interface IIntPriceLevelService : IIntBusinessObjectService<IPriceLevel> { }

    public interface IDefaultAccountSettingsService : IService, IValidator
    {
        IEnumerable<IDefaultAccountSetting> GetDefaultAccounts();
        IDefaultAccountSetting GetDefaultAccount(DefaultAccountSettingType settingType);
        void UpdateDefaultAccounts(IEnumerable<IDefaultAccountSetting> settings);
    }

    public interface ICurrencyService : IBusinessObjectService<ICurrency>
    {
        ICurrency GetCurrencyByCode(string code);
    }

    public interface ICompanyService : IService, IValidator
    {
        ICompany GetCompanyById(int id);
    }

    public interface IAccountingPropertiesService : IService
    {
        IAccountingProperties GetAccountingProperties();
    }


    public interface IPurchaseQuoteTemplateService : IBusinessObjectService<IPurchaseQuoteTemplate>
    {
        IPurchaseQuoteTemplate CreateTemplateFromEvent(IPurchaseQuote ev);
        IPurchaseQuote CreateEventFromTemplate(IPurchaseQuoteTemplate template);
        void CopyEventToTemplate(IPurchaseQuote ev, IPurchaseQuoteTemplate template);
    }
    public interface IPurchaseOrderTemplateService : IBusinessObjectService<IPurchaseOrderTemplate>
    {
        IPurchaseOrderTemplate CreateTemplateFromEvent(IPurchaseOrder ev);
        IPurchaseOrder CreateEventFromTemplate(IPurchaseOrderTemplate template);
    }
    public interface ISaleOrderTemplateService : IBusinessObjectService<ISaleOrderTemplate>
    {
        ISaleOrderTemplate CreateTemplateFromEvent(ISaleOrder ev);
        ISaleOrder CreateEventFromTemplate(ISaleOrderTemplate template);
    }

    public interface IIntPaymentMethodService : IIntBusinessObjectService<IPaymentMethod> { }

    public interface IBASLinkOptionsService : IService, IValidator
    {
        IBASLinkOptions GetBASLinkOptions();
        IBASLinkOptions GetNewBASLinkOptions();
        IBASLinkOptions SetBASLinkOptions(IBASLinkOptions options);
    }

    public interface IIntSaleOrderService : IBusinessObjectService<ISaleOrder> { }
    public interface IIntSaleQuoteService : IBusinessObjectService<ISaleQuote>
    {
        string GetNextEventId();
        string GetNextMiscEventId();
        IEnumerable<ISaleQuote> InsertItemsWithActivitySlipTransactions(List<ISaleQuote> items, IEnumerable<IActivitySlipTransaction> activitySlipTransactions);
    }

    public interface IUserService : IBusinessObjectService<IUser>
    {
        bool MultipleUsersExist();
    }

    public interface IItemRegisterService : IBusinessObjectService<IItemRegister>
    {
        IEnumerable<IItemRegister> GetItems(IEnumerable<ItemRegisterKey> keys);
    }

    public interface IIntBuildItemEventService : IIntBusinessObjectService<IBuildItemEvent>
    {
        bool IsFinanciallyEditable(IBuildItemEvent buildItemEvent);
        string GetNextEventId();
        IBuildItemEventLine GetNewLine();
        IBuildItemEvent GetReversal(IBuildItemEvent buildItemEvent);
    }
    public interface ICreateFromTemplateActionService : IBusinessObjectService<ICreateFromTemplateAction> { }

    public interface IAccountBudgetService : IService
    {
        IAccountBudget GetItemByKey(AccountBudgetKey key);
        void Update(IAccountBudget accountBudget);
    }

    /// <summary>
    /// The account budgets, one per account and month, as the business layer keeps them: a month with no budget yet gives a new one for
    /// its key, which Update stores. (A class of its own, as the generic service cannot make a new budget for a key it does not find.)
    /// </summary>
    [RegisterProfiledType(typeof(IAccountBudgetService))]
    public class AccountBudgetService : IAccountBudgetService
    {
        public AccountBudgetService(ICompanyFile companyFile)
        {
            CompanyFile = companyFile;
        }

        public ICompanyFile CompanyFile { get; private set; }

        public IApplication Application
        {
            get { return CompanyFile.Application; }
        }

        public IAccountBudget GetItemByKey(AccountBudgetKey key)
        {
            // This works only when the company file is the business layer's concrete CompanyFile;
            // any other ICompanyFile implementation makes the cast throw InvalidCastException. The
            // lookup scans every stored IAccountBudget, and the first one whose Key equals the
            // given key is returned.
            var stored = ((VALNEVIK.Huxley.BusinessLayer.Framework.Core.CompanyFile)CompanyFile).Entities(typeof(IAccountBudget)).Cast<IAccountBudget>().FirstOrDefault(b => key.Equals(b.Key));
            if (stored != null)
            {
                return stored;
            }
            // GetItemByKey never calls Insert for the budget it creates, so a caller that wants
            // the new budget kept must pass it to Update.
            var budget = GenericEntity.Create<IAccountBudget>();
            budget.Key = key;
            return budget;
        }

        public void Update(IAccountBudget accountBudget)
        {
            ((VALNEVIK.Huxley.BusinessLayer.Framework.Core.CompanyFile)CompanyFile).Insert(accountBudget);
        }
    }

    public interface ICardRegisterService : IBusinessObjectService<ICardRegister>
    {
        IEnumerable<ICardRegister> GetItems(IEnumerable<CardRegisterKey> keys);
    }

    public interface IInventoryTransactionService : IService
    {
        IEnumerable<IInventoryTransaction> GetTransactionsByEventId(int eventId);
    }

    public interface IPurchaseQuoteService : IBusinessObjectService<IPurchaseQuote>
    {
        IPurchaseQuoteFinancialLine GetNewLine();
        IPurchaseQuoteFinancialLine GetNewFreightLine();
        IPurchaseQuoteItemLine GetNewItemLine();
        IPurchaseQuoteProfessionalLine GetNewProfessionalLine();
        IPurchaseQuoteFinancialLine GetNewMiscellaneousLine();
    }
}
