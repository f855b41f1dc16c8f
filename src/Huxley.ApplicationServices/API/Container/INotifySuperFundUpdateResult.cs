namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    /// <summary>Whether the onboarding and benefits service took the company's new default superannuation fund.</summary>
    public interface INotifySuperFundUpdateResult
    {
        bool Success { get; set; }
    }
}
