/*
 * Outcome of cancelling an employee self-onboarding invite, reduced to one success flag.
 */
namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface IEmployeeSelfOnboardingCancelInviteResult
    {
        bool Success { get; set; }
    }
}
