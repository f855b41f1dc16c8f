/*
 * Declares the sale screens' service. Callers load a new or existing invoice, order or quote
 * container, then save it through ProcessContainer or one of its variants, and every variant
 * reports the saved sale's id, uid, card id and event id. Some variants add a negative inventory
 * check that returns back-order summaries, some add a reset that returns a fresh container for the
 * next sale, and one does both. Document members link, unlink, look up and copy documents.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>The sale screens' service: loads, resets and saves invoices, orders and quotes (handing each to its own container service) and links their documents.</summary>
    public interface ISaleContainerService : IObjectContainerBusinessService<ISaleContainer>
    {
        /// <summary>
        /// Builds a new invoice container from the given reset parameters.
        /// </summary>
        ICompositeObject<ISaleEventContainer> GetCompositeObjectNewSaleEventContainer(IEnumerable<IObjectSetVersion> objectSetVersions, ISaleEventResetParameters resetParameters);

        ICompositeObject<ISaleEventContainer> GetSaleEventContainerById(IEnumerable<IObjectSetVersion> objectSetVersions, int id, bool isReversal);

        /// <summary>
        /// Builds an invoice container from the action with the given id.
        /// </summary>
        ICompositeObject<ISaleEventContainer> GetSaleEventContainerFromTemplateByActionId(IEnumerable<IObjectSetVersion> objectSetVersions, int actionId);

        ICompositeObject<ISaleQuoteContainer> GetSaleQuoteContainerByid(IEnumerable<IObjectSetVersion> objectSetVersions, int id, bool isTemplate, int actionId);

        ICompositeObject<ISaleQuoteContainer> GetCompositeObjectNewSaleQuoteContainer(IEnumerable<IObjectSetVersion> objectSetVersions, ISaleQuoteResetParameters resetParameters);

        ICompositeObject<ISaleOrderContainer> GetCompositeObjectNewSaleOrderContainer(IEnumerable<IObjectSetVersion> objectSetVersions, ISaleOrderResetParameters resetParameters);

        ICompositeObject<ISaleOrderContainer> GetSaleOrderContainerById(IEnumerable<IObjectSetVersion> objectSetVersions, int saleOrderId, bool isTemplate, int actionId);

        /// <summary>
        /// Saves with no success flag or validation results; the four outs identify the saved sale
        /// and its card.
        /// </summary>
        void ProcessContainer(ISaleContainer container, out int savedSaleId, out Guid savedSaleUId, out int savedCardId, out string savedEventId);

        /// <summary>
        /// Same save, also returning whether it succeeded and the validation results.
        /// </summary>
        bool ProcessContainer(ISaleContainer container, out IEnumerable<IValidationResult> results, out int savedSaleId, out Guid savedSaleUId, out int savedCardId, out string savedEventId);

        /// <summary>
        /// Saves with a negative inventory check on the given item lines. saleEventId and isNew say
        /// which sale the lines belong to, and backOrderList returns the summaries found.
        /// </summary>
        bool ProcessContainerWithNegativeInventoryCheck(ISaleContainer container, int saleEventId, bool isNew, List<SaleEventItemLineObject> saleItemLines, out IEnumerable<IValidationResult> results, out int savedSaleId, out Guid savedSaleUId, out int savedCardId, out string savedEventId, out IEnumerable<IBackOrderListSummary> backOrderList);

        /// <summary>
        /// Lists build, buy or back-order summaries for the given item lines.
        /// </summary>
        IList<IBackOrderListSummary> GetBuildBuyOrBackOrderList(int saleEventId, bool isNew, List<SaleEventItemLineObject> saleItemLines);

        /// <summary>
        /// Returns whether the lines take inventory negative, together with the back-order
        /// summaries.
        /// </summary>
        bool IsNegativeInventory(int saleEventId, bool isNew, List<SaleEventItemLineObject> saleItemLines, out IEnumerable<IBackOrderListSummary> backOrderList);

        /// <summary>
        /// Saves, then returns a fresh container for the next sale, built with the client's object
        /// set versions.
        /// </summary>
        ICompositeObject<ISaleContainer> ProcessContainerWithReset(ISaleContainer container, IEnumerable<IObjectSetVersion> objectSetVersions, out IEnumerable<IValidationResult> results, out int savedSaleId, out Guid savedSaleUId, out int savedCardId, out string savedEventId);

        /// <summary>
        /// Joins the negative inventory check, the save and the reset in one call.
        /// </summary>
        ICompositeObject<ISaleContainer> ProcessContainerWithNegativeInventoryCheckAndReset(ISaleContainer container, IEnumerable<IObjectSetVersion> objectSetVersions, int saleEventId, bool isNew, List<SaleEventItemLineObject> saleItemLines, out IEnumerable<IValidationResult> results, out int savedSaleId, out Guid savedSaleUId, out int savedCardId, out string savedEventId, out IEnumerable<IBackOrderListSummary> backOrderList);

        IEnumerable<IValidationResult> LinkDocument(ILinkedDocument document);

        IEnumerable<IValidationResult> UnlinkDocument(ILinkedDocument document);

        IDocument GetDocumentMetadata(string documentId);

        IConveyLinkedDocumentsContainer AddAttachments(ISaleContainer container);

        /// <summary>
        /// Takes the order's uid, the invoice's uid and a lifecycle uid, and returns the copied
        /// documents.
        /// </summary>
        IDocument[] CopyLinkedDocumentsFromOrderToInvoice(Guid orderUID, Guid invoiceUID, Guid lifecycleUID);

        /// <summary>
        /// Overload of the save-and-reset that returns no validation results.
        /// </summary>
        ICompositeObject<ISaleContainer> ProcessContainerWithReset(ISaleContainer container, IEnumerable<IObjectSetVersion> objectSetVersions, out int savedSaleId, out Guid savedSaleUId, out int savedCardId, out string savedEventId);
    }
}
