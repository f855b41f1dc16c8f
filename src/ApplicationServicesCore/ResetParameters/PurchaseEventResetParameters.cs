/*
 * Serializable set of values for resetting a purchase event: card, reference id and object,
 * session layout and bill load action. CardId is nullable, so it can be left unset.
 */
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;
using System;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.ApplicationServices.ResetParameters
{
   [Serializable]
   public class PurchaseEventResetParameters : IPurchaseEventResetParameters
   {
      public int? CardId { get; set; }

      public int ReferenceId { get; set; }

      public object ReferenceObject { get; set; }

      public LayoutType SessionLayout { get; set; }

      public PurchaseBillLoadAction PurchaseBillLoadAction { get; set; }
   }
}
