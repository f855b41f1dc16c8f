/*
 * Serializable outcome of a send attempt, holding whether the notifications went out and any
 * validation results that explain a refusal.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ApplicationServices.Notification;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Notification
{
    [Serializable]
    public class NotificationContainerResult : INotificationContainerResult
    {
        public bool WasSent { get; set; }

        public IEnumerable<IValidationResult> ValidationResults { get; set; }
    }
}
