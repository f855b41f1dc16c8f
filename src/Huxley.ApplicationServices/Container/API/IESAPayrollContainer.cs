/*
 * Gathers payroll settings, default account settings, employee lookups and company preferences,
 * with business rule lists only for the preferences and the default accounts.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IESAPayrollContainer : IObjectContainer
    {
        bool HavePayrollSetting { get; set; }
        bool IsPayrollLoaded { get; set; }
        /// <summary>
        /// Nullable, so a missing revision date is null rather than a default DateTime.
        /// </summary>
        DateTime? TaxTableRevisionDate { get; set; }
        IPayrollSettings PayrollSettings { get; set; }
        IList<IDefaultAccountSetting> DefaultAccountSetting { get; set; }
        IList<ICardLookup> AllEmployeeLookups { get; set; }
        ICompanyPreferences CompanyPreferences { get; set; }
        IList<IBusinessRuleDescriptor> CompanyPreferenceRules { get; set; }
        IList<IBusinessRuleDescriptor> DefaultAccountsRules { get; set; }
    }
}
