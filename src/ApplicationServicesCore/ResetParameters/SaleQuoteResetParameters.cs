/*
 * Serializable values for resetting a sale quote: optional card, action id, recurring-load flag
 * and layout.
 */
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;
using VALNEVIK.Huxley.API.Enums;
using System;

namespace VALNEVIK.Huxley.ApplicationServices.ResetParameters
{
   [Serializable]
   public class SaleQuoteResetParameters: ISaleQuoteResetParameters
   {
      /// <summary>
      /// The layout starts as Quote rather than Invoice, and recurring loading is off.
      /// </summary>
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
