using Newtonsoft.Json;
using VALNEVIK.Huxley.API.ApplicationServices.Popeye;

namespace VALNEVIK.Huxley.ApplicationServices.Popeye
{
   /// <summary>
   /// Refer to Jira HUX-83798 and HUX-84457
   /// </summary>
   public class OnlineInvoiceUrl : IOnlineInvoiceUrl
   {
      // Note: JsonProperty are soft specific, hard to override.
      // It is not feasible to use different attributes for sec / stack (sec uses newton (newstonsoft.json) and stack uses norm(system.text.json))
      // Therefore, until one of them changes, we are keeping it that way.
      [JsonProperty("encryptedUrl")]
      public string EncryptedUrl { get; set; }

      /// <summary>
      /// qrCode arrives as a base64 string and is decoded to bytes. A null or blank value leaves
      /// QRCode null.
      /// </summary>
      [JsonProperty("qrCode")]
      [JsonConverter(typeof(Base64ToByteArrayConverter))]
      public byte[] QRCode { get; set; }
   }
}
