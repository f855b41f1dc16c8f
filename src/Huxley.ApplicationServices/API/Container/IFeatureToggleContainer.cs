/*
 * Object container naming one feature; IFeatureToggleContainerService reads that feature's
 * settings from it.
 */
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface IFeatureToggleContainer : IObjectContainer
    {
        string Feature { get; set; }
    }
}
