// Stand-in for the product's API model (VALNEVIK.Huxley.API.Entities.SendEmail): the e-mail message a container hands on to the product's e-mail service.
namespace VALNEVIK.Huxley.API.Entities.SendEmail
{
    public interface IEmailMessage
    {
    }

    public enum ContentDelivery
    {
    }
}
