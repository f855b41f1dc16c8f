/*
 * Returns the activity log composite with summaries for one provider card and date range, sorted
 * by slip date. The time billing presentation service is created lazily and reused for the life of
 * this instance.
 */
using System;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IActivityLogContainerService), ProductCode.Everything, ComplianceRegion.All)]
    [EndpointContract(typeof(IActivityLogContainerService))]
    public class ActivityLogContainerService : ObjectContainerBusinessServiceBase<ActivityLogContainer, IActivityLogContainer>, IActivityLogContainerService
    {
        private IPresentationTimeBillingService _presentationTimeBillingService;

        public ActivityLogContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        /// <summary>
        /// Creates the service on first use and reuses it on later calls.
        /// </summary>
        private IPresentationTimeBillingService PresentationTimeBillingService =>
            _presentationTimeBillingService ?? (_presentationTimeBillingService = CreateService<IPresentationTimeBillingService>());

        /// <summary>
        /// Returns null when the base gives no composite or the composite has no container.
        /// Otherwise the fetched summaries replace any earlier ActivityLogSummary.
        /// </summary>
        public ICompositeObject<IActivityLogContainer> GetActivityLogContainer(int providerCardId, DateTime fromDate, DateTime toDate)
        {
            var container = GetCompositeObject();
            if (container == null)
            {
                return null;
            }
            var activityLogContainer = container.ObjectContainer;
            if (activityLogContainer == null)
            {
                return null;
            }

            // OrderBy sorts ascending and keeps the fetched order for equal dates. ToList runs the
            // query here, so the serializable container holds a fixed list and not a deferred
            // query.
            activityLogContainer.ActivityLogSummary = PresentationTimeBillingService
                .GetActivityLogSummary(providerCardId, fromDate, toDate)
                .OrderBy(a => a.ActivitySlipDate)
                .ToList();

            return container;
        }
    }
}
