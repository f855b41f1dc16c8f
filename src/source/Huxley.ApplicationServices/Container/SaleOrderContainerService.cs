/*
 * Builds, loads and saves the editing container for a sale order, which covers the order, its
 * lines, payment choices, default accounts and lookup data. Reading starts either from an empty
 * container filled from a template action, a sale quote or a blank order, or from an existing
 * order or template by id. Saving validates the order (or the template being edited) with any
 * activity slip transactions, stops on errors and, unless told to ignore them, on warnings, then
 * inserts or updates and submits the session once. A new order with an amount paid today also gets
 * a receive-payment event, and can update the customer's card payment details. The ids of the
 * saved record are kept in instance fields for the internal ProcessContainer overload to hand
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;
using VALNEVIK.Huxley.BusinessLayer.BusinessObjects.Entities;
using VALNEVIK.Huxley.BusinessLayer.BusinessServices;
using VALNEVIK.Huxley.BusinessLayer.Domain.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Services.Entities;
using VALNEVIK.Huxley.Core.Logging;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.DataAccessLayer.Framework;
using VALNEVIK.Huxley.IAPI.Entities.Lines;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.EntityServices.RecurringTransaction;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.Context;
using Configuration = VALNEVIK.Huxley.API.Configuration;
using Enums = VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    ///   The Sale Order Container service.
    /// </summary>
    [RegisterProfiledType(typeof (ISaleOrderContainerService))]
    [VALNEVIK.Huxley.ServiceModel.EndpointContract(typeof (ISaleOrderContainerService))]
    public class SaleOrderContainerService : ObjectContainerBusinessServiceBase<SaleOrderContainer, ISaleOrderContainer>,
                                             ISaleOrderContainerService
    {
        /// <summary>
        /// Results of the last PerformProcessing run that reached SubmitChanges; they are written
        /// only after the submit, so a run that stops on validation or a failed insert leaves the
        /// earlier values in place.
        /// </summary>
        private int _savedSaleId;
        private Guid _savedSaleUId;
        private int _savedCardId;
        private string _savedEventId;
        /// <summary>
        /// Names of the user properties read into the container's UserPropertyString dictionary;
        /// each name is also used as the dictionary key.
        /// </summary>
        private const string UserPropertyInvItem = "INV_Item";
        private const string UserPropertyInvService = "INV_Service";
        private const string UserPropertyInvProfessional = "INV_Professional";
        private const string UserPropertyInvTimeBilling = "INV_TimeBilling";
        
        #region Lazy Loading Fields
        
        /// <summary>
        /// Cached services, each created on first use by its getter below and then reused for the
        /// life of this instance.
        /// </summary>
        private ISAPISaleOrderService _saleOrderService;
        private ICashReceiptService _cashReceiptService;
        private ISAPIReceivePaymentEventService _receivePaymentService;
        private ISAPISaleOrderTemplateService _saleOrderTemplateService;
        private ISAPICardService _cardService;
        private ISAPISaleQuoteService _saleQuoteService;
        private IPresentationLookupService _lookupService;

        #endregion

        #region Constructors

        public SaleOrderContainerService(ICompanyFile cf) : base(cf)
        {
        }
        
        #endregion
        
        #region Lazy Loading Service Getters
        
        /// <summary>
        ///   Lazy load and set up instances of services for subsequent use in Present methods
        /// </summary>
        /// <returns>A Sale Order Service instance.</returns>
        #pragma warning disable 0618
        private ISAPISaleOrderService GetSaleOrderService()
        {
            // Creates the service only when the field is still null, so repeated calls on the same
            // instance return one shared service object.
            return _saleOrderService ?? (_saleOrderService = CreateService<ISAPISaleOrderService>());
        }

        /// <summary>
        ///   Lazy load and set up instances of services for subsequent use in Present methods
        /// </summary>
        /// <returns>A Cash Receipt Service instance.</returns>
        private ICashReceiptService GetCashReceiptService()
        {
            return _cashReceiptService ?? (_cashReceiptService = CreateService<ICashReceiptService>());
        }

        /// <summary>
        ///   Lazy load and set up instances of services for subsequent use in Present methods
        /// </summary>
        /// <returns>A Receive Payment Event Service instance.</returns>
        #pragma warning restore 0618

        private ISAPIReceivePaymentEventService GetReceivePaymentService()
        {
            return _receivePaymentService ?? (_receivePaymentService = CreateService<ISAPIReceivePaymentEventService>());
        }

        /// <summary>
        ///   Lazy load and set up instances of services for subsequent use in Present methods
        /// </summary>
        /// <returns>A Sale Order Template Service instance.</returns>
        #pragma warning disable 0618
        private ISAPISaleOrderTemplateService GetSaleOrderTemplateService()
        {
            return _saleOrderTemplateService ?? (_saleOrderTemplateService = CreateService<ISAPISaleOrderTemplateService>());
        }

        /// <summary>
        ///   Lazy load and set up instances of services for subsequent use in Present methods
        /// </summary>
        /// <returns>A Card Service instance.</returns>
        #pragma warning restore 0618
        private ISAPICardService GetCardService()
        {
            return _cardService ?? (_cardService = CreateService<ISAPICardService>());
        }

        /// <summary>
        ///   Lazy load and set up instances of services for subsequent use in Present methods
        /// </summary>
        /// <returns>A Sale Quote Service instance.</returns>
        #pragma warning disable 0618
        private ISAPISaleQuoteService GetSaleQuoteService()
        {
            return _saleQuoteService ?? (_saleQuoteService = CreateService<ISAPISaleQuoteService>());
        }

        /// <summary>
        ///   Lazy load and set up instances of services for subsequent use in Present methods
        /// </summary>
        /// <returns>A Presentation Lookup Service instance.</returns>
        #pragma warning restore 0618
        private IPresentationLookupService GetLookupService()
        {
            return _lookupService ?? (_lookupService = CreateService<IPresentationLookupService>());
        }
        
        #endregion

        /// <summary>
        /// Fills a new composite with default accounts, company preferences and settings, every
        /// sales and time billing lookup set, location, shipping and delivery status references,
        /// the multi-location flag and the form sub-category properties; the base setup runs first.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<SaleOrderContainer> composite)
        {
            base.SetupCompositeObject(composite);

            SetDefaultAccounts(composite);
            SetCompanyPreferences(composite);
            SetCompanySettings(composite);
            SetLookupValues(composite, SetType.SalesNonFilterableDetailLookups); // Non-Filterable Lookup Sets 
            SetLookupValues(composite, SetType.SalesRegularDetailLookups); // Detail and Normal Lookup Sets
            SetLookupValues(composite, SetType.SalesPrematchedDetailLookups); // Pre-matched Detail Lookup Sets
            SetLookupValues(composite, SetType.SalesDateDetailLookups); // Date Lookup Sets
            SetLookupValues(composite, SetType.SalesDetailAccountLookups); // Detail Account List Lookups
            SetLookupValues(composite, SetType.SalesHeaderAccountLookups); // Header Account List Lookups
            SetLookupValues(composite, SetType.SalesExtendedDetailLookups);
            SetLookupValues(composite, SetType.SalesCustomerHeaderLookups);
            SetLookupValues(composite, SetType.SalesNonFilterableHeaderLookups); // Non-Filterable Header Lookup Sets
            SetLookupValues(composite, SetType.SalesDateHeaderLookups);
            SetLookupValues(composite, SetType.SalesPartialProgressiveHeaderLookups); // Partial & Progressive Header Lookup Sets
            SetLookupValues(composite, SetType.SalesPrepopulatedHeaderLookups); // Prepopulated Header Lookup Sets
            SetLookupValues(composite, SetType.SalesRegularHeaderLookups); // Header and Normal Lookup Sets
            SetLookupValues(composite, SetType.SalesPrematchedHeaderLookups); // Pre-matched Header Lookup Sets
            SetLookupValues(composite, SetType.TimeBillingDurationLookups);
            SetLookupValues(composite, SetType.TimeBillingRateDetailLookups);
            SetLookupValues(composite, SetType.TimeBillingRegularDetailLookups);
            SetLookupValues(composite, SetType.TimeBillingRegularHeaderLookups);

            SetReferenceValues(composite, SetType.SalesLocationReferences);
            SetReferenceValues(composite, SetType.SalesShippingMethodReferences);
            SetReferenceValues(composite, SetType.SalesDeliveryStatusReferences);
            

            // The && short-circuits, so the location service is only created and asked when the
            // product code is Accounting; any other product always gets false.
            composite.ObjectContainer.IsMultiLocationExists = (CompanyFile.ProductProfile.ProductCode == Configuration.ProductCode.Accounting) && (CreateService<IPresentationLocationService>().IsMultiLocation());

            // Initialize form sub-categories
            composite.ObjectContainer.UserPropertyString = new Dictionary<string, string>();
            // The dictionary has just been created, so the four distinct keys added there cannot
            // collide with existing entries.
            SetFormSubCategories(composite.ObjectContainer.UserPropertyString);
        }

        /// <summary>
        /// Adds an entry for each of the four user properties that the user property service finds;
        /// a property that is not found is left out of the dictionary rather than added with an
        /// empty value.
        /// </summary>
        private void SetFormSubCategories(IDictionary<string, string> dict)
        {
            var userPropertyService = CreateService<IUserPropertyService>();

            var userProperty = userPropertyService.GetPropertyByName(UserPropertyInvItem);
            if (userProperty != null) dict.Add(UserPropertyInvItem, userProperty.Value);

            userProperty = userPropertyService.GetPropertyByName(UserPropertyInvService);
            if (userProperty != null) dict.Add(UserPropertyInvService, userProperty.Value);

            userProperty = userPropertyService.GetPropertyByName(UserPropertyInvProfessional);
            if (userProperty != null) dict.Add(UserPropertyInvProfessional, userProperty.Value);

            userProperty = userPropertyService.GetPropertyByName(UserPropertyInvTimeBilling);
            if (userProperty != null) dict.Add(UserPropertyInvTimeBilling, userProperty.Value);
        }

        /// <summary>
        /// A missing SaleOrder is rejected here in both modes, because template editing also starts
        /// by copying the sale order into the template.
        /// </summary>
        protected override void PreValidateContainer(ISaleOrderContainer container)
        {
            if (container.SaleOrder == null) throw new ArgumentException("You must provide an Sale Order entity to process", "container");
        }
        
        /// <summary>
        /// On success copies the saved sale id, UID, card id and event id from the instance fields;
        /// on failure returns 0, Guid.Empty, 0 and an empty string. In template mode the UID stays
        /// Guid.Empty and the event id null even on success.
        /// </summary>
        internal bool ProcessContainer(ISaleOrderContainer container, IDataContext session, IValidationContext context, bool ignoreWarnings, out IEnumerable<IValidationResult> results, out int savedSaleId, out Guid savedSaleUId, out int savedCardId, out string savedEventId)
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
        /// Runs one of two paths: template edit mode saves the template, otherwise the sale order
        /// is inserted or updated. Both share the same gate: any Error result returns at once, and
        /// any Warning result returns unless ignoreWarnings is true. Only a path that gets past the
        /// gate and saves reaches SubmitChanges.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, ISaleOrderContainer container, bool ignoreWarnings)
        {
            IEnumerable<IValidationResult> results;

            int savedSaleId;
            Guid savedSaleUId = Guid.Empty;
            int savedCardId;
            string savedEventId = null;

            if (container.IsInEditTemplateMode)
            {
                var saleOrderTemplateService = GetSaleOrderTemplateService();
                // The order's current values are copied into the template first, so the validation
                // below checks the template that will be saved, not the order.
                saleOrderTemplateService.CopyEventToTemplate(container.SaleOrder, container.TemplateSource);
                results = ValidateObject(container.TemplateSource, session, context).ToList();
                if (results.Any(v => v.Severity == Severity.Error))
                    return results;
                if (!ignoreWarnings)
                {
                    if (results.Any(v => v.Severity == Severity.Warning))
                        return results;
                }
                var savedSaleOrderTemplate = saleOrderTemplateService.UpdateItem(container.TemplateSource);
                savedSaleId = savedSaleOrderTemplate.Id;
                // A template with no card gives 0 rather than null.
                savedCardId = savedSaleOrderTemplate.CardId ?? 0;
            }
            else
            {
                var saleOrderService = GetSaleOrderService();
                // ToList is needed because activity slip results are later appended by casting
                // results to List.
                results = ValidateObject(container.SaleOrder, session, context).ToList();
                if (container.ActivitySlipTransactions != null)
                {
                    foreach (IActivitySlipTransaction activitySlipTransaction in container.ActivitySlipTransactions)
                    {
                        ((List<IValidationResult>)results).AddRange(ValidateObject(activitySlipTransaction, session, context));
                    }
                }
                if (results.Any(v => v.Severity == Severity.Error))
                    return results;
                if (!ignoreWarnings)
                {
                    if (results.Any(v => v.Severity == Severity.Warning))
                        return results;
                }

                ISaleOrder savedSaleOrder;
                // New orders go through InsertItems with a one-item list, which can add results
                // through the ref parameter; existing orders go through UpdateItem and never
                // create a payment.
                if (container.SaleOrder.IsNew)
                {
                    var items = new List<ISaleOrder> {container.SaleOrder};

                    // When activity slip transactions are present they are inserted together with
                    // the order, so both are saved through the same call.
                    if (container.ActivitySlipTransactions != null && container.ActivitySlipTransactions.Any())
                    {
                        savedSaleOrder = saleOrderService.InsertItemsWithActivitySlipTransactions(items,
                            container.ActivitySlipTransactions, ref results).FirstOrDefault();
                    }
                    else
                    {
                        savedSaleOrder = saleOrderService.InsertItems(items, ref results).FirstOrDefault();
                    }
                    
                    // A null first item means the insert did not produce an order; the results are
                    // returned without SubmitChanges, so the saved-id fields are not changed.
                    if (savedSaleOrder == null)
                        return results;
                    // Runs after the insert so the order has its Id and EventId, which the payment
                    // line and memo use.
                    SavePayment(savedSaleOrder, container);
                }
                else
                {
                    savedSaleOrder = saleOrderService.UpdateItem(container.SaleOrder);
                }

                savedSaleId = savedSaleOrder.Id;
                // Missing UID or card id become Guid.Empty and 0.
                savedSaleUId = savedSaleOrder.UID ?? Guid.Empty;
                savedCardId = savedSaleOrder.CardId ?? 0;
                savedEventId = savedSaleOrder.EventId;
            }

            // One submit covers the order or template, any activity slips, the payment event and
            // any customer card update made above.
            session.SubmitChanges();

            _savedSaleId = savedSaleId;
            _savedSaleUId = savedSaleUId;
            _savedCardId = savedCardId;
            _savedEventId = savedEventId;

            return results;
        }
        
        /// <summary>
        /// Creates and inserts a receive-payment event for a newly inserted order; nothing is saved
        /// when CreateReceivePaymentEvent returns null because the paid amount is zero. Customer
        /// payment details are updated only when a payment was made, the container asks for it and
        /// the order has a card.
        /// </summary>
        private void SavePayment(ISaleOrder saleOrder, ISaleOrderContainer container)
        {
            var receivePayment = CreateReceivePaymentEvent(saleOrder, container.PaidToday, container.PaidTodayForeign, container.PaymentDetails, container);
            if (receivePayment != null)
            {
                GetReceivePaymentService().InsertItem(receivePayment);
                if (container.IsUpdateCustomerPaymentDetails)
                {
                    if (saleOrder.CardId.HasValue)
                    {
                        UpdateCustomerPaymentDetails(saleOrder.CardId.Value, container.PaymentDetails);
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds an unsaved receive-payment event with a single line that pays against the given
        /// sale order. Returns null when the relevant amount is zero: the foreign amount for a
        /// foreign sale (a null foreign amount counts as zero), otherwise the local amount.
        /// </summary>
        private IReceivePaymentEvent CreateReceivePaymentEvent(ISaleOrder saleOrder, decimal amount, decimal? amountForeign, IPaymentDetails paymentDetails, ISaleOrderContainer container)
        {
            var receivePaymentService = GetReceivePaymentService();

            if (saleOrder.IsForeignSale ? amountForeign.GetValueOrDefault() == decimal.Zero : amount == decimal.Zero)
                return null;

            // Memo is the card name, then " for " and the order's EventId, for example "Name,
            // Name2 for " followed by the event id; with no card or an unknown card it starts with
            // " for ".
            var memo = (saleOrder.CardId.HasValue ? GetCardName(saleOrder.CardId.Value) : string.Empty) + " for " + saleOrder.EventId;

            var receivePayment = receivePaymentService.GetNewItem();
            var invoicePayment = receivePaymentService.GetNewSaleOrderLine();

            receivePayment.EventId = null; //we want this to be auto allocated by service 
            receivePayment.DateOccurred = saleOrder.DateOccurred;
            var getDefaultAccountService = CreateService<IDefaultAccountSettingsService>();
            // The deposit account is the default bank account when IsPaymentBankAccount is set,
            // otherwise the undeposited funds account.
            if (container.IsPaymentBankAccount)
            {
                var defaultBankAccountSetting = getDefaultAccountService.GetDefaultAccount(DefaultAccountSettingType.DefaultBankAccount);
                receivePayment.AccountId = defaultBankAccountSetting.AccountId;
            }
            else
            {
                var defaultUndepositedFundsAccountSetting = getDefaultAccountService.GetDefaultAccount(DefaultAccountSettingType.UndepositedFundsAccount);
                receivePayment.AccountId = defaultUndepositedFundsAccountSetting.AccountId;
            }
            
            receivePayment.CardId = saleOrder.CardId;
            receivePayment.CategoryId = saleOrder.CategoryId;
            receivePayment.Memo = memo;

            if (paymentDetails != null)
            {
                // Payment details whose PaymentMethodId is still new are not attached, so the
                // event carries no banking details in that case.
                receivePayment.PaymentBankingDetails = paymentDetails.PaymentMethodId.IsNew()
                    ? null
                    : paymentDetails;
            }

            invoicePayment.SaleOrderId = saleOrder.Id;

            if (saleOrder.IsForeignSale)
            {
                receivePayment.ForeignCurrencyId = saleOrder.ForeignCurrencyId;
                receivePayment.ForeignCurrencyCode = saleOrder.ForeignCurrencyCode;
                receivePayment.CurrencyExchangeRate = saleOrder.CurrencyExchangeRate;

                invoicePayment.AmountForeign = amountForeign;
                // For a foreign sale the local amount passed in is replaced by the foreign amount
                // divided by the exchange rate, with a missing rate treated as 1.0, then Round(2).
                // Example: foreign 110.00 at rate 1.1 gives 100.00.
                amount = (amountForeign.GetValueOrDefault()/saleOrder.CurrencyExchangeRate.GetValueOrDefault(1.0M)).Round(2);
            }

            invoicePayment.Amount.Value = amount;
            // The payment line is posted to the default sales history account.
            var defaultSalesAccountSetting = getDefaultAccountService.GetDefaultAccount(DefaultAccountSettingType.DefaultSalesHistoryAccount);
            invoicePayment.AccountId = defaultSalesAccountSetting.AccountId;

            receivePayment.Lines.Add(invoicePayment);

            return receivePayment;
        }
        
        /// <summary>
        /// Individuals give Name, or "Name, Name2" when Name2 is not empty; other cards give
        /// CompanyName; an unknown card id gives an empty string.
        /// </summary>
        private string GetCardName(int cardId)
        {
            var card = GetCardService().GetItemById(cardId);

            if (card == null) return string.Empty;

            if (card.IsIndividual)
            {
                return string.IsNullOrEmpty(card.Name2) ? card.Name : string.Format("{0}, {1}", card.Name, card.Name2);
            }
            return card.CompanyName;
        }

        /// <summary>
        /// Acts only when the details are card payment details and the card loads as a customer; it
        /// copies card name, card number, notes and payment method into the customer's existing
        /// payment details and saves the card.
        /// </summary>
        private void UpdateCustomerPaymentDetails(int cardId, IPaymentDetails paymentDetails)
        {
            var newPaymentDetails = paymentDetails as ICardPaymentDetails;
            if (newPaymentDetails != null)
            {
                ISAPICardService profileService = GetCardService();
                var card = profileService.GetItemById(cardId) as ICustomer;

                if (card != null)
                {
                    ICardPaymentDetails paymentDetailsCustomer = card.PaymentDetails;
                    paymentDetailsCustomer.CardName = newPaymentDetails.CardName;
                    paymentDetailsCustomer.CardNumber = newPaymentDetails.CardNumber;
                    paymentDetailsCustomer.Notes = newPaymentDetails.Notes;
                    paymentDetailsCustomer.PaymentMethodId = newPaymentDetails.PaymentMethodId;
                    profileService.UpdateItem(card);

                }
            }
        }

        /// <summary>
        /// Creates a new container and fills its sale order from one of three sources, in order of
        /// precedence: a create-from-template action when ActionId is set, otherwise a sale quote
        /// when SaleId is set, otherwise a blank order. If no order results, the composite is
        /// returned with no numbering, payment or account defaults. Otherwise it sets the next
        /// event ids, payment defaults for the selected card, and the default bank and undeposited
        /// funds accounts.
        /// </summary>
        internal ICompositeObject<ISaleOrderContainer> GetCompositeObjectNewSaleOrderContainer(
            IEnumerable<IObjectSetVersion> objectSetVersions, ISaleOrderResetParameters resetParameters)
        {
            ICompositeObject<ISaleOrderContainer> composite = GetCompositeObjectNewContainer(objectSetVersions);

            ISaleOrderContainer container = composite.ObjectContainer;

            var saleOrderService = GetSaleOrderService();
            var presentationLookupService = GetLookupService();

            ICreateFromTemplateAction action = null;

            if (resetParameters.ActionId.HasValue)
            {
                // creating new Sale Order from a Template
                ISaleOrderTemplate saleOrderTemplate;
                container.SaleOrder = GetSaleOrderFromTemplateByActionId(resetParameters.ActionId.Value, out action, out saleOrderTemplate);
                // A non-null order implies the template was found, because the order is only built
                // from a loaded template, so saleOrderTemplate.Id is safe to read here.
                if (container.SaleOrder != null)
                    GetSaleOrderTemplateLineObjects(container, saleOrderTemplate.Id);
            }
            else if (resetParameters.SaleId.HasValue)
            {
                // converting a Sale Quote into a Sale Order
                var saleQuoteService = GetSaleQuoteService();
                // A quote already supplied in the reset parameters is used as it is; it is loaded
                // by SaleId only when none was supplied.
                var saleQuote = resetParameters.SaleQuote ?? saleQuoteService.GetItemById(resetParameters.SaleId.Value);

                if (saleQuote != null)
                {
                    container.SaleOrder = saleOrderService.GetSaleOrder(saleQuote);
                    container.ConvertedSaleQuote = saleQuote;

                    // The quote's card is written back into resetParameters only when the caller
                    // gave none, so the card branch below then also picks a payment method for it.
                    if (resetParameters.CardId == null)
                    {
                        if (saleQuote.CardId != null)
                            resetParameters.CardId = saleQuote.CardId;
                    }

                    GetSaleQuoteLineObjects(container, saleQuote.Id);
                }
            }
            else
            {
                // creating a new Sale Order
                container.SaleOrder = saleOrderService.GetNewItem();
            }

            if (container.SaleOrder == null)
            {
                return composite;
            }

            // A template action with a custom number puts that number into the order's EventId and
            // both next-id fields; otherwise both next ids come from the sale order service and
            // the order's EventId is left as built.
            if (action != null && action.UseCustomNumber)
            {
                container.SaleOrder.EventId = action.CustomNumber;
                container.NextSaleOrderId = action.CustomNumber;
                container.NextMiscSaleOrderId = action.CustomNumber;
            }
            else
            {
                container.NextSaleOrderId = saleOrderService.GetNextEventId();
                container.NextMiscSaleOrderId = saleOrderService.GetNextMiscEventId();
            }

            // With a card from the reset parameters a payment method is chosen and loaded. Without
            // one, the order's own card, if any, is only selected, and the container gets fresh
            // payment details from the cash receipt service instead of a payment method.
            if (resetParameters.CardId.HasValue)
            {
                container.SelectedCardId = resetParameters.CardId;
                {
                    container.PaymentMethodId = GetPaymentMethodId(resetParameters.LastPaymentMethodId, resetParameters.DefaultPaymentMethodId);
                    container.PaymentMethod = CreateService<IPaymentMethodService>().GetItemById(container.PaymentMethodId);
                }
            }
            else
            {
                if (container.SaleOrder.CardId.HasValue)
                {
                    container.SelectedCardId = container.SaleOrder.CardId;
                }
                var cashReceiptService = GetCashReceiptService();
                container.PaymentDetails = cashReceiptService.GetNewPaymentDetails();
            }
            
            var defaultAccountService = CreateService<IDefaultAccountSettingsService>();

            // The candidate accounts are limited to Bank and Accounts Receivable detail accounts;
            // each default below is the first candidate whose Id matches the setting's AccountId,
            // or null when the setting is missing or no candidate matches. A setting with no
            // AccountId is compared as 0.
            var defaultAccount = presentationLookupService.GetDetailAccountLookupsBySubAccountTypes(new[] {SubAccountType.Bank, SubAccountType.AccountsReceivable});

            var defaultBankAccountSetting = defaultAccountService.GetDefaultAccount(DefaultAccountSettingType.DefaultBankAccount);
            container.BankAccount = defaultAccount.FirstOrDefault(x => defaultBankAccountSetting != null && x.Id == defaultBankAccountSetting.AccountId.GetValueOrDefault());
            
            var defaultUndepositeAccountSetting = defaultAccountService.GetDefaultAccount(DefaultAccountSettingType.UndepositedFundsAccount);
            container.UndepositedFundsAccount = defaultAccount.FirstOrDefault(x => defaultUndepositeAccountSetting != null && x.Id == defaultUndepositeAccountSetting.AccountId.GetValueOrDefault());

            return composite;
        }

        /// <summary>
        /// Picks the payment method id in this order: the last used method if it still exists, then
        /// the session default if it exists, then the first Cash method, then the first method of
        /// any type. Example: last 5 absent, default 3 present gives 3. A null or empty lookup list
        /// gives 0.
        /// </summary>
        private int GetPaymentMethodId(int lastPaymentMethodId, int sessionDefaultPaymentMethodId)
        {
            var paymentMethods = GetLookupService().GetAllPaymentMethodLookups();

            if (paymentMethods == null)
            {
                return 0;
            }

            if (paymentMethods.Any(m => m.Id == lastPaymentMethodId))
            {
                return lastPaymentMethodId;
            }

            if (paymentMethods.Any(m => m.Id == sessionDefaultPaymentMethodId))
            {
                return sessionDefaultPaymentMethodId;
            }

            var result = paymentMethods.FirstOrDefault(m => m.Type == PaymentType.Cash)
                         ??
                         paymentMethods.FirstOrDefault();

            return result != null ? result.Id : 0;
        }

        /// <summary>
        /// Resolves the template id through the create-from-template action service without loading
        /// the action itself; used when reopening a template for editing.
        /// </summary>
        private ISaleOrder GetSaleOrderFromTemplateByActionId(int actionId, out ISaleOrderTemplate saleOrderTemplate)
        {
            var templateId = CreateService<ISAPICreateFromTemplateActionService>().GetTemplateIdById(actionId);
            return GetSaleOrderFromTemplateByTemplateId(templateId, out saleOrderTemplate);
        }

        /// <summary>
        /// Loads the action so the caller can also read its custom number settings; a missing
        /// action gives a null order and a null template.
        /// </summary>
        private ISaleOrder GetSaleOrderFromTemplateByActionId(int actionId, out ICreateFromTemplateAction action,
            out ISaleOrderTemplate saleOrderTemplate)
        {
            var createFromTemplateActionService = CreateService<ICreateFromTemplateActionService>();
            action = createFromTemplateActionService.GetItemById(actionId);
            saleOrderTemplate = null;
            if (action == null) return null;
            return GetSaleOrderFromTemplateByTemplateId(action.TemplateId, out saleOrderTemplate);
        }

        /// <summary>
        /// Returns null with a null template when the template id is not found; otherwise the order
        /// is created from the loaded template.
        /// </summary>
        private ISaleOrder GetSaleOrderFromTemplateByTemplateId(int templateId, out ISaleOrderTemplate saleOrderTemplate)
        {
            var templateService = CreateService<ISaleOrderTemplateService>();
            saleOrderTemplate = templateService.GetItemById(templateId);
            if (saleOrderTemplate == null) return null;
            return templateService.CreateEventFromTemplate(saleOrderTemplate);
        }

        /// <summary>
        /// For a template, actionId picks the template and saleOrderId is not used; otherwise
        /// saleOrderId loads the stored order. If no order is found the composite is returned with
        /// no lines and no selected card.
        /// </summary>
        internal ICompositeObject<ISaleOrderContainer> GetSaleOrderContainerById(
            IEnumerable<IObjectSetVersion> objectSetVersions, int saleOrderId, bool isTemplate, int actionId)
        {
            ICompositeObject<ISaleOrderContainer> composite = GetCompositeObjectNewContainer(objectSetVersions);

            ISaleOrderContainer container = composite.ObjectContainer;
            var saleOrderService = GetSaleOrderService();
            ISaleOrderTemplate saleOrderTemplate = null;
            container.SaleOrder = isTemplate
                ? GetSaleOrderFromTemplateByActionId(actionId, out saleOrderTemplate)
                : saleOrderService.GetItemById(saleOrderId);

            if (container.SaleOrder == null)
            {
                return composite;
            }

            if (isTemplate)
            {
                // Keeping the template as TemplateSource is what a later save in template edit
                // mode validates and updates.
                container.TemplateSource = saleOrderTemplate;
                GetSaleOrderTemplateLineObjects(container, saleOrderTemplate.Id);
            }
            else
            {
                GetSaleOrderLineObjects(container);
            }

            if (container.SaleOrder.CardId.HasValue)
            {
                container.SelectedCardId = container.SaleOrder.CardId;
            }

            return composite;
        }

        /// <summary>
        /// These line loaders create their services with CreateService each time instead of using
        /// the cached getters above.
        /// </summary>
        private void GetSaleOrderTemplateLineObjects(ISaleOrderContainer container, int templateId)
        {
            var templateService = CreateService<ISAPISaleOrderTemplateService>();
            SetContainerLineObjects(container, templateService.GetSaleOrderLines(templateId));
        }

        private void GetSaleOrderLineObjects(ISaleOrderContainer container)
        {
            var saleOrderService = CreateService<ISAPISaleOrderService>();
            SetContainerLineObjects(container, saleOrderService.GetSaleOrderLines(container.SaleOrder.Id));
        }

        private void GetSaleQuoteLineObjects(ISaleOrderContainer container, int saleQuoteId)
        {
            var saleQuoteService = CreateService<ISAPISaleQuoteService>();
            SetContainerLineObjects(container, saleQuoteService.GetSaleQuoteLines(saleQuoteId));
        }
        /// <summary>
        /// A null result leaves LineActivities as it was; otherwise LineActivities is replaced by
        /// the non-null Activity of each line, and lines without an activity are dropped.
        /// </summary>
        private void SetContainerLineObjects(ISaleOrderContainer container,
            IEnumerable<Services.API.Entities.ISAPISaleLineProjection> results)
        {
            if (results == null) return;
            container.LineActivities = results.Where(i => i.Activity != null).Select(i => i.Activity).ToList();
        }
    }
}
