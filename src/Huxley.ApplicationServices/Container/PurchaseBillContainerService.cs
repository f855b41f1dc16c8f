/*
 * Loads, builds and saves purchase bills held in a composite container. SetupCompositeObject fills
 * lookups, reference sets and validation rules. GetPurchaseBillContainerById and the
 * reset-parameter GetCompositeObjectNewContainer then place an existing, reversed, template,
 * order-based, quote-based or blank event into the container and add supplier details.
 * PerformProcessing validates and saves through a template update, RunInNewStack or
 * UpdateServiceObject, then may add a pay-bill for money paid today and a back-order purchase
 * order with its receive item event. It stores the saved identifiers in instance fields that the
 * internal ProcessContainer copies out after a successful base run, and AddAttachments separately
 * reconciles in-tray links with bill attachments.
 */
#region Using Namespaces

using VALNEVIK.ARLive.Dynamic;
using VALNEVIK.Huxley.ApplicationServices.Attachment;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Core.Base;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.EventTemplates;
using VALNEVIK.Huxley.API.Services.OrderQuote;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.BusinessLayer.Entities.Lines;
using VALNEVIK.Huxley.DataAccessLayer.Entities;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.Accounting.AccountingServices;
using VALNEVIK.Huxley.Services.Accounting.EventManagement;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.Entities;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.EntityServices.RecurringTransaction;
using VALNEVIK.Huxley.Services.API.Events;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.Services.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
#endregion

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IPurchaseBillContainerService))]
    [EndpointContract(typeof(IPurchaseBillContainerService))]
    public class PurchaseBillContainerService : ObjectContainerBusinessServiceBase<PurchaseBillContainer, IPurchaseBillContainer>, IPurchaseBillContainerService
    {
        /// <summary>
        /// Results of the last PerformProcessing run: record id, card id, event number, lifecycle
        /// uid and bill uid. ProcessContainer copies them into its out parameters when processing
        /// succeeds. The template path writes only _savedId and _savedCardId, so the other three
        /// keep whatever an earlier run on this instance left in them.
        /// </summary>
        private int _savedId;
        private int _savedCardId;
        private string _savedEventId;
        private Guid _savedLifecycleUid;
        private Guid _savedPurchaseBillUid;
        /// <summary>
        /// Property name that, on the old save path, makes a warning be returned to the caller
        /// instead of being passed over; see DisplayWarningsToUserOldStack.
        /// </summary>
        private const string _UnitCountValidationProperty = "UnitCount";

        public PurchaseBillContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        #region Services
        /// <summary>
        /// Each service in this region is created through CreateService on first access and cached
        /// in its backing field, so later uses within one instance reuse the same object;
        /// GetCreateFromTemplateActionService follows the same pattern as a method.
        /// </summary>
        IPurchaseEventTemplateService _templateService;
        IPurchaseEventTemplateService TemplateService
        {
            get { return _templateService ?? (_templateService = CreateService<IPurchaseEventTemplateService>()); }
        }

        IPayBillEventService _payBillEventService;
        IPayBillEventService PayBillEventService
        {
            get { return _payBillEventService ?? (_payBillEventService = CreateService<IPayBillEventService>()); }
        }

        ISAPIPurchaseEventService _purchaseEventService;
        ISAPIPurchaseEventService PurchaseEventService
        {
            get { return _purchaseEventService ?? (_purchaseEventService = CreateService<ISAPIPurchaseEventService>()); }
        }

        ISAPIPurchaseOrderService _purchaseOrderService;
        ISAPIPurchaseOrderService PurchaseOrderService
        {
            get { return _purchaseOrderService ?? (_purchaseOrderService = CreateService<ISAPIPurchaseOrderService>()); }
        }

        ISAPIPurchaseQuoteService _purchaseQuoteService;
        ISAPIPurchaseQuoteService PurchaseQuoteService
        {
            get { return _purchaseQuoteService ?? (_purchaseQuoteService = CreateService<ISAPIPurchaseQuoteService>()); }
        }

        ISAPICardService _cardService;
        ISAPICardService CardService
        {
            get { return _cardService ?? (_cardService = CreateService<ISAPICardService>()); }
        }

        ISAPITaxCodeService _taxCodeService;
        ISAPITaxCodeService TaxCodeService
        {
            get { return _taxCodeService ?? (_taxCodeService = CreateService<ISAPITaxCodeService>()); }
        }

        ICompanyPreferencesService _companyPreferencesService;
        ICompanyPreferencesService CompanyPreferencesService
        {
            get { return _companyPreferencesService ?? (_companyPreferencesService = CreateService<ICompanyPreferencesService>()); }
        }

        ISAPIReceiveItemEventService _receiveItemEventService;
        ISAPIReceiveItemEventService ReceiveItemEventService
        {
            get { return _receiveItemEventService ?? (_receiveItemEventService = CreateService<ISAPIReceiveItemEventService>()); }
        }

        ITaxService _taxService;
        ITaxService TaxService
        {
            get { return _taxService ?? (_taxService = CreateService<ITaxService>()); }
        }

        IPresentationLookupService _lookupService;
        IPresentationLookupService PresentationLookupService
        {
            get { return _lookupService ?? (_lookupService = CreateService<IPresentationLookupService>()); }
        }

        ICashReceiptService _cashReceiptService;
        ICashReceiptService CashReceiptService
        {
            get { return _cashReceiptService ?? (_cashReceiptService = CreateService<ICashReceiptService>()); }
        }

        IPresentationLocationService _locationService;
        IPresentationLocationService PresentationLocationService
        {
            get { return _locationService ?? (_locationService = CreateService<IPresentationLocationService>()); }
        }

        ICurrencyService _currencyService;
        ICurrencyService CurrencyService
        {
            get { return _currencyService ?? (_currencyService = CreateService<ICurrencyService>()); }
        }

        IDefaultAccountSettingsService _defaultAccountSettingsService;
        IDefaultAccountSettingsService DefaultAccountSettingsService
        {
            get { return _defaultAccountSettingsService ?? (_defaultAccountSettingsService = CreateService<IDefaultAccountSettingsService>()); }
        }

        /// <summary>
        /// Materialises the default account settings into a list so callers can search it with
        /// First several times without querying the service again.
        /// </summary>
        IList<IDefaultAccountSetting> GetDefaultAccounts()
        {
            return DefaultAccountSettingsService.GetDefaultAccounts().ToList();
        }

        ISAPICreateFromTemplateActionService _createFromTemplateActionService;
        ISAPICreateFromTemplateActionService GetCreateFromTemplateActionService()
        {
            return _createFromTemplateActionService ?? (_createFromTemplateActionService = CreateService<ISAPICreateFromTemplateActionService>());
        }

        IPresentationService _presentationService;
        IPresentationService PresentationService
        {
            get { return _presentationService ?? (_presentationService = CreateService<IPresentationService>()); }
        }

        IPresentationPurchasesService _presentationPurchasesService;
        IPresentationPurchasesService PresentationPurchasesService
        {
            get { return _presentationPurchasesService ?? (_presentationPurchasesService = CreateService<IPresentationPurchasesService>()); }
        }

        IInTrayContainerService _inTrayContainerService;
        IInTrayContainerService InTrayContainerService
        {
            get { return _inTrayContainerService ?? (_inTrayContainerService = CreateService<IInTrayContainerService>()); }
        }

        IAttachmentService _attachmentService;
        IAttachmentService AttachmentService
        {
            get { return _attachmentService ?? (_attachmentService = CreateService<IAttachmentService>()); }
        }
        #endregion

        /// <summary>
        /// Fills a new composite with everything needed before any event is placed in it: default
        /// accounts, lookup and reference sets, validation rules for the event, its freight and
        /// base lines and cash receipt lines, the multi-location flag and the form sub-category
        /// user properties.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<PurchaseBillContainer> composite)
        {
            //set lookup and reference values
            SetDefaultAccounts(composite);

            SetLookupValues(composite, SetType.SalesPersonsLookup);
            SetLookupValues(composite, SetType.JobsLookup);
            SetLookupValues(composite, SetType.TaxCodeLookup);
            SetLookupValues(composite, SetType.PaymentMethodsLookup);
            SetLookupValues(composite, SetType.FinancialAccountLookup);
            SetLookupValues(composite, SetType.ShipAddressLookup);

            SetLookupValues(composite, SetType.LocationsLookup);
            SetLookupValues(composite, SetType.CashTransferAccountsLookup);
            SetLookupValues(composite, SetType.AccountsWithSubAccountsLookup);

            SetLookupValues(composite, SetType.CategoryLookup);
            SetLookupValues(composite, SetType.ItemsLookup);
            SetLookupValues(composite, SetType.CurrencyExchangeRateLookup);

            SetReferenceValues(composite, SetType.TaxRates);
            SetReferenceValues(composite, SetType.TaxRecords);

            composite.ObjectContainer.PurchaseEventRules = PurchaseEventService.GetValidationRules(typeof(IPurchaseEvent));
            composite.ObjectContainer.PurchaseEventFreightLineRules = PurchaseEventService.GetValidationRules(typeof(IPurchaseEventFreightLine));
            composite.ObjectContainer.PurchaseEventLineBaseRules = PurchaseEventService.GetValidationRules(typeof(IPurchaseEventLineBase));
            composite.ObjectContainer.CashReceiptEventRules = CashReceiptService.GetValidationRules(typeof(ICashReceiptEventLine));

            // The cast requires the container to be a PurchaseContainer; any other container type
            // throws InvalidCastException here.
            var newPurchaseContainer = (PurchaseContainer)composite.ObjectContainer;
            // Multi-location is reported only when the product code matches and the location
            // service's IsMultiLocation also returns true; the second call is skipped when the
            // first test fails.
            newPurchaseContainer.IsMultiLocationExists = CompanyFile.ProductProfile.ProductCode == ProductCode.Accounting2012 && PresentationLocationService.IsMultiLocation();
            // A fresh dictionary is assigned on every setup, so entries from an earlier setup
            // never survive into the form categories added next.
            newPurchaseContainer.UserPropertyString = new Dictionary<string, string>();

            SetFormSubCategories(newPurchaseContainer.UserPropertyString);

        }

        /// <summary>
        /// Adds up to three form sub-category user properties; each missing property is skipped, so
        /// the dictionary ends with zero to three entries.
        /// </summary>
        private void SetFormSubCategories(IDictionary<string, string> dict)
        {
            AddFormCategoryToDictionary(dict, "PO_Item");
            AddFormCategoryToDictionary(dict, "PO_Professional");
            AddFormCategoryToDictionary(dict, "PO_Service");
        }

        private void AddFormCategoryToDictionary(IDictionary<string, string> dict, string formCategory)
        {
            var userPropertyService = CreateService<IUserPropertyService>();
            // A missing property gives null and is skipped below; a property that is not a string
            // property makes the cast throw InvalidCastException.
            var userProperty = (IUserPropertyString)userPropertyService.GetPropertyByName(formCategory);

            if (userProperty != null)
            {
                // Dictionary.Add would throw on a duplicate key, which cannot occur here because
                // each category name is added once into a freshly created dictionary.
                dict.Add(formCategory, userProperty.Value);
            }
        }

        /// <summary>
        /// Builds a container around an existing bill. The modes are checked in the order template,
        /// reversal, plain id: with isTemplate set, id and isReversal are ignored and actionId
        /// picks the template action; with isReversal set, the stored bill is loaded and turned
        /// into its reversing event. Only the plain-id mode fills back-order and reconciliation
        /// flags.
        /// </summary>
        internal ICompositeObject<IPurchaseBillContainer> GetPurchaseBillContainerById(IEnumerable<IObjectSetVersion> objectSetVersions, int id, bool isReversal, bool isTemplate, int actionId)
        {
            // Tax code sets are dropped from the requested set versions before the composite is
            // built; a null sequence stays null through the ?. operator.
            objectSetVersions = objectSetVersions?.Where(s => s.SetType != SetType.TaxCodes);

            var composite = GetCompositeObjectNewContainer(objectSetVersions);
            var container = composite?.ObjectContainer;
            // A null composite or null container means nothing could be built, and the caller
            // receives null rather than a partly filled composite.
            if (container == null)
            {
                return null;
            }

            if (isTemplate)
            {
                ICreateFromTemplateAction action;
                IPurchaseEventTemplate purchaseEventTemplate;
                // GetPurchaseEventFromTemplateByActionId returns null when the action's template
                // is missing, which leads to the early return below.
                container.PurchaseEvent = GetPurchaseEventFromTemplateByActionId(actionId, out action, out purchaseEventTemplate);
                container.ActionId = actionId;
            }
            else if (isReversal)
            {
                // An unknown id returns null here and leaves PurchaseEvent unset, so the composite
                // comes back without an event.
                var item = PurchaseEventService.GetItemById(id, false);
                if (item != null)
                {
                    container.PurchaseEvent = PurchaseEventService.GetReversal(item);
                }
            }
            else
            {
                container.PurchaseEvent = PurchaseEventService.GetItemById(id, false);
                // The back-order link flag is true only when a purchase order points back to this
                // bill as its back-ordered event and that order's status is Open.
                var purchaseOrder = PurchaseOrderService.GetPurchaseOrdersByBackOrderPurchaseEventId(id);
                container.HasBackOrderLink = purchaseOrder != null && purchaseOrder.Status == PurchaseOrderStatus.Open;
                container.IsReconciled = PresentationService.JournalTransactionHasReconciledLineItemByBusinessEventId(id);
            }

            // With no event loaded, the composite still carries its lookups but has no supplier or
            // editability data.
            if (container.PurchaseEvent == null)
            {
                return composite;
            }

            // Supplier details are loaded only when the event names a card.
            if (container.PurchaseEvent.CardId.HasValue)
            {
                GetSelectedSupplierForContainer(container, container.PurchaseEvent.CardId.Value);
            }

            container.IsFinanciallyEditable = PurchaseEventService.IsFinanciallyEditable(container.PurchaseEvent);
            return composite;
        }

        /// <summary>
        /// Builds the linked-documents container for a bill: migration handling may relink an
        /// in-tray document and otherwise supplies the attachment list; the earliest received
        /// attachment then becomes the single LinkedDocument.
        /// </summary>
        public IConveyLinkedDocumentsContainer AddAttachments(int? id, Guid? eventUid, Guid? lifecycleUid)
        {
            var container = ARLiveDynamicType<IConveyLinkedDocumentsContainer>.NewInstance();
            // HandlePossibleMigration returns null both when either uid is missing and after it
            // has written a link, and in each of those cases the ?? falls back to a separate
            // GetAttachments call.
            container.LinkedDocuments = HandlePossibleMigration(eventUid, lifecycleUid) ?? GetAttachments(eventUid);
            container.LinkedDocument = GetLinkedDocument(container.LinkedDocuments, id, eventUid, lifecycleUid);

            return container;
        }

        /// <summary>
        /// Reconciles the in-tray link stored for the lifecycle uid with the attachments stored
        /// under the bill uid. It returns the attachment array when nothing had to change or the
        /// lifecycle uid is empty, and null when a uid is missing or a link was written.
        /// </summary>
        private IDocument[] HandlePossibleMigration(Guid? eventUid, Guid? lifecycleUid)
        {
            if (!lifecycleUid.HasValue || !eventUid.HasValue)
            {
                return null;
            }

            var linkedDocument = InTrayContainerService.GetLinkedDocumentByEventLifecycleUid(lifecycleUid.Value);
            var attachments = GetAttachments(eventUid);

            // No in-tray link exists yet for this lifecycle uid.
            if (linkedDocument == null)
            {
                // An empty lifecycle uid is not used as a link key, so the attachments are
                // returned unchanged.
                if (lifecycleUid.Value == Guid.Empty)
                {
                    return attachments;
                }

                // One link object is reused for every attachment: its DocumentId and
                // Document.DocumentId are overwritten before each LinkDocument call, so each
                // parsed in-tray id is linked in turn with the same event and lifecycle uids.
                var newLinkedInTrayDocument = ARLiveDynamicType<ILinkedDocument>.NewInstance();
                newLinkedInTrayDocument.BusinessEventUid = eventUid.Value.ToString();
                newLinkedInTrayDocument.BusinessEventLifecycleUid = lifecycleUid.Value;
                newLinkedInTrayDocument.DocType = InTrayDocumentType.Incoming;
                newLinkedInTrayDocument.Document = ARLiveDynamicType<IDocument>.NewInstance();

                // Only relationship values under the inTrayId key are used; values that do not
                // parse as a Guid are skipped without any error.
                foreach (string documentIdString in attachments.SelectMany(ld => ld.Relationships.Where(r => r.Key == "inTrayId").Select(r => r.Value)))
                {
                    Guid documentIdGuid;
                    if (Guid.TryParse(documentIdString, out documentIdGuid))
                    {
                        newLinkedInTrayDocument.DocumentId = documentIdGuid;
                        newLinkedInTrayDocument.Document.DocumentId = documentIdString;
                        InTrayContainerService.LinkDocument(newLinkedInTrayDocument);
                    }
                }
            }
            else
            {
                // A link exists: find the attachment whose inTrayId relationship matches the
                // linked document id. The comparison is ordinal and case-sensitive, so the stored
                // value must use the lowercase hyphenated form that Guid.ToString produces.
                var stringDocumentId = linkedDocument.DocumentId.ToString();

                var document = attachments.FirstOrDefault(d =>
                    d.Relationships.Any(r =>
                        r.Key == "inTrayId" &&
                        r.Value == stringDocumentId));

                var businessEventUidText = eventUid.Value.ToString();
                // When that attachment already carries a BillUID relationship equal to this
                // event's uid, the link is current and the attachments are returned as they are.
                var eventUidRelationshipExists = document != null && document.Relationships.Any(r => r.Key == "BillUID" && r.Value == businessEventUidText);

                if (eventUidRelationshipExists)
                {
                    return attachments;
                }

                // Otherwise the existing link is pointed at this event's uid, marked incoming and
                // saved again.
                linkedDocument.BusinessEventUid = businessEventUidText;
                linkedDocument.DocType = InTrayDocumentType.Incoming;

                InTrayContainerService.LinkDocument(linkedDocument);
            }

            return null;
        }

        /// <summary>
        /// Fetches the documents related to the bill under the BillUID key. A null or empty uid and
        /// a service error both yield an empty array, so callers never receive null from this
        /// method.
        /// </summary>
        private IDocument[] GetAttachments(Guid? businessEventUid)
        {
            if ((businessEventUid ?? Guid.Empty) == Guid.Empty)
            {
                return new IDocument[] { };
            }

            // Despite the local name, this holds the business event uid; a Nullable<Guid> with a
            // value formats exactly as the Guid itself.
            var lifecycleUidString = businessEventUid.ToString();

            var response = AttachmentService.Documents(
                new AttachmentRelationship
                {
                    Key = "BillUID",
                    Value = lifecycleUidString
                });

            return response.ErrorGettingDocument
                ? new IDocument[] { }
                : response.Documents.ToArray();
        }

        /// <summary>
        /// Picks the earliest received document and wraps it in a new link. Example: attachments
        /// received at 10:00 and 09:00 give the 09:00 one. An empty sequence yields null.
        /// </summary>
        private static ILinkedDocument GetLinkedDocument(IEnumerable<IDocument> documents, int? id, Guid? eventUid, Guid? lifecycleUid)
        {
            var document = documents.OrderBy(d => d.ReceivedOn).FirstOrDefault();

            if (document == null)
            {
                return null;
            }

            var linkedDocument = ARLiveDynamicType<ILinkedDocument>.NewInstance();
            linkedDocument.BusinessEventId = id ?? 0;
            // A missing or empty lifecycle uid is replaced by a new random Guid, so the returned
            // link always has a non-empty lifecycle uid; a missing event id becomes 0 and a
            // missing event uid stays null.
            linkedDocument.BusinessEventLifecycleUid = lifecycleUid == null || lifecycleUid == Guid.Empty ? Guid.NewGuid() : lifecycleUid.Value;
            linkedDocument.BusinessEventUid = eventUid == null ? null : eventUid.Value.ToString();
            // Guid.Parse throws FormatException when the document id is not a Guid string.
            linkedDocument.DocumentId = Guid.Parse(document.DocumentId);
            linkedDocument.Document = document;

            return linkedDocument;
        }

        /// <summary>
        /// Loads the card and keeps it only when it is a supplier; a missing or non-supplier card
        /// leaves SelectedSupplier null and skips order summaries and currency.
        /// </summary>
        private void GetSelectedSupplierForContainer(IPurchaseBillContainer container, int supplierId)
        {
            container.SelectedSupplier = CardService.GetItemById(supplierId) as ISupplier;
            if (container.SelectedSupplier == null)
            {
                return;
            }

            // Order and quote summaries are requested for this supplier with both remaining
            // filters passed as null.
            container.OrderAndQuoteSummaries = PresentationPurchasesService.GetPurchaseOrderAndQuoteSummary(supplierId, null, null);

            if (container.SelectedSupplier.AssignedCurrencyId.HasValue)
            {
                container.SupplierAssingedCurrency = CurrencyService.GetItemById(container.SelectedSupplier.AssignedCurrencyId.GetValueOrDefault());
            }
        }

        /// <summary>
        /// Builds a container for a new bill according to the load action: from a template action,
        /// from a purchase order with its receive item and foreign-currency payment totals, from a
        /// quote, or blank. It then sets the next event numbers unless the template supplied a
        /// custom number, the create-from card, supplier details and editability.
        /// </summary>
        internal ICompositeObject<IPurchaseBillContainer> GetCompositeObjectNewContainer(
            IEnumerable<IObjectSetVersion> objectSetVersions,
            IPurchaseEventResetParameters resetParameters)
        {
            objectSetVersions = objectSetVersions?.Where(s => s.SetType != SetType.TaxCodes);

            var composite = GetCompositeObjectNewContainer(objectSetVersions);
            var container = composite?.ObjectContainer;
            if (container == null)
            {
                return null;
            }

            // Set only when a template action supplies a custom number; that number then also
            // stands in for both the next event id and the next misc event id, so the service
            // numbering below is skipped.
            var transactionNumberSpecified = false;

            switch (resetParameters.PurchaseBillLoadAction)
            {
                case PurchaseBillLoadAction.Template:
                    ICreateFromTemplateAction action;
                    IPurchaseEventTemplate purchaseEventTemplate;
                    container.PurchaseEvent = GetPurchaseEventFromTemplateByActionId(resetParameters.ReferenceId, out action, out purchaseEventTemplate);
                    container.ActionId = resetParameters.ReferenceId;
                    if (container.PurchaseEvent != null)
                    {
                        // purchaseEventTemplate is non-null whenever PurchaseEvent is, because
                        // GetPurchaseEventFromTemplateByActionId returns null for a missing
                        // template.
                        container.UpdateTemplateOnSave = purchaseEventTemplate.SaveChanges.GetValueOrDefault();
                    }
                    if (action != null && action.UseCustomNumber && container.PurchaseEvent != null)
                    {
                        container.PurchaseEvent.EventId = action.CustomNumber;
                        container.NextEventId = action.CustomNumber;
                        container.NextMiscEventId = action.CustomNumber;
                        transactionNumberSpecified = true;
                    }
                    break;
                case PurchaseBillLoadAction.PurchaseOrder:
                    // A ReferenceObject that is a purchase order is used as given; otherwise the
                    // order is loaded by ReferenceId.
                    var purchaseOrder = resetParameters.ReferenceObject as IPurchaseOrder ?? PurchaseOrderService.GetItemById(resetParameters.ReferenceId);
                    if (purchaseOrder != null)
                    {
                        container.PurchaseEvent = PurchaseEventService.GetPurchaseEvent(purchaseOrder);
                        // The receive item event is always looked up by ReferenceId, even when
                        // ReferenceObject supplied the order, so both must refer to the same
                        // order.
                        container.ReceiveItemEvent = ReceiveItemEventService.GetItemByOrderId(resetParameters.ReferenceId);
                        container.ConvertedFromOrder = purchaseOrder;
                        // Payment, migrated gain or loss and discount totals are gathered only for
                        // foreign currency orders; local orders leave these container values
                        // untouched.
                        if (purchaseOrder.ForeignCurrencyId.HasValue)
                        {
                            var orderTotalPaymentAndGainLoss =
                                PresentationPurchasesService.GetTotalPaymentTowardsOrderInLocalWithOptionalMigratedGainLoss(
                                    purchaseOrder.Id);
                            container.TotalPaymentTowardsOrderInLocal = orderTotalPaymentAndGainLoss.Amount;
                            container.MigratedGainLoss = orderTotalPaymentAndGainLoss.MigratedGainLoss;
                            container.DiscountLinesTotal = PresentationPurchasesService.GetDiscountOrderTotal(
                                purchaseOrder.Id);
                        }
                    }
                    break;
                case PurchaseBillLoadAction.Quote:
                    // As for orders, a quote passed in ReferenceObject is used as given, otherwise
                    // it is loaded by ReferenceId; no receive item or totals are involved.
                    var purchaseQuote = resetParameters.ReferenceObject as IPurchaseQuote ?? PurchaseQuoteService.GetItemById(resetParameters.ReferenceId);
                    if (purchaseQuote != null)
                    {
                        container.PurchaseEvent = PurchaseEventService.GetPurchaseEvent(purchaseQuote);
                        container.ConvertedFromQuote = purchaseQuote;
                    }
                    break;
                default:
                    // Any other load action starts from a blank event.
                    container.PurchaseEvent = PurchaseEventService.GetNewItem();
                    break;
            }

            if (container.PurchaseEvent == null)
            {
                return composite;
            }

            if (!transactionNumberSpecified)
            {
                container.NextEventId = PurchaseEventService.GetNextEventId();
                container.NextMiscEventId = PurchaseEventService.GetNextMiscEventId();
            }

            if (resetParameters.CardId.HasValue)
            {
                // CreateFromCard comes from the reset parameters and is independent of the event's
                // own CardId, which drives SelectedSupplier below.
                container.CreateFromCard = PresentationLookupService.GetCardLookupById(resetParameters.CardId.Value);
            }

            if (container.PurchaseEvent.CardId.HasValue)
            {
                GetSelectedSupplierForContainer(container, container.PurchaseEvent.CardId.Value);
            }

            container.IsFinanciallyEditable = PurchaseEventService.IsFinanciallyEditable(container.PurchaseEvent);
            return composite;

        }

        /// <summary>
        /// Resolves the template action, then its template, then a new event created from that
        /// template. Both out values are assigned before the early return, so callers may read them
        /// when null is returned. actionId must name an existing action, since its TemplateId is
        /// read without a null check.
        /// </summary>
        private IPurchaseEvent GetPurchaseEventFromTemplateByActionId(int actionId, out ICreateFromTemplateAction action, out IPurchaseEventTemplate purchaseEventTemplate)
        {
            var createFromTemplateActionService = CreateService<ICreateFromTemplateActionService>();
            action = createFromTemplateActionService.GetItemById(actionId);
            var purchaseEventTemplateService = CreateService<IPurchaseEventTemplateService>();
            purchaseEventTemplate = purchaseEventTemplateService.GetItemById(action.TemplateId);

            if (purchaseEventTemplate == null)
            {
                return null;
            }

            return purchaseEventTemplateService.CreateEventFromTemplate(purchaseEventTemplate);
        }

        #region IPurchaseBillContainerService Members
        #region PreValidateContainer
        /// <summary>
        /// Rejects a container with no event, then raises a data-changed conflict when the stored
        /// event has lost event properties that the edited copy still refers to.
        /// </summary>
        protected override void PreValidateContainer(IPurchaseBillContainer container)
        {
            if (container.PurchaseEvent == null)
                throw new ArgumentException("You must provide an PurchaseEvent entity to process", "container");

            if (IsAnyExistingEventPropertyDeletedInDb(container.PurchaseEvent))
            {
                throw new HuxleyDataChangedConflictException();
            }
        }
        #endregion
        #region ProcessContainer

        /// <summary>
        /// Runs the base processing overload and, on success, copies the values PerformProcessing
        /// left in the _saved fields into the out parameters; on failure every out value is 0, an
        /// empty string or Guid.Empty.
        /// </summary>
        internal bool ProcessContainer(IPurchaseBillContainer container, VALNEVIK.Huxley.DataAccessLayer.Data.IDataContext session, IValidationContext context, bool ignoreWarnings, out IEnumerable<IValidationResult> results, out int savedId, out int savedCardId, out String savedEventId, out Guid savedLifecycleUid, out Guid savedPurchaseBillUid)
        {
            if (ProcessContainer(container, ignoreWarnings, out results, session, context))
            {
                savedId = _savedId;
                savedCardId = _savedCardId;
                savedEventId = _savedEventId;
                savedLifecycleUid = _savedLifecycleUid;  
                savedPurchaseBillUid = _savedPurchaseBillUid;
                return true;
            }

            savedId = 0;
            savedCardId = 0;
            savedEventId = "";
            savedLifecycleUid = Guid.Empty;
            savedPurchaseBillUid = Guid.Empty;
            return false; ;
        }

        /// <summary>
        /// Three save paths. Editing a template copies the event into the template and updates it.
        /// A new, non-reversal bill with no back orders and no negative inventoried lines goes
        /// through RunInNewStack. Anything else goes through UpdateServiceObject. Both non-template
        /// paths may then add a pay-bill for money paid today and a back-order purchase order with
        /// a receive item, record the saved ids, and every path ends with a session submit.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(VALNEVIK.Huxley.DataAccessLayer.Data.IDataContext session, IValidationContext context, IPurchaseBillContainer container, bool ignoreWarnings)
        {
            // Warning handling is configured for this run before any validation takes place.
            CreateValidationStrategy(ignoreWarnings);

            IEnumerable<IValidationResult> results;

            var item = container.PurchaseEvent;

            if (container.IsInEditTemplateMode)
            {
                var templateId = GetCreateFromTemplateActionService().GetTemplateIdById(container.ActionId);
                var templateItem = TemplateService.GetItemById(templateId);
                TemplateService.CopyEventToTemplate(item, templateItem);
                // Validation runs against the template after the event's values have been copied
                // into it, not against the event itself.
                results = ValidateObject(templateItem, session, context).ToArray();

                if (results.Any(v => v.Severity == Severity.Error))
                {
                    return results;
                }

                // Besides errors, these two stock status warnings also stop the template update
                // regardless of ignoreWarnings.
                if (results.Any(v => v.Severity == Severity.Warning && (v.Code == ValidationCodes.ItemStockStatusNoLongerAvailable || v.Code == ValidationCodes.ItemStockStatusNowDiscontinued)))
                {
                    return results;
                }

                TemplateService.UpdateItem(templateItem);

                _savedId = templateItem.Id;
                _savedCardId = templateItem.CardId.GetValueOrDefault();
            }
            else
            {
                IPurchaseEvent savedEvent;
                // Captured before saving, so the later pay-bill decision uses the state the bill
                // had on entry.
                var isNewEvent = item.IsNew;

                if (CanRunNewStack(container))
                {
                    // The container's event is replaced by the result of Clone and item follows
                    // it, so every step below works on that object rather than the one passed in.
                    container.PurchaseEvent = (IPurchaseEvent)((ISAPIPurchaseEvent)container.PurchaseEvent).Clone();
                    item = container.PurchaseEvent;

                    UpdateRecurringTemplate(session, container);

                    // validate the event prior to calling api
                    results = ValidateAggregate(item, session, context).ToArray();
                    if (results.Any(v => v.Severity == Severity.Error))
                    {
                        return results;
                    }

                    // Warnings stop the save only when not ignored and the new-stack rule requires
                    // showing them: for API calls, or when a foreign currency warning is present.
                    if (ignoreWarnings == false && results.Any(v => v.Severity == Severity.Warning) && DisplayWarningsToUserNewStack(container, results))
                    {
                        return results;
                    }

                    // Once validation has passed, its warnings are dropped, so a successful
                    // new-stack save returns an empty result set.
                    results = Enumerable.Empty<IValidationResult>();

                    // Originating quote updates and the reversal of the purchase order and receive
                    // item event are submitted to the session before RunInNewStack is invoked.
                    PurchaseEventService.UpdatingOriginatingQuote(session, (ISAPIPurchaseEvent)item);
                    new InventoryPurchaseEventLifeCycleVisitor(CompanyFile).ReversePurchaseOrderAndReceiveItemEvent(session, item);

                    session.SubmitChanges();

                    var processReturn = RunInNewStack(CompanyFile, container, ignoreWarnings);
                    if (processReturn == null)
                    {
                        // This exception is raised after the session has already been submitted
                        // above.
                        throw new InvalidOperationException("Purchase bill event container service returned no value");
                    }

                    // The new stack returns identifiers rather than an event, so they are written
                    // back onto the container's event for the steps below and for the _saved
                    // fields.
                    savedEvent = container.PurchaseEvent;
                    savedEvent.EventId = processReturn.SavedEventId;
                    savedEvent.CardId = processReturn.SavedCardId;
                    ((PurchaseEvent)savedEvent).RecordID = processReturn.SavedPurchaseId;
                    savedEvent.LifecycleUID = processReturn.SavedLifecycleUid;
                    savedEvent.UID = processReturn.SavedUid;

                    var savedEventService = (ISAPIPurchaseEvent)item;
                    // Updating the source order and moving payments use the event after its new
                    // identifiers have been written back.
                    PurchaseEventService.UpdateSourceOrder(savedEventService);
                    PurchaseEventService.MovePaymentsAgainstPurchase(session, savedEventService);
                }
                else
                {
                    //need to validate the entity before we let the service process it
                    results = ValidateObject(item, session, context).ToArray();
                    if (results.Any(v => v.Severity == Severity.Error))
                    {
                        return results;
                    }

                    if (ignoreWarnings == false && results.Any(v => v.Severity == Severity.Warning) && DisplayWarningsToUserOldStack(container, results))
                    {
                        return results;
                    }

                    // On the old path the service save returns its own validation results along
                    // with the saved event; errors there stop before any pay-bill or back-order
                    // records are made.
                    results = UpdateServiceObject<ISAPIPurchaseEventService, IPurchaseEvent>(item, out savedEvent);

                    if (results.Any(v => v.Severity == Severity.Error))
                    {
                        return results;
                    }
                }

                var defaultAccounts = GetDefaultAccounts();

                // A pay-bill is created only for a bill that was new on entry, was not converted
                // from an order and has a non-zero PaidToday; this check also keeps
                // CreatePayBillEvent from returning null here.
                if (isNewEvent && container.ConvertedFromOrder == null && container.PaidToday != 0)
                {
                    string memo = CreatePaybillMemo(container.SelectedSupplier, savedEvent.EventId);
                    var payBillEvent = CreatePayBillEvent(container, savedEvent, container.PaidToday, container.PaidTodayForeign, memo, false, defaultAccounts);
                    // In the Australian region, a payment from the tax funds default account for
                    // bills gets statement text in Text01. First throws InvalidOperationException
                    // when no default setting of that type exists.
                    if (payBillEvent.AccountId == defaultAccounts.First(x => x.SettingType == DefaultAccountSettingType.TaxFundsAccountForBill).AccountId
                        && container.ComplianceRegion == ComplianceRegion.Australia)
                    {
                        // The statement text is set only when the bill names a card; without one
                        // Text01 is left unset.
                        if (item.CardId.HasValue)
                        {
                            var card = CardService.GetItemById(item.CardId.Value);
                            payBillEvent.Text01 = GenerateStatementTextAU(card, payBillEvent.AccountId.GetValueOrDefault(0), container.SpendMoneyAutoStatementText);
                        }
                    }
                    PayBillEventService.InsertItem(payBillEvent);
                }

                if (container.PurchaseEventItemLines != null)
                {
                    // Back orders are handled only when some line has a non-zero back-order
                    // quantity and the container is not a reversal. The order is submitted before
                    // CreateReceiveItem, which loads the receive item by that order's id.
                    if (container.PurchaseEventItemLines.Any(l => l.UnitBackOrder != 0) && !container.IsReversal)
                    {
                        IPurchaseOrder updatedPurchaseOrder;
                        List<PurchaseOrderBackOrderLine> backOrderLines = UpdatePurchaseOrder(savedEvent, container.PurchaseEventItemLines, container, out updatedPurchaseOrder);

                        session.SubmitChanges();

                        CreateReceiveItem(updatedPurchaseOrder, backOrderLines, container.PurchaseEventItemLines, defaultAccounts);
                    }
                }
                // These values are read back by ProcessContainer once the run has succeeded.
                _savedId = savedEvent.Id;
                _savedCardId = savedEvent.CardId.GetValueOrDefault();
                _savedEventId = savedEvent.EventId;
                _savedLifecycleUid = savedEvent.LifecycleUID.GetValueOrDefault();
                _savedPurchaseBillUid = savedEvent.UID.GetValueOrDefault();
            }

            // This final submit applies to every path that gets this far, including the template
            // update.
            session.SubmitChanges();

            return results;
        }

        /// <summary>
        /// On the old path, warnings are shown for API calls or when any result concerns the
        /// UnitCount property; other warnings are passed over and the save goes on.
        /// </summary>
        private static bool DisplayWarningsToUserOldStack(IPurchaseBillContainer container, IEnumerable<IValidationResult> results)
        {
            return container.IsCalledFromApi || results.Any(a => a.PropertyName == _UnitCountValidationProperty);
        }

        /// <summary>
        /// On the new path, warnings are shown for API calls or when a purchase invoice or account
        /// foreign currency warning is among the results.
        /// </summary>
        private bool DisplayWarningsToUserNewStack(IPurchaseBillContainer container, IEnumerable<IValidationResult> results)
        {
            return container.IsCalledFromApi || results.Any(a => a.Code == ValidationCodes.PurchaseInvoiceForeignCurrencyWarning || a.Code == ValidationCodes.AccountForeignCurrencyMismatchWarning);
        }

        /// <summary>
        /// Only events made from a recurring template, with SourceTemplateId set, update that
        /// template; whether changes are written back depends on UpdateTemplateOnSave, which is set
        /// when a bill is loaded from a template action.
        /// </summary>
        private void UpdateRecurringTemplate(VALNEVIK.Huxley.API.Core.IDataSession session, IPurchaseBillContainer container)
        {
            IPurchaseEvent purchaseEvent = container.PurchaseEvent;

            if (!purchaseEvent.SourceTemplateId.HasValue)
            {
                return;
            }

            PurchaseEventService.UpdatePurchaseTemplate(session, purchaseEvent, container.UpdateTemplateOnSave);
        }

        /// <summary>
        /// Brings the receive item event for the back-order purchase order in line with the bill.
        /// Without one, a receive item is created only when some line received more than it billed,
        /// its header copied from the order; with one, zero-quantity lines are appended. In both
        /// cases the order lines are then rewritten by UpdatePurchaseOrder with the back-order
        /// lines.
        /// </summary>
        private void CreateReceiveItem(IPurchaseOrder updatedPurchaseOrder, List<PurchaseOrderBackOrderLine> backOrderLines, List<PurchaseEventItemLineContainer> itemLines, IEnumerable<IDefaultAccountSetting> defaultAccounts)
        {
            var receiveItemEvent = ReceiveItemEventService.GetItemByOrderId(updatedPurchaseOrder.Id);
            if (receiveItemEvent == null)
            {
                // Example: 10 received and 6 billed gives 4 > 0 and triggers a new receive item; a
                // line with 0 received never does, whatever was billed.
                if (itemLines.Any(l => l.UnitReceivedFromPurchases != 0 && l.UnitReceivedFromPurchases - l.UnitCount > 0))
                {
                    receiveItemEvent = ReceiveItemEventService.GetNewItem();
                    receiveItemEvent.SourcePurchaseOrderId = updatedPurchaseOrder.Id;
                    // Uses the goods-received-but-not-invoiced default account; First throws
                    // InvalidOperationException when that setting is missing.
                    receiveItemEvent.AccountId = defaultAccounts.First(a => a.SettingType == DefaultAccountSettingType.AccountPurchasesGoodsReceivedButNotInvoiced).AccountId;
                    receiveItemEvent.CardId = updatedPurchaseOrder.CardId;
                    receiveItemEvent.CategoryId = updatedPurchaseOrder.CategoryId;
                    receiveItemEvent.CurrencyExchangeRate = updatedPurchaseOrder.CurrencyExchangeRate;
                    receiveItemEvent.DateOccurred = updatedPurchaseOrder.DateOccurred;
                    receiveItemEvent.EventId = updatedPurchaseOrder.EventId;
                    receiveItemEvent.ForeignCurrencyId = updatedPurchaseOrder.ForeignCurrencyId;
                    receiveItemEvent.ForeignCurrencyCode = updatedPurchaseOrder.ForeignCurrencyCode;
                    receiveItemEvent.Memo = updatedPurchaseOrder.Memo;

                    UpdateReceiveItem(receiveItemEvent, updatedPurchaseOrder, backOrderLines, true);

                    // The order is reloaded after the receive item is saved and before its lines
                    // are rewritten.
                    updatedPurchaseOrder = PurchaseOrderService.GetItemById(updatedPurchaseOrder.Id);
                    //the backorder line numbers and unit count were messing with the purchase order lines we're linking to the receive item event lines. 
                    UpdatePurchaseOrder(updatedPurchaseOrder, backOrderLines);
                }
            }
            else
            {
                UpdateReceiveItem(receiveItemEvent, updatedPurchaseOrder, backOrderLines, false);
                UpdatePurchaseOrder(updatedPurchaseOrder, backOrderLines);
            }
        }

        /// <summary>
        /// Builds, without saving, a pay-bill event with one line paying amount against the
        /// purchase event; a zero amount returns null. For a bill converted from an order, the
        /// payment uses the purchases default account, a misc event id and a fixed memo; otherwise
        /// it uses the container's bank or electronic payments account, the given memo and no event
        /// id.
        /// </summary>
        private IPayBillEvent CreatePayBillEvent(IPurchaseBillContainer container, IPurchaseEvent purchaseEvent, decimal amount, decimal? amountForeign, string memo, bool seteventid, IEnumerable<IDefaultAccountSetting> defaultAccounts)
        {
            if (amount == 0)
            {
                return null;
            }
            //Create paybill
            IPayBillEvent payBillEvent = PayBillEventService.GetNewItem();
            IPayBillToPurchaseEventLine payBillLine = PayBillEventService.GetNewEventLine();
            payBillEvent.DateOccurred = purchaseEvent.DateOccurred;
            if (container.ConvertedFromOrder != null)
            {
                payBillEvent.EventId = PurchaseEventService.GetNextMiscEventId();
                payBillEvent.AccountId = defaultAccounts.First(a => a.SettingType == DefaultAccountSettingType.AccountPurchases).AccountId;
                payBillEvent.Memo = "Transfer from deposits";
            }
            else
            {
                payBillEvent.EventId = null;
                payBillEvent.AccountId = container.IsBankAccount ? container.BankAccountId : container.ElectronicPaymentsAccountId;
                payBillEvent.Memo = memo;
            }
            // With seteventid, the account's next event id replaces either choice above, but only
            // when an account id is set.
            if (seteventid)
            {
                if (payBillEvent.AccountId != null)
                {
                    payBillEvent.EventId = PayBillEventService.GetNextEventId(payBillEvent.AccountId.Value);
                }

            }
            payBillEvent.CardId = purchaseEvent.CardId;

            if (purchaseEvent.CardId.HasValue)
            {
                var supplier = CardService.GetItemById(purchaseEvent.CardId.Value);
                if (supplier != null)
                {
                    // Address index 1 of the card, together with the card's name, forms the
                    // payment address.
                    payBillEvent.Address = GetCardFullAddressByIndex(supplier, 1);
                }

                // The card may not be a supplier; in that case the remittance method is left
                // unset.
                var value = supplier as ISupplier;
                if (value != null)
                {
                    payBillEvent.DocumentActionIntended = value.PaymentDetails.RemittanceMethod;
                }
            }

            payBillLine.PurchaseEventId = purchaseEvent.Id;
            payBillLine.Amount.Value = amount;
            // Currency, code and rate are copied from the bill only for foreign purchases;
            // amountForeign is not used otherwise.
            if (purchaseEvent.IsForeignPurchase)
            {
                payBillEvent.ForeignCurrencyId = purchaseEvent.ForeignCurrencyId;
                payBillEvent.ForeignCurrencyCode = purchaseEvent.ForeignCurrencyCode;
                payBillEvent.CurrencyExchangeRate = purchaseEvent.CurrencyExchangeRate;
                payBillLine.AmountForeign = amountForeign;
            }
            payBillLine.AccountId = purchaseEvent.AccountId;

            payBillEvent.Lines.Add(payBillLine);

            return payBillEvent;
        }

        //AU - find the payment statement string used by the card.  Check if empty.  If empty, generate a statement from the next event id.
        private string GenerateStatementTextAU(ICard card, int payBillAccountId, string autoStatementText)
        {
            // Supplier cards supply their payment bank detail and employee cards the bank detail
            // of pay allocation index 1; any other card type and a null card leave the text empty.
            var statementText = "";

            if (card != null)
            {
                //enum = 16: supplier card
                if (card.Type == CardType.Supplier)
                    statementText = ((ISupplier)card).PaymentDetails.BankDetails.Detail1;

                //enum = 17: employee card
                if (card.Type == CardType.Employee)
                    statementText = ((IEmployee)card).PayAllocations[1].BankingDetails.Detail1;
            }
            // Example: with empty card text, auto text "Bill" and a next event id of "ab12", the
            // result is "Bill AB12".
            if (string.IsNullOrEmpty(statementText))
            {
                string savedEventId = PayBillEventService.GetNextEventId(payBillAccountId);
                return autoStatementText + " " + savedEventId.ToUpper();
            }

            else
                return statementText;

        }

        //AU - card details for reconciliation
        private string GetCardFullAddressByIndex(ICard card, int addressIndex)
        {
            // Example: an individual card with Name "N" and Name2 "G" and an address with Street
            // "High St", City "Town", State "ST" and PostalCode "1000" gives "G N", a line break,
            // "High St" and a line break, then "Town  ST  1000".
            StringBuilder strb = new StringBuilder();

            string name;
            if (card.IsIndividual)
            {
                if (string.IsNullOrEmpty(card.Name2))
                    name = card.Name;
                else
                    name = card.Name2 + " " + card.Name;
            }
            else
            {
                name = card.CompanyName;
            }

            strb.Append(name);
            // stateV is set only when a state is written without a city; together with CityV it
            // decides whether the postal code gets the two-space separator.
            bool stateV = false;
            bool CityV = false;
            // With no address at that index, the result is just the name with no line breaks.
            if (card.Addresses.ContainsKey(addressIndex))
            {
                strb.AppendLine("");
                var streetAddress = card.Addresses[addressIndex];
                if (!string.IsNullOrEmpty(streetAddress.Street))
                    strb.AppendLine(streetAddress.Street);

                if (!string.IsNullOrEmpty(streetAddress.City))
                {
                    strb.Append(streetAddress.City);
                    CityV = true;
                }


                if (!string.IsNullOrEmpty(streetAddress.State))
                {
                    if (CityV)
                        strb.Append("  " + streetAddress.State);
                    else
                    {
                        strb.Append(streetAddress.State);
                        stateV = true;
                    }
                }


                if (!string.IsNullOrEmpty(streetAddress.PostalCode))
                {
                    if (stateV || CityV)
                        strb.Append("  " + streetAddress.PostalCode);
                    else
                        strb.Append(streetAddress.PostalCode);
                }



                // The country goes on its own line after the city, state and postcode line and is
                // followed by a line break.
                if (!string.IsNullOrEmpty(streetAddress.Country))
                {
                    strb.AppendLine("");
                    strb.AppendLine(streetAddress.Country);

                }
            }
            return strb.ToString();
        }
        #endregion
        #region Copy
        /// <summary>
        /// Reflection copy of each property declared on interface T and on its
        /// IDomainObject-derived base interfaces, matched by name on the runtime types of both
        /// objects. Properties missing on either side, read-only at the destination or write-only
        /// at the source are skipped, and a non-interface T copies nothing. Values are assigned as
        /// they are, so reference-typed values end up shared by both objects.
        /// </summary>
        public void Copy<T>(object destinationObject, object sourceObject) where T : IDomainObject
        {
            if (typeof(T).IsInterface)
            {
                var destinationProperties = destinationObject.GetType().GetProperties();
                var sourceProperties = sourceObject.GetType().GetProperties();

                var typeHierachy = new List<PropertyInfo>();

                // GetProperties on an interface type returns only its own declared members, not
                // those of inherited interfaces, so the base interfaces are walked explicitly.
                typeHierachy.AddRange(typeof(T).GetProperties());
                foreach (Type inherited in typeof(T).GetInterfaces())
                {
                    if (typeof(IDomainObject).IsAssignableFrom(inherited))
                    {
                        typeHierachy.AddRange(inherited.GetProperties());
                    }
                }

                foreach (PropertyInfo pi in typeHierachy)
                {
                    // When a runtime type exposes more than one property with the same name,
                    // FirstOrDefault takes the first one.
                    PropertyInfo destinationProperty = destinationProperties.FirstOrDefault(p => p.Name == pi.Name);
                    PropertyInfo sourceProperty = sourceProperties.FirstOrDefault(p => p.Name == pi.Name);

                    if (destinationProperty != null && sourceProperty != null && destinationProperty.CanWrite && sourceProperty.CanRead)
                    {
                        destinationProperty.SetValue(destinationObject, sourceProperty.GetValue(sourceObject, null), null);
                    }
                }
            }
        }
        #endregion
        #region Create Paybill Memo
        /// <summary>
        /// Created a paybill memo
        /// </summary>
        /// <param name="supplier">Supplier containing paybill memo unless empty</param>
        /// <param name="savedEventId">Event id to append when generating own paybill memo</param>
        private string CreatePaybillMemo(ISupplier supplier, string savedEventId)
        {
            // The supplier's own buying memo wins; otherwise the memo is name plus bill number.
            // Example: an individual with Name "N", Name2 "G" and bill "B7" gives "N, G for B7"; a
            // company gives its company name followed by " for B7".
            if (!String.IsNullOrEmpty(supplier.BuyingDetails.Memo))
                return supplier.BuyingDetails.Memo;

            string name;
            if (supplier.IsIndividual)
            {
                if (string.IsNullOrEmpty(supplier.Name2))
                    name = supplier.Name;
                else
                    name = supplier.Name + ", " + supplier.Name2;
            }
            else
            {
                name = supplier.CompanyName;
            }

            return string.Format("{0} for {1}", name, savedEventId);
        }
        #endregion
        #region UpdatePurchaseOrder
        /// <summary>
        /// Rewrites each back-order line of the saved order so its amount, tax and unit price
        /// reflect the quantity still to be received, then sets its quantity to the back-order
        /// count and saves the order flagged ViaBackOrder. Lines are matched by LineNumber and
        /// unmatched ones are left alone; an empty list returns without saving.
        /// </summary>
        private void UpdatePurchaseOrder(IPurchaseOrder savedOrder, IReadOnlyCollection<PurchaseOrderBackOrderLine> backOrderLines)
        {
            if (backOrderLines.Count == 0)
            {
                return;
            }

            var orderItemLines = savedOrder.Lines.OfType<IPurchaseOrderItemLine>().ToList();
            foreach (var uiLine in backOrderLines)
            {
                var orderLine = orderItemLines.FirstOrDefault(l => l.LineNumber == uiLine.LineNumber);
                if (orderLine != null)
                {
                    // Example: 10 received and 6 billed gives a temporary UnitCount of 4, and 0
                    // received gives 0. With a unit amount of 5 and a 20% discount the amount
                    // becomes 4 * 5 * 0.8 = 16.
                    orderLine.UnitCount = uiLine.UnitReceivedFromPurchases != 0 ?
                        uiLine.UnitReceivedFromPurchases - uiLine.BillUnitCount : 0;
                    orderLine.Amount.Value = orderLine.UnitCount * orderLine.UnitAmount.Value * (1 - orderLine.PercentDiscount / 100);

                    // SetTax takes a position in savedOrder.Lines, which can also hold non-item
                    // lines, so the index is looked up in the full list.
                    var index = savedOrder.Lines.IndexOf(orderLine);
                    if (uiLine.TaxCode != null)
                    {
                        if (uiLine.IsTaxExclusive)
                        {
                            // The order returned by SetTax replaces savedOrder for the remaining
                            // lines and for the final update.
                            savedOrder = PurchaseOrderService.SetTax(savedOrder, index, uiLine.TaxCode);
                        }
                        else
                        {
                            // Tax-inclusive lines pass a total rounded to cents; example: 4 units
                            // at an inclusive 5.50 with no discount gives 22.00.
                            var totalInclusivePrice = decimal.Round(orderLine.UnitCount * uiLine.IncUnitAmount * (1 - orderLine.PercentDiscount / 100), 2);
                            savedOrder = PurchaseOrderService.SetTax(savedOrder, index, uiLine.TaxCode, totalInclusivePrice);
                        }
                    }

                    // The unit price is re-derived from the taxed amount; zero quantity and a 100%
                    // discount are excluded because they would divide by zero. Example: amount 16,
                    // count 4 and a 20% discount give 16 / 4 / 0.8 = 5.
                    if (orderLine.UnitCount != 0 && orderLine.PercentDiscount != 100)
                    {
                        orderLine.UnitAmount.Value = orderLine.Amount.Value / orderLine.UnitCount / (1 - orderLine.PercentDiscount / 100);
                    }

                    // For those excluded cases the unit price comes from the bill line: the
                    // exclusive price directly, or the inclusive price minus the tax computed on
                    // it.
                    if (orderLine.UnitCount == 0 || orderLine.PercentDiscount == 100)
                    {
                        if (uiLine.IsTaxExclusive)
                        {
                            orderLine.UnitAmount.Value = uiLine.ExcUnitAmount;
                        }
                        else
                        {
                            var tax = 0.0M;
                            if (uiLine.TaxCode != null)
                            {
                                tax = TaxService.CreateTaxTransaction(uiLine.TaxCode, savedOrder.DateOccurred, uiLine.IncUnitAmount, uiLine.IsTaxExclusive, true, null).EffectiveTaxAmount.Value;
                            }
                            orderLine.UnitAmount.Value = uiLine.IncUnitAmount - tax;
                        }
                    }

                    // The receivable count used above is replaced by the back-order count, and the
                    // inclusive unit amount is cleared before the order is saved.
                    orderLine.UnitCount = uiLine.UnitBackOrder;
                    orderLine.UnitAmountInclusive = null;
                }
            }

            savedOrder.ViaBackOrder = true;
            PurchaseOrderService.UpdateItem(savedOrder);
        }
        /// <summary>
        /// Creates or extends the back-order purchase order for a saved bill. Each line with a
        /// non-zero UnitBackOrder is copied onto the order as a new line, then taxed and priced,
        /// and a summary per line is returned for the receive item step. A new order takes the
        /// bill's header, terms and currency and its first freight line. The order is inserted
        /// while BackOrderedEventId is unset and updated otherwise.
        /// </summary>
        private List<PurchaseOrderBackOrderLine> UpdatePurchaseOrder(IPurchaseEvent savedEvent, List<PurchaseEventItemLineContainer> purchaseEventItems, IPurchaseBillContainer container, out IPurchaseOrder updatedPurchaseOrder)
        {
            var backOrderLines = new List<PurchaseOrderBackOrderLine>();
            updatedPurchaseOrder = null;
            // With no back-ordered lines nothing is created, the list is empty and
            // updatedPurchaseOrder stays null.
            if (purchaseEventItems.Count(l => l.UnitBackOrder != 0) <= 0)
            {
                return backOrderLines;
            }
            var lineNumber = 0;

            var purchaseOrder = PurchaseOrderService.GetPurchaseOrdersByBackOrderPurchaseEventId(savedEvent.Id);
            if (purchaseOrder == null)
            {
                purchaseOrder = PurchaseOrderService.GetNewItem();
                // Header fields are copied by reflection over IPurchaseOrder's properties;
                // SourceTemplateId is cleared afterwards so the order carries no source template.
                Copy<IPurchaseOrder>(purchaseOrder, savedEvent);
                purchaseOrder.SourceTemplateId = null;
                Copy<ITerm>(purchaseOrder.CreditTerms, savedEvent.CreditTerms);
                var companyPreferences = CompanyPreferencesService.GetPreferences() as ISAPICompanyPreferences;
                purchaseOrder.ForeignCurrencyId = savedEvent.ForeignCurrencyId;
                purchaseOrder.ForeignCurrencyCode = savedEvent.ForeignCurrencyCode;
                purchaseOrder.CurrencyExchangeRate = savedEvent.CurrencyExchangeRate;
                // When the preferences do not link back orders to the order number, the new order
                // gets the next purchase event id in place of the id taken from the bill; if the
                // preferences are not of the expected type, the taken id stays.
                if (companyPreferences != null && !companyPreferences.LinkBackorderToPO)
                {
                    purchaseOrder.EventId = PurchaseEventService.GetNextEventId();
                }
            }
            //Record on the new order whether tax inclusive was set on screen
            if (purchaseOrder.IsNew)
            {
                var isTaxInclusive = new PropertyObject(container.IsTaxInclusive);
                if (!purchaseOrder.Properties.ContainsKey(EventPropertyKeys.IsTaxInclusiveOnScreen))
                {

                    purchaseOrder.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, isTaxInclusive);
                }
                else
                {
                    purchaseOrder.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen] = isTaxInclusive;
                }
            }
            else
            {
                // Appended lines continue after the highest existing line number; example:
                // existing numbers 0, 1 and 3 give 4. A new order starts at 0.
                if (purchaseOrder.Lines.Count > 0)
                {
                    lineNumber = purchaseOrder.Lines.OrderBy(l => l.LineNumber).Last().LineNumber + 1;
                }
            }

            foreach (var line in purchaseEventItems.Where(l => l.UnitBackOrder != 0))
            {
                var poLine = PurchaseOrderService.GetNewItemLine();
                // Each back-order line starts as a reflection copy of the bill's item line, then
                // takes the back-order quantity and the next line number.
                Copy<IPurchaseOrderItemLine>(poLine, line.ItemLine);
                poLine.UnitCount = line.UnitBackOrder;
                poLine.LineNumber = lineNumber;
                purchaseOrder.Lines.Add(poLine);
                if (line.TaxCode != null)
                {
                    var taxCode = line.TaxCode;
                    decimal totalPrice;
                    if (savedEvent.IsForeignPurchase)
                    {
                        // Foreign example: 3 units at 10.00 foreign with no discount and rate 2
                        // give AmountForeign 30.00 and Amount 15.00, each rounded to cents away
                        // from zero. A missing rate is treated as 1.
                        totalPrice = decimal.Round(line.UnitBackOrder * line.UnitAmountForeign.GetValueOrDefault(0) * (1 - line.PercentDiscount / 100), 2, MidpointRounding.AwayFromZero);
                        poLine.AmountForeign = totalPrice;
                        poLine.Amount.Value = decimal.Round(totalPrice / savedEvent.CurrencyExchangeRate.GetValueOrDefault(1), 2, MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        totalPrice = decimal.Round(line.UnitBackOrder * line.UnitAmount * (1 - line.PercentDiscount / 100), 2, MidpointRounding.AwayFromZero);
                        poLine.Amount.Value = totalPrice;
                    }

                    var index = purchaseOrder.Lines.IndexOf(poLine);
                    if (line.IsTaxExclusive)
                    {
                        purchaseOrder = PurchaseOrderService.SetTax(purchaseOrder, index, taxCode);
                    }
                    else
                    {
                        purchaseOrder = PurchaseOrderService.SetTax(purchaseOrder, index, taxCode, totalPrice);
                        // For inclusive tax, unit prices are re-derived from the line's amounts
                        // after SetTax, to six decimals; example: amount 27.27, count 3 and a 10%
                        // discount give 27.27 / 3 / 0.9 = 10.1. At a 100% discount the bill line's
                        // unit prices are copied instead.
                        if (poLine.PercentDiscount != 100)
                        {
                            if (savedEvent.IsForeignPurchase)
                            {
                                var unitForeignAmount = decimal.Round(poLine.AmountForeign.GetValueOrDefault(0) / poLine.UnitCount / (1 - poLine.PercentDiscount / 100), 6, MidpointRounding.AwayFromZero);
                                poLine.UnitAmountForeign = unitForeignAmount;
                                poLine.UnitAmount.Value = decimal.Round(unitForeignAmount / savedEvent.CurrencyExchangeRate.GetValueOrDefault(1), 6, MidpointRounding.AwayFromZero);
                            }
                            else
                            {
                                var unitLocalAmount = decimal.Round(poLine.Amount.Value / poLine.UnitCount / (1 - poLine.PercentDiscount / 100), 6, MidpointRounding.AwayFromZero);
                                poLine.UnitAmount.Value = unitLocalAmount;
                            }
                        }
                        else
                        {
                            if (savedEvent.IsForeignPurchase)
                            {
                                poLine.UnitAmountForeign = line.UnitAmountForeign;
                                poLine.UnitAmount.Value = line.UnitAmount;
                            }
                            else
                            {
                                poLine.UnitAmount.Value = line.UnitAmount;
                            }
                        }
                    }
                }

                // The summary keeps the bill quantities and both unit prices; LineNumber is the
                // key on which the later order rewrite and UpdateReceiveItem find the matching
                // order line.
                backOrderLines.Add(new PurchaseOrderBackOrderLine
                {
                    BillUnitCount = line.UnitCount,
                    UnitReceivedFromPurchases = line.UnitReceivedFromPurchases,
                    ExcUnitAmount = line.ItemLine.UnitAmount.Value,
                    IncUnitAmount = line.UnitAmount,
                    TaxCode = line.TaxCode,
                    IsTaxExclusive = line.IsTaxExclusive,
                    UnitBackOrder = line.UnitBackOrder,
                    LineNumber = lineNumber
                });
                lineNumber++;
            }

            var freightLine =
                savedEvent.Lines.OfType<IPurchaseEventFreightLine>()
                    .FirstOrDefault();

            // Only a new order gets a freight line, with the account and tax code of the bill's
            // first freight line but no amount.
            if (freightLine != null && purchaseOrder.IsNew)
            {
                var poLine = PurchaseOrderService.GetNewFreightLine();
                var taxCode = freightLine.TaxTransaction != null
                    ? TaxCodeService.GetItemById(freightLine.TaxTransaction.TaxCodeId)
                    : null;

                poLine.AccountId = freightLine.AccountId;

                purchaseOrder.Lines.Add(poLine);

                var indexFreight = purchaseOrder.Lines.IndexOf(poLine);
                purchaseOrder = PurchaseOrderService.SetTax(purchaseOrder, indexFreight, taxCode);
            }
            // BackOrderedEventId decides between insert and update, so an order found through this
            // bill is updated on later saves.
            if (purchaseOrder.BackOrderedEventId == null)
            {
                purchaseOrder.BackOrderedEventId = savedEvent.Id;
                updatedPurchaseOrder = PurchaseOrderService.InsertItem(purchaseOrder);
            }
            else
            {
                updatedPurchaseOrder = PurchaseOrderService.UpdateItem(purchaseOrder);
            }

            return backOrderLines;
        }
        #endregion
        #region Update Receive Item
        /// <summary>
        /// Appends one receive item line for each order item line that has a matching back-order
        /// summary, then inserts or updates the receive event. A new receive event gets
        /// received-minus-billed quantities; an existing one gets zero-quantity lines priced at the
        /// order's unit amount. An empty summary list returns without saving.
        /// </summary>
        private void UpdateReceiveItem(IReceiveItemEvent receiveEvent, IPurchaseOrder savedOrder, List<PurchaseOrderBackOrderLine> backOrderLines, bool newReceiveEvent)
        {
            if (backOrderLines.Count == 0)
            {
                return;
            }

            foreach (var line in savedOrder.Lines.OfType<IPurchaseOrderItemLine>().ToList())
            {
                var pol = backOrderLines.FirstOrDefault(l => l.LineNumber == line.LineNumber);
                if (pol != null)
                {
                    var receiveEventLine = ReceiveItemEventService.GetNewLine();
                    receiveEventLine.Description = line.Description;
                    receiveEventLine.ItemId = line.ItemId;
                    receiveEventLine.LocationId = line.LocationId;
                    receiveEventLine.AccountId = line.AccountId;
                    receiveEventLine.JobId = line.JobId;
                    receiveEventLine.PurchaseOrderItemLineId = line.Id;

                    if (newReceiveEvent)
                    {
                        receiveEventLine.UnitCount = pol.UnitReceivedFromPurchases != 0 ?
                            pol.UnitReceivedFromPurchases - pol.BillUnitCount : 0;
                    }
                    else
                    {
                        receiveEventLine.UnitCount = 0;
                    }
                    // Example: quantity 4, unit amount 5 and a 20% discount give an amount of 16
                    // and a unit amount of 16 / 4 = 4; quantity 0 gives an amount of 0 and keeps
                    // the order's unit amount.
                    receiveEventLine.Amount.Value = receiveEventLine.UnitCount * line.UnitAmount.Value * (1 - line.PercentDiscount / 100);
                    receiveEventLine.UnitAmount.Value = receiveEventLine.UnitCount != 0 ? receiveEventLine.Amount.Value / receiveEventLine.UnitCount : line.UnitAmount.Value;

                    receiveEvent.Lines.Add(receiveEventLine);
                }
            }

            if (receiveEvent.IsNew)
            {
                ReceiveItemEventService.InsertItem(receiveEvent);
            }
            else
            {
                ReceiveItemEventService.UpdateItem(receiveEvent);
            }
        }
        #endregion

        #region PurchaseOrderBackOrderLine Class
        /// <summary>
        /// Per-line snapshot taken from the bill while the back-order order is built; LineNumber
        /// ties it to an order line, and the quantity and price fields feed the later rewrite of
        /// that line and the receive item quantities.
        /// </summary>
        private class PurchaseOrderBackOrderLine
        {
            public int LineNumber;
            public decimal UnitReceivedFromPurchases;
            public decimal BillUnitCount;
            public decimal UnitBackOrder;
            public ITaxCode TaxCode;
            public decimal IncUnitAmount;
            public decimal ExcUnitAmount;
            public bool IsTaxExclusive;
        }
        #endregion
        #endregion

        /// <summary>
        /// Invokes the operation named InvokePurchaseEventProcess through RunNewStack.Execute with
        /// the company file, container and warnings flag, and returns its typed result;
        /// PerformProcessing treats a null result as a failure.
        /// </summary>
        public static VALNEVIK.Huxley.Services.Accounting.EventManagement.PurchaseEventService.PurchaseEventProcessReturn RunInNewStack(ICompanyFile companyFile, IPurchaseBillContainer container, bool ignoreWarnings)
        {
            return VALNEVIK.Huxley.Services.ARLiveBridge.RunNewStack.Execute<VALNEVIK.Huxley.Services.Accounting.EventManagement.PurchaseEventService.PurchaseEventProcessReturn>("InvokePurchaseEventProcess", new object[] { companyFile, container, ignoreWarnings });
        }

        private bool CanRunNewStack(IPurchaseBillContainer container)
        {
            // An item service is created for the company file so the inventory check can run.
            return IsValidContainerForNewStack(Application.CreateService<IItemService>(CompanyFile), container);
        }

        /// <summary>
        /// Only a new, non-reversal event qualifies, and not when an inventoried bill has an item
        /// line with a negative quantity or any container item line has a back-order quantity.
        /// Example: a new bill with one inventoried line at -2 units returns false. A null
        /// itemService skips the inventory check entirely.
        /// </summary>
        public static bool IsValidContainerForNewStack(IItemService itemService, IPurchaseBillContainer container)
        {
            // we cannot allow main Save to work in the new stack because it alters our state of the container
            // we cannot allow manual Update to work in new stack because we (Misc Bill?) can alter the state of the container in certain circumstances... we do not know, well maybe we DO (PurchaseEvent screen does this).
            // we cannot allow this in the new stack if it is a reversal.
            if (!container.PurchaseEvent.IsNew)
            {
                return false;
            }

            if (container.PurchaseEvent.IsReversal)
            {
                return false;
            }

            var isReversingInventoryItemLine = false;
            if (itemService != null)
            {
                var itemIds = container.PurchaseEvent.Lines.OfType<IPurchaseEventItemLine>().Where(x => x.ItemId != null).Select(x => x.ItemId.Value).ToArray();

                if (itemIds.Any())
                {
                    if (itemService.AreAnyInventoriedItem(itemIds))
                    {
                        // Once any item on the bill is inventoried, the negative-quantity test
                        // covers every item line, not only the inventoried ones.
                        isReversingInventoryItemLine = container.PurchaseEvent.Lines.OfType<IPurchaseEventItemLine>()
                            .Any(l => l.UnitCount < 0);
                    }
                }
            }

            if (!isReversingInventoryItemLine)
            {
                if (container.PurchaseEventItemLines != null)
                {
                    // All returns true for an empty list, so a container with no item lines
                    // qualifies.
                    return container.PurchaseEventItemLines.All(x => x.UnitBackOrder == 0);
                }

                return true;
            }

            return false;
        }

        // User may trigger calling modal warning exception.
        // However, underlying data doesn't check.  AgileData column ignores the input modification.
        // Hence the error exception needs to be triggered.
        private bool IsAnyExistingEventPropertyDeletedInDb(IPurchaseEvent purchaseEvent)
        {
            // Only an existing event of the concrete PurchaseEvent type is checked; new events and
            // other implementations always report no change.
            bool isDataChanged = false;
            //  do not check for new record (record not in both old and new)
            if (!purchaseEvent.IsNew)
            {
                var userUpdatedModelInAgileData = purchaseEvent as PurchaseEvent;
                if (userUpdatedModelInAgileData != null)
                {
                    //1. fetching the recently stored model in db, where it is not changed
                    var unChangedModelInAgileData = PurchaseEventService.GetItemById(purchaseEvent.Id) as PurchaseEvent;
                    // Each positive property record id on the edited event must still appear among
                    // the stored event's record ids; a single missing id means the property was
                    // deleted after loading. Example: edited ids 5794 and 69657 against stored
                    // 69657 report a change because 5794 is gone.
                    if (unChangedModelInAgileData != null)
                    {
                        /*  source data                 compare against destination data            results
                         * 
                         *  index   property ID numb    index   property ID numb    have value?     remark
                         * 0        5794                 0       
                         * 1        0                    1       
                         * 2        69657                2       69657               - 
                         * 
                         *  index 0 and 1 is considered as not have value(-), while 
                         *  index 2 property id has value, we verify whether loop compares against id 69657 from destination data.
                         */
                        isDataChanged = userUpdatedModelInAgileData.EventProperty.Where(x => x.RecordID > 0)
                            .Any(x => x.RecordID > 0 &&
                            !unChangedModelInAgileData.EventProperty.Select(y => y.RecordID).ToList().Contains(x.RecordID));
                    }
                }
            }
            return isDataChanged;
        }
    }
}
