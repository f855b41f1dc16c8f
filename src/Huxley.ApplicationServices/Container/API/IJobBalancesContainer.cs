using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>A job's opening balances by account, with the new opening balance of each one changed.</summary>
    public interface IJobBalancesContainer : IObjectContainer
    {
        List<IJobBalance> JobBalanceList { get; set; }
        Dictionary<IJobBalance, decimal> JobBalancesUpdatedList { get; set; }
    }
}
