/*
 * Builds and saves the item editing container. On load it gathers an item with its image, custom
 * list values, price levels, monthly item registers and inventory figures. On save it validates
 * and writes the item, its registers and its image within one data session. Loading goes through
 * SetupContainerObjectById for an existing item or SetupContainerObjectNewContainer for a blank
 * one; both call SetupContainerObject and ConstructItemRegisters. Saving runs
 * PreValidateContainer, then PerformProcessing, which stops on validation errors, and on warnings
 * unless they are ignored. The ProductCode property is instance state that must be set before a
 * new container is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Constants;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Audit;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.AuditSynchronization;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.ApplicationServices.Reporting;
using VALNEVIK.Huxley.BusinessLayer.API.Repositories;
using VALNEVIK.Huxley.BusinessLayer.Audit;
using VALNEVIK.Huxley.BusinessLayer.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.DataAccessLayer.LinqToSql2005.TableAdapters;
using VALNEVIK.Huxley.DataAccessLayer.Services;
using VALNEVIK.Huxley.IAPI.Configuration;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Services.API;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.Entities;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Utilities;
using System.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IItemContainerService))]
    [EndpointContract(typeof(IItemContainerService))]
    public class ItemContainerService :
        ObjectContainerBusinessServiceBase<ItemContainer , IItemContainer>,
        IItemContainerService
    {
        public ItemContainerService(ICompanyFile cf) : base(cf) { }

        #region Properties
            /// <summary>
            /// Read only by SetupContainerObjectNewContainer, which adds a sold-item part when it
            /// equals Invoice; it is set in GetCompositeObjectNewContainerByProductCode and stays
            /// on the instance for later calls.
            /// </summary>
            private ProductCode ProductCode { get; set; }

        #endregion

        #region Required Implementations

        /// <summary>
        /// After the base setup, loads each lookup and reference set the item editor needs.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<ItemContainer> composite)
        {
            base.SetupCompositeObject(composite);
            SetUserPreferences(composite);
            SetAccountingProperties(composite);
            SetLookupValues(composite, SetType.Item);
            SetLookupValues(composite, SetType.CustomList);
            SetLookupValues(composite, SetType.PriceLevel);
            SetLookupValues(composite, SetType.TaxCode);
            SetLookupValues(composite, SetType.ItemGroup);
            SetReferenceValues(composite, SetType.PurchasesTax);
            SetReferenceValues(composite, SetType.SalesTax);
        }

        /// <summary>
        /// If no item has the given id, everything beyond the base setup is left unset, so callers
        /// must check container.Item. An item without a stored image gets a new image object for
        /// the id, so SaveItemImage has an image to save.
        /// </summary>
        protected override void SetupContainerObjectById(ItemContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);

            var itemService = GetItemService();
            container.Item = itemService.GetItemById(id);

            if (container.Item == null) return;

            var itemImage = itemService.GetItemImage(id);
            if (itemImage == null) itemImage = itemService.GetNewItemImage(id);
            container.ItemImage = itemImage;

            SetupContainerObject(container);

            // Registers cover a window of months around the start of the financial year; see
            // ConstructItemRegisters.
            var financialYearStart = GetAccountingPropertiesService().GetAccountingProperties().StartOfFinancialYear;
            container.ItemRegisters = ConstructItemRegisters(financialYearStart, id).ToList();
            var presentationInventoryService = GetPresentationInventoryService();
            container.OnHandQuantity = presentationInventoryService.GetOnHandQuantity(id);
            container.OnOrderQuantity = presentationInventoryService.GetOnOrderQuantity(id);
            container.OnCommittedQuantity = presentationInventoryService.GetCommittedQuantity(id);
            container.CurrentValue = presentationInventoryService.GetCurrentValue(id);
            // Sorted by LocationId so locations appear in a stable order.
            container.ItemLocationSummary = presentationInventoryService.GetItemLocationSummary(container.Item.Id).OrderBy(l => l.LocationId).ToList();
            container.ItemIsInUse = ItemIsInUse(container.Item);
        }

        /// <summary>
        /// Builds a blank item, adding a sold-item part only when ProductCode is Invoice. Registers
        /// are built with item id 0; SaveItemRegisters later gives the new ones the saved item's
        /// id.
        /// </summary>
        public override void SetupContainerObjectNewContainer(ItemContainer container)
        {
            base.SetupContainerObjectNewContainer(container);

            var itemService = GetItemService();
            var item = itemService.GetNewItem();
            if (ProductCode == ProductCode.Invoice)
            {
                item.SoldItem = itemService.GetSoldItem();
            }

            container.Item = item;

            SetupContainerObject(container);

            var financialYearStart = GetAccountingPropertiesService().GetAccountingProperties().StartOfFinancialYear;
            container.ItemRegisters = ConstructItemRegisters(financialYearStart, 0).ToList();
        }


        public ICompositeObject<IItemContainer> GetCompositeObjectNewContainerByProductCode(IEnumerable<IObjectSetVersion> cacheVersion, ProductCode productCode)
        {
            // Any cached Accounts set version is dropped, so the base lookup sees no cached
            // version for accounts; all other versions pass through unchanged.
            if (cacheVersion != null)
            {
                if (cacheVersion.Any(s => s.SetType == SetType.Accounts))
                {
                    cacheVersion = cacheVersion.Where(s => s.SetType != SetType.Accounts);
                }
            }

            var composite = GetCompositeObject(cacheVersion);

            if (composite == null) return null;

            var container = composite.ObjectContainer as ItemContainer;
            // A composite whose container is not an ItemContainer is returned as is, without
            // new-item setup.
            if (container == null) return composite;

            // Must come before SetupContainerObjectNewContainer, which reads this property.
            ProductCode = productCode;
            SetupContainerObjectNewContainer(container);

            return composite;
        }

        /// <summary>
        /// Opens its own unit of work instead of using a caller's session, and returns false if the
        /// repository is not an IItemRepository. A non-inventoried item is in use when it has sales
        /// or purchases. An inventoried item is in use when journal entries exist for the item or
        /// its inventoried part.
        /// </summary>
        private Boolean ItemIsInUse(IItem item)
        {
            var companyFile = (ISAPICompanyFile)CompanyFile;
            using (var uow = companyFile.GetNewUnitOfWork(false))
            {
                var itemRepository = companyFile.RepositoryFactory.GetRepository<ISAPIItem>() as IItemRepository;
                if (itemRepository == null) return false;

                if (!item.IsInventoried) return Services.Validation.EntityValidation.ItemValidation.HasSalesOrPurchases(uow, item.Id, itemRepository);
                return Services.Validation.EntityValidation.ItemValidation.HasJournalEntries(uow, item.Id, item.InventoriedItem.Id, itemRepository, null);
            }
        }

        /// <summary>
        /// Shared by the new-item and by-id paths. container.Item must be set first, because each
        /// custom list value is resolved one by one from the ids the item holds.
        /// </summary>
        private void SetupContainerObject(ItemContainer container)
        {
            container.CustomLists = GetCustomListService().GetAllCustomLists();
            container.CustomFields = GetCustomFieldService().GetAllCustomFields();

            #region Setup the Custom List Value objects
                var result = new List<ICustomListValue>();
                container.Item.CustomListValues.ForEach(
                    i => result.Add(GetCustomListValueService().GetItemById(i)));
                container.CustomListValues = result;
            #endregion

            container.PriceLevels = GetPriceLevelService().GetAllItems();
        }

        #region Services

        /// <summary>
        /// Each of these accessors defers to the base CreateService on every call.
        /// </summary>
        private ISAPIItemService GetItemService()
        {
            return CreateService<ISAPIItemService>();
        }

        private ISAPIItemRegisterService GetItemRegisterService()
        {
            return CreateService<ISAPIItemRegisterService>();
        }

        private ICustomListService GetCustomListService()
        {
            return CreateService<ICustomListService>();
        }

        private ICustomListValueService GetCustomListValueService()
        {
            return CreateService<ICustomListValueService>();
        }

        private ICustomFieldService GetCustomFieldService()
        {
            return CreateService<ICustomFieldService>();
        }

        private IPriceLevelService GetPriceLevelService()
        {
            return CreateService<IPriceLevelService>();
        }
        
        private IPresentationInventoryService GetPresentationInventoryService()
        {
            return CreateService<IPresentationInventoryService>();
        }

        private IAccountingPropertiesService GetAccountingPropertiesService()
        {
            return CreateService<IAccountingPropertiesService>();
        }
        #endregion

        #endregion

        #region Abstract Implementations

        /// <summary>
        /// Runs before processing: a missing item is treated as a caller error and throws, instead
        /// of producing validation results.
        /// </summary>
        protected override void PreValidateContainer(IItemContainer container)
        {
            if (container.Item == null)
                throw new ArgumentException("You must provide an item to process", "container");
        }

        /// <summary>
        /// The item is validated and updated first, and container.Item is replaced by the updated
        /// item so the register and image steps work on it. Changes are submitted before the
        /// registers are saved. From then on, the register, clearing and image steps each add their
        /// results without stopping the others. For example, a single warning with ignoreWarnings
        /// false returns only that warning and saves nothing.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IItemContainer container, Boolean ignoreWarnings)
        {
            var item = container.Item;
            if (item == null) return Enumerable.Empty<IValidationResult>();

            var results = new List<IValidationResult>();

            results.AddRange(ValidateObject(container.Item, session, context));
            if (results.Any(x => x.Severity == Severity.Error)) return results;
            if (!ignoreWarnings && results.Any(x => x.Severity == Severity.Warning)) return results;

            IItem updatedItem;
            results.AddRange(UpdateServiceObject<ISAPIItemService, IItem>(item, out updatedItem, null));
            container.Item = updatedItem;

            // Errors from the update stop processing before SubmitChanges is called.
            if (results.Any(x => x.Severity == Severity.Error)) return results;

            session.SubmitChanges();
            results.AddRange(SaveItemRegisters(session, context, container, ignoreWarnings));
            results.AddRange(NullTheItemRegisters(session, context, container, ignoreWarnings));
            results.AddRange(SaveItemImage(session, context, container, ignoreWarnings));

            return results;
        }

        /// <summary>
        /// Does nothing for a null or empty list. New registers are first given the item's id, so a
        /// list built with item id 0 for a new item is tied to the saved item. The whole list is
        /// then validated and updated together, or not at all when there are errors or unignored
        /// warnings.
        /// </summary>
        private IEnumerable<IValidationResult> SaveItemRegisters(
            IDataContext session,
            IValidationContext context,
            IItemContainer container,
            Boolean ignoreWarnings)
        {
            var itemRegisters = container.ItemRegisters;
            if (itemRegisters == null) return Enumerable.Empty<IValidationResult>();
            if (!itemRegisters.Any()) return Enumerable.Empty<IValidationResult>();
            var service = GetItemRegisterService();

            foreach (var register in itemRegisters.Where(l => l.IsNew))
            {
                service.SetItemOnNewItemRegister(container.Item.Id, register);
            }

            var results = ValidateList(itemRegisters, session, context);
            if (results.Any(x => x.Severity == Severity.Error)) return results;
            if (!ignoreWarnings && results.Any(x => x.Severity == Severity.Warning)) return results;

            return UpdateServiceObjects(itemRegisters, service);
        }

        private IEnumerable<IValidationResult> NullTheItemRegisters(
            IDataContext session,
            IValidationContext context,
            IItemContainer container,
            Boolean ignoreWarnings)
        {
            var service = GetItemRegisterService();

            // A field group is cleared only when its flag was switched off and no transactions of
            // that kind exist, so an item that still has purchases keeps its purchase figures. New
            // items count as having no transactions.
            var purchaseBecomingNotPurchased = container.IsPurchasedStateChanged && !container.Item.IsPurchased && !ItemHasPurchases(container.Item);
            var saleBecomingNotSold = container.IsSoldStateChanged && !container.Item.IsSold && !ItemHasSales(container.Item);

            if (!purchaseBecomingNotPurchased && !saleBecomingNotSold) return Enumerable.Empty<IValidationResult>();

            // Stored registers for the item are fetched through the service, not taken from the
            // container, so clearing applies to every saved register.
            var registers = service.GetItemRegisterByItemId(container.Item.Id);

            foreach (var register in registers)
            {
                if (purchaseBecomingNotPurchased)
                {
                    register.PurchaseUnits = null;
                    register.PurchaseAmount = null;
                }

                // Clearing sales also removes cost of sales, which clearing purchases leaves
                // untouched.
                if (saleBecomingNotSold)
                {
                    register.SoldUnits = null;
                    register.SoldAmount = null;
                    register.CostOfSales = null;
                }
            }

            var results = ValidateList(registers, session, context);
            if (results.Any(x => x.Severity == Severity.Error)) return results;
            if (!ignoreWarnings && results.Any(x => x.Severity == Severity.Warning)) return results;

            return UpdateServiceObjects(registers, service);
        }

        private Boolean ItemHasSales(IItem item)
        {
            var service = GetPresentationInventoryService();
            // For a new item, skips the query and reports no sales.
            return !item.IsNew && service.HasSaleTransactionsByItem(item.Id);
        }

        private Boolean ItemHasPurchases(IItem item)
        {
            var service = GetPresentationInventoryService();
            return !item.IsNew && service.HasPurchaseTransactionsByItem(item.Id);
        }

        /// <summary>
        /// Returns nothing when there is no image. With RemoveItemImage set, the image is removed
        /// without validation. Otherwise it is validated and stored only when there are no errors,
        /// and no warnings unless warnings are ignored. A HuxleyValidationException from either
        /// call becomes its validation results instead of propagating.
        /// </summary>
        private IEnumerable<IValidationResult> SaveItemImage(
            IDataContext session,
            IValidationContext context,
            IItemContainer container,
            Boolean ignoreWarnings)
        {

            var itemImage = container.ItemImage;
            if (itemImage == null) return Enumerable.Empty<IValidationResult>();

            try
            {
                var itemService = GetItemService();
                if (container.RemoveItemImage)
                {
                    itemService.RemoveItemImage(itemImage);
                }
                else
                {
                    var results = ValidateObject(container.ItemImage, session, context);
                    if (results.Any(x => x.Severity == Severity.Error)) return results;
                    if (!ignoreWarnings && results.Any(x => x.Severity == Severity.Warning)) return results;
                    itemService.SetItemImage(itemImage);
                    return results;
                }
            }
            catch (HuxleyValidationException hve)
            {
                return hve.ValidationResults;
            }

            return Enumerable.Empty<IValidationResult>();
        }

        /// <summary>
        /// Fetches registers for seven years of months, from five years before the financial year
        /// start up to the day before the same date two years after it. For a start on the first of
        /// a month this gives 84 keys, one per month. The lower-bound check holds from the first
        /// pass because current only moves forward; the loop ends once current passes endDate.
        /// </summary>
        private IEnumerable<IItemRegister> ConstructItemRegisters(
            DateTime startOfFinancialYear, int itemId)
        {
            var startDate = startOfFinancialYear.AddYears(-5);
            var endDate = startDate.AddYears(7).AddDays(-1);

            var current = startDate;
            var registerKeys = new List<ItemRegisterKey>();
            while (current.CompareTo(startDate) >= 0 && current.CompareTo(endDate) <= 0)
            {
                // Keys hold only year and month, so the day of the financial year start does not
                // change which register is fetched.
                var key = new ItemRegisterKey(itemId, current.Year, current.Month);
                registerKeys.Add(key);
                current = current.AddMonths(1);
            }

            if (registerKeys.Count > 0)
                return CreateService<IItemRegisterService>().GetItems(registerKeys.AsEnumerable());

            return Enumerable.Empty<IItemRegister>();
        }
        #endregion
    }
}
