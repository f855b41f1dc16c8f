// Stand-in for the product's API model (VALNEVIK.Huxley.API.AuditHistory): the audit history of changes an import reports.
using System.Collections.Generic;

namespace VALNEVIK.Huxley.API.AuditHistory
{
    public interface IAuditHistoryDetails
    {
    }

    /// <summary>Takes the audit history of the changes a service makes.</summary>
    public interface IAuditHistoryNotifier
    {
    }

    /// <summary>Keeps the audit history of the changes made through it and sends it to the audit queue when told.</summary>
    public interface ICachedAuditHistoryNotifier : IAuditHistoryNotifier
    {
        List<IAuditHistoryDetails> AuditHistoryChangesCache { get; }
        void SendCachedAuditHistoryNotification();
    }

    /// <summary>A service that reports the audit history of its changes to the notifier it is handed.</summary>
    public interface IAuditableService
    {
        void InjectAuditHistoryNotifier(IAuditHistoryNotifier auditHistoryNotifier);
    }
}
