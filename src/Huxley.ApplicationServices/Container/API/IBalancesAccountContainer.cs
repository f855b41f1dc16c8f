/*
 * Holds accounts and their balances, whether the conversion month starts the financial year, and
 * get-only account ids and a company file event type.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IBalancesAccountContainer : IObjectContainer
    {
        List<IAccount> Accounts { get; set; }
        List<IAccountBalance> AccountBalances { get; set; }
        bool IsConversionMonthTheStartMonthOfFinancialYear { get; set; }
        string CompanyFileEventType { get; }
        IEnumerable<int> AccountIdList { get; }
    }
}
