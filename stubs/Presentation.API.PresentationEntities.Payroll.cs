// Stand-in for the presentation layer's payroll entities (VALNEVIK.Huxley.Presentation.API.PresentationEntities.Payroll).
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.Presentation.API.PresentationEntities.Payroll
{
    /// <summary>An entitlement of an employee for the current payroll year: the balance entered, and whether it carries over.</summary>
    public interface IEntitlementsPayrollCategorySummary : IEntity
    {
        bool? EndYearCarryOverEntitlement { get; set; }
        decimal BalanceAdjustment { get; set; }
    }
}
