/*
 * Combines typed read and write handles with a typed upgradeable read handle. Both upgradeable
 * acquire methods are hidden with new.
 */
using System;

namespace VALNEVIK.Huxley.ApplicationServices.BankFeeds.DistributedLock.Core.Internal
{
    /// <summary>
    /// TUpgradeableHandle must implement the upgradeable handle, so upgrade methods are available
    /// on it.
    /// </summary>
    public interface IInternalDistributedUpgradeableReaderWriterLock<THandle, TUpgradeableHandle> : IDistributedUpgradeableReaderWriterLock, IDistributedReaderWriterLock, IInternalDistributedReaderWriterLock<THandle>
        where THandle : class, IDistributedSynchronizationHandle
        where TUpgradeableHandle : class, IDistributedLockUpgradeableHandle
    {
        new TUpgradeableHandle TryAcquireUpgradeableReadLock(TimeSpan timeout = default(TimeSpan));

        new TUpgradeableHandle AcquireUpgradeableReadLock(TimeSpan? timeout = default(TimeSpan?));
    }
}
