/*
 * Re-declares every read and write acquire method with new so implementers return a concrete
 * THandle. Callers through this interface get the typed handle without casting.
 */
using System;

namespace VALNEVIK.Huxley.ApplicationServices.BankFeeds.DistributedLock.Core.Internal
{
    /// <summary>
    /// THandle must be a reference type implementing the synchronization handle interface.
    /// </summary>
    public interface IInternalDistributedReaderWriterLock<THandle> : IDistributedReaderWriterLock
        where THandle : class, IDistributedSynchronizationHandle
    {
        new THandle TryAcquireReadLock(TimeSpan timeout = default(TimeSpan));

        new THandle AcquireReadLock(TimeSpan? timeout = default(TimeSpan?));

        new THandle TryAcquireWriteLock(TimeSpan timeout = default(TimeSpan));

        new THandle AcquireWriteLock(TimeSpan? timeout = default(TimeSpan?));
    }
}
