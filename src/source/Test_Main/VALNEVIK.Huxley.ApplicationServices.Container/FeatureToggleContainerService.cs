/*
 * Exposes feature settings for a feature-toggle container as a service registered for the AU
 * region across all product codes. GetFeatureSettings keeps no state of its own. It passes
 * CompanyFile and the container to RunNewStack.Execute under the operation name
 * "InvokeGetFeatureSettings" and returns the resulting map of setting names to values as it comes
 * back.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services;
using VALNEVIK.Huxley.Services.ARLiveBridge;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IFeatureToggleContainerService), ProductCode.All, ComplianceRegion.AU)]
    [EndpointContract(typeof(IFeatureToggleContainerService))]
    public class FeatureToggleContainerService :
        ObjectContainerBusinessServiceBase<FeatureToggleContainer, IFeatureToggleContainer>,
        IFeatureToggleContainerService
    {

        public FeatureToggleContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        public IDictionary<string, object> GetFeatureSettings(IFeatureToggleContainer container)
        {
            return RunNewStack.Execute<IDictionary<string, object>>("InvokeGetFeatureSettings", CompanyFile, container);
        }
    }
}
