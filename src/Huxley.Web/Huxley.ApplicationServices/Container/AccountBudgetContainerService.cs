/*
 * Builds account-budget composites for balance sheet and profit and loss views. Each public method
 * gets a composite for the given object set versions and fills its AccountBudgetContainer with two
 * lists. The account summaries come from the presentation accounts service, and the budget items
 * for a year/month range come from the budget service. The method then returns that same
 * composite. Composite setup applies company settings, accounting properties and user preferences
 * after the base setup.
 */
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.EntityServices;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(API.IAccountBudgetContainerService), ProductCode.General, ComplianceRegion.Global)]
    [EndpointContract(typeof(API.IAccountBudgetContainerService))]
    public class AccountBudgetContainerService : ObjectContainerProcessServiceBase<AccountBudgetContainer, API.IAccountBudgetContainer>, API.IAccountBudgetContainerService
    {
        public AccountBudgetContainerService(ICompanyFile cf) : base(cf) { }

        protected override void SetupCompositeObject(CompositeObjectBase<AccountBudgetContainer> composite)
        {
            base.SetupCompositeObject(composite);
            SetCompanySettings(composite);
            SetAccountingProperties(composite);
            SetUserPreferences(composite);
        }

        /// <summary>
        /// Returns null when no composite is produced or its container is of another type.
        /// Otherwise both lists are replaced, so a reused container carries no data from an earlier
        /// call. The range values go to the budget service unchanged.
        /// </summary>
        public API.ICompositeObject<API.IAccountBudgetContainer> GetBalanceSheetContainer(IEnumerable<IObjectSetVersion> objectSetVersions, int fromYear, int fromMonth, int toYear, int toMonth)
        {
            API.ICompositeObject<API.IAccountBudgetContainer> composite = GetCompositeObject(objectSetVersions);
            if (composite == null) return null;

            AccountBudgetContainer container = composite.ObjectContainer as AccountBudgetContainer;
            // The 'as' cast yields null for any other container type, which ends the call before
            // either service is created.
            if (container == null) return null;

            var presentationService = GetAccountPresentationService();
            // Accounts are replaced before budgets are fetched, so if the budget query throws, the
            // container holds new accounts with its previous budgets.
            container.ResetAccounts(presentationService.GetBalanceSheetAccountsSummary());

            var service = GetAccountBudgetService();
            container.ResetAccountBudgets(service.GetAllBalanceSheetItemsByDateRange(fromYear, fromMonth, toYear, toMonth));

            return composite;
        }

        /// <summary>
        /// Same flow as the balance sheet method, but both the account summaries and the budget
        /// items come from the profit and loss queries.
        /// </summary>
        public API.ICompositeObject<API.IAccountBudgetContainer> GetProfitAndLossContainer(IEnumerable<IObjectSetVersion> objectSetVersions, int fromYear, int fromMonth, int toYear, int toMonth)
        {
            API.ICompositeObject<API.IAccountBudgetContainer> composite = GetCompositeObject(objectSetVersions);
            if (composite == null) return null;

            AccountBudgetContainer container = composite.ObjectContainer as AccountBudgetContainer;
            if (container == null) return null;

            var presentationService = GetAccountPresentationService();
            container.ResetAccounts(presentationService.GetProfitAndLossAccountsSummary());

            var service = GetAccountBudgetService();
            container.ResetAccountBudgets(service.GetAllProfitAndLossItemsByDateRange(fromYear, fromMonth, toYear, toMonth));

            return composite;
        }

        /// <summary>
        /// Each call asks the application to create a service for this company file; this class
        /// stores no instance.
        /// </summary>
        private IPresentationAccountsService GetAccountPresentationService()
        {
            return CompanyFile.Application.CreateService<IPresentationAccountsService>(CompanyFile);
        }

        private ISAPIAccountBudgetService GetAccountBudgetService()
        {
            return CompanyFile.Application.CreateService<ISAPIAccountBudgetService>(CompanyFile);
        }
    }
}
