/*
 * Creates a lock object for a name; acquiring it is a separate step.
 */
namespace VALNEVIK.Huxley.ApplicationServices.BankFeeds.DistributedLock.Core
{
    public interface IDistributedLockProvider
    {
        IDistributedLock CreateLock(string name);
    }
}
