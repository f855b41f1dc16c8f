using System.Collections.Generic;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent
{
    /// <summary>The subject and body of the emails the company sends with a record, their variables filled from the record.</summary>
    public interface ICustomEmailContentService : IService
    {
        IEnumerable<IEmailVariable> GetVariables(EmailType emailType);

        ICustomEmailContent GetCustomEmailContent(EmailType emailType, int id);

        ICustomEmailContent GetCustomEmailContent(EmailType emailType, int id, object customData);
    }
}
