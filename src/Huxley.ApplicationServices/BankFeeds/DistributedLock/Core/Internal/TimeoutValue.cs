namespace VALNEVIK.Huxley.ApplicationServices.BankFeeds.DistributedLock.Core.Internal
{
    /// <summary>How long a database lock strategy may wait for its lock.</summary>
    public struct TimeoutValue
    {
    }
}
