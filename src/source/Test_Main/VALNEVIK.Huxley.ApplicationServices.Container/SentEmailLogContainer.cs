/*
 * Serialisable holder of a UTC from and to time pair plus a user name, with no logic or range
 * checking.
 */
using System;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class SentEmailLogContainer : ISentEmailLogContainer
    {
        public DateTime FromUtcDateTime { get; set; }

        public DateTime ToUtcDateTime { get; set; }

        public string UserName { get; set; }
    }
}
