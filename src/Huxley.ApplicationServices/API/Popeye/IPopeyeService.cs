/*
 * Service contract that turns request data into an online invoice URL with its QR code, or into
 * BPay details.
 */
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.ApplicationServices.Popeye
{
    public interface IPopeyeService : IService
    {
        IOnlineInvoiceUrl GetOnlineInvoiceURL(PopeyeAPIInvoiceUrlInfo popeyeAPIInvoiceURLInfo);

        IBPayDetails GetBPayDetails(PopeyeAPIBPayInfo popeyeApiBPayInfo);
    }
}
