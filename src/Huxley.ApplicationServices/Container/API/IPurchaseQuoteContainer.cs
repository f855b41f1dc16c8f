using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>A purchase quote with its supplier, or the recurring template it is created from or edited as.</summary>
    public interface IPurchaseQuoteContainer : IPurchaseContainer
    {
        IPurchaseQuote PurchaseQuote { get; set; }
        ISupplier SelectedSupplier { get; set; }
        ICurrency SupplierAssingedCurrency { get; set; }
        IEnumerable<IPurchaseRegisterSummary> OrderAndQuoteSummaries { get; set; }
        int ActionId { get; set; }
        bool IsInEditTemplateMode { get; set; }
        string NextEventId { get; set; }
        string NextMiscEventId { get; set; }
    }
}
