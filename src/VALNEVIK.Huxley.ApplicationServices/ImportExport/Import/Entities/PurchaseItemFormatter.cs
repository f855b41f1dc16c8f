/*
 * Builds item lines on imported purchase events, orders and quotes from buffered import records,
 * adding item-specific values on top of what the base formatter already fills in. Each ProcessLine
 * override follows the same steps. It notes the line's index, lets the base process the record,
 * and re-reads the line at that index. It then sets the item, account, location, quantity,
 * discount and amounts from the buffer. Record 0 also sets the document action, and for orders it
 * can start a receive-item event that later records add to through the ref parameter. Item lookups
 * and the default location are cached on the instance, so one formatter shares them across every
 * record it handles.
 */
namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    using System;
    using System.Collections.Generic;

    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Entities.Lines;
    using VALNEVIK.Huxley.API.Services.Accounting;
    using VALNEVIK.Huxley.API.Services.Core;
    using VALNEVIK.Huxley.API.Services.Entities;
    using VALNEVIK.Huxley.API.Services.OrderQuote;
    using VALNEVIK.Huxley.Services.API.Core;
    using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;    

    using VALNEVIK.Huxley.Utilities;
    using VALNEVIK.Huxley.Utilities.Context;

    /// <summary>
    /// Purchase formatter for item-type lines. Its ProcessLine overrides assume the base has
    /// already handled the common columns for the record.
    /// </summary>
    internal class PurchaseItemFormatter : PurchaseBaseFormatter
    {
        #region "Fields"

        /// <summary>
        /// Null until DefaultLocationId first asks the location service.
        /// </summary>
        private int? _defaultLocationId;

        /// <summary>
        /// Item lookups keyed by item id. A null result from the item service is stored too, so an
        /// unknown id is only queried once per formatter.
        /// </summary>
        private readonly Dictionary<int, IItem> _itemCache = new Dictionary<int, IItem>();

        #endregion

        #region "Constructor"

        internal PurchaseItemFormatter(ISAPICompanyFile companyFile, IDataCache dataCache) : base(companyFile, dataCache)
        {
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Returning the entity unchanged stops the base from applying these columns. Quantity,
        /// Price, Total, ItemDiscount, LocationID and Received are read straight from the buffer in
        /// ProcessLine. Order, Billed and the IncTax columns are not applied by this formatter.
        /// </summary>
        protected override T SetPropertyValue<T>(string propertyName, T entity, object line, string value, bool headerProcessed)
        {
            // Check for disabled values for different document types
            switch (propertyName)
            {
                case "Quantity":
                case "Received":
                case "Price":
                case "Total":
                case "Order":
                case "IncTaxPrice":
                case "IncTaxTotal":
                case "ItemDiscount":
                case "Billed":
                case "LocationID":
                    return entity;
                default:
                    return base.SetPropertyValue(propertyName, entity, line, value, headerProcessed);
            }
        }

        /// <summary>
        /// Looked up lazily on first read, then reused. It yields 0 when the lookup gives no id.
        /// </summary>
        protected int DefaultLocationId
        {
            get
            {
                if (_defaultLocationId == null)
                {
                    var locationService = _companyFile.Application.CreateService<ILocationService>(_companyFile);
                    _defaultLocationId = locationService.GetDefaultLocationId();
                }

                return _defaultLocationId ?? 0;
            }
        }

        #region "Event"        

        /// <summary>
        /// Asking for an item line means the base creates a line that the cast in ProcessLine
        /// accepts.
        /// </summary>
        protected override IPurchaseEventFinancialLine GetNewEventLine(IPurchaseEventService service)
        {
            return service.GetNewItemLine();
        }

        protected override IPurchaseEvent ProcessLine(IPurchaseEventService purchaseService, ITaxLocalOnlyService<IPurchaseEvent> taxService, IPurchaseEvent entity, IPurchaseEventFinancialLine line, int recordIndex, ref IPayBillEvent payment)
        {
            // get index of line before processing
            int lineIndex = entity.Lines.IndexOf(line);
            
            // The base may return an entity whose line objects differ from the one passed in,
            // which is why the index was captured beforehand.
            entity = base.ProcessLine(purchaseService, taxService, entity, line, recordIndex, ref payment);

            // get line by index, since it could be a new line
            var itemLine = entity.Lines[lineIndex] as IPurchaseEventItemLine;

            // set document action based on record 0 data
            if (recordIndex == 0)
            {
                // Only record 0 sets the document action. DeliveryStatus is read without a record
                // index, so it is a header-level value.
                entity.DocumentActionIntended = GetDocumentAction(GetPropertyValueFromBuffer("DeliveryStatus").ToString(), entity.CardId);
            }

            // Thrown when the line at the saved index is not an item line, for example if the base
            // swapped in a different line type.
            if (itemLine == null)
            {
                throw new InvalidOperationException("line is null or not an item line");
            }

            // A blank or unparsable ItemNumber gives null. GetItemById then returns null, and the
            // account and location are left as the base set them.
            itemLine.ItemId = GetPropertyValueFromBuffer("ItemNumber", recordIndex).ToInteger();
            var item = GetItemById(itemLine.ItemId);

            if (item != null)
            {
                // Inventoried items post to their inventory account; others post to their buying
                // account.
                itemLine.AccountId = item.IsInventoried ? item.InventoriedAcctId : item.BuyAcctId;
            }

            if (item != null && item.IsInventoried)
            {
                var locationId = GetPropertyValueFromBuffer("LocationID", recordIndex).ToInteger(); 
                // A missing LocationID falls back to the company default, which is fetched only
                // once.
                itemLine.LocationId = locationId ?? DefaultLocationId;
            }

            // Missing Quantity or ItemDiscount values become 0.
            itemLine.UnitCount = GetPropertyValueFromBuffer("Quantity", recordIndex).ToDecimal(0);
            itemLine.PercentDiscount = GetPropertyValueFromBuffer("ItemDiscount", recordIndex).ToDecimal(0);

            if (entity.IsForeignPurchase)
            {
                // foreign
                var amountForeign = GetPropertyValueFromBuffer("Price", recordIndex).ToDecimal(0);
                var totalForeign = GetPropertyValueFromBuffer("Total", recordIndex).ToDecimal(0);

                itemLine.UnitAmountForeign = amountForeign;
                // The foreign price is divided by the exchange rate, and a missing rate counts as
                // 1. For example, a price of 110 at a rate of 1.1 gives a local unit amount of
                // 100. Unit and total amounts use different rounding helpers.
                itemLine.UnitAmount.Value = (amountForeign / entity.CurrencyExchangeRate.GetValueOrDefault(1)).RoundUnitAmount();
                itemLine.TotalAmountForeign = totalForeign;
                itemLine.TotalAmount.Value = (totalForeign / entity.CurrencyExchangeRate.GetValueOrDefault(1)).RoundLocalCurrency();                
            }
            else
            {
                // For local-currency purchases, buffer values are used unrounded and the foreign
                // fields are not set.
                itemLine.UnitAmount.Value = GetPropertyValueFromBuffer("Price", recordIndex).ToDecimal(0);
                itemLine.TotalAmount.Value = GetPropertyValueFromBuffer("Total", recordIndex).ToDecimal(0);
            }
            return entity;
        }

        #endregion

        #region "Order"

        protected override IPurchaseOrderFinancialLine GetNewOrderLine(IPurchaseOrderService service)
        {
            return service.GetNewItemLine();
        }

        protected override IPurchaseOrder ProcessLine(IPurchaseOrderService service, ITaxLocalOnlyService<IPurchaseOrder> taxService, IPurchaseOrder entity, IPurchaseOrderFinancialLine line, int recordIndex, ref IReceiveItemEvent receiveItem, ref IPayBillEvent payment)
        {
            // get index of line before processing
            int lineIndex = entity.Lines.IndexOf(line);
            
            // Same index-first pattern as the event overload; receiveItem and payment flow through
            // the base by ref.
            entity = base.ProcessLine(service, taxService, entity, line, recordIndex, ref receiveItem, ref payment);
            
            // get line by index, since it could be a new line
            var itemLine = entity.Lines[lineIndex] as IPurchaseOrderItemLine; 
            // A new receive-item service is created on each call.
            var receiveItemService = _companyFile.Application.CreateService<IReceiveItemEventService>(_companyFile);

            // set document action based on record 0 data
            if (recordIndex == 0)
            {
                entity.DocumentActionIntended = GetDocumentAction(GetPropertyValueFromBuffer("DeliveryStatus").ToString(), entity.CardId);

                // create receive if purchase is Received
                if (GetPropertyValueFromBuffer("PurchaseStatus", recordIndex).ToString() == "R")
                {                    
                    receiveItem = receiveItemService.GetNewReceiveItemFromPurchaseOrder(entity);
                }
            }

            if (itemLine == null)
            {
                throw new InvalidOperationException("line is null or not an item line");
            }

            itemLine.ItemId = GetPropertyValueFromBuffer("ItemNumber", recordIndex).ToInteger();
            var item = GetItemById(itemLine.ItemId);

            if (receiveItem != null)
            {
                // While receiving, the order line posts to the default goods-received account
                // instead of the item's own account.
                itemLine.AccountId = _companyFile.GetDefaultAccountId(DefaultAccountSettingType.GoodsReceived);
                var receiveLine = receiveItemService.GetNewLine();
                // The receive line's count comes from the Received column, which SetPropertyValue
                // keeps away from the base. A missing value gives 0.
                receiveLine.UnitCount = GetPropertyValueFromBuffer("Received", recordIndex).ToDecimal(0);
                receiveItem.Lines.Add(receiveLine);
            }
            else if (item != null)
            {
                itemLine.AccountId = item.IsInventoried ? item.InventoriedAcctId : item.BuyAcctId;
            }

            // Location is set only for inventoried items; a missing column gives the default.
            if (item != null && item.IsInventoried)
            {
                var locationId = GetPropertyValueFromBuffer("LocationID", recordIndex).ToInteger(); 
                itemLine.LocationId = locationId ?? DefaultLocationId;
            }

            itemLine.UnitCount = GetPropertyValueFromBuffer("Quantity", recordIndex).ToDecimal(0);
            itemLine.PercentDiscount = GetPropertyValueFromBuffer("ItemDiscount", recordIndex).ToDecimal(0);

            if (entity.IsForeignPurchase)
            {
                // foreign
                var amountForeign = GetPropertyValueFromBuffer("Price", recordIndex).ToDecimal(0);
                var totalForeign = GetPropertyValueFromBuffer("Total", recordIndex).ToDecimal(0);

                itemLine.UnitAmountForeign = amountForeign;
                itemLine.UnitAmount.Value = (amountForeign / entity.CurrencyExchangeRate.GetValueOrDefault(1)).RoundUnitAmount();
                // Order lines store totals in AmountForeign/Amount, whereas event lines use
                // TotalAmountForeign/TotalAmount.
                itemLine.AmountForeign = totalForeign;
                itemLine.Amount.Value = (totalForeign / entity.CurrencyExchangeRate.GetValueOrDefault(1)).RoundLocalCurrency();
            }
            else
            {
                // Local-currency order lines take Price and Total as-is.
                itemLine.UnitAmount.Value = GetPropertyValueFromBuffer("Price", recordIndex).ToDecimal(0);
                itemLine.Amount.Value = GetPropertyValueFromBuffer("Total", recordIndex).ToDecimal(0);
            }            
            return entity;
        }

        #endregion

        #region "Quote"

        protected override IPurchaseQuoteFinancialLine GetNewQuoteLine(IPurchaseQuoteService service)
        {
            return service.GetNewItemLine();
        }

        protected override IPurchaseQuote ProcessLine(IPurchaseQuoteService service, ITaxLocalOnlyService<IPurchaseQuote> taxService, IPurchaseQuote entity, IPurchaseQuoteFinancialLine line, int recordIndex)
        {
            // get index of line before processing
            int lineIndex = entity.Lines.IndexOf(line);
            
            // Quotes carry no payment or receive state, so only the entity and line go through the
            // base.
            entity = base.ProcessLine(service, taxService, entity, line, recordIndex);
            
            // get line by index, since it could be a new line
            var itemLine = entity.Lines[lineIndex] as IPurchaseQuoteItemLine; 

            // set document action based on record 0 data
            if (recordIndex == 0)
            {
                // The document action is again decided from header data on record 0 only.
                entity.DocumentActionIntended = GetDocumentAction(GetPropertyValueFromBuffer("DeliveryStatus").ToString(), entity.CardId);
            }

            if (itemLine == null)
            {
                throw new InvalidOperationException("line is null or not an item line");
            }

            itemLine.ItemId = GetPropertyValueFromBuffer("ItemNumber", recordIndex).ToInteger();
            var item = GetItemById(itemLine.ItemId);

            // Quote lines get an account from the item but never a location, even for inventoried
            // items.
            if (item != null)
            {
                itemLine.AccountId = item.IsInventoried ? item.InventoriedAcctId : item.BuyAcctId;
            }
            itemLine.UnitCount = GetPropertyValueFromBuffer("Quantity", recordIndex).ToDecimal(0);
            itemLine.PercentDiscount = GetPropertyValueFromBuffer("ItemDiscount", recordIndex).ToDecimal(0);

            if (entity.IsForeignPurchase)
            {
                // foreign
                var amountForeign = GetPropertyValueFromBuffer("Price", recordIndex).ToDecimal(0);
                var totalForeign = GetPropertyValueFromBuffer("Total", recordIndex).ToDecimal(0);

                itemLine.UnitAmountForeign = amountForeign;
                // Same conversion as the other overloads: the foreign amount is divided by the
                // rate, with 1 used when the rate is missing.
                itemLine.UnitAmount.Value = (amountForeign / entity.CurrencyExchangeRate.GetValueOrDefault(1)).RoundUnitAmount();
                itemLine.AmountForeign = totalForeign;
                itemLine.Amount.Value = (totalForeign / entity.CurrencyExchangeRate.GetValueOrDefault(1)).RoundLocalCurrency();            
            }
            else
            {
                // Local-currency quote lines take Price and Total unrounded.
                itemLine.UnitAmount.Value = GetPropertyValueFromBuffer("Price", recordIndex).ToDecimal(0);
                itemLine.Amount.Value = GetPropertyValueFromBuffer("Total", recordIndex).ToDecimal(0);
            }            
            return entity;
        }

        #endregion

        #region "Helpers"

        /// <summary>
        /// Returns the cached item for an id, querying the item service on the first miss.
        /// </summary>
        private IItem GetItemById(int? id)
        {
            // Null ids, and ids for which IsNew holds, return null without a service call and are
            // not cached.
            if(id == null || id.IsNew())
            {
                return null;
            }

            if (!_itemCache.ContainsKey(id.Value))
            {
                // The item service is created only on a cache miss. Whatever it returns, null
                // included, is cached for the rest of the import.
                _itemCache.Add(id.Value, _companyFile.Application.CreateService<IItemService>(_companyFile).GetItemById(id.Value));
            }

            return _itemCache[id.Value];
        }

        #endregion
        #endregion
    }
}
