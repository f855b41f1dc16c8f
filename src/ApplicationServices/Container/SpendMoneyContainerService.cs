/*
 * Builds spend-money containers for a client and saves them back. Every loader (new, by id,
 * reversal, from a template action, from a helper) starts from the base composite object and then
 * fills in the cash payment event, its financial editability, the account, the next event id and,
 * on most paths, the account balance. Saving goes through the base ProcessContainer overloads into
 * the overridden PerformProcessing, which stores the saved event's Uid, Id, EventId and lifecycle
 * Uid in instance fields. The out-parameter overloads then read those fields back, so one instance
 * holds per-save state between those calls. Document linking and attachments are passed to the
 * in-tray and attachment services, keyed by "SpendMoneyUID".
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VALNEVIK.ARLive.Dynamic;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Attachment.Entities;
using VALNEVIK.Huxley.API.Banking.Entities;
using VALNEVIK.Huxley.API.Banking.Services;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.EventTemplates;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.ApplicationServices.Document;
using VALNEVIK.Huxley.ApplicationServices.Banking.Helpers;
using VALNEVIK.Huxley.ApplicationServices.Attachment;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Accounting;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.EntityServices.RecurringTransaction;
using VALNEVIK.Huxley.Services.API.Events;
using VALNEVIK.Huxley.Services.API.Journal;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using SpendMoneyProcessReturn = VALNEVIK.Huxley.Services.Accounting.EventManagement.CashPaymentService.SpendMoneyProcessReturn;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(ISpendMoneyContainerService), ProductCode.Accounting, ComplianceRegion.Generic)]
    [EndpointContract(typeof(ISpendMoneyContainerService))]
    public partial class SpendMoneyContainerService : ObjectContainerBusinessServiceBase<SpendMoneyContainer, ISpendMoneyContainer>,
        ISpendMoneyContainerService
    {

        public SpendMoneyContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Result of the last PerformProcessing run. The out-parameter ProcessContainer overloads
        /// reset it to null before a run and copy it out afterwards.
        /// </summary>
        private Guid? _updatedCashPaymentUid;
        private int? _updatedCashPaymentId;
        /// <summary>
        /// Unlike the Uid and Id fields, the ProcessContainer overloads do not reset this or
        /// _savedLifecycleUid before a run, so each keeps the value from the last run that set it.
        /// </summary>
        private string _lastCreatedEventId;
        /// <summary>
        /// Set only on the new-stack path, from verdict.LifecycleUID, which becomes Guid.Empty when
        /// the verdict carries null.
        /// </summary>
        private Guid _savedLifecycleUid;
        /// <summary>
        /// Service instances are created on first use through CreateService by the accessors below
        /// and cached for the life of this instance.
        /// </summary>
        private IInTrayContainerService _inTrayContainerService;
        private IAttachmentService _attachmentService;
        private ISAPICreateFromTemplateActionService _createFromTemplateActionService;
        private ISAPICashPaymentEventTemplateService _cashPaymentEventTemplateService;
        private ISAPICashPaymentEventService _cashPaymentEventService;
        private ISAPIJournalService _journalService;
        private ISAPIAccountService _accountService;
        private ISAPIAccountBalanceService _accountBalanceService;
        private ISAPICardService _cardService;
        private ISAPICategoryService _categoryService;
        private IPresentationService _presentationService;
        private IDefaultAccountSettingsService _defaultAccountSettingsService;

        /// <summary>
        /// Creates the in-tray service on the first read and returns the cached one after that.
        /// </summary>
        private IInTrayContainerService InTrayContainerService
        {
            get { return _inTrayContainerService ?? (_inTrayContainerService = CreateService<IInTrayContainerService>()); }
        }

        private IAttachmentService AttachmentService
        {
            get { return _attachmentService ?? (_attachmentService = CreateService<IAttachmentService>()); }
        }

        /// <summary>
        /// A null document is rejected with ArgumentException before the in-tray service is called;
        /// otherwise that service's validation results are returned unchanged.
        /// </summary>
        public IEnumerable<IValidationResult> LinkDocument(ILinkedDocument document)
        {
            if (document == null)
            {
                throw new ArgumentException("Can not link without a Document reference", "document");
            }

            return InTrayContainerService.LinkDocument(document);
        }

        public IEnumerable<IValidationResult> UnlinkDocument(ILinkedDocument document)
        {
            if (document == null)
            {
                throw new ArgumentException("Can not unlink without a Document reference", "document");
            }

            // The caller's document is changed in place: its lifecycle Uid is cleared before it
            // goes to the in-tray service, so the document is no longer tied to a business event
            // lifecycle.
            document.BusinessEventLifecycleUid = Guid.Empty;
            return InTrayContainerService.UnlinkDocument(document);
        }

        /// <summary>
        /// Runs the base setup first, then fills company preferences, default accounts and user
        /// preferences. It then loads seven lookup sets (tax code types, documentation
        /// descriptions, comment types, day/month terms, BAS taxable, extended tax codes and BAS
        /// reporting codes) into the composite.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<SpendMoneyContainer> composite)
        {
            base.SetupCompositeObject(composite);

            SetCompanyPreferences(composite);
            SetDefaultAccounts(composite);
            SetUserPreferences(composite);
            SetLookupValues(composite, SetType.TaxCodeType);
            SetLookupValues(composite, SetType.DocumentationDescription);
            SetLookupValues(composite, SetType.CommentType);
            SetLookupValues(composite, SetType.NumberOfDaysMonthTermType);
            SetLookupValues(composite, SetType.BasTaxable);
            SetLookupValues(composite, SetType.ExtendedTaxCodeType);
            SetLookupValues(composite, SetType.EnableReportingBasTaxCodes);
        }

        /// <summary>
        /// Gives a blank spend-money form. Account precedence is the caller's last used account,
        /// and otherwise the Id of the visible bank-or-credit account that the account service
        /// returns. For example, lastUsedAccountId 12 puts account 12 in the container, and the
        /// next event id and balance are looked up for 12. Returns null when the base composite has
        /// no SpendMoneyContainer.
        /// </summary>
        public ICompositeObject<ISpendMoneyContainer> GetCompositeObjectNewContainer(IEnumerable<IObjectSetVersion> objectSetVersions, int? lastUsedAccountId)
        {
            var compositeObject = GetCompositeObject(objectSetVersions);
            var container = compositeObject?.ObjectContainer as SpendMoneyContainer;

            if (container == null)
            {
                return null;
            }

            var eventService = GetCashPaymentEventService();
            container.CashPaymentEvent = eventService.GetNewItem();
            container.IsFinanciallyEditable = eventService.IsFinanciallyEditable(container.CashPaymentEvent);

            if (lastUsedAccountId != null)
            {
                container.AccountId = lastUsedAccountId;
            }
            else
            {
                container.AccountId = GetAccountService().GetVisibleItemWithBankOrCredit().Id;
            }

            // GetValueOrDefault passes 0 when AccountId is still null.
            container.NextEventId = GetCashPaymentEventService().GetNextEventId(container.AccountId.GetValueOrDefault());

            // The balance is loaded only when an account was chosen; otherwise AccountBalance
            // keeps its default.
            if (container.AccountId!=null)
            {
                container.AccountBalance = GetAccountBalanceService().GetItemByAccountId(container.AccountId.Value);
            }

            return compositeObject;
        }

        /// <summary>
        /// Called when a composite is built for an existing event. It loads the full event, its
        /// editability and the approved/reconciled status flags for that id.
        /// </summary>
        protected override void SetupContainerObjectById(SpendMoneyContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);

            // Retrieve the cash payment event with all data.
            var cashPaymentEventService = GetCashPaymentEventService();
            container.CashPaymentEvent = cashPaymentEventService.GetItemById(id);
            container.IsFinanciallyEditable = cashPaymentEventService.IsFinanciallyEditable(container.CashPaymentEvent);
            // The presentation service returns a flags value. Each of the two flags tested below
            // maps to its own container property, so both can be true at once.
            var businessEventApprovedReconciledStatus = GetPresentationService().GetBusinessEventApprovedReconciledStatus(id);
            container.IsJournalTransactionWithReconciledLine = 
                businessEventApprovedReconciledStatus.HasFlag(BusinessEventApprovedReconciledStatus.JournalTransactionWithReconciledLine);
            // only if journal transaction is also approved
            container.IsApprovedMatchTransaction =
                businessEventApprovedReconciledStatus.HasFlag(BusinessEventApprovedReconciledStatus.ApprovedJournalTransaction);

            // The event's account replaces the container's account only when the event has one;
            // otherwise the value left by the base setup stays.
            if (container.CashPaymentEvent?.AccountId != null)
            {
                container.AccountId = container.CashPaymentEvent.AccountId;
            }
        }

        /// <summary>
        /// Loads the original event through GetCompositeObjectById, which runs
        /// SetupContainerObjectById. It then replaces that event with the reversal the event
        /// service derives from it, so editability and the balance below describe the reversal, not
        /// the original.
        /// </summary>
        public ICompositeObject<ISpendMoneyContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
        {
            var compositeObject = GetCompositeObjectById(objectSetVersions, id);
            var container = compositeObject?.ObjectContainer as SpendMoneyContainer;
            if (container == null)
            {
                return null;
            }

            var eventService = GetCashPaymentEventService();
            container.CashPaymentEvent = eventService.GetReversal(compositeObject.ObjectContainer.CashPaymentEvent);
            container.IsFinanciallyEditable = eventService.IsFinanciallyEditable(container.CashPaymentEvent);
            // LastReverseId takes the next reversal event id from the service. It does not depend
            // on the event being reversed.
            container.LastReverseId = GetCashPaymentEventService().GetNextReversalEventId();

            // The balance is loaded only when a reversal was produced and it carries an account.
            if (container.CashPaymentEvent != null)
            {
                if (container.CashPaymentEvent.AccountId != null)
                {
                    container.AccountBalance = GetAccountBalanceService().GetItemByAccountId(container.CashPaymentEvent.AccountId.Value);
                }
            }

            return compositeObject;
        }

        /// <summary>
        /// Starts a new event for the account named by the helper. Unlike
        /// GetCompositeObjectNewContainer, it sets no IsFinanciallyEditable and no AccountBalance,
        /// but it does supply a blank NewEventLine.
        /// </summary>
        public ICompositeObject<ISpendMoneyContainer> GetNewContainerObjectBySpendMoneyHelper(
            IEnumerable<IObjectSetVersion> objectSetVersions,
            ISpendMoneyHelperObject spendMoneyHelper)
        {
            var compositeObject = GetCompositeObject(objectSetVersions);
            var container = compositeObject?.ObjectContainer as SpendMoneyContainer;
            if (container == null)
            {
                return null;
            }

            container.AccountId = spendMoneyHelper.EventAccountId;
            container.CashPaymentEvent = GetCashPaymentEventService().GetNewItem();

            container.NextEventId = GetCashPaymentEventService().GetNextEventId(spendMoneyHelper.EventAccountId);

            container.NewEventLine = GetCashPaymentEventService().GetNewLine();

            return compositeObject;
        }

        /// <summary>
        /// Builds a new container from a create-from-template action. The action supplies the
        /// custom number settings, and its template, if found, supplies the event and whether the
        /// template is updated on save. A missing action or template leaves the event the base
        /// composite produced.
        /// </summary>
        public ICompositeObject<ISpendMoneyContainer> GetCompositeObjectFromByActionId(
            IEnumerable<IObjectSetVersion> objectSetVersions, 
            int actionId, 
            int? lastUsedAccountId)
        {
            var compositeObject = GetCompositeObject(objectSetVersions);
            var container = compositeObject?.ObjectContainer as SpendMoneyContainer;
            
            if (container == null)
            {
                return null;
            }

            var createFromTemplateAction = GetCreateFromTemplateActionService().GetItemById(actionId);
            if (createFromTemplateAction != null)
            {
                container.CustomNumber = createFromTemplateAction.CustomNumber;
                container.UseCustomNumber = createFromTemplateAction.UseCustomNumber;

                var eventTemplate = GetCashPaymentEventTemplateService().GetItemById(createFromTemplateAction.TemplateId);
                if (eventTemplate != null)
                {
                    compositeObject.ObjectContainer.CashPaymentEvent = GetCashPaymentEventTemplateService().CreateEventFromTemplate(eventTemplate);
                    // A null SaveChanges on the template counts as false.
                    compositeObject.ObjectContainer.UpdateTemplateOnSave = eventTemplate.SaveChanges ?? false;
                }
            }

            container.IsFinanciallyEditable = GetCashPaymentEventService().IsFinanciallyEditable(container.CashPaymentEvent);

            // Account precedence: the caller's last used account, then the account on the event
            // from the template, then the visible bank-or-credit account. For example,
            // lastUsedAccountId null and a template event with account 7 gives account 7.
            if (lastUsedAccountId != null)
            {
                container.AccountId = lastUsedAccountId;
            }
            else
            {
                if (compositeObject.ObjectContainer.CashPaymentEvent?.AccountId != null)
                {
                    container.AccountId = compositeObject.ObjectContainer.CashPaymentEvent.AccountId;
                }
                else
                {
                    container.AccountId = GetAccountService().GetVisibleItemWithBankOrCredit().Id;
                }
            }

            if (container.AccountId!=null)
                container.AccountBalance = GetAccountBalanceService().GetItemByAccountId(container.AccountId.Value);

            // A custom number from the action replaces the generated next event id. The id is
            // fetched only when there is no action or the action does not use one, and it relies
            // on AccountId having been set by the branch above.
            if (createFromTemplateAction == null || !createFromTemplateAction.UseCustomNumber)
            {
                container.NextEventId = GetCashPaymentEventService().GetNextEventId(container.AccountId.Value);
            }

            return compositeObject;
        }

        /// <summary>
        /// Each Get...Service accessor below follows the same pattern: create through CreateService
        /// on the first call, then return the cached field.
        /// </summary>
        private ISAPICreateFromTemplateActionService GetCreateFromTemplateActionService()
        {
            if (_createFromTemplateActionService == null)
            {
                _createFromTemplateActionService = CreateService<ISAPICreateFromTemplateActionService>();
            }
            return _createFromTemplateActionService;
        }

        private ISAPICashPaymentEventTemplateService GetCashPaymentEventTemplateService()
        {
            if (_cashPaymentEventTemplateService == null)
            {
                _cashPaymentEventTemplateService = CreateService<ISAPICashPaymentEventTemplateService>();
            }
            return _cashPaymentEventTemplateService;
        }

        private ISAPICashPaymentEventService GetCashPaymentEventService()
        {
            if (_cashPaymentEventService == null)
            {
                _cashPaymentEventService = CreateService<ISAPICashPaymentEventService>();
            }
            return _cashPaymentEventService;
        }

        private ISAPIJournalService GetJournalService()
        {
            if (_journalService == null)
            {
                _journalService = CreateService<ISAPIJournalService>();
            }
            return _journalService;
        }

        private ISAPIAccountService GetAccountService()
        {
            if (_accountService == null)
            {
                _accountService = CreateService<ISAPIAccountService>();
            }
            return _accountService;
        }

        private ISAPIAccountBalanceService GetAccountBalanceService()
        {
            if (_accountBalanceService == null)
            {
                _accountBalanceService = CreateService<ISAPIAccountBalanceService>();
            }
            return _accountBalanceService;
        }

        private ISAPICardService GetCardService()
        {
            if (_cardService == null)
            {
                _cardService = CreateService<ISAPICardService>();
            }
            return _cardService;
        }

        private ISAPICategoryService GetCategoryService()
        {
            if (_categoryService == null)
            {
                _categoryService = CreateService<ISAPICategoryService>();
            }
            return _categoryService;
        }

        private IPresentationService GetPresentationService()
        {
            if (_presentationService == null)
            {
                _presentationService = CreateService<IPresentationService>();
            }
            return _presentationService;
        }

        private IDefaultAccountSettingsService GetDefaultAccountSettingsService()
        {
            if (_defaultAccountSettingsService == null)
            {
                _defaultAccountSettingsService = CreateService<IDefaultAccountSettingsService>();
            }
            return _defaultAccountSettingsService;
        }


        /// <summary>
        /// Rejects a container with no cash payment event by throwing before any processing starts.
        /// </summary>
        protected override void PreValidateContainer(ISpendMoneyContainer container)
        {
            if (container.CashPaymentEvent == null)
            {
                throw new ArgumentException("You must provide an CashPaymentEvent to process", "container");
            }
        }

        /// <summary>
        /// Saves either the template being edited or the cash payment event. New events go through
        /// RunInNewStack and return its results directly. Template edits and existing events are
        /// validated here, stop on errors, and stop on warnings unless ignoreWarnings is set. They
        /// are then written through the session, and SubmitChanges runs only for them.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, ISpendMoneyContainer container, bool ignoreWarnings)
        {
            if (container.CashPaymentEvent == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }

            var results = Enumerable.Empty<IValidationResult>();
            // The validation context is shared through the session memoizer, so setting
            // IgnoreWarnings here affects the validation and updates that run later in this call.
            var validationContext = session.Memoizer.GetProperty<IValidationContext>();
            validationContext.IgnoreWarnings = ignoreWarnings;

            if (container.IsInEditTemplateMode)
            {
                // The template is found through the action id on the container. The event's values
                // are copied onto the template, and the template, not the event, is validated and
                // updated.
                var templateId = GetCreateFromTemplateActionService().GetTemplateIdById(container.ActionId);
                var template = GetCashPaymentEventTemplateService().GetItemById(session, templateId);
                GetCashPaymentEventTemplateService().CopyEventToTemplate(container.CashPaymentEvent, template);

                results = ValidateObject(template, session);
                if (results.Any(v => v.Severity == Severity.Error))
                {
                    return results;
                }

                if (!ignoreWarnings)
                {
                    if (results.Any(v => v.Severity == Severity.Warning))
                    {
                        return results;
                    }
                }

                // Warnings have already been checked above, so the context is set to ignore them
                // before UpdateItem runs.
                validationContext.IgnoreWarnings = true;
                GetCashPaymentEventTemplateService().UpdateItem(session, template);
            }
            else
            {
                ICashPaymentEvent processedEvent;

                // check the new stack condition as processing
                if (CanRunNewStack(container))
                {
                    // The event is replaced by a clone before the recurring template update and
                    // the new-stack run, so those steps work on the copy now held by the
                    // container.
                    container.CashPaymentEvent = (ICashPaymentEvent)((ISAPICashPaymentEvent)container.CashPaymentEvent).Clone();
                    UpdateRecurringTemplate(session, container);
                    var verdict = RunInNewStack(CompanyFile, container, ignoreWarnings);
                    // A null verdict is turned into InvalidOperationException instead of returning
                    // no results.
                    if (verdict == null)
                    {
                        // can occur if the new stack runner is configured to not use the new stack
                        throw new InvalidOperationException("Spend Money container service returned no value");
                    }
                    // set the branch conditionals
                    _updatedCashPaymentUid = verdict.UpdatedCashPaymentUid;
                    _updatedCashPaymentId = verdict.UpdatedCashPaymentId;
                    _lastCreatedEventId  = verdict.LastCreatedEventId;
                    // A null LifecycleUID from the verdict is stored as Guid.Empty.
                    _savedLifecycleUid = verdict.LifecycleUID ?? default(Guid);

                    return verdict.ValidationResults;
                }

                // This path is reached only for existing events, because CanRunNewStack returns
                // true for every new event.
                results = ValidateObject(container.CashPaymentEvent, session, context);
                if (results.Any(v => v.Severity == Severity.Error))
                {
                    return results;
                }

                if (!ignoreWarnings)
                {
                    if (results.Any(v => v.Severity == Severity.Warning))
                    {
                        return results;
                    }
                }

                (container.CashPaymentEvent as ISAPICashPaymentEvent).UseSuppliedUid = true;

                // Writes the event through the cash payment event service. processedEvent receives
                // the saved event, and its results are gated on errors only, since warnings were
                // handled above.
                results = UpdateServiceObject<ISAPICashPaymentEventService, ICashPaymentEvent>(container.CashPaymentEvent, out processedEvent);

                if (results.Any(v => v.Severity == Severity.Error))
                {
                    return results;
                }

                // The result fields are set only when the service returned an event.
                // PerformSecondarySaved below reads _updatedCashPaymentId, so it must run after
                // this block.
                if (processedEvent != null)
                {
                    _updatedCashPaymentUid = processedEvent.UID;
                    _updatedCashPaymentId = processedEvent.Id;
                    _lastCreatedEventId = processedEvent.EventId;
                }

                PerformSecondarySaved(container);
            }

            // Reached only by the template and existing-event paths; the new-stack path has
            // already returned.
            session.SubmitChanges();
            return results;
        }

        /// <summary>
        /// Clears the Uid and Id before processing so stale values from an earlier save are not
        /// reported. The finally block copies all four fields into the out parameters whichever way
        /// ProcessContainer leaves.
        /// </summary>
        public void ProcessContainer(ISpendMoneyContainer container,
            out int? updatedId, out string eventId, out Guid? updatedUid, out Guid savedLifecycleUid)
        {
            try
            {
                _updatedCashPaymentUid = null;
                _updatedCashPaymentId = null;
                ProcessContainer(container);
            }
            finally
            {
                updatedUid = _updatedCashPaymentUid;
                updatedId = _updatedCashPaymentId;
                eventId = _lastCreatedEventId;
                savedLifecycleUid = _savedLifecycleUid;
            }
        }

        /// <summary>
        /// Same as the overload above, but also passes back the validation results and returns the
        /// bool from the base ProcessContainer overload.
        /// </summary>
        public bool ProcessContainer(ISpendMoneyContainer container, out IEnumerable<IValidationResult> results,
            out int? updatedId, out string eventId, out Guid? updatedUid, out Guid savedLifecycleUid)
        {
            try
            {
                _updatedCashPaymentUid = null;
                _updatedCashPaymentId = null;
                return ProcessContainer(container, out results);
            }
            finally
            {
                updatedUid = _updatedCashPaymentUid;
                updatedId = _updatedCashPaymentId;
                eventId = _lastCreatedEventId;
                savedLifecycleUid = _savedLifecycleUid;
            }
        }

        /// <summary>
        /// Always builds a fresh new container for accountId after processing, whatever the
        /// processing reported.
        /// </summary>
        public ICompositeObject<ISpendMoneyContainer> ProcessContainerWithReset(ISpendMoneyContainer container, IEnumerable<IObjectSetVersion> clientCacheState, 
            int? accountId, out int? updatedId, out string eventId, out Guid? updatedUid, out Guid savedLifecycleUid)
        {
            ProcessContainer(container, out updatedId, out eventId, out updatedUid, out savedLifecycleUid);
            return GetCompositeObjectNewContainer(clientCacheState, accountId);
        }

        /// <summary>
        /// Builds the fresh container only when processing returned true; otherwise it returns null
        /// and the caller reads results instead.
        /// </summary>
        public ICompositeObject<ISpendMoneyContainer> ProcessContainerWithReset(ISpendMoneyContainer container, IEnumerable<IObjectSetVersion> clientCacheState, 
            int? accountId, out IEnumerable<IValidationResult> results, out int? updatedId, out string eventId, out Guid? updatedUid, out Guid savedLifecycleUid)
        {
            return ProcessContainer(container, out results, out updatedId, out eventId, out updatedUid, out savedLifecycleUid)
                       ? GetCompositeObjectNewContainer(clientCacheState, accountId) : null;
        }

        /// <summary>
        /// Performs the secondary save - this is independent of the other saves
        /// THIS IS HORRIBLE!  MANUAL BOOKEEPING!
        /// </summary>
        private void PerformSecondarySaved(ISpendMoneyContainer container)
        {

            // Only containers flagged ready for reconciliation get their journal lines marked as
            // cleared.
            if (!container.IsReadyForReconciliation) return;

            var journalService = GetJournalService();
            // Uses the Id stored by PerformProcessing. GetValueOrDefault gives 0 when no Id was
            // recorded.
            var transactions = journalService.GetTransactionsByEvent(_updatedCashPaymentId.GetValueOrDefault()).ToArray();

            foreach (var transaction in transactions)
            {

                foreach (var line in transaction.JournalLines)
                {
                    line.Cleared = true;
                }

            }

            // Every line of every transaction was set to Cleared above, and the whole set is
            // written back in one call.
            journalService.UpdateJournalLinesClearStatus(transactions);

        }

        /// <summary>
        /// Runs the spend-money process through RunNewStack under the operation name
        /// "InvokeSpendMoneyProcess", passing the company file, container and warning flag, and
        /// returns its typed result. PerformProcessing treats a null result as an error.
        /// </summary>
        public static SpendMoneyProcessReturn RunInNewStack(ICompanyFile companyFile,
            ISpendMoneyContainer container, bool ignoreWarnings)
        {
            return RunNewStack.Execute<SpendMoneyProcessReturn>(
                "InvokeSpendMoneyProcess", companyFile, container, ignoreWarnings);
        }

        /// <summary>
        /// Only new events take the new-stack path; existing events are saved in process by
        /// PerformProcessing.
        /// </summary>
        private bool CanRunNewStack(ISpendMoneyContainer container)
        {
            return container.CashPaymentEvent.IsNew;
        }

        /// <summary>
        /// Passes the request to the attachment service and returns its counts unchanged.
        /// </summary>
        public Dictionary<string, int> GetCount(string relationshipKey, List<string> relationshipIds)
        {
            return AttachmentService.GetCount(relationshipKey, relationshipIds);
        }

        /// <summary>
        /// Uses the same "SpendMoneyUID" key that GetAttachments queries, so itemKey should be the
        /// event Uid string for the document to be found again.
        /// </summary>
        public bool Attach(string itemKey, string documentKey)
        {
            var relationship = new AttachmentRelationship
            {
                Key = "SpendMoneyUID",
                Value = itemKey
            };

            return AttachmentService.UpdateRelationship(documentKey, relationship);
        }

        public ICompositeObject<ISpendMoneyContainer> GetSpendMoneyContainerById(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
        {
            // DefaultAccounts entries are dropped from the client's set versions before the
            // composite is built.
            objectSetVersions = objectSetVersions?.Where(s => s.SetType != SetType.DefaultAccounts);
            // Uses the base single-argument builder, so no account, next event id or balance is
            // set here; only the event and its editability are filled in.
            var compositeObject = GetCompositeObjectNewContainer(objectSetVersions);
            var container = compositeObject?.ObjectContainer;
            if (container == null)
            {
                return null;
            }

            var eventService = GetCashPaymentEventService();
            container.CashPaymentEvent = eventService.GetItemById(id, false);
            container.IsFinanciallyEditable = eventService.IsFinanciallyEditable(container.CashPaymentEvent);

            return compositeObject;
        }

        /// <summary>
        /// Collects the attachments stored against the event Uid, then wraps the earliest received
        /// one as the linked document. The linked document is null when there are none.
        /// </summary>
        public IConveyLinkedDocumentsContainer GetLinkedDocuments(int? id, Guid? eventUid, Guid? lifecycleUid)
        {
            var container = ARLiveDynamicType<IConveyLinkedDocumentsContainer>.NewInstance();

            // Get attachments stored for given event.
            container.LinkedDocuments = GetAttachments(eventUid);

            // Get the first received document
            container.LinkedDocument = GetLinkedDocument(container.LinkedDocuments, id, eventUid, lifecycleUid);

            return container;
        }

        private IDocument[] GetAttachments(Guid? businessEventUid)
        {
            // A null or empty Uid gives an empty array without calling the attachment service.
            if ((businessEventUid ?? Guid.Empty) == Guid.Empty)
            {
                // Return empty list because we cannot query against a new Spend Money (as we do not have a unique BusinessEventUid)
                return new IDocument[] { };
            }

            var eventUid = businessEventUid.ToString();

            var attachmentResponse = AttachmentService.Documents(new AttachmentRelationship {Key = "SpendMoneyUID", Value = eventUid});

            // An error from the attachment service is also reported as an empty array, so callers
            // cannot tell it apart from an event with no attachments.
            if (attachmentResponse.ErrorGettingDocument)
            {
                return new IDocument[] { };
            }

            return attachmentResponse.Documents.ToArray();
        }

        /// <summary>
        /// Returns null for no documents. Otherwise it links the earliest ReceivedOn document to
        /// the event, using id 0 when id is null and the event Uid as a string.
        /// </summary>
        private static ILinkedDocument GetLinkedDocument(IEnumerable<IDocument> documents, int? id, Guid? eventUid, Guid? lifecycleUid)
        {
            // Get document order by whatever is first (it is assumed that the linked document folder will never get big enough to worry about sorting criteria).
            var document = documents.OrderBy(d => d.ReceivedOn).FirstOrDefault();
            if (document == null)
            {
                return null;
            }

            var linkedDocument = ARLiveDynamicType<ILinkedDocument>.NewInstance();
            linkedDocument.BusinessEventId = id ?? 0;
            // A null or empty lifecycle Uid is replaced by a new Guid on each call, so repeated
            // calls for an unsaved event give different lifecycle Uids.
            linkedDocument.BusinessEventLifecycleUid = lifecycleUid == null || lifecycleUid == Guid.Empty ? Guid.NewGuid() : lifecycleUid.Value;
            linkedDocument.BusinessEventUid = eventUid?.ToString();
            // Guid.Parse throws FormatException if the document's id is not in Guid format.
            linkedDocument.DocumentId = Guid.Parse(document.DocumentId);
            linkedDocument.Document = document;

            return linkedDocument;
        }

        /// <summary>
        /// Passes the request to the in-tray service and returns its metadata unchanged.
        /// </summary>
        public IDocument GetDocumentMetadata(string documentId)
        {
            return InTrayContainerService.GetDocumentMetadata(documentId);
        }
    }
}
