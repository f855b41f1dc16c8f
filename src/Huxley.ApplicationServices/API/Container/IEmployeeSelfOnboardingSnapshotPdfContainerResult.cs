/*
 * Carries the onboarding snapshot PDF as a Base64 string rather than as raw bytes.
 */
namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface IEmployeeSelfOnboardingSnapshotPdfContainerResult
    {
        string SnapshotPdfBase64 { get; set; }
    }
}
