/*
 * Loads and saves the payroll settings container. Setup runs the base class and the company, user
 * and company-settings helpers first, then fills each container property from a domain service.
 * Each service is created on first use and cached in a field for the life of this object. Saving
 * runs in a fixed order: company preferences, then default accounts one at a time, then payroll
 * settings through the base class's UpdateServiceObject. The first stage with an error, or with
 * any result while warnings are not ignored, ends the save and its results are returned; a
 * separate call deletes an employee card.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// The implementation calls on the domain service resposible for the object composition
    /// </summary>
    [RegisterProfiledType(typeof(IESAPayrollContainerService))]
    [EndpointContract(typeof(IESAPayrollContainerService))]
    public class ESAPayrollContainerService :
        ObjectContainerBusinessServiceBase<ESAPayrollContainer, IESAPayrollContainer>,
        IESAPayrollContainerService
    {
        /// <summary>
        /// Each of these references starts null and is filled by the matching Get...Service method
        /// on its first call.
        /// </summary>
        private ICompanyPreferencesService _companyPreferencesService;
        private IIntPayrollSettingsService _payrollSettingsService;
        private ITaxTableService _taxTableService;
        private IDefaultAccountSettingsService _defaultAccountSettingsService;
        private IPresentationLookupService _presentationLookupService;
        private ISAPICardService _cardService;
        public ESAPayrollContainerService(ICompanyFile cf) : base(cf)
        {
        }

        protected override void SetupCompositeObject(CompositeObjectBase<ESAPayrollContainer> composite)
        {
            base.SetupCompositeObject(composite);

            SetCompanyPreferences(composite);
            SetUserPreferences(composite);
            SetCompanySettings(composite);


            ESAPayrollContainer container = composite.ObjectContainer;
            // ToList turns the service results into concrete lists, so the serializable container
            // holds data rather than deferred queries.
            container.CompanyPreferenceRules = GetCompanyPreferencesService().GetValidationRules(typeof(ICompanyPreferences)).ToList();
            container.DefaultAccountsRules = GetDefaultAccountSettingsService().GetValidationRules(typeof(IDefaultAccountSetting)).ToList();
            container.CompanyPreferences = GetCompanyPreferencesService().GetPreferences();
            // When no stored settings exist, the container still gets an item from GetNewItem so
            // the screen has something to edit.
            container.PayrollSettings = GetPayrollSettingsService().GetPayrollSettings() ?? GetPayrollSettingsService().GetNewItem();
            // Queries the settings a second time; the flag is true only when a stored record comes
            // back, which lets callers tell the two cases of the line above apart.
            container.HavePayrollSetting = GetPayrollSettingsService().GetPayrollSettings() != null;
            container.TaxTableRevisionDate = GetTaxTableService().GetTaxTableRevisionDate(false);
            container.IsPayrollLoaded = GetTaxTableService().IsTaxTableDataLoaded();
            container.DefaultAccountSetting = GetDefaultAccountSettingsService().GetDefaultAccounts().ToList();
            container.AllEmployeeLookups = GetPresentationLookupService().GetAllEmployeeLookups().ToList();
        }

        private ICompanyPreferencesService GetCompanyPreferencesService()
        {
            // CreateService runs only when the field is still null; later calls return the cached
            // instance, and the other getters below follow the same pattern.
            return _companyPreferencesService ?? (_companyPreferencesService = CreateService<ICompanyPreferencesService>());
        }

        private IIntPayrollSettingsService GetPayrollSettingsService()
        {
            return _payrollSettingsService ?? (_payrollSettingsService = CreateService<IIntPayrollSettingsService>());
        }

        private ITaxTableService GetTaxTableService()
        {
            return _taxTableService ?? (_taxTableService = CreateService<ITaxTableService>());
        }

        private IDefaultAccountSettingsService GetDefaultAccountSettingsService()
        {
            return _defaultAccountSettingsService ?? (_defaultAccountSettingsService = CreateService<IDefaultAccountSettingsService>());
        }

        private IPresentationLookupService GetPresentationLookupService()
        {
            return _presentationLookupService ?? (_presentationLookupService = CreateService<IPresentationLookupService>());
        }

        private ISAPICardService GetCardService()
        {
            return _cardService ?? (_cardService = CreateService<ISAPICardService>());
        }

        /// <summary>
        /// Validates the container's company preferences and stores them with SetPreferences
        /// whenever no result has Error severity, so warnings do not block the store. Null
        /// preferences skip both steps and return an empty sequence, which the caller treats as
        /// success.
        /// </summary>
        private IEnumerable<IValidationResult> SaveChangesCompanyPreference(IESAPayrollContainer container, bool ignoreWarnings)
        {
            IEnumerable<IValidationResult> validationResult = Enumerable.Empty<IValidationResult>();
            if (container.CompanyPreferences == null)
            {
                return validationResult;
            }

            ICompanyPreferencesService service = GetCompanyPreferencesService();
            validationResult = service.Validate(container.CompanyPreferences);

            if (validationResult.Any(x => x.Severity == Severity.Error))
            {
                return validationResult;
            }
            service.SetPreferences(container.CompanyPreferences);
            return validationResult;
        }

        /// <summary>
        /// Validates and updates each default account setting separately, so every item that passes
        /// is handed to UpdateDefaultAccounts before the next one is checked. The first item with
        /// an Error stops the loop and its results are returned; otherwise only the last item's
        /// results are returned. Example: with three items where the second has an error, the first
        /// is updated, the second's errors are returned and the third is never validated.
        /// </summary>
        private IEnumerable<IValidationResult> SaveChangesDefaultAccounts(IESAPayrollContainer container)
        {
            IEnumerable<IValidationResult> validationResult = Enumerable.Empty<IValidationResult>();
            if (container.DefaultAccountSetting.Any())
            {
                foreach (var item in container.DefaultAccountSetting)
                {
                    IDefaultAccountSettingsService service = GetDefaultAccountSettingsService();
                    validationResult = service.Validate(item);
                    if (validationResult.Any(x => x.Severity == Severity.Error))
                    {
                        return validationResult;
                    }
                    service.UpdateDefaultAccounts(new List<IDefaultAccountSetting> { item });
                }

            }
            return validationResult;
        }

        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context,
            IESAPayrollContainer container, bool ignoreWarnings)
        {
            IEnumerable<IValidationResult> validationResult = Enumerable.Empty<IValidationResult>();

            IEnumerable<IValidationResult> companyPreferenceResult = SaveChangesCompanyPreference(container, ignoreWarnings);
            // Example: a single Warning with ignoreWarnings false is returned for the user to
            // confirm; with ignoreWarnings true the save goes on. In both cases the preferences
            // were already stored, because only an Error prevents that.
            if (companyPreferenceResult.Any(x => x.Severity == Severity.Error) || (!ignoreWarnings && companyPreferenceResult.Any()))
            {
                return companyPreferenceResult;
            }

            IEnumerable<IValidationResult> defaultAccountPreferenceResult = SaveChangesDefaultAccounts(container);
            if (defaultAccountPreferenceResult.Any(x => x.Severity == Severity.Error) || (!ignoreWarnings && defaultAccountPreferenceResult.Any()))
            {
                return defaultAccountPreferenceResult;
            }

            IPayrollSettings updatedPayrollSettings;
            // Payroll settings are saved last, through the base-class helper, and its results are
            // returned whatever they contain.
            validationResult = UpdateServiceObject<IIntPayrollSettingsService, IPayrollSettings>(container.PayrollSettings, out updatedPayrollSettings);

            return validationResult;
        }

        /// <summary>
        /// Always reports true once DeleteItem returns; an exception from the card service
        /// propagates instead of producing false.
        /// </summary>
        public bool DeleteEmployeeCard(int cardId)
        {
            GetCardService().DeleteItem(cardId);
            return true;
        }
    }
}
