/*
 * Endpoint for the PayDirect contract under the AU AccountRight profile. It runs the named
 * check-and-update operation through RunNewStack for the company file, then unwraps the returned
 * status object into a plain enum value.
 */
using VALNEVIK.Huxley.API.ApplicationServices.MSuper;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.MSuper;
using VALNEVIK.Huxley.API.Services.CompanyFile;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.Services.Core;
using System.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{ 
	[EndpointContract(typeof(IPayDirectOnlineContainerService))]
	[RegisterProfiledType(typeof(IPayDirectOnlineContainerService), ProductCode.VALNEVIKAccountRight, ComplianceRegion.AU)]    
    public class PayDirectOnlineContainerService : ApplicationServiceBase, IPayDirectOnlineContainerService
    {
        public PayDirectOnlineContainerService(ICompanyFile cf) : base(cf) { }

        public PayDirectRegistrationStatus CheckAndUpdatePayDirectRegistrationStatus()
        {          
            var result = RunNewStack.Execute<IPayDirectRegistrationStatus>("InvokeCheckAndUpdatePayDirectRegistrationStatus", CompanyFile);
            // A null result is reported as NotRegistered rather than dereferenced, so callers
            // always receive an enum value.
            return result == null ? PayDirectRegistrationStatus.NotRegistered : result.PayDirectRegistrationStatus;
        }
	}
}
