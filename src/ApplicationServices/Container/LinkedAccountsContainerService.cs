/*
 * Loads, validates and saves the default (linked) account settings held in a
 * LinkedAccountsContainer. On load, GetLinkedAccountContainerObject refills the container's
 * settings from the settings service and rebuilds AccountList by resolving each setting's
 * AccountId. On processing, settings are validated one at a time: the first error stops the run,
 * warnings are collected unless ignored, and each setting that passes is saved before the session
 * is submitted once at the end. Both helper services are created on first use and cached on the
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ServiceModel;
using IDefaultAccountSetting = VALNEVIK.Huxley.API.Entities.IDefaultAccountSetting;
using IAccount = VALNEVIK.Huxley.API.Entities.IAccount;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{

	/// <summary>
	/// Provides loading, validation and saving of the linked (default) account settings.
	/// </summary>
	[RegisterProfiledType(typeof(ILinkedAccountsContainerService), ProductCode.Unknown, ComplianceRegion.Unknown)]
	[EndpointContract(typeof(ILinkedAccountsContainerService))]
	public class LinkedAccountsContainerService : ObjectContainerBusinessServiceBase<LinkedAccountsContainer, ILinkedAccountsContainer>, ILinkedAccountsContainerService
	{
		/// <summary>
		/// Null until GetDefaultAccountSettingsService first creates it; after that the same
		/// instance is reused for this service's lifetime.
		/// </summary>
		Services.API.Core.ISAPIDefaultAccountSettingsService _defaultAccountSettingsService;
		ISAPIAccountService _accountService;

		public LinkedAccountsContainerService( ICompanyFile cf )
			: base( cf )
		{
		}

		/// <summary>
		/// Sets up the interal collection in the composite object (mostly using the Set* helper methods)
		/// </summary>
		/// <param name="composite"></param>
		protected override void SetupCompositeObject(CompositeObjectBase<LinkedAccountsContainer> composite)
		{
			// The base setup runs first so the composite is initialised before the Set* helpers
			// add company, user, account and lookup data.
			base.SetupCompositeObject(composite);

            SetCompanyPreferences(composite);
            SetUserPreferences(composite);
			SetDefaultAccounts(composite);
            SetLookupValues(composite, SetType.PresentationOnly);
        }

        /// <summary>
        /// Sets up a company file with default accounts in an empty container.
        /// </summary>
        public override void SetupContainerObjectNewContainer(LinkedAccountsContainer container)
        {
            base.SetupContainerObjectNewContainer(container);

            // Settings come from the stored defaults, not from the container, so anything the
            // container held before is discarded.
            var existingSettings = GetDefaultAccountSettingsService().GetDefaultAccounts();

            // A new list replaces any existing one, so calling this twice does not duplicate
            // entries.
            container.DefaultAccountSetting = new List<IDefaultAccountSetting>();
            // The loop variable casts each returned item to the concrete DefaultAccountSetting, so
            // an item of another implementing type throws InvalidCastException.
            foreach (DefaultAccountSetting defaultAccountSetting in existingSettings)
            {
                container.DefaultAccountSetting.Add(defaultAccountSetting);
            }

			// AccountList is only emptied here; GetLinkedAccountContainerObject fills it
			// afterwards from the settings.
			if (container.AccountList == null)
			{
				container.AccountList = new List<IAccount>();
			}
			else
			{
				container.AccountList.Clear();
			}
                        
        }

		/// <summary>
		/// Gets the composite object for the requested set version.
		/// When a converter is being processed during an Open, we need to adjust the linked account and the linked account container values.
		/// </summary>
		/// <param name="objectSetVersions">The set version to retrieve</param>
		/// <returns>Linked account container composite object</returns>
		public ICompositeObject<ILinkedAccountsContainer> GetLinkedAccountContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions)
		{
			var compositeObject = GetCompositeObject(objectSetVersions);

			// Null is returned when the composite's container is missing or of another type.
			LinkedAccountsContainer container = compositeObject.ObjectContainer as LinkedAccountsContainer;
			if (container == null)
			{
				return null;
			}
			// Resets the loaded container to the currently stored settings with an empty account
			// list before the accounts are resolved below.
			SetupContainerObjectNewContainer(container);

			//Resolve IDs to objects and repopulate the accounts IList
			foreach (var linkedAccount in container.DefaultAccountSetting)
			{
				// A null AccountId is looked up as 0. Settings whose account is not found are
				// skipped, so AccountList can be shorter than DefaultAccountSetting.
				var account = GetAccountService().GetItemById(linkedAccount.AccountId.GetValueOrDefault());
				if (account != null)
				{
					container.AccountList.Add(account);
				}
			}

			return compositeObject;
		}

	
		private Services.API.Core.ISAPIDefaultAccountSettingsService GetDefaultAccountSettingsService()
		{
			if (_defaultAccountSettingsService == null)
			{
				_defaultAccountSettingsService = this.CreateService<Services.API.Core.ISAPIDefaultAccountSettingsService>();
			}
			return _defaultAccountSettingsService;
		}

		private ISAPIAccountService GetAccountService()
		{
			if (_accountService == null)
			{
				_accountService = this.CreateService<ISAPIAccountService>();
			}
			return _accountService;
		}
		protected override void PreValidateContainer(ILinkedAccountsContainer container)
		{
			if (container.DefaultAccountSetting == null)
			{
				// A null list fails validation before processing; an empty list passes and later
				// saves nothing.
				throw new ArgumentException("You must provide a list of DefaultAccountSettings to process", "LinkedAccountsContainerService");
			}
		}

        /// <summary>
        /// Always returns null; anything that is not an IDefaultAccountSetting is ignored, and a
        /// valid setting is sent to the settings service as a one-item list.
        /// </summary>
        protected object PerformSave(object objectToSave)
        {
            var defaultAccountSetting = objectToSave as IDefaultAccountSetting;

            if (defaultAccountSetting == null)
            {
                return null;
            }

            GetDefaultAccountSettingsService().UpdateDefaultAccounts(new List<IDefaultAccountSetting> { defaultAccountSetting });

            return null;
        }

        protected override IEnumerable<VALNEVIK.Huxley.API.Core.Validation.IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, ILinkedAccountsContainer container, bool ignoreWarnings)
        {
            // With no list, nothing is validated or saved and SubmitChanges is not called.
            if (container.DefaultAccountSetting == null)
            {
                return Enumerable.Empty<VALNEVIK.Huxley.API.Core.Validation.IValidationResult>();
            }

            // assume there are no errors until proven otherwise!
            var container_results = Enumerable.ToList(Enumerable.Empty<VALNEVIK.Huxley.API.Core.Validation.IValidationResult>());

            foreach (var defaultAccountSetting in container.DefaultAccountSetting)
            {
                // Give a validation container
                List<VALNEVIK.Huxley.API.Core.Validation.IValidationResult> results = GetDefaultAccountSettingsService().Validate(defaultAccountSetting).ToList();

                // On the first setting with an error, its results are returned at once. For
                // example, with three settings where the second fails: the first has already been
                // passed to UpdateDefaultAccounts, the third is never validated, and SubmitChanges
                // is not reached.
                if (results.Any(x => x.Severity == VALNEVIK.Huxley.API.Core.Validation.Severity.Error))
                {
                    // Every result for the failing setting, warnings included, gets the setting
                    // type name as its only parameter.
                    results.ToList().ForEach(x => x.Parameters = new object[] { defaultAccountSetting.SettingType.ToString() });
                    container_results.AddRange(results);
                    // there was an error, don't save the whole container.
                    return container_results;
                }

                // Warnings are reported only when not ignored, and they never block the save
                // below.
                if (!ignoreWarnings)
                {
                    if (results.Any(x => x.Severity == Huxley.API.Core.Validation.Severity.Warning))
                    {
                        container_results.AddRange(results);
                    }
                }
                // save what we can
                PerformSave(defaultAccountSetting);
            }

            // flush changes
            session.SubmitChanges();

            // Empty when every setting passed with no reported warnings.
            return container_results;
        }
        
    }
}
