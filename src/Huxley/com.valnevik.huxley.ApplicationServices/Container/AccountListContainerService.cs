/*
 * Fills the account-list container when a composite object is set up. The base setup runs first,
 * then user preferences and company settings are applied. Finally the container is loaded with
 * summaries for every account type, fetched from the accounts presentation service.
 */
#region

using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.ServiceModel;
#endregion

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof (API.IAccountListContainerService))]
    [EndpointContract(typeof (API.IAccountListContainerService))]
    public class AccountListContainerService : ObjectContainerServiceBase<AccountListContainer, API.IAccountListContainer>, API.IAccountListContainerService
    {
        public AccountListContainerService(ICompanyFile cf) : base(cf)
        {
        }

        /// <summary>
        /// The order matters: base setup must run before ObjectContainer is read, and preferences
        /// and settings are applied before the account list is loaded.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<AccountListContainer> composite)
        {
            base.SetupCompositeObject(composite);
            SetUserPreferences(composite);
            SetCompanySettings(composite);

            IPresentationAccountsService accountService = GetAccountPresentationService();
            AccountListContainer container = composite.ObjectContainer;
            // When the composite has no container, the account load is skipped. The presentation
            // service has already been created by this point.
            if (container == null)
                return;
            container.ResetAccountList(accountService.GetAccountsSummary(AccountType.All));
        }


        /// <summary>
        /// No field stores the result, so each setup asks CreateService again. This differs from
        /// the lazily cached services in the other container services.
        /// </summary>
        private IPresentationAccountsService GetAccountPresentationService()
        {
            return CreateService<IPresentationAccountsService>();
        }
    }
}
