/*
 * Carries opening-balance data: accounts and their balances, tagged with the fixed event type
 * "OpeningBalance", plus a flag for whether conversion starts in the first month of the financial
 * year.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class BalancesAccountContainer : IBalancesAccountContainer
    {
        public List<IAccount> Accounts { get; set; }
        public List<IAccountBalance> AccountBalances { get; set; }
        public Boolean IsConversionMonthTheStartMonthOfFinancialYear { get; set; }
        public String CompanyFileEventType { get { return "OpeningBalance"; } }
        /// <summary>
        /// Evaluated lazily on each read, and throws if AccountBalances is null.
        /// </summary>
        public IEnumerable<Int32> AccountIdList { get { return AccountBalances.Select(account => account.AccountId); } }
    }
}
