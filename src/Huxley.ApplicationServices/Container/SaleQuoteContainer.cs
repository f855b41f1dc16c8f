/*
 * Carries a sale quote with two quote templates, custom email content and the next quote ids. It
 * also has what SaleContainer holds: the card, template mode, slip data and layouts.
 */
using System;
using VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class SaleQuoteContainer : SaleContainer, ISaleQuoteContainer
    {
        public ISaleQuote SaleQuote { get; set; }
        public ISaleQuoteTemplate SaleQuoteTemplate { get; set; }
        public ISaleQuoteTemplate TemplateOfEditTemplateSource { get; set; }
        public ICustomEmailContent CustomEmailContent { get; set; }
        public string NextSaleQuoteId { get; set; }
        public string NextMiscSaleQuoteId { get; set; }
    }
}
