/*
 * Holds a serializable email subject and body pair behind the ICustomEmailContent interface.
 */
using System;
using VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent;

namespace VALNEVIK.Huxley.ApplicationServices.CustomEmailContent;

[Serializable]
public class CustomEmailContent : ICustomEmailContent
{
    public string Subject { get; set; }
    public string Body { get; set; }
}
