/*
 * Adds an upgradeable read lock to the reader-writer lock; its handle type offers the later
 * upgrade to a write lock.
 */
using System;

namespace VALNEVIK.Huxley.ApplicationServices.BankFeeds.DistributedLock.Core
{
    public interface IDistributedUpgradeableReaderWriterLock : IDistributedReaderWriterLock
    {
        IDistributedLockUpgradeableHandle TryAcquireUpgradeableReadLock(TimeSpan timeout = default(TimeSpan));

        IDistributedLockUpgradeableHandle AcquireUpgradeableReadLock(TimeSpan? timeout = default(TimeSpan?));
    }
}
