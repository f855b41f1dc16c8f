using System;
using System.Collections.Concurrent;
using System.Threading;
using VALNEVIK.Huxley.ApplicationServices.BankFeeds.DistributedLock.Core;
using VALNEVIK.Huxley.ApplicationServices.BankFeeds.DistributedLock.Core.Internal;

namespace VALNEVIK.Huxley.ApplicationServices.BankFeeds.DistributedLock.SqlServer
{
    /// <summary>
    /// An exclusive lock of the given name on the company file's database (its connection string), held until the handle is
    /// disposed, so that bank feed transactions are inserted, allocated and approved one caller at a time. The database of this
    /// build is the company file's store, held in this process, so the lock is held here, one for each name and connection string.
    /// </summary>
    public sealed class SqlDistributedLock : IDistributedLock
    {
        private static readonly ConcurrentDictionary<string, SemaphoreSlim> Locks = new ConcurrentDictionary<string, SemaphoreSlim>();

        private readonly SemaphoreSlim _semaphore;

        public SqlDistributedLock(string name, string connectionString)
        {
            Name = name;
            _semaphore = Locks.GetOrAdd(connectionString + "|" + name, key => new SemaphoreSlim(1, 1));
        }

        public string Name { get; private set; }

        /// <summary>The lock, or null where it was not free within the timeout.</summary>
        public IDistributedSynchronizationHandle TryAcquire(TimeSpan timeout = default(TimeSpan))
        {
            return _semaphore.Wait(timeout) ? new Handle(_semaphore) : null;
        }

        /// <summary>The lock, waiting for it at most the timeout (without one, until it is free).</summary>
        public IDistributedSynchronizationHandle Acquire(TimeSpan? timeout = default(TimeSpan?))
        {
            var handle = TryAcquire(timeout ?? Timeout.InfiniteTimeSpan);
            if (handle == null)
            {
                throw new TimeoutException(string.Format("The lock '{0}' was not acquired within {1}.", Name, timeout));
            }
            return handle;
        }

        private sealed class Handle : IDistributedSynchronizationHandle
        {
            private SemaphoreSlim _semaphore;

            public Handle(SemaphoreSlim semaphore)
            {
                _semaphore = semaphore;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref _semaphore, null)?.Release();
            }
        }
    }
}
