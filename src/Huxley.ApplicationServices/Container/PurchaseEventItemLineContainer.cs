using System;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>An item line of a bill as the screen shows it: the line, its tax-inclusive or exclusive price, and what stays on back order.</summary>
    [Serializable]
    public class PurchaseEventItemLineContainer
    {
        public IPurchaseEventItemLine ItemLine { get; set; }
        public int LineNumber { get; set; }
        public decimal UnitCount { get; set; }
        public decimal UnitBackOrder { get; set; }
        public decimal UnitReceivedFromPurchases { get; set; }
        public decimal UnitAmount { get; set; }
        public decimal? UnitAmountForeign { get; set; }
        public decimal PercentDiscount { get; set; }
        public ITaxCode TaxCode { get; set; }
        public bool IsTaxExclusive { get; set; }
    }
}
