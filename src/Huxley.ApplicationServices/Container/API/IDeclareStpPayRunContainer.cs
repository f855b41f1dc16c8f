/*
 * Carries a pay run Guid, an auth token, a declarer name and a user role, all settable.
 */
using System;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IDeclareStpPayRunContainer
    {
        Guid PayrunId { get; set; }
        string AuthToken { get; set; }
        string DeclarerName { get; set; }
        string UserRole { get; set; }
    }
}
