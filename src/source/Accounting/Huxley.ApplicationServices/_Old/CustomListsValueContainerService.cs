/*
 * Fills a CustomListsValueContainer with every custom list value and every custom list returned by
 * two list services. Composite setup reads the container and, when one is present, replaces both
 * sequences. Each service is created on first use and then cached on the instance.
 */
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.BusinessRule.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(ICustomListsValueContainerService), ProductCode.Accounting, ComplianceRegion.Australia)]
    [EndpointContract(typeof(ICustomListsValueContainerService))]
    public class CustomListsValueContainerService : ObjectContainerServiceBase<CustomListsValueContainer, ICustomListsValueContainer>, ICustomListsValueContainerService
    {
        /// <summary>
        /// Both service fields start null and are filled by their getters below.
        /// </summary>
        private ISAPICustomListValueService _customListValueService;
        private ISAPICustomListService _customList;

        public CustomListsValueContainerService(ICompanyFile cf): base(cf)
        {
            
        }

        /// <summary>
        /// The base setup is not called here, and a composite whose container is null is left
        /// unchanged.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<CustomListsValueContainer> composite)
        {
            var container = composite.ObjectContainer;
            if (container == null)
                return;

            container.CustomListValue = GetCustomListValueService().GetAllItems();
            container.CustomList = GetCustomListService().GetAllCustomLists();
        }

        private ISAPICustomListValueService GetCustomListValueService()
        {
            // The null-coalescing assignment creates the service once and returns the cached one
            // afterwards; GetCustomListService follows the same pattern.
            return _customListValueService ?? (_customListValueService = CreateService<ISAPICustomListValueService>());
        }
        private ISAPICustomListService GetCustomListService()
        {
            return _customList ?? (_customList = CreateService<ISAPICustomListService>());
        }
    }
}
