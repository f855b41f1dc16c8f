/*
 * Describes a named reader-writer lock. Read and write acquisition each come as a try form and a
 * required form. The try form takes a TimeSpan, and the required form takes an optional one.
 */
using System;
using VALNEVIK.Huxley.ApplicationServices.BankFeeds.DistributedLock.Core.Internal;

namespace VALNEVIK.Huxley.ApplicationServices.BankFeeds.DistributedLock.Core
{
    public interface IDistributedReaderWriterLock
    {
        string Name { get; }

        /// <summary>
        /// default(TimeSpan) is TimeSpan.Zero; the required forms default instead to null.
        /// </summary>
        IDistributedSynchronizationHandle TryAcquireReadLock(TimeSpan timeout = default(TimeSpan));

        IDistributedSynchronizationHandle AcquireReadLock(TimeSpan? timeout = default(TimeSpan?));

        IDistributedSynchronizationHandle TryAcquireWriteLock(TimeSpan timeout = default(TimeSpan));

        IDistributedSynchronizationHandle AcquireWriteLock(TimeSpan? timeout = default(TimeSpan?));
    }
}
