/*
 * Identifies an invite by profile and instance id, with user token and id, for cancellation.
 */
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IEmployeeSelfOnboardedInviteContainer : IObjectContainer
    {
        string UserToken { get; set; }
        string UserId { get; set; }
        string ProfileId { get; set; }
        int InstanceId { get; set; }
    }
}
