/*
 * Serializable holder for the list of notification details that NotificationContainerService
 * checks and sends as one batch.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ApplicationServices.Notification;

namespace VALNEVIK.Huxley.ApplicationServices.Notification
{
    [Serializable]
    public class NotificationContainer : INotificationContainer
    {
        public IList<INotificationDetails> NotificationDetails { get; set; }
    }
}
