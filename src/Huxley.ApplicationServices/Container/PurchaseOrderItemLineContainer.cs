using System;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>An item line of a purchase order as entered: how many are ordered and received, at what price, with or without tax.</summary>
    [Serializable]
    public class PurchaseOrderItemLineContainer
    {
        public int LineNumber { get; set; }
        public decimal Quantity { get; set; }
        public decimal PurchaseOrderUnitCount { get; set; }
        public decimal UnitAmount { get; set; }
        public decimal? UnitAmountForeign { get; set; }
        public bool IsTaxExclusive { get; set; }
        public bool IsInventory { get; set; }
        public ITaxCode TaxCode { get; set; }
    }
}
