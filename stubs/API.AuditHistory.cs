// Stand-in for the product's API model (VALNEVIK.Huxley.API.AuditHistory): the audit history of changes an import reports.
namespace VALNEVIK.Huxley.API.AuditHistory
{
    public interface IAuditHistoryDetails
    {
    }

    /// <summary>Keeps the audit history of the changes made through it and sends it to the audit queue when told.</summary>
    public interface ICachedAuditHistoryNotifier
    {
        void SendCachedAuditHistoryNotification();
    }
}
