using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>The account being reconciled, its reconciled total and balance, and its unreconciled journal lines up to the statement date.</summary>
    public interface IReconcileAccountsContainer : IObjectContainer
    {
        IAccount Account { get; }
        decimal ReconcileTotal { get; }
        IAccountBalance AccountBalance { get; set; }
        DateTime? BankStatementDate { get; set; }
        bool IsDeltaListRefresh { get; set; }
        IList<IReconcileTransactionJournalLineSummary> ReconcileAccountSummaryList { get; set; }
    }
}
