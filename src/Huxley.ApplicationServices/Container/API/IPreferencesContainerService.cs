/*
 * Declares the preferences service: set a bool preference by name, change one from an old to a new
 * string value, and check whether multi-currency can be turned off.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPreferencesContainerService : IObjectContainerBusinessService<IPreferencesContainer>
    {
        void SetCompanyPreference(string preferenceName, bool newValue);
        
        void ChangeCompanyPreference(string preferenceName, string oldValue, string newValue);
        
        IEnumerable<IValidationResult> CanMulticurrencyBeTurnedOff(IPreferencesContainer container, int? currencyGainLossAccountId);
    }
}
