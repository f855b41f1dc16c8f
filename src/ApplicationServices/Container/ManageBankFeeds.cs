/*
 * Serializable data holder that carries a set of bank feed accounts through the
 * IManageBankFeedsContainer interface, with no logic of its own.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    using Huxley.API.BankFeeds;

    #region Containers

    [Serializable]
    public class ManageBankFeedsContainer : IManageBankFeedsContainer
    {
        public IEnumerable<IBankFeedAccount> BankFeedAccounts { get; set; }
    }

    #endregion
}
