/*
 * Loads, prepares and saves a pay-bill container: a pay bill plus its finance charge, discount and
 * display data. On load, the overrides and Get methods fill the container from a stored pay bill,
 * a new one or a reversal. They then set its editability and reconciliation flags through
 * SetupContainer and add discount summaries for the purchases and orders its lines point to. On
 * save, PerformProcessing validates the pay bill and swaps order lines for event lines once an
 * order has become a purchase event. It then inserts any finance charge and discounts before
 * updating the pay bill and submitting the session. AutoApplyToPurchaseDebit works on its own,
 * inside one transaction, applying a card's purchase-return credits to open discount events oldest
 * first. Every service is created lazily and cached in a field for the life of the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.ReportDefinitions;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Core;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.EntityServices;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.BusinessLayer.Services;
using VALNEVIK.Huxley.BusinessLayer.Services.EntityServices;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.Context;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API;
using Enumerable = System.Linq.Enumerable;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IPayBillContainerService), ProductCode.Medium, ComplianceRegion.Default)]
    [EndpointContract(typeof(IPayBillContainerService))]
    public class PayBillContainerService : ObjectContainerBusinessServiceBase<PayBillContainer, IPayBillContainer>,
        IPayBillContainerService
    {
        #region Fields

        /// <summary>
        /// Cached services: each Get method below fills its field on first use and returns the same
        /// instance after that. InjectPayBillLine and SetupContainer call CreateService directly
        /// and get fresh instances instead.
        /// </summary>
        private ISAPIPayBillEventService _payBillEventService;
        private ISAPIPurchaseEventService _purchaseEventService;
        private ISAPIPurchaseOrderService _purchaseOrderService;
        private ISAPIAccountService _accountService;
        private ISAPITaxCodeService _taxCodeService;
        private ISAPISettlePurchaseReturnEventService _settlePurchaseReturnEventService;
        private IPresentationPurchasesService _presentationPurchaseService;
        private ISAPICardService _cardService;
        private IDefaultAccountSettingsService _defaultAccountSettingsService;
        private IPresentationService _presentationService;

        #endregion
        #region Constructor
        
        /// <summary>
        /// No services are created here; each one is created on demand by its Get method.
        /// </summary>
        public PayBillContainerService(ICompanyFile cf)
            : base(cf)
        {
        }
        
        #endregion
        #region Methods

        private IEnumerable<IBaseBusinessEventSummary> GetBaseBusinessEventSummary(IPresentationPurchasesService presentationPurchasesService, bool includeClosedLines, int cardId)
        {
            return presentationPurchasesService.GetEventSummariesForPurchases(cardId, includeClosedLines);
        }
        
        private static decimal GetOutStandingAmount(IPresentationPurchasesService presentationPurchasesService, int cardId)
        {
            return presentationPurchasesService.GetOutStandingAmount(cardId);
        }

        private static decimal GetAmountDue(IPresentationPurchasesService presentationPurchasesService, int cardId)
        {
            return presentationPurchasesService.GetAmountDue(cardId);
        }
        
        /// <summary>
        /// Collects the pay-bill screen data for one card in a single call. Summaries include
        /// closed lines only when includeClosedLines is true. The outstanding and due totals come
        /// from the same presentation service.
        /// </summary>
        public void InitBaseBusinessEventSummary(bool includeClosedLines, int cardId, bool isReversal, int accountId, out IEnumerable<IBaseBusinessEventSummary> baseBusinessEventSummary, out decimal outstandingAmount, out decimal totalAmountDue, out string lastEventIdRead)
        {
            var presentationPurchasesService = GetPresentationPurchaseService();
            baseBusinessEventSummary = GetBaseBusinessEventSummary(presentationPurchasesService, includeClosedLines, cardId);
            outstandingAmount = GetOutStandingAmount(presentationPurchasesService, cardId);
            totalAmountDue = GetAmountDue(presentationPurchasesService, cardId);
            // For a reversal the next reversal event id is used and accountId is ignored;
            // otherwise the next id is taken for the given account.
            lastEventIdRead = isReversal ? GetPayBillEventService().GetNextReversalEventId() : GetPayBillEventService().GetNextEventId(accountId);
        }

        /// <summary>
        /// Builds one blank pay-bill line per discount summary, of the matching kind. For example,
        /// summaries for two purchase events and one purchase order give two event lines and one
        /// order line. Summaries of any other PurchaseType produce no line.
        /// </summary>
        public void InjectPayBillLine(bool includeClosedLines, int cardId, out IEnumerable<IPurchaseDiscountSummary> results, out IEnumerable<IPayBillToPurchaseEventLine> iPayBillToPurchaseEventLine, out IEnumerable<IPayBillToPurchaseOrderLine> iPayBillToPurchaseOrderLine)
        {
            var presentationPurchasesService = CreateService<IPresentationPurchasesService>();
            results = presentationPurchasesService.GetPurchaseOpenDiscount(cardId);
            
            if (includeClosedLines)
            {
                // Enumerable.Union also drops duplicates by the summaries' default equality, so a
                // summary present in both the open and closed results appears once.
                results = results.Union(presentationPurchasesService.GetPurchaseClosedDiscount(cardId));
            }
            results = results.ToListWithCheck();
            var eventLineList = new List<IPayBillToPurchaseEventLine>();
            var orderLineList = new List<IPayBillToPurchaseOrderLine>();
            var payBillEventService = CreateService<IPayBillEventService>();

            foreach (var item in results)
            {
                switch (item.PurchaseType)
                {
                    case PurchaseRegisterType.PurchaseEvent:
                        // The new lines carry no data from item; only the number of lines of each
                        // kind follows from results.
                        eventLineList.Add(payBillEventService.GetNewEventLine());
                        break;
                    case PurchaseRegisterType.PurchaseOrder:
                        orderLineList.Add(payBillEventService.GetNewOrderLine());
                        break;
                }
            }

            iPayBillToPurchaseEventLine = eventLineList.AsEnumerable();
            iPayBillToPurchaseOrderLine = orderLineList.AsEnumerable();
        }


        #endregion
        #region Overrides
        
        /// <summary>
        /// Base setup runs first, so default accounts and the lookup and reference sets are added
        /// on top of whatever the base composite already holds.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<PayBillContainer> composite)
        {
            base.SetupCompositeObject(composite);
            SetDefaultAccounts(composite);
            SetLookupValues(composite, SetType.PayMethod);
            SetReferenceValues(composite, SetType.RemittanceAdvice);
            SetReferenceValues(composite, SetType.Category);
            SetLookupValues(composite, SetType.EFT);
            SetLookupValues(composite, SetType.Job);
            SetLookupValues(composite, SetType.PayBill);
        }

        /// <summary>
        /// Loads the stored pay bill by id, then runs SetupContainer so the flags describe that
        /// stored bill.
        /// </summary>
        protected override void SetupContainerObjectById(PayBillContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);
            container.PayBill = GetPayBillEventService().GetItemById(id);
            SetupContainer(container);
        }

        /// <summary>
        /// A new pay bill also gets a blank event line as FinanceChargeLine. SetupContainer then
        /// recomputes the flags against the new bill.
        /// </summary>
        public override void SetupContainerObjectNewContainer(PayBillContainer container)
        {
            base.SetupContainerObjectNewContainer(container);

            var payBillEventService = GetPayBillEventService();
            container.PayBill = payBillEventService.GetNewItem();
            container.IsFinanciallyEditable = GetPayBillEventService().IsFinanciallyEditable(container.PayBill);
            container.FinanceChargeLine = GetPayBillEventService().GetNewEventLine();
            SetupContainer(container);
        }
        #endregion

        #region Other Methods

        /// <summary>
        /// Loads the stored composite, replaces its pay bill with the reversal built by the event
        /// service and gives it the next reversal event id. Returns null when no composite is found
        /// or its container is not a PayBillContainer. SetupContainer runs after the swap so the
        /// flags follow the reversal rather than the original.
        /// </summary>
        public ICompositeObject<IPayBillContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
        {
            var com = GetCompositeObjectById(objectSetVersions, id);
            if (com == null)
            {
                return null;
            }
            var container = com.ObjectContainer as PayBillContainer;
            if (container == null)
            {
                return null;
            }
            var payBillEventService = GetPayBillEventService();
            container.PayBill = payBillEventService.GetReversal(container.PayBill);
            container.NextEventId = payBillEventService.GetNextReversalEventId();
            SetupContainer(container);
            AddEventAndOrderSummaryInfoToContainer(container);
            return com;
        }

        /// <summary>
        /// Sets the validation rules and flags for whatever pay bill the container holds. With a
        /// null pay bill both editability flags become true.
        /// </summary>
        protected void SetupContainer(PayBillContainer container)
        {
            var payBill = container.PayBill;
            var payBillEventService = GetPayBillEventService();
            container.EventValidationRule = payBillEventService.GetValidationRules(typeof(IPayBillEvent)).ToList();
            container.IsFinanciallyEditable = (container.PayBill == null || payBillEventService.IsFinanciallyEditable(payBill));
            container.IsLinkedToConvertedDeposit = (container.PayBill == null || payBillEventService.IsLinkedToConvertedDeposit(payBill));
            var presentationService = CreateService<IPresentationService>();

            // New or null bills stop here, so HasReconciledLineItem and IsApprovedMatchTransaction
            // keep their earlier values. Only a stored bill is looked up.
            if (payBill == null || payBill.IsNew)
            {
                return;
            }

            // The status is a flags value, and HasFlag tests each bit separately, so one bill can
            // be both reconciled and an approved match.
            var stateIndicatorFlags = presentationService.GetBusinessEventApprovedReconciledStatus(payBill.Id);
            container.HasReconciledLineItem = stateIndicatorFlags.HasFlag(BusinessEventApprovedReconciledStatus.Reconciled);
            container.IsApprovedMatchTransaction = stateIndicatorFlags.HasFlag(BusinessEventApprovedReconciledStatus.ApprovedMatch);
        }

        /// <summary>
        /// Unlike the reversal path, this does not call SetupContainer again. It only adds the next
        /// event id, when an account is given, and the discount summaries.
        /// </summary>
        public ICompositeObject<IPayBillContainer> GetPayBillContainerObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id, int? accountId)
        {
            var com = GetCompositeObjectById(objectSetVersions, id);
            if (com == null)
            {
                return null;
            }
            var container = com.ObjectContainer as PayBillContainer;
            if (container == null)
            {
                return null;
            }
            if (accountId != null)
            {
                container.NextEventId = GetNextEventId((int) accountId);
            }
            AddEventAndOrderSummaryInfoToContainer(container);
            return com;

        }

        /// <summary>
        /// Needs container.PayBill to be set. Event ids are made distinct, but order ids are not,
        /// so an order on two lines appears twice in the list sent to the service. When a list is
        /// empty, the matching container properties are left unchanged.
        /// </summary>
        private void AddEventAndOrderSummaryInfoToContainer(PayBillContainer container)
        {
            var presentationPurchaseService = GetPresentationPurchaseService();
            // Cast to int? matches the nullable id list that the presentation services take.
            var results = container.PayBill.Lines.OfType<IPayBillToPurchaseEventLine>().Select(x => x.PurchaseEventId)
                .Distinct().Cast<int?>().ToList();
            if (results.Any())
            {
                container.PurchaseEventDiscounts = presentationPurchaseService.GetPurchaseEventDiscountByIds(results).ToList();
                container.PurchaseEventStateSummary = GetPresentationService().GetBusinessEventsStateSummaryByIds(results);
            }
            
            results = container.PayBill.Lines.OfType<IPayBillToPurchaseOrderLine>().Select(x => x.PurchaseOrderId).Cast<int?>().ToList();
            if (results.Any())
            {
                container.PurchaseOrderDiscounts = presentationPurchaseService.GetPurchaseOrderDiscountByIds(results).ToList();
            }
        }

        /// <summary>
        /// No discount summaries are added here, since a new pay bill has no lines linking it to
        /// purchases or orders yet.
        /// </summary>
        public ICompositeObject<IPayBillContainer> GetNewPayBillContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions, int? accountId)
        {
            var com = GetCompositeObjectNewContainer(objectSetVersions);
            if (com == null)
            {
                return null;
            }
            var container = com.ObjectContainer as PayBillContainer;
            if (container == null)
            {
                return null;
            }
            if (accountId != null)
            {
                container.NextEventId = GetNextEventId((int)accountId);
            }

            return com;
        }

        private string GetNextEventId(int accountId)
        {
            return GetPayBillEventService().GetNextEventId(accountId);
        }

        #region Get services

        /// <summary>
        /// The first call creates the service; every later call returns the cached one through the
        /// null-coalescing assignment.
        /// </summary>
        private ISAPIPayBillEventService GetPayBillEventService()
        {
            return _payBillEventService ?? (_payBillEventService = CreateService<ISAPIPayBillEventService>());
        }

        private ISAPIPurchaseEventService GetPurchaseEventService()
        {
            return _purchaseEventService ?? (_purchaseEventService = CreateService<ISAPIPurchaseEventService>());
        }

        private ISAPIPurchaseOrderService GetPurchaseOrderService()
        {
            return _purchaseOrderService ?? (_purchaseOrderService = CreateService<ISAPIPurchaseOrderService>());
        }

        private ISAPIAccountService GetAccountService()
        {
            return _accountService ?? (_accountService = CreateService<ISAPIAccountService>());
        }

        private ISAPITaxCodeService GetTaxCodeService()
        {
            return _taxCodeService ?? (_taxCodeService = CreateService<ISAPITaxCodeService>());
        }

        private ISAPISettlePurchaseReturnEventService GetSettlePurchaseReturnEventService()
        {
            return _settlePurchaseReturnEventService ?? (_settlePurchaseReturnEventService = this.CreateService<ISAPISettlePurchaseReturnEventService>());
        }

        private IPresentationPurchasesService GetPresentationPurchaseService()
        {
            return _presentationPurchaseService ?? (_presentationPurchaseService = CreateService<IPresentationPurchasesService>());
        }

        private ISAPICardService GetCardService()
        {
            return _cardService ?? (_cardService = CreateService<ISAPICardService>());
        }

        private IDefaultAccountSettingsService DefaultAccountSettingsService()
        {
            return _defaultAccountSettingsService ?? (_defaultAccountSettingsService = CreateService<IDefaultAccountSettingsService>());
        }

        private IPresentationService GetPresentationService()
        {
            return _presentationService ?? (_presentationService = this.CreateService<IPresentationService>());
        }
        #endregion

        #endregion

        #region Update

        /// <summary>
        /// Stops processing early with an ArgumentException when there is no pay bill to save.
        /// </summary>
        protected override void PreValidateContainer(IPayBillContainer container)
        {
            if (container.PayBill == null)
            {
                throw new ArgumentException("You must provide an PayBill to process", "container");
            }
        }

        /// <summary>
        /// Runs in this order: validate, convert order lines, save the finance charge, save
        /// discounts, update the pay bill, then submit. Validation errors always stop it. Warnings
        /// stop it unless ignoreWarnings is true or every warning has the global transaction
        /// amendment code. For example, a single amendment warning with ignoreWarnings false still
        /// lets processing continue.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IPayBillContainer container, bool ignoreWarnings)
        {
            var payBillEvent = container.PayBill;
            if (payBillEvent == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }
            var results = ValidateObject(container.PayBill, session, context).ToList();
            if (results.Any(x => x.Severity == Severity.Error))
            {
                return results;
            }
            if (!ignoreWarnings)
            {
                if (results.Any(x => x.Severity == Severity.Warning && x.Code != ValidationCodes.GlobalTransactionAmendmentWarning))
                {
                    return results;
                }
            }

            // The order lines are copied to their own list first, so removing and adding on
            // payBillEvent.Lines inside the loop does not disturb the enumeration.
            var orderLineList = payBillEvent.Lines.Where(l => l is IPayBillToPurchaseOrderLine).Cast<IPayBillToPurchaseOrderLine>().ToList();
            if (orderLineList.Count > 0)
            {
                // The result is keyed by purchase order id and gives the purchase event made from
                // that order. Orders without an entry keep their order line unchanged.
                var eventIdList = GetPurchaseEventService().GetPurchaseEventIdListBySourcePurchaseOrderIdList(orderLineList.Select(l => l.PurchaseOrderId).ToList());
                //for order only
                foreach (var item in orderLineList.Where(l => eventIdList.ContainsKey(l.PurchaseOrderId)))
                {
                    // The replacement event line points to the purchase event and copies the order
                    // line's description, account and amount.
                    var payBillEventLine = GetPayBillEventService().GetNewEventLine();
                    payBillEventLine.PurchaseEventId = eventIdList[item.PurchaseOrderId];
                    payBillEventLine.Description = item.Description;
                    payBillEventLine.AccountId = item.AccountId;
                    payBillEventLine.Amount.Value = item.Amount.Value;

                    payBillEvent.Lines.Remove(item);
                    payBillEvent.Lines.Add(payBillEventLine);
                }
            }

            // The finance charge is inserted before the pay bill is updated, so its new id can be
            // written onto the pay bill's unlinked event line and saved with it.
            SaveFinanceCharge(container);

            SaveDiscount(container);

            // The update hands back the saved pay bill through the out argument, and that saved
            // bill replaces the container's. Changes are submitted only when no result is an
            // error.
            results = UpdateServiceObject<ISAPIPayBillEventService, IPayBillEvent>(payBillEvent, out payBillEvent).ToList();
            container.PayBill = payBillEvent;
            if (results.All(v => v.Severity != Severity.Error))
            {
                session.SubmitChanges();
            }
            return results;
        }

        /// <summary>
        /// Runs only when the container asks for a finance charge. It builds a purchase event with
        /// one line from the container's date, account, memo, category, card and line amount. It
        /// sets tax from the line account's default tax code, inserts the charge and links it to
        /// the pay bill.
        /// </summary>
        protected void SaveFinanceCharge(IPayBillContainer container)
        {
            if (container == null || !container.isFinanceChargeRequired)
            {
                return;
            }
            var financeCharge = GetPurchaseEventService().GetNewFinanceCharge();
            // Only the date part is kept; any time of day is dropped.
            financeCharge.DateOccurred = container.DateOccured.Date;
            financeCharge.AccountId = container.AccountId;
            financeCharge.Memo = container.Memo;
            financeCharge.CategoryId = container.CategoryId;
            financeCharge.CardId = container.PayBill.CardId;
            financeCharge.Properties.Add(container.CreatedByScreen.Key,container.CreatedByScreen.Value);
            financeCharge.Properties.Add(container.IsTaxInclusiveOnScreen.Key, container.IsTaxInclusiveOnScreen.Value);

            //default finance charge to have 1 line
            var financeChargeLine = GetPurchaseEventService().GetNewLine();
            financeChargeLine.Amount.Value = container.LineAmount;
            financeChargeLine.AccountId = container.LineAccountId;
            financeCharge.Lines.Add(financeChargeLine);

            // The tax code stays null when the line account is null or zero, the account is not
            // found, or the account has no tax code; SetTax then gets null.
            ITaxCode taxCode = null;
            if (financeChargeLine.AccountId != null)
            {
                if (financeChargeLine.AccountId.Value != 0)
                {
                    var account = GetAccountService().GetItemById(financeChargeLine.AccountId.Value);
                    if (account != null)
                    {
                        if (account.TaxCodeId != null)
                        {
                            taxCode = GetTaxCodeService().GetItemById(account.TaxCodeId.Value);
                        }
                    }
                }
            }
            //set tax options
            var lineNumber = financeCharge.Lines.IndexOf(financeChargeLine);
            // SetTax and InsertItem each return the event to use next, so financeCharge is
            // reassigned after each call.
            financeCharge = GetPurchaseEventService().SetTax(financeCharge, lineNumber, taxCode, container.LineAmount);

            financeCharge = GetPurchaseEventService().InsertItem(financeCharge);

            //Update pay bill event financeCharge purchase event id.
            var payBillToPurchaseEventLine = container.PayBill.Lines.OfType<IPayBillToPurchaseEventLine>().FirstOrDefault(x => x.PurchaseEventId.IsNew());
            if (payBillToPurchaseEventLine != null)
            {
                payBillToPurchaseEventLine.PurchaseEventId = financeCharge.Id;
            }

            // The pay bill takes its category from the saved finance charge.
            container.PayBill.CategoryId = financeCharge.CategoryId;
            container.FinanceCharge = financeCharge;
        }

        /// <summary>
        /// Each DiscountList entry has the source purchase or order id as Key and the register type
        /// as Value.Value; Value.Key is passed on to GetNewDiscount. Entries of any other type are
        /// skipped. Each inserted discount is added to the print list and gets a settlement linking
        /// it back to its source.
        /// </summary>
        protected void SaveDiscount(IPayBillContainer container)
        {
            if (container == null || container.DiscountList == null || !container.DiscountList.Any())
            {
                return;
            }
            foreach (var discountKeyValue in container.DiscountList)
            {
                var isOrder = discountKeyValue.Value.Value == PurchaseRegisterType.PurchaseOrder;
                IPurchaseEvent discount;
                if (discountKeyValue.Value.Value == PurchaseRegisterType.PurchaseEvent)
                {
                    var purchase = GetPurchaseEventService().GetItemById((int) discountKeyValue.Key);
                    discount = GetPurchaseEventService().GetNewDiscount(purchase, discountKeyValue.Value.Key);
                    discount.Memo = string.Format("{0}: Discounts on {1}", container.CardName, purchase.EventId);
                    discount.DateOccurred = container.DateOccured;
                }
                else if(discountKeyValue.Value.Value == PurchaseRegisterType.PurchaseOrder)
                {
                    var order = GetPurchaseOrderService().GetItemById((int) discountKeyValue.Key);
                    // When the order is not found, the memo's document id is left empty.
                    var purchaseDocId = (order != null ? order.EventId: "");
                    discount = GetPurchaseEventService().GetNewDiscount(order, discountKeyValue.Value.Key);
                    discount.Memo = string.Format("{0}: Discounts on {1}", container.CardName, purchaseDocId);
                    discount.DateOccurred = container.DateOccured;
                }
                else
                {
                    continue;
                }
                var discountEvent = GetPurchaseEventService().InsertItem(discount);

                // The print entry and settlement are made only when the insert returned an event.
                if (discountEvent != null)
                {
                    AddDiscountToPrintList(container, discountEvent);
                    GetSettlePurchaseReturnEventService().InsertItem(GetSettledDiscount(discountEvent, container, isOrder, (int) discountKeyValue.Key));
                }
            }
        }

        /// <summary>
        /// Builds the settlement event for one saved discount, copying its account, category, card,
        /// date and currency. It adds a single line that points back to the source order or
        /// purchase event.
        /// </summary>
        protected ISettlePurchaseReturnEvent GetSettledDiscount(IPurchaseEvent discountEvent, IPayBillContainer container, bool isOrder,int sourceId)
        {
            var result = GetSettlePurchaseReturnEventService().GetNewItem(discountEvent);
            result.AccountId = discountEvent.AccountId;
            var eventDocId = discountEvent.EventId;
            // When the discount has no document id yet, the container's TransactionsAutoIncrement
            // is used in the memo instead.
            if (string.IsNullOrEmpty(eventDocId))
            {
                eventDocId = container.TransactionsAutoIncrement;
            }
            result.Memo = string.Format("{0}: Debit from {1}", container.CardName, eventDocId);
            result.CategoryId = discountEvent.CategoryId;
            result.CardId = discountEvent.CardId;
            result.DateOccurred = discountEvent.DateOccurred;
            //pass discount foreign value to settlement
            result.ForeignCurrencyId = discountEvent.ForeignCurrencyId;
            result.ForeignCurrencyCode = discountEvent.ForeignCurrencyCode;
            result.CurrencyExchangeRate = discountEvent.CurrencyExchangeRate;
            
            result.Properties.Add(container.DiscountCreatedByScreen.Key,container.DiscountCreatedByScreen.Value);
            // Marks this settlement as coming from a discount.
            result.Properties.Add("IsDiscount", new PropertyObject(true));
            ISettlePurchaseReturnEventLineBase settlement;
            // The line kind follows isOrder, and the source id is set through the matching line
            // interface.
            if (isOrder)
            {
                settlement = GetSettlePurchaseReturnEventService().GetNewPurchaseOrderLine();
                ((ISettlePurchaseReturnToPurchaseOrderLine)settlement).PurchaseOrderId = sourceId;
            }
            else
            {
                settlement = GetSettlePurchaseReturnEventService().GetNewPurchaseEventLine();
                ((ISettlePurchaseReturnToPurchaseEventLine)settlement).PurchaseEventId = sourceId;
            }
            settlement.AccountId = discountEvent.AccountId;

            if (result.ForeignCurrencyId != null)
            {
                // Foreign amount = allocated − (amount + tax), all in the foreign currency. The
                // base amount is that divided by the exchange rate, rounded to 2 places away from
                // zero; for example, 100 at rate 0.8 gives 125.00. A missing rate divides by 1.
                settlement.AmountForeign = 
                (discountEvent.AllocatedAmountForeign - (discountEvent.AmountForeign + discountEvent.EffectiveTaxAmountForeign) );

                settlement.Amount.Value = decimal.Round((settlement.AmountForeign.GetValueOrDefault() / result.CurrencyExchangeRate.GetValueOrDefault(decimal.One)), 2, MidpointRounding.AwayFromZero);
            }
            else
            {
                // Same formula in base currency: for example, allocated 10, amount 40 and tax 4
                // give 10 − 44 = −34.
                settlement.Amount.Value = discountEvent.AllocatedAmount.Value - (discountEvent.Amount.Value + discountEvent.EffectiveTaxAmount.Value);
            }

            result.Lines.Add(settlement);
            return result;
        }

        /// <summary>
        /// Creates the print list on first use, then appends.
        /// </summary>
        private void AddDiscountToPrintList(IPayBillContainer container, IPurchaseEvent purchaseEvent)
        {
            if (container.DiscountPrintList == null)
            {
                container.DiscountPrintList = new List<IPurchaseEvent>();
            }
            container.DiscountPrintList.Add(purchaseEvent);
        }

        /// <summary>
        /// outContainer is the same instance passed in, so changes made to it while processing are
        /// visible through it.
        /// </summary>
        public bool ProcessContainerPayBill(IPayBillContainer container,
            out IEnumerable<IValidationResult> results,
            out IPayBillContainer outContainer)
        {
            var ret = ProcessContainer(container, out results);
            outContainer = container;
            return ret;
        }

        /// <summary>
        /// Same as the overload above, but without returning validation results.
        /// </summary>
        public void ProcessContainerPayBill(IPayBillContainer container, out IPayBillContainer outContainer)
        {
            ProcessContainer(container);
            outContainer = container;
        }

        /// <summary>
        /// Returns false for a new card id, and true when the card has no purchase returns to
        /// apply. Otherwise it returns true only when at least one settlement was saved and none
        /// failed.
        /// </summary>
        public bool AutoApplyToPurchaseDebit(int cardId, DateTime dateOccurred)
        {
            if (cardId.IsNew())
            {
                return false;
            }

            var purchaseService = GetPresentationPurchaseService();
            var purchaseReturnSummaries = purchaseService.GetPurchaseReturnsSummary(cardId).ToListWithCheck();

            var anyPurchaseReturnSummary = purchaseReturnSummaries.Any();
            if (!anyPurchaseReturnSummary)
            {
                return true;
            }

            var card = GetCardService().GetItemById(cardId);
            var purchaseEventService = GetPurchaseEventService();

            // Null means no settlement has been saved yet. If every return yields null, the result
            // is false and the transaction is not completed.
            bool? success = null;

            using (var ts = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
            using (var hdc = DataContextFactory.GetDataContext(CompanyFile.Connection, false, writeable: true))
            {
                // Select is lazy, so each settlement is built inside the transaction as the loop
                // reaches it, and null settlements are skipped.
                var settledPurchaseReturns = purchaseReturnSummaries
                    .Select(purchaseRegisterSummary =>
                        CreateSettlePurchaseReturnEvent(cardId, dateOccurred, purchaseRegisterSummary, purchaseEventService, purchaseService, card))
                    .Where(settleReturn => settleReturn != null);

                foreach (var settleReturn in settledPurchaseReturns)
                {
                    ISettlePurchaseReturnEvent updatedReturn;
                    // Any validation result counts as failure, warnings included. Once success is
                    // false it stays false, because GetValueOrDefault(true) only defaults while
                    // success is null.
                    if (UpdateServiceObject<ISAPISettlePurchaseReturnEventService, ISettlePurchaseReturnEvent>(settleReturn, out updatedReturn).Any())
                    {
                        success = false;
                    }
                    else if (updatedReturn != null)
                    {
                        success = success.GetValueOrDefault(true) && !updatedReturn.Id.IsNew();
                    }
                    else
                    {
                        success = false;
                    }

                    // Changes are submitted after each successful save, but only while no earlier
                    // settlement has failed.
                    if (success == true)
                    {
                        hdc.SubmitChanges();
                    }
                }
                // The transaction scope is completed only on overall success; otherwise it is
                // disposed without Complete.
                if (success.GetValueOrDefault())
                {
                    ts.Complete();
                }
            }

            return success.GetValueOrDefault();
        }

        /// <summary>
        /// Builds a settlement that applies one return's remaining credit to the card's open
        /// discount events, oldest first. Returns null when nothing could be applied.
        /// </summary>
        private ISettlePurchaseReturnEvent CreateSettlePurchaseReturnEvent(int cardId, DateTime dateOccurred, IPurchaseRegisterSummary purchaseRegisterSummary,
            ISAPIPurchaseEventService purchaseEventService,
            IPresentationPurchasesService purchaseService,
            ICard card)
        {
            var purchaseEvent = purchaseEventService.GetItemById(purchaseRegisterSummary.Id);
            var isForeign = purchaseEvent.ForeignCurrencyId != null;

            var settleReturn = GetSettlePurchaseReturnEventService().GetNewItem(purchaseEvent);
            settleReturn.DateOccurred = dateOccurred;
            settleReturn.AccountId = purchaseEvent.AccountId;
            settleReturn.CardId = cardId;
            // GetCardName gives an empty name for a null card, so the memo then starts with ":
            // Debit from".
            settleReturn.Memo = string.Format("{0}: Debit from {1}", GetCardName(card), purchaseEvent.EventId);
            settleReturn.ForeignCurrencyId = purchaseEvent.ForeignCurrencyId;
            settleReturn.ForeignCurrencyCode = purchaseEvent.ForeignCurrencyCode;
            settleReturn.CurrencyExchangeRate = purchaseEvent.CurrencyExchangeRate;
           
            // find open discounts for the same card
            var filteredDiscountOpenEvents = 
                (from discountEvent in purchaseService.GetPurchaseOpenDiscountEvents(cardId)
                 let discountLine = CreateNewPurchaseLine(discountEvent)
                 select discountLine).ToList();

            // get the remaining balance due value of the credit event, which was not covered by direct allocated returns
            var remainingCreditEventBalanceDue = -(purchaseEvent.Amount.Value + purchaseEvent.EffectiveTaxAmount.Value - purchaseEvent.PaidToDate.Value);
            var remainingCreditEventBalanceDueForeign = -(purchaseEvent.AmountForeign.GetValueOrDefault() + 
                                                            purchaseEvent.EffectiveTaxAmountForeign -
                                                                purchaseEvent.PaidToDateForeign);

            // The query is lazy and looks up each line's discount summary as the loop runs. It
            // keeps only purchase-event discounts and orders them by date, so older discounts are
            // filled first.
            var orderedDiscounts =
                from filteredDiscount in filteredDiscountOpenEvents
                let openDiscountEvent = purchaseService.GetPurchaseEventDiscountById(filteredDiscount.PurchaseEventId)
                where openDiscountEvent != null &&
                      openDiscountEvent.PurchaseType == PurchaseRegisterType.PurchaseEvent
                orderby openDiscountEvent.DateOccurred
                select openDiscountEvent;

            var isSettlementSuccess = false;
            foreach (var discountSummary in orderedDiscounts)
            {
                var discountSummaryId = discountSummary.Id;
                var line = filteredDiscountOpenEvents.FirstOrDefault(x => x.PurchaseEventId == discountSummaryId);
                if (line == null)
                {
                    continue;
                }

                if (isForeign)
                {
                    var openOriginalDiscountForeign = discountSummary.BalanceDueForeign;
                    // Greedy fill: a discount that fits takes its whole balance. For example,
                    // credit 80 against balances 50 and 40 gives 50 and then 30, leaving 0 for
                    // later discounts.
                    if (remainingCreditEventBalanceDueForeign >= openOriginalDiscountForeign)
                    {
                        remainingCreditEventBalanceDueForeign -= openOriginalDiscountForeign;
                        line.AmountForeign = openOriginalDiscountForeign;
                        // The base amount is derived from the foreign amount at the return's rate,
                        // rounded to 2 places away from zero.
                        line.Amount.Value = decimal.Round((line.AmountForeign.GetValueOrDefault() / settleReturn.CurrencyExchangeRate.GetValueOrDefault(decimal.One)), 2, MidpointRounding.AwayFromZero);
                    }
                    else // the credit has been exhausted, fill in the rest and we're done.
                    {
                        line.AmountForeign = remainingCreditEventBalanceDueForeign;
                        line.Amount.Value = decimal.Round((line.AmountForeign.GetValueOrDefault() / settleReturn.CurrencyExchangeRate.GetValueOrDefault(decimal.One)), 2, MidpointRounding.AwayFromZero);
                        remainingCreditEventBalanceDueForeign = 0;
                    }
                }
                else
                {
                    var openOriginalDiscount = discountSummary.BalanceDue;
                    if (remainingCreditEventBalanceDue >= openOriginalDiscount)
                    {
                        remainingCreditEventBalanceDue -= openOriginalDiscount;
                        line.Amount.Value = openOriginalDiscount; // there's still credit left, fill it completely.
                    }
                    else // the credit has been exhausted, fill in the rest and we're done.
                    {
                        line.Amount.Value = remainingCreditEventBalanceDue;
                        remainingCreditEventBalanceDue = 0;
                    }
                }

                // Set once any ordered discount with a matching line is reached, even when the
                // amount given to it is zero.
                isSettlementSuccess = true;
            }

            // Only lines with a non-zero amount go on the settlement. In foreign mode the foreign
            // amount is tested, so a null or zero foreign amount drops the line.
            filteredDiscountOpenEvents.Where(l => isForeign ? l.AmountForeign != null && l.AmountForeign != 0 : l.Amount.Value != decimal.Zero)
                .ForEach(l => settleReturn.Lines.Add(l));

            // The caller's Where filters out null, so a return with nothing to settle produces no
            // save.
            return isSettlementSuccess && settleReturn.Lines.Count != 0 ? settleReturn : null; // returns null if there are no lines in the settlement, as there was no amount to settle
        }

        /// <summary>
        /// Starts a line at the discount's full balance due, posted to the trade creditors account;
        /// the caller may then lower the amount.
        /// </summary>
        private ISettlePurchaseReturnToPurchaseEventLine CreateNewPurchaseLine(IPurchaseDiscountSummary purchaseDiscountSummary)
        {
            var discountLine = GetSettlePurchaseReturnEventService().GetNewPurchaseEventLine();
            discountLine.PurchaseEventId = purchaseDiscountSummary.Id;
            discountLine.AccountId = GetTradeCreditorsAccountId();
            discountLine.Amount.Value = purchaseDiscountSummary.BalanceDue;
            return discountLine;
        }

        /// <summary>
        /// An individual gets "Name, Name2" (for example Name "A" and Name2 "B" give "A, B"), or
        /// just Name when Name2 is empty. Anyone else gets CompanyName.
        /// </summary>
        private string GetCardName(ICard card)
        {
            if (card == null)
            {
                return string.Empty;
            }
            if (card.IsIndividual)
            {
                return string.IsNullOrEmpty(card.Name2) ? card.Name : (card.Name + ", " + card.Name2);
            }
            return card.CompanyName;
        }

        /// <summary>
        /// Returns 0 when there is no default trade creditors account or it has no account id.
        /// </summary>
        private int GetTradeCreditorsAccountId()
        {
            var defaultTradeCreditorsAccount = DefaultAccountSettingsService().GetDefaultAccount(DefaultAccountSettingType.TradeCreditorsAccount);
            if (defaultTradeCreditorsAccount != null)
            {
                return defaultTradeCreditorsAccount.AccountId.GetValueOrDefault();
            }
            return 0;
        }
        
        #endregion
    }
}
