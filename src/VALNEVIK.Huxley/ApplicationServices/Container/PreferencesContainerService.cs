/*
 * Loads and saves the preferences for a company file. SetupCompositeObject fills a
 * PreferencesContainer with the company preferences, the current user's preferences, the company
 * preference validation rules and a send email profile, and records whether multicurrency was on
 * at load time. PerformProcessing validates the company preferences and then the user preferences,
 * stopping on errors or on warnings that are not ignored. When multicurrency has gone from off to
 * on, it creates the currency gain/loss account and the currency list. It then saves the user
 * preferences, submits the session and hands the container to the "InvokeProcessPreferences"
 * operation. Two public methods change a single named company preference by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.ARLive.Dynamic;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.ApplicationServices.EasyAdd;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.Utilities.General;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	/// <summary>
	/// Service class for Preferences (eg. company file)
	/// </summary>
	[RegisterProfiledType(typeof(IPreferencesContainerService))]
	[EndpointContract(typeof(IPreferencesContainerService))]
	public class PreferencesContainerService : ObjectContainerBusinessServiceBase<PreferencesContainer, IPreferencesContainer>, IPreferencesContainerService

	{
		/// <summary>
		/// Each of these fields is null until its getter below first creates the service, and the
		/// field is reused after that.
		/// </summary>
		private ICompanyPreferencesService _companyPreferencesService;
		private IUserPreferencesService _userPreferencesService;
		private IDefaultAccountSettingsService _defaultAccountSettingsService;
		private IIntAccountService _accountService;
		private IIntCurrencyService _currencyService;
		private IEasyAddAccountService _easyAddAccountService;
		private IIntCardService _cardService;
		private IPresentationService _presentationService;

		#region Constructor
		/// <summary>
		/// Creates a new instance of the <see cref="PreferencesContainerService"/> class.
		/// </summary>
		/// <param name="cf">The <see cref="ICompanyFile"/> to use</param>
		public PreferencesContainerService(ICompanyFile cf) : base(cf)
		{
		}
		#endregion

		#region Public Methods
		#region SetCompanyPreferenceInformation

		/// <summary>
		/// Sets a bool value in the CompanyPreferences, using reflection
		/// </summary>
		public void SetCompanyPreference(string preferenceName, bool newValue)
		{
			var preferencesService = GetPreferencesService();
			var preferences = preferencesService.GetPreferences();

			// GetProperty looks up a public property with exactly this name, matching case, on the
			// runtime type of the preferences object; null means no property has that name.
			var prop = preferences.GetType().GetProperty(preferenceName);
			if (prop == null)
			{
				throw new HuxleyApplicationException(ExceptionCodes.Validation_NoFeatureService,
													 "The specified Company Preference '" + preferenceName + "' cannot be found.");
			}
			// SetValue throws if the property cannot take a bool. The change only lasts once
			// SetPreferences writes the object back.
			prop.SetValue(preferences, newValue);
			preferencesService.SetPreferences(preferences);
		}

		/// <summary>
		/// Sets a string value in the CompanyPreferences, using reflection
		/// </summary>
		public void ChangeCompanyPreference(string preferenceName, string oldValue, string newValue)
		{
			var preferencesService = GetPreferencesService();
			var preferences = preferencesService.GetPreferences();

			var prop = preferences.GetType().GetProperty(preferenceName);
			if (prop == null)
			{
				throw new HuxleyApplicationException(ExceptionCodes.Validation_NoFeatureService,
													 "The specified Company Preference '" + preferenceName + "' cannot be found.");
			}
			// The cast throws InvalidCastException if the named property is not a string.
			var value = (string)prop.GetValue(preferences);
			// Clearing a value that is not empty needs the caller to pass the current value as
			// oldValue. For example, with a current value of "ABC", a newValue of "" and an
			// oldValue of "XYZ", this throws, while an oldValue of "ABC" clears it. Replacing the
			// value with another non-empty one needs no matching oldValue.
			if (!String.IsNullOrEmpty(value) && String.IsNullOrEmpty(newValue) && oldValue != value)
			{
				throw new HuxleyValidationException(new ValidationResult(ValidationCodes.InvalidValue, Severity.Error),
													"Existing value must be provided to enable reset.");
			}
			prop.SetValue(preferences, newValue);
			preferencesService.SetPreferences(preferences);
		}
		#endregion

		#endregion

		#region Overriden Methods

		protected override void SetupCompositeObject(CompositeObjectBase<PreferencesContainer> composite)
		{
			base.SetupCompositeObject(composite);

			var container = composite.ObjectContainer;
			// Because GetPreferencesService caches its service, the validation rules two lines
			// below come from the same service instance.
			container.CompanyPreferences = (IIntCompanyPreferences)GetPreferencesService().GetPreferences();
			container.UserPreferences = GetUserPreferencesService().GetPreferences(((IEntity)CompanyFile.CurrentUser).Id);
			container.CompanyPreferenceRules = ((IValidator)GetPreferencesService()).GetValidationRules(typeof(IIntCompanyPreferences));

			// This snapshot is compared in PerformProcessing to spot the change from off to on.
			container.InitialUseMultiCurrencyValue = container.CompanyPreferences.UseMultiCurrency;
			var emailProfile = GetCompanySendEmailProfileContainerService().GetCompanySendEmailProfiles().FirstOrDefault();
			// Only the first profile returned is used. If there is none, a new instance flagged
			// IsNew = true is put in its place, so DefaultSendEmailProfile is never left null.
			if (emailProfile == null)
			{
				emailProfile = ARLiveDynamicType<ICompanySendEmailProfile>.NewInstance();
				((dynamic)emailProfile).IsNew = true;
			}

			container.CompanyPreferences.DefaultSendEmailProfile = emailProfile;

			// These run last, once the preferences and email profile are already on the container.
			SetCompanySettings(composite);
			SetDefaultAccounts(composite);
		}

		protected override void PreValidateContainer(IPreferencesContainer container)
		{
			// A missing CompanyPreferences is rejected here, before any validation or saving.
			if (container.CompanyPreferences == null)
			{
				throw new ArgumentException(@"You must provide a company preferences to process", nameof(container));
			}
		}

		protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IPreferencesContainer container, bool ignoreWarnings)
		{
			// Each check returns early without saving anything. For example, if the company
			// preferences give one warning and ignoreWarnings is false, only that warning is
			// returned and the user preferences are not even validated.
			var validationResults = ValidateObject(container.CompanyPreferences, session, context);
			if (validationResults.Any(x => x.Severity == Severity.Error))
				return validationResults;
			if (!ignoreWarnings && validationResults.Any(x => x.Severity == Severity.Warning))
				return validationResults;

			// User preferences are optional. When they are null, they are neither validated nor
			// saved.
			if (container.UserPreferences != null)
			{
				validationResults = ValidateObject(container.UserPreferences, session, context);
				if (validationResults.Any(x => x.Severity == Severity.Error))
					return validationResults;
				if (!ignoreWarnings && validationResults.Any(x => x.Severity == Severity.Warning))
					return validationResults;
			}

			// Only the change from false to true creates anything. If the value stays on, or is
			// turned off, these steps are skipped.
			if (container.InitialUseMultiCurrencyValue == false && container.CompanyPreferences.UseMultiCurrency)
			{
				CreateCurrencyGainLossAccount();
				CreateCurrencyList();
			}

			if (container.UserPreferences != null)
				GetUserPreferencesService().SetPreferences(container.UserPreferences);

			// Changes are submitted before the new-stack call. Its results replace the earlier
			// ones, so any warnings that were ignored above are not returned.
			session.SubmitChanges();
			validationResults = ProcessPreferencesNewStack(container, ignoreWarnings);
			return validationResults;
		}

		private IEnumerable<IValidationResult> ProcessPreferencesNewStack(IPreferencesContainer container, bool ignoreWarnings)
		{
			// Runs the "InvokeProcessPreferences" operation with the company file and the
			// container, and returns the ValidationResults from the PreferencesProcessReturn it
			// gives back.
			return RunNewStack.Execute<PreferencesProcessReturn>(
				"InvokeProcessPreferences",
				CompanyFile,
				container,
				true).ValidationResults;
		}

		private void CreateCurrencyGainLossAccount()
		{
			var accountService = GetDefaultAccountSettingsService();
			// Finds the default account setting for exchange rate variance.
			var currencyGainLossSetting = accountService.GetDefaultAccounts().ToList().FirstOrDefault(a => a.SettingType == DefaultAccountSettingType.ExchangeRateVarianceAccountId);

			// Nothing happens if that setting does not exist or already points at an account.
			// Turning multicurrency on a second time therefore adds no second account.
			if (currencyGainLossSetting == null || currencyGainLossSetting.AccountId != null)
				return;

			// The new account's id is stored in the setting, and only that one setting is passed
			// back for update.
			var account = GetAccountService().InsertCurrencyGainLossAccount();
			currencyGainLossSetting.AccountId = account.Id;

			accountService.UpdateDefaultAccounts(new List<IDefaultAccountSetting> { currencyGainLossSetting });
		}

		private void CreateCurrencyList()
		{
			GetCurrencyService().CreateCurrencyList();
		}

		private IEnumerable<IValidationResult> DeleteCurrencyGainLossAccount(IPreferencesContainer container)
		{
			var cglAccountId = GetCurrencyGainLossAccountId();
			var results = CanMulticurrencyBeTurnedOff(container, cglAccountId).ToList();

			if (results.Any(x => x.Severity == Severity.Error))
			{
				throw new HuxleyValidationException(results, "You cannot turn off multicurrency.");
			}

			if (cglAccountId != null)
				GetAccountService().DeleteCurrencyGainLossAccount((int)cglAccountId);

			return Enumerable.Empty<IValidationResult>();
		}

		private int? GetCurrencyGainLossAccountId()
		{
			return GetDefaultAccountSettingsService().GetDefaultAccount(DefaultAccountSettingType.ExchangeRateVarianceAccountId).AccountId;
		}

		/// <summary>
		/// The checks run in order, and the method returns at the first one that fails, holding a
		/// single error on UseMultiCurrency. An empty list means multicurrency can be turned off.
		/// For example, a gain/loss account with a balance of -5.00 gives only
		/// CurrencyGainLossAccountHasBalance, even if foreign currency accounts also exist.
		/// </summary>
		public IEnumerable<IValidationResult> CanMulticurrencyBeTurnedOff(IPreferencesContainer container, int? currencyGainLossAccountId)
		{
			var results = new List<IValidationResult>();

			var accountService = GetAccountService();
			// The balance check is skipped when no account id is given. Any nonzero balance,
			// positive or negative, fails it.
			if (currencyGainLossAccountId.HasValue && accountService.GetCurrentBalance((int)currencyGainLossAccountId) != 0.0M)
			{
				results.Add(new ValidationResult
				{
					Code = ValidationCodes.CurrencyGainLossAccountHasBalance,
					Severity = Severity.Error,
					BusinessObject = container.CompanyPreferences,
					PropertyName = "UseMultiCurrency"
				});
				return results;
			}

			var foreignCurrencyAccounts = accountService.GetForeignCurrencyAccounts();
			// A null result is treated the same as having no foreign currency accounts.
			if (foreignCurrencyAccounts != null && foreignCurrencyAccounts.Any())
			{
				results.Add(new ValidationResult
				{
					Code = ValidationCodes.CompanyHasForeignCurrencyAccounts,
					Severity = Severity.Error,
					BusinessObject = container.CompanyPreferences,
					PropertyName = "UseMultiCurrency"
				});
				return results;
			}

			var cardService = GetCardService();
			var foreignCurrencyCards = cardService.GetAllForeignCurrencyCards();
			if (foreignCurrencyCards.IsNotEmpty())
			{
				results.Add(new ValidationResult
				{
					Code = ValidationCodes.CompanyHasForeignCurrencyCards,
					Severity = Severity.Error,
					BusinessObject = container.CompanyPreferences,
					PropertyName = "UseMultiCurrency"
				});
				return results;
			}

			// Foreign currency journal transactions are checked last. This is the only check that
			// does not return early, since the list is returned right after it anyway.
			var journalTransactionService = GetPresentationService();
			if (journalTransactionService.AnyForeignCurrencyJournalTransactions())
			{
				results.Add(new ValidationResult
				{
					Code = ValidationCodes.CompanyHasForeignCurrencyJournals,
					Severity = Severity.Error,
					BusinessObject = container.CompanyPreferences,
					PropertyName = "UseMultiCurrency"
				});
			}
			return results;
		}

		#region Helper Methods

		/// <summary>
		/// Unlike the getters below, this one is not cached, so it creates a new service on every
		/// call.
		/// </summary>
		private ICompanySendEmailProfileContainerService GetCompanySendEmailProfileContainerService()
		{
			return CreateService<ICompanySendEmailProfileContainerService>();
		}

		private ICompanyPreferencesService GetPreferencesService()
		{
			// Creates the service on first use and keeps it in its field for every later call on
			// this instance.
			return _companyPreferencesService ?? (_companyPreferencesService = CreateService<ICompanyPreferencesService>());
		}

		private IUserPreferencesService GetUserPreferencesService()
		{
			return _userPreferencesService ?? (_userPreferencesService = CreateService<IUserPreferencesService>());
		}

		private IDefaultAccountSettingsService GetDefaultAccountSettingsService()
		{
			return _defaultAccountSettingsService ?? (_defaultAccountSettingsService = CreateService<IDefaultAccountSettingsService>());
		}

		private IIntAccountService GetAccountService()
		{
			return _accountService ?? (_accountService = CreateService<IIntAccountService>());
		}

		private IIntCurrencyService GetCurrencyService()
		{
			return _currencyService ?? (_currencyService = CreateService<IIntCurrencyService>());
		}

		private IEasyAddAccountService GetEasyAddAccountService()
		{
			return _easyAddAccountService ?? (_easyAddAccountService = CreateService<IEasyAddAccountService>());
		}

		private IIntCardService GetCardService()
		{
			return _cardService ?? (_cardService = CreateService<IIntCardService>());
		}

		private IPresentationService GetPresentationService()
		{
			return _presentationService ?? (_presentationService = CreateService<IPresentationService>());
		}

		#endregion

		#endregion
	}
}
