/*
 * Carries the auth token, user name and optional user id for sending all pay events.
 */
using System;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISendAllPayEventsContainer
    {
        string AuthToken { get; set; }
        string Username { get; set; }
        Guid? UserId { get; set; }
    }
}
