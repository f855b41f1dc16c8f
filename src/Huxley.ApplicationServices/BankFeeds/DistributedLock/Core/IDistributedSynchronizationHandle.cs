using System;

namespace VALNEVIK.Huxley.ApplicationServices.BankFeeds.DistributedLock.Core
{
    /// <summary>A held lock: disposing it releases the lock.</summary>
    public interface IDistributedSynchronizationHandle : IDisposable
    {
    }
}
