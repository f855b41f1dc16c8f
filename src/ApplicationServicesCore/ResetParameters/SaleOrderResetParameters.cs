using System;
using VALNEVIK.Brivodex.ApplicationServices.ResetParameters.API;
using VALNEVIK.Brivodex.API.Entities;
using VALNEVIK.Brivodex.API.Enums;

namespace VALNEVIK.Brivodex.ApplicationServices.ResetParameters
{
   [Serializable]
   public class SaleOrderResetParameters:ISaleOrderResetParameters
   {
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
