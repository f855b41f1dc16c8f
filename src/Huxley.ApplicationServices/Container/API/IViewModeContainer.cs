/*
 * Container carrying a single ViewModeEnum value, which can be both read and set.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IViewModeContainer : IObjectContainer
    {
        ViewModeEnum ViewMode { get; set; }
    }
}
