/*
 * Outcome of sending notifications: a sent flag plus any validation results returned with it.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.API.ApplicationServices.Notification
{
    public interface INotificationContainerResult
    {
        bool WasSent { get; set; }

        IEnumerable<IValidationResult> ValidationResults { get; set; }
    }
}
