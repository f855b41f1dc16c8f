// Stand-in for the business layer's profit split service (VALNEVIK.Huxley.Services.Entities.ProfitSplitService): what the new stack answers.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.ProfitSplit;

namespace VALNEVIK.Huxley.Services.Entities.ProfitSplitService
{
    public class ProfitSplitGetReturn
    {
        public IProfitSplit ProfitSplit { get; set; }
        public IEnumerable<IProfitSplit> ProfitSplitList { get; set; }
    }

    public class ProfitSplitProcessReturn
    {
        public IProfitSplit ProfitSplit { get; set; }
        public IEnumerable<IValidationResult> ValidationResults { get; set; }
    }
}
