using System.Collections.Generic;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.ResetParameters.API
{
    /// <summary>
    /// What a PurchaseOrder container starts from when it is reset: the card, the record it is loaded from and how.
    /// </summary>
    public interface IPurchaseOrderResetParameters
    {
        int? CardId { get; set; }
        int ReferenceId { get; set; }
        object ReferenceObject { get; set; }
        LayoutType SessionLayout { get; set; }
        PurchaseOrderLoadAction PurchaseOrderLoadAction { get; set; }
        IList<IBuildOrBuySummary> ItemSummary { get; set; }
    }
}
