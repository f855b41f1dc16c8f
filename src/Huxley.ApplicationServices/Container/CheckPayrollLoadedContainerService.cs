using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.ARLiveBridge;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>Tells how far payroll is set up in the company file; the new stack checks it, as it does when a pay run is started.</summary>
    [RegisterProfiledType(typeof(ICheckPayrollLoadedContainerService))]
    [EndpointContract(typeof(ICheckPayrollLoadedContainerService))]
    public class CheckPayrollLoadedContainerService : ApplicationServiceBase, ICheckPayrollLoadedContainerService
    {
        public CheckPayrollLoadedContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        public PayrollSetupStatus CheckPayrollLoaded()
        {
            return RunNewStack.Execute<PayRunContainerService.CheckPayrollLoadedResult>("InvokeCheckPayrollLoadedProcess", CompanyFile, new StartPayRunContainer(), true).PayrollSetupStatus;
        }
    }
}
