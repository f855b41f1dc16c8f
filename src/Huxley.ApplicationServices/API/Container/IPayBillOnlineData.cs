namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    /// <summary>Where and how a bill received from an in-tray document can be paid online.</summary>
    public interface IPayBillOnlineData
    {
        string Label { get; set; }
        string Url { get; set; }
        string MessageContent { get; set; }
        string MessageTitle { get; set; }
    }
}
