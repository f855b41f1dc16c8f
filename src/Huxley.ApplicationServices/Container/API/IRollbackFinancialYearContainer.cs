/*
 * Holds the current and previous financial year information used for a rollback.
 */
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IRollbackFinancialYearContainer : IObjectContainer
    {
        FinancialYearInfo CurrentYear { get; set; }
        FinancialYearInfo PreviousYear { get; set; }
    }
}
