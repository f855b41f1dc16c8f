/*
 * Return types for the preferences process. ValidationResults starts as an empty sequence rather
 * than null, and PreferencesGetReturn adds the company preferences.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	public class PreferencesProcessReturn
	{
		public PreferencesProcessReturn()
		{
			ValidationResults = Enumerable.Empty<IValidationResult>();
		}

		public IEnumerable<IValidationResult> ValidationResults { get; set; }
	}

	public class PreferencesGetReturn : PreferencesProcessReturn
	{
		public IIntCompanyPreferences CompanyPreferences { get; set; }
	}
}
