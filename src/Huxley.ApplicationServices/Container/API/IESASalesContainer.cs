/*
 * Gathers what a sales and purchases view needs into one object: preferences, settings, default
 * account settings with their rules, and customers and suppliers with their registers and
 * balances. Every member is a get-and-set property, so the building service fills each one and
 * callers can read or replace any of them.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>Sales and purchases at a glance: default accounts, customers and suppliers, their registers and balances, and the preferences and settings they are kept with.</summary>
    public interface IESASalesContainer : IObjectContainer
    {
        ICompanyPreferences CompanyPreferences { get; set; }
        IUserPreferences UserPreferences { get; set; }
        ICompanySettings CompanySettings { get; set; }
        IEnumerable<IBusinessRuleDescriptor> CompanyPreferenceRules { get; set; }
        List<IDefaultAccountSetting> DefaultAccountSettingList { get; set; }
        IEnumerable<ICardSummary> Customers { get; set; }
        IEnumerable<ISaleRegisterSummary> SalesRegisterSummary { get; set; }
        decimal CustomerLinkedAccountBalance { get; set; }
        decimal CustomerTotalBalance { get; set; }
        /// <summary>
        /// Suppliers is a List but Customers is only an IEnumerable, so suppliers can be added or
        /// removed in place, while customers must be replaced as a whole sequence.
        /// </summary>
        List<ICardSummary> Suppliers { get; set; }
        IEnumerable<IPurchaseRegisterSummary> PurchaseRegisterSummary { get; set; }
        decimal SupplierLinkedAccountBalance { get; set; }
        decimal SupplierTotalBalance { get; set; }
        IEnumerable<IBusinessRuleDescriptor> DefaultAccountsRules { get; set; }
    }
}
