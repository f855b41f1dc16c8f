// Stand-in for the product's API model (VALNEVIK.Huxley.API.Entities.Notification): the email a notification sends.
using System.Collections.Generic;

namespace VALNEVIK.Huxley.API.Entities.Notification
{
    /// <summary>The kind of record a notification is about (the email limit counts recipients per kind).</summary>
    public enum NotificationResourceType
    {
        Invoice,
        Quote,
        Statement
    }

    public interface IEmailMessage
    {
        string Subject { get; set; }
        string MessageBody { get; set; }
        IList<IEmailRecipient> To { get; set; }
        IList<IEmailRecipient> CcToEmail { get; set; }
    }

    public interface IEmailRecipient
    {
        string ToEmail { get; set; }
    }
}
