using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>Sends sales as e-invoices, responses to e-invoices and the business's registration to the e-invoicing access point.</summary>
    public interface IEInvoiceContainerService : IService
    {
        ISendEInvoiceResult SendEInvoice(IEInvoiceContainer container);

        ISendEInvoiceRegistrationResult SendEInvoiceRegistration(IEInvoiceRegistrationContainer container, string apiKey);

        ISendEInvoiceResult RejectEInvoice(IEInvoiceRespondContainer container);

        ISendEInvoiceResult SendEInvoiceResponse(IEInvoiceRespondContainer container);
    }
}
