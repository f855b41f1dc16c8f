/*
 * Reads and stores the current user's view mode as an integer user property named "ViewMode",
 * through an IUserPropertyService created once in the constructor and shared by every method.
 * Reading returns the enum's description and falls back to ViewModeEnum.User when the property is
 * missing or holds a value the enum does not define. Writing inserts the property when none exists
 * and otherwise updates it, but only when the stored number differs from the requested mode.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using System;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Extensions;
using VALNEVIK.Huxley.ApplicationServices.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class ViewModeContainer : IViewModeContainer
    {
        public ViewModeEnum ViewMode { get; set; }
    }

    [RegisterProfiledType(typeof(IViewModeContainerService))]
    [EndpointContract(typeof(IViewModeContainerService))]
    public class ViewModeContainerService : ObjectContainerBusinessServiceBase<ViewModeContainer, IViewModeContainer>, IViewModeContainerService
    {
        private readonly IUserPropertyService _userPropertyService;
        /// <summary>
        /// Key of the user property; reads, inserts and updates all use this one name.
        /// </summary>
        private const string ViewMode = "ViewMode";

        public ViewModeContainerService(ICompanyFile cf)
            : base(cf)
        {
            _userPropertyService = CreateService<IUserPropertyService>();
        }

        public string GetCurrentUserViewMode()
        {
            var viewModeEnum = GetViewModeEnum();

            var description = viewModeEnum.GetEnumDescription();

            return description;
        }

        public void SetCurrentUserViewMode(IViewModeContainer viewModeContainer)
        {
            // The lookup uses an "as" cast, so a stored "ViewMode" property that is not an
            // IUserPropertyInt also comes back as null and is treated as missing here.
            var viewModeUserPropertyIntFromDb = GetViewModeUserPropertyIntFromDb();

            if (IsCreate(viewModeUserPropertyIntFromDb))
            {
                var newViewModeUserPropertyInt = GetNewViewModeUserPropertyInt(viewModeContainer);

                _userPropertyService.InsertProperty(newViewModeUserPropertyInt);
            }
            else if ((int)viewModeContainer.ViewMode != viewModeUserPropertyIntFromDb.Value)
            {
                viewModeUserPropertyIntFromDb.Value = (int?)viewModeContainer.ViewMode;

                _userPropertyService.UpdateProperty(viewModeUserPropertyIntFromDb);
            }
        }

        private static bool IsCreate(IUserPropertyInt viewModeUserPropertyIntFromDb)
        {
            return viewModeUserPropertyIntFromDb == null;
        }

        private IUserPropertyInt GetViewModeUserPropertyIntFromDb()
        {
            var viewModeUserPropertyIntFromDb = _userPropertyService.GetPropertyByCurrentUserAndName(ViewMode) as IUserPropertyInt;

            return viewModeUserPropertyIntFromDb;
        }

        private ViewModeEnum GetViewModeEnum()
        {
            var viewModeUserPropertyIntFromDb = GetViewModeUserPropertyIntFromDb();

            // A null Value becomes 0 through GetValueOrDefault, and 0 is kept only if ViewModeEnum
            // defines it; a stored 99, if undefined, falls through to User.
            if (viewModeUserPropertyIntFromDb != null && Enum.IsDefined(typeof (ViewModeEnum), viewModeUserPropertyIntFromDb.Value.GetValueOrDefault()))
            {
                return (ViewModeEnum) viewModeUserPropertyIntFromDb.Value.GetValueOrDefault();
            }

            return ViewModeEnum.User;
        }

        private IUserPropertyInt GetNewViewModeUserPropertyInt(IViewModeContainer viewModeContainer)
        {
            // The new property is bound to CompanyFile.CurrentUser.Id and holds the requested mode
            // as its integer value.
            var newViewModeUserPropertyInt = _userPropertyService.GetNewUserPropertyInt(ViewMode, CompanyFile.CurrentUser.Id, (int)viewModeContainer.ViewMode);

            return newViewModeUserPropertyInt;
        }
    }
}
