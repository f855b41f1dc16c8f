// Stand-in for the product's API model (VALNEVIK.Huxley.API.EmailLimit): the limit on the emails a company file may send.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.Notification;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.EmailLimit
{
    public interface IEmailLimitService : IService
    {
        (bool, IValidationResult) CanSendEmail(IDictionary<NotificationResourceType, int> numberOfRecipientsPerResourceType, IList<string> subjectTexts, IList<string> bodyTexts);
    }
}
