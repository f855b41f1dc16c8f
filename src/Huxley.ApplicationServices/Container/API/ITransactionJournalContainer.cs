using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>The transaction journal screen: the debits and credits found for an account.</summary>
    public interface ITransactionJournalContainer : IObjectContainer
    {
        IList<IFindTransactionDebitCredit> JournalTransactionList { get; }
    }
}
