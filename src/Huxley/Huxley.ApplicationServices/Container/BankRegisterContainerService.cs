/*
 * Supports a bank register screen by preparing a BankRegisterContainer and saving whichever
 * transaction helper it carries. SetupCompositeObject fills the container with defaults, lookup
 * lists, a blank helper object and validation rules for each of the spend, receive, sale and
 * purchase kinds, and the checking account list. SetupAccountContainerById loads one account's
 * balance and next event ids into a separate container. To save, PerformProcessing checks the
 * helper's type, copies its fields into a fresh object from the matching helper service along with
 * container values such as the event account, card name and statement text, and passes it to that
 * service's Process. Helper and template services are created on first use and cached for the life
 * of the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.ApplicationServices.Attachment;
using VALNEVIK.Huxley.ApplicationServices.Banking.Helpers;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.ApplicationServices.Multicurrency;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Services.API;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.EventTemplates;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Services.API.Validation;
using SourceJournalType = VALNEVIK.Huxley.API.SourceJournalType;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Registered and exposed as the implementation of IBankRegisterContainerService; the base
    /// class drives setup and processing through the two overrides below.
    /// </summary>
    [RegisterProfiledType(typeof(IBankRegisterContainerService), VALNEVIK.Huxley.API.Configuration.ProductCode.Huxley, VALNEVIK.Huxley.API.Configuration.ComplianceRegion.Universal)]
    [EndpointContract(typeof(IBankRegisterContainerService))]
    public class BankRegisterContainerService : ObjectContainerProcessServiceBase<BankRegisterContainer, IBankRegisterContainer>, IBankRegisterContainerService
    {
        /// <summary>
        /// Backing fields for the service properties below; each stays null until its property is
        /// first read, after which the same instance is reused for the life of this object.
        /// </summary>
        private ISpendMoneyHelperService _spendMoneyHelperService;
        private IReceiveMoneyHelperService _receiveMoneyHelperService;
        private ISaleHelperService _saleHelperService;
        private IPurchaseHelperService _purchaseHelperService;
        private IPayBillHelperService _payBillHelperService;
        private ICashPaymentEventTemplateService _cashPaymentEventTemplateService;
        private ICashReceiptEventTemplateService _cashReceiptEventTemplateService;
        private IAttachmentService _attachmentService;

        /// <summary>
        /// Initializes a new instance of the <see cref="BankRegisterContainerService" /> class.
        /// </summary>
        /// <param name="cf">The cf.</param>
        public BankRegisterContainerService(ICompanyFile cf)
            : base(cf)
        {
        }
        private ISpendMoneyHelperService SpendMoneyHelperService
        {
            get
            {
                // The service is created on the first read only; later reads return the cached
                // instance, so every method in this class shares one spend money helper service.
                if (_spendMoneyHelperService == null)
                { _spendMoneyHelperService = CreateService<ISpendMoneyHelperService>(); }
                return _spendMoneyHelperService;
            }
        }
        private IReceiveMoneyHelperService ReceiveMoneyHelperService
        {
            get
            {
                if (_receiveMoneyHelperService == null)
                { _receiveMoneyHelperService = CreateService<IReceiveMoneyHelperService>(); }
                return _receiveMoneyHelperService;
            }
        }
        /// <summary>
        /// Public, unlike the spend and receive helpers, but it uses the same create-once pattern.
        /// </summary>
        public ISaleHelperService SaleHelperService
        {
            get
            {
                if (_saleHelperService == null)
                { _saleHelperService = CreateService<ISaleHelperService>(); }
                return _saleHelperService;
            }
        }
        public IPurchaseHelperService PurchaseHelperService
        {
            get
            {
                if (_purchaseHelperService == null)
                { _purchaseHelperService = CreateService<IPurchaseHelperService>(); }
                return _purchaseHelperService;
            }
        }
        public IPayBillHelperService PayBillHelperService
        {
            get
            {
                if (_payBillHelperService == null)
                { _payBillHelperService = CreateService<IPayBillHelperService>(); }
                return _payBillHelperService;
            }
        }
        public ICashPaymentEventTemplateService CashPaymentEventTemplateService
        {
            get
            {
                if (_cashPaymentEventTemplateService == null)
                { _cashPaymentEventTemplateService = CreateService<ICashPaymentEventTemplateService>(); }
                return _cashPaymentEventTemplateService;
            }
        }
        public ICashReceiptEventTemplateService CashReceiptEventTemplateService
        {
            get
            {
                if (_cashReceiptEventTemplateService == null)
                { _cashReceiptEventTemplateService = CreateService<ICashReceiptEventTemplateService>(); }
                return _cashReceiptEventTemplateService;
            }
        }
        /// <summary>
        /// The same lazy pattern written with the null-coalescing operator: the assignment runs
        /// only while the field is still null.
        /// </summary>
        private IAttachmentService AttachmentService => _attachmentService ?? (_attachmentService = CreateService<IAttachmentService>());

        /// <summary>
        /// Setup the composite object
        /// </summary>
        /// <param name="composite">The composite.</param>
        protected override void SetupCompositeObject(CompositeObjectBase<BankRegisterContainer> composite)
        {
            // Loads defaults, accounting and company settings, then one lookup or reference list
            // for each SetType named, into the composite before the helper objects are added.
            SetDefaultAccounts(composite);
            SetAccountingProperties(composite);
            SetCompanySettings(composite);
            SetLookupValues(composite, SetType.RepeatingBillingList);
            SetLookupValues(composite, SetType.SearchActivePeriodType);
            SetLookupValues(composite, SetType.TaxCodeList);
            SetLookupValues(composite, SetType.ReportingForm);
            SetLookupValues(composite, SetType.DateFilter);
            SetReferenceValues(composite, SetType.AccountList);

            BankRegisterContainer composite_container = composite.ObjectContainer;
            // For each of the four helper kinds, the container receives a new item from that
            // kind's service and that service's validation rules for the matching interface type.
            composite_container.NewPurchaseHelperObject = PurchaseHelperService.GetNewItem();
            composite_container.NewSaleHelperObject = SaleHelperService.GetNewItem();
            composite_container.NewReceiveMoneyHelperObject = ReceiveMoneyHelperService.GetNewItem();
            composite_container.NewSpendMoneyHelperObject = SpendMoneyHelperService.GetNewItem();
            composite_container.SpendMoneyHelperRules = SpendMoneyHelperService.GetValidationRules(typeof(ISpendMoneyHelperObject));
            composite_container.ReceiveMoneyHelperRules = ReceiveMoneyHelperService.GetValidationRules(typeof(IReceiveMoneyHelperObject));
            composite_container.SaleHelperRules = SaleHelperService.GetValidationRules(typeof(ISaleHelperObject));
            composite_container.PurchaseHelperRules = PurchaseHelperService.GetValidationRules(typeof(IPurchaseHelperObject));
            // The checking account list is loaded last and stored as a list, so it is evaluated
            // once here and not on later reads.
            SetupCheckingAccountList(composite);
        }
        public IBankRegisterAccountContainer SetupAccountContainerById(int accountId)
        {
            // If no account has the given id, the container is returned without a balance or event
            // ids rather than as null.
            BankRegisterAccountContainer container = new BankRegisterAccountContainer();
            IAccount account = CreateService<ISAPIAccountService>().GetItemById(accountId);
            if (account != null)
            {
                SetupAccountContainer(container, account);
            }
            return container;
        }
        /// <summary>
        /// Setup the checking account list
        /// </summary>
        /// <param name="composite">The composite.</param>
        protected void SetupCheckingAccountList(CompositeObjectBase<BankRegisterContainer> composite)
        {
            BankRegisterContainer composite_container = composite.ObjectContainer;
            ISAPIAccountService accountService = CreateService<ISAPIAccountService>();
            // Only visible accounts that have a credit or payment account are included.
            composite_container.CheckingAccountList = accountService.GetAllVisibleItemsWithCreditOrPaymentAccount().ToList();
        }
        // When a user saves a spend or receive money transaction, we validate it as a template to convert the numbers into local values (when on a foreign account).
        // For now the options are cashpaymenteventtemplate or cashreceipteventtemplate, with the fx value setter validation to convert the values to local.
        public IList<IValidationResult> ValidateSpendMoneyTemplate(ISpendMoneyHelperObject spendMoneyHelperObject)
        {
            // The steps run in order: helper to cash payment event, event to template, then
            // validation of the template; ToList gives the caller a fixed list of results rather
            // than a deferred sequence.
            var cashPaymentEvent = this.SpendMoneyHelperService.ConvertHelperToEvent(spendMoneyHelperObject);
            var cashPaymentEventTemplate = this.CashPaymentEventTemplateService.CreateTemplateFromEvent(cashPaymentEvent);
            return this.CashPaymentEventTemplateService.Validate(cashPaymentEventTemplate).ToList();
        }

        public IList<IValidationResult> ValidateReceiveMoneyTemplate(IReceiveMoneyHelperObject receiveMoneyHelperObject)
        {
            // Same steps as the spend path, using the receipt event and the receipt template
            // service.
            var cashReceiptEvent = this.ReceiveMoneyHelperService.ConvertHelperToEvent(receiveMoneyHelperObject);
            var cashReceiptEventTemplate = this.CashReceiptEventTemplateService.CreateTemplateFromEvent(cashReceiptEvent);
            return this.CashReceiptEventTemplateService.Validate(cashReceiptEventTemplate).ToList();
        }
        private void SetupAccountContainer(BankRegisterAccountContainer container, IAccount account)
        {
            IAccountBalanceService accountBalanceService = CreateService<IAccountBalanceService>();
            // The balance is looked up by the account's id.
            container.AccountBalance = accountBalanceService.GetItemByAccountId(account.Id);
            var paymentService = this.CreateService<IIntCashPaymentEventService>();
            // The payment service is asked for the next event id for this account, while the
            // receipt service below is asked without an account.
            container.LastEventIdCashPayment = paymentService.GetNextEventId(account.Id);
            var receiptService = this.CreateService<IIntCashReceiptEventService>();
            container.LastEventIdCashReceipt = receiptService.GetNextEventId();
        }
        /// <summary>
        /// Performs the processing.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="context">The context.</param>
        /// <param name="container">The container.</param>
        /// <param name="ignoreWarnings">if set to <c>true</c> [ignore warnings].</param>
        /// <returns></returns>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IBankRegisterContainer container, bool ignoreWarnings)
        {
            // Starts empty, so both the ignore-warnings path and a helper of none of the four
            // handled types return no issues.
            IEnumerable<IValidationResult> issues = Enumerable.Empty<IValidationResult>();

            // Type checks run in this order and only the first match is processed, so an object
            // implementing more than one helper interface is saved as the earliest matching kind.
            if (container.HelperObjectToSave is ISpendMoneyHelperObject)
            {
                // With ignoreWarnings the overload without an out parameter is called and no
                // issues are passed back; otherwise the service's issues are returned through
                // issues.
                if (ignoreWarnings)
                {
                    SpendMoneyHelperService.Process(CreateISpendMoneyHelperObject((ISpendMoneyHelperObject)container.HelperObjectToSave, container));
                }
                else
                {
                    SpendMoneyHelperService.Process(CreateISpendMoneyHelperObject((ISpendMoneyHelperObject)container.HelperObjectToSave, container), out issues);
                }
            }
            else if (container.HelperObjectToSave is IReceiveMoneyHelperObject)
            {
                if (ignoreWarnings)
                {
                    ReceiveMoneyHelperService.Process(CreateIReceiveMoneyHelperObject((IReceiveMoneyHelperObject)container.HelperObjectToSave, container));
                }
                else
                {
                    ReceiveMoneyHelperService.Process(CreateIReceiveMoneyHelperObject((IReceiveMoneyHelperObject)container.HelperObjectToSave, container), out issues);
                }
            }
            else if (container.HelperObjectToSave is IPurchaseHelperObject)
            {
                if (ignoreWarnings)
                {
                    PurchaseHelperService.Process(CreateIPurchaseHelperObject((IPurchaseHelperObject)container.HelperObjectToSave, container));
                }
                else
                {
                    PurchaseHelperService.Process(CreateIPurchaseHelperObject((IPurchaseHelperObject)container.HelperObjectToSave, container), out issues);
                }
            }
            else if (container.HelperObjectToSave is ISaleHelperObject)
            {
                if (ignoreWarnings)
                {
                    SaleHelperService.Process(CreateISaleHelperObject((ISaleHelperObject)container.HelperObjectToSave, container));
                }
                else
                {
                    SaleHelperService.Process(CreateISaleHelperObject((ISaleHelperObject)container.HelperObjectToSave, container), out issues);
                }
            }
            return issues;
        }
        private ISpendMoneyHelperObject CreateISpendMoneyHelperObject(ISpendMoneyHelperObject spendMoneyHelperObject, IBankRegisterContainer container)
        {
            // Starts from the service's new item so its defaults stay in place, then overwrites
            // the fields below; the object sent by the caller is not itself processed.
            ISpendMoneyHelperObject spendMoneyHlprObj = SpendMoneyHelperService.GetNewItem();
            spendMoneyHlprObj.CardId = spendMoneyHelperObject.CardId;
            spendMoneyHlprObj.CategoryId = spendMoneyHelperObject.CategoryId;
            // Only the date part is kept, so a time of 14:30 on a given day becomes midnight of
            // that day.
            spendMoneyHlprObj.DateOccurred = spendMoneyHelperObject.DateOccurred.Date;
            spendMoneyHlprObj.EventId = spendMoneyHelperObject.EventId;
            // Text01 takes the container's statement text, not a value from the incoming helper.
            spendMoneyHlprObj.Text01 = container.StatementText;
            spendMoneyHlprObj.JobId = spendMoneyHelperObject.JobId;
            spendMoneyHlprObj.Memo = spendMoneyHelperObject.Memo;
            spendMoneyHlprObj.LineAccountId = spendMoneyHelperObject.LineAccountId;
            // The event account comes from the container, so the register's account replaces any
            // account the incoming helper carried.
            spendMoneyHlprObj.EventAccountId = container.EventAccountId;
            spendMoneyHlprObj.TaxCodeId = spendMoneyHelperObject.TaxCodeId;
            spendMoneyHlprObj.EventAmount = spendMoneyHelperObject.EventAmount;

            return spendMoneyHlprObj;
        }
        private IReceiveMoneyHelperObject CreateIReceiveMoneyHelperObject(IReceiveMoneyHelperObject receiveMoneyHelperObject, IBankRegisterContainer container)
        {
            // Same copy as the spend path, but no statement text is set.
            IReceiveMoneyHelperObject receiveMoneyHlprObj = ReceiveMoneyHelperService.GetNewItem();
            receiveMoneyHlprObj.CardId = receiveMoneyHelperObject.CardId;
            receiveMoneyHlprObj.CategoryId = receiveMoneyHelperObject.CategoryId;
            receiveMoneyHlprObj.DateOccurred = receiveMoneyHelperObject.DateOccurred.Date;
            receiveMoneyHlprObj.EventId = receiveMoneyHelperObject.EventId;
            receiveMoneyHlprObj.JobId = receiveMoneyHelperObject.JobId;
            receiveMoneyHlprObj.Memo = receiveMoneyHelperObject.Memo;
            receiveMoneyHlprObj.TaxCodeId = receiveMoneyHelperObject.TaxCodeId;
            receiveMoneyHlprObj.EventAmount = receiveMoneyHelperObject.EventAmount;
            receiveMoneyHlprObj.LineAccountId = receiveMoneyHelperObject.LineAccountId;
            receiveMoneyHlprObj.EventAccountId = container.EventAccountId;

            return receiveMoneyHlprObj;
        }
        private ISaleHelperObject CreateISaleHelperObject(ISaleHelperObject saleHelperObj, IBankRegisterContainer container)
        {
            // Starts from the sale service's new item; the line description comes from the
            // container rather than from the incoming helper.
            ISaleHelperObject saleHlprObj = SaleHelperService.GetNewItem();

            saleHlprObj.CardId = saleHelperObj.CardId;
            saleHlprObj.LineDescription = container.SalesLineDescription;
            saleHlprObj.CategoryId = saleHelperObj.CategoryId;
            saleHlprObj.DateOccurred = saleHelperObj.DateOccurred.Date;
            saleHlprObj.EventId = saleHelperObj.EventId;
            // A sale built here never carries a payment event id.
            saleHlprObj.PaymentEventId = null;
            // With card name "Card A" and event id "42" the memo is "Card A for SJ42"; with an
            // empty event id it is "Card A for " followed by LastEventIdRead.
            saleHlprObj.PaymentMemo = GetPaymentMemo(container.CardName, SourceJournalType.SJ, saleHelperObj.EventId, container.LastEventIdRead);
            // Replace strips every "CR" substring anywhere in the memo, including any inside the
            // card name or the id; the "DEFAULT" memo for an empty card name contains none.
            saleHlprObj.PaymentMemo = saleHlprObj.PaymentMemo.Replace(UIJournalSourceType.CR, string.Empty);
            saleHlprObj.JobId = saleHelperObj.JobId;
            saleHlprObj.Memo = saleHelperObj.Memo;
            saleHlprObj.LineAccountId = saleHelperObj.LineAccountId;
            saleHlprObj.EventAccountId = container.EventAccountId;
            saleHlprObj.TaxCodeId = saleHelperObj.TaxCodeId;
            saleHlprObj.EventAmount = saleHelperObj.EventAmount;

            return saleHlprObj;
        }
        private IPurchaseHelperObject CreateIPurchaseHelperObject(IPurchaseHelperObject purchaseHelperObj, IBankRegisterContainer container)
        {
            // Starts from the purchase service's new item so its defaults stay in place, then
            // overwrites the fields below.
            IPurchaseHelperObject purchaseHlprObj = PurchaseHelperService.GetNewItem();

            purchaseHlprObj.CardId = purchaseHelperObj.CardId;
            purchaseHlprObj.CategoryId = purchaseHelperObj.CategoryId;
            purchaseHlprObj.DateOccurred = purchaseHelperObj.DateOccurred.Date;
            // The purchase event id is always cleared, while the payment event id is copied from
            // the incoming helper.
            purchaseHlprObj.EventId = null;
            purchaseHlprObj.PaymentEventId = purchaseHelperObj.PaymentEventId;
            // A null journal type makes GetPaymentMemo return only the card name, or "DEFAULT"
            // when it is empty; the event id arguments have no effect in that case.
            purchaseHlprObj.PaymentMemo = GetPaymentMemo(container.CardName, null, string.Empty, container.LastEventIdRead);
            purchaseHlprObj.JobId = purchaseHelperObj.JobId;
            purchaseHlprObj.Memo = purchaseHelperObj.Memo;
            purchaseHlprObj.LineAccountId = purchaseHelperObj.LineAccountId;
            purchaseHlprObj.EventAccountId = container.EventAccountId;
            purchaseHlprObj.TaxCodeId = purchaseHelperObj.TaxCodeId;
            purchaseHlprObj.EventAmount = purchaseHelperObj.EventAmount;
            // Every purchase saved through the register gets this fixed line description.
            purchaseHlprObj.LineDescription = "Purchase; Bank Register";
            return purchaseHlprObj;
        }
        /// <summary>
        /// Builds a memo from the card name and, when a journal type is given, either a source code
        /// plus event id or the last event id read.
        /// </summary>
        private static string GetPaymentMemo(string cardName, SourceJournalType? jt, string eventId, string lastEventIdRead)
        {
            // Null and empty card names both give the fixed memo "DEFAULT", whatever the other
            // arguments are.
            if (String.IsNullOrEmpty(cardName))
            {
                return "DEFAULT";
            }

            var memo = cardName;

            // Without a journal type the memo is the bare card name.
            if (jt != null)
            {
                memo = memo + " for ";
                // A non-empty event id adds the journal's UI code and the id, for example SJ and
                // "42" give "for SJ42"; otherwise lastEventIdRead is appended, and a null value
                // there adds nothing.
                if (!String.IsNullOrEmpty(eventId))
                {
                    memo += GetSourceText(jt);
                    memo += eventId;
                }
                else
                {
                    memo += lastEventIdRead;
                }
            }

            return memo;
        }
        /// <summary>
        /// Maps a journal type to its code from UIJournalSourceType; null, or any value not listed
        /// in the switch, returns an empty string.
        /// </summary>
        private static string GetSourceText(SourceJournalType? journalType)
        {
            var source = string.Empty;

            if (journalType == null)
            {
                return source;
            }

            switch (journalType)
            {
                case SourceJournalType.GJ:
                    source = UIJournalSourceType.GJ;
                    break;
                case SourceJournalType.SJ:
                    source = UIJournalSourceType.SJ;
                    break;
                case SourceJournalType.PJ:
                    source = UIJournalSourceType.PJ;
                    break;
                case SourceJournalType.CP:
                    // CP is the one type whose code differs from its own name: it is shown as
                    // "CD".
                    source = UIJournalSourceType.CD;
                    break;
                case SourceJournalType.CR:
                    source = UIJournalSourceType.CR;
                    break;
                case SourceJournalType.IJ:
                    source = UIJournalSourceType.IJ;
                    break;
            }

            return source;
        }
        /// <summary>
        /// Representation of the possible journal source types used by this process in the UI
        /// </summary>
        internal struct UIJournalSourceType
        {
            /// <summary>
            /// Short codes used in payment memos; CR is also the substring removed from sale memos.
            /// </summary>
            public const string CR = "CR";
            public const string GJ = "GJ";
            public const string CD = "CD";
            public const string IJ = "IJ";
            public const string PJ = "PJ";
            public const string SJ = "SJ";
        }
        public Dictionary<string, int> GetCount(List<string> spendMoneyUids)
        {
            // Passes the list with the fixed key "SpendMoneyUID" to the attachment service and
            // returns its string-to-count dictionary unchanged.
            return AttachmentService.GetCount("SpendMoneyUID", spendMoneyUids);
        }
    }
}
