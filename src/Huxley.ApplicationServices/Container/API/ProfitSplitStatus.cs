namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>
    /// How an account takes part in the profit split of the current financial year.
    /// </summary>
    public enum ProfitSplitStatus
    {
        IsNotAllocated,
        IsCurrentEarnings,
        IsRetainedEarnings,
        HasNotSnapshotted,
        HasNotSnapshottedRetainedEarnings
    }
}
