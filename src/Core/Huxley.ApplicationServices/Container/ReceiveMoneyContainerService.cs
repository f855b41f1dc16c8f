/*
 * Loads, prepares and saves receive-money containers, which bundle a cash receipt event with
 * lookup sets, payment methods, the next event id and the balance of the chosen account. The
 * loading paths (new, by id, reversal, from a create-from-template action) fill the container
 * through entity services that are created on demand. Saving runs through PerformProcessing, which
 * takes one of three routes: it updates a template, hands a new event to RunInNewStack, or
 * validates and updates an existing event. It can then mark the event's journal lines as cleared
 * and copy payment details back to the customer or supplier card. The saved receipt's id and event
 * id are kept in instance fields, and the ProcessContainer overloads read them back as out
 * parameters after processing.
 */
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.BusinessLayer.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.DataAccessLayer.ResultSets;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.EntityServices.RecurringTransaction;
using VALNEVIK.Huxley.Services.API.Journal;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Services.API.Returns;
using VALNEVIK.Huxley.Services.Accounting.EventManagement;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.ValidationFramework.Assertions;
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.Services.API.Events;
using VALNEVIK.Huxley.Utilities.Extensions;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.EventTemplates;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IReceiveMoneyContainerService), ProductCode.None, ComplianceRegion.None)]
    [EndpointContract(typeof(IReceiveMoneyContainerService))]
    public partial class ReceiveMoneyContainerService : ObjectContainerBusinessServiceBase<ReceiveMoneyContainer, IReceiveMoneyContainer>, IReceiveMoneyContainerService
    {
        /// <summary>
        /// Id of the receipt saved by the latest PerformProcessing run. It is cleared before each
        /// out-parameter ProcessContainer call, and PerformSecondarySaved reads it to find the
        /// journal transactions to clear.
        /// </summary>
        private int? _updatedCashReceiptId;
        /// <summary>
        /// EventId of the latest saved receipt, copied to the eventId out parameter by the
        /// ProcessContainer overloads.
        /// </summary>
        private string _lastCreatedEventId;
        /// <summary>
        /// These services are created on first use by the private Get...Service methods below and
        /// then reused for the lifetime of this instance.
        /// </summary>
        private ISAPICashReceiptEventService _cashReceiptEventService;
        private ISAPICashReceiptEventTemplateService _cashReceiptEventTemplateService;
        private ISAPIPaymentMethodService _paymentMethodService;
        private IPresentationService _presentationService;
        private ISAPICreateFromTemplateActionService _createFromTemplateActionService;

        public ReceiveMoneyContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        /// <summary>
        /// The base setup runs first, then company preferences and the five lookup sets the
        /// receive-money form draws its choices from are added.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<ReceiveMoneyContainer> composite)
        {
            base.SetupCompositeObject(composite);

            SetCompanyPreferences(composite);

            SetLookupValues(composite, SetType.CashReceiptEventMechanism);
            SetLookupValues(composite, SetType.ForeignCurrency);
            SetLookupValues(composite, SetType.Payee);
            SetLookupValues(composite, SetType.PaymentMethod);
            SetLookupValues(composite, SetType.Card);
        }

        /// <summary>
        /// Fills a container for an existing event: the event itself, blank payment details, the
        /// next event id, all payment methods, editability, reconciliation flags and the account
        /// balance.
        /// </summary>
        protected override void SetupContainerObjectById(ReceiveMoneyContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);

            var cashReceiptService = GetCashReceiptEventService();

            container.CashReceiptEvent = cashReceiptService.GetItemById(id);
            // GetCashReceiptEventService returns the cached instance, so these calls reach the
            // same service as cashReceiptService.
            container.PaymentDetails = GetCashReceiptEventService().GetNewPaymentDetails();
            container.NextEventId = GetCashReceiptEventService().GetNextEventId();

            container.ResetPaymentMethods(GetPaymentMethodService().GetAllPaymentMethods());
            container.IsFinanciallyEditable = cashReceiptService.IsFinanciallyEditable(container.CashReceiptEvent);
            
            // The status is a flags value, so both bits can be set at once, and each one sets its
            // own container flag independently.
            var eventReconciledStatus = GetPresentationService().GetBusinessEventApprovedReconciledStatus(id);
            container.IsJournalTransactionWithReconciledLine = eventReconciledStatus.HasFlag(BusinessEventApprovedReconciledStatus.ApprovedReconciledItems);
            container.IsApprovedMatchTransaction = eventReconciledStatus.HasFlag(BusinessEventApprovedReconciledStatus.ApprovedMatchedItems);

            // The balance is looked up only when an event was found and it has an account;
            // otherwise this method leaves AccountBalance untouched.
            if (container.CashReceiptEvent != null && container.CashReceiptEvent.AccountId.HasValue)
            {
                container.AccountBalance = GetAccountBalanceServices().GetItemByAccountId(container.CashReceiptEvent.AccountId.Value);
            }
        }

        /// <summary>
        /// uses the receive money service to add a composite object containing the parameters neccesary to add a new receive money event
        /// with the ability to enter a composite object into the container, allows you to specify the account to use as the transfer account
        /// when the new object is created.
        /// </summary>
        /// <param name="objectSetVersions">a collection of objectset versions of the current companyfile used to verify that it is not out of date</param>
        /// <param name="lastUsedAccountId">the id of the last used account the form had, so when resetting you can continue with the users last selected account </param>
        public ICompositeObject<IReceiveMoneyContainer> GetCompositeObjectNewContainer(IEnumerable<IObjectSetVersion> objectSetVersions, int? lastUsedAccountId)
        {
            // Returns null when the base composite can't be built or its container isn't a
            // ReceiveMoneyContainer, so callers must check for null.
            var composite = GetCompositeObject(objectSetVersions);
            if (composite == null)
            {
                return null;
            }

            var container = composite.ObjectContainer as ReceiveMoneyContainer;
            if (container == null)
            {
                return null;
            }

            var service = GetCashReceiptEventService();

            container.CashReceiptEvent = service.GetNewItem();
            container.NextEventId = GetCashReceiptEventService().GetNextEventId();
            container.PaymentDetails = GetCashReceiptEventService().GetNewPaymentDetails();

            container.ResetPaymentMethods(GetPaymentMethodService().GetAllPaymentMethods());

            // Account choice: the last used account wins, then the account returned by
            // GetVisibleItemWithBankOrCredit, and with neither there is no balance. For example,
            // lastUsedAccountId 12 gives the balance of account 12, while null with no default
            // account leaves AccountBalance unset.
            if (lastUsedAccountId != null)
            {
                container.AccountBalance = GetAccountBalanceServices().GetItemByAccountId(lastUsedAccountId.Value);
            }
            else
            {
                var defaultAccount = GetAccountService().GetVisibleItemWithBankOrCredit();

                if (defaultAccount != null)
                {
                    container.AccountBalance = GetAccountBalanceServices().GetItemByAccountId(defaultAccount.Id);
                }
            }

            return composite;
        }

        /// <summary>
        /// uses the receive money service to add a composite object containing the parameters neccesary to add a new receive money event
        /// with the ability to enter a composite object into the container, submits an Receive Money Reset Parameters object that contains
        /// all the settings that need to be specified when resetting a ReceiveMoneyContainer
        /// </summary>
        /// <param name="objectSetVersions">a collection of objectset versions of the current companyfile used to verify that it is not out of date</param>
        /// <param name="resetParameters">an Receive Money Reset Parameters Object containing all 
        /// the settings that need to be specified when resetting the Receive Money Container</param>
        public ICompositeObject<IReceiveMoneyContainer> GetCompositeObjectNewContainer(IEnumerable<IObjectSetVersion> objectSetVersions,
            IReceiveMoneyResetParameters resetParameters)
        {
            // A positive ActionId means the reset should rebuild from a create-from-template
            // action. An ActionId of 0 or less starts a plain new container on the reset
            // AccountId.
            return resetParameters.ActionId > 0
                 ? GetCompositeObjectFromByActionId(objectSetVersions, resetParameters.ActionId)
                 : GetCompositeObjectNewContainer(objectSetVersions, resetParameters.AccountId);
        }

        /// <summary>
        /// Lazy getter: the first call creates the service, and later calls return the cached one.
        /// </summary>
        private ISAPICashReceiptEventService GetCashReceiptEventService()
        {
            return _cashReceiptEventService ?? (_cashReceiptEventService = CreateService<ISAPICashReceiptEventService>());
        }

        private ISAPICashReceiptEventTemplateService GetCashReceiptEventTemplateService()
        {
            return _cashReceiptEventTemplateService ?? (_cashReceiptEventTemplateService = CreateService<ISAPICashReceiptEventTemplateService>());
        }

        private ISAPIPaymentMethodService GetPaymentMethodService()
        {
            return _paymentMethodService ?? (_paymentMethodService = CreateService<ISAPIPaymentMethodService>());
        }

        private IPresentationService GetPresentationService()
        { 
            return _presentationService ?? (_presentationService = CreateService<IPresentationService>());
        }

        private ISAPICreateFromTemplateActionService GetCreateFromTemplateActionService()
        {
            return _createFromTemplateActionService ?? (_createFromTemplateActionService = CreateService<ISAPICreateFromTemplateActionService>());
        }

        /// <summary>
        /// Unlike the cached getters above, this getter and the three below create a new service on
        /// every call.
        /// </summary>
        public ISAPIJournalService GetJournalService()
        {
            return CreateService<ISAPIJournalService>();
        }

        public ISAPICardService GetCardService()
        {
            return CreateService<ISAPICardService>();
        }

        public ISAPIAccountService GetAccountService()
        {
            return CreateService<ISAPIAccountService>();
        }

        public ISAPIAccountBalanceService GetAccountBalanceServices()
        {
            return CreateService<ISAPIAccountBalanceService>();
        }

        /// <summary>
        /// Saves the container and returns the validation results. A container without a cash
        /// receipt event saves nothing and returns an empty set.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IReceiveMoneyContainer container, bool ignoreWarnings)
        {
            if (container.CashReceiptEvent == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }

            IEnumerable<IValidationResult> results;

            // The strategy built from ignoreWarnings decides whether a given result set counts as
            // failed.
            var validationAssertion = ValidationStrategyFactory.Create(ignoreWarnings);

            // The session's shared validation context gets the same flag, so services working
            // inside this session see the caller's choice about warnings.
            var validationContext = ((IUnitOfWork)session).Memoizer.GetProperty<IValidationContext>();
            validationContext.IgnoreWarnings = ignoreWarnings;

            // In template edit mode the edited event is copied onto the template that the action
            // points to, and only the template is validated and updated; no cash receipt is saved.
            if (container.IsInEditTemplateMode)
            {
                var cashReceiptEventTemplateService = GetCashReceiptEventTemplateService();
                var templateId = GetCreateFromTemplateActionService().GetTemplateIdById(container.ActionId);
                var cashReceiptEventTemplate = cashReceiptEventTemplateService.GetItemById(templateId);
                cashReceiptEventTemplateService.CopyEventToTemplate(container.CashReceiptEvent, cashReceiptEventTemplate);

                results = ValidateObject(cashReceiptEventTemplate, session).ToList();
                if (validationAssertion.Failed(results))
                {
                    return results;
                }

                // Validation has already been accepted at this point, so the update runs with
                // warnings ignored.
                validationContext.IgnoreWarnings = true;
                cashReceiptEventTemplateService.UpdateItem(session, cashReceiptEventTemplate);
            }
            else
            {
                // New events take the new-stack route, and edits of existing events fall through
                // to the in-session validate and update below.
                if (CanRunNewStack(container))
                {
                    // The container carries a Clone() of its event from here on, so the object the
                    // caller passed in is no longer the one being processed.
                    container.CashReceiptEvent = (ISAPICashReceiptEvent)((ISAPICashReceiptEvent) container.CashReceiptEvent).Clone();
                    UpdateRecurringTemplate(session, container);

                    // A null result is treated as an error and throws. Otherwise the saved ids are
                    // taken from the result so the out-parameter overloads can report them.
                    var processResult = RunInNewStack(CompanyFile, container, ignoreWarnings);
                    if (processResult == null)
                    {
                        throw new InvalidOperationException("Receive Money container service returned no value");
                    }

                    _updatedCashReceiptId = processResult.UpdatedCashReceiptId;
                    _lastCreatedEventId = processResult.LastCreatedEventId;

                    // Card payment details are updated only when the process did not fail. This
                    // route returns early, so the SubmitChanges calls further down are not
                    // reached.
                    if (!validationAssertion.Failed(processResult.ValidationResults))
                    {
                        UpdatePaymentDetailsIfRequired(container);
                    }
                    return processResult.ValidationResults;
                }

                // Existing event: it is validated with the caller's context first, and the update
                // happens only if that validation does not fail.
                results = ValidateObject(container.CashReceiptEvent, session, context).ToList();

                if (validationAssertion.Failed(results))
                {
                    return results;
                }

                validationContext.IgnoreWarnings = true;
                // The strategy is rebuilt with warnings ignored so that the update results are
                // judged the same way the update ran.
                validationAssertion = ValidationStrategyFactory.Create(true);

                // The ids are recorded only when the update returned an event; otherwise they keep
                // their earlier values.
                results = UpdateServiceObject<ISAPICashReceiptEventService, ICashReceiptEvent>(container.CashReceiptEvent, out var updatedCashReceiptEvent).ToList();

                if (validationAssertion.Failed(results))
                {
                    return results;
                }

                if (updatedCashReceiptEvent != null)
                {
                    _updatedCashReceiptId = updatedCashReceiptEvent.Id;
                    _lastCreatedEventId = updatedCashReceiptEvent.EventId;
                }

                // This must follow the id assignment above, because PerformSecondarySaved looks up
                // journal transactions by _updatedCashReceiptId.
                PerformSecondarySaved(container);

                session.SubmitChanges();
            }

            // Reached after the template route or the existing-event route. Card details are
            // updated and changes are submitted again, so they are saved after the main update.
            UpdatePaymentDetailsIfRequired(container);
            session.SubmitChanges();

            return results;
        }

        /// <summary>
        /// Three conditions must hold: the container flag, a card on the event and banking details.
        /// Customer cards get their PaymentDetails updated, supplier cards their RefundDetails, and
        /// any other card type is skipped.
        /// </summary>
        private void UpdatePaymentDetailsIfRequired(IReceiveMoneyContainer container)
        {
            if (container.UpdatePaymentDetails)
            {
                if (container.CashReceiptEvent.CardId.HasValue && container.CashReceiptEvent.PaymentBankingDetails != null)
                {
                    if (container.CashReceiptCardType == CardType.Customer)
                    {
                        UpdateCustomerPaymentDetails(container.CashReceiptEvent.CardId.Value, container.CashReceiptEvent.PaymentBankingDetails as ICardPaymentDetails);
                    }
                    else if (container.CashReceiptCardType == CardType.Supplier)
                    {
                        UpdateSupplierRefundDetails(container.CashReceiptEvent.CardId.Value, container.CashReceiptEvent.PaymentBankingDetails as ICardPaymentDetails);
                    }
                }
            }
        }

        /// <summary>
        /// Copies name, number, notes and payment method onto the customer's payment details and
        /// saves the card. It does nothing when the details are null or the card is not a customer.
        /// </summary>
        public void UpdateCustomerPaymentDetails(int cardID, ICardPaymentDetails paymentDetails)
        {
            if (paymentDetails != null)
            { 
                var service = GetCardService();
                var card = service.GetItemById(cardID) as ICustomer;

                if (card != null)
                {
                    var cardPaymentDetails = card.PaymentDetails as ICardPaymentDetails;

                    cardPaymentDetails.CardName = paymentDetails.CardName;
                    cardPaymentDetails.CardNumber = paymentDetails.CardNumber;
                    cardPaymentDetails.Notes = paymentDetails.Notes;
                    cardPaymentDetails.PaymentMethodId = paymentDetails.PaymentMethodId;

                    service.UpdateItem(card);
                }
            }
        }

        /// <summary>
        /// Same copy as the customer version, but it targets a supplier's refund details and does
        /// nothing when the card is not a supplier.
        /// </summary>
        public void UpdateSupplierRefundDetails(int cardID, ICardPaymentDetails paymentDetails)
        {
            if (paymentDetails != null)
            {
                var service = GetCardService();
                var card = service.GetItemById(cardID) as ISupplier;

                if (card != null)
                {
                    var cardPaymentDetails = card.RefundDetails as ICardPaymentDetails;

                    cardPaymentDetails.CardName = paymentDetails.CardName;
                    cardPaymentDetails.CardNumber = paymentDetails.CardNumber;
                    cardPaymentDetails.Notes = paymentDetails.Notes;
                    cardPaymentDetails.PaymentMethodId = paymentDetails.PaymentMethodId;

                    service.UpdateItem(card);
                }
            }
        }
        
        /// <summary>
        /// Runs the base processing with the id cleared first. The finally block copies both fields
        /// into the out parameters whether or not processing throws.
        /// </summary>
        public void ProcessContainer(IReceiveMoneyContainer container, out int? updatedId, out string eventId)
        {
            try
            {
                _updatedCashReceiptId = null;
                ProcessContainer(container);
            }
            finally
            {
                updatedId = _updatedCashReceiptId;
                eventId = _lastCreatedEventId;
            }
        }

        /// <summary>
        /// Processes the container, then builds a fresh container from container.ResetParameters,
        /// either on the last account or from a template action.
        /// </summary>
        public ICompositeObject<IReceiveMoneyContainer> ProcessContainerWithReset(IReceiveMoneyContainer container, IEnumerable<IObjectSetVersion> objectSetVersions, out int? updatedId, out string eventId)
        {
            ProcessContainer(container, out updatedId, out eventId);
            return GetCompositeObjectNewContainer(container, objectSetVersions);
        }

        public bool ProcessContainer(IReceiveMoneyContainer container, out IEnumerable<IValidationResult> results, out int? updatedId, out string eventId)
        {
            try
            {
                _updatedCashReceiptId = null;
                return ProcessContainer(container, out results);
            }
            finally
            {
                updatedId = _updatedCashReceiptId;
                eventId = _lastCreatedEventId;
            }
        }

        /// <summary>
        /// When processing reports failure, no new container is built and null is returned. The
        /// results out parameter still carries the reasons.
        /// </summary>
        public ICompositeObject<IReceiveMoneyContainer> ProcessContainerWithReset(
            IReceiveMoneyContainer container,
            IEnumerable<IObjectSetVersion> objectSetVersions, out IEnumerable<IValidationResult> results,
            out int? updatedId, out string eventId)
        {
            if (!ProcessContainer(container, out results, out updatedId, out eventId))
            {
                return null;
            }
            return GetCompositeObjectNewContainer(container, objectSetVersions);
        }

        /// <summary>
        /// Loads the event by id, replaces it with the reversal the service builds, assigns a new
        /// next event id and shows the balance of the reversal's account.
        /// </summary>
        public ICompositeObject<IReceiveMoneyContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
        {
            var composite = GetCompositeObjectById(objectSetVersions, id);
            if (composite == null)
            {
                return null;
            }

            var container = composite.ObjectContainer as ReceiveMoneyContainer;
            if (container == null)
            {
                return null;
            }

            container.CashReceiptEvent = GetCashReceiptEventService().GetReversal(container.CashReceiptEvent);
            container.NextEventId = GetCashReceiptEventService().GetNextEventId();

            if (container.CashReceiptEvent != null && container.CashReceiptEvent.AccountId != null)
            {
                container.AccountBalance = GetAccountBalanceServices().GetItemByAccountId(container.CashReceiptEvent.AccountId.Value);
            }

            return composite;
        }

        /// <summary>
        /// Builds a new container from a create-from-template action: action, then template, then
        /// an event made from the template.
        /// </summary>
        public ICompositeObject<IReceiveMoneyContainer> GetCompositeObjectFromByActionId(
            IEnumerable<IObjectSetVersion> objectSetVersions, int actionId)
        {
            var composite = GetCompositeObject(objectSetVersions);
            if (composite == null)
            {
                return null;
            }

            var container = composite.ObjectContainer as ReceiveMoneyContainer;
            if (container == null)
            {
                return null;
            }

            container.CreateFromTemplateAction = GetCreateFromTemplateActionService().GetItemById(actionId);

            // If the action or its template is missing, CashReceiptEvent keeps whatever the base
            // composite set, and the remaining setup still runs.
            if (container.CreateFromTemplateAction != null)
            {
                var template = GetCashReceiptEventTemplateService().GetItemById(container.CreateFromTemplateAction.TemplateId);

                if (template != null)
                {
                    container.CashReceiptEvent = GetCashReceiptEventTemplateService().CreateEventFromTemplate(template);
                    container.NextEventId = GetCashReceiptEventService().GetNextEventId();
                    // A null SaveChanges on the template counts as false, so the template is not
                    // updated on save.
                    composite.ObjectContainer.UpdateTemplateOnSave = template.SaveChanges.GetValueOrDefault();
                }
            }

            container.PaymentDetails = GetCashReceiptEventService().GetNewPaymentDetails();
            container.IsFinanciallyEditable = GetCashReceiptEventService().IsFinanciallyEditable(container.CashReceiptEvent);
            // This flag is false when there is no event; otherwise it is asked for the event's id.
            container.IsJournalTransactionWithReconciledLine = container.CashReceiptEvent != null && GetPresentationService().JournalTransactionHasReconciledLineItemByBusinessEventId(container.CashReceiptEvent.Id);
            container.ResetPaymentMethods(GetPaymentMethodService().GetAllPaymentMethods());

            if (container.CashReceiptEvent != null && container.CashReceiptEvent.AccountId.HasValue)
            {
                container.AccountBalance = GetAccountBalanceServices().GetItemByAccountId(container.CashReceiptEvent.AccountId.Value);
            }

            return composite;
        }

        /// <summary>
        /// Restarts the form from the reset parameters the caller stored on the processed
        /// container.
        /// </summary>
        private ICompositeObject<IReceiveMoneyContainer> GetCompositeObjectNewContainer(IReceiveMoneyContainer container, IEnumerable<IObjectSetVersion> objectSetVersions)
        {
            return GetCompositeObjectNewContainer(objectSetVersions, container.ResetParameters);
        }

        /// <summary>
        /// When the container is ready for reconciliation, every line of every journal transaction
        /// of the saved event is marked cleared, and all of them are saved in a single call.
        /// </summary>
        private void PerformSecondarySaved(IReceiveMoneyContainer container)
        {
            //Finally, if the object is ready for reconciliation, mark the journal lines as cleared.
            if (container.IsReadyForReconciliation)
            {
                var journalService = GetJournalService();

                //We do not need to confirm the events belong to the company file.
                //This is because we have called UpdateItem() or AddItem() 
                //on the service underneath this method and the transactions of this event all belong to it. 
                var transactions = journalService.GetTransactionsByEvent(_updatedCashReceiptId.GetValueOrDefault()).ToArray();

                //As markasreconciled flags all transactions in the event as reconciled, preform the same process here.
                foreach (var transaction in transactions)
                {
                    foreach (var line in transaction.JournalLines)
                    {
                        line.Cleared = true;
                    }
                }

                journalService.UpdateJournalLinesClearStatus(transactions);
            }
        }
        
        /// <summary>
        /// Runs the operation named "InvokeReceiveMoneyProcess" through RunNewStack with the
        /// company file, container and warning flag, and returns its ReceiveMoneyProcessReturn.
        /// That return carries the validation results and the saved ids.
        /// </summary>
        public static CashReceiptService.ReceiveMoneyProcessReturn RunInNewStack(ICompanyFile companyFile, IReceiveMoneyContainer container, bool ignoreWarnings)
        {
            return RunNewStack.Execute<CashReceiptService.ReceiveMoneyProcessReturn>("InvokeReceiveMoneyProcess", companyFile, container, ignoreWarnings);
        }

        /// <summary>
        /// Only events flagged IsNew take the new-stack route. For example, editing a saved receipt
        /// returns false and is processed in the current session.
        /// </summary>
        private bool CanRunNewStack(IReceiveMoneyContainer container)
        {
            return container.CashReceiptEvent.IsNew;
        }
    }
}
