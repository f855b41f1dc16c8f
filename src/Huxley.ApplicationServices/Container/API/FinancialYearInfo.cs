using System;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>
    /// A financial year as the rollback screen shows it; kept in serialised form with the rollback container.
    /// </summary>
    [Serializable]
    public class FinancialYearInfo
    {
    }
}
