/*
 * Declares a plain service, not a container service, whose one call takes an
 * IPayrollSettingsContainer and returns nothing.
 */
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPayrollSettingsContainerService : IService
    {
        void NotifySuperFundUpdate(IPayrollSettingsContainer container);
    }
}
