namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>Which in-tray document the online payment details of a bill are asked for.</summary>
    public interface IPayBillOnlineDataContainer
    {
        string DocumentId { get; set; }
    }
}
