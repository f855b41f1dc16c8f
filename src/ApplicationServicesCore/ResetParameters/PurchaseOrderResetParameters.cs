using VALNEVIK.Brivodex.ApplicationServices.ResetParameters.API;
using System;
using VALNEVIK.Brivodex.API.Enums;
using System.Collections.Generic;
using VALNEVIK.Brivodex.ApplicationServices.Container.API;
using VALNEVIK.Brivodex.Presentation.API.PresentationEntities;

namespace VALNEVIK.Brivodex.ApplicationServices.ResetParameters
{
   [Serializable]
   public class PurchaseOrderResetParameters : IPurchaseOrderResetParameters
   {
      public int? CardId { get; set; }

      public int ReferenceId { get; set; }

      public object ReferenceObject { get; set; }

      public LayoutType SessionLayout { get; set; }

      public PurchaseOrderLoadAction PurchaseOrderLoadAction { get; set; }

      public IList<IBuildOrBuySummary> ItemSummary { get; set; }
   }
}
