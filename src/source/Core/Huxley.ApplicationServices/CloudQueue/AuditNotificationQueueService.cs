/*
 * Sends text messages to a cloud queue used for audit notifications. The constructor reads a
 * connection string and queue name from the company file's application configuration and asks a
 * provider factory for a Service Bus queue provider. That provider is kept for the life of the
 * instance, and EnqueueMessage passes each message straight to it. The one-argument constructor
 * uses the default factory, and the two-argument one lets a caller supply a different factory.
 */
using System.ServiceModel;
using VALNEVIK.Huxley.API.ApplicationServices.CloudQueue;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Utilities.AuditHistory;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Utilities.AzureQueue;

namespace VALNEVIK.Huxley.ApplicationServices.CloudQueue
{
    [RegisterProfiledType(typeof(IAuditNotificationQueueService), ProductCode.StandardAccounting, ComplianceRegion.AU)]
    [EndpointContract(typeof(IAuditNotificationQueueService))]
    public class AuditNotificationQueueService : ApplicationServiceBase, IAuditNotificationQueueService
    {
        private string _storageConnectionString
        {
            get;
            set;
        }

        private string _queueName
        {
            get;
            set;
        }

        private ICloudQueueProvider _cloudQueueProvider;

        private IAuditNotificationQueueProviderFactory _queueProviderFactory;

        public AuditNotificationQueueService(ICompanyFile cf)
            : this(cf, new AuditNotificationQueueProviderFactory())
        {
        }

        public AuditNotificationQueueService(ICompanyFile cf, IAuditNotificationQueueProviderFactory queueProviderFactory)
            : base(cf)
        {
            _queueProviderFactory = queueProviderFactory;
            // This call must come after the factory is assigned, because it uses the factory to
            // build the provider.
            InitCloudQueueProvider();
        }

        private void InitCloudQueueProvider()
        {
            _storageConnectionString = CompanyFile.Application.ConfigurationSettings.AuditNotificationServiceBusQueueConnectionString;
            _queueName = CompanyFile.Application.ConfigurationSettings.AuditNotificationServiceBusQueueName;
            // The settings are read only once, here, so configuration changes made after
            // construction do not reach this instance.
            _cloudQueueProvider = _queueProviderFactory.CreateServiceBusQueueProvider(_queueName, _storageConnectionString);
        }

        public void EnqueueMessage(string message)
        {
            // The message is not checked here, so any handling of null or empty text is left to
            // the provider.
            _cloudQueueProvider.EnqueueMessage(message);
        }
    }
}
