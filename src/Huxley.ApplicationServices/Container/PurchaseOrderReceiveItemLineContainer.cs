using System;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>A line of a purchase order as the receive items screen shows it: what was ordered, what is received, at what price and tax.</summary>
    [Serializable]
    public class PurchaseOrderReceiveItemLineContainer
    {
        public IPurchaseOrderItemLine PurchaseOrderLine { get; set; }
        public int LineNumber { get; set; }
        public bool IsInventory { get; set; }
        public decimal PurchaseOrderUnitCount { get; set; }
        public decimal Quantity { get; set; }
        public decimal ReceiveUnitCount { get; set; }
        public decimal UnitCount { get; set; }
        public decimal UnitAmount { get; set; }
        public decimal? UnitAmountForeign { get; set; }
        public decimal Amount { get; set; }
        public decimal? AmountForeign { get; set; }
        public decimal PercentDiscount { get; set; }
        public ITaxCode TaxCode { get; set; }
        public bool IsTaxExclusive { get; set; }
    }
}
