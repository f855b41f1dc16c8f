/*
 * Acquires a database lock through a pluggable strategy, optionally tied to an existing handle;
 * the cookie must be a reference type.
 */
namespace VALNEVIK.Huxley.ApplicationServices.BankFeeds.DistributedLock.Core.Internal.Data
{
    public interface IDbDistributedLock
    {
        IDistributedSynchronizationHandle TryAcquire<TLockCookie>(TimeoutValue timeout, IDbSynchronizationStrategy<TLockCookie> strategy, IDistributedSynchronizationHandle contextHandle) where TLockCookie : class;
    }
}
