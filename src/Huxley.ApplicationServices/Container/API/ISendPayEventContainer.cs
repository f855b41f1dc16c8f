/*
 * Carries the payment date, the payrun id, and the user's auth token, name and optional id for
 * sending one pay event.
 */
using System;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISendPayEventContainer
    {
        DateTime PaymentDate { get; set; }
        string AuthToken { get; set; }
        string Username { get; set; }
        Guid? UserId { get; set; }
        Guid PayrunId { get; set; }
    }
}
