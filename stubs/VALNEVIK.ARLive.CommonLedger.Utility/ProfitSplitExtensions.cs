// Stand-in for the new stack's common ledger utilities (the assembly VALNEVIK.ARLive.CommonLedger.Utility, VALNEVIK.ARLive.CommonLedger):
// the profit split that the account container invokes by reflection. The new stack is not here: it applies no split and answers so.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.ProfitSplit;
using VALNEVIK.Huxley.BusinessLayer.Infrastructure;

namespace VALNEVIK.ARLive.CommonLedger
{
    public static class ProfitSplitExtensions
    {
        /// <summary>
        /// Splits the earnings of the company file's fiscal year among the equity accounts by its profit split, setting their current
        /// balances; whether it applied one. The stand-in applies none: the balances stay as they are and it answers false.
        /// </summary>
        public static bool ApplyProfitSplit<T>(this IList<T> accounts, ICompanyFile companyFile, decimal? earnings, DateTime? asOf, ProfitSplitOptions options)
            where T : IHaveProfitSplit
        {
            return false;
        }
    }
}
