/*
 * Sends a create-copy container to the item service that matches the kind of template in its first
 * entry, then hands back the id of the last saved schedule. PerformProcessing tests that template
 * against ten template interfaces in a fixed order. It then runs the matching service's
 * ProcessContainer with the current session and validation context, so the nested work shares
 * them. That service returns its results and schedule id through out parameters, and the id lands
 * in the _lastSavedScheduleId field. The two public ProcessContainer overloads read that field
 * after processing returns.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(ICreateCopyContainerService))]
    [EndpointContract(typeof(ICreateCopyContainerService))]
    public class CreateCopyContainerService : ObjectContainerBusinessServiceBase<CreateCopyContainer, ICreateCopyContainer>, ICreateCopyContainerService
    {
        public CreateCopyContainerService(ICompanyFile cf) : base(cf)
        {
        }

        /// <summary>
        /// This is instance state shared by two sides: PerformProcessing fills it through the out
        /// argument, and the public overloads read it. It keeps its value across calls on the same
        /// instance.
        /// </summary>
        private int _lastSavedScheduleId;

        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, ICreateCopyContainer container, bool ignoreWarnings)
        {
            IEnumerable<IValidationResult> results = Enumerable.Empty<IValidationResult>();

            // Only the first entry chooses the service. The whole container, including any further
            // entries, then goes to that one service.
            ICreateCopyContainerItem item = container.CreateCopyItems[0];

            // These are is-tests, so a template that implements several of these interfaces goes
            // to the first match in this order.
            if (item.Template is ICashPaymentEventTemplate)
            {
                // The cast to the concrete class reaches the ProcessContainer overload that takes
                // the caller's session and validation context.
                var itemService = CreateService<ICreateCopyCashPaymentContainerService>() as CreateCopyCashPaymentContainerService;
                itemService.ProcessContainer(container, ignoreWarnings, session, context, out results, out _lastSavedScheduleId);
            }
            else if (item.Template is ICashReceiptEventTemplate)
            {
                var itemService = CreateService<ICreateCopyCashReceiptContainerService>() as CreateCopyCashReceiptContainerService;
                itemService.ProcessContainer(container, ignoreWarnings, session, context, out results, out _lastSavedScheduleId);
            }
            else if (item.Template is IGeneralAccountingEventTemplate)
            {
                var itemService = CreateService<ICreateCopyGeneralAccountingEventContainerService>() as CreateCopyGeneralAccountingEventContainerService;
                itemService.ProcessContainer(container, ignoreWarnings, session, context, out results, out _lastSavedScheduleId);
            }
            else if (item.Template is ITransferMoneyEventTemplate)
            {
                var itemService = CreateService<ICreateCopyTransferMoneyContainerService>() as CreateCopyTransferMoneyContainerService;
                itemService.ProcessContainer(container, ignoreWarnings, session, context, out results, out _lastSavedScheduleId);
            }
            else if (item.Template is ISaleEventTemplate)
            {
                var itemService = CreateService<ICreateCopySaleEventContainerService>() as CreateCopySaleEventContainerService;
                itemService.ProcessContainer(container, ignoreWarnings, session, context, out results, out _lastSavedScheduleId);
            }
            else if (item.Template is ISaleOrderTemplate)
            {
                var itemService = CreateService<ICreateCopySaleOrderContainerService>() as CreateCopySaleOrderContainerService;
                itemService.ProcessContainer(container, ignoreWarnings, session, context, out results, out _lastSavedScheduleId);
            }
            else if (item.Template is ISaleQuoteTemplate)
            {
                var itemService = CreateService<ICreateCopySaleQuoteContainerService>() as CreateCopySaleQuoteContainerService;
                itemService.ProcessContainer(container, ignoreWarnings, session, context, out results, out _lastSavedScheduleId);
            }
            else if (item.Template is IPurchaseEventTemplate)
            {
                var itemService = CreateService<ICreateCopyPurchaseBillContainerService>() as CreateCopyPurchaseBillContainerService;
                itemService.ProcessContainer(container, ignoreWarnings, session, context, out results, out _lastSavedScheduleId);
            }
            else if (item.Template is IPurchaseOrderTemplate)
            {
                var itemService = CreateService<ICreateCopyPurchaseOrderContainerService>() as CreateCopyPurchaseOrderContainerService;
                itemService.ProcessContainer(container, ignoreWarnings, session, context, out results, out _lastSavedScheduleId);
            }
            else if (item.Template is IPurchaseQuoteTemplate)
            {
                var itemService = CreateService<ICreateCopyPurchaseQuoteContainerService>() as CreateCopyPurchaseQuoteContainerService;
                itemService.ProcessContainer(container, ignoreWarnings, session, context, out results, out _lastSavedScheduleId);
            }
            // When no interface matches, no service runs, this returns the empty sequence, and
            // _lastSavedScheduleId is left unchanged.
            return results;
        }

        /// <summary>
        /// This reads the field without checking the outcome. Its value is the last one
        /// PerformProcessing wrote on this instance, which may not come from this call.
        /// </summary>
        public void ProcessContainer(ICreateCopyContainer container, out int lastSavedScheduleId)
        {
            ProcessContainer(container);
            lastSavedScheduleId = this._lastSavedScheduleId;
        }

        /// <summary>
        /// Returns true only when base processing succeeds. Unlike the overload above, a failed run
        /// reports 0 instead of the field's value.
        /// </summary>
        public bool ProcessContainer(ICreateCopyContainer container, out IEnumerable<IValidationResult> results, out int lastSavedScheduleId)
        {
            if (base.ProcessContainer(container, out results))
            {
                lastSavedScheduleId = this._lastSavedScheduleId;
                return true;
            }

            lastSavedScheduleId = 0;
            return false;
        }
    }
}
