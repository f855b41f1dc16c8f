/*
 * Holds the transaction journal screen's result: the debit and credit lines found by
 * TransactionJournalContainerService, and only code in the same assembly can replace the list.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// The container object for the Transaction Journal screen
    /// </summary>
    [Serializable]
    public class TransactionJournalContainer : ITransactionJournalContainer
    {
        public IList<IFindTransactionDebitCredit> JournalTransactionList { get; internal set; }
    }
}
