/*
 * Re-declares both acquire methods with new so they return the concrete THandle instead of the
 * base handle interface.
 */
using System;

namespace VALNEVIK.Huxley.ApplicationServices.BankFeeds.DistributedLock.Core.Internal
{
    public interface IInternalDistributedLock<THandle> : IDistributedLock
        where THandle : class, IDistributedSynchronizationHandle
    {
        new THandle TryAcquire(TimeSpan timeout = default(TimeSpan));

        new THandle Acquire(TimeSpan? timeout = default(TimeSpan?));
    }
}
