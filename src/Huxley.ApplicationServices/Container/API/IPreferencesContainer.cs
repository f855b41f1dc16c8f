/*
 * Declares the preferences container: company and user preferences, the company preference rules,
 * and a flag holding the initial multi-currency value.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPreferencesContainer : IObjectContainer
    {
        IIntCompanyPreferences CompanyPreferences { get; set; }
        IUserPreferences UserPreferences { get; set; }
        IEnumerable<IBusinessRuleDescriptor> CompanyPreferenceRules { get; set; }
        bool InitialUseMultiCurrencyValue { get; set; }
    }
}
