using VALNEVIK.Huxley.API.Entities.Notification;

namespace VALNEVIK.Huxley.API.ApplicationServices.Notification
{
    /// <summary>One notification: the kind of resource it is about and the email that tells of it.</summary>
    public interface INotificationDetails
    {
        NotificationResourceType ResourceType { get; set; }

        IEmailMessage EmailMessage { get; set; }
    }
}
