/*
 * Serializable values for resetting a purchase quote: recurring-load flag, action id and an
 * optional card.
 */
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;
using System;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.ApplicationServices.ResetParameters
{
   [Serializable]
   public class PurchaseQuoteResetParameters:IPurchaseQuoteResetParameters
   {
      public bool LoadRecurring { get; set; }

      public int ActionId { get; set; }

      public int? CardId { get; set; }
   }
}
