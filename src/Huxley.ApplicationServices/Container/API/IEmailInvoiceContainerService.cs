/*
 * Emails an invoice from its container and issues file upload credentials, as a plain service with
 * no composite-object calls.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IEmailInvoiceContainerService : IService
    {
        IEmailInvoiceContainerResult EmailInvoice(IEmailInvoiceContainer container);

        IFileUploadCredentialResult GetFileUploadCredential();
    }
}
