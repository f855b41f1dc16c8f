/*
 * Prepares and saves build-item event containers for the presentation layer. New containers get a
 * fresh event and the next event id, while loaded ones get the stored event and its financial
 * editability; both then receive validation rules and a multi-location flag. Auto-build requests
 * turn component summaries into priced event lines, each paired with lookup and stock info for its
 * item. Processing validates the event, stops on errors (or on warnings unless ignored), then
 * saves through the event service and submits the session. Dependent services are created on first
 * use and cached in fields.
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
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Utilities.Context;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IBuildItemsContainerService), ProductCode.Accounting, ComplianceRegion.Global)]
    [EndpointContract(typeof(IBuildItemsContainerService))]
    public class BuildItemsContainerService : ObjectContainerBusinessServiceBase<BuildItemsContainer, IBuildItemsContainer>, IBuildItemsContainerService
    {
        /// <summary>
        /// Service caches filled lazily by the Get*Service accessors below; each stays null until
        /// first requested.
        /// </summary>
        private IIntBuildItemEventService _buildItemEventService;
        private IPresentationLookupService _presentationLookupService;
        private IPresentationInventoryService _presentationInventoryService;
        private IIntItemService _itemService;

        public BuildItemsContainerService(ICompanyFile cf) : base(cf)
        {
        }

        protected override void SetupCompositeObject(CompositeObjectBase<BuildItemsContainer> composite)
        {
            base.SetupCompositeObject(composite);
            SetLookupValues(composite, SetType.InventoryAccount);
            SetLookupValues(composite, SetType.ItemAccount);
            SetLookupValues(composite, SetType.Lists);
            SetLookupValues(composite, SetType.Location);
        }

        protected override void SetupContainerObjectById(BuildItemsContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);
            container.BuildItem = GetBuildItemsEventService().GetItemById(id);
            // Editability is decided by the event service from the loaded event, whereas new
            // containers and reversals are always editable.
            container.IsFinanciallyEditable = GetBuildItemsEventService().IsFinanciallyEditable(container.BuildItem);
            SetupContainer(container);
        }

        public override void SetupContainerObjectNewContainer(BuildItemsContainer container)
        {
            base.SetupContainerObjectNewContainer(container);
            IIntBuildItemEventService eventService = GetBuildItemsEventService();
            container.BuildItem = eventService.GetNewItem();
            container.BuildItemEventId = eventService.GetNextEventId();
            container.IsFinanciallyEditable = true;
            SetupContainer(container);
        }

        public ICompositeObject<IBuildItemsContainer> GetAutoBuildItemCompositeObject(IEnumerable<IObjectSetVersion> objectSetVersions, IList<IAutoBuildItemSummary> list)
        {
            // Returns null when no composite can be built or its container is not a
            // BuildItemsContainer.
            var composite = GetCompositeObjectNewContainer(objectSetVersions);
            if (composite == null) return null;
            var container = composite.ObjectContainer as BuildItemsContainer;
            if (container == null) return null;

            SetupAutoBuildItem(list, container);
            return composite;
        }

        protected void SetupAutoBuildItem(IList<IAutoBuildItemSummary> list, BuildItemsContainer container)
        {
            // A null summary list or null component result leaves the container's lines untouched.
            if (list == null) return;
            var components = GetPresentationInventoryService().GetAutoBuildItemComponent(list);
            if (components == null) return;
            container.AutoBuildItemComponents = components.ToList();
            // Lines are appended to the event's own line list, and one line container is added per
            // component line, in the same order.
            var lines = container.BuildItem.Lines;
            container.BuildItemLineContainers = new List<IBuildItemLineContainer>();
            // Components without a location get 0 when more than one location exists, otherwise 1.
            var defaultLocation = container.MultiLocation ? 0 : 1;
            // Items fetched so far, so repeated components reuse them; items not found are not
            // cached and are fetched again.
            var itemList = new List<IItem>();
            foreach (var component in components)
            {                
                var line = (BuildItemEventLine)GetBuildItemsEventService().GetNewLine();
                line.LocationId = component.LocationId ?? defaultLocation;
                line.ItemId = component.ItemId;
                line.UnitCount = component.ComponentQty;
                // With no quantity, Amount and UnitAmount keep the values of the new line.
                if (component.ComponentQty != null)
                {
                    // Unit amount is derived from the rounded amount; for example unit cost 1.234
                    // and quantity 3 give Amount 3.702 → 3.70 and UnitAmount 3.70 / 3 → 1.233333.
                    line.Amount = Math.Round(component.UnitCost * (component.ComponentQty.Value), 2);
                    line.UnitAmount = Math.Round(line.Amount.Value / component.ComponentQty.Value, 6);
                }

                var item = itemList.FirstOrDefault(i=> i.Id == line.ItemId.Value);
                if (item == null)
                {
                    item = GetItemsService().GetItemById(line.ItemId.Value);
                    if (item != null) itemList.Add(item);
                }
                // When the item cannot be found the line keeps its default account and gets an
                // empty line container.
                if (item != null) line.AccountId = item.InventoriedAcctId;
                lines.Add(line);
                container.BuildItemLineContainers.Add(GetItemRequiredInfo(item));
            }
        }

        public ICompositeObject<IBuildItemsContainer> GetBuildItemCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
        {
            var composite = GetCompositeObjectById(objectSetVersions, id);
            if (composite == null) return null;
            // Composites whose container is of another type are reported as null rather than
            // returned.
            if (!(composite.ObjectContainer is BuildItemsContainer)) return null;
            return composite;
        }

        public ICompositeObject<IBuildItemsContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
        {
            var composite = GetCompositeObjectById(objectSetVersions, id);
            if (composite == null) return null;
            var container = composite.ObjectContainer as BuildItemsContainer;
            if (container == null) return null;

            var eventService = GetBuildItemsEventService();

            // The loaded event is replaced by its reversal, which takes a new event id and is
            // editable like a new event.
            container.BuildItem = eventService.GetReversal(container.BuildItem);
            container.BuildItemEventId = eventService.GetNextEventId();
            container.IsFinanciallyEditable = true;

            return composite;
        }

        protected void SetupContainer(BuildItemsContainer container)
        {
            // Rules are materialised into a list so the container holds a fixed copy for the
            // client.
            container.BuildItemsValidationRule = GetBuildItemsEventService().GetValidationRules(typeof (IBuildItemEvent)).ToList();
            // Multi-location is true only when more than one location lookup exists.
            container.MultiLocation = GetPresentationLookupService().GetAllLocationLookups().Count > 1;
        }

        /// <summary>
        /// Gathers lookup, default locations and stock figures for one item; a null item yields an
        /// empty container.
        /// </summary>
        private IBuildItemLineContainer GetItemRequiredInfo(IItem item)
        {
            var container = new BuildItemLineContainer();
            if (item == null) return container;
            container.ItemLookup = GetPresentationLookupService().GetItemLookupById(item.Id);
            container.InventoryAccountId = item.InventoriedAcctId;

            // Default sell and receive locations are looked up only when the item has them set;
            // otherwise they stay unset.
            if (item.InventoriedItem.DefaultSellLocationId.HasValue)
            {
                container.DefaultSellLocation = GetPresentationLookupService().GetLocationLookupById(item.InventoriedItem.DefaultSellLocationId.Value);
            }
            if (item.InventoriedItem.DefaultReceiveLocationId.HasValue)
            {
                container.DefaultReceiveLocation = GetPresentationLookupService().GetLocationLookupById(item.InventoriedItem.DefaultReceiveLocationId.Value);
            }
            // On-hand quantity and current value are converted to decimal for the container.
            container.OnHand = Convert.ToDecimal(GetPresentationInventoryService().GetOnHandQuantity(item.Id));
            container.CurrentValue = Convert.ToDecimal(GetPresentationInventoryService().GetCurrentValue(item.Id));
            return container;
        }


        public IBuildItemLineContainer GetItemRequiredInfo(int itemId)
        {
            // An id that is still new has no stored item, so an empty container is returned
            // without a lookup.
            if (itemId.IsNew())
            {
                return new BuildItemLineContainer();
            }
            var item = GetItemsService().GetItemById(itemId);
            return GetItemRequiredInfo(item);
        }

        private IIntBuildItemEventService GetBuildItemsEventService()
        {
            // Creates the service on first call and returns the cached instance afterwards.
            return _buildItemEventService ?? (_buildItemEventService = this.CreateService<IIntBuildItemEventService>());
        }
        private IPresentationLookupService GetPresentationLookupService()
        {
            return _presentationLookupService ?? (_presentationLookupService = this.CreateService<IPresentationLookupService>());
        }
        private IPresentationInventoryService GetPresentationInventoryService()
        {
            return _presentationInventoryService ?? (_presentationInventoryService = this.CreateService<IPresentationInventoryService>());
        }
        private IIntItemService GetItemsService()
        {
            return _itemService ?? (_itemService = this.CreateService<IIntItemService>());
        }

        protected override void PreValidateContainer(IBuildItemsContainer container)
        {
            // Processing requires an event; a container without one is rejected here before any
            // validation.
            if (container.BuildItem == null)
            {
                throw new ArgumentException("You must provide an BuildItem to process", "container");
            }
        }

        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context,
                                                                            IBuildItemsContainer container, bool ignoreWarnings)
        {
            // A null event returns no results and saves nothing.
            var entity = container.BuildItem;
            if (entity == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }
            var results = ValidateObject(container.BuildItem, session, context);
            // Any error result stops processing and returns the results without saving.
            if (results.Any(x => x.Severity == Severity.Error))
            {
                return results;
            }
            // Warnings block saving unless the caller asked to ignore them, so a caller can show
            // warnings and resubmit with ignoreWarnings set.
            if (ignoreWarnings == false)
            {
                if (results.Any(x => x.Severity == Severity.Warning))
                {
                    return results;
                }
            }
            // The update returns its own results and the stored entity, which replaces the
            // container's event so the caller sees saved values.
            results = UpdateServiceObject<IIntBuildItemEventService, IBuildItemEvent>(entity, out entity);
            container.BuildItem = entity;

            // Changes are committed only here, after validation passed and the update ran.
            session.SubmitChanges();
            return results;
        }
    }
}
