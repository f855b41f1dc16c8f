/*
 * Serializable set of values for resetting a purchase order: card, reference, layout, load action
 * and a list of build-or-buy item summaries. Binary serialization also requires the
 * ReferenceObject and list contents to be serializable.
 */
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;
using System;
using VALNEVIK.Huxley.API.Enums;
using System.Collections.Generic;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.ResetParameters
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
