/*
 * Reports with one flag whether cancelling an employee self-onboarding invite succeeded.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    public class EmployeeSelfOnboardingCancelInviteContainerResult : IEmployeeSelfOnboardingCancelInviteResult
    {
        public bool Success { get; set; }
    }
}
