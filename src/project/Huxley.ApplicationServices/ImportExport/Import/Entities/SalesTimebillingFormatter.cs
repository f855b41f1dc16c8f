/*
 * Builds sale invoice, order and quote lines for time-billing imports, where a row's ActivityId
 * column holds a two-character type prefix followed by a numeric ID. The GetNew*Line overrides
 * create a time-billing line for "A:" and an item line for anything else. The ProcessLine
 * overrides let the base formatter fill the line first, then find it again by position and
 * overwrite its date, activity or item ID, income account, unit count, unit price and amount from
 * the same buffered row. Activities, items and the default location are fetched through services
 * created on demand and kept in per-instance caches.
 */
namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    #region using directives

    using System;
    using System.Collections.Generic;
    using VALNEVIK.Huxley.API.Entities.Lines;
    using VALNEVIK.Huxley.API.Entities.TimeBilling;
    using VALNEVIK.Huxley.API.Services.Accounting;
    using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
    using VALNEVIK.Huxley.API.Services.Entities;
    using VALNEVIK.Huxley.ApplicationServices.ImportExport.Extensions;
    using VALNEVIK.Huxley.ApplicationServices.ImportExport.Formatters;
    using VALNEVIK.Huxley.ApplicationServices.ImportExport.IO;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Services.TimeBilling;
    using VALNEVIK.Huxley.Services.API.Core;

    #endregion

    /// <summary>
    /// Time billing enabled base Formatter
    /// </summary>
    internal class SalesTimebillingFormatter : SalesBaseFormatter
    {
        #region Fields and Constants

        /// <summary>
        /// Maps an activity ID to whatever the activity service returned for it; entries are only
        /// ever added, never removed, for the life of this formatter.
        /// </summary>
        private readonly Dictionary<int, IActivity> _activityCache = new Dictionary<int, IActivity>();
        /// <summary>
        /// Item cache filled by GetItemById, so many rows naming "I:42" reach the item service only
        /// for the first of them.
        /// </summary>
        private readonly Dictionary<int, IItem> _itemCache = new Dictionary<int, IItem>();
        /// <summary>
        /// Stays null until DefaultLocationId is first read and then holds the fetched ID for every
        /// later row.
        /// </summary>
        private int? _defaultLocationId;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Caching data for Time Billing transaction types
        /// </summary>
        /// <param name="companyFile">
        /// The company file.
        /// </param>
        /// <param name="dataCache">
        /// The data cache.
        /// </param>
        public SalesTimebillingFormatter(ISAPICompanyFile companyFile, IDataCache dataCache)
            : base(companyFile, dataCache)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the DefaultLocationId
        /// </summary>
        protected int DefaultLocationId
        {
            get
            {
                // Loaded lazily: the first read creates a location service and stores its default
                // location ID, and every later read returns the stored value without another
                // service call.
                if (!this._defaultLocationId.HasValue)
                {
                    var locationService = this._companyFile.Application
                        .CreateService<ILocationService>(this._companyFile);
                    this._defaultLocationId = locationService.GetDefaultLocationId();
                }

                return this._defaultLocationId.Value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Dispatch generating new line to the proper service.
        /// </summary>
        /// <param name="service">
        /// The service which defines which method to be called.
        /// </param>
        /// <param name="lineTypeIndex">
        /// Line Type
        /// </param>
        /// <returns>
        /// A new invoice line based on service
        /// </returns>
        protected override ISaleEventFinancialLine GetNewInvoiceLine(
            ISaleEventService service, string lineTypeIndex)
        {
            // A null or empty index leaves lineType empty, and an empty lineType falls through to
            // an item line below.
            string lineType = string.Empty;
            if (!string.IsNullOrEmpty(lineTypeIndex))
            {
                // Only the first two characters are compared, and they are upper-cased first, so
                // "a:7" and "A:7" both read as "A:".
                lineType = lineTypeIndex.Substring(0, 2).ToUpper();
            }

            // "A:" is the only prefix that yields a time-billing line; "I:", any other prefix or
            // no value gives an item line.
            if (lineType == "A:")
            {
                return service.GetNewTimeBillingLine();
            }

            return service.GetNewItemLine();
        }

        /// <summary>
        /// Dispatch generating new line to the proper service.
        /// </summary>
        /// <param name="service">
        /// The service which defines which method to be called.
        /// </param>
        /// <param name="lineTypeIndex">
        /// Line Type
        /// </param>
        /// <returns>
        /// A new order line based on service
        /// </returns>
        protected override ISaleOrderFinancialLine GetNewOrderLine(
            ISaleOrderService service, string lineTypeIndex)
        {
            // Same prefix rule as the invoice version, applied here to order lines.
            string lineType = string.Empty;
            if (!string.IsNullOrEmpty(lineTypeIndex))
            {
                lineType = lineTypeIndex.Substring(0, 2).ToUpper();
            }

            // As with invoices, every value other than "A:" produces an item line.
            if (lineType == "A:")
            {
                return service.GetNewTimeBillingLine();
            }

            return service.GetNewItemLine();
        }

        /// <summary>
        /// Dispatch generating new line to the proper service.
        /// </summary>
        /// <param name="service">
        /// The service which defines which method to be called.
        /// </param>
        /// <param name="lineTypeIndex">
        /// Line Type
        /// </param>
        /// <returns>
        /// A new quote line based on service
        /// </returns>
        protected override ISaleQuoteFinancialLine GetNewQuoteLine(
            ISaleQuoteService service, string lineTypeIndex)
        {
            // Same prefix rule again, applied to quote lines.
            string lineType = string.Empty;
            if (!string.IsNullOrEmpty(lineTypeIndex))
            {
                lineType = lineTypeIndex.Substring(0, 2).ToUpper();
            }

            // Quotes follow the same rule: only "A:" gives a time-billing line.
            if (lineType == "A:")
            {
                return service.GetNewTimeBillingLine();
            }

            return service.GetNewItemLine();
        }

        /// <summary>
        /// Process invoice line based on time billing activity type
        /// </summary>
        /// <param name="service">Sale Event Service instance</param>
        /// <param name="taxService">Sale Event Tax service instance</param>
        /// <param name="entity">Invoice instance</param>
        /// <param name="line">Time Billed Line to be processed</param>
        /// <param name="recordIndex">Source data index</param>
        /// <returns>Updated sale event</returns>
        protected override ISaleEvent ProcessLine(
            ISaleEventService service,
            ITaxLocalOnlyService<ISaleEvent> taxService,
            ISaleEvent entity,
            ISaleEventFinancialLine line,
            int recordIndex,
            ref IReceivePaymentEvent payment)
        {
            // The position is taken before the base call because the code below reads the line
            // back from the returned entity's Lines by this index rather than through the line
            // reference.
            var lineIndex = entity.Lines.IndexOf(line);

            // The shared fields are filled by the base first, so for the fields written below, the
            // values set here are the ones the line ends up with.
            entity = base.ProcessLine(service, taxService, entity, line, recordIndex, ref payment);

            // The ActivityId column does double duty: its first two characters mark the line type,
            // and the rest is the ID, which is read again further down.
            string lineType = GetPropertyValueFromBuffer("ActivityId", recordIndex, string.Empty);
            if (!string.IsNullOrEmpty(lineType))
            {
                lineType = lineType.Substring(0, 2).ToUpper();
            }

            // Rows whose prefix is neither "A:" nor "I:" skip both branches and keep whatever the
            // base formatter set.
            if (lineType == "A:")
            {
                // If the slot at the saved index holds another kind of line, processing stops with
                // InvalidOperationException instead of writing time-billing fields onto it.
                var timebillingLine = entity.Lines[lineIndex] as ISaleEventTimeBillingLine;
                if (timebillingLine == null)
                {
                    throw new InvalidOperationException("Unexpected error: line is not a time billing line!!");
                }

                timebillingLine.Date = GetPropertyValueFromBuffer("DetailDate", recordIndex, string.Empty)
                    .ToDateTime();
                // Remove(0, 2) strips the prefix before parsing, so "A:15" becomes "15" and then
                // the activity ID 15.
                timebillingLine.ActivityId =
                    GetPropertyValueFromBuffer("ActivityId", recordIndex, string.Empty).Remove(0, 2).ToInteger();
                // The posting account is taken from the activity's income account, looked up
                // through the cache so each activity ID reaches the service only once.
                timebillingLine.AccountId =
                    this.GetActivityById(timebillingLine.ActivityId).IncomeAccountId;
                // Unit count, unit price and amount are all parsed with decimal.Zero passed as the
                // fallback value.
                timebillingLine.UnitCount = GetPropertyValueFromBuffer("UnitCount", recordIndex, string.Empty)
                                                .ToDecimal(decimal.Zero);
                timebillingLine.UnitAmount.Value = GetPropertyValueFromBuffer(
                                                       "UnitAmount", recordIndex, string.Empty).ToDecimal(decimal.Zero);
                timebillingLine.Amount.Value = GetPropertyValueFromBuffer("Amount", recordIndex, string.Empty)
                                                   .ToDecimal(decimal.Zero);
            }
            else if (lineType == "I:")
            {
                var itemLine = entity.Lines[lineIndex] as ISaleEventItemLine;
                if (itemLine == null)
                {
                    throw new InvalidOperationException("Unexpected error: line is not a item line!!");
                }

                itemLine.Date = GetPropertyValueFromBuffer("DetailDate", recordIndex, string.Empty)
                    .ToDateTime();
                // Items use the same prefix stripping, so "I:42" gives item ID 42.
                itemLine.ItemId =
                    GetPropertyValueFromBuffer("ActivityId", recordIndex, string.Empty).Remove(0, 2).ToInteger();
                // If no item comes back, AccountId keeps the value the base left and the location
                // step below is skipped.
                var item = GetItemById(itemLine.ItemId);
                if (item != null)
                {
                    itemLine.AccountId = item.IncomeAccountId;
                }

                // Only inventoried items are given a location.
                if (item != null && item.IsInventoried)
                {
                    // A LocationId column with no integer value falls back to the company default;
                    // for example, a blank column on an inventoried item takes DefaultLocationId.
                    var locationId = GetPropertyValueFromBuffer("LocationId", recordIndex, string.Empty).ToInteger();
                    if (!locationId.HasValue)
                    {
                        locationId = this.DefaultLocationId;
                    }

                    itemLine.LocationId = locationId;
                }

                itemLine.UnitCount = GetPropertyValueFromBuffer("UnitCount", recordIndex, string.Empty)
                                                .ToDecimal(decimal.Zero);
                itemLine.UnitAmount.Value = GetPropertyValueFromBuffer(
                                                       "UnitAmount", recordIndex, string.Empty).ToDecimal(decimal.Zero);
                // Invoice item lines store the total in TotalAmount, while order and quote item
                // lines store it in Amount.
                itemLine.TotalAmount.Value = GetPropertyValueFromBuffer("Amount", recordIndex, string.Empty)
                                                   .ToDecimal(decimal.Zero);
            }

            return entity;
        }

        /// <summary>
        /// Process order line based on time billing activity type
        /// </summary>
        /// <param name="service">Sale Event Service instance</param>
        /// <param name="taxService">Sale Event Tax service instance</param>
        /// <param name="entity">Order instance</param>
        /// <param name="line">Time Billed Line to be processed</param>
        /// <param name="recordIndex">Source data index</param>
        /// <returns>Updated sale order</returns>
        protected override ISaleOrder ProcessLine(
            ISaleOrderService service,
            ITaxLocalOnlyService<ISaleOrder> taxService,
            ISaleOrder entity,
            ISaleOrderFinancialLine line,
            int recordIndex,
            ref IReceivePaymentEvent payment)
        {
            // Captured before the base call, as in the invoice version, so the line can be found
            // again in the order that the base returns.
            var lineIndex = entity.Lines.IndexOf(line);

            // payment is passed by reference so that whatever the base assigns to it reaches this
            // method's caller.
            entity = base.ProcessLine(service, taxService, entity, line, recordIndex, ref payment);

            string lineType = GetPropertyValueFromBuffer("ActivityId", recordIndex, string.Empty);
            if (!string.IsNullOrEmpty(lineType))
            {
                lineType = lineType.Substring(0, 2).ToUpper();
            }

            if (lineType == "A:")
            {
                // A mismatch between the created line kind and the row's prefix ends processing
                // with InvalidOperationException.
                var timebillingLine = entity.Lines[lineIndex] as ISaleOrderTimeBillingLine;
                if (timebillingLine == null)
                {
                    throw new InvalidOperationException("Unexpected error: line is not a time billing line!!");
                }

                timebillingLine.Date = GetPropertyValueFromBuffer("DetailDate", recordIndex, string.Empty)
                    .ToDateTime();
                timebillingLine.ActivityId =
                    GetPropertyValueFromBuffer("ActivityId", recordIndex, string.Empty).Remove(0, 2).ToInteger();
                timebillingLine.AccountId =
                    this.GetActivityById(timebillingLine.ActivityId).IncomeAccountId;
                timebillingLine.UnitCount = GetPropertyValueFromBuffer("UnitCount", recordIndex, string.Empty)
                                                .ToDecimal(decimal.Zero);
                timebillingLine.UnitAmount.Value = GetPropertyValueFromBuffer(
                                                       "UnitAmount", recordIndex, string.Empty).ToDecimal(decimal.Zero);
                timebillingLine.Amount.Value = GetPropertyValueFromBuffer("Amount", recordIndex, string.Empty)
                                                   .ToDecimal(decimal.Zero);
            }
            else if (lineType == "I:")
            {
                var itemLine = entity.Lines[lineIndex] as ISaleOrderItemLine;
                if (itemLine == null)
                {
                    throw new InvalidOperationException("Unexpected error: line is not a item line!!");
                }

                itemLine.Date = GetPropertyValueFromBuffer("DetailDate", recordIndex, string.Empty)
                    .ToDateTime();
                itemLine.ItemId =
                    GetPropertyValueFromBuffer("ActivityId", recordIndex, string.Empty).Remove(0, 2).ToInteger();
                var item = GetItemById(itemLine.ItemId);
                if (item != null)
                {
                    itemLine.AccountId = item.IncomeAccountId;
                }

                if (item != null && item.IsInventoried)
                {
                    // For inventoried items on orders, the row's LocationId is used, or the
                    // default location when that column gives no integer.
                    var locationId = GetPropertyValueFromBuffer("LocationId", recordIndex, string.Empty).ToInteger();
                    if (!locationId.HasValue)
                    {
                        locationId = this.DefaultLocationId;
                    }

                    itemLine.LocationId = locationId;
                }

                itemLine.UnitCount = GetPropertyValueFromBuffer("UnitCount", recordIndex, string.Empty)
                                                .ToDecimal(decimal.Zero);
                itemLine.UnitAmount.Value = GetPropertyValueFromBuffer(
                                                       "UnitAmount", recordIndex, string.Empty).ToDecimal(decimal.Zero);
                // Order item lines keep their total in Amount.
                itemLine.Amount.Value = GetPropertyValueFromBuffer("Amount", recordIndex, string.Empty)
                                                   .ToDecimal(decimal.Zero);
            }

            return entity;
        }

        /// <summary>
        /// Process quote line based on time billing activity type
        /// </summary>
        /// <param name="service">Sale Event Service instance</param>
        /// <param name="taxService">Sale Event Tax service instance</param>
        /// <param name="entity">Quote instance</param>
        /// <param name="line">Time Billed Line to be processed</param>
        /// <param name="recordIndex">Source data index</param>
        /// <returns>Updated sale quote</returns>
        protected override ISaleQuote ProcessLine(
            ISaleQuoteService service,
            ITaxLocalOnlyService<ISaleQuote> taxService,
            ISaleQuote entity,
            ISaleQuoteFinancialLine line,
            int recordIndex)
        {
            // Saved before the base call so the quote line can be found again by position in the
            // returned quote.
            var lineIndex = entity.Lines.IndexOf(line);

            // Quotes take no payment argument, so this base call has no payment to update.
            entity = base.ProcessLine(service, taxService, entity, line, recordIndex);

            string lineType = GetPropertyValueFromBuffer("ActivityId", recordIndex, string.Empty);
            if (!string.IsNullOrEmpty(lineType))
            {
                lineType = lineType.Substring(0, 2).ToUpper();
            }

            if (lineType == "A:")
            {
                var timebillingLine = entity.Lines[lineIndex] as ISaleQuoteTimeBillingLine;
                if (timebillingLine == null)
                {
                    throw new InvalidOperationException("Unexpected error: line is not a time billing line!!");
                }

                timebillingLine.Date = GetPropertyValueFromBuffer("DetailDate", recordIndex, string.Empty)
                    .ToDateTime();
                timebillingLine.ActivityId =
                    GetPropertyValueFromBuffer("ActivityId", recordIndex, string.Empty).Remove(0, 2).ToInteger();
                timebillingLine.AccountId =
                    this.GetActivityById(timebillingLine.ActivityId).IncomeAccountId;
                timebillingLine.UnitCount = GetPropertyValueFromBuffer("UnitCount", recordIndex, string.Empty)
                                                .ToDecimal(decimal.Zero);
                timebillingLine.UnitAmount.Value = GetPropertyValueFromBuffer(
                                                       "UnitAmount", recordIndex, string.Empty).ToDecimal(decimal.Zero);
                timebillingLine.Amount.Value = GetPropertyValueFromBuffer("Amount", recordIndex, string.Empty)
                                                   .ToDecimal(decimal.Zero);
            }
            else if (lineType == "I:")
            {
                var itemLine = entity.Lines[lineIndex] as ISaleQuoteItemLine;
                if (itemLine == null)
                {
                    throw new InvalidOperationException("Unexpected error: line is not a item line!!");
                }

                itemLine.Date = GetPropertyValueFromBuffer("DetailDate", recordIndex, string.Empty)
                    .ToDateTime();
                itemLine.ItemId =
                    GetPropertyValueFromBuffer("ActivityId", recordIndex, string.Empty).Remove(0, 2).ToInteger();
                // Quote item lines only get their income account here; there is no location step,
                // so inventoried items on quotes are left without a location assignment.
                var item = GetItemById(itemLine.ItemId);
                if (item != null)
                {
                    itemLine.AccountId = item.IncomeAccountId;
                }

                itemLine.UnitCount = GetPropertyValueFromBuffer("UnitCount", recordIndex, string.Empty)
                                                .ToDecimal(decimal.Zero);
                itemLine.UnitAmount.Value = GetPropertyValueFromBuffer(
                                                       "UnitAmount", recordIndex, string.Empty).ToDecimal(decimal.Zero);
                itemLine.Amount.Value = GetPropertyValueFromBuffer("Amount", recordIndex, string.Empty)
                                                   .ToDecimal(decimal.Zero);
            }

            return entity;
        }

        /// <summary>
        /// A null ID returns null without touching the service or the cache; on a cache miss a new
        /// IActivityService is created and queried, and its result is stored even if that result is
        /// null.
        /// </summary>
        private IActivity GetActivityById(int? id)
        {
            if (id.HasValue)
            {
                if (!this._activityCache.ContainsKey(id.Value))
                {
                    this._activityCache.Add(
                        id.Value,
                        _companyFile.Application.CreateService<IActivityService>(_companyFile).GetItemById(id.Value));
                }

                return this._activityCache[id.Value];
            }

            return null;
        }

        /// <summary>
        /// Works the same way as GetActivityById, but for items: null gives null, and each new ID
        /// is fetched from a newly created IItemService and cached.
        /// </summary>
        private IItem GetItemById(int? id)
        {
            if (id.HasValue)
            {
                if (!this._itemCache.ContainsKey(id.Value))
                {
                    this._itemCache.Add(
                        id.Value,
                        _companyFile.Application.CreateService<IItemService>(_companyFile).GetItemById(id.Value));
                }

                return this._itemCache[id.Value];
            }

            return null;
        }

        #endregion
    }
}
