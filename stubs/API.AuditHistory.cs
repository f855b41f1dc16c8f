// Stand-in for the product's API model (VALNEVIK.Huxley.API.AuditHistory): the audit history of changes an import reports.
namespace VALNEVIK.Huxley.API.AuditHistory
{
    public interface IAuditHistoryDetails
    {
    }
}
