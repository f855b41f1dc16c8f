/*
 * Builds the container shown after login and decides whether to prompt the user to assign user
 * roles. Setup runs the base class first and then computes that flag. It reads a stored boolean
 * user property and, only when that property is true, checks whether more than one user exists.
 * Both the user property service and the user service are created on first use and cached.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.UAC.IntegrationEntities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.API.IntegrationEntities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.EntityServices.Filter;
using VALNEVIK.Huxley.Services.API.EntityServices.Sorting;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Services.AU.Payroll.STP.Abstract;
using VALNEVIK.Huxley.Services.Payroll.API.AU;
using VALNEVIK.Huxley.Services.Payroll.Integration;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IPostLoginContainerService))]
    [EndpointContract(typeof(IPostLoginContainerService))]
    public class PostLoginContainerService : ObjectContainerServiceBase<PostLoginContainer, IPostLoginContainer>,
                                             IPostLoginContainerService
    {
        /// <summary>
        /// Name of the user property looked up in the property store; the prompt is considered only
        /// when this property is a boolean property set to true.
        /// </summary>
        private const string PromptAssignUserRolesUserProperty = "PromptAssignUserRoles";

        private IUserPropertyService _userPropertyService;
        private IUserService _userService;

        public PostLoginContainerService(ICompanyFile companyFile)
            : base(companyFile)
        {
        }

        protected override void SetupCompositeObject(CompositeObjectBase<PostLoginContainer> composite)
        {
            base.SetupCompositeObject(composite);
            PostLoginContainer container = composite.ObjectContainer;
            PopulateUacFields(container);
        }
        /// <summary>
        /// Prompt for user roles only if the prompt isn't disabled and there's more than one user.
        /// </summary>
        private void PopulateUacFields(PostLoginContainer container)
        {
            // The as cast yields null when the property is missing or is not a boolean property,
            // and GetValueOrDefault turns a null Value into false, so each of these cases turns
            // the prompt off.
            var userProperty = GetUserPropertyService().GetPropertyByName(PromptAssignUserRolesUserProperty) as IUserPropertyBool;
            bool prompt = userProperty != null && userProperty.Value.GetValueOrDefault();

            if (prompt)
            {
                // The user check runs only when the property allows the prompt. Example: property
                // true with a single user gives false, and property false never calls the user
                // service.
                prompt = GetUserService().MultipleUsersExist();
            }
            container.PromptAssignUserRoles = prompt;
        }

        private IUserPropertyService GetUserPropertyService()
        {
            // Created on first call and cached; GetUserService below works the same way.
            return _userPropertyService ?? (_userPropertyService = CreateService<IUserPropertyService>());
        }

        private IUserService GetUserService()
        {
            return _userService ?? (_userService = CreateService<IUserService>());
        }
    }
}
