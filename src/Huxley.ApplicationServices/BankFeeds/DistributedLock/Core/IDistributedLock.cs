/*
 * Describes a named lock. TryAcquire defaults to a zero timeout, and Acquire defaults to a null
 * timeout whose meaning is left to implementations.
 */
using System;
using VALNEVIK.Huxley.ApplicationServices.BankFeeds.DistributedLock.Core.Internal;

namespace VALNEVIK.Huxley.ApplicationServices.BankFeeds.DistributedLock.Core
{
    public interface IDistributedLock
    {
        string Name { get; }

        IDistributedSynchronizationHandle TryAcquire(TimeSpan timeout = default(TimeSpan));

        IDistributedSynchronizationHandle Acquire(TimeSpan? timeout = default(TimeSpan?));
    }
}
