/*
 * Statement setting result: FWIS opt-in, invite-only onboarding, and whether the call succeeded.
 */
namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface IFairWorkInformationStatementSettingResult
    {
        bool IsFwisOptedIn { get; set; }
        bool IsInviteOnlyOnboardingEnabled { get; set; }
        bool Success { get; set; }
    }
}
