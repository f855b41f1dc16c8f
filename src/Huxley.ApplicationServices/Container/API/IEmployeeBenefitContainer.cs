/*
 * Carries only the user token and id, as passed to the benefits signed-up status lookup.
 */
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IEmployeeBenefitContainer : IObjectContainer
    {
        string UserToken { get; set; }
        string UserId { get; set; }
    }
}
