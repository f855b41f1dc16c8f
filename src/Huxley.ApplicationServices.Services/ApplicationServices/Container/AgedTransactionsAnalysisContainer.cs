/*
 * Holds one aged analysis so that the aged transactions service can return it inside a composite.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Presentation.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    public class AgedTransactionsAnalysisContainer : IAgedTransactionsAnalysisContainer
    {
        public IAgedAnalysis AgedAnalysis { get; set; }
    }
}
