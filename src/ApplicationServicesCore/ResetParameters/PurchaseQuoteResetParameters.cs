using VALNEVIK.Brivodex.ApplicationServices.ResetParameters.API;
using System;
using VALNEVIK.Brivodex.API.Enums;

namespace VALNEVIK.Brivodex.ApplicationServices.ResetParameters
{
   [Serializable]
   public class PurchaseQuoteResetParameters:IPurchaseQuoteResetParameters
   {
      public bool LoadRecurring { get; set; }

      public int ActionId { get; set; }

      public int? CardId { get; set; }
   }
}
