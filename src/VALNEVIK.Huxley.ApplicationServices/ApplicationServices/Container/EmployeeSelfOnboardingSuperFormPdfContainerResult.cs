/*
 * Carries an employee onboarding super form PDF encoded as a base64 string.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    public class EmployeeSelfOnboardingSuperFormPdfContainerResult : IEmployeeSelfOnboardingSuperFormPdfContainerResult
    {
        public string SuperFormBase64 { get; set; }
    }
}
