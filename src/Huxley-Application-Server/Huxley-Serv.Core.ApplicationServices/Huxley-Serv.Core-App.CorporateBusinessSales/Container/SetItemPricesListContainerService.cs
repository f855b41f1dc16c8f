/*
 * Sets base selling prices for many items at once. Setup loads user preferences and company
 * settings, then fills the container with the current price list from the presentation inventory
 * service. Processing loads all listed items by id in one call, writes each entry's SellPrice into
 * the item's base selling price and updates the item. The session is submitted once at the end.
 * The three services are created on first use and kept in fields.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container {
    [RegisterProfiledType(typeof(ISetItemPricesListContainerService), ProductCode.Any, ComplianceRegion.Any)]
    [EndpointContract(typeof(ISetItemPricesListContainerService))]
    public class SetItemPricesListContainerService :
        ObjectContainerBusinessServiceBase<SetItemPricesListContainer, ISetItemPricesListContainer>,
        ISetItemPricesListContainerService
    {
        private ISAPIItemService _sapiItemService;
        private IItemService _itemService;
        private IPresentationInventoryService _presentationService;

        public SetItemPricesListContainerService(ICompanyFile cf)
            : base(cf)
        {
        }
        
        private ISAPIItemService GetISAPIItemService()
        {
            return _sapiItemService ?? (_sapiItemService = CreateService<ISAPIItemService>());
        }

        private IItemService GetItemService()
        {
            return _itemService ?? (_itemService = CreateService<IItemService>());
        }

        private IPresentationInventoryService GetPresentationService()
        {
            return _presentationService ?? (_presentationService = CreateService<IPresentationInventoryService>());
        }

        protected override void SetupCompositeObject(CompositeObjectBase<SetItemPricesListContainer> composite)
        {
            base.SetupCompositeObject(composite);

            // the following settings are used by sales or item data
            SetUserPreferences(composite);
            SetCompanySettings(composite);

            var container = composite.ObjectContainer;

            // With no container, preferences and settings are still applied, but the price list is
            // not loaded.
            if (container == null)
            {
                return;
            }

            container.ItemPriceList = GetPresentationService().GetSetItemPricesList().ToList();
        }

        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session,
            IValidationContext context,
            ISetItemPricesListContainer container,
            bool ignoreWarnings)
        {
            // A null list returns no results and leaves the session unsubmitted.
            var listSetSellPrice = container.ItemPriceList;
            if (listSetSellPrice == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }
          
            // This is never reassigned, so the method returns an empty sequence whether or not any
            // item was updated.
            var totalResults = Enumerable.Empty<IValidationResult>();

            // Get the Item for the Ids retrieved from service
            var itemDictionary = GetItemService().GetItemByIds(session, listSetSellPrice.Select(x=>x.Id).ToArray()).
                        ToDictionary(x=>x.Id);
            
            // Loop over all the price items from user and update the respective item
            foreach (var setSellPriceItem in listSetSellPrice)
            {
                IItem item;
                // Entries whose Id matched no loaded item are skipped without a result. The
                // dictionary is keyed by item Id, so ToDictionary above throws if the service
                // returns two items with the same Id.
                itemDictionary.TryGetValue(setSellPriceItem.Id, out item);

                if (item != null)
                {
                    // The validation context comes from the session's memoizer, and the item is
                    // registered in it as an existing object before the price change and
                    // UpdateItem.
                    var vc = session.Memoizer.GetProperty<IValidationContext>();

                    vc.InjectObjectIntoContext(item);
                    vc.InjectObjectExistsIntoContext(item.Id, true);
                    // Duplicate Ids in the list update the same item object in turn, so the last
                    // entry wins: prices 10.00 then 12.50 for item 7 leave 12.50.
                    item.SoldItem.BaseSellingPrice = setSellPriceItem.SellPrice;
                    GetISAPIItemService().UpdateItem(session, item, true);              
                }
               
            }

            (session).SubmitChanges();

            return totalResults;
        }
    }
}
