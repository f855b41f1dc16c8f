// Stand-in for the business layer's audit history (VALNEVIK.Huxley.BusinessLayer.Utilities.AuditHistory): the factory of the audit notification queue and the notifier that sends the cached history to it.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ApplicationServices.CloudQueue;
using VALNEVIK.Huxley.API.AuditHistory;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Utilities.AzureQueue;

namespace VALNEVIK.Huxley.BusinessLayer.Utilities.AuditHistory
{
    public interface IAuditNotificationQueueProviderFactory
    {
        ICloudQueueProvider CreateServiceBusQueueProvider(string queueName, string connectionString);
    }

    public class AuditNotificationQueueProviderFactory : IAuditNotificationQueueProviderFactory
    {
        public ICloudQueueProvider CreateServiceBusQueueProvider(string queueName, string connectionString)
        {
            return new ServiceBusQueueProvider(queueName, connectionString);
        }
    }

    /// <summary>
    /// Caches the audit history messages of the changes made through the services it is handed to, and sends them to the audit
    /// notification queue when told; the business services that would write to it are not here, so it sends what it was given.
    /// </summary>
    public class CachedAuditHistoryNotifier : ICachedAuditHistoryNotifier
    {
        private readonly List<string> _messages = new List<string>();
        private readonly IAuditNotificationQueueService _queue;

        public CachedAuditHistoryNotifier(ICompanyFile companyFile, IAuditNotificationQueueService queue)
        {
            _queue = queue;
        }

        public List<IAuditHistoryDetails> AuditHistoryChangesCache { get; } = new List<IAuditHistoryDetails>();

        public void Cache(string message)
        {
            _messages.Add(message);
        }

        public void SendCachedAuditHistoryNotification()
        {
            foreach (var message in _messages)
            {
                _queue?.EnqueueMessage(message);
            }
            _messages.Clear();
        }
    }
}
