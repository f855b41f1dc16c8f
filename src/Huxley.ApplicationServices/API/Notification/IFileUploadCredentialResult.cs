namespace VALNEVIK.Huxley.API.ApplicationServices.Notification
{
    /// <summary>Where and with what the client may upload a notification's attachment.</summary>
    public interface IFileUploadCredentialResult
    {
    }
}
