using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Core
{
    /// <summary>
    /// Provides properties for the FindPurchasesHelperService class.
    /// </summary>
    public class FindPurchasesHelperObject : HelperObjectBase, IFindPurchasesHelperObject
    {
        /// <summary>
        /// Returns the PurchaseId property for the FindPurchasesHelperObject class.
        /// </summary>
        public int PurchaseId { get; internal set; }

        /// <summary>
        /// Returns the PurchaseEventId property for the FindPurchasesHelperObject class.
        /// </summary>
        public string PurchaseEventId { get; internal set; }

        /// <summary>
        /// Returns the Amount property for the FindPurchasesHelperObject class.
        /// </summary>
        public decimal? Amount { get; internal set; }

        /// <summary>
        /// Returns the CardName property for the FindPurchasesHelperObject class.
        /// </summary>
        public string CardName { get; internal set; }
    }
}
