/*
 * Builds and processes the prepare-bank-deposit container. It fills the container with a cash
 * receipt event, the next event number and previously selected row ids, and later validates and
 * saves that cash receipt. Selected ids live in two stores under the same key: the selected-item
 * store and a comma-separated company property. Reads merge both stores, while
 * SavedSelectedItemIds writes only to the item store and blanks the property. The four helper
 * services are created lazily on first use and then cached in fields for the life of this
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Utilities.General;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [VALNEVIK.Huxley.BusinessLayer.Framework.Core.RegisterProfiledType(typeof(VALNEVIK.Huxley.ApplicationServices.Container.API.IPrepareBankDepositContainerService), VALNEVIK.Huxley.API.Configuration.ProductCode.Minimum, VALNEVIK.Huxley.API.Configuration.ComplianceRegion.NotApplicable)]
    [VALNEVIK.Huxley.ServiceModel.EndpointContract(typeof(VALNEVIK.Huxley.ApplicationServices.Container.API.IPrepareBankDepositContainerService))]
    public class PrepareBankDepositContainerService : ObjectContainerBusinessServiceBase<PrepareBankDepositContainer, IPrepareBankDepositContainer>, IPrepareBankDepositContainerService
    {
	    /// <summary>
	    /// The selected-item store and the company property share this key, so reading and saving
	    /// selected rows must both use this same value.
	    /// </summary>
	    public const string PBD_SELECTEDROWS = "PBD.SelectedRows";
        private VALNEVIK.Huxley.API.Services.Core.ICompanyPropertyService _companyPropertyService;
        private VALNEVIK.Huxley.API.Services.Core.ISelectedItemStoreService _selectedItemStoreService;
        private IPresentationService _presentationService;
        private ISAPICashReceiptEventService _cashReceiptEventService;

        public PrepareBankDepositContainerService(VALNEVIK.Huxley.API.Core.ICompanyFile cf)
            : base(cf)
        {
        }

        protected override void SetupCompositeObject(CompositeObjectBase<PrepareBankDepositContainer> composite)
        {
            // Always ensure that your have called the BASE first.
            base.SetupCompositeObject(composite);

            // Set company settings.
            SetCompanySettings(composite);
            // extended set calls for lookup list on the composite
            SetLookupValues(composite, SetType.AccountSubCategory);
            SetLookupValues(composite, SetType.Account);

        }

        protected override void SetupContainerObjectById(PrepareBankDepositContainer container, int id)
        {
            // Always ensure that your have called the BASE first.
            base.SetupContainerObjectById(container, id);

            // get the service to use to retrieve the object from the database
            var service = GetCashReceiptEventService();

            // get the object, using the service
            container.CashReceipt = service.GetItemById(id);
        }

        public override void SetupContainerObjectNewContainer(PrepareBankDepositContainer container)
        {
            // Always ensure that your have called the BASE first.
            base.SetupContainerObjectNewContainer(container);

            // get the service to use to retrieve the object from the database
            var service = GetCashReceiptEventService();
            
            // Create a new empty CashReceiptEvent using the service
            container.CashReceipt = service.GetNewItem();

            // get the next allocated event number
            container.CashReceiptNextEventId = service.GetNextEventId();

            // Loading the ids at creation time means a new container already carries the ids that
            // GetSelectedItemIds merged from both stores.
            container.StoredSelectedItemIds = GetSelectedItemIds();
        }

        /// <summary>
        /// Loads the container by id as usual, then replaces its cash receipt with the reversal the
        /// service builds from it and takes a fresh next event id. It returns null when no
        /// composite is found or when its container is not a PrepareBankDepositContainer.
        /// </summary>
        public ICompositeObject<IPrepareBankDepositContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
        {
            // 1. Get composite using object given
            var composite = GetCompositeObjectById(objectSetVersions, id);

            if (composite == null)
            {
                return null;
            }

            // 2. Get inner object
            var container = composite.ObjectContainer as PrepareBankDepositContainer;

            if (container == null)
            {
                return null;
            }

            var service = GetCashReceiptEventService();

            container.CashReceipt = service.GetReversal(container.CashReceipt);

            container.CashReceiptNextEventId = service.GetNextEventId();

            return composite;
        }

        public IList<int> GetSelectedItemIds()
        {
            // Union drops duplicates across the two sources. For example, item store ids {3, 5}
            // and property "5,7" give the three ids 3, 5 and 7.
            return GetSelectedEventIdsFromItemStore().Union(GetSelectedEventIdsFromCompanyProperty()).ToList();
        }

        private IEnumerable<int> GetSelectedEventIdsFromItemStore()
        {
            return GetSelectedItemStoreService().GetSelectedItemIdByKey(PBD_SELECTEDROWS).ToSet();
        }
 
        private IEnumerable<int> GetSelectedEventIdsFromCompanyProperty()
        {
            var property = GetCompanyPropertyService().GetPropertyByName(PBD_SELECTEDROWS) as VALNEVIK.Huxley.API.Entities.ICompanyPropertyString;
            // A missing property, a property that is not a string property (the as cast yields
            // null), or an empty value all mean there are no stored ids.
            if (property == null || string.IsNullOrEmpty(property.Value))
            {
                return Enumerable.Empty<int>();
            }

            // Each comma-separated piece goes through int.Parse, so "4,9" yields 4 and 9. A blank
            // or non-numeric piece, as in "4,,9", throws instead of being skipped.
            return property.Value.Split(',').Select(int.Parse).ToSet();
        }

        public VALNEVIK.Huxley.API.Services.Core.ICompanyPropertyService GetCompanyPropertyService()
        {
            // The service is created on the first call and reused afterwards; the other three
            // getters follow the same null-coalescing pattern.
            return _companyPropertyService ?? (_companyPropertyService = CreateService<VALNEVIK.Huxley.API.Services.Core.ICompanyPropertyService>());
        }

        public VALNEVIK.Huxley.API.Services.Core.ISelectedItemStoreService GetSelectedItemStoreService()
        {
            return _selectedItemStoreService ?? (_selectedItemStoreService = CreateService<VALNEVIK.Huxley.API.Services.Core.ISelectedItemStoreService>());
        }

        public IPresentationService GetPresentationService()
        {
            return _presentationService ?? (_presentationService = CreateService<IPresentationService>());
        }

        public ISAPICashReceiptEventService GetCashReceiptEventService()
        {
            return _cashReceiptEventService ?? (_cashReceiptEventService = CreateService<ISAPICashReceiptEventService>());
        }

        /// <summary>
        /// A container with no cash receipt is rejected with an ArgumentException before any
        /// processing starts.
        /// </summary>
        protected override void PreValidateContainer(IPrepareBankDepositContainer container)
        {
            if (container.CashReceipt == null)
            {
                throw new ArgumentException("You must provide an CashReceipt to process", "container");
            }
        }

        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IPrepareBankDepositContainer container, bool ignoreWarnings)
        {
            // 1. Get the cash receipt
            var cashReceiptEvent = container.CashReceipt;
            // A missing cash receipt here returns no results rather than throwing, and nothing is
            // saved or submitted.
            if (cashReceiptEvent == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }

            // 2. Validate cash receipt
	        var validationResults = ValidateObject(container.CashReceipt, session, context).ToList();
	        // Any failure stops before saving and returns the full list, warnings included, so the
	        // caller sees every problem at once.
	        if (validationResults.Any(x => x.Severity == Severity.Failure))
	        {
		        return validationResults;
	        }
	        // Warnings block saving only when the caller has not chosen to ignore them. With
	        // ignoreWarnings true they are not returned, because the list is replaced below.
	        if (!ignoreWarnings)
	        {
		        if (validationResults.Any(x => x.Severity == Severity.Warning))
		        {
			        return validationResults;
		        }
	        }

	        // 3. Attempt to save cash receipt via service
	        ICashReceiptEvent po;
	        // Saves through IIntCashReceiptEventService. That call hands back its own results and
	        // the resulting event in po, and those results replace the earlier validation list.
	        validationResults = UpdateServiceObject<VALNEVIK.Huxley.API.Services.Accounting.IIntCashReceiptEventService, ICashReceiptEvent>(cashReceiptEvent, out po).ToList();
	        // The container takes the object returned by the update rather than the one that was
	        // submitted.
	        container.CashReceipt = po;

	        // 4. Submit changes
			session.SubmitChanges();

			return validationResults;
        }

        public void SavedSelectedItemIds(IList<int> list)
        {
            // All ids under the key are deleted first, so the new list fully replaces what was
            // stored. A null or empty list just clears them.
            GetSelectedItemStoreService().DeleteSelectedItemIdByKey(PBD_SELECTEDROWS);
            if (list != null && list.Count > 0)
            {
                GetSelectedItemStoreService().InsertSelectedItemId(PBD_SELECTEDROWS, list);
            }

            // just in case anything is still in the company property
            var property = GetCompanyPropertyService().GetPropertyByName(PBD_SELECTEDROWS) as VALNEVIK.Huxley.API.Entities.ICompanyPropertyString;
            // Blanking the property stops GetSelectedItemIds from merging ids that the item store
            // no longer holds.
            if (property != null)
            {
                property.Value = string.Empty;
                GetCompanyPropertyService().UpdateProperty(property);
            }
        }
    }
}
