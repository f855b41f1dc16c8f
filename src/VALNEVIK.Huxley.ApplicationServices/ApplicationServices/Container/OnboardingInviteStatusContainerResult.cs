/*
 * Reports an onboarding invite's status and its invitation flow type, with a success flag for the
 * call.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    public class OnboardingInviteStatusContainerResult : IOnboardingInviteStatusContainerResult
    {
        public FlareOnboardingInvitationFlowType InviteStatusType { get; set; }
        public FlareOnboardingInviteStatus InviteStatus { get; set; }

        public bool Success { get; set; }
    }
}
