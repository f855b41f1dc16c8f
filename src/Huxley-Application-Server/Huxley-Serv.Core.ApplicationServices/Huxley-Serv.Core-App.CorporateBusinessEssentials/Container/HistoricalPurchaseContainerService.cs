/*
 * Builds and saves historical purchase events. Setup fills the composite with preferences, default
 * accounts, lookups and purchase event validation rules, and adds the default supplier tax status
 * tax code when the preferences are IIntCompanyPreferences. A composite is then set up in one of
 * three ways: an existing event is loaded by id, a blank event is created with the next event id,
 * or a loaded event is turned into its reversal. Processing validates the event, stops on errors
 * or unignored warnings, updates the event through ISAPIPurchaseEventService and submits the
 * session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Exceptions;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Events;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof (IHistoricalPurchaseContainerService), ProductCode.Any, ComplianceRegion.Any)]
    [EndpointContract(typeof (IHistoricalPurchaseContainerService))]
    public class HistoricalPurchaseContainerService :
        ObjectContainerBusinessServiceBase<HistoricalPurchaseContainer, IHistoricalPurchaseContainer>,
        IHistoricalPurchaseContainerService
    {
        /// <summary>
        /// Each of these four fields is filled on first use by its accessor below and is then
        /// reused for the life of this service instance.
        /// </summary>
        private IDefaultAccountSettingsService _defaultAccountSettingsService;
        private IIntPurchaseEventService _purchaseEventService;
		private ISAPITaxCodeService _taxCodeService;
		private ICompanyPreferencesService _companyPreferencesService;

		public HistoricalPurchaseContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        protected override void SetupCompositeObject(CompositeObjectBase<HistoricalPurchaseContainer> composite)
        {
            base.SetupCompositeObject(composite);

            SetCompanyPreferences(composite);
            SetUserPreferences(composite);
            SetDefaultAccounts(composite);    
            SetLookupValues(composite, SetType.TermsOfPaymentFrequency);
            SetLookupValues(composite, SetType.PeriodicPaymentCode); //Preferred start of week
            SetLookupValues(composite, SetType.PublicInvoiceReferenceTypeWithPONumber);

            var container = composite.ObjectContainer;

			container.PurchaseEventRules = GetHistoricalPurchaseService().GetValidationRules(typeof(IPurchaseEvent));

	        // Uses the preferences already on the composite, and fetches them from the preferences
	        // service only when that property is null.
	        var preferences = composite.CompanyPreferences ?? CompanyPreferencesService.GetPreferences();
			var intPreferences = preferences as IIntCompanyPreferences;
			// Without IIntCompanyPreferences there is no tax code id to read, so
			// DefaultSupplierTaxStatusTaxCode stays unset while the rules above are already in
			// place.
			if (intPreferences == null)
			{
				return;
			}
			var defaultSupplierTaxStatusTaxCode = GetTaxCodeService().GetItemById(intPreferences.DefaultSupplierTaxStatusTaxCodeId);
	        container.DefaultSupplierTaxStatusTaxCode = defaultSupplierTaxStatusTaxCode;
        }

        protected override void SetupContainerObjectById(HistoricalPurchaseContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);
            container.HistoricalPurchase = GetHistoricalPurchaseService().GetItemById(id);

            // IsFinanciallyEditable is copied only from events that implement ISAPIPurchaseEvent;
            // for others it keeps its current value, which is false on a new container.
            var purchaseService = container.HistoricalPurchase as ISAPIPurchaseEvent;
            if (purchaseService != null)
            {
                container.IsFinanciallyEditable = purchaseService.IsFinanciallyEditable;
            }           
        }

        public override void SetupContainerObjectNewContainer(HistoricalPurchaseContainer container)
        {
            base.SetupContainerObjectNewContainer(container);

            var service = GetHistoricalPurchaseService();
            var accountSettingsService = GetDefaultAccountSettingsService();

            // The next event id is read once and written to both the container and the new event,
            // so the two match.
            container.NextEventId = service.GetNextEventId();
            container.HistoricalPurchase = service.GetNewItem();
            // New events start with one blank historical line, and their account is the default
            // core banking account.
            container.HistoricalPurchase.Lines.Add(service.GetNewHistoricalLine());
            container.HistoricalPurchase.AccountId = accountSettingsService.GetDefaultAccount(DefaultAccountSettingType.CoreBanking).AccountId;
            container.HistoricalPurchase.EventId = container.NextEventId;
        }

        /// <summary>
        /// Loads the composite for the id through the normal setup, then replaces its purchase with
        /// the service's reversal of that purchase, numbered with a freshly read next event id.
        /// Returns null when no composite is found or when its container is not a
        /// HistoricalPurchaseContainer.
        /// </summary>
        public ICompositeObject<IHistoricalPurchaseContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
        {
            var composite = GetCompositeObjectById(objectSetVersions, id);
            if (composite == null)
            {
                return null;
            }

            var container = composite.ObjectContainer as HistoricalPurchaseContainer;
            if (container == null)
            {
                return null;
            }

            // container and composite.ObjectContainer are the same object, so the reversal is
            // built from the event just loaded and overwrites it.
            container.HistoricalPurchase = GetHistoricalPurchaseService().GetReversal(composite.ObjectContainer.HistoricalPurchase);
            container.NextEventId = GetHistoricalPurchaseService().GetNextEventId();
            container.HistoricalPurchase.EventId = container.NextEventId;

            var purchaseService = container.HistoricalPurchase as ISAPIPurchaseEvent;
            if (purchaseService != null)
            {
                container.IsFinanciallyEditable = purchaseService.IsFinanciallyEditable;
            }

            return composite;
        }

        private IDefaultAccountSettingsService GetDefaultAccountSettingsService()
        {
            return _defaultAccountSettingsService ?? (_defaultAccountSettingsService = CreateService<IDefaultAccountSettingsService>());
        }

        private IIntPurchaseEventService GetHistoricalPurchaseService()
        {
            return _purchaseEventService ?? (_purchaseEventService = CreateService<IIntPurchaseEventService>());
        }

		private ISAPITaxCodeService GetTaxCodeService()
		{
			return _taxCodeService ?? (_taxCodeService = CreateService<ISAPITaxCodeService>());
		}

		private ICompanyPreferencesService CompanyPreferencesService
		{
			get { return _companyPreferencesService ?? (_companyPreferencesService = CreateService<ICompanyPreferencesService>()); }
		}

        /// <summary>
        /// Rejects a container without an event by throwing an ArgumentException before processing
        /// runs.
        /// </summary>
        protected override void PreValidateContainer(IHistoricalPurchaseContainer container)
        {
            if (container.HistoricalPurchase == null)
            {
                throw new ArgumentException("You must provide an Historical Purchase to process", "container");
            }
        }

        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IHistoricalPurchaseContainer container, bool ignoreWarnings)
        {
            var historicalPurchase = container.HistoricalPurchase;
            if (historicalPurchase == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }

            // The validation results are put into an array so that both severity checks below read
            // one fixed set of results.
            var results = ValidateObject(container.HistoricalPurchase, session, context).ToArray();
            if (results.Any(x => x.Severity == Severity.Error)) { return results; }

            // When ignoreWarnings is true, warnings alone do not stop the update.
            if (ignoreWarnings == false)
            {
                // if there are warnings return the results, we are not processing.
                if (results.Any(x => x.Severity == Severity.Warning)) { return results; }
            }

            IPurchaseEvent entity;
            // The update results replace the validation results, so ignored warnings are not in
            // the returned sequence. The container then holds the entity the update produced
            // instead of the one submitted.
            results = UpdateServiceObject<ISAPIPurchaseEventService, IPurchaseEvent>(historicalPurchase, out entity).ToArray();
            container.HistoricalPurchase = entity;

            // Reached only when validation allowed the update; each early return above leaves the
            // session unsubmitted.
            session.SubmitChanges();

            return results;
        }
    }
}
