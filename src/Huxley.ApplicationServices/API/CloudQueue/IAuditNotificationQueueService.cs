using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.ApplicationServices.CloudQueue
{
    /// <summary>Puts audit notifications (what changed in the company file) on the online audit queue.</summary>
    public interface IAuditNotificationQueueService : IService
    {
        void EnqueueMessage(string message);
    }
}
