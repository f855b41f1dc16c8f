// Stand-in for the business layer's audit history (VALNEVIK.Huxley.BusinessLayer.Utilities.AuditHistory): the factory of the audit notification queue.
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
}
