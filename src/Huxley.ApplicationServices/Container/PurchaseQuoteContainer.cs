/*
 * Carries a purchase quote with its supplier and that supplier's currency, the order and quote
 * register summaries, and the next event ids. It also has three sets of business rule descriptors:
 * for the quote, its lines and its freight line. The reset parameters, multi-location flag and
 * layouts come from the base it extends.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class PurchaseQuoteContainer : PurchaseContainer, IPurchaseQuoteContainer
    {
        public IPurchaseQuote PurchaseQuote { get; set; }
        public ISupplier SelectedSupplier { get; set; }
        public ICurrency SupplierAssingedCurrency { get; set; }
        public IEnumerable<IPurchaseRegisterSummary> OrderAndQuoteSummaries { get; set; }
        public int ActionId { get; set; }
        public bool IsInEditTemplateMode { get; set; }
        public string NextEventId { get; set; }
        public string NextMiscEventId { get; set; }
        public IEnumerable<IBusinessRuleDescriptor> PurchaseQuoteRules { get; set; }
        public IEnumerable<IBusinessRuleDescriptor> PurchaseQuoteLineRules { get; set; }
        public IEnumerable<IBusinessRuleDescriptor> PurchaseQuoteFreightLineRules { get; set; }
    }
}
