/*
 * Routes sale containers (quotes, orders and sale events) to the matching type-specific container
 * service, which loads them, creates new ones or saves them. PerformProcessing dispatches the save
 * and writes the saved sale id, UID, card id and event id into instance fields. The out-parameter
 * ProcessContainer overloads read those fields back after the inherited ProcessContainer runs, so
 * they depend on that call reaching PerformProcessing on this same instance. Saves can be gated by
 * a negative-inventory check, and the reset variants build a fresh container after a successful
 * save. Attachment methods work with the in-tray and attachment services to list, link and migrate
 * documents, and to copy an order's attachments onto a new invoice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.ServiceModel;
using VALNEVIK.ARLive.Dynamic;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.ApplicationServices.Entities;
using VALNEVIK.Huxley.API.ApplicationServices.Service;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.InTray.Entities;
using VALNEVIK.Huxley.API.InTray.Enums;
using VALNEVIK.Huxley.API.VALNEVIKClasses;
using VALNEVIK.Huxley.API.PresentationDomain.Objects;
using VALNEVIK.Huxley.API.Security;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Attachment;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;
using VALNEVIK.Huxley.BusinessLayer.BusinessProfiling;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.StartupState;
using VALNEVIK.Huxley.BusinessLayer.Report.Core;
using VALNEVIK.Huxley.BusinessLayer.Sales;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.DataAccessLayer.Integration;
using VALNEVIK.Huxley.DataAccessLayer.Sale;
using VALNEVIK.Huxley.DataAccessLayer.SaleContainer;
using VALNEVIK.Huxley.DataAccessLayer.SaleEvent;
using VALNEVIK.Huxley.DataAccessLayer.SaleEventPrePaidExpense;
using VALNEVIK.Huxley.DataAccessLayer.Transaction;
using VALNEVIK.Huxley.Presentation.API.Container;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services;
using VALNEVIK.Huxley.Services.API;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Services.Dto;
using VALNEVIK.Huxley.Services.Validation;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// This is a root container etc. 
    /// </summary>
    [RegisterProfiledType(typeof(ISaleContainerService), ProductCode.All, ComplianceRegion.All)]
    [EndpointContract(typeof(ISaleContainerService))]
    public class SaleContainerService : ObjectContainerBusinessServiceBase<SaleContainer, ISaleContainer>, ISaleContainerService
    {
        /// <summary>
        /// Written only through the out arguments in PerformProcessing and read by the
        /// ProcessContainer overloads; if a container matches none of the three sale types, these
        /// keep whatever values an earlier call on this instance left.
        /// </summary>
        private int _savedSaleId;
        private Guid _savedSaleUId;
        private int _savedCardId;
        private string _savedEventId;

        /// <summary>
        /// Primary constructder
        /// </summary>
        public SaleContainerService(ICompanyFile cf) : base(cf) { }

        /// <summary>
        /// The interface result from CreateService is cast to the concrete class, so a registration
        /// that returns a different implementation fails here with InvalidCastException rather than
        /// later.
        /// </summary>
        private SaleEventContainerService GetSaleEventContainerService()
        {
            return ((SaleEventContainerService)CreateService<ISaleEventContainerService>());
        }

        private SaleOrderContainerService GetSaleOrderContainerService()
        {
            return ((SaleOrderContainerService)CreateService<ISaleOrderContainerService>());
        }

        private SaleQuoteContainerService GetSaleQuoteContainerService()
        {
            return ((SaleQuoteContainerService)CreateService<ISaleQuoteContainerService>());
        }

        private InTrayContainerService GetInTrayContainerService()
        {
            return ((InTrayContainerService)CreateService<IInTrayContainerService>());
        }

        private AttachmentService GetAttachmentService()
        {
            return ((AttachmentService)CreateService<IAttachmentService>());
        }

        /// <summary>
        /// These public getters add no logic; each creates the type-specific service on every call
        /// and passes its arguments through unchanged, so any behaviour on missing ids or templates
        /// belongs to that service.
        /// </summary>
        public ICompositeObject<ISaleEventContainer> GetCompositeObjectNewSaleEventContainer(IEnumerable<IObjectSetVersion> objectSetVersions, ISaleEventResetParameters resetParameters)
        {
            return GetSaleEventContainerService().GetCompositeObjectNewSaleEventContainer(objectSetVersions,resetParameters);
        }

        public ICompositeObject<ISaleEventContainer> GetSaleEventContainerById(IEnumerable<IObjectSetVersion> objectSetVersions, int id, bool isReversal)
        {
            return GetSaleEventContainerService().GetSaleEventContainerById(objectSetVersions, id, isReversal);
        }

        public ICompositeObject<ISaleEventContainer> GetSaleEventContainerFromTemplateByActionId(IEnumerable<IObjectSetVersion> objectSetVersions, int actionId)
        {
            return GetSaleEventContainerService().GetSaleEventContainerFromTemplateByActionId(objectSetVersions, actionId);
        }

        public ICompositeObject<ISaleQuoteContainer> GetSaleQuoteContainerByid(IEnumerable<IObjectSetVersion> objectSetVersions, int id, bool isTemplate, int actionId)
        {
            return GetSaleQuoteContainerService().GetSaleQuoteContainerByid(objectSetVersions, id, isTemplate, actionId);
        }

        public ICompositeObject<ISaleQuoteContainer> GetCompositeObjectNewSaleQuoteContainer(IEnumerable<IObjectSetVersion> objectSetVersions, ISaleQuoteResetParameters resetParameters)
        {
            return GetSaleQuoteContainerService().GetCompositeObjectNewSaleQuoteContainer(objectSetVersions, resetParameters);
        }

        public ICompositeObject<ISaleOrderContainer> GetCompositeObjectNewSaleOrderContainer(IEnumerable<IObjectSetVersion> objectSetVersions, ISaleOrderResetParameters resetParameters)
        {
            return GetSaleOrderContainerService().GetCompositeObjectNewSaleOrderContainer(objectSetVersions,resetParameters);
        }

        public ICompositeObject<ISaleOrderContainer> GetSaleOrderContainerById(IEnumerable<IObjectSetVersion> objectSetVersions, int saleOrderId, bool isTemplate, int actionId)
        {
            return GetSaleOrderContainerService().GetSaleOrderContainerById(objectSetVersions, saleOrderId, isTemplate, actionId);
        }

        /// <summary>
        /// Type tests run in the order quote, event, order, and the first match wins if a container
        /// implements more than one interface; a container of any other type saves nothing and
        /// yields an empty result set.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, ISaleContainer saleContainer, bool ignoreWarnings)
        {
            // Starts empty so that the unmatched case returns a non-null sequence.
            IEnumerable<IValidationResult> results = Enumerable.Empty<IValidationResult>();
            if (saleContainer is ISaleQuoteContainer)
            {
                GetSaleQuoteContainerService().ProcessContainer((ISaleQuoteContainer)saleContainer, session, context, ignoreWarnings, out results, out _savedSaleId, out _savedSaleUId, out _savedCardId, out _savedEventId);
            }
            else if (saleContainer is ISaleEventContainer)
            {
                GetSaleEventContainerService().ProcessContainer((ISaleEventContainer)saleContainer, session, context, ignoreWarnings, out results, out _savedSaleId, out _savedSaleUId, out _savedCardId, out _savedEventId);
            }
            else if (saleContainer is ISaleOrderContainer)
            {
                GetSaleOrderContainerService().ProcessContainer((ISaleOrderContainer)saleContainer, session, context, ignoreWarnings, out results, out _savedSaleId, out _savedSaleUId, out _savedCardId, out _savedEventId);
            }
            return results;
        }

        /// <summary>
        /// This overload should only be used in a scenario where the saleId UID and Card Id is really required.
        /// </summary>
        public void ProcessContainer(ISaleContainer container, out int savedSaleId, out Guid savedSaleUId, out int savedCardId, out string savedEventId)
        {
            // Copies the fields whatever the outcome, because the validation results are discarded
            // here; callers that need to know about failure must use the overload that also
            // returns results.
            ProcessContainer(container);
            savedSaleId = _savedSaleId;
            savedSaleUId = _savedSaleUId;
            savedCardId = _savedCardId;
            savedEventId = _savedEventId;
        }

        /// <summary>
        /// Reports success in two cases: the first save succeeds, or it fails with only warnings
        /// that are not on "UnitCount". In the second case the container is processed again through
        /// the overload without results and success is reported whatever that second pass produces.
        /// </summary>
        public bool ProcessContainer(ISaleContainer container, out IEnumerable<IValidationResult> results, out int savedSaleId, out Guid savedSaleUId, out int savedCardId, out string savedEventId)
        {
            // When this succeeds, the fields hold the ids that PerformProcessing just wrote.
            var saveSucceeded = ProcessContainer(container, out results);
            if (saveSucceeded)
            {
                savedSaleId = _savedSaleId;
                savedSaleUId = _savedSaleUId;
                savedCardId = _savedCardId;
                savedEventId = _savedEventId;
            }
            else
            {
                //If any error occurs, same logic is used to return error result back to UI.
                if (results.Any(c => c.Severity == Severity.Error || (c.Severity == Severity.Warning && c.PropertyName == "UnitCount")))
                {
                    savedSaleId = 0;
                    savedSaleUId = Guid.Empty;
                    savedCardId = 0;
                    // An empty string marks this validation-failure path; the inventory path below
                    // uses "-1" instead.
                    savedEventId = "";
                }
                else
                {
                    // Runs a second full processing pass; the ids returned come from the fields as
                    // that pass leaves them.
                    ProcessContainer(container, out savedSaleId, out savedSaleUId, out savedCardId, out savedEventId);
                    saveSucceeded = true;
                }
            }
            
            return saveSucceeded;
        }

        /// <summary>
        /// The stock check runs before any save. When the check reports negative inventory, nothing
        /// is processed, false is returned and backOrderList carries the lines that caused it.
        /// Otherwise the result comes from the results-aware ProcessContainer overload.
        /// </summary>
        public bool ProcessContainerWithNegativeInventoryCheck(ISaleContainer container, int saleEventId, bool isNew, List<SaleEventItemLineObject> saleItemLines, out IEnumerable<IValidationResult> results, out int savedSaleId, out Guid savedSaleUId, out int savedCardId, out string savedEventId, out IEnumerable<IBackOrderListSummary> backOrderList)
        {
            var saveSucceeded = false;

            if (!IsNegativeInventory(saleEventId, isNew, saleItemLines, out backOrderList))
            {
                saveSucceeded = ProcessContainer(container, out results, out savedSaleId, out savedSaleUId, out savedCardId, out savedEventId);
            }
            else
            {
                savedSaleId = 0;
                savedSaleUId = Guid.Empty;
                savedCardId = 0;
                // "-1" sets this outcome apart from the "" returned when validation fails.
                savedEventId = "-1";

                var r = new List<IValidationResult>();
                // Only a sale event container with a SaleEvent gets the NotEnoughStockForDocument
                // warning; for quotes, orders or a null SaleEvent the results are empty even
                // though the save was blocked.
                var ec = container as ISaleEventContainer;
                if (ec?.SaleEvent != null)
                {
                    r.Add(new ValidationResult
                    {
                        BusinessObject = ec.SaleEvent,
                        Code = ValidationCodes.NotEnoughStockForDocument,
                        Severity = Severity.Warning,
                    });
                }

                results = r;
            }

            return saveSucceeded;
        }

        /// <summary>
        /// Gets a list of Backorder items
        /// </summary>
        public IList<IBackOrderListSummary> GetBuildBuyOrBackOrderList(int saleEventId, bool isNew, List<SaleEventItemLineObject> saleItemLines)
        {
            // Passes straight through to the sale event service, which decides which lines need
            // building, buying or back-ordering.
            return GetSaleEventContainerService().GetBuildBuyOrBackOrderList(saleEventId, isNew, saleItemLines);
        }

        /// <summary>
        /// Checks if a sale is for bulild/buy or backorder item
        /// </summary>
        public bool IsNegativeInventory(int saleEventId, bool isNew, List<SaleEventItemLineObject> saleItemLines, out IEnumerable<IBackOrderListSummary> backOrderList)
        {
            // Also used as the gate in ProcessContainerWithNegativeInventoryCheck; true means the
            // save should not go ahead.
            return GetSaleEventContainerService().IsNegativeInventory(saleEventId, isNew, saleItemLines, out backOrderList);
        }

        /// <summary>
        /// Processes a Sale Container and returns a composite object 
        /// </summary>
        public ICompositeObject<ISaleContainer> ProcessContainerWithReset(ISaleContainer container, IEnumerable<IObjectSetVersion> objectSetVersions, out IEnumerable<IValidationResult> results, out int savedSaleId, out Guid savedSaleUId, out int savedCardId, out string savedEventId)
        {
            // A failed save returns null, so callers must read results and the out ids for the
            // reason; on success a new container is built from the saved container's
            // ResetParameters.
            var hasSaveSucceeded = ProcessContainer(container, out results, out savedSaleId, out savedSaleUId, out savedCardId, out savedEventId);

            if (!hasSaveSucceeded)
            {
                return null;
            }

            return GetCompositeObjectNewContainer(container, objectSetVersions);
        }

        /// <summary>
        ///Process Container with check for inventory and returns a Complex Object
        /// </summary>
        public ICompositeObject<ISaleContainer> ProcessContainerWithNegativeInventoryCheckAndReset(ISaleContainer container, IEnumerable<IObjectSetVersion> objectSetVersions, int saleEventId, bool isNew, List<SaleEventItemLineObject> saleItemLines, out IEnumerable<IValidationResult> results, out int savedSaleId, out Guid savedSaleUId, out int savedCardId, out string savedEventId, out IEnumerable<IBackOrderListSummary> backOrderList)
        {
            // Same pattern as the plain reset method, but a blocked inventory check also returns
            // null, with savedEventId set to "-1" and backOrderList filled.
            var hasSaveSucceeded = ProcessContainerWithNegativeInventoryCheck(container, saleEventId, isNew, saleItemLines, out results, out savedSaleId, out savedSaleUId, out savedCardId, out savedEventId, out backOrderList);

            if (!hasSaveSucceeded)
            {
                return null;
            }

            return GetCompositeObjectNewContainer(container, objectSetVersions);
        }

        #region Document Functions

        public IEnumerable<IValidationResult> LinkDocument(ILinkedDocument document)
        {
            // A null document is rejected here with ArgumentException instead of being passed on
            // to the in-tray service.
            if (document == null)
            {
                throw new ArgumentException("Can not link without a Document reference", nameof(document));
            }

            return GetInTrayContainerService().LinkDocument(document);
        }

        public IEnumerable<IValidationResult> UnlinkDocument(ILinkedDocument document)
        {
            if (document == null)
            {
                // Same null guard as LinkDocument, for the unlink path.
                throw new ArgumentException("Can not unlink without a Document reference", nameof(document));
            }

            return GetInTrayContainerService().UnlinkDocument(document);
        }

        public IDocument GetDocumentMetadata(string documentId)
        {
            // No validation of documentId happens here; the in-tray service handles empty or
            // unknown ids.
            return GetInTrayContainerService().GetDocumentMetadata(documentId);
        }

        /// <summary>
        /// Explodes the sale container down into a LinkDocumentContainer so that we can get a list of Attachments for the sale
        /// and LinkedDocument with the specific information needed to Link/Unlink from Documents. This will
        /// also handle legacy migration using AddInTrayIdAsAttachment for documents created before DMS
        /// </summary>
        public IConveyLinkedDocumentsContainer AddAttachments(ISaleContainer container)
        {
            // Each case below fills all five locals, and the default case throws, so they are
            // always assigned before use after the switch.
            Guid? businessEventUidForAttachments; // the business event UID that identifies all the attachments on a sale
            Guid? businessEventLifecycleUidForLinking; // the business event lifecycle UID that identifies the specific document link
            int? eventId;
            InTrayDocumentType documentType; //the InTray DocumentType for triggering docs in this container
            string saleTypeDocumentKey;      //the DocumentType key for querying for attachments by sale

            switch (container)
            {
                // The relationship key differs per sale type ("QuoteUID", "OrderUID",
                // "InvoiceUID"), so attachments are only found under the key that matches the
                // container type.
                case ISaleQuoteContainer quote:
                    (eventId, businessEventUidForAttachments, businessEventLifecycleUidForLinking, documentType, saleTypeDocumentKey) = (quote.SaleQuote.Id, quote.SaleQuote.UID, quote.SaleQuote.LifecycleUID, InTrayDocumentType.Quote, "QuoteUID");
                    break;
                case ISaleOrderContainer order:
                    (eventId, businessEventUidForAttachments, businessEventLifecycleUidForLinking, documentType, saleTypeDocumentKey) = (order.SaleOrder.Id, order.SaleOrder.UID, order.SaleOrder.LifecycleUID, InTrayDocumentType.Order, "OrderUID");
                    break;
                case ISaleEventContainer saleEvent:
                    (eventId, businessEventUidForAttachments, businessEventLifecycleUidForLinking, documentType, saleTypeDocumentKey) = (saleEvent.SaleEvent.Id, saleEvent.SaleEvent.UID, saleEvent.SaleEvent.LifecycleUID, InTrayDocumentType.SaleInvoice, "InvoiceUID");
                    break;
                default:
                    // Any other container type stops here, before any service call.
                    throw new HuxleyApplicationException(ExceptionCodes.UnExpected, "Unsupported SaleContainer type for AddAttachments.");
            }

            var container2 = ARLiveDynamicType<IConveyLinkedDocumentsContainer>.NewInstance();

            // HandlePossibleMigration returns an array only when no lookup is needed afterwards,
            // that is when there is no link and the lifecycle UID is empty, or when the existing
            // link already matches. A null result means links may have changed, so attachments are
            // queried again.
            container2.LinkedDocuments = HandlePossibleMigration(businessEventUidForAttachments, businessEventLifecycleUidForLinking, documentType, saleTypeDocumentKey) ?? GetAttachments(businessEventUidForAttachments, saleTypeDocumentKey); //during migration the sale UID's may change, so link first and then get attachments for the sale

            // Null when the sale has no attachments; otherwise the earliest-received document
            // becomes the link target.
            container2.LinkedDocument = GetLinkedDocument(container2.LinkedDocuments, eventId, businessEventUidForAttachments, businessEventLifecycleUidForLinking); //this ref specifies the document/lifecycle for linking and unlinking to the current sale

            return container2;
        }

        /// <summary>
        /// Copies all linked documents from the original order to the newly created invoice.
        /// This ensures that documents uploaded when the sale was an order persist when the sale type changes to invoice.
        /// </summary>
        /// <param name="orderUID">The BusinessEventUID of the order</param>
        /// <param name="invoiceUID">The BusinessEventUID of the new invoice</param>
        /// <param name="lifecycleUID">The BusinessEventLifecycleUID for the new invoice</param>
        public IDocument[] CopyLinkedDocumentsFromOrderToInvoice(Guid orderUID, Guid invoiceUID, Guid lifecycleUID)
        {
            // Reads attachments under the order's key; the invoice copies are written under
            // "InvoiceUID", so the order's own records are left as they are.
            var orderLinkedDocuments = GetAttachments(orderUID, "OrderUID");

            // An order without a UID also lands here, because GetAttachments returns an empty
            // array for a null or empty UID.
            if (!orderLinkedDocuments.Any())
                return new IDocument[] { }; // no attachments to copy

            var attachmentService = GetAttachmentService();
            var copiedDocuments = new List<IDocument>();

            foreach (var linkedDoc in orderLinkedDocuments)
            {
                // Entries without a DocumentId cannot be fetched and are skipped silently.
                if (!string.IsNullOrEmpty(linkedDoc.DocumentId))
                {
                    try
                    {
                        var docUrl = attachmentService.GetOriginalFileUri(linkedDoc.DocumentId);
                        // No URI means there is nothing to download, so this attachment is skipped
                        // without counting as a failure.
                        if (string.IsNullOrEmpty(docUrl))
                            continue;

                        // Download the attachment via HTTP
                        string base64Data;
                        string? detectedContentType;

                        using (var httpClient = new HttpClient())
                        {
                            // Blocks the calling thread until the download finishes, because this
                            // method is synchronous.
                            var response = httpClient.GetAsync(docUrl).GetAwaiter().GetResult();
                            // A non-success status throws HttpRequestException, which the catch
                            // below swallows, so that attachment is left out of the result.
                            response.EnsureSuccessStatusCode();

                            var bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                            base64Data = Convert.ToBase64String(bytes);
                       
                            // Detect content type from HTTP response headers, fallback to file extension
                            detectedContentType = response.Content.Headers.ContentType?.MediaType ??
                                                GetContentTypeFromFileName(linkedDoc.FileName);
                        }

                        // Upload to the new invoice as a new attachment
                        var uploadResult = attachmentService.UploadDocument(
                            linkedDoc.FileName ?? "attachment",
                            detectedContentType,
                            base64Data,
                            new AttachmentRelationship
                            {
                                Key = "InvoiceUID",
                                Value = invoiceUID.ToString()
                            });

                        // A null upload result skips the document, so the returned array can be
                        // shorter than the order's list without any error.
                        if (uploadResult != null)
                        {
                            // Metadata comes from the order's document, while the new DocumentId
                            // and ThumbnailUri come from the upload, and the only relationship is
                            // the invoice one.
                            var copiedDoc = ARLiveDynamicType<IDocument>.NewInstance();
                            copiedDoc.DocumentId = uploadResult.DocumentId;
                            copiedDoc.FileName = linkedDoc?.FileName;
                            copiedDoc.ReceivedOn = linkedDoc.ReceivedOn;
                            copiedDoc.OriginalFileSize = linkedDoc.OriginalFileSize;
                            copiedDoc.IsLandscape = linkedDoc.IsLandscape;
                            copiedDoc.IsMultipage = linkedDoc.IsMultipage;
                            copiedDoc.ThumbnailUri = uploadResult.ThumbnailUri;
                            copiedDoc.Relationships = new[]
                            {
                                new AttachmentRelationship { Key = "InvoiceUID", Value = invoiceUID.ToString() }
                            };
                            copiedDocuments.Add(copiedDoc);
                        }
                    }
                    catch
                    {
                        // Skip attachments that fail to copy - don't block the conversion
                    }
                }
            }

            // Holds only the documents that were uploaded successfully, in the order's enumeration
            // order.
            return copiedDocuments.ToArray();
        }

        /// <summary>
        /// Used only when the HTTP response has no media type. Matching is on the lower-cased
        /// extension: "Report.PDF" gives ".pdf" and then "application/pdf", while a name with no
        /// extension gives "" and falls through to "application/octet-stream".
        /// </summary>
        private static string GetContentTypeFromFileName(string? fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return "application/octet-stream";

            var extension = Path.GetExtension(fileName)?.ToLowerInvariant();
            return extension switch
            {
                ".pdf" => "application/pdf",
                ".jpg" or ".jpeg" => "image/jpeg",
                ".png" => "image/png",
                ".gif" => "image/gif",
                ".doc" => "application/msword",
                ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
                ".xls" => "application/vnd.ms-excel",
                ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                _ => "application/octet-stream"
            };
        }

        /// <summary>
        /// Returns null for an empty list. Otherwise it picks the document with the earliest
        /// ReceivedOn, and FirstOrDefault takes the first of equal dates in enumeration order.
        /// </summary>
        private static ILinkedDocument? GetLinkedDocument(IEnumerable<IDocument> documents, int? id, Guid? eventUid, Guid? lifecycleUid)
        {
            var firstDoc = documents.OrderBy(d => d.ReceivedOn).FirstOrDefault();

            if (firstDoc == null)
            {
                return null;
            }

            var x = ARLiveDynamicType<ILinkedDocument>.NewInstance();
            // A missing event id becomes 0 rather than null.
            x.BusinessEventId = id ?? 0;
            // A null or empty lifecycle UID is replaced by a new random Guid on each call, so two
            // calls for the same unsaved sale give different lifecycle UIDs.
            x.BusinessEventLifecycleUid = lifecycleUid == null || lifecycleUid == Guid.Empty ? Guid.NewGuid() : lifecycleUid.Value;
            x.BusinessEventUid = eventUid?.ToString();
            // Guid.Parse throws FormatException if the attachment's DocumentId is not in Guid
            // form.
            x.DocumentId = Guid.Parse(firstDoc.DocumentId);
            x.Document = firstDoc;

            return x;
        }

        private IDocument[] GetAttachments(Guid? businessEventUid, string saleTypeDocumentKey)
        {
            // Treats null and Guid.Empty the same, returning an empty array without calling the
            // attachment service.
            if ((businessEventUid ?? Guid.Empty) == Guid.Empty)
                return new IDocument[] { };

            // The UID's ToString on a Guid? gives the standard hyphenated form of the value, which
            // is the string the relationship is matched on.
            GetAttachmentResponse attachments = GetAttachmentService().Documents(new AttachmentRelationship() { Key = saleTypeDocumentKey, Value = businessEventUid.ToString() });
            // A service-side error is turned into an empty array, so callers cannot tell "no
            // attachments" from "lookup failed".
            return attachments.ErrorGettingDocument == true ? new IDocument[] { } : attachments.Documents.ToArray();
        }

        private IDocument[] HandlePossibleMigration(Guid? businessEventUid, Guid? businessEventLifecycleUid, InTrayDocumentType documentType, string saleTypeDocumentKey)
        {
            // Without both UIDs nothing can be looked up, and null sends AddAttachments to its
            // plain attachment query.
            if (businessEventLifecycleUid == null || businessEventUid == null)
                return null;

            // Looks up any existing in-tray link for this lifecycle; the cast is safe because the
            // null check above has already passed.
            var linkedDoc = GetInTrayContainerService().GetLinkedDocumentByEventLifecycleUid((Guid)businessEventLifecycleUid);

            // Fetched before deciding, because both branches inspect the attachments' "inTrayId"
            // relationships.
            var attachments = GetAttachments(businessEventUid, saleTypeDocumentKey);

            if (linkedDoc == null)
            {
                //don't have a link yet, so just return the new set of attachments to the UI and do not save/create an InTray container
                //because if we create 1, then we are forced to save another SaleContainer and that will keep increasing the version of the Sale even
                //on cancel, etc. which is undesirable
                if (businessEventLifecycleUid == Guid.Empty)
                {
                    return attachments;
                }

                // One link object is reused for every in-tray id found below; each LinkDocument
                // call receives it with that iteration's ids.
                ILinkedDocument linkedDocument = ARLiveDynamicType<ILinkedDocument>.NewInstance();

                //link attachments
                linkedDocument.BusinessEventUid = ((Guid)businessEventUid).ToString();
                linkedDocument.BusinessEventLifecycleUid = (Guid)businessEventLifecycleUid;
                linkedDocument.DocType = documentType;
                linkedDocument.Document = ARLiveDynamicType<IDocument>.NewInstance();

                // Flattens every "inTrayId" relationship across all attachments, so an attachment
                // with two such entries is linked twice.
                foreach (var inTrayIdString in from ld in attachments
                                               from r in ld.Relationships
                                               where r.Key == "inTrayId"
                                               select r.Value)
                {
                    // Values that do not parse as a Guid are skipped without error.
                    if (Guid.TryParse(inTrayIdString, out var linkedDocIdGuid))
                    {
                        linkedDocument.DocumentId = linkedDocIdGuid;
                        linkedDocument.Document.DocumentId = inTrayIdString;
                        GetInTrayContainerService().LinkDocument(linkedDocument);
                    }
                }
            }
            else
            {
                // Compared as strings, so the match depends on the stored relationship value using
                // the same Guid text form as ToString.
                var linkedDocumentDocId = linkedDoc.DocumentId.ToString();
                var matchingAttachment = attachments.FirstOrDefault(d => d.Relationships.Any(r => r.Key == "inTrayId" && r.Value == linkedDocumentDocId));
                var businessEventUidString = ((Guid)businessEventUid).ToString();

                // The attachment must carry both the in-tray id of the link and the sale-type key
                // with the current UID; if either is missing, the link is rewritten below.
                if (matchingAttachment != null && matchingAttachment.Relationships.Any(r => (r.Key.Equals(saleTypeDocumentKey) && r.Value == businessEventUidString)))
                {
                    //we have a link and a matching Attachment with the same sale type and UID, return the attachments to the UI using our standard method below
                    return attachments;
                }
                else
                {
                    //we have a link, but no matching attachment so create/update
                    linkedDoc.BusinessEventUid = businessEventUidString;
                    linkedDoc.DocType = documentType;
                    GetInTrayContainerService().LinkDocument(linkedDoc);
                }
            }

            // Reached after any linking work, so that AddAttachments queries attachments again and
            // sees the updated relationships.
            return null;
        }


        #endregion
        #region private function

        /// <summary>
        /// Unlike the overload that returns results, this builds a new container even when the save
        /// fails, because the outcome of ProcessContainer is not checked.
        /// </summary>
        public ICompositeObject<ISaleContainer> ProcessContainerWithReset(ISaleContainer container, IEnumerable<IObjectSetVersion> objectSetVersions, out int savedSaleId, out Guid savedSaleUId, out int savedCardId, out string savedEventId)
        {
            ProcessContainer(container, out savedSaleId, out savedSaleUId, out savedCardId, out savedEventId);
            return GetCompositeObjectNewContainer(container, objectSetVersions);
        }

        /// <summary>
        /// Uses the same type order as PerformProcessing and casts ResetParameters to that type's
        /// parameter interface; a container carrying the wrong kind of reset parameters fails with
        /// InvalidCastException.
        /// </summary>
        private ICompositeObject<ISaleContainer> GetCompositeObjectNewContainer(ISaleContainer container, IEnumerable<IObjectSetVersion> objectSetVersions)
        {
            if (container is ISaleQuoteContainer)
            {
                return GetSaleQuoteContainerService().GetCompositeObjectNewSaleQuoteContainer(objectSetVersions, (ISaleQuoteResetParameters)container.ResetParameters);
            }
            if (container is ISaleEventContainer)
            {
                return GetSaleEventContainerService().GetCompositeObjectNewSaleEventContainer(objectSetVersions, (ISaleEventResetParameters)container.ResetParameters);
            }
            if (container is ISaleOrderContainer)
            {
                return GetSaleOrderContainerService().GetCompositeObjectNewSaleOrderContainer(objectSetVersions, (ISaleOrderResetParameters)container.ResetParameters);
            }
            // Reached only for a container that is none of the three sale types.
            throw new HuxleyApplicationException(ExceptionCodes.UnExpected, "Do not invoke ProcessContainer-WithReset without implementing the required ISaleResetParameters override.");
        }
        #endregion
    }
}
