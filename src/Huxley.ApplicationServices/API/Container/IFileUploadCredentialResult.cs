/*
 * Result type with no members, returned by the notification service's file upload credential call.
 */
namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface IFileUploadCredentialResult
    {
    }
}
