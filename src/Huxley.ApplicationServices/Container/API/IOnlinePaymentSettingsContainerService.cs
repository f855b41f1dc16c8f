/*
 * Returns the online payment settings container directly, as a plain service with no composite
 * object.
 */
using VALNEVIK.Huxley.API.ApplicationServices.OnlinePayments;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IOnlinePaymentSettingsContainerService : IService
    {
        IOnlinePaymentSettingsContainer GetOnlinePaymentSettingsContainer();
    }
}
