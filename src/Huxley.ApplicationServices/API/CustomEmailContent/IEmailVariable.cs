using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent
{
    /// <summary>A variable an email's subject or body may hold ({{code}}), and the kinds of email it applies to.</summary>
    public interface IEmailVariable
    {
        EmailType EMailType { get; set; }

        string Name { get; set; }

        string Code { get; set; }
    }
}
