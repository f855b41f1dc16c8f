/*
 * Builds the customer-balances container returned to the client. Setup, both for a given id and
 * for a new container, fills the sale order, open-invoice and return summaries from the
 * presentation sales service, always with a null customer filter and the widest SQL date range.
 * The two public Get methods refresh the same kind of data on an existing composite and also add
 * the customer card total balance and the balance of the linked default customer-card account.
 * Every dependency service is created on first use and cached in a field for the life of this
 * service instance.
 */
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.Presentation.API;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Services = VALNEVIK.Huxley.Services;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	/// <summary>
	/// Registered as the implementation of IBalancesCustomerContainerService for the InfoHub
	/// product in the Australia compliance region, and exposed as an endpoint for that same
	/// contract.
	/// </summary>
	[BusinessLayer.Framework.Core.RegisterProfiledType(typeof (IBalancesCustomerContainerService), ProductCode.InfoHub, ComplianceRegion.Australia)]
	[ServiceModel.EndpointContract(typeof (IBalancesCustomerContainerService))]
	public class BalancesCustomerContainerService : ObjectContainerBusinessServiceBase
	        <BalancesCustomerContainer, IBalancesCustomerContainer>, IBalancesCustomerContainerService
	{
		/// <summary>
		/// Each of these four fields starts null and is filled by its getter the first time it is
		/// needed.
		/// </summary>
		private Services.API.EntityServices.ISAPIAccountService _accountService;
		private IPresentationSalesService _presentationSalesService;
		private IPresentationLookupService _presentationLookupService;
		private IDefaultAccountSettingsService _defaultAccountSettingsService;

		public BalancesCustomerContainerService(Huxley.API.Core.ICompanyFile cf) : base(cf)
		{
		}

	    /// <summary>
	    /// The base setup runs first, and then company preferences, company settings, user
	    /// preferences and default accounts are applied in that fixed order.
	    /// </summary>
	    protected override void SetupCompositeObject(CompositeObjectBase<BalancesCustomerContainer> composite)
		{
			base.SetupCompositeObject(composite);
			SetCompanyPreferences(composite);
			SetCompanySettings(composite);
			SetUserPreferences(composite);
			SetDefaultAccounts(composite);
		}

        /// <summary>
        /// The id is passed only to the base setup, and the summaries below are fetched with a null
        /// customer id, so they do not vary with id.
        /// </summary>
        protected override void SetupContainerObjectById(BalancesCustomerContainer container, int id)
		{
			base.SetupContainerObjectById(container, id);
            var presentationSalesService = GetPresentationSalesService();
            // SqlDateTime.MinValue and MaxValue span the whole range a SQL Server datetime
            // accepts, so the dates do not exclude any order.
            container.Orders = presentationSalesService.GetSaleOrderSummary(null, SqlDateTime.MinValue.Value, SqlDateTime.MaxValue.Value);
            // Only invoices with the OpenOrInStock status are fetched here.
            container.OpenInvoices = presentationSalesService.GetSaleInvoiceSummary(null, SqlDateTime.MinValue.Value, SqlDateTime.MaxValue.Value, InvoiceStatus.OpenOrInStock);
			container.Returns = presentationSalesService.GetSaleReturnsSummary(customerId: null);

		}

		/// <summary>
		/// A new container gets exactly the same three summaries as the by-id setup.
		/// </summary>
		public override void SetupContainerObjectNewContainer(BalancesCustomerContainer container)
		{
			base.SetupContainerObjectNewContainer(container);
            var presentationSalesService = GetPresentationSalesService();
            container.Orders = presentationSalesService.GetSaleOrderSummary(null, SqlDateTime.MinValue.Value, SqlDateTime.MaxValue.Value);
            container.OpenInvoices = presentationSalesService.GetSaleInvoiceSummary(null, SqlDateTime.MinValue.Value, SqlDateTime.MaxValue.Value, InvoiceStatus.OpenOrInStock);
            container.Returns = presentationSalesService.GetSaleReturnsSummary(customerId: null);
		}

		private Services.API.EntityServices.ISAPIAccountService GetAccountService()
		{
			// The first call creates the service and stores it, and later calls return that stored
			// instance.
			return _accountService ?? (_accountService = CreateService<Services.API.EntityServices.ISAPIAccountService>());
		}

		private IPresentationSalesService GetPresentationSalesService()
		{
			return _presentationSalesService ?? (_presentationSalesService = CreateService<IPresentationSalesService>());
		}

		private IPresentationLookupService GetPresentationLookupService()
		{
			return _presentationLookupService ?? (_presentationLookupService = CreateService<IPresentationLookupService>());
		}

		private IDefaultAccountSettingsService DefaultAccountSettingsService
		{
			get
			{
				return _defaultAccountSettingsService ??
				       (_defaultAccountSettingsService = CreateService<IDefaultAccountSettingsService>());
			}
		}

		protected override void PreValidateContainer(IBalancesCustomerContainer container)
		{
			// This throws only when all three lists are null; an empty list still counts as
			// provided.
			if (container.Orders == null && container.OpenInvoices == null && container.Returns == null)
			{
				throw new System.ArgumentException("You must provide either SalesOrders, Open Invoices or SaleReturnsSummary list to process", "container");
			}
		}

		/// <summary>
		/// Returns null when the base yields no composite or no container; otherwise it overwrites
		/// the three summaries and sets both balances on the container before returning the
		/// composite.
		/// </summary>
		public ICompositeObject<IBalancesCustomerContainer> GetBalancesCustomerContainer(IEnumerable<Huxley.API.Core.IObjectSetVersion> objectSetVersions)
        {
            var compositeObject = base.GetCompositeObject(objectSetVersions);
            if (compositeObject == null) return null;
            var container = compositeObject.ObjectContainer;
            if (container == null) return null;
            var presentationSalesService = GetPresentationSalesService();
            container.Orders = presentationSalesService.GetSaleOrderSummary(null, SqlDateTime.MinValue.Value, SqlDateTime.MaxValue.Value);
			container.OpenInvoices = presentationSalesService.GetSaleInvoiceSummary(null, SqlDateTime.MinValue.Value, SqlDateTime.MaxValue.Value, InvoiceStatus.OpenOrInStock);
			// Calling the getter again returns the instance already cached for the line above.
			container.Returns = GetPresentationSalesService().GetSaleReturnsSummary(customerId: null);
            container.CustomerTotalBalance = GetPresentationLookupService().GetCustomerCardTotalBalance();
			container.LinkedAccountBalance = GetLinkedAccountBalance();
			return compositeObject;
		}

        /// <summary>
        /// Loads invoices of every status into AllInvoices; Orders, OpenInvoices and Returns are
        /// not set here.
        /// </summary>
        public ICompositeObject<IBalancesCustomerContainer> GetBalancesCustomerAllInvoices(IEnumerable<Huxley.API.Core.IObjectSetVersion> objectSetVersions)
        {
            var compositeObject = base.GetCompositeObject(objectSetVersions);
            if (compositeObject == null) return null;
            var container = compositeObject.ObjectContainer;
            if (container == null) return null;
            var presentationSalesService = GetPresentationSalesService();
            container.AllInvoices = presentationSalesService.GetSaleInvoiceSummary(null, SqlDateTime.MinValue.Value, SqlDateTime.MaxValue.Value, InvoiceStatus.All);            
			container.CustomerTotalBalance = GetPresentationLookupService().GetCustomerCardTotalBalance();
            container.LinkedAccountBalance = GetLinkedAccountBalance();
            return compositeObject;
        }

		/// <summary>
		/// Returns the current balance of the account configured as the default
		/// CustomerCardAccount, or 0.00 when no such setting exists or the setting has no account
		/// id.
		/// </summary>
		private decimal GetLinkedAccountBalance()
		{
			var accountSettings = DefaultAccountSettingsService.GetDefaultAccount(DefaultAccountSettingType.CustomerCardAccount);
			if (accountSettings != null && accountSettings.AccountId.HasValue)
			{
				return GetAccountService().GetCurrentBalance(accountSettings.AccountId.Value);
			}
			return 0.00M;
		}
	}
}
