using VALNEVIK.Huxley.API.ApplicationServices.Popeye;

namespace VALNEVIK.Huxley.ApplicationServices.Popeye
{
   /// <summary>
   /// Refer to Jira HUX-83798 and HUX-80015
   /// </summary>
   public class BPayDetails : IBPayDetails
   {
      /// <summary>
      /// JSON members map by property name because no attributes are set.
      /// </summary>
      public string BillerCode { get; set; }

      public string CRN { get; set; }
   }
}
