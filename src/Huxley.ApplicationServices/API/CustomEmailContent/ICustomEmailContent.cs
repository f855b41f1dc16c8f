namespace VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent
{
    /// <summary>
    /// The subject and message a user wrote for the email of one event.
    /// </summary>
    public interface ICustomEmailContent
    {
    }
}
