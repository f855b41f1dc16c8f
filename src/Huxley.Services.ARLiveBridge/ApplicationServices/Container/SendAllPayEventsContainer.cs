/*
 * Carries the authentication token, the user name and an optional user id needed to send all pay
 * events in one request.
 */
using System;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    public class SendAllPayEventsContainer : API.ISendAllPayEventsContainer
    {
        public string AuthToken { get; set; }
        public string Username { get; set; }
        public Guid? UserId { get; set; }
    }
}
