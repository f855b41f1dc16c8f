using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.EasyAdd
{
    #region EasyAddJob
    /// <summary> Provides methods to add Job directly from consuming application GUI. </summary>
    [RegisterProfiledType(typeof(IEasyAddJobService))]
    [EndpointContract(typeof(IEasyAddJobService))]
    public class EasyAddJobService : BaseEasyAddService<IJobService, IJob>, IEasyAddJobService
    {
        #region Constructors

        /// <summary> Initializes a new instance of the EasyAddJobService class.	</summary>
        /// <param name="companyFile">Interface to a single company file</param>
        public EasyAddJobService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        #endregion

        /// <summary>
        /// Validation runs after identifier and name are filled in, so it checks the caller's
        /// values. No save call is made in this method.
        /// </summary>
        public IJob GetNewItem(string identifier, string name)
        {
            var item = CreateDefaultJob(identifier, name);
            ValidateEntity(item);

            return item;
        }

        private IJob CreateDefaultJob(string identifier, string name)
        {
            // Starting from the service's new item keeps its defaults; only Identifier and Name
            // are overwritten.
            IJob entity = ServiceInstance.GetNewItem();
            entity.Identifier = identifier;
            entity.Name = name;
            return entity;
        }
    }
    #endregion
}
