/*
 * Reads the sale preferences into a container and writes a whole container back in one call.
 */
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface ISalePreferencesContainerService : IService
    {
        ISalePreferencesContainer GetSalePreferences();

        void SetSalePreferences(ISalePreferencesContainer container);
    }
}
