/*
 * A disposable held handle that can be raised to a write lock; the try form defaults to a zero
 * timeout.
 */
using System;

namespace VALNEVIK.Huxley.ApplicationServices.BankFeeds.DistributedLock.Core
{
    public interface IDistributedLockUpgradeableHandle : IDistributedSynchronizationHandle, IDisposable
    {
        bool TryUpgradeToWriteLock(TimeSpan timeout = default(TimeSpan));

        void UpgradeToWriteLock(TimeSpan? timeout = default(TimeSpan?));
    }
}
