/*
 * Creates a category entity from the category service's blank item, fills in its identifier and
 * name, and validates it before handing it back to the GUI caller.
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
    #region EasyAddCategory
    /// <summary> Provides methods to add Category directly from consuming application GUI. </summary>
    [RegisterProfiledType(typeof(IEasyAddCategoryService))]
    [EndpointContract(typeof(IEasyAddCategoryService))]
    public class EasyAddCategoryService : BaseEasyAddService<ICategoryService, ICategory>, IEasyAddCategoryService
    {
        #region Constructors

        /// <summary> Initializes a new instance of the EasyAddCategoryService class.	</summary>
        /// <param name="companyFile">Interface to a single company file</param>
        public EasyAddCategoryService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        #endregion

        /// <summary>
        /// Builds first and validates second, so ValidateEntity sees the identifier and name
        /// already set; the item is returned as built.
        /// </summary>
        public ICategory GetNewItem(
            string identifier,
            string name)
        {
            var item = CreateDefaultCategory(identifier, name);
            ValidateEntity(item);

            return item;
        }

        private ICategory CreateDefaultCategory(
            string identifier,
            string name)
        {
            // Starts from the service's own new item, so any defaults it sets are kept; only
            // Identifier and Name are overwritten.
            ICategory entity = ServiceInstance.GetNewItem();
            entity.Identifier = identifier;
            entity.Name = name;
            return entity;
        }
    }
    #endregion
}
