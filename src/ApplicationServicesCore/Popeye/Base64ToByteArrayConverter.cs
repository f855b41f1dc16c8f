using System;
using Newtonsoft.Json;

// Developer References: HUX-84457
namespace VALNEVIK.Huxley.ApplicationServices.Popeye
{
   /// <summary>
   /// This Converter is used to deserializse object (string) into given converter type (byte[])
   /// As per HUX-84457: we are using this converter to convert "qrCode" which is string into Byte[]
   /// We are using Newton library which is used in sec
   /// </summary>
   public class Base64ToByteArrayConverter : JsonConverter
   {
      /// <summary>
      /// Only the string type is reported as convertible.
      /// </summary>
      public override bool CanConvert(Type objectType) => typeof(string) == objectType; // handle string only

      public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
      {
         // A missing reader, a null token, or a blank string yields a null byte array. Malformed
         // base64 throws FormatException from FromBase64String.
         if (reader == null || reader.Value == null)
         {
            return null;
         }

         string base64 = reader.Value.ToString();
         if (string.IsNullOrWhiteSpace(base64))
         {
            return null;
         }

         return Convert.FromBase64String(base64);
      }

      public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotImplementedException();
   }
}
