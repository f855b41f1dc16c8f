/*
 * Builds the composite object for the activity list screen. The base setup runs first, then the
 * activity summaries from the time billing presentation service are attached to the container.
 */
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IActivityListContainerService), ProductCode.Everything, ComplianceRegion.All)]
    [EndpointContract(typeof(IActivityListContainerService))]
    public class ActivityListContainerService : ObjectContainerBusinessServiceBase<ActivityListContainer, IActivityListContainer>, IActivityListContainerService
    {
        public ActivityListContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        protected override void SetupCompositeObject(CompositeObjectBase<ActivityListContainer> composite)
        {
            // The base setup runs before Activities is assigned, so the base work cannot overwrite
            // the list.
            base.SetupCompositeObject(composite);

            // A new presentation service is created on each setup call because this class keeps no
            // cached copy.
            var presentationTimeBillingService = GetTimeBillingService();
            composite.ObjectContainer.Activities = presentationTimeBillingService.GetActivitySummary();
        }

        private IPresentationTimeBillingService GetTimeBillingService()
        {
            return CreateService<IPresentationTimeBillingService>();
        }
    }
}
