using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.ApplicationServices.Notification
{
    /// <summary>The notifications (emails) to send, one per resource.</summary>
    public interface INotificationContainer : IObjectContainer
    {
        IList<INotificationDetails> NotificationDetails { get; set; }
    }
}
