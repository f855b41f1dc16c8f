// Stand-in for the product's API model (VALNEVIK.Huxley.API.Presentation.PresentationEntities).
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.Presentation.PresentationEntities
{
    /// <summary>A card's balance split into ageing periods: not yet due, and by the days it is overdue.</summary>
    public interface IAgedAnalysis : IEntity
    {
        decimal Current { get; set; }
        decimal Overdue1To30 { get; set; }
        decimal Overdue31To60 { get; set; }
        decimal Overdue61To90 { get; set; }
        decimal OverdueOver90 { get; set; }
        decimal Total { get; set; }
    }

    public interface ISuperannuationPayrollCategorySummary : VALNEVIK.Huxley.API.Core.IEntity
    {
    }
}
