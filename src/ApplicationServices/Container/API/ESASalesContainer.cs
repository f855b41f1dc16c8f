/*
 * Serializable data holder for the ESA sales and purchase screens. It carries preferences, company
 * settings, default account settings, validation rules, card summaries, register summaries and
 * balances. ESASalesContainerService fills the customer fields on its sales path and the supplier
 * fields on its purchase path, and saves default accounts from DefaultAccountSettingList.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	/// <summary>
	/// Contains the data required for sales and purchases operations, including default accounts, cards, register summaries and balances
	/// </summary>
	[Serializable]
	public class ESASalesContainer : IESASalesContainer
	{
		#region Implementation of ICompanyPreferencesObjectContainer

		/// <inheritdoc />
		public ICompanyPreferences CompanyPreferences { get; set; }

		#endregion
		#region Implementation of IUserPreferencesObjectContainer

		/// <inheritdoc />
		public IUserPreferences UserPreferences { get; set; }

		#endregion

		#region Implementation of ICompanySettingsObjectContainer

		/// <inheritdoc />
		public ICompanySettings CompanySettings { get; set; }

		#endregion

		/// <inheritdoc />
		public IEnumerable<IBusinessRuleDescriptor> CompanyPreferenceRules { get; set; }

		/// <inheritdoc />
		public List<IDefaultAccountSetting> DefaultAccountSettingList { get; set; }
		/// <inheritdoc />
		public IEnumerable<IDefaultAccountSetting> DefaultAccountSettings { get; set; }
		/// <summary>
		/// Set only on the sales path, holding card summaries whose Type is Customer.
		/// </summary>
		public IEnumerable<ICardSummary> Customers { get; set; }
		public IEnumerable<ISaleRegisterSummary> SalesRegisterSummary { get; set; }
		/// <summary>
		/// Current balance of the trade debtors control account, or 0 when no such account is set.
		/// </summary>
		public decimal CustomerLinkedAccountBalance { get; set; }
		/// <summary>
		/// Filled from the lookup service's customer card total, not summed from
		/// SalesRegisterSummary.
		/// </summary>
		public decimal CustomerTotalBalance { get; set; }
		/// <summary>
		/// Set only on the purchase path, holding card summaries whose Type is Supplier.
		/// </summary>
		public List<ICardSummary> Suppliers { get; set; }
		public IEnumerable<IPurchaseRegisterSummary> PurchaseRegisterSummary { get; set; }
		public decimal SupplierLinkedAccountBalance { get; set; }
		/// <summary>
		/// Sum of BalanceDue over PurchaseRegisterSummary, so rows removed as returns do not count
		/// toward it.
		/// </summary>
		public decimal SupplierTotalBalance { get; set; }
		public IEnumerable<IBusinessRuleDescriptor> DefaultAccountsRules { get; set; }
	}
}
