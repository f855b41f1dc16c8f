using System.Collections.Generic;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    /// <summary>What the onboarding service answered to an employee invitation.</summary>
    public interface IEmployeeFlareOnboardingContainerResult
    {
        bool Success { get; set; }

        int? EmployeeId { get; set; }

        IList<string> Errors { get; set; }

        IList<string> ErrorDisplayMessages { get; set; }
    }
}
