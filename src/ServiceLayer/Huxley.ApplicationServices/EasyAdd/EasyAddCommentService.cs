using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using System;

namespace VALNEVIK.Huxley.ApplicationServices.EasyAdd
{
    #region EasyAddComment

    /// <summary> Provides methods to add Comment directly from consuming application GUI. </summary>
    [RegisterProfiledType(typeof(IEasyAddCommentService))]
    [EndpointContract(typeof(IEasyAddCommentService))]
    public class EasyAddCommentService : BaseEasyAddSalePurchaseInformationService<ICommentService, IComment>, IEasyAddCommentService
    {
        #region Constructors

        /// <summary> Initializes a new instance of the EasyAddCommentService class.	</summary>
        /// <param name="companyFile">Interface to a single company file</param>
        public EasyAddCommentService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        #endregion

        /// <summary>
        /// description must not be null, since its Length is read.
        /// </summary>
        protected override void SetEntity(IComment entity, string description)
        {
            // Title takes at most the first 255 characters, while Description keeps the full text.
            // For example, a 300-character description gives a 255-character Title.
            entity.Title = description.Substring(0, Math.Min(description.Length, 255));
            entity.Description = description;
        }
    }
    #endregion
}
