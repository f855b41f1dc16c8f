/*
 * Loads, prepares, saves and deletes general journal entries (general accounting events) for a
 * record-journal screen, and links or lists documents attached to them. Loading fills a composite
 * with lookup and preference sets, then puts a new, existing, reversed or template-built event on
 * the container and recomputes its editable, deletable and reconciled flags. Saving runs through
 * PerformProcessing, which either writes the event back into its template or hands the container
 * to a named process run through RunNewStack. The resulting event id is kept in a private field
 * that the ProcessContainer overloads clear before processing and read back afterwards. Deletes
 * also go through RunNewStack, and any error result is raised as a HuxleyValidationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.ARLive.Dynamic;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.ApplicationServices.Attachment;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.EntityServices.RecurringTransaction;
using VALNEVIK.Huxley.Services.API.Events;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Services.Accounting.EventManagement;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Utilities;
using IService = VALNEVIK.Huxley.API.Services.Core.IService;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IRecordJournalContainerService))]
    [EndpointContract(typeof(IRecordJournalContainerService))]
    public class RecordJournalContainerService : ObjectContainerBusinessServiceBase<RecordJournalContainer, IRecordJournalContainer>,
                                                 IRecordJournalContainerService
    {
        /// <summary>
        /// Event id produced by the last save; PerformProcessing is the only place here that sets
        /// it, and the ProcessContainer overloads reset it to null first and return it through
        /// their out parameter.
        /// </summary>
        private int? _updatedRecordJournalId;
        /// <summary>
        /// The service fields below start null and are created on first use by their getters, then
        /// reused for the lifetime of this instance.
        /// </summary>
        private ISAPIGeneralAccountingEventService _generalAccountingEventService;
        private IPresentationService _presentationService;
        private ISAPIGeneralAccountingEventTemplateService _generalAccountingEventTemplateService;
        private ISAPICreateFromTemplateActionService _createFromTemplateActionService;
        private IInTrayContainerService _inTrayContainerService;
        private IAttachmentService _attachmentService;

        /// <summary>
        /// Initializes a new instance of the <see cref="RecordJournalContainerService" /> class.
        /// </summary>
        /// <param name="cf">The cf.</param>
        public RecordJournalContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        protected override void SetupCompositeObject(CompositeObjectBase<RecordJournalContainer> composite)
        {
            // The base setup runs first so the composite exists before the preference and lookup
            // sets are added to it.
            base.SetupCompositeObject(composite);

            SetUserPreferences(composite);
            SetCompanyPreferences(composite);
            SetCompanySettings(composite);
            SetDefaultAccounts(composite);
            SetLookupValues(composite, SetType.IntegrationGLAccounts);
            SetLookupValues(composite, SetType.SalesPersons);
            SetLookupValues(composite, SetType.TradingTerms);
            SetLookupValues(composite, SetType.TaxCodes);
            // Employee payroll and reimbursement data go in as reference values, while the four
            // sets above go in as lookup values.
            SetReferenceValues(composite, SetType.EmployeePayrollDetails);
            SetReferenceValues(composite, SetType.Reimbursement);
        }

        protected override void SetupContainerObjectById(RecordJournalContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);

            // Loads the stored event by id; the flags set in InitialiseContainerObject depend on
            // it, so the event must be assigned before that call.
            container.GeneralAccountingEvent = GetGeneralAccountingEventService().GetItemById(id);
            InitialiseContainerObject(container);
        }

        public override void SetupContainerObjectNewContainer(RecordJournalContainer container)
        {
            base.SetupContainerObjectNewContainer(container);

            container.GeneralAccountingEvent = GetGeneralAccountingEventService().GetNewItem();
            // A new entry is shown with the next event number the service would issue.
            container.NextEventId = GetGeneralAccountingEventService().GetNextEventId();
            InitialiseContainerObject(container);
        }

        public ICompositeObject<IRecordJournalContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
        {
            // Loads the original event first; the reversal is built from that loaded event, not
            // from the id.
            var composite = GetCompositeObjectById(objectSetVersions, id);

            if (composite == null)
            {
                return null;
            }
            var container = composite.ObjectContainer as RecordJournalContainer;
            if (container == null)
            {
                return null;
            }

            // Replaces the loaded event with its reversal, so saving this container records a new
            // reversing entry rather than editing the original.
            container.GeneralAccountingEvent = GetGeneralAccountingEventService().GetReversal(container.GeneralAccountingEvent);
            // The reversal is numbered as a new entry, so it takes the next event id.
            container.NextEventId = GetGeneralAccountingEventService().GetNextEventId();
            InitialiseContainerObject(container);

            return composite;

        }


        public ICompositeObject<IRecordJournalContainer> GetCompositeObjectFromByActionId(IEnumerable<IObjectSetVersion> objectSetVersions, int actionId)
        {
            // Starts from a blank composite; if the action or its template is missing, that blank
            // composite is returned as is.
            var composite = GetCompositeObject(objectSetVersions);
            if (composite == null)
            {
                return null;
            }
            var container = composite.ObjectContainer as RecordJournalContainer;
            if (container == null)
            {
                return null;
            }

            var createFromTemplateActionService = GetCreateFromTemplateActionService();
            var action = createFromTemplateActionService.GetItemById(actionId);
            if (action != null)
            {
                // The custom-number settings come from the action and are copied even when its
                // template is not found.
                container.CustomNumber = action.CustomNumber;
                container.UseCustomNumber = action.UseCustomNumber;
                var templateService = GetGeneralAccountingEventTemplateService();
                var template = templateService.GetItemById(action.TemplateId);
                if (template != null)
                {
                    container.GeneralAccountingEvent = (IGeneralAccountingEvent)templateService.CreateEventFromTemplate(template);
                    // A null SaveChanges on the template counts as false, so the template is only
                    // updated on save when it is explicitly set.
                    container.UpdateTemplateOnSave = template.SaveChanges.GetValueOrDefault();
                    // When the action supplies its own number, NextEventId is left unset so it
                    // does not compete with the custom number.
                    if (!container.UseCustomNumber)
                    {
                        container.NextEventId = GetGeneralAccountingEventService().GetNextEventId();
                    }
                    InitialiseContainerObject(container);
                }
            }

            return composite;

        }

        /// <summary>
        /// Recomputes the edit, delete and reconciliation flags from the event now on the
        /// container; it is called after every load or replacement of the event.
        /// </summary>
        private void InitialiseContainerObject(RecordJournalContainer container)
        {
            container.IsFinanciallyEditable = GetGeneralAccountingEventService().IsFinanciallyEditable(container.GeneralAccountingEvent);
            container.IsFinanciallyDeletable = GetGeneralAccountingEventService().IsFinanciallyDeletable(container.GeneralAccountingEvent);
            // Only stored events (id above zero) can have reconciled lines, so the presentation
            // lookup is skipped for new, unsaved events and the flag keeps its default.
            if (container.GeneralAccountingEvent.Id > 0)
            {
                container.IsBusinessEventReconciled = GetPresentationService().JournalTransactionHasReconciledLineItemByBusinessEventId(container.GeneralAccountingEvent.Id);
            }
        }

        private ISAPIGeneralAccountingEventService GetGeneralAccountingEventService()
        {
            // Creates the service on the first call and caches it in the field, so every later
            // call reuses the same instance.
            return _generalAccountingEventService ?? (_generalAccountingEventService = CreateService<ISAPIGeneralAccountingEventService>());
        }
        private IPresentationService GetPresentationService()
        {
            return _presentationService ?? (_presentationService = this.CreateService<IPresentationService>());
        }

        private ISAPIGeneralAccountingEventTemplateService GetGeneralAccountingEventTemplateService()
        {
            return _generalAccountingEventTemplateService ?? (_generalAccountingEventTemplateService = this.CreateService<ISAPIGeneralAccountingEventTemplateService>());
        }

        private ISAPICreateFromTemplateActionService GetCreateFromTemplateActionService()
        {
            return _createFromTemplateActionService ?? (_createFromTemplateActionService = CreateService<ISAPICreateFromTemplateActionService>());
        }

        private IInTrayContainerService InTrayContainerService => _inTrayContainerService ?? (_inTrayContainerService = CreateService<IInTrayContainerService>());
        private IAttachmentService AttachmentService => _attachmentService ?? (_attachmentService = CreateService<IAttachmentService>());

        /// <summary>
        /// Processing needs either a single event or a non-empty event list; with neither, the
        /// container is rejected before validation.
        /// </summary>
        protected override void PreValidateContainer(IRecordJournalContainer container)
        {
            if (container.GeneralAccountingEvent == null)
            {
                if (container.GeneralAccountingEventList == null || !container.GeneralAccountingEventList.Any())
                {
                    throw new ArgumentException("You must provide a list of JobsReimbursed to process", nameof(container));
                }
            }
        }

        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IRecordJournalContainer container, bool ignoreWarnings)
        {
            // With no single event and no event list there is nothing to save, so an empty result
            // set is returned and the session is not submitted.
            if (container.GeneralAccountingEvent == null)
            {
                if (container.GeneralAccountingEventList == null || !container.GeneralAccountingEventList.Any())
                {
                    return Enumerable.Empty<IValidationResult>();
                }
            }
            IEnumerable<IValidationResult> allResults;
            // Edit-template mode saves the edited event into its template instead of posting a
            // journal entry.
            if (container.IsInEditTemplateMode)
            {
                // handle event template
                var templateService = GetGeneralAccountingEventTemplateService();
                // The template is found through the action id on the container, not through the
                // event itself.
                var id = GetCreateFromTemplateActionService().GetTemplateIdById(container.ActionId);
                var template = templateService.GetItemById(id);
                // The event's values are copied onto the loaded template, and the template, not
                // the event, is then validated.
                templateService.CopyEventToTemplate(container.GeneralAccountingEvent, template);
                allResults = templateService.Validate(template).ToArray();
                // Any error stops the save before the template is updated or the session
                // submitted.
                if (allResults.Any(v => v.Severity == Severity.Error))
                {
                    return allResults;
                }
                // Warnings stop the save only when the caller has not asked to ignore them; for
                // example, one warning and no errors with ignoreWarnings false returns the results
                // and leaves the template unchanged.
                if (!ignoreWarnings)
                {
                    if (allResults.Any(v => v.Severity == Severity.Warning))
                    {
                        return allResults;
                    }
                }
                templateService.UpdateItem(template);
            }
            else
            {
                // handle GeneralJournarlService  --- Use this to ensure that undo puts the AccountReceivableLedger back in the correct order
                if (CanRunNewStack(container))
                {
                    // The processing run works on the event list, so a container that carries only
                    // a single event gets a one-item list holding it.
                    if (container.GeneralAccountingEventList == null || container.GeneralAccountingEventList.Count() <= 0)
                    {
                        container.GeneralAccountingEventList = new List<IGeneralAccountingEvent> { container.GeneralAccountingEvent };
                    }
                    // The recurring template is updated from the event before the run, and only
                    // when the event came from a template and the user chose to update it on save.
                    UpdateRecurringTemplate(session, container);
                   var generalAccoutingEventProcessReturn = RunInNewStack(CompanyFile, container, ignoreWarnings);

                    // A null return from the run is treated as a failure rather than an empty
                    // result.
                    if (generalAccoutingEventProcessReturn == null)
                    {
                        throw new InvalidOperationException("General Accounting container service returned no value");
                    }

                    // The returned id becomes the value handed back through the ProcessContainer
                    // overloads, and the full id list goes onto the container.
                    _updatedRecordJournalId = generalAccoutingEventProcessReturn.UpdatedRecordJournalId;
                    container.UpdatedGeneralAccountingIds = generalAccoutingEventProcessReturn.UpdatedRecordJournalIds;

                    // This branch returns without calling session.SubmitChanges below.
                    return generalAccoutingEventProcessReturn.ValidationResults;
                }
                // Normal handling
                allResults = ValidateObject(container.GeneralAccountingEvent, session, context).ToArray();
                if (allResults.Any(x => x.Severity == Severity.Error))
                {
                    return allResults;
                }

                if (!ignoreWarnings)
                {
                    if (allResults.Any(x => x.Severity == Severity.Warning))
                    {
                        return allResults;
                    }
                }
                IGeneralAccountingEvent updatedEvent;
                // The update returns its own results, which replace the validation results, and
                // yields the stored event through updatedEvent.
                allResults = UpdateServiceObject<ISAPIGeneralAccountingEventService, IGeneralAccountingEvent>(container.GeneralAccountingEvent, out updatedEvent);
                if (updatedEvent != null)
                {
                    // The id is recorded only when the update produced an event.
                    _updatedRecordJournalId = updatedEvent.Id;
                }
            }
            // Both the template branch and the single-event branch reach here, so their changes
            // are committed together on the session.
            session.SubmitChanges();
            return allResults;
        }

        /// <summary>
        /// Saves the event back into the template it was created from; events that are not
        /// ISAPIGeneralAccountingEvent, or that have no SourceTemplateId, are left alone.
        /// </summary>
        private void UpdateRecurringTemplate(IDataSession session, IRecordJournalContainer container)
        {
            var originalEvent = container.GeneralAccountingEvent as ISAPIGeneralAccountingEvent;
            if (originalEvent == null)
            {
                return;
            }
            if (originalEvent.SourceTemplateId == null)
            {
                return;
            }
            if (container.UpdateTemplateOnSave)
            {
                // Uses a new service instance and the caller's session, so the template save
                // becomes part of the same session as the journal save.
                Application.CreateService<ISAPIGeneralAccountingEventTemplateService>(CompanyFile).Save2Template(session, originalEvent);
            }
        }
        private void UpdateSchedulesByBusinessEventTemplateId(IDataSession session, ISAPIGeneralAccountingEvent businessEvent)
        {
            var scheduleIds = Application.CreateService<ISAPICreateGeneralAccountingEventFromTemplateActionService>(CompanyFile)
                                          .GetSchedulesByTemplateId(session, businessEvent.SourceTemplateId.Value);
            Application.CreateService<ISAPIPeriodicScheduleService>(CompanyFile).Reschedule(session, scheduleIds, businessEvent.DateOccurred);
        }

        /// <summary>
        /// Updates the given container, short circuiting the raft of false negative warnings - e.g. prev added, existing
        /// item etc
        /// </summary>
        /// <param name="container">the container</param>
        /// <param name="updatedId"> the updated  ID</param>
        public void ProcessContainer(IRecordJournalContainer container, out int? updatedId)
        {
            // Clearing the field first keeps an id from an earlier call from being returned if
            // this call saves nothing.
            try
            {
                _updatedRecordJournalId = null;
                ProcessContainer(container);
            }
            finally
            {
                // Runs in finally so updatedId is assigned even when processing throws; in that
                // case it holds whatever id was recorded before the failure, or null.
                updatedId = _updatedRecordJournalId;
            }
        }
        public bool ProcessContainer(IRecordJournalContainer container, out IEnumerable<IValidationResult> results, out int? updatedId)
        {
            try
            {
                _updatedRecordJournalId = null;
                // Same as the overload above, but returns the processing outcome and passes the
                // validation results back.
                return ProcessContainer(container, out results);
            }
            finally
            {
                updatedId = _updatedRecordJournalId;
            }
        }

        /// <summary>
        /// Links a document to an business event lifecycle
        /// </summary>
        /// <param name="document"> the document to link</param>
        public IEnumerable<IValidationResult> LinkDocument(ILinkedDocument document)
        {
            if (document == null)
            {
                // A null document is rejected here, before the in-tray service is called.
                throw new ArgumentException("Can not link without a Document reference", nameof(document));
            }
            // Linking is handled entirely by the in-tray container service, and its validation
            // results are passed straight back.
            return InTrayContainerService.LinkDocument(document);
        }

        /// <summary>
        /// Un links a document to an business event lifecycle
        /// </summary>
        /// <param name="document"> the document to link</param>
        public IEnumerable<IValidationResult> UnlinkDocument(ILinkedDocument document)
        {
            if (document == null)
            {
                throw new ArgumentException("Can not unlink without a Document reference", nameof(document));
            }
            // The client should leave blank to preserve original BELifecycle, but we do not want it to cascade if the bel id is blank.
            document.BusinessEventLifecycleUid = Guid.Empty;
            // The document is passed on with the emptied lifecycle uid, so the in-tray service
            // sees no lifecycle to cascade through.
            return InTrayContainerService.UnlinkDocument(document);
        }

        /// <summary>
        /// Builds a dynamic container holding every attachment found for the event uid, plus a link
        /// object for the earliest one.
        /// </summary>
        public IConveyLinkedDocumentsContainer GetLinkedDocuments(int? id, Guid? eventUid, Guid? lifecycleUid)
        {
            IConveyLinkedDocumentsContainer container = ARLiveDynamicType<IConveyLinkedDocumentsContainer>.NewInstance();
            // The attachments are fetched by event uid only; id and lifecycleUid are used only to
            // fill in the link object.
            container.LinkedDocuments = GetAttachments(eventUid);
            container.LinkedDocument = GetLinkedDocument(container.LinkedDocuments, id, eventUid, lifecycleUid);
            return container;
        }

        private IDocument[] GetAttachments(Guid? businessEventUid)
        {
            // A null or empty uid matches no journal, so the attachment service is not called and
            // an empty array is returned.
            if ((businessEventUid ?? Guid.Empty) == Guid.Empty)
            {
                return new IDocument[] { };
            }

            // A nullable Guid with a value formats like the Guid itself, so this gives the
            // standard hyphenated string used as the relationship value.
            var businessEventUidString = businessEventUid.ToString();
            // Attachments are looked up through a relationship whose key is "JournalUID" and whose
            // value is the event uid string.
            var getAttachmentResponse = AttachmentService.Documents(new AttachmentRelationship
            {
                Key = "JournalUID",
                Value = businessEventUidString,
            });

            // When the service reports an error getting documents, this returns an empty array
            // rather than throwing, so callers cannot tell a failure from no attachments.
            if (getAttachmentResponse.ErrorGettingDocument == false)
            {
                return getAttachmentResponse.Documents.ToArray();
            }

            return new IDocument[] { };
        }

        /// <summary>
        /// Picks the document with the earliest ReceivedOn; for documents received at t1 and t2
        /// with t1 before t2, the one at t1 is chosen, and with no documents the result is null.
        /// </summary>
        private static ILinkedDocument GetLinkedDocument(IEnumerable<IDocument> documents,
            int? id,
            Guid? eventUid,
            Guid? lifecycleUid)
        {
            var document = documents.OrderBy(d => d.ReceivedOn).FirstOrDefault();
            if (document == null)
            {
                return null;
            }
            ILinkedDocument linkedDoc = ARLiveDynamicType<ILinkedDocument>.NewInstance();
            // A missing event id is stored as 0.
            linkedDoc.BusinessEventId = id ?? 0;
            // A null or empty lifecycle uid is replaced with a fresh Guid, so the link object
            // always carries a non-empty lifecycle uid.
            linkedDoc.BusinessEventLifecycleUid = (lifecycleUid == null || lifecycleUid == Guid.Empty) ? Guid.NewGuid() : lifecycleUid.Value;
            // The event uid is stored as a string, or null when none was given.
            linkedDoc.BusinessEventUid = eventUid == null ? null : eventUid.Value.ToString();
            // Guid.Parse throws FormatException if the document's id is not a valid Guid string.
            linkedDoc.DocumentId = Guid.Parse(document.DocumentId);
            linkedDoc.Document = document;
            return linkedDoc;
        }

        /// <summary>
        /// Gets the document with a valid download link.
        /// A link is only valid for 60-90 seconds
        /// Will never return null.
        /// If the document is not found then a resource not found error is thrown.
        /// </summary>
        /// <param name="documentId">Id of the document to retrieve.</param>
        /// <returns>All available metadata for the requested document.</returns>
        public IDocument GetDocumentMetadata(string documentId)
        {
            // The call goes straight to the in-tray container service, which fetches the metadata
            // and download link.
            return InTrayContainerService.GetDocumentMetadata(documentId);
        }

        #region Attachment Features
        public Dictionary<string, int> GetCount(string relationshipKey, List<string> relationshipIds)
        {
            // Passes the key and id list to the attachment service and returns its per-id counts
            // unchanged.
            return AttachmentService.GetCount(relationshipKey, relationshipIds);
        }
        #endregion

        /// <summary>
        /// Invokes General Accounting Process - Use this to ensure that undo puts the AccountReceivableLedger back in the correct order
        /// </summary>
        /// <param name="companyFile"></param>
        /// <param name="container"></param>
        /// <param name="ignoreWarnings"></param>
        public GeneralAccountingService.GeneralAccoutingEventProcessReturn RunInNewStack(ICompanyFile companyFile,
            IRecordJournalContainer container, bool ignoreWarnings)
        {
            // Runs the process named "InvokeGeneralAccountingProcess" through RunNewStack with the
            // company file, container and warning flag, and returns its result as is; a null
            // result is handled by the caller.
            return RunNewStack.Execute<GeneralAccountingService.GeneralAccoutingEventProcessReturn>(
                                                                                        "InvokeGeneralAccountingProcess",
                                                                                        companyFile,
                                                                                        container,
                                                                                        ignoreWarnings);
        }

        private bool CanRunNewStack(IRecordJournalContainer container)
        {
            // some condition that specifies whether you must run the general accounting event processing
            // in a "new undo/redo space"
            return true;
        }

        private bool CanRunNewStack()
        {
            return true;
        }

        /// <summary>
        /// Delete Item where we ignore warnings
        /// </summary>
        /// <param name="itemToDelete"></param>
        public void DeleteItem(int itemToDelete)
        {
            // The results are discarded, and passing true makes warnings no obstacle; errors still
            // surface as a HuxleyValidationException from DeleteCore.
            IEnumerable<IValidationResult> results;
            DeleteCore(itemToDelete, true, out results);
        }

        /// <summary>
        /// Deletes an item
        /// </summary>
        /// <param name="itemToDelete"> the item to be deleted</param>
        /// <param name="results"> The validation results, if any validation problems are encountered</param>
        /// <returns> True if the item was deleted OK</returns>
        public bool DeleteItem(int itemToDelete, out IEnumerable<IValidationResult> results)
        {
            // With warnings not ignored, a warning makes this return false, while errors still
            // throw.
            return DeleteCore(itemToDelete, false, out results);
        }

        public void DeleteItems(int[] eventIds, out IEnumerable<IValidationResult> results)
        {
            // When true, all ids are deleted in one bulk run; otherwise each id is deleted one at
            // a time below.
            if (CanRunNewStack())
            {
                // The bulk process is always called with ignoreWarnings true, so warnings never
                // block a bulk delete.
                var generalAccoutingEventProcessReturn = InvokeBulkDeleteGeneralAccountNewStack(CompanyFile, eventIds);

                if (generalAccoutingEventProcessReturn == null)
                {
                    throw new InvalidOperationException("Record journal container service returned no value");
                }

                results = generalAccoutingEventProcessReturn
                    .ValidationResults.ToList();
            }
            else
            {
                // Normal handling
                var generalAccountingEventService = CreateService<ISAPIGeneralAccountingEventService>();
                // Collects the validation results of every delete that failed, so the other ids
                // are still attempted after a failure.
                var errors = new List<IValidationResult>();

                // This is for invalid journal to be delete (unbalance journals).
                // There is no reversal, so no orders.

                eventIds.Reverse().ForEach(id =>
                {
                    try
                    {
                        // A HuxleyValidationException from one delete is caught and its results
                        // kept, and the loop moves on to the next id.
                        generalAccountingEventService.DeleteItem(id);
                    }
                    catch (HuxleyValidationException exception)
                    {
                        exception.ValidationResults.ForEach(res => errors.Add(res));
                    }
                });
                // need to reverse the eventIds to delete them correctly
                results = errors;
            }

            // Only errors are kept in the final results, so warnings are dropped and never
            // returned to the caller.
            results = results.Where(v => v.Severity == Severity.Error).ToList();
            if (results.Any())
            {
                // Any remaining error is raised as one exception carrying all of them; with none,
                // results is an empty list.
                throw new HuxleyValidationException(results);
            }
        }

        /// <summary>
        /// Deletes one event and reports whether it went through: errors throw, warnings return
        /// false unless ignoreWarnings is true, and otherwise it returns true.
        /// </summary>
        private bool DeleteCore(int eventId, bool ignoreWarnings, out IEnumerable<IValidationResult> results)
        {
            if (CanRunNewStack())
            {
                var generalAccoutingEventProcessReturn = InvokeDeleteGeneralAccountNewStack(CompanyFile, eventId, ignoreWarnings);

                if (generalAccoutingEventProcessReturn == null)
                {
                    throw new InvalidOperationException("Record journal container service returned no value");
                }

                // The results are copied to a list so the error and warning filters below read the
                // same materialised set.
                results = generalAccoutingEventProcessReturn.ValidationResults.ToList();

                var errors = results
                             .Where(v => v.Severity == Severity.Error)
                             .ToList();

                if (errors.Any())
                {
                    // Only the error results go into the exception; any warnings in the same run
                    // are not included.
                    throw new HuxleyValidationException(errors);
                }

                var warnings = results
                               .Where(v => v.Severity == Severity.Warning)
                               .ToList();

                // For example, one warning with ignoreWarnings false returns false, and the
                // warning stays in results for the caller.
                if (!ignoreWarnings && warnings.Any())
                {
                    return false;
                }

                return true;
            }
            // Normal handling
            var generalAccountingEventService = CreateService<ISAPIGeneralAccountingEventService>();
            if (ignoreWarnings)
            {
                // When warnings are ignored, an empty result list is returned and the service's
                // delete is called directly.
                results = Enumerable.Empty<IValidationResult>().ToList();
                generalAccountingEventService.DeleteItem(eventId);
                return true;
            }
            // The service's delete with the out parameter decides the outcome and fills the
            // results itself.
            return generalAccountingEventService.DeleteItem(eventId, out results);
        }

        /// <summary>
        /// Invokes the Delete General Account New Stack.
        /// </summary>
        /// <param name="companyFile">The company file.</param>
        /// <param name="eventId">The event identifier.</param>
        /// <param name="ignoreWarnings">if set to <c>true</c> [ignore warnings].</param>
        /// <returns></returns>
        private GeneralAccountingService.GeneralAccoutingEventProcessReturn InvokeDeleteGeneralAccountNewStack(ICompanyFile companyFile, int eventId, bool ignoreWarnings)
        {
            // Runs the process named "InvokeDeleteGeneralAccountingProcess" through RunNewStack
            // with the company file, event id and warning flag.
            return RunNewStack.Execute<GeneralAccountingService.GeneralAccoutingEventProcessReturn>
                       ("InvokeDeleteGeneralAccountingProcess", companyFile, eventId, ignoreWarnings);
        }

        private GeneralAccountingService.GeneralAccoutingEventProcessReturn InvokeBulkDeleteGeneralAccountNewStack(ICompanyFile companyFile, int[] eventIds)
        {
            // Runs the bulk delete process with the whole id array in one call and a fixed
            // ignoreWarnings of true.
            return RunNewStack.Execute<GeneralAccountingService.GeneralAccoutingEventProcessReturn>
                       ("InvokeBulkDeleteGeneralAccountingProcess", companyFile, eventIds, true);
        }
    }
}
