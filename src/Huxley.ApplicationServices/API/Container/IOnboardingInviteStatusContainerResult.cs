/*
 * Flare onboarding invite state: which invitation flow applies, where the invite stands, and
 * whether the lookup succeeded.
 */
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface IOnboardingInviteStatusContainerResult
    {
        FlareOnboardingInvitationFlowType InviteStatusType { get; set; }

        FlareOnboardingInviteStatus InviteStatus { get; set; }

        bool Success { get; set; }
    }
}
