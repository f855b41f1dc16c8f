/*
 * Loads and saves a company's email sending profile along with per-user default invoice form
 * choices. Setup fills the container with the company preferences and a default send-email
 * profile; when none is stored, it creates a new profile flagged IsNew. On save, PerformProcessing
 * validates the preferences and stops on errors, or on warnings unless ignoreWarnings is set. Only
 * after that check passes does it write the invoice form values as user string properties, record
 * them as last used forms, and run the preferences process on a PreferencesContainer that wraps
 * the same preferences.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Services.API;
using VALNEVIK.Huxley.Services.API.Validation;
using System.ServiceModel;
using VALNEVIK.ARLive.Dynamic;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(ICompanySendEmailProfileContainerService))]
    [EndpointContract(typeof(ICompanySendEmailProfileContainerService))]
    public class CompanySendEmailProfileContainerService : ObjectContainerBusinessServiceBase<CompanySendEmailProfileContainer, ICompanySendEmailProfileContainer>, ICompanySendEmailProfileContainerService
    {
        /// <summary>
        /// These are the user property names that UpdateLastUsedFormsValues maps to the four
        /// invoice form types. Any other key in DefaultInvoiceFormValues is still written as a user
        /// property but gets no last used form entry.
        /// </summary>
        private const string UserPropertyInvItem = "INV_Item";
        private const string UserPropertyInvService = "INV_Service";
        private const string UserPropertyInvProfessional = "INV_Professional";
        private const string UserPropertyInvTimeBilling = "INV_TimeBilling";

        private ICompanyPreferencesService _companyPreferencesService;

        public CompanySendEmailProfileContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        protected override void SetupCompositeObject(CompositeObjectBase<CompanySendEmailProfileContainer> composite)
        {
            base.SetupCompositeObject(composite);
            var container = composite.ObjectContainer;

            // The cast requires the preferences service to return an IIntCompanyPreferences; any
            // other type throws InvalidCastException.
            container.CompanyPreferences = (IIntCompanyPreferences)GetPreferencesService().GetPreferences();
            ICompanySendEmailProfile defaultSendEmailProfile = GetCompanyDefaultSendEmailProfile();
            // When no default profile is stored, a new dynamic instance is created and its IsNew
            // flag is set, so the container holds a profile object even for a company that has
            // none yet.
            if (defaultSendEmailProfile == null)
            {
                defaultSendEmailProfile = ARLiveDynamicType<ICompanySendEmailProfile>.NewInstance();
                ((dynamic)defaultSendEmailProfile).IsNew = true;
            }

            // The profile is attached to the preferences object, so on save it travels with
            // CompanyPreferences into validation and into the preferences process.
            container.CompanyPreferences.DefaultSendEmailProfile = defaultSendEmailProfile;

            SetCompanySettings(composite);
        }

        protected override void PreValidateContainer(ICompanySendEmailProfileContainer container)
        {
            if (container.CompanyPreferences == null)
            {
                throw new System.ArgumentException("You must provide a company preferences to process", "container");
            }
        }

        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, ICompanySendEmailProfileContainer container, bool ignoreWarnings)
        {
            // Only the preferences are validated here. ToList materialises the results so that the
            // two severity checks below do not enumerate the validation again.
            var composedValidationResults = ValidateObject(container.CompanyPreferences, session, context).ToList();

            // return if have any normal errors
            if (composedValidationResults.Any(x => x.Severity == Severity.NormalError))
            {
                return composedValidationResults;
            }

            // return if is a warning and ignore warnings does not apply  
            if (!ignoreWarnings)
            {
                if (composedValidationResults.Any(x => x.Severity == Severity.Warning))
                {
                    return composedValidationResults;
                }
            }
            // DefaultInvoiceFormValues must not be null, since both calls iterate over it. The
            // user properties and last used forms are written before the preferences process runs,
            // so they stay stored even if that process then reports errors.
            SetStringUserProperty(container.DefaultInvoiceFormValues);
            UpdateLastUsedFormsValues(container.DefaultInvoiceFormValues);
            API.IPreferencesContainer preferencesContainer = TransformContainer(container);
            var processContainerReturn = ProcessPreferencesNewStack(preferencesContainer, ignoreWarnings);

            if (processContainerReturn == null)
            {
                throw new System.InvalidOperationException("CompanySendEmailProfile container service returned no value");
            }
            return processContainerReturn;
        }

        /// <summary>
        /// Runs the named preferences process through RunNewStack.Execute and returns only its
        /// ValidationResults.
        /// </summary>
        private IEnumerable<IValidationResult> ProcessPreferencesNewStack(API.IPreferencesContainer container, bool ignoreWarnings)
        {
            var process = RunNewStack.Execute<PreferencesProcessReturn>("InvokeProcessPreferences", CompanyFile, container, true);
            
            return process.ValidationResults;
        }

        private CompanySendEmailProfileProcessReturn RunInNewStack(ICompanyFile companyFile, ICompanySendEmailProfileContainer container,
           bool ignoreWarnings)
        {
            return RunNewStack.Execute<CompanySendEmailProfileProcessReturn>("InvokeCompanySendEmailProfileProcess", companyFile, container, true);
        }

        /// <summary>
        /// Returns the stored default send-email profile. SetupCompositeObject treats a null result
        /// as meaning that no profile is stored.
        /// </summary>
        public ICompanySendEmailProfile GetCompanyDefaultSendEmailProfile()
        {
            return RunNewStack.Execute<ICompanySendEmailProfile>("InvokeGetCompanyDefaultSendEmailProfile", CompanyFile);
        }

        /// <summary>
        /// Takes the CompanySendEmailProfile out of the return object fetched for the given default
        /// sender id.
        /// </summary>
        public ICompanySendEmailProfile GetCompanySendEmailProfileByDefaultEmailSenderId(int defaultSenderId)
        {
            var process = GetCompanySendEmailProfileByDefaultEmailSenderIdNewStack(CompanyFile, defaultSenderId);

            return process.CompanySendEmailProfile;
        }

        private CompanySendEmailProfileGetReturn GetCompanySendEmailProfileByDefaultEmailSenderIdNewStack(ICompanyFile companyFile, int defaultSenderId)
        {
            return RunNewStack.Execute<CompanySendEmailProfileGetReturn>("InvokeGetCompanySendEmailProfileByDefaultEmailSenderId", companyFile, defaultSenderId);
        }

        public IEnumerable<ICompanySendEmailProfile> GetCompanySendEmailProfiles()
        {
            return GetCompanySendEmailProfilesNewStack(CompanyFile).CompanySendEmailProfiles;
        }

        private CompanySendEmailProfileGetReturn GetCompanySendEmailProfilesNewStack(ICompanyFile companyFile)
        {
            return RunNewStack.Execute<CompanySendEmailProfileGetReturn>("InvokeGetCompanySendEmailProfiles", companyFile);
        }

        /// <summary>
        /// Stores formName as the last used form of formType through the same named operation that
        /// CompanyDefaultFormContainerService uses. The returned object is discarded.
        /// </summary>
        public void SetStoredLastUsedFormsValue(CompanyDefaultFormType formType, string formName)
        {
            RunNewStack.Execute<CompanyDefaultFormProcessReturn>("InvokeSetCompanyDefaultFormByFormType", CompanyFile, formType, formName);
        }

        /// <summary>
        /// Creates the preferences service on first use and keeps it in the field for later calls
        /// on this instance.
        /// </summary>
        private ICompanyPreferencesService GetPreferencesService()
        {
            return _companyPreferencesService ?? (_companyPreferencesService = this.CreateService<ICompanyPreferencesService>());
        }

        /// <summary>
        /// Wraps the same CompanyPreferences reference in a PreferencesContainer for the
        /// preferences process. DefaultInvoiceFormValues is not carried over.
        /// </summary>
        private API.IPreferencesContainer TransformContainer(ICompanySendEmailProfileContainer container)
        {
            return new PreferencesContainer
            {
                CompanyPreferences = container.CompanyPreferences
            };
        }
        /// <summary>
        /// Sorts the pairs into properties to insert and properties to update, then makes at most
        /// one insert call and one update call. Example: if INV_Item is already stored and
        /// INV_Service is not, INV_Item is updated in place and INV_Service is created for the
        /// current user.
        /// </summary>
        private void SetStringUserProperty(IEnumerable<KeyValuePair<string, string>> userProperties)
        {
            IUserPropertyService userPropertyService = this.CreateService<IUserPropertyService>();
            var newUserPropertyStrings = new List<IUserProperty>();
            var existingProperties = new List<IUserProperty>();

            foreach (var property in userProperties)
            {
                // Create new user property String or update
                var userPropertyString = (IUserPropertyString)userPropertyService.GetPropertyByName(property.Key);

                if (userPropertyString == null)
                {
                    userPropertyString = userPropertyService.GetNewUserPropertyString(property.Key, CompanyFile.CurrentUser.Id, property.Value);
                    newUserPropertyStrings.Add(userPropertyString);
                }
                else
                {
                    userPropertyString.Value = property.Value;
                    existingProperties.Add(userPropertyString);
                }
            }
            // An empty list skips its service call, so an empty input makes no insert call and no
            // update call.
            if (newUserPropertyStrings.Count > 0)
            {
                userPropertyService.InsertProperties(newUserPropertyStrings);
            }

            if (existingProperties.Count > 0)
            {
                userPropertyService.UpdateProperties(existingProperties);
            }
        }

        /// <summary>
        /// Each recognised key makes its own stored-value call, so four matching keys mean four
        /// separate executions. The switch skips keys it does not recognise.
        /// </summary>
        private void UpdateLastUsedFormsValues(IEnumerable<KeyValuePair<string, string>> formValues)
        {
            foreach (var item in formValues)
            {
                switch (item.Key)
                {
                    case UserPropertyInvService:
                        SetStoredLastUsedFormsValue(CompanyDefaultFormType.InvoiceService, item.Value);
                        break;
                    case UserPropertyInvItem:
                        SetStoredLastUsedFormsValue(CompanyDefaultFormType.InvoiceItem, item.Value);
                        break;
                    case UserPropertyInvProfessional:
                        SetStoredLastUsedFormsValue(CompanyDefaultFormType.InvoiceProfessional, item.Value);
                        break;
                    case UserPropertyInvTimeBilling:
                        SetStoredLastUsedFormsValue(CompanyDefaultFormType.InvoiceTimeBilling, item.Value);
                        break;
                }
            }
        }
    }
}
