// Stand-in for the product's API model (VALNEVIK.Huxley.API.Entities.ProfitSplit).
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.Entities.ProfitSplit
{
    public enum ProfitSplitCompanyType
    {
        None,
        Default
    }

    /// <summary>How a financial year's earnings are split between the partners' or owners' equity accounts.</summary>
    public interface IProfitSplit : IAggregateRoot
    {
        int FiscalYear { get; set; }
        int LastFiscalMonth { get; set; }
        ProfitSplitCompanyType CompanyType { get; set; }
        IList<IProfitSplitAllocation> ProfitSplitAllocations { get; }
    }

    public interface IProfitSplitAllocation
    {
        int? CurrentEarningsAccountRecordId { get; set; }
        int RetainedEarningsAccountRecordId { get; set; }
    }

    public enum ProfitSplitOptions
    {
        None
    }
}
