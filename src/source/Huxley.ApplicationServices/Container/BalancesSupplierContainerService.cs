/*
 * Builds the composite for the supplier balances screen. The shared setup fills company
 * preferences, company settings, user preferences and default accounts, and
 * GetBalancesSupplierContainer then adds container-level data to the composite it fetches. That
 * data is one date-ordered purchase register merged from purchase order, unpaid or partly paid
 * invoice and returns summaries, plus all supplier lookups and the current balance of the accounts
 * payable default account. Each service it calls is created on first use and kept in a field, so
 * one instance reuses the same service objects across calls.
 */
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Accounts;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [EndpointContract(typeof(IBalancesSupplierContainerService))]
    [RegisterProfiledType(typeof(IBalancesSupplierContainerService), ProductCode.VALNEVIKPlatform, ComplianceRegion._All)]
    public class BalancesSupplierContainerService :
        ObjectContainerBusinessServiceBase<BalancesSupplierContainer,
            IBalancesSupplierContainer>, IBalancesSupplierContainerService
    {
        private IDefaultAccountSettingsService _defaultAccountSettingsService;

        public BalancesSupplierContainerService(ICompanyFile cf) : base(cf)
        {
        }

        #region Overrides

        /// <summary>
        /// Runs the base setup before the four setters, so preferences, settings and default
        /// accounts are added on top of the base state.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<BalancesSupplierContainer> composite)
        {
            base.SetupCompositeObject(composite);
            SetCompanyPreferences(composite);
            SetCompanySettings(composite);
            SetUserPreferences(composite);
            SetDefaultAccounts(composite);
        }
        #endregion

        #region Utility Methods

        private ISAPIAccountService _accountService;
        
        private ISAPIAccountService GetAccountService()
        {
            // Creates the account service on the first call and keeps it; the other service
            // accessors in this class follow the same lazy pattern.
            return _accountService ?? (_accountService = CreateService<ISAPIAccountService>());
        }

        IPresentationPurchasesService _presentationPurchaseService;

        private IPresentationPurchasesService GetPresentationPurchaseService()
        {
            return _presentationPurchaseService ?? (_presentationPurchaseService = CreateService<IPresentationPurchasesService>());
        }

        private IPresentationLookupService _presentationLookupService;

        private IPresentationLookupService GetPresentationLookupService()
        {
            return _presentationLookupService ?? (_presentationLookupService = CreateService<IPresentationLookupService>());
        }
        private IDefaultAccountSettingsService DefaultAccountSettingsService => _defaultAccountSettingsService
            ?? (_defaultAccountSettingsService = CreateService<IDefaultAccountSettingsService>());

        public ICompositeObject<IBalancesSupplierContainer> GetBalancesSupplierContainer(
            IEnumerable<IObjectSetVersion> objectSetVersions)
        {
            var composite = GetCompositeObject(objectSetVersions);

            // A missing composite and a composite without a container both give null, so callers
            // must check for null rather than expect an empty container.
            if (composite == null)
                return null;

            var container = composite.ObjectContainer;

            if (container == null)
                return null;

            //Get containter level data here and set up additional properities...
            var recurring = this.GetPresentationPurchaseService().GetPurchaseOrderSummary(null, SqlDateTime.MinValue.Value, SqlDateTime.MaxValue.Value);
           
                        
            // The purchase order and invoice summaries are queried with a null first argument over
            // the full SQL datetime range, so no date window narrows them; invoices are limited to
            // unpaid and partially paid.
            var outstanding = this.GetPresentationPurchaseService().GetPurchaseInvoiceSummary(null, SqlDateTime.MinValue.Value, SqlDateTime.MaxValue.Value, InvoiceStatus.UnpaidAndPartiallyPaid);
            // The three summaries are merged with Union, which drops items that are equal under
            // the summary type's equality, and are then sorted ascending by DateOccurred.
            var invoicesAndRefunds = GetPresentationPurchaseService().GetPurchaseReturnsSummary(null);

            //Combine all lists
            container.PurchaseRegisterSummary = outstanding.Union(invoicesAndRefunds).Union(recurring).OrderBy(x => x.DateOccurred).ToList();

            container.SupplierLookups = GetPresentationLookupService().GetAllSupplierLookups().ToList();
            container.LinkedAccountBalance = GetLinkedAccountBalance();
            return composite;
        }

        /// <summary>
        /// Returns 0 when there is no AccountsPayableRTNC default account or it has no account id;
        /// for example, a default whose AccountId is null skips the balance lookup and gives 0.
        /// </summary>
        private decimal GetLinkedAccountBalance()
        {
            var defaultAccount = DefaultAccountSettingsService.GetDefaultAccount(DefaultAccountSettingType.AccountsPayableRTNC);

            if (defaultAccount?.AccountId.HasValue == true)
            {
                return GetAccountService().GetCurrentBalance(defaultAccount.AccountId.Value);
            }

            return 0;
        }

        #endregion
    }
}
