// Stand-in for the service layer's journal services (VALNEVIK.Huxley.Services.API.Journal).
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;

namespace VALNEVIK.Huxley.Services.API.Journal
{
    public interface ISAPIJournalService : IJournalService
    {
        IEnumerable<IJournalTransaction> GetTransactionsByEvent(IDataSession session, int eventId);
        IEnumerable<IJournalTransaction> GetTransactionsByEvent(int eventId);
        void UpdateJournalLinesClearStatus(IEnumerable<IJournalTransaction> transactions);
    }
}
