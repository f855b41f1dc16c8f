using System.Collections.Generic;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// This class contains an instance of a TaxCodeList object as defined by the ITaxCodeListContainer. It is
    /// used when passing object instances using WCF for the ApplicationServices layer
    /// </summary>
    [global::System.Serializable]
    public class TaxCodeListContainer : ITaxCodeListContainer
    {
        private readonly List<ITaxCodeSummary> _taxCodeList = new List<ITaxCodeSummary>();

        /// <summary>
        /// Returns the live backing list, so callers see later resets.
        /// </summary>
        public IEnumerable<ITaxCodeSummary> TaxCodeList
        {
            get { return _taxCodeList; }
        }

        /// <summary>
        /// Contents are replaced in place. The list is cleared before AddRange, so a null argument
        /// throws and leaves the list empty.
        /// </summary>
        public void ResetTaxCodeList(IEnumerable<ITaxCodeSummary> list)
        {
            _taxCodeList.Clear();
            _taxCodeList.AddRange(list);
        }
    }
}
