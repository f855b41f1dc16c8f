using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>The opening balances the easy setup assistant sets, by account id.</summary>
    public interface IESAAccountsContainer : IObjectContainer
    {
        Dictionary<int, decimal> AccountBalance { get; set; }
    }
}
