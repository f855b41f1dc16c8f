// Stand-in for the product's cloud queue utility and the service bus it talks to (VALNEVIK.Huxley.Utilities.AzureQueue): a small working
// replacement of the queues, kept in memory in this process and named by connection string and queue name; ReceiveMessage takes the oldest message off.
using System.Collections.Concurrent;

namespace VALNEVIK.Huxley.Utilities.AzureQueue
{
    public interface ICloudQueueProvider
    {
        void EnqueueMessage(string message);
        string ReceiveMessage();
    }

    public class ServiceBusQueueProvider : ICloudQueueProvider
    {
        private static readonly ConcurrentDictionary<string, ConcurrentQueue<string>> Queues = new ConcurrentDictionary<string, ConcurrentQueue<string>>();

        private readonly ConcurrentQueue<string> _queue;

        public ServiceBusQueueProvider(string queueName, string connectionString)
        {
            _queue = Queues.GetOrAdd(connectionString + "|" + queueName, _ => new ConcurrentQueue<string>());
        }

        public void EnqueueMessage(string message)
        {
            _queue.Enqueue(message);
        }

        public string ReceiveMessage()
        {
            string message;
            return _queue.TryDequeue(out message) ? message : null;
        }
    }
}
