/*
 * Defines a serializable container and its service for reviewing reportable transactions. The
 * service's GetReportableTransactionsContainer fetches the base composite by object set versions
 * and fills its summary list from the presentation service using the caller's filter. It returns
 * null when no composite exists or when the composite's container is not this concrete type.
 * Processing ignores the summaries and saves only the changed transactions. It sends invoices and
 * credit invoices to the business event service and purchase orders to the purchase order service,
 * and it always returns an empty validation result. Three services are each created on first use
 * and cached.
 */
using System;
using System.Collections.Generic;

using VALNEVIK.Huxley.API.Compliance;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    using System.Linq;

    using VALNEVIK.Huxley.API;
    using VALNEVIK.Huxley.API.Configuration;
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Core.Validation;
    using VALNEVIK.Huxley.API.Enums;
    using VALNEVIK.Huxley.API.Security;
    using VALNEVIK.Huxley.API.Services.Core;
    using VALNEVIK.Huxley.ApplicationServices.Core;
    using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
    using VALNEVIK.Huxley.DataAccessLayer.Data;
    using VALNEVIK.Huxley.Presentation.API;
    using VALNEVIK.Huxley.Services.API.Configuration;
    using VALNEVIK.Huxley.Services.API.Core;
    using VALNEVIK.Huxley.Services.API.EntityServices;
    using VALNEVIK.Huxley.Services.API.Validation;
    using VALNEVIK.Huxley.Services.Configuration;
    using VALNEVIK.Huxley.ServiceModel;

    [Serializable]
    public class ReviewReportableTransactionsContainer : IReviewReportableTransactionsContainer
    {
        /// <summary>
        /// Filled by GetReportableTransactionsContainer from the filter, not during composite
        /// setup.
        /// </summary>
        public IEnumerable<IReportableTransactionsSummary> ReportableTransactionsList { get; set; }

        /// <summary>
        /// Supplied by the caller and read only by PerformProcessing; null means there is nothing
        /// to save.
        /// </summary>
        public IEnumerable<IReportablePaymentDTO> ChangedTransactionList { get; set; }
    }

    [RegisterProfiledType(typeof(IReviewReportableTransactionsContainerService), ProductCode.Any, ComplianceRegion.Any)]
	
	[EndpointContract(typeof(IReviewReportableTransactionsContainerService))]
    public class ReviewReportableTransactionsContainerService : ObjectContainerBusinessServiceBase<ReviewReportableTransactionsContainer, IReviewReportableTransactionsContainer>, IReviewReportableTransactionsContainerService
    {
        private IPresentationReportablePaymentsService _presentationService;
        private ISAPIBusinessEventService _businessEventService;
        private ISAPIPurchaseOrderService _purchaseOrderService;

        public ReviewReportableTransactionsContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        protected override void SetupCompositeObject(CompositeObjectBase<ReviewReportableTransactionsContainer> composite)
        {
            base.SetupCompositeObject(composite);

            // Loads only the lookup values here; the transaction list is loaded later, per filter,
            // in GetReportableTransactionsContainer.
            this.SetLookupValues(composite, SetType.ReportableTransactions);
        }

         public ICompositeObject<IReviewReportableTransactionsContainer> GetReportableTransactionsContainer(IEnumerable<IObjectSetVersion> objectSetVersions, IReviewReportableTransactionsFilter reportableTransactionsFilter)
        {
            var composite = this.GetCompositeObject(objectSetVersions);

            if (composite == null)
            {
                return null;
            }

            // The as cast yields null when the composite holds some other
            // IReviewReportableTransactionsContainer implementation, and the method then returns
            // null instead of throwing.
            var container = composite.ObjectContainer as ReviewReportableTransactionsContainer;

            if (container == null)
            {
                return null;
            }

            // The filter is passed on unchanged; the presentation service decides what it selects.
            container.ReportableTransactionsList = this.PresentationService.GetReportableTransactions(reportableTransactionsFilter);

            return composite;
        }
         private IPresentationReportablePaymentsService PresentationService
         {
             get
             {
                 // Created on the first call and reused after that; the same pattern applies to
                 // the two properties below.
                 return _presentationService ?? (_presentationService = this.CreateService<IPresentationReportablePaymentsService>());
             }
         }
        
        private ISAPIBusinessEventService BusinessEventService
         {
             get
             {
                 return _businessEventService ?? (_businessEventService = this.CreateService<ISAPIBusinessEventService>());
             }
         }

        private ISAPIPurchaseOrderService PurchaseOrderService
        {
            get
            {
                return _purchaseOrderService ?? (_purchaseOrderService = this.CreateService<ISAPIPurchaseOrderService>());
            }
        }

        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IReviewReportableTransactionsContainer container, bool ignoreWarnings)
        {
            // A null list stays null, which SaveChangedList treats as nothing to save. ToList
            // materialises the sequence once, so the two type filters below do not enumerate the
            // caller's sequence twice.
            this.SaveChangedList(container.ChangedTransactionList == null ? null : container.ChangedTransactionList.ToList());

            // Always empty, so the updates never surface any validation messages.
            return Enumerable.Empty<IValidationResult>();
        }

        internal void SaveChangedList(IList<IReportablePaymentDTO> changedTransactions)
        {
            if (changedTransactions == null || !changedTransactions.Any())
            {
                return;
            }

            // For example, changes of types Invoice, CreditInvoice, PurchaseOrder and any other
            // type send the first two to the business event service and the third to the purchase
            // order service, and drop the fourth.
            var invoice = changedTransactions.Where(a => (a.TransactionType == ReportableTransactionType.Invoice 
                || a.TransactionType == ReportableTransactionType.CreditInvoice)).ToList();
            // Each service is called only when its group is non-empty.
            if (invoice.Any())
            {
                this.BusinessEventService.UpdateReportableStatus(invoice);
            }

            var purchaseOrder = changedTransactions.Where(a => (a.TransactionType == ReportableTransactionType.PurchaseOrder)).ToList();
            if (purchaseOrder.Any())
            {
                this.PurchaseOrderService.UpdateReportableStatus(purchaseOrder);
            }
        }
    }
}
