/*
 * Fills in item-specific fields on sale lines imported for invoices (sale events), orders and
 * quotes, reading the values from the buffered record at recordIndex. Each ProcessLine override
 * notes the line's position, lets the base formatter process the line, then re-reads the line at
 * that position from the returned entity and sets item, income account, quantity, price, discount
 * and amount on it. Invoice and order lines also get a location when the item is inventoried. The
 * GetNew*Line overrides hand back item lines whenever a new line is requested. Item lookups and
 * the default location are cached per formatter instance, so later records reuse them.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Utilities.Context;
using System;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    internal class SalesItemFormatter : SalesBaseFormatter
    {
        /// <summary>
        /// Stays null until DefaultLocationId is first read, then holds the fetched default for the
        /// life of this instance.
        /// </summary>
        private int? _defaultLocationId;

        /// <summary>
        /// Keyed by item id; holds whatever the item service returned for that id, so each id is
        /// fetched at most once per instance.
        /// </summary>
        private readonly Dictionary<int, IItem> _itemCache = new Dictionary<int, IItem>();

        public SalesItemFormatter(ISAPICompanyFile companyFile, IDataCache dataCache) : base(companyFile, dataCache)
        {
        }

        /// <summary>
        /// The first read creates a location service and asks it for the default; later reads
        /// return the stored value without another service call.
        /// </summary>
        protected int DefaultLocationId
        {
            get
            {
                if (!_defaultLocationId.HasValue)
                {
                    var locationService = _companyFile.Application.CreateService<ILocationService>(_companyFile);
                    _defaultLocationId = locationService.GetDefaultLocationId();
                }
                return _defaultLocationId.Value;
            }
        }

        protected override ISaleEvent ProcessLine(ISaleEventService service, ITaxLocalOnlyService<ISaleEvent> taxService,
            ISaleEvent entity, ISaleEventFinancialLine line, int recordIndex, ref IReceivePaymentEvent payment)
        {
            // The position is taken before the base call because the base returns the entity to
            // carry on with, and the line is then re-read from that entity at the same index
            // instead of reusing the passed reference.
            int lineIndex = entity.Lines.IndexOf(line);

            entity = base.ProcessLine(service, taxService, entity, line, recordIndex, ref payment);

            ISaleEventItemLine itemLine = entity.Lines[lineIndex] as ISaleEventItemLine;
            // Only an item line can take the item fields below, so any other line type at that
            // index stops the import of this record with an exception.
            if (itemLine == null)
            {
                throw new InvalidOperationException("Unexpected error: line is not an item line!!");
            }

            itemLine.ItemId = GetPropertyValueFromBuffer("ItemNumber", recordIndex, "").ToInteger();

            // When the id is missing, new or not found, item is null and the line keeps its
            // account and location unchanged.
            IItem item = GetItemById(itemLine.ItemId);
            if (item != null)
            {
                itemLine.AccountId = item.IncomeAccountId;
            }

            // Only inventoried items get a location. A blank LocationId column falls back to the
            // company default, so a record with LocationId "" gets DefaultLocationId.
            if (item != null && item.IsInventoried)
            {
                int? locationId = GetPropertyValueFromBuffer("LocationId", recordIndex, "").ToInteger();
                if (!locationId.HasValue)
                {
                    locationId = DefaultLocationId;
                }
                itemLine.LocationId = locationId;
            }

            // A blank field converts to the default 0, so a record with an empty Quantity gives
            // UnitCount 0.
            itemLine.UnitCount = GetPropertyValueFromBuffer("Quantity", recordIndex, "").ToDecimal(0);
            itemLine.UnitAmount.Value = GetPropertyValueFromBuffer("Price", recordIndex, "").ToDecimal(0);
            itemLine.PercentDiscount = GetPropertyValueFromBuffer("ItemLineDiscount", recordIndex, "").ToDecimal(0);
            // Invoice item lines store the amount in TotalAmount, while order and quote lines use
            // Amount.
            itemLine.TotalAmount.Value = GetPropertyValueFromBuffer("Amount", recordIndex, "").ToDecimal(0);

            return entity;
        }

        protected override ISaleOrder ProcessLine(ISaleOrderService service, ITaxLocalOnlyService<ISaleOrder> taxService,
            ISaleOrder entity, ISaleOrderFinancialLine line, int recordIndex, ref IReceivePaymentEvent payment)
        {
            // Same order of steps as the invoice overload: the index is captured before the base
            // may hand back a different entity.
            int lineIndex = entity.Lines.IndexOf(line);

            entity = base.ProcessLine(service, taxService, entity, line, recordIndex, ref payment);

            ISaleOrderItemLine itemLine = entity.Lines[lineIndex] as ISaleOrderItemLine;
            if (itemLine == null)
            {
                throw new InvalidOperationException("Unexpected error: line is not an item line!!");
            }

            itemLine.ItemId = GetPropertyValueFromBuffer("ItemNumber", recordIndex, "").ToInteger();

            IItem item = GetItemById(itemLine.ItemId);
            if (item != null)
            {
                itemLine.AccountId = item.IncomeAccountId;
            }

            // As for invoices, a location is set only for inventoried items and defaults when the
            // record leaves LocationId blank.
            if (item != null && item.IsInventoried)
            {
                int? locationId = GetPropertyValueFromBuffer("LocationId", recordIndex, "").ToInteger();
                if (!locationId.HasValue)
                {
                    locationId = DefaultLocationId;
                }
                itemLine.LocationId = locationId;
            }

            itemLine.UnitCount = GetPropertyValueFromBuffer("Quantity", recordIndex, "").ToDecimal(0);
            itemLine.UnitAmount.Value = GetPropertyValueFromBuffer("Price", recordIndex, "").ToDecimal(0);
            itemLine.PercentDiscount = GetPropertyValueFromBuffer("ItemLineDiscount", recordIndex, "").ToDecimal(0);
            itemLine.Amount.Value = GetPropertyValueFromBuffer("Amount", recordIndex, "").ToDecimal(0);

            return entity;
        }

        /// <summary>
        /// Quote lines take no payment argument and never receive a location, even for inventoried
        /// items.
        /// </summary>
        protected override ISaleQuote ProcessLine(ISaleQuoteService service, ITaxLocalOnlyService<ISaleQuote> taxService,
            ISaleQuote entity, ISaleQuoteFinancialLine line, int recordIndex)
        {
            int lineIndex = entity.Lines.IndexOf(line);

            entity = base.ProcessLine(service, taxService, entity, line, recordIndex);

            ISaleQuoteItemLine itemLine = entity.Lines[lineIndex] as ISaleQuoteItemLine;
            if (itemLine == null)
            {
                throw new InvalidOperationException("Unexpected error: line is not an item line!!");
            }

            itemLine.ItemId = GetPropertyValueFromBuffer("ItemNumber", recordIndex, "").ToInteger();

            IItem item = GetItemById(itemLine.ItemId);
            if (item != null)
            {
                itemLine.AccountId = item.IncomeAccountId;
            }

            itemLine.UnitCount = GetPropertyValueFromBuffer("Quantity", recordIndex, "").ToDecimal(0);
            itemLine.UnitAmount.Value = GetPropertyValueFromBuffer("Price", recordIndex, "").ToDecimal(0);
            itemLine.PercentDiscount = GetPropertyValueFromBuffer("ItemLineDiscount", recordIndex, "").ToDecimal(0);
            itemLine.Amount.Value = GetPropertyValueFromBuffer("Amount", recordIndex, "").ToDecimal(0);

            return entity;
        }

        /// <summary>
        /// lineTypeIndex is ignored here, so every new invoice line is an item line.
        /// </summary>
        protected override ISaleEventFinancialLine GetNewInvoiceLine(ISaleEventService service, string lineTypeIndex)
        {
            return service.GetNewItemLine();
        }

        protected override ISaleOrderFinancialLine GetNewOrderLine(ISaleOrderService service, string lineTypeIndex)
        {
            return service.GetNewItemLine();
        }

        protected override ISaleQuoteFinancialLine GetNewQuoteLine(ISaleQuoteService service, string lineTypeIndex)
        {
            return service.GetNewItemLine();
        }

        /// <summary>
        /// Returns null without a service call for a missing id or one that IsNew reports as new;
        /// otherwise the first request for an id creates an item service and caches its result.
        /// </summary>
        protected IItem GetItemById(int? id)
        {
            if (!id.HasValue || id.IsNew())
            {
                return null;
            }

            if (!_itemCache.ContainsKey(id.Value))
            {
                _itemCache.Add(id.Value, _companyFile.Application.CreateService<IItemService>(_companyFile).GetItemById(id.Value));
            }

            return _itemCache[id.Value];
        }
    }
}
