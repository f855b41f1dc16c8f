/*
 * Serializable data holder for the payroll settings screen: payroll settings, tax table state,
 * default accounts, employee lookups, company preferences and the validation rules for preferences
 * and default accounts. It has no logic, and the container service sets every property when the
 * composite is set up.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// This container holds following data together
    /// > payroll settings
    /// > tax table revision date.
    /// </summary>
    [Serializable]
    public class ESAPayrollContainer : IESAPayrollContainer
    {
        /// <summary>
        /// True only when stored settings were found; otherwise PayrollSettings holds a fresh item
        /// from GetNewItem.
        /// </summary>
        public bool HavePayrollSetting { get; set; }
        
        public bool IsPayrollLoaded { get; set; }

        public DateTime? TaxTableRevisionDate { get; set; }

        public IPayrollSettings PayrollSettings { get; set; }

        public IList<IDefaultAccountSetting> DefaultAccountSetting { get; set; }

        public IList<ICardLookup> AllEmployeeLookups { get; set; }

        public ICompanyPreferences CompanyPreferences { get; set; }

        public IList<IBusinessRuleDescriptor> CompanyPreferenceRules { get; set; }

        public IList<IBusinessRuleDescriptor> DefaultAccountsRules { get; set; }
    }
}
