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
    #region EasyAddReferralSource

    /// <summary> Provides methods to add ReferralSource directly from consuming application GUI. </summary>
    [RegisterProfiledType(typeof(IEasyAddReferralSourceService))]
    [EndpointContract(typeof(IEasyAddReferralSourceService))]
    public class EasyAddReferralSourceService : BaseEasyAddSalePurchaseInformationService<IReferralSourceService, IReferralSource>, IEasyAddReferralSourceService
    {
        #region Constructors

        /// <summary> Initializes a new instance of the EasyAddReferralSourceService class.	</summary>
        /// <param name="companyFile">Interface to a single company file</param>
        public EasyAddReferralSourceService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        #endregion

        /// <summary>
        /// The whole text goes to Description with no length cap, unlike the comment service, which
        /// trims its Title to 255 characters.
        /// </summary>
        protected override void SetEntity(IReferralSource entity, string description)
        {
            entity.Description = description;
        }
    }
    #endregion
}
