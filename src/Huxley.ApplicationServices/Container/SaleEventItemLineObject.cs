using System;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>An item line of a sale as the screen checks its stock: the line, where it is sold from, and how much of it goes on back order.</summary>
    [Serializable]
    public class SaleEventItemLineObject
    {
        public ISaleEventItemLine ItemLine { get; set; }
        public ILocation Location { get; set; }
        public decimal UnitBackOrder { get; set; }
        public bool IsTaxExclusive { get; set; }
        public bool IsItemInventoried { get; set; }
    }
}
