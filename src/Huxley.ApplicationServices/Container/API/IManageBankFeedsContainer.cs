/*
 * Holds the bank feed accounts, which can only be replaced as a whole sequence.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IManageBankFeedsContainer : IObjectContainer
    {
        IEnumerable<IBankFeedAccount> BankFeedAccounts { get; set; }
    }
}
