using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.EasyAdd
{
    #region EasyAddShippingMethod

    /// <summary> Provides methods to add ShippingMethod directly from consuming application GUI. </summary>
    [RegisterProfiledType(typeof(IEasyAddShippingMethodService))]
    [EndpointContract(typeof(IEasyAddShippingMethodService))]
    public class EasyAddShippingMethodService : BaseEasyAddSalePurchaseInformationService<IShippingMethodService, IShippingMethod>, IEasyAddShippingMethodService
    {
        #region Constructors

        /// <summary> Initializes a new instance of the EasyAddShippingMethodService class.	</summary>
        /// <param name="companyFile">Interface to a single company file</param>
        public EasyAddShippingMethodService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        #endregion

        /// <summary>
        /// The whole text goes to Description with no length cap, unlike the comment service, which
        /// trims its Title to 255 characters.
        /// </summary>
        protected override void SetEntity(IShippingMethod entity, string description)
        {
            entity.Description = description;
        }
    }
    #endregion
}
