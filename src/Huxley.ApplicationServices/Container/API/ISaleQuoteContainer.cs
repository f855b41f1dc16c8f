using VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>A sale quote, or the recurring template it is created from or edited as.</summary>
    public interface ISaleQuoteContainer : ISaleContainer
    {
        ISaleQuote SaleQuote { get; set; }
        ISaleQuoteTemplate SaleQuoteTemplate { get; set; }
        ISaleQuoteTemplate TemplateOfEditTemplateSource { get; set; }
        ICustomEmailContent CustomEmailContent { get; set; }
        string NextSaleQuoteId { get; set; }
        string NextMiscSaleQuoteId { get; set; }
    }
}
