using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.EasyAdd
{
    #region EasyAddLocation
    /// <summary> Provides methods to add Location directly from consuming application GUI. </summary>
    [RegisterProfiledType(typeof(IEasyAddLocationService))]
    [EndpointContract(typeof(IEasyAddLocationService))]
    public class EasyAddLocationService : BaseEasyAddService<ILocationService, ILocation>, IEasyAddLocationService
    {
        #region Constructors

        /// <summary> Initializes a new instance of the EasyAddLocationService class.	</summary>
        /// <param name="companyFile">Interface to a single company file</param>
        public EasyAddLocationService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        #endregion

        /// <summary>
        /// Validation runs on the fully built location, including the forced IsVisible and CanSell
        /// flags. No save call is made in this method.
        /// </summary>
        public ILocation GetNewItem(string identifier, string name)
        {
            var item = CreateDefaultLocation(identifier, name);
            ValidateEntity(item);

            return item;
        }

        private ILocation CreateDefaultLocation(string identifier, string name)
        {
            ILocation entity = ServiceInstance.GetNewItem();
            entity.Identifier = identifier;
            entity.Name = name;
            // A location added this way is always visible and sellable, whatever the new-item
            // template holds for these flags.
            entity.IsVisible = true;
            entity.CanSell = true;
            return entity;
        }
    }
    #endregion
}
