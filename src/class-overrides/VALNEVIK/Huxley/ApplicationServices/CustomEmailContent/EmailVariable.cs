using System;
using VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.ApplicationServices.CustomEmailContent;

/// <summary>
/// plain c# object for communicate with email variable service
/// </summary>
[Serializable]
public class EmailVariable : IEmailVariable, ICloneable
{
    public EmailType EMailType { get; set; }

    /// <summary>
    /// variable name to be displayed in email body
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// variable code to replace variable with value
    /// </summary>
    public string Code { get; set; }
    
    /// <summary>
    /// Copies each property; the strings are immutable, so changing the clone's properties never
    /// affects this instance.
    /// </summary>
    public object Clone()
    {
        return new EmailVariable
        {
            EMailType = EMailType,
            Name = Name,
            Code = Code
        };
    }
}
