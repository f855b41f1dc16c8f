// Stand-in for the service layer's journal services (VALNEVIK.Huxley.Services.API.Journal).
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;

namespace VALNEVIK.Huxley.Services.API.Journal
{
    public interface ISAPIJournalService : IJournalService
    {
        IEnumerable<IJournalTransaction> GetTransactionsByEvent(IDataSession session, int eventId);
        void Reconcile(IList<IJournalTransactionLineSummary> lines, DateTime statementDate);
        void ReconcileEmptyAccount(int accountId, DateTime statementDate);
        void UndoReconciliation(int accountId, DateTime statementDate);
    }

    /// <summary>A journal line to reconcile, by its transaction and line.</summary>
    public interface IJournalTransactionLineSummary
    {
        int JournalTransactionId { get; }
        int JournalLineId { get; }
    }

    public class JournalTransactionLineSummary : IJournalTransactionLineSummary
    {
        public JournalTransactionLineSummary(int journalTransactionId, int journalLineId)
        {
            JournalTransactionId = journalTransactionId;
            JournalLineId = journalLineId;
        }

        public int JournalTransactionId { get; private set; }
        public int JournalLineId { get; private set; }
    }
}
