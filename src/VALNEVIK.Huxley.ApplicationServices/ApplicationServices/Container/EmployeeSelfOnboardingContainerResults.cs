/*
 * Result of an employee onboarding call: a success flag, an employee id when one exists, and raw
 * error strings alongside messages meant for display.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ApplicationServices.Container;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    public class EmployeeSelfOnboardingContainerResult : IEmployeeFlareOnboardingContainerResult
    {
        public bool Success { get; set; }
        public int? EmployeeId { get; set; }
        public IList<string> Errors { get; set; }
        public IList<string> ErrorDisplayMessages { get; set; }
    }
}
