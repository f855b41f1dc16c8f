/*
 * Sent email log query: a window given in UTC times and a user name, read by
 * ISentEmailLogContainerService.
 */
using System;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface ISentEmailLogContainer : IObjectContainer
    {
        DateTime FromUtcDateTime { get; set; }
        DateTime ToUtcDateTime { get; set; }
        string UserName { get; set; }
    }
}
