/*
 * Holds the links returned for an online invoice copy and whether payment details exist.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Popeye;
namespace VALNEVIK.Huxley.ApplicationServices.Popeye
{
   public class OnlineInvoiceCopyLink : IOnlineInvoiceCopyLink
   {
      public string ViewInvoiceLink { get; set; }

      public string PayNowLink { get; set; }

      public bool HasPaymentDetails { get; set; }
   }
}
