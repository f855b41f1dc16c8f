/*
 * Result of an employee onboarding invite, holding a profile id string and a nullable instance id.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    public class OnboardingEmployeeInviteContainerResult : IOnboardingEmployeeInviteContainerResult
    {
        public string ProfileId { get; set; }

        public int? InstanceId { get; set; }
    }
}
