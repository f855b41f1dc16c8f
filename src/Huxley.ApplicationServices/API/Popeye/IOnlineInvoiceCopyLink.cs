/*
 * Read-only view and pay-now links, plus whether payment details exist.
 */
namespace VALNEVIK.Huxley.API.ApplicationServices.Popeye
{
    public interface IOnlineInvoiceCopyLink
    {
        string ViewInvoiceLink { get; }
        string PayNowLink { get; }
        bool HasPaymentDetails { get; }
    }
}
