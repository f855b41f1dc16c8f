using System.Collections.Generic;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    /// <summary>Reads a feature's settings (whether it is enabled and its values) from the online feature toggles.</summary>
    public interface IFeatureToggleContainerService : IObjectContainerBusinessService<IFeatureToggleContainer>
    {
        IDictionary<string, object> GetFeatureSettings(IFeatureToggleContainer container);
    }
}
