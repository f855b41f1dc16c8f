/*
 * Serializable set of values for resetting a sale order: card, action and sale ids, payment method
 * ids, an optional quote and the layout.
 */
using System;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.ApplicationServices.ResetParameters
{
   [Serializable]
   public class SaleOrderResetParameters:ISaleOrderResetParameters
   {
      /// <summary>
      /// Unlike SaleEventResetParameters, ActionId and SaleId are nullable here and start as null
      /// rather than 0. The layout still starts as Invoice.
      /// </summary>
      public SaleOrderResetParameters()
      {
         CardId = null;
         ActionId = null;
         LastPaymentMethodId = 0;
         DefaultPaymentMethodId = 0;
         SaleId = null;
         SaleQuote = null;
         SessionLayout = LayoutType.Invoice;
      }
      
      public int? CardId { get; set; }

      public int? ActionId { get; set; }

      public int LastPaymentMethodId { get; set; }

      public int DefaultPaymentMethodId { get; set; }

      public int? SaleId { get; set; }

      public ISaleQuote SaleQuote { get; set; }

      public LayoutType SessionLayout { get; set; }
   }
}
