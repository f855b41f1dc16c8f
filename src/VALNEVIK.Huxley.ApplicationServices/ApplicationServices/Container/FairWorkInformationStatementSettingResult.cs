/*
 * Fair Work statement settings result with a success flag; invite-only onboarding is true unless
 * explicitly set otherwise.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    public class FairWorkInformationStatementSettingResult : IFairWorkInformationStatementSettingResult
    {
        public bool IsFwisOptedIn { get; set; }

        public bool IsInviteOnlyOnboardingEnabled { get; set; } = true;

        public bool Success { get; set; }
    }
}
