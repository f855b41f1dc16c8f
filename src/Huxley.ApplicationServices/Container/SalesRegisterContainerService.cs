/*
 * Builds sale register views for one composite container object. Each Get method loads the
 * composite, fills SaleRegisters from the presentation sales service, then calls
 * FillSalesRegistersStateSummary, which needs SaleRegisters already set. It returns null if the
 * composite or its container is missing. The presentation, presentation-sales and attachment
 * services are created on first use and reused after that. GetAttachmentCounts does not use the
 * container and passes straight to the attachment service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Attachment;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Setup.API.Settings;
using VALNEVIK.Huxley.Setup.API;
using VALNEVIK.Utilities.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /** <summary>The SalesRegisterContainerService.</summary> **/

    [RegisterProfiledType(typeof (ISalesRegisterContainerService))]
    [EndpointContract(typeof (ISalesRegisterContainerService))]
    public class SalesRegisterContainerService : ObjectContainerBusinessServiceBase<SalesRegisterContainer, ISalesRegisterContainer>, ISalesRegisterContainerService
    {
        /// <summary>
        /// Backing fields for the lazy service properties; each stays null until its property is
        /// first read.
        /// </summary>
        private IPresentationSalesService _presentationSaleService;
        private IPresentationService _presentationService;
        private IAttachmentService _attachmentService;

        public SalesRegisterContainerService(ICompanyFile cf) : base(cf)
        {
        }

        /// <summary>
        /// Runs the base setup first, then applies company settings to the same composite.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<SalesRegisterContainer> composite)
        {
            base.SetupCompositeObject(composite);
            SetCompanySettings(composite);
        }

        /// <summary>
        /// Lazily creates the sales presentation service once per instance; later reads return the
        /// same one.
        /// </summary>
        private IPresentationSalesService PresentationSalesService
        {
            get
            {
                if (_presentationSaleService == null)
                {
                    _presentationSaleService = this.CreateService<IPresentationSalesService>();
                }
                return _presentationSaleService;
            }
        }

        private IPresentationService PresentationService
        {
            get
            {
                if (_presentationService == null)
                {
                    _presentationService = this.CreateService<IPresentationService>();
                }
                return _presentationService;
            }
        }

        private IAttachmentService AttachmentService
        {
            // Same lazy pattern as above, written with the null-coalescing assignment.
            get { return _attachmentService ?? (_attachmentService = this.CreateService<IAttachmentService>()); }
        }

        /// <summary>
        /// Fetches return summaries for the given card, where the card id may be null. Because the
        /// summaries replace SaleRegisters in place, anything they held before is discarded.
        /// </summary>
        public ICompositeObject<ISalesRegisterContainer> GetSaleReturnsSummary(int? cardId)
        {
            var compositeObject = GetCompositeObject();
            if (compositeObject == null)
            {
                return null;
            }

            var container = compositeObject.ObjectContainer;
            if (container == null)
            {
                return null;
            }

            container.SaleRegisters = PresentationSalesService.GetSaleReturnsSummary(cardId);
            FillSalesRegistersStateSummary(container);
            return compositeObject;
        }

        public IDictionary<string, int> GetAttachmentCounts(string relationshipKey, IEnumerable<string> saleUids)
        {
            try
            {
                // ToList runs inside the try, so a null saleUids list is also caught below.
                return AttachmentService.GetCount(relationshipKey, saleUids.ToList());
            }
            catch
            {
                // Any failure gives an empty map, so the caller sees zero counts instead of an
                // exception.
                return new Dictionary<string, int>();
            }
        }

        private void FillSalesRegistersStateSummary(ISalesRegisterContainer container)
        {
            // Ids are cast to int? to fit the lookup's parameter type. For example, registers with
            // ids 4 and 9 give the list [4, 9]. SaleRegisters must not be null here, or Select
            // throws.
            container.SalesRegistersStateSummary = PresentationService.GetBusinessEventsStateSummaryByIds(
                container.SaleRegisters.Select(x => (int?)x.Id).ToList());
        }

        /// <summary>
        /// Loads the composite for the given object-set versions. It then joins orders, quotes and
        /// invoices for the card within the optional date range.
        /// </summary>
        public ICompositeObject<ISalesRegisterContainer> GetAllSaleRegisterSummary(IEnumerable<IObjectSetVersion> objectSetVersions, int? cardId, DateTime? from, DateTime? to)
        {
            var compositeObject = GetCompositeObject(objectSetVersions);
            if (compositeObject == null)
            {
                return null;
            }

            var container = compositeObject.ObjectContainer;
            if (container == null)
            {
                return null;
            }

            // Union drops elements that the default equality comparer sees as equal. ToList then
            // fixes the result so it is not enumerated again later. Invoices are included with
            // every status.
            container.SaleRegisters = PresentationSalesService.GetSaleOrderAndQuoteSummary(cardId, from, to)
                .Union(PresentationSalesService.GetSaleInvoiceSummary(cardId, from, to, InvoiceStatus.All))
                .ToList();
            FillSalesRegistersStateSummary(container);
            return compositeObject;
        }
    }
}
