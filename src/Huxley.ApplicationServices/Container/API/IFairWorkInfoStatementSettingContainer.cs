/*
 * Carries the statement opt-in and invite-only onboarding flags, plus user token and id.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IFairWorkInfoStatementSettingContainer
    {
        bool IsFwisOptedIn { get; set; }
        string UserToken { get; set; }
        string UserId { get; set; }
        bool IsInviteOnlyOnboardingEnabled { get; set; }
    }
}
