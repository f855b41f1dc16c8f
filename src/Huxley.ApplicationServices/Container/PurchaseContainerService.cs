/*
 * Routes each purchase container (quote, order, bill or receive-items) to a matching sub-service,
 * and wraps those sub-services' builders and lookups behind a single service. The sub-services are
 * created on first use through CreateService and kept in fields. PerformProcessing checks the
 * container's runtime type and hands it to one sub-service, which writes the saved identifiers
 * into instance fields. The public ProcessContainer overloads call the inherited ProcessContainer
 * first and then copy those fields out, so the values always come from this instance's latest
 * processing run. The WithReset variants then build a fresh container of the same kind from the
 * container's ResetParameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Registers this class against IPurchaseContainerService with ProductCode.None and
    /// ComplianceRegion.None, and exposes it as the endpoint contract for the same interface.
    /// </summary>
    [RegisterProfiledType(typeof(IPurchaseContainerService), ProductCode.None, ComplianceRegion.None)]
    [EndpointContract(typeof(IPurchaseContainerService))]
    public class PurchaseContainerService : ObjectContainerBusinessServiceBase<PurchaseContainer, IPurchaseContainer>, IPurchaseContainerService
    {
        #region | Declarations |

        /// <summary>
        /// Each sub-service field below starts null and is filled once by its property getter, so
        /// one instance of this service reuses the same sub-service for every later call.
        /// </summary>
        private PurchaseQuoteContainerService _purchaseQuoteContainerService;
        private PurchaseOrderContainerService _purchaseOrderContainerService;
        private PurchaseBillContainerService _purchaseBillContainerService;
        private IInTrayContainerService _inTrayContainerService;
        private ReceiveItemsContainerService _receiveItemsContainerService;
        /// <summary>
        /// The _saved* fields pass results from PerformProcessing to the public ProcessContainer
        /// overloads. They are written only inside PerformProcessing and keep their last values
        /// between calls, so one instance should not be shared by overlapping saves.
        /// </summary>
        private int _savedId;
        private int _savedCardId;
        private string _savedEventId;
        /// <summary>
        /// Only the bill branch of PerformProcessing writes this field. After a quote, order or
        /// receive-items save it still holds an earlier bill's value, or Guid.Empty on a new
        /// instance.
        /// </summary>
        private Guid _savedLifecycleUid;
        /// <summary>
        /// The receive-items branch does not write this field, so after a receive-items save it
        /// keeps its previous value.
        /// </summary>
        private Guid _savedPurchaseUid;

        #endregion

        #region Constructors
        public PurchaseContainerService(ICompanyFile cf) : base(cf) { }
        #endregion

        #region Properties

        private PurchaseQuoteContainerService PurchaseQuoteContainerService
        {
            // The result of CreateService is cast with as to the concrete class, so the field gets
            // null if the created object is some other implementation. A null result is not
            // cached, and the next access calls CreateService again.
            get { return _purchaseQuoteContainerService ?? (_purchaseQuoteContainerService = CreateService<IPurchaseQuoteContainerService>() as PurchaseQuoteContainerService); }
        }

        /// <summary>
        /// The property name is spelled PurchaseOrderContainerServce, and the purchase order
        /// methods below use that same name.
        /// </summary>
        private PurchaseOrderContainerService PurchaseOrderContainerServce
        {
            get { return _purchaseOrderContainerService ?? (_purchaseOrderContainerService = CreateService<IPurchaseOrderContainerService>() as PurchaseOrderContainerService); }
        }

        private PurchaseBillContainerService PurchaseBillContainerService
        {
            get { return _purchaseBillContainerService ?? (_purchaseBillContainerService = CreateService<IPurchaseBillContainerService>() as PurchaseBillContainerService); }
        }

        private IInTrayContainerService InTrayContainerService
        {
            // This sub-service is kept as its interface type, so no cast is applied, unlike the
            // other four.
            get { return _inTrayContainerService ?? (_inTrayContainerService = CreateService<IInTrayContainerService>()); }
        }

        private ReceiveItemsContainerService ReceiveItemsContainerService
        {
            get { return _receiveItemsContainerService ?? (_receiveItemsContainerService = CreateService<IReceiveItemsContainerService>() as ReceiveItemsContainerService); }
        }
        #endregion

        #region Methods

        public ICompositeObject<IPurchaseQuoteContainer> GetCompositeObjectNewPurchaseQuoteContainer(IEnumerable<IObjectSetVersion> objectSetVersions, VALNEVIK.Huxley.ApplicationServices.ResetParameters.API.IPurchaseQuoteResetParameters resetParameters)
        {
            // Delegates to the quote sub-service, which builds a new, unsaved quote container from
            // the requested object set versions and reset parameters.
            return PurchaseQuoteContainerService.GetCompositeObjectNewContainer(objectSetVersions, resetParameters);
        }

        public ICompositeObject<IPurchaseQuoteContainer> GetPurchaseQuoteContainerByid(IEnumerable<IObjectSetVersion> objectSetVersions, int id, bool isTemplate, int actionId)
        {
            return PurchaseQuoteContainerService.GetCompositeObjectById(objectSetVersions, id, isTemplate, actionId);
        }

        /// <summary>
        /// The type checks run in a fixed order: quote, order, bill, receive-items. A container
        /// that implements more than one of these interfaces goes to the first match. A container
        /// matching none returns an empty result set and leaves every _saved* field unchanged.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IPurchaseContainer container, bool ignoreWarnings)
        {
            var results = Enumerable.Empty<IValidationResult>();
            if (container is IPurchaseQuoteContainer)
            {
                // Each sub-service call writes the saved identifiers straight into the instance
                // fields through out arguments, so they are available once processing returns.
                PurchaseQuoteContainerService.ProcessContainer((IPurchaseQuoteContainer)container, session, context, ignoreWarnings, out results, out _savedId, out _savedCardId, out _savedEventId, out _savedPurchaseUid);
            }
            else if (container is IPurchaseOrderContainer)
            {
                PurchaseOrderContainerServce.ProcessContainer((IPurchaseOrderContainer)container, session, context, ignoreWarnings, out results, out _savedId, out _savedCardId, out _savedEventId, out _savedPurchaseUid);
            }
            else if (container is IPurchaseBillContainer)
            {
                // The bill sub-service has the only overload with a lifecycle UID output, written
                // into _savedLifecycleUid.
                PurchaseBillContainerService.ProcessContainer((IPurchaseBillContainer)container, session, context, ignoreWarnings, out results, out _savedId, out _savedCardId, out _savedEventId, out _savedLifecycleUid, out _savedPurchaseUid);
            }
            else if (container is IReceiveItemsContainer)
            {
                // Receive-items processing outputs no lifecycle or purchase UID. Those two fields
                // keep whatever earlier runs left in them.
                ReceiveItemsContainerService.ProcessContainer((IReceiveItemsContainer)container, session, context, ignoreWarnings, out results, out _savedId, out _savedCardId, out _savedEventId);
            }

            return results;
        }

        /// <summary>
        /// Saves a purchase container to the datastore and returns the results of the save.
        /// </summary>
        /// <param name="container"/>
        /// <param name="savedId" />
        /// <param name="savedCardId" />
        /// <param name="savedEventId" />
        /// <param name="savedLifecycleUid" />
        /// <param name="savedPurchaseUid" />
        public void ProcessContainer(IPurchaseContainer container, out int savedId, out int savedCardId, out string savedEventId, out Guid savedLifecycleUid, out Guid savedPurchaseUid)
        {
            // Calls the inherited ProcessContainer, then copies the fields as they stand. The copy
            // happens whether or not the save succeeded, unlike the overload that returns a bool.
            ProcessContainer(container);
            savedId = _savedId;
            savedCardId = _savedCardId;
            savedEventId = _savedEventId;
            savedLifecycleUid = _savedLifecycleUid;
            savedPurchaseUid = _savedPurchaseUid;

        }

        public ICompositeObject<IPurchaseContainer> ProcessContainerWithReset(IPurchaseContainer container,
                                                                                  IEnumerable<IObjectSetVersion>
                                                                                      objectSetVersions,
                                                                                  out int savedId, out int savedCardId, out string savedEventId, out Guid savedLifecycleUid, out Guid savedPurchaseUid)
        {
            // Saves first so that the saved identifiers are set. The fresh container is always
            // built afterwards, because this overload gets no success flag.
            ProcessContainer(container, out savedId, out savedCardId, out savedEventId, out savedLifecycleUid, out savedPurchaseUid);
            return GetCompositeObjectNewContainer(container, objectSetVersions);
        }

        /// <summary>
        /// Saves a purchase container to the datastore and returns the results of the save.
        /// </summary>
        /// <param name="container"/>
        /// <param name="results"/>the Infos returned from Validator during container constraint verification.
        /// <param name="savedId"/>
        /// <param name="savedCardId" />
        /// <param name="savedEventId" />
        /// <param name="savedLifecycleUid" />
        /// <param name="savedPurchaseUid" />
        /// <returns/>
        public bool ProcessContainer(IPurchaseContainer container,
                                         out IEnumerable<IValidationResult> results, out int savedId, out int savedCardId, out string savedEventId, out Guid savedLifecycleUid, out Guid savedPurchaseUid)
        {
            // On success the outputs are copied from the fields set during processing. On failure
            // every output is reset, so stale values from an earlier save are never returned.
            if (ProcessContainer(container, out results))
            {
                savedId = _savedId;
                savedCardId = _savedCardId;
                savedEventId = _savedEventId;
                savedLifecycleUid = _savedLifecycleUid;
                savedPurchaseUid = _savedPurchaseUid;
                return true;
            }

            // Failure values are 0 for both ids, an empty string for the event id, and Guid.Empty
            // for both UIDs.
            savedId = 0;
            savedCardId = 0;
            savedEventId = "";
            savedLifecycleUid = Guid.Empty;
            savedPurchaseUid = Guid.Empty;
            return false;
        }

        public ICompositeObject<IPurchaseContainer> ProcessContainerWithReset(IPurchaseContainer container,
                                                                                  IEnumerable<IObjectSetVersion>
                                                                                      objectSetVersions,
                                                                                  out IEnumerable<IValidationResult>
                                                                                      results, out int savedId, out int savedCardId, out string savedEventId, out Guid savedLifecycleUid, out Guid savedPurchaseUid)
        {
            // A failed save returns null rather than a new container, and the caller reads the
            // validation results from the out parameter.
            if (!ProcessContainer(container, out results, out savedId, out savedCardId, out savedEventId, out savedLifecycleUid, out savedPurchaseUid)) return null;

            return GetCompositeObjectNewContainer(container, objectSetVersions);
        }

        /// <summary>
        /// Picks the builder from the container's runtime type, in the same order PerformProcessing
        /// uses, and casts ResetParameters to the type that builder expects. If ResetParameters
        /// holds a different type, the explicit cast throws InvalidCastException. A null value
        /// passes through the cast.
        /// </summary>
        private ICompositeObject<IPurchaseContainer> GetCompositeObjectNewContainer(IPurchaseContainer container,
                                                                                        IEnumerable<IObjectSetVersion>
                                                                                            objectSetVersions)
        {
            if (container is IPurchaseQuoteContainer)
                return GetCompositeObjectNewPurchaseQuoteContainer(objectSetVersions,
                                                                   (VALNEVIK.Huxley.ApplicationServices.ResetParameters.API.IPurchaseQuoteResetParameters)
                                                                   container.ResetParameters);

            if (container is IPurchaseOrderContainer)
                return GetCompositeObjectNewPurchaseOrderContainer(objectSetVersions,
                                                                   (VALNEVIK.Huxley.ApplicationServices.ResetParameters.API.IPurchaseOrderResetParameters)
                                                                   container.ResetParameters);

            // Bills take IPurchaseEventResetParameters, not a bill-specific parameter type.
            if (container is IPurchaseBillContainer)
                return GetCompositeObjectNewPurchaseBillContainer(objectSetVersions,
                                                                   (VALNEVIK.Huxley.ApplicationServices.ResetParameters.API.IPurchaseEventResetParameters)
                                                                   container.ResetParameters);
            if (container is IReceiveItemsContainer)
                return GetCompositeObjectNewReceiveItemsContainer(objectSetVersions,
                                                                  (VALNEVIK.Huxley.ApplicationServices.ResetParameters.API.
                                                                      IReceiveItemsResetParameters)
                                                                  container.ResetParameters);
            // Reached only when the container is none of the four known kinds. The exception is
            // thrown whatever ResetParameters holds.
            throw new HuxleyApplicationException(
                ExceptionCodes.PurchaseService_ContainerNotProvided,
                "Do not invoke ProcessContainer-WithReset without providing the required ResetParameters.");
        }

        /// <summary>
        /// Builds the card info from two separate services: the card lookup and the presentation
        /// purchases service.
        /// </summary>
        public IPurchasesCardInfo GetPurchasesCardInfo(int cardId)
        {
            var cardInfo = new PurchasesCardInfo();
            var cardService = CreateService<ICardService>();
            // The as cast leaves SelectedCard null when the card for cardId is not an ISupplier.
            cardInfo.SelectedCard = cardService.GetItemById(cardId) as ISupplier;

            var purchasesService = CreateService<IPresentationPurchasesService>();
            // Both optional arguments of the summary query are passed as null; only cardId narrows
            // the result.
            cardInfo.OrderAndQuoteSummaries = purchasesService.GetPurchaseOrderAndQuoteSummary(cardId, null, null);
            return cardInfo;
        }

        #endregion

        #region Purchase Order
        public ICompositeObject<IPurchaseOrderContainer> GetCompositeObjectNewPurchaseOrderContainer(IEnumerable<IObjectSetVersion> objectSetVersions, VALNEVIK.Huxley.ApplicationServices.ResetParameters.API.IPurchaseOrderResetParameters resetParameters)
        {
            // Same delegation as the quote case, through the order sub-service.
            return PurchaseOrderContainerServce.GetCompositeObjectNewContainer(objectSetVersions, resetParameters);
        }

        public ICompositeObject<IPurchaseOrderContainer> GetPurchaseOrderContainerByid(IEnumerable<IObjectSetVersion> objectSetVersions, int id, bool isTemplate, int actionId)
        {
            // isTemplate and actionId are passed to the order sub-service unchanged.
            return PurchaseOrderContainerServce.GetCompositeObjectById(objectSetVersions, id, isTemplate, actionId);
        }
        #endregion

        #region PurchaseBill
        public ICompositeObject<IPurchaseBillContainer> GetCompositeObjectNewPurchaseBillContainer(IEnumerable<IObjectSetVersion> objectSetVersions, VALNEVIK.Huxley.ApplicationServices.ResetParameters.API.IPurchaseEventResetParameters resetParameters)
        {
            return PurchaseBillContainerService.GetCompositeObjectNewContainer(objectSetVersions, resetParameters);
        }

        /// <summary>
        /// Populates a PurchaseBillContainer given an id.
        /// </summary>
        /// <param name="objectSetVersions"/>of the objects to be populated.
        /// <param name="id"/>of the object to lookup.
        /// <param name="isReversal"/>indicates whether this container is for a reversing event.
        /// <param name="isTemplate"/>indicates whether this container is for a templated event.
        /// <param name="actionId" />
        /// <returns/>
        public ICompositeObject<IPurchaseBillContainer> GetPurchaseBillContainerById(IEnumerable<IObjectSetVersion> objectSetVersions, int id, bool isReversal, bool isTemplate, int actionId)
        {
            // Unlike the quote and order lookups, this one also passes isReversal, which the bill
            // sub-service receives to load a reversing event.
            return PurchaseBillContainerService.GetPurchaseBillContainerById(objectSetVersions, id, isReversal, isTemplate, actionId);
        }

        public IDocument GetDocumentMetadata(string documentId)
        {
            // In-tray document metadata is fetched by its string id. The bill region is this
            // service's entry point to the in-tray sub-service.
            return InTrayContainerService.GetDocumentMetadata(documentId);
        }

        public IEnumerable<IValidationResult> LinkDocument(ILinkedDocument document)
        {
            // A null document fails here with ArgumentException, before the in-tray service is
            // created or called.
            if (document == null)
            {
                throw new ArgumentException("Can not link without a Document reference", "document");
            }

            return InTrayContainerService.LinkDocument(document);
        }

        public IEnumerable<IValidationResult> UnlinkDocument(ILinkedDocument document)
        {
            // Same null guard as LinkDocument, so unlink never reaches the in-tray service without
            // a document.
            if (document == null)
            {
                throw new ArgumentException("Can not unlink without a Document reference", "document");
            }

            return InTrayContainerService.UnlinkDocument(document);
        }

        public IConveyLinkedDocumentsContainer AddBillAttachments(IPurchaseBillContainer container)
        {
            // The null-conditional chain means a null container or PurchaseEvent passes null for
            // the id, UID and lifecycle UID, instead of throwing here. The sub-service decides
            // what a null key means.
            return PurchaseBillContainerService.AddAttachments(container?.PurchaseEvent?.Id, container?.PurchaseEvent?.UID, container?.PurchaseEvent?.LifecycleUID);
        }

        #endregion

        #region Receive Items



        public IPayBillEvent CreatePayBillEvent(bool isBankAccount, int bankAccountId, int electronicPaymentId, IPurchaseOrder purchaseOrder, decimal amount, decimal amountForeign, string memo, bool seteventid)
        {
            // Every argument goes to the receive-items sub-service unchanged, including the
            // seteventid flag and both amount values, amount and amountForeign.
            return ReceiveItemsContainerService.CreatePayBillEvent(isBankAccount, bankAccountId, electronicPaymentId, purchaseOrder, amount, amountForeign, memo, seteventid);
        }

        /// <summary>
        /// Creates and populates a new ReceiveItemsContainer using the specified objectSetVersions for the object
        /// and the passed in reset parameters.
        /// </summary>
        /// <param name="objectSetVersions"/>
        /// <param name="resetParameters"/>
        /// <returns/>A ReceiveItemsContainer for a new receipt of items.
        public ICompositeObject<IReceiveItemsContainer> GetCompositeObjectNewReceiveItemsContainer(IEnumerable<IObjectSetVersion> objectSetVersions, VALNEVIK.Huxley.ApplicationServices.ResetParameters.API.IReceiveItemsResetParameters resetParameters)
        {
            // Builds a new, unsaved receive-items container. GetCompositeObjectNewContainer also
            // reaches this method when it resets after a receive-items save.
            return ReceiveItemsContainerService.GetCompositeObjectNewContainer(objectSetVersions, resetParameters);
        }

        /// <summary>
        /// Populates a ReceiveItemsContainer given an id.
        /// </summary>
        /// <param name="objectSetVersions"/>
        ///of the objects to be populated.
        /// <param name="id"/>of the object to lookup.
        /// <returns/>
        public ICompositeObject<IReceiveItemsContainer> GetReceiveItemsContainerById(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
        {
            // Unlike the quote, order and bill lookups, this one takes only an id: no template
            // flag, reversal flag or action id.
            return ReceiveItemsContainerService.GetReceiveItemsContainerById(objectSetVersions, id);
        }

        #endregion

    }
}
