using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Core
{
    /// <summary>
    /// Provides properties for the FindSalesHelperService class.
    /// </summary>
    public class FindSalesHelperObject : HelperObjectBase, IFindSalesHelperObject
    {
        /// <summary>
        /// Returns the SaleId property for the FindSalesHelperObject class.
        /// </summary>
        public int SaleId { get; internal set; }

        /// <summary>
        /// Returns the SaleEventId property for the FindSalesHelperObject class.
        /// </summary>
        public string SaleEventId { get; internal set; }

        /// <summary>
        /// Returns the Amount property for the FindSalesHelperObject class.
        /// </summary>
        public decimal? Amount { get; internal set; }

        /// <summary>
        /// Returns the CardName property for the FindSalesHelperObject class.
        /// </summary>
        public string CardName { get; internal set; }
    }
}
