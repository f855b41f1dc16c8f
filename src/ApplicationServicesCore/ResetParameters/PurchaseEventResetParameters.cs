using VALNEVIK.Brivodex.ApplicationServices.ResetParameters.API;
using System;
using VALNEVIK.Brivodex.ApplicationServices.Container.API;
using VALNEVIK.Brivodex.API.Enums;

namespace VALNEVIK.Brivodex.ApplicationServices.ResetParameters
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
