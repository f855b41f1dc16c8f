/*
 * Serializable holder for one account reconciliation: the account, its balance, the bank statement
 * date, the reconcile total, a delta-refresh flag and a list of journal line summaries.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Core;
using System.ComponentModel;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class ReconcileAccountsContainer : IReconcileAccountsContainer
    {
        /// <summary>
        /// Only code in this assembly can set this property, as with ReconcileTotal. The other four
        /// properties have public setters.
        /// </summary>
        public IAccount Account { get; internal set; }

        public decimal ReconcileTotal { get; internal set; }

        public IAccountBalance AccountBalance { get; set; }

        public DateTime? BankStatementDate { get; set; }

        public bool IsDeltaListRefresh { get; set; }

        public IList<IReconcileTransactionJournalLineSummary> ReconcileAccountSummaryList { get; set; }
    }
}
