/*
 * Pairs an email message with its ContentDelivery value, outside the IObjectContainer family.
 */
using VALNEVIK.Huxley.API.Entities.SendEmail;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IEmailContainer
    {
        IEmailMessage EmailMessage { get; set; }
        ContentDelivery ContentDelivery { get; set; }
    }
}
