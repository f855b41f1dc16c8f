using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;


namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// This class contains an instance of a TaxCode object as defined by the ITaxCodeContainer. It is
    /// used when passing object instances using WCF for the ApplicationServices layer
    /// </summary>
    [global::System.Serializable]
    public class TaxCodeContainer : ITaxCodeContainer
    {
        /// <summary>
        /// A taxcode object
        /// </summary>
        public ITaxCode TaxCode { get; set; }
    }
}
