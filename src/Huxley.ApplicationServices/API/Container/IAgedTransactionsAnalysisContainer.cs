/*
 * Object container that carries one aged analysis; IAgedTransactionsAnalysisContainerService works
 * on this container type.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Presentation.PresentationEntities;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface IAgedTransactionsAnalysisContainer : IObjectContainer
    {
        IAgedAnalysis AgedAnalysis { get; set; }
    }
}
