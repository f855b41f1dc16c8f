/*
 * Builds and saves the container behind a sale event: the sale plus its lookup lists, line
 * activities, default accounts, payment method and details, merchant fee data and time-billing
 * costs. Loading methods fill it from an existing or reversed sale, a template action, a sales
 * order, a quote or a blank new sale. Saving runs through PerformProcessing, which has three
 * routes: in template-edit mode it writes to the source template; for new, simple sales it
 * validates and hands off to a separately executed process through RunNewStack; otherwise it
 * validates and updates the sale in the session. Back-ordered quantities then become a sale order,
 * and an amount paid today becomes a receive-payment event. The saved ids are kept in instance
 * fields so the internal ProcessContainer overload can return them after processing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using VALNEVIK.Huxley.Utilities.Context;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.EventTemplates;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.API.Services.TimeBilling;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.ApplicationServices.Extensions;
using VALNEVIK.Huxley.ApplicationServices.ImportExport;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;
using VALNEVIK.Huxley.BusinessLayer;
using VALNEVIK.Huxley.BusinessLayer.Core;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Utilities;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Services;
using VALNEVIK.Huxley.Services.Accounting.EventManagement;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.Entities;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.EntityServices.RecurringTransaction;
using VALNEVIK.Huxley.Services.API.Events;
using VALNEVIK.Huxley.Services.API.TimeBilling.Services;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.General;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(ISaleEventContainerService))]
    [EndpointContract(typeof (ISaleEventContainerService))]
    public class SaleEventContainerService : ObjectContainerBusinessServiceBase<SaleEventContainer,ISaleEventContainer>,ISaleEventContainerService
    {
        /// <summary>
        /// Results of the last PerformProcessing run, written only after its final SubmitChanges
        /// and read back by the internal ProcessContainer overload; a run that returns early on
        /// failed validation leaves the earlier values in place.
        /// </summary>
        private int _savedSaleId;
        private Guid _savedSaleUId;
        private int _savedCardId;
        private string _savedEventId;
        /// <summary>
        /// Names of the user properties that SetFormSubCategories copies into the container's
        /// UserPropertyString dictionary, keyed by these same names.
        /// </summary>
        private const string UserPropertyInvItem = "INV_Item";
        private const string UserPropertyInvService = "INV_Service";
        private const string UserPropertyInvProfessional = "INV_Professional";
        private const string UserPropertyInvTimeBilling = "INV_TimeBilling";

        public SaleEventContainerService(ICompanyFile cf):base(cf)
        {
        }
       
        /// <summary>
        /// Loads everything the sale form needs besides the event itself: default accounts,
        /// preferences, settings, each lookup and reference list, the multi-location flag and the
        /// form sub-category strings.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<SaleEventContainer> composite)
        {
            base.SetupCompositeObject(composite);
            SetDefaultAccounts(composite);
            SetCompanyPreferences(composite);
            SetCompanySettings(composite);
            SetLookupValues(composite, SetType.States);
            SetLookupValues(composite, SetType.CustomLists1);
            SetLookupValues(composite, SetType.CustomLists2);
            SetLookupValues(composite, SetType.CustomLists3);
            SetLookupValues(composite, SetType.CustomLists4);
            SetLookupValues(composite, SetType.CustomLists5);
            SetLookupValues(composite, SetType.SaleLayoutFlags);
            SetLookupValues(composite, SetType.CardStatus);
            SetLookupValues(composite, SetType.PaymentNumberType);
            SetLookupValues(composite, SetType.PaymentMethod);
            SetLookupValues(composite, SetType.PaymentMethodType);
            SetLookupValues(composite, SetType.ActivityRate);
            SetLookupValues(composite, SetType.CostOfSalesDisplaySetting);
            SetLookupValues(composite, SetType.BankTransactionMatchSetting);
            SetLookupValues(composite, SetType.BankCodingSetting);
            SetLookupValues(composite, SetType.BankCodingType);
            SetLookupValues(composite, SetType.ShippingMethod);
            SetLookupValues(composite, SetType.MerchantFeeType);
            SetLookupValues(composite, SetType.InvoiceDelivery);
            SetReferenceValues(composite, SetType.Category);
            SetReferenceValues(composite, SetType.SaleContact);
            SetReferenceValues(composite, SetType.SupplierContact);
            ((SaleContainer)composite.ObjectContainer).IsMultiLocationExists = (CompanyFile.ProductProfile.ProductCode ==
                ProductCode.ARLockbox) && CreateService<IPresentationLocationService>().IsMultiLocation();
            ((SaleContainer)composite.ObjectContainer).UserPropertyString = new Dictionary<string, string>();
            SetFormSubCategories(((SaleContainer)composite.ObjectContainer).UserPropertyString);
        }

        /// <summary>
        /// Adds an entry only for those of the four user properties that exist, so a missing
        /// property leaves its key out of the dictionary rather than storing null.
        /// </summary>
        private void SetFormSubCategories(IDictionary<string,string> dict)
        {
          var userPropertyService = CreateService<IUserPropertyService>();
          var invItem = (IUserPropertyString)userPropertyService.GetPropertyByName(UserPropertyInvItem);
          if (invItem != null) dict.Add(UserPropertyInvItem,invItem.Value);
          invItem = (IUserPropertyString)userPropertyService.GetPropertyByName(UserPropertyInvService);
          if (invItem != null) dict.Add(UserPropertyInvService, invItem.Value);
          invItem = (IUserPropertyString)userPropertyService.GetPropertyByName(UserPropertyInvProfessional);
          if (invItem != null) dict.Add(UserPropertyInvProfessional, invItem.Value);
          invItem = (IUserPropertyString)userPropertyService.GetPropertyByName(UserPropertyInvTimeBilling);
          if (invItem != null) dict.Add(UserPropertyInvTimeBilling, invItem.Value);
        }

        /// <summary>
        /// Returns null when no composite or no container can be built; returns the composite with
        /// a null SaleEvent when the id matches no sale. Otherwise it fills the selected card, the
        /// editability flag, line activities, the sales default account, the back-ordered sales
        /// orders and the transaction source and merchant fee. When isReversal is set, all of these
        /// are worked out from the reversal rather than from the stored sale.
        /// </summary>
        internal ICompositeObject<ISaleEventContainer> GetSaleEventContainerById(
            IEnumerable<IObjectSetVersion> objectSetVersions, int id, bool isReversal)
        {
            var compositeObject = GetCompositeObject(objectSetVersions);
            if (compositeObject == null)
                return null;

            var container = compositeObject.ObjectContainer;
            if (container == null)
                return null;

            var saleEventService = GetSaleEventService();
            var customEmailContentService = GetCustomEmailContentService();
            container.SaleEvent = saleEventService.GetItemById(id);
            // The custom email content is looked up by id before the null check, so it is set even
            // when no sale event is found.
            container.CustomEmailContent = customEmailContentService.GetCustomEmailContent(EmailType.Sale, id);
            if (container.SaleEvent == null)
                return compositeObject;

            if (isReversal)
                container.SaleEvent = saleEventService.GetReversal(container.SaleEvent);
            if (container.SaleEvent.CardId != null)
                container.SelectedCardId = container.SaleEvent.CardId;
            container.IsFinancialEditable = ((ISAPISaleEvent)container.SaleEvent).IsFinanciallyEditable;
            GetSaleEventLineObjects(container, id);
            GetDefaultAccountForContainer(container);
            container.SaleOrdersByBackOrder = GetSaleOrderService().GetSaleOrdersByBackOrderSaleEventId(id);
            GetTransactionSourceAndMerchantFeeIdForEvent(container.SaleEvent, id);
            return compositeObject;


        }

        /// <summary>
        /// Works out where the money for the event came from. A sale connected to another business
        /// event takes its source from its last refund. A closed sale with no connection takes it
        /// from its last receive payment. When that source is Merchant, the first linked cash
        /// payment whose amount plus tax is above zero supplies the merchant fee id and amount; for
        /// example an amount of 2.00 with 0.20 tax gives a fee of 2.20. An open, unconnected sale
        /// is left unchanged.
        /// </summary>
        private void GetTransactionSourceAndMerchantFeeIdForEvent(ISaleEvent saleEvent, int saleEventId)
        {
            var createdFromId = saleEvent.ConnectedBusinessEventId;
            if (createdFromId.HasValue)
            {
                var refundService = CreateService<IPayRefundEventService>();
                var refunds = refundService.GetRefundsBySaleEventId(saleEvent.Id);
                var refund = refunds?.LastOrDefault();
                if (refund != null)
                {
                    saleEvent.TransactionSource = refund.RefundSource;
                    if (TransactionSourceOption.Merchant.Equals(saleEvent.TransactionSource))
                    {
                        var cashPaymentEvents = refundService.GetCashPaymentEventsByRefundIds(new[] { refund.Id });
                        var cashPaymentEvent = cashPaymentEvents?.FirstOrDefault(
                            item => item.Amount.Value + item.EffectiveTaxAmount.Value > 0);
                        saleEvent.MerchantFeeId = cashPaymentEvent?.Id;
                        saleEvent.MerchantFeeAmount = cashPaymentEvent?.Amount + cashPaymentEvent?.EffectiveTaxAmount;
                    }
                }
            }
            else if(!saleEvent.IsOpen)
            {
                var receivePaymentService = CreateService<IReceivePaymentEventService>();
                var receivePayments = receivePaymentService.GetPaymentsBySaleEventId(saleEventId);
                var receivePayment = receivePayments?.LastOrDefault();
                if (receivePayment != null)
                {
                    saleEvent.TransactionSource = receivePayment.PaymentSource;
                    if (TransactionSourceOption.Merchant.Equals(saleEvent.TransactionSource))
                    {
                        var cashPaymentEvents =
                            receivePaymentService.GetCashPaymentEventsByPaymentIds(new[] {receivePayment.Id});
                        var cashPaymentEvent = cashPaymentEvents?.FirstOrDefault(
                            item => item.Amount.Value + item.EffectiveTaxAmount.Value > 0);
                        saleEvent.MerchantFeeId = cashPaymentEvent?.Id;
                        saleEvent.MerchantFeeAmount = cashPaymentEvent?.Amount + cashPaymentEvent?.EffectiveTaxAmount;
                    }
                }
            }
                        
        }

        /// <summary>
        /// SingleOrDefault expects at most one SaleSales default setting and throws if there are
        /// more; when the setting is missing or has no account, SaleEventAccount is left as it was.
        /// </summary>
        private void GetDefaultAccountForContainer(ISaleEventContainer container)
        {
            var defaultAccount = GetDefaultAccounts().SingleOrDefault(a => a.SettingType == DefaultAccountSettingType.SaleSales);
            if (defaultAccount != null)
            {
                if (defaultAccount.AccountId != null)
                {
                    var accountService = CreateService<IAccountService>();
                    container.SaleEventAccount = accountService.GetItemById((int)defaultAccount.AccountId);
                }
            }

        }

        /// <summary>
        /// Takes the path from action id to template id to a new event without loading the action
        /// itself; the template comes back through the out parameter, and null is returned when the
        /// template is not found.
        /// </summary>
        private ISaleEvent GetSaleEventFromTemplateByActionId(int actionId, out ISaleEventTemplate saleEventTemplate)
        {
            var service = CreateService<ISAPICreateFromTemplateActionService>();
            var templateId = service.GetTemplateIdById(actionId);
            return GetSaleEventFromTemplateByTemplateId(templateId, out saleEventTemplate);
        }

        /// <summary>
        /// Also returns the action, so the caller can read its custom-number options; a missing
        /// action gives null for the event, the action and the template.
        /// </summary>
        private ISaleEvent GetSaleEventFromTemplateByActionId(int actionId, out ICreateFromTemplateAction action, out ISaleEventTemplate saleEventTemplate)
        {
            var service = CreateService<ISAPICreateFromTemplateActionService>();
            action = service.GetItemById(actionId);
            saleEventTemplate = null;
            if (action == null)
                return null;
            return GetSaleEventFromTemplateByTemplateId(action.TemplateId, out saleEventTemplate);
        }

        /// <summary>
        /// The template is returned even when it is later used only for its id; the event is a
        /// fresh one built from the template by the template service.
        /// </summary>
        private ISaleEvent GetSaleEventFromTemplateByTemplateId(int templateId, out ISaleEventTemplate saleEventTemplate)
        {
            var service = CreateService<ISaleEventTemplateService>();
            saleEventTemplate = service.GetItemById(templateId);
            if (saleEventTemplate == null)
                return null;

            return service.CreateEventFromTemplate(saleEventTemplate);
        }

        /// <summary>
        /// Loads a template-based event for viewing or editing the template. Unlike the new-sale
        /// path it keeps the generated EventId, checks whether the event's journal has reconciled
        /// lines, and takes line activities from the template's lines.
        /// </summary>
        internal ICompositeObject<ISaleEventContainer> GetSaleEventContainerFromTemplateByActionId(IEnumerable<IObjectSetVersion> objectSetVersions, int actionId)
        {
            var compositeObject = GetCompositeObject(objectSetVersions);
            if (compositeObject == null)
                return null;

            var container = compositeObject.ObjectContainer;
            if (container == null)
                return null;

            ISaleEventTemplate saleEventTemplate;
            container.SaleEvent = GetSaleEventFromTemplateByActionId(actionId, out saleEventTemplate);
            container.SaleEventTemplate = saleEventTemplate;
            if (container.SaleEvent == null)
                return compositeObject;

            if (container.SaleEvent.CardId != null)
                container.SelectedCardId = container.SaleEvent.CardId;
            container.IsFinancialEditable = ((ISAPISaleEvent)container.SaleEvent).IsFinanciallyEditable;
            var presentationService = CreateService<IPresentationService>();
            container.IsSaleEventReconciled = presentationService.JournalTransactionHasReconciledLineItemByBusinessEventId(container.SaleEvent.Id);
            GetSaleEventTemplateLineObjects(container, saleEventTemplate.Id);
            return compositeObject;
        }

        private void GetSaleEventTemplateLineObjects(ISaleEventContainer container, int templateId)
        {
            var service = CreateService<ISAPISaleEventTemplateService>();
            var results = service.GetSaleEventLines(templateId);
            SetContainerLineObjects(container, results);
        }

        private void GetSaleEventLineObjects(ISaleEventContainer container, int saleEventId)
        {
            var service = CreateService<ISAPISaleEventService>();
            var results = service.GetSaleEventLines(saleEventId);
            SetContainerLineObjects(container, results);
        }

        private void GetSaleOrderLineObjects(ISaleEventContainer container, int saleOrderId)
        {
            var service = CreateService<ISAPISaleOrderService>();
            var results = service.GetSaleOrderLines(saleOrderId);
            SetContainerLineObjects(container, results);
        }

        private void GetSaleQuoteLineObjects(ISaleEventContainer container, int saleQuoteId)
        {
            var service = CreateService<ISAPISaleQuoteService>();
            var results = service.GetSaleQuoteLines(saleQuoteId);
            SetContainerLineObjects(container, results);
        }

        /// <summary>
        /// A null result leaves LineActivities untouched; otherwise it becomes the list of non-null
        /// activities, in line order, with repeats kept.
        /// </summary>
        private void SetContainerLineObjects(ISaleEventContainer container, IEnumerable<ISAPISaleLineProjection> results)
        {
            if (results == null)
                return;

            container.LineActivities =
                results.Where(i => i.Activity != null).Select(i => i.Activity).ToList();
        }

        /// <summary>
        /// Creates a new-sale container according to LoadingAction: from a template action, from a
        /// sales order or quote (taken from the parameters or else loaded by SaleId), or blank.
        /// Common steps follow when an event exists: the selected card (with the parameters' CardId
        /// winning over the event's), next event numbers, payment method, time-billing costs,
        /// default bank and undeposited-funds accounts, editability and slip-based activity rates.
        /// </summary>
        internal ICompositeObject<ISaleEventContainer> GetCompositeObjectNewSaleEventContainer(
            IEnumerable<IObjectSetVersion> objectSetVersions, ISaleEventResetParameters resetParameters)
        {
            var compositeObject = GetCompositeObjectNewContainer(objectSetVersions);
            var container = compositeObject.ObjectContainer;
            

            var saleEventService = GetSaleEventService();
            ICreateFromTemplateAction action = null;
            if (resetParameters.LoadingAction == SaleEventContainerLoadingAction.ConvertFromTemplate)
            {
                ISaleEventTemplate saleEventTemplate;
                container.SaleEvent = GetSaleEventFromTemplateByActionId(
                    resetParameters.ActionId, out action, out saleEventTemplate); 
                if (container.SaleEvent != null)
                {
                    // The template's event number is cleared so the new sale takes a fresh number,
                    // unless the action's custom number is applied further down.
                    container.SaleEvent.EventId = null;
                    GetSaleEventTemplateLineObjects(container, saleEventTemplate.Id);
                    // A null SaveChanges on the template counts as false, so the template is not
                    // updated when the sale is saved.
                    container.UpdateTemplateOnSave = saleEventTemplate.SaveChanges ?? false;
                }
            }
            else if (resetParameters.LoadingAction == SaleEventContainerLoadingAction.ConvertFromSalesOrder)
            {
                var saleOrder = resetParameters.SaleOrder ?? GetSaleOrderService().GetItemById(resetParameters.SaleId);
                if (saleOrder != null)
                {
                    container.SaleEvent = saleEventService.GetSaleEvent(saleOrder);
                    container.ConvertedSaleOrder = saleOrder;
                    GetSaleOrderLineObjects(container, saleOrder.Id);
                    // Foreign-currency orders also need the local total already paid toward the
                    // order, any migrated gain or loss, and the total of the order's discount
                    // lines.
                    if (saleOrder.ForeignCurrencyId != null)
                    {
                        var migratedGainLoss = PresentationSalesService.GetTotalPaymentTowardsOrderInLocalWithOptionalMigratedGainLoss(saleOrder.Id);
                        container.TotalPaymentTowardsOrderInLocal = migratedGainLoss.Amount;
                        container.MigratedGainLoss = migratedGainLoss.MigratedGainLoss;
                        container.DiscountLinesTotal = PresentationSalesService.GetDiscountOrderTotal(saleOrder.Id);
                    }
                }
            }
            else if (resetParameters.LoadingAction == SaleEventContainerLoadingAction.ConvertFromQuote)
            {
                var saleQuote = resetParameters.SaleQuote ?? GetSaleQuoteService().GetItemById(resetParameters.SaleId);
                if (saleQuote != null)
                {
                    container.SaleEvent = saleEventService.GetSaleEvent(saleQuote);
                    container.ConvertedSaleQuote = saleQuote;
                    GetSaleQuoteLineObjects(container, saleQuote.Id);
                }
            }
            else
            {
                container.SaleEvent = saleEventService.GetNewItem();
                container.SaleEvent.EventId = null;
            }

            // A template, order or quote that could not be found leaves SaleEvent null, and the
            // composite is returned with nothing else filled in.
            if (container.SaleEvent == null)
                return compositeObject;

            var saleEventCardId = resetParameters.CardId ?? container.SaleEvent.CardId;

            if (saleEventCardId != null)
                container.SelectedCardId = saleEventCardId;

            // With a custom number, that number becomes the event id and both suggested next
            // numbers; otherwise the service supplies the next regular and miscellaneous numbers.
            if (action != null && action.UseCustomNumber)
            {
                container.SaleEvent.EventId = action.CustomNumber;
                container.NextSaleEventId = action.CustomNumber;
                container.NextMiscSaleEventId = action.CustomNumber;
            }
            else
            {
                container.NextSaleEventId = saleEventService.GetNextEventId();
                container.NextMiscSaleEventId = saleEventService.GetNextMiscEventId();
            }


            GetCardPaymentForContainer(container, resetParameters.LastPaymentMethodId, resetParameters.DefaultPaymentMethodId);
            // Template conversions skip the cost step; for blank sales it runs but does nothing,
            // because only order and quote conversions give it a slip transaction id.
            if (resetParameters.LoadingAction != SaleEventContainerLoadingAction.ConvertFromTemplate)
                GetCostsForTimeBilling(container, resetParameters.LoadingAction);

            // Default bank and undeposited-funds accounts are only looked up when the caller has
            // not supplied a bank account.
            if (resetParameters.BankAccountId.IsNew())
            {
                var bankAccounts =
                    PresentationLookupService.GetDetailAccountLookupsBySubAccountTypes(new[]
                    {SubAccountType.Bank, SubAccountType.Card});

                // Looks up the default account of the given setting type among the bank and card
                // detail accounts, skipping header accounts; returns null when the setting is
                // missing, has no account, or its account is not in that list.
                Func<DefaultAccountSettingType, IAccountLookup> getAccountLookup = (aType) =>
                {
                    var accountSetting = DefaultAccountSettingsService.GetDefaultAccount(aType);
                    if (accountSetting == null || !accountSetting.AccountId.HasValue)
                        return null;

                    return
                        bankAccounts.FirstOrDefault(x => (!x.IsHeader && x.Id == accountSetting.AccountId.Value));
                };

                container.BankAccount = getAccountLookup(DefaultAccountSettingType.PaymentsBankAccount);
                container.UnDepositedFundAccount = getAccountLookup(DefaultAccountSettingType.UndepositedFundsAccountSet);

            }

            // Uses a type test here, unlike the loading paths above, which cast directly.
            if (container.SaleEvent is ISAPISaleEvent)
                container.IsFinancialEditable = ((ISAPISaleEvent)container.SaleEvent).IsFinanciallyEditable;

            if (resetParameters.ActivitySlipTransaction != null)
            {
                GetSlipTransactionsLineFieldsForContainer((SaleEventContainer)container,
                    resetParameters.ActivitySlipTransaction, container.SelectedCardId);
            }

            return compositeObject;
        }



        /// <summary>
        /// Created on first use and then reused for the life of this service instance.
        /// </summary>
        private ISAPIActivitySlipService _activitySlipService;
        private ISAPIActivitySlipService ActivitySlipService
        {
            get { return _activitySlipService ?? (_activitySlipService = CreateService<ISAPIActivitySlipService>()); }
        }

        /// <summary>
        /// Fills the container's activity-to-rate map and slip-to-cost map from the slips of the
        /// given slip transaction, inside a summary data session that is disposed at the end.
        /// </summary>
        private void GetSlipTransactionsLineFieldsForContainer(SaleEventContainer container, IActivitySlipTransaction slipTransaction, int? saleEventCardId)
        {
            using (var uow = ((ISAPICompanyFile)CompanyFile).GetSummaryDataSession(true))
            {
                var saleEventSlipLineProjections = ActivitySlipService.GetSaleEventSlipTransactionLineProjection(uow, slipTransaction.Lines.Select(s => s.ActivitySlipId)).ToList();

                //By Default we don't set the customer rates
                decimal? customerBillingRate = null;

                //We only set the Customer rates if required by the Activity
                if (saleEventSlipLineProjections.Any(s => s.Activity.ActivityRateType == ActivityRateSource.Customer))
                {
                    // The customer's billing rate is fetched at most once, and only when at least
                    // one activity bills at the customer rate.
                    customerBillingRate = GetCustomerBillingRate(saleEventCardId);
                }

                container.Activities = saleEventSlipLineProjections
                    .Select(s => new
                    {
                        Act = s.Activity,
                        //If the Activity uses the Customers rate we set the Customers rate otherwise we simply echo back the Activities Default Rate
                        DefaultRate = s.Activity.ActivityRateType == ActivityRateSource.Customer ? customerBillingRate : s.Activity.Rate
                    }).Distinct().ToDictionary(a => a.Act, d => d.DefaultRate);

                // Keyed by slip id, each mapping to that slip's cost per hour; Distinct removes
                // repeated slip and cost pairs first.
                container.CostPerHourBySlipId = saleEventSlipLineProjections.Select(s=> new {s.SlipId, s.CostPerHour}).Distinct().ToDictionary(a=> a.SlipId, c=> c.CostPerHour);
            }
        }

        /// <summary>
        /// Returns null when no card is given or the card has no selling details summary, so the
        /// caller treats the rate as unset rather than zero.
        /// </summary>
        private decimal? GetCustomerBillingRate(int? saleEventCardId)
        {
            if (saleEventCardId != null)
            {
                var customerSellingDetails = CreateService<IPresentationCardFileService>().GetCustomerSellingDetailsSummary(saleEventCardId.Value);

                if (customerSellingDetails != null)
                    return customerSellingDetails.BillingRate;
            }

            return null;
        }

        /// <summary>
        /// A selected customer whose stored payment details carry a set payment method provides
        /// both the method id and the details. Otherwise the method comes from GetPaymentMethodId
        /// and a fresh payment details object is created with that method id.
        /// </summary>
        private void GetCardPaymentForContainer(ISaleEventContainer container, int lastPaymentMethodId, int sessionDefaultPaymentMethodId)
        {
            if (container.SelectedCardId != null)
            {
                var cardService = CreateService<ISAPICardService>();
                var card = cardService.GetItemById((int)container.SelectedCardId) as ICustomer;
                if (card != null && card.PaymentDetails != null && !card.PaymentDetails.PaymentMethodId.IsNew())
                {
                    container.PaymentMethodId = card.PaymentDetails.PaymentMethodId;
                    container.PaymentDetails = card.PaymentDetails;
                    return;
                }
            }

            container.PaymentMethodId = GetPaymentMethodId(lastPaymentMethodId,
                sessionDefaultPaymentMethodId);
            var paymentService = CreateService<IReceivePaymentEventService>();
            container.PaymentDetails = paymentService.GetNewPaymentDetails();
            container.PaymentDetails.PaymentMethodId = container.PaymentMethodId;

        }

        /// <summary>
        /// Picks the payment method in this order: the last one used if it still exists, then the
        /// session default, then the first Cash method, then the first method of any type. It
        /// returns 0 when the lookup list is null or empty. For example, with methods 3 (Cash) and
        /// 7, last 9 and default 7, the result is 7.
        /// </summary>
        private int GetPaymentMethodId(int lastPaymentMethodId, int sessionDefaultPaymentMethodId)
        {
            var paymentMethods = CreateService<IPresentationLookupService>().GetAllPaymentMethodLookups();
            if (paymentMethods == null)
                return 0;

            //if last payment same as lastPaymentMethodId
            if (paymentMethods.Any(m => m.Id == lastPaymentMethodId))
                return lastPaymentMethodId;

            //if last payment same as sessionDefaultPaymentMethodId
            if (paymentMethods.Any(m => m.Id == sessionDefaultPaymentMethodId))
                return sessionDefaultPaymentMethodId;

            var cashPaymentMethod = paymentMethods.FirstOrDefault(m => m.Type == PaymentType.Cash) ??
                                    paymentMethods.FirstOrDefault();

            return cashPaymentMethod != null ? cashPaymentMethod.Id : 0;
        }

        private IIntSaleEventService GetSaleEventService()
        {
            return CreateService<IIntSaleEventService>();
        }

        private ICustomEmailContentService GetCustomEmailContentService()
        {
            return CreateService<ICustomEmailContentService>();
        }

        private ISaleOrderService GetSaleOrderService()
        {
            return CreateService<ISaleOrderService>();
        }

        private ISaleQuoteService GetSaleQuoteService()
        {
            return CreateService<ISaleQuoteService>();
        }

        private IActivitySlipService GetActivitySlipService()
        {
            return CreateService<IActivitySlipService>();
        }

        private IActivitySlipTransactionService GetActivitySlipTransactionService()
        {
            return CreateService<IActivitySlipTransactionService>();
        }

        /// <summary>
        /// Unlike the cached properties below, this one and InventoryTransactionService ask
        /// CreateService again on every access.
        /// </summary>
        private IInventoryPoolService InventoryPoolService
        {
            get
            {
                return CreateService<IInventoryPoolService>();
            }
        }

        private IInventoryTransactionService InventoryTransactionService
        {
            get
            {
                return CreateService<IInventoryTransactionService>();
            }
        }

        /// <summary>
        /// The next four services are created on first use and reused for the life of this service
        /// instance.
        /// </summary>
        private IPresentationSalesService _presentationSalesService;

        private IPresentationSalesService PresentationSalesService
        {
            get { return _presentationSalesService ?? (_presentationSalesService = CreateService<IPresentationSalesService>()); }
        }

        private IPresentationLookupService _presentationLookupService;

        private IPresentationLookupService PresentationLookupService
        {
            get { return _presentationLookupService ?? (_presentationLookupService = CreateService<IPresentationLookupService>()); }
        }

        private IDefaultAccountSettingsService _defaultAccountSettingsService;

        private IDefaultAccountSettingsService DefaultAccountSettingsService
        {
            get { return _defaultAccountSettingsService ?? (_defaultAccountSettingsService = CreateService<IDefaultAccountSettingsService>()); }
        }

        private IItemService _itemService;

        private IItemService ItemService
        {
            get { return _itemService ?? (_itemService = CreateService<IItemService>()); }
        }

        private IEnumerable<IDefaultAccountSetting> GetDefaultAccounts()
        {
            // ToList materialises the settings, so callers can enumerate them more than once
            // without asking the service again.
            return DefaultAccountSettingsService.GetDefaultAccounts().ToList();
        }

        /// <summary>
        /// Sets CostOfSales on time-billing lines of a sale converted from an order or quote that
        /// has a slip transaction. Event lines and slip lines are both taken in Id order, and the
        /// counter moves to the next slip line only when the activities match. For example, event
        /// lines A, B with slip lines B, C give A a cost of 0 and B its provider's hourly cost.
        /// Cost is hours times that rate, so 2.5 units at 40 gives 100.
        /// </summary>
        protected void GetCostsForTimeBilling(ISaleEventContainer container, SaleEventContainerLoadingAction loadAction)
        {
            var saleEvent = container.SaleEvent;
            int? activitySlipTransactionId = null;
            if (loadAction == SaleEventContainerLoadingAction.ConvertFromSalesOrder)
                activitySlipTransactionId = container.ConvertedSaleOrder.ActivitySlipTransactionId;
            else if (loadAction == SaleEventContainerLoadingAction.ConvertFromQuote)
                activitySlipTransactionId = container.ConvertedSaleQuote.ActivitySlipTransactionId;

            if (activitySlipTransactionId != null)
            {

                var activitySlipTransaction = GetActivitySlipTransactionService().GetItemById((int)activitySlipTransactionId);
                var counter = 0;
                IActivitySlipService activitySlipService = GetActivitySlipService();
                foreach (var line in saleEvent.Lines.OfType<ISaleEventTimeBillingLine>().OrderBy(x => x.Id))
                {
                    var costPerHour = 0.0m;
                    // Skip(counter) takes the next slip line not yet paired with an event line;
                    // once the slip lines run out, the remaining event lines get zero cost.
                    var activitySlipLine = activitySlipTransaction.Lines.OrderBy(l => l.Id).Skip(counter).FirstOrDefault();
                    if (activitySlipLine != null)
                    {
                        var activitySlip = activitySlipService.GetItemById(activitySlipLine.ActivitySlipId);
                        if (activitySlip.ActivityId == line.ActivityId)//make sure its the same line not all billing against different activities
                        {
                            costPerHour = activitySlipService.GetCostPerHourByCardId(activitySlip.ProviderCardId);
                            counter++;
                        }
                    }
                    
                    line.CostOfSales = (line.UnitCount * costPerHour);
                }
            }
        }

        /// <summary>
        /// Rejects a container with no sale event, and raises a data-changed conflict when a saved
        /// event property of an existing sale has since been removed from the database.
        /// </summary>
        protected override void PreValidateContainer(ISaleEventContainer container)
        {
            if (container.SaleEvent == null)
                throw new ArgumentException("You must provide an saleevent to process", "container");

            if (IsAnyExistingEventPropertyDeletedInDb(container.SaleEvent))
                throw new HuxleyDataChangedConflictException();
        }

        /// <summary>
        /// Runs the base processing and, on success, copies the saved-id fields that
        /// PerformProcessing writes after its final SubmitChanges. On failure the outputs are 0,
        /// Guid.Empty, 0 and an empty string.
        /// </summary>
        internal bool ProcessContainer(ISaleEventContainer container, IDataContext session,
            IValidationContext context, bool ignoreWarnings, out IEnumerable<IValidationResult> results, out int savedSaleId, out Guid savedSaleUId, out int savedCardId, out string savedEventId)
        {
            if (ProcessContainer(container, ignoreWarnings, out results, session, context))
            {
                savedSaleId = _savedSaleId;
                savedSaleUId = _savedSaleUId;
                savedCardId = _savedCardId;
                savedEventId = _savedEventId;

                return true;
            }
            savedSaleId = 0;
            savedSaleUId = Guid.Empty;
            savedCardId = 0;
            savedEventId = "";
            return false;
        }

        /// <summary>
        /// Saves the container in a fixed order. Template-edit mode applies back orders to the
        /// template lines and then writes the template. Otherwise fully back-ordered lines are
        /// dropped, the sale is saved through the new stack or the session, its ids are recorded,
        /// back orders become a sale order and any payment made today is recorded. Each route stops
        /// and returns the results as soon as validation fails, before the final SubmitChanges.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context,
            ISaleEventContainer container, bool ignoreWarnings)
        {
            ISaleEvent saveObject = container.SaleEvent;
            if (saveObject == null) return Enumerable.Empty<IValidationResult>();

            var savedSaleId = 0;
            var savedSaleUId = Guid.Empty;
            var cardId = 0;
            var eventId = "";
            IEnumerable<IValidationResult> results;
            var checkVal = CreateValidationStrategy(ignoreWarnings);
            if (container.IsInEditTemplateMode)
            {
                UpdateTemplateSalesBackOrder(session, container);
                ISaleEventTemplate template;
                results = UpdateTemplateObjects(session, context, saveObject, ignoreWarnings, out template).ToList();
                if (checkVal.Failed(results))
                    return results;
                // In template mode the recorded id is the template's id and the card is the
                // template's card, with 0 for no card.
                savedSaleId = template.Id;
                cardId = template.CardId ?? 0;

            }
            else
            {
                // Lines with a back-ordered quantity but nothing sold now are removed from the
                // sale; their quantities still reach the back order through the container's
                // ItemLines in UpdateSalesBackOrder.
                saveObject.Lines.RemoveItems(l => l is ISaleEventItemLine &&
                                                  ((ISaleEventItemLine)l).UnitBackOrder > 0 &&
                                                  ((ISaleEventItemLine)l).UnitCount == 0);

                if (CanRunNewStack(container))
                {
                    // The sale is replaced by a clone, and every later step in this branch works
                    // on that clone, which is also the object PatchSaleEvent writes the returned
                    // ids onto.
                    container.SaleEvent = (ISaleEvent)((ISAPISaleEvent)container.SaleEvent).Clone();
                    saveObject = container.SaleEvent;

                    UpdateRecurringTemplate(session, container);

                    // The recurring template and originating quote updates are submitted before
                    // the separate process runs, so they are in place when that process saves the
                    // sale.
                    results = this.ValidateAggregate(saveObject, session, context).ToList();
                    if (checkVal.Failed(results))
                        return results;

                    UpdatingOriginatingQuote(session, container);
                    session.SubmitChanges();

                    var result = RunInNewStack(CompanyFile, container, ignoreWarnings);
                    // A null return from the separately executed process is treated as a hard
                    // failure instead of a validation result.
                    if (result == null)
                        throw new InvalidOperationException("Sales event container service returned no value");

                    saveObject = PatchSaleEvent(saveObject, result);

                    UpdateSourceOrder(session, container);
                    MovePaymentsAgainstSale(container);
                }
                else
                {
                    results = this.ValidateObject(saveObject, session, context).ToList();
                    if (checkVal.Failed(results))
                        return results;

                    results = UpdateBusinessObjects(
                        ref saveObject,
                        container.ActivitySlipTransactions,
                        session);
                    if (checkVal.Failed(results))
                    {
                        // After a failed update the slip transaction link is cleared, so a retry
                        // does not carry a link from the failed save.
                        container.SaleEvent.ActivityTransactionId = null;
                        return results;
                    }
                }
                if (saveObject != null)
                {
                    container.SaleEvent = saveObject;
                    savedSaleId = saveObject.Id;
                    savedSaleUId = saveObject.UID ?? Guid.Empty;
                    cardId = saveObject.CardId ?? 0;
                    eventId = saveObject.EventId;
                }

                // Company preferences are read through the session's memoizer;
                // UpdateSalesBackOrder only uses them to decide whether a new back order gets its
                // own event number.
                var options = ((IUnitOfWork)session).Memoizer.GetOrAddProperty(LoadCompanyPreferences);
                UpdateSalesBackOrder(container, options);
                UpdateReceivePayment(container);
            }

            session.SubmitChanges();
            _savedSaleId = savedSaleId;
            _savedSaleUId = savedSaleUId;
            _savedCardId = cardId;
            _savedEventId = eventId;
            return results;
        }

        private ISAPICompanyPreferences LoadCompanyPreferences()
        {
            return (ISAPICompanyPreferences)CreateService<ICompanyPreferencesService>().GetPreferences();
        }

        /// <summary>
        /// Writes the record id, card id, event id and UID returned by the separate process onto
        /// the local sale, so the ids recorded afterwards match what was saved.
        /// </summary>
        private static ISaleEvent PatchSaleEvent(ISaleEvent saleEvent, SaleEventService.SaleEventProcessReturn result)
        {
            ((SaleEvent) saleEvent).RecordID = result.SavedSaleId;
            saleEvent.CardId = result.SavedCardId;
            saleEvent.EventId = result.SavedEventId;
            saleEvent.UID = result.SavedUid;
            return saleEvent;
        }

        /// <summary>
        /// Does nothing for a sale with no source template; otherwise it lets the sale service
        /// update that template, passing on whether the template should take the sale's changes.
        /// </summary>
        private void UpdateRecurringTemplate(IDataSession session, ISaleEventContainer container)
        {
            var saveObject = container.SaleEvent;
            if (!saveObject.SourceTemplateId.HasValue)
                return;

            var service = CompanyFile.Application.CreateService<ISAPISaleEventService>(CompanyFile);
            service.UpdateSaleTemplate(session, saveObject, container.UpdateTemplateOnSave);
        }

        private void UpdatingOriginatingQuote(IDataSession session, ISaleEventContainer container)
        {
            var saleEvent = container.SaleEvent;
            var service = CompanyFile.Application.CreateService<ISAPISaleEventService>(CompanyFile);
            service.UpdatingOriginatingQuote(session, (ISAPISaleEvent) saleEvent);
        }
        private void UpdateSourceOrder(IDataSession session, ISaleEventContainer container)
        {
            var saleEvent = container.SaleEvent;
            var service = CompanyFile.Application.CreateService<ISAPISaleEventService>(CompanyFile);
            service.UpdateSourceOrder(session, (ISAPISaleEvent) saleEvent);
        }

        /// <summary>
        /// Runs in its own summary data session, which is disposed when the call returns, separate
        /// from the processing session.
        /// </summary>
        private void MovePaymentsAgainstSale(ISaleEventContainer container)
        {
            var saleEvent = container.SaleEvent;
            using (var uow = ((ISAPICompanyFile)CompanyFile).GetSummaryDataSession(false))
            {
                var service = CompanyFile.Application.CreateService<ISAPISaleEventService>(CompanyFile);
                service.MovePaymentsAgainstSale(saleEvent, uow);
            }
        }

        /// <summary>
        /// Saves the sale through the session route and returns validation results. A new sale with
        /// slip transactions is inserted together with them. Otherwise only the first slip
        /// transaction, if any, is updated and submitted, and then the sale is updated through
        /// UpdateServiceObject. saveObject is replaced by the object the service returns.
        /// </summary>
        private IEnumerable<IValidationResult> UpdateBusinessObjects(ref ISaleEvent saveObject,
            IEnumerable<IActivitySlipTransaction> slipTransactions, IDataContext session)
        {
            var results = Enumerable.Empty<IValidationResult>();
            var service = CreateService<IIntSaleEventService>();
            if (service == null)
                return Enumerable.Empty<IValidationResult>();

            if (saveObject == null)
                return Enumerable.Empty<IValidationResult>();

            try
            {
                // Uses the list as given when it is already an IList, copies any other sequence,
                // and treats null as empty, so the checks below never meet null.
                var localSlipTransactions = slipTransactions as IList<IActivitySlipTransaction> ?? slipTransactions?.ToList() ?? new List<IActivitySlipTransaction>();
                if (saveObject.IsNew && localSlipTransactions.IsNotEmpty())
                {
                    saveObject = service.InsertItemsWithActivitySlipTransactions(new List<ISaleEvent> {saveObject},
                        localSlipTransactions).FirstOrDefault();
                }
                else
                {
                   
                    if (localSlipTransactions.IsNotEmpty())
                    {
                            var slipTransactionFirst = localSlipTransactions.FirstOrDefault();
                        if (slipTransactionFirst != null)
                        {
                            
                                var slipTransactionService =
                                    CompanyFile.Application.CreateService<IActivitySlipTransactionService>(CompanyFile) as ISAPIActivitySlipTransactionService;
                                if (slipTransactionService != null)
                                {
                                slipTransactionService.UpdateItem(session,slipTransactionFirst, false);
                                session.SubmitChanges();
                            }
                            
                        }
                        
                    }
                    
                    results = UpdateServiceObject<ISAPISaleEventService, ISaleEvent>(saveObject, out ISaleEvent updatedSaleEvent);
                    saveObject = updatedSaleEvent;
                }
            }
            catch (HuxleyValidationException ex)
            {
                // Validation failures raised as an exception during the save come back as ordinary
                // results, so the caller's failure check handles them.
                return ex.ValidationResults;
            }
            return results;
        }

        /// <summary>
        /// Copies the sale onto its source template, validates the template and saves it only when
        /// validation passes and, unless warnings are ignored, no warning remains. A sale with no
        /// source template leaves template null and returns no results. A successful save also
        /// returns an empty result set.
        /// </summary>
        private IEnumerable<IValidationResult> UpdateTemplateObjects(IDataContext session, IValidationContext context, ISaleEvent saleEvent, bool ignoreWarnings, out ISaleEventTemplate template)
        {
            var templateService = CreateService<ISAPISaleEventTemplateService>();
            template = null;
            if (saleEvent.SourceTemplateId != null)
            {
                template = templateService.GetItemById(session, (int)saleEvent.SourceTemplateId);
                templateService.CopyEventToTemplate(saleEvent, template);
                var results = this.ValidateObject(template, session, context).ToList();
                if (CreateValidationStrategy(ignoreWarnings).Failed(results))
                    return results;
                if (!ignoreWarnings)
                {
                    if (results.Any(x => x.Severity == Severity.Warning))
                    {
                        return results;
                    }
                }


                templateService.UpdateItem(session, template, true);
            }
            return Enumerable.Empty<IValidationResult>();
        }

        /// <summary>
        /// Turns the container's item lines into a back-order sale order. An open order already
        /// linked to this sale is reused; otherwise a new order copies the sale's header, credit
        /// terms, layout, currency and first freight line. Every item line is added with UnitCount
        /// set to its back-ordered quantity, and the order is inserted when it has no
        /// BackOrderedEventId yet or updated when it has one.
        /// </summary>
        private void UpdateSalesBackOrder(ISaleEventContainer saleEventContainer, ISAPICompanyPreferences companyPreferences)
        {
            var saleItemLines = saleEventContainer.ItemLines;
            if (saleItemLines != null && saleItemLines.Any())
            {
                var saleEvent = saleEventContainer.SaleEvent;
                var saleOrderService = CreateService<ISAPISaleOrderService>();
                var saleOrder = saleOrderService.GetSaleOrdersByBackOrderSaleEventId(saleEvent.Id);
                // A linked order that is no longer open is not reused; a new order is started
                // instead.
                if (saleOrder != null && saleOrder.Status != SaleOrderStatus.Open)
                    saleOrder = null;

                if (saleOrder == null)
                {
                    saleOrder = saleOrderService.GetNewItem();
                    
                    Copy<ISaleOrder>(saleOrder, saleEvent);
                    Copy<ITerm>(saleOrder.CreditTerms, saleEvent.CreditTerms);
                    saleOrder.SourceTemplateId = null;//clear the reference to the receurence sale event if this order was created from a recurence sale event;
                    if (!companyPreferences.LinkBackorderToInvoice)
                    {
                        // Without the link-backorder-to-invoice preference, the new order takes
                        // the next sale event number instead of sharing the sale's number.
                        saleOrder.EventId = GetSaleEventService().GetNextEventId();
                    }

                    if (((IBusinessDocument)saleEvent).Properties.TryGetValue("Layout", out PropertyObject layout))
                        ((IBusinessDocument)saleOrder).Properties.Add("Layout", layout);

                    saleOrder.ForeignCurrencyId = saleEvent.ForeignCurrencyId;
                    saleOrder.ForeignCurrencyCode = saleEvent.ForeignCurrencyCode;
                    saleOrder.CurrencyExchangeRate = saleEvent.CurrencyExchangeRate;

                    var freightLine =
                        saleEvent.Lines.OfType<ISaleEventFreightLine>().FirstOrDefault();

                    if (freightLine != null)
                    {
                        var newFreightLine = GetSaleOrderService().GetNewFreightLine();
                        InterfaceCopier.CopyReferenceAndValueType<ISaleOrderFreightLine>(newFreightLine, freightLine);
                        saleOrder.Lines.Add(newFreightLine);
                    }

                }

                ((IBusinessDocument) saleOrder).Properties[EventPropertyKeys.IsTaxInclusiveOnScreen] =
                    new PropertyObject(saleEventContainer.IsTaxInclusive);
               

                foreach (var saleItemLine in saleItemLines)
                {
                    var newLine = saleOrderService.GetNewItemLine();
                    Copy<ISaleOrderItemLine>(newLine, saleItemLine.ItemLine);
                    newLine.UnitCount = saleItemLine.UnitBackOrder;
                    saleOrder.Lines.Add(newLine);

                    if (saleItemLine.ItemLine.TaxTransaction != null)
                    {
                        var taxCodeId = ((TaxTransaction)saleItemLine.ItemLine.TaxTransaction).TaxCodeId;
                        var taxCode =
                            CompanyFile.Application.CreateService<ITaxCodeService>(CompanyFile).GetItemById(taxCodeId);

                        decimal currencyAmount;
                        decimal? foreignCurrencyAmount = null;

                        if (saleOrder.IsForeignSale)
                        {
                            // The foreign line amount is the unit price times the back-ordered
                            // quantity, less the percent discount, rounded to 2 places; the local
                            // amount divides it by the exchange rate, with 1 when no rate is set.
                            // For example 10 × 3 × 0.8 = 24.00 foreign at rate 0.8 gives 30.00
                            // local.
                            foreignCurrencyAmount = RoundingUtility.Round(GetUnitAmountForeign(saleItemLine) *
                                                                              saleItemLine.UnitBackOrder *
                                                                              (1 -
                                                                               saleItemLine.ItemLine.PercentDiscount /
                                                                               100),
                                2);

                            currencyAmount = RoundingUtility.Round(foreignCurrencyAmount.GetValueOrDefault() /
                                                                    (saleOrder.CurrencyExchangeRate ?? 1),
                                2);

                        }
                        else
                        {
                            // For example a unit price of 10 with 3 back-ordered and a 20%
                            // discount gives 10 × 3 × 0.8 = 24.00.
                            currencyAmount = RoundingUtility.Round(GetUnitAmount(saleItemLine) *
                                                                    saleItemLine.UnitBackOrder *
                                                                    (1 -
                                                                     saleItemLine.ItemLine.PercentDiscount / 100),
                                2);
                        }

                        newLine.Amount.Value = currencyAmount;
                        newLine.AmountForeign = foreignCurrencyAmount;

                        // SetTax works by line index and returns the order, so the index is found
                        // after the line is added and the order is reassigned.
                        var lineIndex = saleOrder.Lines.IndexOf(newLine);
                        if (saleEventContainer.IsTaxInclusive == false)
                        {
                            saleOrder = saleOrderService.SetTax(saleOrder, lineIndex, taxCode);
                        }
                        else //set the tax and update the price exclusive fields to match the inclusive values
                        {
                            saleOrder = saleOrderService.SetTax(saleOrder, lineIndex, taxCode, currencyAmount);
                            // The line is read again from the returned order, because SetTax can
                            // replace the order's lines.
                            newLine = (ISaleOrderItemLine)saleOrder.Lines[lineIndex];
                            // A 100% discount would make the divisor (1 - discount / 100) zero, so
                            // the unit price is then left as it is.
                            if (newLine.PercentDiscount != 100)
                            {
                                decimal newPrice;
                                decimal? newPriceForeign = null;
                                if (saleOrder.IsForeignSale)
                                {
                                    // Works the tax-exclusive unit price back from the line amount
                                    // set by SetTax: amount / units / (1 - discount / 100). For
                                    // example 24 / 3 / 0.8 = 10; in foreign sales the local price
                                    // is that value divided by the rate, rounded to 6 places.
                                    newPriceForeign = newLine.AmountForeign.GetValueOrDefault() /
                                                             newLine.UnitCount /
                                                             (1 - newLine.PercentDiscount / 100);

                                    newPrice = RoundingUtility.Round(newPriceForeign.GetValueOrDefault() /
                                                                      (saleOrder.CurrencyExchangeRate ?? 1),
                                        6);
                                }
                                else
                                {
                                    newPrice =
                                        RoundingUtility.Round(newLine.Amount.Value / newLine.UnitCount /
                                                               (1 - newLine.PercentDiscount / 100),
                                            6);
                                }

                                newLine.UnitAmount.Value = newPrice;
                                newLine.UnitAmountForeign = newPriceForeign;
                            }
                        }
                    }
                }

                if (saleOrder.BackOrderedEventId == null)
                {
                    saleOrder.BackOrderedEventId = saleEvent.Id;
                    saleOrderService.InsertItem(saleOrder);
                }
                else
                    saleOrderService.UpdateItem(saleOrder);
            }
        }
      
        /// <summary>
        /// Chooses the exclusive or inclusive unit price to match how the line was entered; a
        /// missing inclusive price counts as 0.
        /// </summary>
        private decimal GetUnitAmount(SaleEventItemLineObject itemLine)
        {
            if(itemLine.IsTaxExclusive)
                return itemLine.ItemLine.UnitAmount.Value;
            else
                return itemLine.ItemLine.UnitAmountInclusive ?? 0m;
        }

        private decimal GetUnitAmountForeign(SaleEventItemLineObject itemLine)
        {
            return itemLine.IsTaxExclusive 
                ? itemLine.ItemLine.UnitAmountForeign.GetValueOrDefault()
                : itemLine.ItemLine.UnitAmountInclusiveForeign ?? 0m;
        }

        /// <summary>
        /// In template-edit mode the back-ordered quantity is added back onto the template line
        /// instead of becoming a sale order, and the line amount and tax are recalculated. Lines
        /// without a tax transaction only have their unit count raised.
        /// </summary>
        private void UpdateTemplateSalesBackOrder(IDataContext session, ISaleEventContainer saleEventContainer)
        {
            var saleEvent = saleEventContainer.SaleEvent;
            var saleItemLines = saleEventContainer.ItemLines;
            if (saleItemLines != null && saleItemLines.Any())
            {
                foreach (var saleItemLine in saleItemLines)
                {
                    if (saleItemLine.UnitBackOrder > 0)
                    {
                        saleItemLine.ItemLine.UnitCount = saleItemLine.ItemLine.UnitCount + saleItemLine.UnitBackOrder;
                        if (saleItemLine.ItemLine.TaxTransaction != null)
                        {
                            // Tax codes are looked up through the session's memoizer by tax code
                            // id, so each code is fetched through GetTaxById rather than inline.
                            var taxCode = ((IUnitOfWork)session).Memoizer.GetOrAddResult(
                                GetTaxById, session, ((TaxTransaction)saleItemLine.ItemLine.TaxTransaction).TaxCodeId);

                            var saleService = GetSaleEventService();
                            var lineIndex = saleEvent.Lines.IndexOf(saleItemLine.ItemLine);
                            // The added amount uses away-from-zero rounding to 2 places; for
                            // example a unit price of 10 with 3 back-ordered and no discount adds
                            // 30.00 to the line amount in tax-exclusive mode.
                            var amount = decimal.Round(
                                saleItemLine.ItemLine.UnitAmount.Value * saleItemLine.UnitBackOrder *
                                (1 - saleItemLine.ItemLine.PercentDiscount/100), 2, MidpointRounding.AwayFromZero);
                            if (saleEventContainer.IsTaxInclusive == false)
                            {
                                saleItemLine.ItemLine.Amount.Value += amount;
                                saleEvent = saleService.SetTax(saleEvent, lineIndex, taxCode);
                            }
                            else
                            {
                                if (saleItemLine.ItemLine.UnitAmountInclusive != null)
                                {
                                    // In tax-inclusive mode the whole line amount is rebuilt from
                                    // the inclusive unit price times the new unit count, which
                                    // already includes the back-ordered quantity. The exclusive
                                    // unit price is then worked back from the amount SetTax left
                                    // on the line.
                                    amount = decimal.Round(saleItemLine.ItemLine.UnitAmountInclusive.Value *
                                                           saleItemLine.ItemLine.UnitCount *
                                                           (1 - saleItemLine.ItemLine.PercentDiscount/100), 2, MidpointRounding.AwayFromZero);
                                }

                                saleEvent = saleService.SetTax(saleEvent, lineIndex, taxCode, amount);
                                if (saleItemLine.ItemLine.PercentDiscount != 100)
                                {
                                    var price = saleItemLine.ItemLine.Amount.Value/saleItemLine.ItemLine.UnitCount/
                                                (1 - saleItemLine.ItemLine.PercentDiscount/100);
                                    saleItemLine.ItemLine.UnitAmount.Value = price;
                                }
                            }

                        }
                    }
                }
            }
        }


        private ITaxCode GetTaxById(IDataContext session, int taxCodeId)
        {
            return CreateService<ISAPITaxCodeService>().GetItemById(session, taxCodeId);
        }

        private void UpdateReceivePayment(ISaleEventContainer saleEventContainer)
        {
            // The payment details update runs only when the container also asks for it and the
            // sale has a card and payment details; a zero amount paid today still reaches it,
            // because InsertPayment ignores a null event.
            if (saleEventContainer.HasPayment)
            {
                var paymentEvent = CreateReceivePaymentEvent(saleEventContainer);
                InsertPayment(paymentEvent);

                if (saleEventContainer.SaleEvent.CardId != null && saleEventContainer.PaymentDetails != null && saleEventContainer.UpdateCustomerPaymentDetails)
                    UpdateCustomerPaymentDetails((int)saleEventContainer.SaleEvent.CardId, saleEventContainer.PaymentDetails);
            }
        }

        /// <summary>
        /// Builds a receive-payment event for the amount paid today against this sale, taking the
        /// date, card and category from the sale; returns null when the relevant amount (foreign
        /// for foreign sales, local otherwise) is zero.
        /// </summary>
        private IReceivePaymentEvent CreateReceivePaymentEvent(ISaleEventContainer saleEventContainer)
        {
            var paidToday = saleEventContainer.PaidToday;
            var paidTodayForeign = saleEventContainer.PaidTodayForeign;
            var paymentDetails = saleEventContainer.PaymentDetails;
            var saleEvent = saleEventContainer.SaleEvent;

            if (saleEvent.IsForeignSale ? paidTodayForeign.GetValueOrDefault() == 0 : paidToday == 0) 
                return null;

            var paymentService = CreateService<IReceivePaymentEventService>();

            var paymentEvent = paymentService.GetNewItem();
            var paymentSaleEventLine = paymentService.GetNewSaleEventLine();

            paymentEvent.EventId = null;
            paymentEvent.DateOccurred = saleEvent.DateOccurred;
            paymentEvent.AccountId = saleEventContainer.AccountId;
            paymentEvent.CardId = saleEvent.CardId;
            paymentEvent.CategoryId = saleEvent.CategoryId;
            // The memo is the container's payment memo followed directly by the sale's event
            // number, with no separator.
            paymentEvent.Memo = saleEventContainer.PaymentMemo + saleEvent.EventId;
            if (paymentDetails != null)
                paymentEvent.PaymentBankingDetails = paymentDetails.PaymentMethodId.IsNew() ? null : paymentDetails;

            if (saleEvent.IsForeignSale)
            {
                paymentEvent.ForeignCurrencyId = saleEvent.ForeignCurrencyId;
                paymentEvent.ForeignCurrencyCode = saleEvent.ForeignCurrencyCode;
                paymentEvent.CurrencyExchangeRate = saleEvent.CurrencyExchangeRate;

                paymentSaleEventLine.AmountForeign = paidTodayForeign;

                // The local amount for a foreign payment is the foreign amount divided by the
                // sale's exchange rate, rounded to 2 places; for example 100 at rate 0.8 gives
                // 125.00.
                paidToday = RoundingUtility.Round(
                    paidTodayForeign.GetValueOrDefault()/(saleEvent.CurrencyExchangeRate ?? 1),
                    2);
            }

            paymentSaleEventLine.SaleEventId = saleEvent.Id;
            paymentSaleEventLine.Amount.Value = paidToday;
            paymentSaleEventLine.AccountId = saleEvent.AccountId;
            paymentEvent.Lines.Add(paymentSaleEventLine);
            
            return paymentEvent;
        }

        private void InsertPayment(IReceivePaymentEvent rp)
        {
            if (rp == null) return;

            var service = CreateService<ISAPIReceivePaymentEventService>();
            service.InsertItem(rp);
        }

        /// <summary>
        /// Copies the card name, number, notes and payment method onto the customer's stored
        /// details. It does this only when both the new and the stored details are card payment
        /// details; any other combination leaves the customer unchanged.
        /// </summary>
        private void UpdateCustomerPaymentDetails(int cardId, IPaymentDetails paymentDetails)
        {
            var cardPaymentDetails = paymentDetails as ICardPaymentDetails;
            if (cardPaymentDetails != null)
            {
                var cardService = CreateService<ISAPICardService>();
                var customer = cardService.GetItemById(cardId) as ICustomer;
                if (customer != null)
                {
                    var customerCardPayment = customer.PaymentDetails as ICardPaymentDetails;
                    if (customerCardPayment == null)
                        return;

                    customerCardPayment.CardName = cardPaymentDetails.CardName;
                    customerCardPayment.CardNumber = cardPaymentDetails.CardNumber;
                    customerCardPayment.Notes = cardPaymentDetails.Notes;
                    customerCardPayment.PaymentMethodId = cardPaymentDetails.PaymentMethodId;

                    cardService.UpdateItem(customer);
                }
            }
        }

        /// <summary>
        /// Copies, by property name and through reflection, every property declared on T or on T's
        /// inherited domain-object interfaces from the source to the destination. A name is copied
        /// only when the destination property is writable and the source property readable; when T
        /// is not an interface, nothing is copied.
        /// </summary>
        private static void Copy<T>(object destinationObject, object sourceObject)where T:IDomainObject
        {
            if (typeof (T).IsInterface)
            {
                var destinationProperties = destinationObject.GetType().GetProperties();
                var sourceProperties = sourceObject.GetType().GetProperties();
                var referenceProperties = new List<PropertyInfo>();
                referenceProperties.AddRange(typeof (T).GetProperties());
                foreach (var interfaceType in typeof (T).GetInterfaces())
                {
                    if(typeof(IDomainObject).IsAssignableFrom(interfaceType))
                        referenceProperties.AddRange(interfaceType.GetProperties());
                }

                foreach (var pi in referenceProperties)
                {
                    var sProp = destinationProperties.FirstOrDefault(p => p.Name == pi.Name);
                    var dProp = sourceProperties.FirstOrDefault(p => p.Name == pi.Name);
                    if (sProp != null && dProp != null &&sProp.CanWrite && dProp.CanRead)
                        sProp.SetValue(destinationObject, dProp.GetValue(sourceObject, null), null);

                }

            }
        }

        /// <summary>
        /// Lists the items whose stock at a location would go negative with this sale. Quantities
        /// are summed per item and location, then compared with the quantity on hand. For example,
        /// 5 on hand against 8 needed gives -3 and a shortage of 3. A negative on-hand figure
        /// counts as zero stock, so -2 on hand against 4 needed gives a shortage of 4.
        /// </summary>
        public IList<IBackOrderListSummary> GetBuildBuyOrBackOrderList(int saleEventId, bool isNew, List<SaleEventItemLineObject> saleItemLines)
        {
            var buildBuyOrBackOrderLineSummaryList = new List<IBackOrderListSummary>();
            var groupedLines = GetBuildOrBuySummary(saleEventId, isNew, saleItemLines)
                .GroupBy(line => new { line.ItemId, line.LocationId },
                    line => line.Quantity,
                    (newKey, lines) => new { Key = newKey, Count = lines.Sum() });

            foreach (var group in groupedLines)
            {
                var saleLine = saleItemLines.FirstOrDefault(l => l.ItemLine?.ItemId == group.Key.ItemId && l.Location?.Id==group.Key.LocationId);
                
                // Groups whose item and location come only from earlier inventory transactions,
                // with no matching line in the current sale, are skipped.
                if (saleLine==null) continue;

                var available = InventoryPoolService.GetQuantityOnHandByItemAndLocation(group.Key.ItemId, group.Key.LocationId);
                
                var onHand = available < 0 ? -group.Count : available-group.Count;

                if (onHand < 0)
                {
                    buildBuyOrBackOrderLineSummaryList.Add(BuildBackOrderSummary(saleLine, onHand));
                }
            }
            return buildBuyOrBackOrderLineSummaryList;
        }

        /// <summary>
        /// Turns a shortage into a summary whose Quantity is the positive amount short. The action
        /// is Build when an auto-build with lines exists, else Buy when the item is purchased from
        /// a supplier, else BackOrder. A line whose item cannot be found gets a blank summary.
        /// </summary>
        private IBackOrderListSummary BuildBackOrderSummary(SaleEventItemLineObject saleLine, decimal newQty)
        {
            
            IBackOrderListSummary backOrderListSummaryLine = PresentationSalesService.GetBackOrderListSummary();
            IItem item = null;
            if (saleLine.ItemLine != null)
            {
                if (saleLine.ItemLine.ItemId != null)
                {
                    item = ItemService.GetItemById((int) saleLine.ItemLine.ItemId);
                }
            }
            if (item == null)
            {
                return backOrderListSummaryLine;
            }
          
            backOrderListSummaryLine.ItemId = item.Id;
            backOrderListSummaryLine.ItemName = item.ItemName;
            backOrderListSummaryLine.ItemNumber = item.ItemNumber;
            backOrderListSummaryLine.LocationId = saleLine.Location.Id;
            backOrderListSummaryLine.LocationIdentifier = saleLine.Location.Identifier;
            backOrderListSummaryLine.Quantity = -newQty;
            backOrderListSummaryLine.CanBuy = item.IsPurchased && item.PurchasedItem.SupplierId != null;
            backOrderListSummaryLine.CanBuild = item.IsInventoried && item.InventoriedItem.ItemAutoBuild != null &&
                                                item.InventoriedItem.ItemAutoBuild.ItemAutoBuildLine.Count > 0;
            backOrderListSummaryLine.CanBackOrder = true;
            backOrderListSummaryLine.BuyRatio = item.IsPurchased ? ((decimal?)item.PurchasedItem.NumberItemsPerBuyingUnit ?? 1) : 1;
            backOrderListSummaryLine.SellRatio = item.IsSold ? ((decimal?)item.SoldItem.NumberItemsPerSellingUnit ?? 1) : 1;
            backOrderListSummaryLine.Action = backOrderListSummaryLine.CanBuild
                ? BackOrderListAction.Build
                : (backOrderListSummaryLine.CanBuy ? BackOrderListAction.Buy : BackOrderListAction.BackOrder);
            return backOrderListSummaryLine;

        }

        /// <summary>
        /// Collects item quantities per location. For a saved sale it includes the sale's existing
        /// inventory transactions. Every inventoried line with an item and location is added, with
        /// its unit count multiplied by the items-per-selling-unit figure, for example 2 units of
        /// 12 gives 24. Items with no figure use 1.
        /// </summary>
        private IEnumerable<IBuildOrBuySummary> GetBuildOrBuySummary(int saleEventId, bool isNew, IEnumerable<SaleEventItemLineObject> saleItemLines)
        {

            var validLines = saleItemLines.Where(l => l.ItemLine?.ItemId != null && l.IsItemInventoried && l.Location != null);

            IList<IBuildOrBuySummary> summary = new List<IBuildOrBuySummary>();
            if (!isNew)
            {
                InventoryTransactionService.GetTransactionsByEventId(saleEventId)
                .OrderBy(l => l.ItemId)
                    .ForEach(tran =>
                    {
                        var tranItem = InventoryPoolService.GetItemById(tran.InventoryPoolId);

                        summary.Add(PresentationSalesService.GetBuildOrBuySummary(tran.ItemId,
                            tranItem.LocationId,
                            (decimal)tran.Quantity));
                });
            }

            var soldItemLookups = CreateService<ISAPIItemService>().GetSoldItemWithNumberItemsPerSellingUnit();

            validLines.ForEach(l =>
            {
                var numberItemsPerSellingUnitModifier = soldItemLookups.GetValueOr(l.ItemLine.ItemId ?? 0, () => 1);
                summary.Add(PresentationSalesService.GetBuildOrBuySummary(l.ItemLine.ItemId ?? 0, l.Location.Id, l.ItemLine.UnitCount*(decimal)numberItemsPerSellingUnitModifier));
            });

            return summary;
        }

        /// <summary>
        /// Only saved sales are checked; the result is true when any event property with a positive
        /// RecordID in memory is no longer among the database copy's properties.
        /// </summary>
        private bool IsAnyExistingEventPropertyDeletedInDb(ISaleEvent saleEvent)
        {
            var existingObjectSetDeleted = false;
            if (!saleEvent.IsNew)
            {
                var saleEventObj = saleEvent as SaleEvent;
                var saleEventGetFromDB = saleEventObj != null ? GetSaleEventService().GetItemById(saleEvent.Id) as SaleEvent : null;

                if (saleEventObj != null && saleEventGetFromDB != null)
                {
                    existingObjectSetDeleted =
                        saleEventObj.EventProperty.Where(x => x.RecordID > 0)
                            .Any(x => !saleEventGetFromDB.EventProperty.Select(y => y.RecordID).ToList().Contains(x.RecordID));
                }
            }

            return existingObjectSetDeleted;
        }

        /// <summary>
        /// Returns true when at least one item would go short, and gives back the list of shortages
        /// through backOrderList.
        /// </summary>
        public bool IsNegativeInventory(int saleEventId, bool isNew, List<SaleEventItemLineObject> saleItemLines, out IEnumerable<IBackOrderListSummary> backOrderList)
        {
            backOrderList = GetBuildBuyOrBackOrderList(saleEventId, isNew, saleItemLines);

            return backOrderList.Any();
        }

        #region Run new stack methods
        /// <summary>
        /// Runs the named sale process operation outside this service, passing the company file,
        /// the container and the warnings flag, and returns the ids that operation saved.
        /// </summary>
        public static SaleEventService.SaleEventProcessReturn RunInNewStack(ICompanyFile companyFile, ISaleEventContainer container, bool ignoreWarnings)
        {
            return RunNewStack.Execute<SaleEventService.SaleEventProcessReturn>("InvokeSaleEventProcess", companyFile, container, ignoreWarnings);
        }

        /// <summary>
        /// The configuration flag sends every sale down the new-stack route; otherwise the
        /// container must pass IsValidContainerForNewStack.
        /// </summary>
        private bool CanRunNewStack(ISaleEventContainer container)
        {
            if (CompanyFile.Application.ConfigurationSettings.RunNewStack)
                return true;

            return IsValidContainerForNewStack(
                    Application.CreateService<IItemService>(CompanyFile),
                    container
            );
        }

        /// <summary>
        /// Qualifies only new, non-reversal sales with no time-billing line, no back-ordered
        /// quantity and at least one line of the listed types. A sale with inventoried items and a
        /// negative unit count on any item line does not qualify.
        /// </summary>
        public static bool IsValidContainerForNewStack(IItemService itemService, ISaleEventContainer container)
        {
            if (!container.SaleEvent.IsNew)
                return false;

            if (container.SaleEvent.IsReversal)
                return false;

            var allItemsAreSold = false;
            if (itemService != null)
            {
                var itemIds = container.SaleEvent.Lines.OfType<ISaleEventItemLine>()
                    .Where(x => x.ItemId != null)
                    .Select(x => (int) x.ItemId)
                    .ToArray();

                if (itemIds.Any() && itemService.AreAnyInventoriedItem(itemIds))
                {
                    allItemsAreSold = container.SaleEvent.Lines
                        .OfType<ISaleEventItemLine>()
                        .Any(l => l.UnitCount < 0);
                }
            }

            if (!allItemsAreSold)
            {
                if (container.SaleEvent.Lines.Any(l => l is ISaleEventTimeBillingLine) == false)
                {
                    if (container.ItemLines == null || container.ItemLines.All(x => x.UnitBackOrder == 0))
                    {
                        return
                            container.SaleEvent.Lines.Any(
                                l =>
                                    l is ISaleEventLine || l is ISaleEventItemLine ||
                                    l is ISaleEventMiscellaneousLine ||
                                    l is ISaleEventProfessionalLine);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a container holding only the invoice id and lets the separately executed
        /// operation return the private URL.
        /// </summary>
        public string GetOnlineInvoicePrivateUrl(Guid invoiceId)
        {
            var onlineInvoiceContainer = new OnlineInvoiceContainer { InvoiceGuid = invoiceId };
            return RunNewStack.Execute<string>("InvokeGetOnlineInvoice", CompanyFile, onlineInvoiceContainer);
        }

        #endregion
    }
}
