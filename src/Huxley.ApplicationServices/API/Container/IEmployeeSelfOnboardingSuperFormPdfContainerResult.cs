/*
 * Carries the super form PDF as a Base64 string rather than as raw bytes.
 */
namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface IEmployeeSelfOnboardingSuperFormPdfContainerResult
    {
        string SuperFormBase64 { get; set; }
    }
}
