/*
 * Checks the company's email limits before sending a batch of notifications, then runs the send on
 * a new stack. SendNotification counts the recipients for each resource type and gathers the
 * distinct subjects and bodies. It passes these to IEmailLimitService.CanSendEmail and returns a
 * failed result with the limit's validation result if sending is refused. Otherwise the container
 * goes through ObjectCloner and is sent by the InvokeSendNotification operation.
 * GetFileUploadCredential only forwards to its own new-stack operation.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.ApplicationServices.Notification;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.EmailLimit;
using VALNEVIK.Huxley.API.Entities.Notification;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Entities.Notification;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Utilities;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.ARLiveBridge;

namespace VALNEVIK.Huxley.ApplicationServices.Notification
{
    [RegisterProfiledType(typeof(INotificationContainerService))]
    [EndpointContract(typeof(INotificationContainerService))]
    public class NotificationContainerService : ApplicationServiceBase, INotificationContainerService
    {
        public NotificationContainerService(API.Core.ICompanyFile cf) : base(cf)
        {
        }

        public INotificationContainerResult SendNotification(INotificationContainer container)
        {
            var emailLimitService = CompanyFile.Application.CreateService<IEmailLimitService>(CompanyFile);

            // For example, two type-A details with 2 To plus 1 Cc, and 1 To, give A:4.
            var numberOfRecipientsPerResourceType = container.NotificationDetails.GroupBy(x => x.ResourceType)
                .ToDictionary(x => x.Key, x => CalculateNumberOfRecipients(x.ToList()));

            // A detail with no EmailMessage adds null, which Distinct keeps as one entry; the same
            // applies to the bodies below.
            var subjectTexts = container.NotificationDetails
                .Select(x => x.EmailMessage?.Subject)
                .Distinct()
                .ToList();

            var bodyTexts = container.NotificationDetails
                .Select(x => x.EmailMessage?.MessageBody)
                .Distinct()
                .ToList();

            var (canSendEmail, validationResult) = emailLimitService.CanSendEmail(numberOfRecipientsPerResourceType, subjectTexts, bodyTexts);

            if (!canSendEmail)
            {
                // A refusal with no validation result returns an empty array, so ValidationResults
                // is never null here.
                return new NotificationContainerResult
                {
                    WasSent = false,
                    ValidationResults = validationResult != null ? new[] { validationResult } : new IValidationResult[0]
                };
            }

            // The object passed to the new stack is the one returned by ObjectCloner.CloneObject,
            // not the caller's container.
            var clonedContainer = (INotificationContainer)ObjectCloner.CloneObject(container);

            return RunNewStack.Execute<NotificationContainerResult>("InvokeSendNotification", CompanyFile, clonedContainer, false);
        }

        /// <summary>
        /// Counts only non-blank addresses in the To and Cc lists. A missing message or list counts
        /// as 0, and a repeated address is counted each time it appears.
        /// </summary>
        private static int CalculateNumberOfRecipients(IEnumerable<INotificationDetails> notificationDetails)
        {
            return notificationDetails.Sum(x => (x.EmailMessage?.To?.Count(y => !string.IsNullOrWhiteSpace(y.ToEmail)) ?? 0)
                                                + (x.EmailMessage?.CcToEmail?.Count(y => !string.IsNullOrWhiteSpace(y.ToEmail)) ?? 0));
        }

        public IFileUploadCredentialResult GetFileUploadCredential()
        {
            return RunNewStack.Execute<IFileUploadCredentialResult>("InvokeGetFileUploadCredential", CompanyFile);
        }
    }
}
