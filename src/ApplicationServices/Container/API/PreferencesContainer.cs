using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	/// <summary>
	/// Contains the user and company preferences
	/// </summary>
	[Serializable]
	public class PreferencesContainer : IPreferencesContainer
	{
		#region Implementation of ICompanyPreferencesObjectContainer

		/// <inheritdoc />
		public IIntCompanyPreferences CompanyPreferences { get; set; }

		#endregion

		#region Implementation of IUserPreferencesObjectContainer

		/// <inheritdoc />
		public IUserPreferences UserPreferences { get; set; }

		#endregion

		/// <inheritdoc />
		public IEnumerable<IBusinessRuleDescriptor> CompanyPreferenceRules { get; set; }

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets if InitialUseMultiCurrency has been set to on (true).
		/// </summary>
		public bool InitialUseMultiCurrencyValue { get; set; }
	}
}
