using VALNEVIK.Brivodex.ApplicationServices.ResetParameters.API;
using VALNEVIK.Brivodex.API.Enums;
using System;

namespace VALNEVIK.Brivodex.ApplicationServices.ResetParameters
{
   [Serializable]
   public class SaleQuoteResetParameters: ISaleQuoteResetParameters
   {
      public SaleQuoteResetParameters()
      {
         CardId = null;
         ActionId = 0;
         LoadRecurring = false;
         SessionLayout = LayoutType.Quote;
      }

      public int? CardId { get; set; }

      public int ActionId { get; set; }

      public bool LoadRecurring { get; set; }

      public LayoutType SessionLayout { get; set; }
   }
}
