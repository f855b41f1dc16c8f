/*
 * Subject and body of a custom email, as ICustomEmailContentService returns them.
 */
namespace VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent
{
    public interface ICustomEmailContent
    {
        string Subject { get; set; }

        string Body { get; set; }
    }
}
