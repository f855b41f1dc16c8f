// Stand-in for the product's API model (VALNEVIK.Huxley.API.Presentation.PresentationEntities).
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.Presentation.PresentationEntities
{
    /// <summary>A card's balance split into ageing periods.</summary>
    public interface IAgedAnalysis : IEntity
    {
    }

    public interface ISuperannuationPayrollCategorySummary : VALNEVIK.Huxley.API.Core.IEntity
    {
    }
}
