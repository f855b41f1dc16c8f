/*
 * Invite result: a profile id string and an instance id that may be null.
 */
namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface IOnboardingEmployeeInviteContainerResult
    {
        string ProfileId { get; set; }

        int? InstanceId { get; set; }
    }
}
