/*
 * Fetches online payment settings through the InvokeGetOnlinePaymentSettings operation and wraps
 * them in a container. Unlike the container services nearby, it derives from
 * ApplicationServiceBase and builds no composite object.
 */
using VALNEVIK.Huxley.API.ApplicationServices.OnlinePayments;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.ARLiveBridge;

namespace VALNEVIK.Huxley.ApplicationServices.Container {
  [RegisterProfiledType(typeof(IOnlinePaymentSettingsContainerService))]
  [EndpointContract(typeof(IOnlinePaymentSettingsContainerService))]
  public class OnlinePaymentSettingsContainerService : ApplicationServiceBase, IOnlinePaymentSettingsContainerService {
    public OnlinePaymentSettingsContainerService(ICompanyFile cf) : base(cf) { }

    public IOnlinePaymentSettingsContainer GetOnlinePaymentSettingsContainer() {
      var onlinePaymentSettingsResult = RunNewStack.Execute<IOnlinePaymentSettingsResult>("InvokeGetOnlinePaymentSettings", CompanyFile);
      // A null result yields a container from the parameterless constructor rather than null, so
      // callers never receive null from this method.
      if (onlinePaymentSettingsResult == null)
        return new OnlinePaymentSettingsContainer();

      return new OnlinePaymentSettingsContainer(onlinePaymentSettingsResult);
    }
  }
}
