/*
 * Carries an onboarding benefits status together with a success flag and an error message.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    public class OnboardingBenefitsStatusResult : IOnboardingBenefitsStatusResult
    {
        public FlareOnboardingBenefitsStatus BenefitStatus { get; set; }

        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }
}
