using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent
{
    public interface ICustomEmailContentService : IService
    {
        ICustomEmailContent GetCustomEmailContent(EmailType emailType, int eventId);
    }
}
