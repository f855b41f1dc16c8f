/*
 * Carries an employee onboarding snapshot PDF encoded as a base64 string.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    public class EmployeeSelfOnboardingSnapshotPdfContainerResult : IEmployeeSelfOnboardingSnapshotPdfContainerResult
    {
        public string SnapshotPdfBase64 { get; set; }
    }
}
