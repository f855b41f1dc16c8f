using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>A purchase screen's container (quote, order, bill, items received); it is reset with the parameters it carries.</summary>
    public interface IPurchaseContainer : IObjectContainer
    {
        object ResetParameters { get; set; }
    }
}
