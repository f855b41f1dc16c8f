using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.ApplicationServices.Notification
{
    /// <summary>Sends notification emails within the company file's email limit.</summary>
    public interface INotificationContainerService : IService
    {
        INotificationContainerResult SendNotification(INotificationContainer container);

        IFileUploadCredentialResult GetFileUploadCredential();
    }
}
