/*
 * A serializable request for sending one pay event: the pay run id and payment date, plus the
 * authentication token, the user name and an optional user id.
 */
using System;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class SendPayEventContainer : API.ISendPayEventContainer
    {
        public DateTime PaymentDate { get; set; }
        public string AuthToken { get; set; }
        public string Username { get; set; }
        public Guid? UserId { get; set; }
        public Guid PayrunId { get; set; }
    }
}
