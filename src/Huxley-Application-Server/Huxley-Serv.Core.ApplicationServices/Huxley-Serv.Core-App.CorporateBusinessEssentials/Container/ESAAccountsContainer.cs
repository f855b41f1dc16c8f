/*
 * Serializable map from account id to decimal opening balance, read by ESAAccountsContainerService
 * when it writes opening balances.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container 
{
    [Serializable]
    public class ESAAccountsContainer : IESAAccountsContainer
    {
        public Dictionary<int, decimal> AccountBalance { get; set; }

    }
}
