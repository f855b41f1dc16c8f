/*
 * Serializable set of values for resetting a sale event: sale, card, action, bank account and
 * payment method ids, an optional quote, order or activity slip, the layout and the loading
 * action.
 */
using System;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;

namespace VALNEVIK.Huxley.ApplicationServices.ResetParameters
{
   [Serializable]
   public class SaleEventResetParameters: ISaleEventResetParameters
   {
      /// <summary>
      /// Sets explicit starting values: no card, all ids zero, no quote, order or slip, Invoice
      /// layout and a None loading action. Callers that set only some properties get these values
      /// for the rest.
      /// </summary>
      public SaleEventResetParameters()
      {
         CardId = null;
         ActionId = 0;
         BankAccountId = 0;
         LastPaymentMethodId = 0;
         DefaultPaymentMethodId = 0;
         SaleId = 0;
         SaleQuote = null;
         SaleOrder = null;
         ActivitySlipTransaction = null;
         SessionLayout = LayoutType.Invoice;
         LoadingAction = SaleEventContainerLoadingAction.None;
      }

      public int SaleId { get; set; }

      public int? CardId { get; set; }

      public int ActionId { get; set; }

      public int BankAccountId { get; set; }

      public int LastPaymentMethodId { get; set; }

      public int DefaultPaymentMethodId { get; set; }

      public ISaleQuote SaleQuote { get; set; }

      public ISaleOrder SaleOrder { get; set; }
      
      public IActivitySlipTransaction ActivitySlipTransaction { get; set; }

      public LayoutType SessionLayout { get; set; }

      public SaleEventContainerLoadingAction LoadingAction { get; set; }
   }
}
