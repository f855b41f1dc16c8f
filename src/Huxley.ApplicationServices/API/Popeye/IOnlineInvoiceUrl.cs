

/*
 * Read-only URL and QR code bytes, returned by IPopeyeService.GetOnlineInvoiceURL.
 */
namespace VALNEVIK.Huxley.API.ApplicationServices.Popeye
{
    public interface IOnlineInvoiceUrl
    {
        string EncryptedUrl { get; }
        byte[] QRCode { get; }
    }
}
