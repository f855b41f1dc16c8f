/*
 * Loads, creates and saves inventory adjustment events for the adjust inventory screen. Setup
 * fills lookups, empty line and per-item dictionaries, and validation rules. The three load paths
 * then set the event: by id, as a new event with optional lines for given items, or as a reversal
 * of an existing event. For each item on the lines, current value and on-hand quantity are cached
 * in dictionaries keyed by item id. Saving validates the event, stores it through the inventory
 * adjustment event service and submits the session only when no critical result comes back. Each
 * helper service is created once per instance and then reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Services.API.EventManagement;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IAdjustInventoryContainerService), ProductCode.Everything, ComplianceRegion.All)]
    [EndpointContractAttribute(typeof(IAdjustInventoryContainerService))]
    public class AdjustInventoryContainerService : ObjectContainerBusinessServiceBase<AdjustInventoryContainer, IAdjustInventoryContainer>, IAdjustInventoryContainerService
    {
        /// <summary>
        /// Each of these three services is created on the first call to its getter and reused after
        /// that.
        /// </summary>
        private IPresentationService _presentationService;
        private IPresentationInventoryService _presentationInventoryService;
        private ISAPIInventoryAdjustmentEventService _inventoryAdjustmentEventService;

        public AdjustInventoryContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        private IPresentationService GetPresentationService()
        {
            if (_presentationService == null)
            {
                _presentationService = CreateService<IPresentationService>();
            }
            return _presentationService;
        }

        private IPresentationInventoryService GetPresentationInventoryService()
        {
            if (_presentationInventoryService == null)
            {
                // This service and the event service come from the application factory with the
                // company file, not from the base CreateService.
                _presentationInventoryService = CompanyFile.Application.CreateService<IPresentationInventoryService>(CompanyFile);
            }
            return _presentationInventoryService;
        }

        private ISAPIInventoryAdjustmentEventService GetInventoryAdjustmentEventService()
        {
            if (_inventoryAdjustmentEventService == null)
            {
                _inventoryAdjustmentEventService = CompanyFile.Application.CreateService<ISAPIInventoryAdjustmentEventService>(CompanyFile);
            }
            return _inventoryAdjustmentEventService;
        }

        protected override void SetupCompositeObject(CompositeObjectBase<AdjustInventoryContainer> composite)
        {
            // The lookup values cover five sets: accounts, cost centres, inventory classes, tax
            // codes and event categories.
            SetLookupValues(composite, SetType.AccountEntry);
            SetLookupValues(composite, SetType.CostCentre);
            SetLookupValues(composite, SetType.InventoryClass);
            SetLookupValues(composite, SetType.TaxCode);
            SetLookupValues(composite, SetType.EventCategory);

            var container = composite.ObjectContainer;

            // GetItemOptionalValues reads and adds to both dictionaries, so they must exist before
            // any load path adds lines or item values.
            container.InventoryAdjustmentEventLineList = new List<IInventoryAdjustmentEventLine>();
            container.CurrentValueDictionary = new Dictionary<int, decimal>();
            container.OnHandQuantityDictionary = new Dictionary<int, double>();
            // Validation rules are fetched separately for the line type and the event type, so the
            // client can check each level.
            container.InventoryAdjustmentLineValidationRules = GetInventoryAdjustmentEventService().GetValidationRules(typeof(IInventoryAdjustmentEventLine));
            container.InventoryAdjustmentValidationRules = GetInventoryAdjustmentEventService().GetValidationRules(typeof(IInventoryAdjustmentEvent));
        }

        protected override void SetupContainerObjectById(AdjustInventoryContainer container, int id)
        {
            // The event is loaded first because the reconciliation flag, category, item values and
            // editability below all depend on it.
            container.InventoryAdjustmentEvent = GetInventoryAdjustmentEventService().GetItemById(id);
            container.IsBusinessEventReconciled = GetPresentationService().JournalTransactionHasReconciledLineItemByBusinessEventId(id);
            // Category is looked up only when the event has a CategoryId; otherwise it stays as
            // set up.
            if (container.InventoryAdjustmentEvent.CategoryId.HasValue)
            {
                container.Category = CreateService<ICategoryService>().GetItemById(container.InventoryAdjustmentEvent.CategoryId.Value);
            }

            // Fills the current value and on-hand quantity for each item that the stored lines
            // refer to.
            GetItemOptionalValues(container, container.InventoryAdjustmentEvent.Lines);
            container.IsFinancialEditable = GetInventoryAdjustmentEventService().IsFinanciallyEditable(container.InventoryAdjustmentEvent);
        }

        /// <summary>
        /// Returns null if there is no composite or its container is not an
        /// AdjustInventoryContainer. The event is a fresh new item, and NextEventId is read at load
        /// time.
        /// </summary>
        public ICompositeObject<IAdjustInventoryContainer> GetCompositeObjectNewContainer(IEnumerable<IObjectSetVersion> objectSetVersions, IEnumerable<int> inventoryCountItemIds)
        {
            var composite = GetCompositeObject(objectSetVersions);
            if (composite == null)
            {
                return null;
            }

            var container = composite.ObjectContainer as AdjustInventoryContainer;
            if (container == null)
            {
                return null;
            }

            container.InventoryAdjustmentEvent = GetInventoryAdjustmentEventService().GetNewItem();
            container.NextEventId = GetInventoryAdjustmentEventService().GetNextEventId();

            // A null id list gives a new event with no pre-filled lines. For ids 7, 9, 7 there are
            // three lines, but item 7's values are fetched only once because of the dictionary
            // checks.
            if (inventoryCountItemIds != null)
            {
                foreach (var itemId in inventoryCountItemIds)
                {
                    var line = GetInventoryAdjustmentEventService().GetNewLine();
                    line.ItemId = itemId;
                    container.InventoryAdjustmentEventLineList.Add(line);

                    GetItemOptionalValues(container, itemId);
                }
            }

            return composite;
        }

        /// <summary>
        /// Loads the existing event by id, then replaces it with the reversal the event service
        /// builds from it.
        /// </summary>
        public ICompositeObject<IAdjustInventoryContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
        {
            var composite = GetCompositeObjectById(objectSetVersions, id);
            if (composite == null)
            {
                return null;
            }

            var container = composite.ObjectContainer as AdjustInventoryContainer;
            if (container == null)
            {
                return null;
            }

            var inventoryAdjustmentEventService = GetInventoryAdjustmentEventService();
            container.InventoryAdjustmentEvent = inventoryAdjustmentEventService.GetReversal(container.InventoryAdjustmentEvent);
            // The reversal is a new event, so it gets the next event id and not the one of the
            // original.
            container.NextEventId = inventoryAdjustmentEventService.GetNextEventId();
            // Category is looked up again from the reversal's CategoryId, so it matches the event
            // that is now in the container.
            if (container.InventoryAdjustmentEvent.CategoryId.HasValue)
            {
                container.Category = CreateService<ICategoryService>().GetItemById(container.InventoryAdjustmentEvent.CategoryId.Value);
            }

            return composite;
        }

        /// <summary>
        /// Lines without an ItemId are skipped, and nothing runs when the container's event or its
        /// Lines is null.
        /// </summary>
        private void GetItemOptionalValues(AdjustInventoryContainer container, IList<IInventoryAdjustmentEventLine> lines)
        {
            if (container.InventoryAdjustmentEvent != null && container.InventoryAdjustmentEvent.Lines != null)
            {
                foreach (var line in lines)
                {
                    if (line.ItemId.HasValue)
                    {
                        GetItemOptionalValues(container, line.ItemId.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Each dictionary is checked on its own, so an item missing only one value gets only that
        /// one fetched, and repeated item ids never trigger a second fetch or a duplicate-key Add.
        /// </summary>
        private void GetItemOptionalValues(AdjustInventoryContainer container, int itemId)
        {
            if (!container.CurrentValueDictionary.ContainsKey(itemId))
            {
                container.CurrentValueDictionary.Add(itemId, GetPresentationInventoryService().GetCurrentValue(itemId));
            }

            if (!container.OnHandQuantityDictionary.ContainsKey(itemId))
            {
                container.OnHandQuantityDictionary.Add(itemId, GetPresentationInventoryService().GetOnHandQuantity(itemId));
            }
        }

        /// <summary>
        /// Throws an ArgumentException naming the container parameter when no event is supplied.
        /// </summary>
        protected override void PreValidateContainer(IAdjustInventoryContainer container)
        {
            if (container.InventoryAdjustmentEvent == null)
            {
                throw new ArgumentException("You must provide a InventoryAdjustmentEvent to process", nameof(container));
            }
        }

        /// <summary>
        /// With no event there is nothing to save, so an empty result list is returned.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IAdjustInventoryContainer container, bool ignoreWarnings)
        {
            var inventoryAdjustmentEvent = container.InventoryAdjustmentEvent;
            if (inventoryAdjustmentEvent == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }

            var validationErrors = ValidateObject(inventoryAdjustmentEvent, session, context);
            // Because && binds tighter than ||, a Critical result always stops the save, and an
            // Error stops it only when ignoreWarnings is false. For example, a single Error with
            // ignoreWarnings true goes on to the update.
            if (validationErrors.Any(r => r.Severity == Severity.Critical || !ignoreWarnings && r.Severity == Severity.Error))
            {
                return validationErrors;
            }

            IInventoryAdjustmentEvent persistedEvent;
            var updateServiceResults = UpdateServiceObject<ISAPIInventoryAdjustmentEventService, IInventoryAdjustmentEvent>(inventoryAdjustmentEvent, out persistedEvent);
            // The container takes the persisted event, so the caller gets back what the update
            // service produced.
            container.InventoryAdjustmentEvent = persistedEvent;

            // Changes are submitted only when the update gave no Critical result. Non-critical
            // results are still returned to the caller.
            if (!updateServiceResults.Any(x => x.Severity == Severity.Critical))
            {
                session.SubmitChanges();
            }
            return updateServiceResults;
        }
    }
}
