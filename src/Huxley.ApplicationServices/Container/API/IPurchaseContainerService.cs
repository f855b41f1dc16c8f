/*
 * Declares the purchase service that loads each kind of purchase container and saves any of them.
 * Quotes, orders, bills and received items each come either as a new container built from reset
 * parameters or as an existing one loaded by id. Saving takes the base container and returns the
 * saved id, card id, event id, lifecycle uid and purchase uid through out parameters, and it can
 * optionally rebuild a fresh container afterwards.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>The purchase screen: quotes, orders, bills and items received, each handed to its own container service.</summary>
    public interface IPurchaseContainerService : IObjectContainerBusinessService<IPurchaseContainer>
    {
        ICompositeObject<IPurchaseQuoteContainer> GetCompositeObjectNewPurchaseQuoteContainer(IEnumerable<IObjectSetVersion> objectSetVersions, IPurchaseQuoteResetParameters resetParameters);
        /// <summary>
        /// The by-id loads take isTemplate and actionId, while the received items' by-id load takes
        /// only the id.
        /// </summary>
        ICompositeObject<IPurchaseQuoteContainer> GetPurchaseQuoteContainerByid(IEnumerable<IObjectSetVersion> objectSetVersions, int id, bool isTemplate, int actionId);
        ICompositeObject<IPurchaseOrderContainer> GetCompositeObjectNewPurchaseOrderContainer(IEnumerable<IObjectSetVersion> objectSetVersions, IPurchaseOrderResetParameters resetParameters);
        ICompositeObject<IPurchaseOrderContainer> GetPurchaseOrderContainerByid(IEnumerable<IObjectSetVersion> objectSetVersions, int id, bool isTemplate, int actionId);
        ICompositeObject<IPurchaseBillContainer> GetCompositeObjectNewPurchaseBillContainer(IEnumerable<IObjectSetVersion> objectSetVersions, IPurchaseEventResetParameters resetParameters);
        /// <summary>
        /// Only the bill's by-id load also takes isReversal.
        /// </summary>
        ICompositeObject<IPurchaseBillContainer> GetPurchaseBillContainerById(IEnumerable<IObjectSetVersion> objectSetVersions, int id, bool isReversal, bool isTemplate, int actionId);
        ICompositeObject<IReceiveItemsContainer> GetCompositeObjectNewReceiveItemsContainer(IEnumerable<IObjectSetVersion> objectSetVersions, IReceiveItemsResetParameters resetParameters);
        ICompositeObject<IReceiveItemsContainer> GetReceiveItemsContainerById(IEnumerable<IObjectSetVersion> objectSetVersions, int id);
        void ProcessContainer(IPurchaseContainer container, out int savedId, out int savedCardId, out string savedEventId, out Guid savedLifecycleUid, out Guid savedPurchaseUid);
        /// <summary>
        /// The bool overloads differ from the void ones only in handing back validation results and
        /// returning a bool.
        /// </summary>
        bool ProcessContainer(IPurchaseContainer container, out IEnumerable<IValidationResult> results, out int savedId, out int savedCardId, out string savedEventId, out Guid savedLifecycleUid, out Guid savedPurchaseUid);
        /// <summary>
        /// Returns a composite object as well as the out values, and takes the object set versions
        /// for it.
        /// </summary>
        ICompositeObject<IPurchaseContainer> ProcessContainerWithReset(IPurchaseContainer container, IEnumerable<IObjectSetVersion> objectSetVersions, out int savedId, out int savedCardId, out string savedEventId, out Guid savedLifecycleUid, out Guid savedPurchaseUid);
        ICompositeObject<IPurchaseContainer> ProcessContainerWithReset(IPurchaseContainer container, IEnumerable<IObjectSetVersion> objectSetVersions, out IEnumerable<IValidationResult> results, out int savedId, out int savedCardId, out string savedEventId, out Guid savedLifecycleUid, out Guid savedPurchaseUid);
        IPurchasesCardInfo GetPurchasesCardInfo(int cardId);
        /// <summary>
        /// Builds a pay bill event from the chosen bank or electronic payment account, an order,
        /// local and foreign amounts and a memo; seteventid is passed through as given.
        /// </summary>
        IPayBillEvent CreatePayBillEvent(bool isBankAccount, int bankAccountId, int electronicPaymentId, IPurchaseOrder purchaseOrder, decimal amount, decimal amountForeign, string memo, bool seteventid);
        IDocument GetDocumentMetadata(string documentId);
        /// <summary>
        /// LinkDocument and UnlinkDocument each return validation results rather than a bool.
        /// </summary>
        IEnumerable<IValidationResult> LinkDocument(ILinkedDocument document);
        IEnumerable<IValidationResult> UnlinkDocument(ILinkedDocument document);
        /// <summary>
        /// Takes the whole bill container, whereas IPurchaseBillContainerService.AddAttachments
        /// takes only ids and uids.
        /// </summary>
        IConveyLinkedDocumentsContainer AddBillAttachments(IPurchaseBillContainer container);
    }
}
