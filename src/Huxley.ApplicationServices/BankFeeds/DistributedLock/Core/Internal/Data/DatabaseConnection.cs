namespace VALNEVIK.Huxley.ApplicationServices.BankFeeds.DistributedLock.Core.Internal.Data
{
    /// <summary>The connection to the company file's database that a lock strategy takes its lock on.</summary>
    public abstract class DatabaseConnection
    {
    }
}
