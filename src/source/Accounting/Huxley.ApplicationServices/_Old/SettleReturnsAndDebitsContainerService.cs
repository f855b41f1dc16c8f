/*
 * Prepares and saves receive-refund events that settle returns and debits, together with the
 * supporting data needed to edit them. Composite setup adds default accounts plus several lookup
 * and reference sets. Loading by id fills the event, its payment method and its card. Two public
 * entry points build either a reversal of a saved event or a new event linked to a purchase. Each
 * of these three event paths ends in SetupContainer. Saving validates the event and, unless
 * validation blocks it, writes the event and submits the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Extensions;
using VALNEVIK.Huxley.API.Helpers;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.BusinessRule.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Services;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.QueryExpression.API;
using VALNEVIK.Huxley.Services.DataTransfer;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Utilities.Context;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(ISettleReturnsAndDebitsContainerService), ProductCode.Accounting, ComplianceRegion.Australia)]
    [EndpointContract(typeof(ISettleReturnsAndDebitsContainerService))]
    public class SettleReturnsAndDebitsContainerService : ObjectContainerBusinessServiceBase<SettleReturnsAndDebitsContainer, ISettleReturnsAndDebitsContainer>, ISettleReturnsAndDebitsContainerService
    {
        /// <summary>
        /// Each of these four service fields is created on first use by its getter below and reused
        /// for the life of this instance.
        /// </summary>
        private ISAPIReceiveRefundEventService _receiveRefundEventService;
        private ISAPIPurchaseEventService _purchaseEventService;
        private ISAPICardService _cardService;
        private ISAPIPaymentMethodService _paymentMethodService;

        public SettleReturnsAndDebitsContainerService(ICompanyFile cf): base(cf)
        {
            
        }

        /// <summary>
        /// The base setup runs first, then default accounts and the lookup and reference sets are
        /// added. ReferralSource is requested both as reference values and as lookup values.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<SettleReturnsAndDebitsContainer> composite)
        {
            base.SetupCompositeObject(composite);
            
            SetDefaultAccounts(composite);

            SetLookupValues(composite, SetType.IndividualCategory);
            SetReferenceValues(composite, SetType.PaymentMethod);
            SetReferenceValues(composite, SetType.Card);
            SetReferenceValues(composite, SetType.ReferralSource);
            SetLookupValues(composite, SetType.City);
            SetLookupValues(composite, SetType.ReferralSource);
        }

        /// <summary>
        /// Loads the saved event by id and uses the event's own EventId as NextEventId. The
        /// reversal and new paths instead ask the service for the next id.
        /// </summary>
        protected override void SetupContainerObjectById(SettleReturnsAndDebitsContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);
            container.ReceiveRefundEvent = GetReceiveRefundEventService().GetItemById(id);
            container.NextEventId = container.ReceiveRefundEvent.EventId;
            // The payment method is fetched only when banking details exist and their
            // PaymentMethodId is not a new id; otherwise this method leaves PaymentMethod
            // untouched.
            if (container.ReceiveRefundEvent.PaymentBankingDetails != null && !container.ReceiveRefundEvent.PaymentBankingDetails.PaymentMethodId.IsNew())
                container.PaymentMethod = GetPaymentMethodService().GetItemById(container.ReceiveRefundEvent.PaymentBankingDetails.PaymentMethodId);

            // The card is fetched for any CardId that has a value, including zero, which the
            // new-event path skips.
            if (container.ReceiveRefundEvent.CardId.HasValue)
            {
                container.PurchaseCard = GetCardService().GetItemById(container.ReceiveRefundEvent.CardId.Value);
            }

            SetupContainer(container);
        }

        /// <summary>
        /// Loads a saved event by id, swaps it for the service's reversal of it, and prepares a
        /// fresh line and next id. Returns null when no composite or no container of the expected
        /// type is obtained.
        /// </summary>
        public ICompositeObject<ISettleReturnsAndDebitsContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
        {
            var composite = GetCompositeObjectById(objectSetVersions, id);
            if (composite == null)
                return null;

            var container = composite.ObjectContainer as SettleReturnsAndDebitsContainer;
            if (container == null)
                return null;

            var receiveRefundEventService = GetReceiveRefundEventService();
            container.ReceiveRefundEvent = receiveRefundEventService.GetReversal(container.ReceiveRefundEvent);

            container.RefundEventLine = GetReceiveRefundEventService().GetNewEventLine();
            container.NextEventId = GetReceiveRefundEventService().GetNextEventId();
            
            SetupContainer(container);

            return composite;
        }

        /// <summary>
        /// Each loading path calls this last, so the rules and the edit flag match the final event.
        /// A null event counts as financially editable.
        /// </summary>
        protected void SetupContainer(SettleReturnsAndDebitsContainer container)
        {
            container.EventValidationRule = GetReceiveRefundEventService().GetValidationRules(typeof(IReceiveRefundEvent)).ToList();
            container.IsFinanciallyEditable = container.ReceiveRefundEvent == null || GetReceiveRefundEventService().IsFinanciallyEditable(container.ReceiveRefundEvent);
        }
        /// <summary>
        /// Builds a new refund event linked to the purchase whose id is linkPurchaseId. The
        /// purchase is stored on the container exactly as returned, before the null check below.
        /// </summary>
        public ICompositeObject<ISettleReturnsAndDebitsContainer> GetNewCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int linkPurchaseId)
        {
            var composite = GetCompositeObjectNewContainer(objectSetVersions);
            if (composite == null)
                return null;

            var container = composite.ObjectContainer as SettleReturnsAndDebitsContainer;
            if (container == null)
                return null;

            var linkedPurchase = GetPurchaseEventService().GetItemById(linkPurchaseId);
            container.LinkedPurchase = linkedPurchase;
            container.ReceiveRefundEvent = GetReceiveRefundEventService().GetNewItem();

            if (linkedPurchase != null)
            {
                if (linkedPurchase.CardId.HasValue)
                {
                    // A card is looked up only for a non-zero CardId; for example, CardId 0 leaves
                    // PurchaseCard unset.
                    if (linkedPurchase.CardId.Value != 0)
                    {
                        container.PurchaseCard = GetCardService().GetItemById(linkedPurchase.CardId.Value);
                    }
                }
            }

            container.RefundEventLine = GetReceiveRefundEventService().GetNewEventLine();
            container.NextEventId = GetReceiveRefundEventService().GetNextEventId();

            SetupContainer(container);
            return composite;
        }

        /// <summary>
        /// All four getters use the same lazy pattern: the ?? assignment creates the service once
        /// and then returns the cached instance.
        /// </summary>
        private ISAPIReceiveRefundEventService GetReceiveRefundEventService()
        {
            return _receiveRefundEventService ?? (_receiveRefundEventService = CreateService<ISAPIReceiveRefundEventService>());
        }
        private ISAPIPurchaseEventService GetPurchaseEventService()
        {
            return _purchaseEventService ?? (_purchaseEventService = CreateService<ISAPIPurchaseEventService>());
        }
        private ISAPICardService GetCardService()
        {
            return _cardService ?? (_cardService = CreateService<ISAPICardService>());
        }
        private ISAPIPaymentMethodService GetPaymentMethodService()
        {
            return _paymentMethodService ?? (_paymentMethodService = CreateService<ISAPIPaymentMethodService>());
        }

        protected override void PreValidateContainer(ISettleReturnsAndDebitsContainer container)
        {
            if (container.ReceiveRefundEvent == null)
                throw new ArgumentException("You must provide an Receive Refund Event to process", "container");
        }

        /// <summary>
        /// Every path returns validation results. An empty sequence means no event was present, and
        /// the update runs only when validation lets processing reach it.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context,
                                                                            ISettleReturnsAndDebitsContainer container, bool ignoreWarnings)
        {
            var refundEvent = container.ReceiveRefundEvent;
            if (refundEvent == null)
                return Enumerable.Empty<IValidationResult>();

            var validationResults = ValidateObject(refundEvent, session, context);
            if (validationResults.Any(x => x.Severity == Severity.Error))
                return validationResults;

            // The restricted-item-use warning never blocks the save. With ignoreWarnings false,
            // results holding only that warning still proceed, while any other warning returns
            // early.
            if (!ignoreWarnings && validationResults.Any(x => x.Severity == Severity.Warning && x.Code != ValidationCodes.RestrictedItemUseWarning))
                return validationResults;

            IReceiveRefundEvent refundEventOut;
            validationResults =
                UpdateServiceObject<ISAPIReceiveRefundEventService, IReceiveRefundEvent>(
                    refundEvent, out refundEventOut, null);
            container.ReceiveRefundEvent = refundEventOut;
            session.SubmitChanges();
            return validationResults;
        }
    }
}
