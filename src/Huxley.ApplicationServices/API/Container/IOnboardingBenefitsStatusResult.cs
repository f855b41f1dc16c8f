/*
 * Benefits status from Flare onboarding, with a success flag and an error message for a failed
 * call.
 */
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface IOnboardingBenefitsStatusResult
    {
        FlareOnboardingBenefitsStatus BenefitStatus { get; set; }

        bool Success { get; set; }

        string ErrorMessage { get; set; }
    }
}
