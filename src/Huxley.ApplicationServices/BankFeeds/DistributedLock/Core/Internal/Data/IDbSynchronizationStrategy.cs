/*
 * Acquires and releases a named resource on a database connection. The cookie from TryAcquire is
 * handed back to Release with the same connection and name.
 */
namespace VALNEVIK.Huxley.ApplicationServices.BankFeeds.DistributedLock.Core.Internal.Data
{
    public interface IDbSynchronizationStrategy<TLockCookie> where TLockCookie : class
    {
        bool IsUpgradeable { get; }

        TLockCookie TryAcquire(DatabaseConnection connection, string resourceName, TimeoutValue timeout);

        void Release(DatabaseConnection connection, string resourceName, TLockCookie lockCookie);
    }
}
