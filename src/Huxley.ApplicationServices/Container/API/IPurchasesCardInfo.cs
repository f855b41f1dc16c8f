using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>A supplier chosen on a purchase, with its open orders and quotes.</summary>
    public interface IPurchasesCardInfo
    {
        ISupplier SelectedCard { get; set; }
        IEnumerable<IPurchaseRegisterSummary> OrderAndQuoteSummaries { get; set; }
    }
}
