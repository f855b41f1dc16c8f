/*
 * Creates a value entry for a given custom list from the service's blank item, sets the list id
 * and value text, and validates it before returning it to the GUI caller.
 */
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
    #region EasyAddCustomListValue
    /// <summary> Provides methods to add CustomListValue directly from consuming application GUI. </summary>
    [RegisterProfiledType(typeof(IEasyAddCustomListValueService))]
    [EndpointContract(typeof(IEasyAddCustomListValueService))]
    public class EasyAddCustomListValueService : BaseEasyAddService<ICustomListValueService, ICustomListValue>, IEasyAddCustomListValueService
    {
        #region Constructors

        /// <summary> Initializes a new instance of the EasyAddCustomListValueService class.	</summary>
        /// <param name="companyFile">Interface to a single company file</param>
        public EasyAddCustomListValueService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        #endregion

        /// <summary>
        /// The customListId is copied as given, and no lookup of the list happens in this class.
        /// </summary>
        public ICustomListValue GetNewItem(
            int customListId,
            string value)
        {
            var item = CreateDefaultCustomListValue(customListId, value);
            // Validation runs only after both fields are set, so it checks the finished entity.
            ValidateEntity(item);

            return item;
        }

        private ICustomListValue CreateDefaultCustomListValue(
            int customListId,
            string value)
        {
            // Only CustomListId and Value are changed, and other properties keep what GetNewItem
            // gave them.
            ICustomListValue entity = ServiceInstance.GetNewItem();
            entity.CustomListId = customListId;
            entity.Value = value;
            return entity;
        }
    }
    #endregion
}
