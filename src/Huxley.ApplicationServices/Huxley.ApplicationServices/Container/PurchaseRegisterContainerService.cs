/*
 * Serves the purchase register: a combined list of purchase orders, quotes and invoices, the
 * purchase returns, and attachment counts for purchases. Setup only adds company settings. The
 * lists are filled on demand by GetAllPurchaseRegisterSummary, which first obtains the composite
 * for the given object set versions. The presentation purchases and attachment services are
 * created on first access and cached in fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.Contractors;
using VALNEVIK.Huxley.Services.Contractors.Configuration;
using VALNEVIK.Huxley.Services.AU.Payroll.STP.Contractors;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.EntityServices.Filter;
using VALNEVIK.Huxley.Services.API.EntityServices.Sorting;
using VALNEVIK.Huxley.Services.ARLive.Global.DataTypes;
using VALNEVIK.Huxley.Services.ARLive.Global.Services;
using VALNEVIK.Huxley.Services.Attachment.Models.Requests;
using VALNEVIK.Huxley.Services.Attachment.Models.Responses;
using AttachmentAPIType = VALNEVIK.Huxley.Services.Attachment.Models.Files.FileType;
using VALNEVIK.Huxley.ApplicationServices.Attachment;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Container of the PurchaseRegister Composite object Including the purchase Registers List
    /// </summary>
    [RegisterProfiledType(typeof(IPurchaseRegisterContainerService))]
    [EndpointContract(typeof(IPurchaseRegisterContainerService))]
    public class PurchaseRegisterContainerService : ObjectContainerBusinessServiceBase<PurchaseRegisterContainer, IPurchaseRegisterContainer>, IPurchaseRegisterContainerService
    {
        private IPresentationPurchasesService _presentationPurchasesService;
        private IAttachmentService _attachmentService;
        public PurchaseRegisterContainerService(ICompanyFile cf) : base(cf)
        {
        }

        protected override void SetupCompositeObject(CompositeObjectBase<PurchaseRegisterContainer> composite)
        {
            base.SetupCompositeObject(composite);
            SetCompanySettings(composite);

        }
        private IPresentationPurchasesService PresentationPurchasesService
        {
            get
            {
                return _presentationPurchasesService ?? (_presentationPurchasesService = CreateService<IPresentationPurchasesService>());
            }
        }
        private IAttachmentService AttachmentService
        {
            get
            {
                return _attachmentService ?? (_attachmentService = CreateService<IAttachmentService>());
            }
        }

        /// <summary>
        /// Get All Purchase Register Summary of all Transactions
        /// </summary>
        /// <returns> ICompositeObject </returns>
        public ICompositeObject<IPurchaseRegisterContainer> GetAllPurchaseRegisterSummary(IEnumerable<IObjectSetVersion> objectSetVersions, int? cardId, DateTime? from , DateTime? to)
        {
            // Returns null when the base class yields no composite or the composite has no
            // container, so callers must check the result for null.
            var compositeObject = GetCompositeObject(objectSetVersions);
            var container = compositeObject == null ? null : compositeObject.ObjectContainer;
            if (container == null)
            {
                return null;
            }

            // Each query receives the same card and date filters. Union drops repeated summaries
            // using the objects' default equality, keeping the first occurrence. ToList runs all
            // three queries at once so the container holds a materialized list.
            container.PurchaseRegisters = PresentationPurchasesService.GetPurchaseOrderSummary(cardId, from , to)
                                  .Union(PresentationPurchasesService.GetPurchaseQuoteSummary(cardId, from, to))
                                  .Union(PresentationPurchasesService.GetPurchaseInvoiceSummary(cardId, from, to))
                                  .ToList();

            // Returns are filtered by card only; the date range is not applied to them.
            container.PurchaseReturnsSummary = PresentationPurchasesService.GetPurchaseReturnsSummary(cardId)
                                        .ToList();

            return compositeObject;
        }

        public IDictionary<string,int> GetAttachmentCounts(IEnumerable<string> purchaseUids)
        {
            try { 
                // Any exception from the attachment service, including one from a null uid list,
                // produces an empty dictionary, so an empty result may also mean the lookup
                // failed.
                return AttachmentService.GetCount("BillUID", purchaseUids.ToList());

            }
            catch {
                return new Dictionary<string, int>();
            }
        } 

    }
}
