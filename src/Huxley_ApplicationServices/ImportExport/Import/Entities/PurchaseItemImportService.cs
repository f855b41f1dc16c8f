/*
 * Validates and normalises the item lines of purchase import records before the base purchase
 * import writes them. It checks item numbers, quantities, prices, discounts, totals, the order,
 * received and billed quantities, and locations. Each rule handles one line of the current record,
 * addressed by RecordIndex, but ValidateItemNo resolves every line's item in one pass into
 * _currentItems, which the quantity, price and location rules then read by line index. Location
 * lookups and the default location are cached for a whole import and reset in OnBeforeImportData,
 * while resolved items and on-hand quantities are reset for each record in OnAfterFetchRecord.
 * Rules report through ImportRuleArgs and may rewrite the ref value, often to a canonical number
 * format or an internal ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.OrderQuote;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.Utilities;
using ImportExportService = VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    /// <summary>
    /// Registered as the IPurchaseItemImportService for the accounting product in all compliance
    /// regions.
    /// </summary>
    [RegisterProfiledType(typeof(IPurchaseItemImportService), ProductCode.Accounting, ComplianceRegion.AllCountries)]
    public class PurchaseItemImportService : PurchasesImportService, IPurchaseItemImportService
    {
        #region Constants

        /// <summary>
        /// Field labels the rules below are registered against; the two tax-inclusive labels are
        /// also keys in PropetyRestrictToVersion.
        /// </summary>
        private const string PROPERTY_ITEM_NO = "ItemNumber";
        private const string PROPERTY_QUANTITY = "Quantity";
        private const string PROPERTY_PRICE = "Price";
        private const string PROPERTY_INC_TAX_PRICE = "IncTaxPrice";
        private const string PROPERTY_ITEM_DISCOUNT = "ItemDiscount";
        private const string PROPERTY_TOTAL = "Total";
        private const string PROPERTY_INC_TAX_TOTAL = "IncTaxTotal";
        private const string PROPERTY_ORDER = "Order";
        private const string PROPERTY_RECEIVED = "Received";
        private const string PROPERTY_BILLED = "Billed";
        private const string PROPERTY_LOCATION_ID = "LocationID";

        /// <summary>
        /// Upper bound for the quantity, order, received and billed fields: eight integer digits
        /// and three decimals.
        /// </summary>
        private static readonly decimal MAX_DECIMAL_8_3 = 99999999.999m; // 99,999,999.999
        #endregion

        #region Fields

        /// <summary>
        /// Created on first use by GetItemByNumbers and then reused for the life of this service.
        /// </summary>
        private IItemService _itemService;
        /// <summary>
        /// Resolved item for each line of the current record, by line index; a null slot means that
        /// line's item was not resolved. Filled by ValidateItemNo, read by the quantity, price and
        /// location rules, cleared for each record.
        /// </summary>
        private IList<IItem> _currentItems = new List<IItem>();
        private ILocation _defaultLocation;

        /// <summary>
        /// Location lookups by identifier, including null results for unknown identifiers, kept
        /// across all records of one import.
        /// </summary>
        private IDictionary<string, ILocation> _locationCache = new Dictionary<string, ILocation>();
        /// <summary>
        /// On-hand quantities keyed "itemId::locationId", with an empty location part for
        /// whole-item totals; cleared for each record.
        /// </summary>
        private IDictionary<string, decimal> _itemQuantityCache = new Dictionary<string, decimal>();

        // mapping PropertyName -> file version
        private static readonly IReadOnlyDictionary<string, IEnumerable<ImportFileVersion>> PropetyRestrictToVersion;

        static PurchaseItemImportService()
        {
            // Only the two tax-inclusive fields are limited here, both to Version1; labels absent
            // from this map use the base class restrictions.
            PropetyRestrictToVersion =
                new Dictionary<string, IEnumerable<ImportFileVersion>>
                    {
                        {PROPERTY_INC_TAX_PRICE, new[] {ImportFileVersion.Version1}},
                        {PROPERTY_INC_TAX_TOTAL, new[] {ImportFileVersion.Version1}}
                    };
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Duplicate records are checked by value pair, and records may be identified by UID or by
        /// agency code.
        /// </summary>
        public PurchaseItemImportService(ICompanyFile cf)
            : base(cf)
        {
            AcceptableMode = DuplicateCheckMode.ValuePair;
            AcceptableIdentifyBy = IdentifyBy.Uid | IdentifyBy.AgencyCode;
        }

        public override ImportExportService.ImportExportRecordFormat RecordFormat
        {
            // A fresh formatter is built on each access just to read its format.
            get { return GetFormatter().RecordFormat; }
        }

        protected override PurchaseBaseFormatter GetFormatter()
        {
            return new PurchaseItemFormatter(CompanyFile, Cache);
        }

        protected override IEnumerable<ImportFileVersion> GetPropetyRestrictionToVersion(ImportExportAttribute attribute)
        {
            IEnumerable<ImportFileVersion> result;
            // Example: the label IncTaxPrice yields Version1 only, while any other label falls
            // back to the base restriction.
            if (!PropetyRestrictToVersion.TryGetValue(attribute.Label, out result))
                return base.GetPropetyRestrictionToVersion(attribute);
            return result;
        }

        public override IEnumerable<IImportExportPropertyInfo> GetProperties()
        {
            // Narrows the base property list to attributes carrying the two purchase prefixes
            // passed here.
            return base.GetProperties().Where(x => x.Attribute.StartsWith("Purchases_", "ItemPurchases_"));
        }

        protected override void OnBeforeImportData(ImportSettings settings, IEnumerable<PropertyMapping> mappings)
        {
            base.OnBeforeImportData(settings, mappings);

            // Location state belongs to one import, so a new import re-reads locations and the
            // default location instead of reusing earlier results.
            _locationCache.Clear();
            _defaultLocation = null;
        }

        protected override void OnAfterFetchRecord()
        {
            base.OnAfterFetchRecord();
            
            // Clearing here makes ValidateItemNo resolve the next record's items again, since it
            // skips all work while _currentItems is non-empty, and keeps one record's on-hand
            // figures out of the next.
            _currentItems.Clear();
            _itemQuantityCache.Clear();
        }

        protected override bool SuppressValidationWarning(IValidationResult validationResult)
        {
            // Only this agency warning is suppressed; every other result goes to the base
            // decision.
            if (validationResult.Code == ValidationCodes.OneOrMoreLineItemsFoundToBeProcuredByTheSameAgency)
                return true;
            return base.SuppressValidationWarning(validationResult);
        }

        protected override void AddCommonFieldsValidations<T>(ImportValidationManager<T> ImportValidationManager)
        {
            // Rules are added after the base ones. Address, comment, shipping, delivery status,
            // freight tax, price, discount and location failures are errors; freight and tax
            // amounts, item number, quantity, total and the order, received and billed quantities
            // are warnings.
            base.AddCommonFieldsValidations(ImportValidationManager);

            ImportValidationManager.AddImportRule(ValidationAddress, Severity.Error, PROPERTY_ADDR_LINE1);
            ImportValidationManager.AddImportRule(ValidationAddress, Severity.Error, PROPERTY_ADDR_LINE2);
            ImportValidationManager.AddImportRule(ValidationAddress, Severity.Error, PROPERTY_ADDR_LINE3);
            ImportValidationManager.AddImportRule(ValidationAddress, Severity.Error, PROPERTY_ADDR_LINE4);
            ImportValidationManager.AddImportRule(ValidateComment, Severity.Error, PROPERTY_COMMENT);
            ImportValidationManager.AddImportRule(ValidateShippingDate, Severity.Error, PROPERTY_SHIPPING_DATE);
            ImportValidationManager.AddImportRule(ValidateShippingMethod, Severity.Error, PROPERTY_SHIP_VIA);
            ImportValidationManager.AddImportRule(ValidateDeliveryStatus, Severity.Error, PROPERTY_DELIVERY_STATUS);
            ImportValidationManager.AddImportRule(ValidateFreightAmount, Severity.Warning, PROPERTY_FREIGHT_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateFreightTax, Severity.Error, PROPERTY_FREIGHT_TAX_CODE, true);
            ImportValidationManager.AddImportRule(ValidateTaxAmount, Severity.Warning, PROPERTY_FREIGHT_TAX_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateTaxAmount, Severity.Warning, PROPERTY_FREIGHT_NON_GST_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateTaxAmount, Severity.Warning, PROPERTY_FREIGHT_GST_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateTaxAmount, Severity.Warning, PROPERTY_FREIGHT_IMPORT_DUTY_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateItemNo, Severity.Warning, PROPERTY_ITEM_NO);
            // ValidateQuantity checks the whole record in one pass and also returns early itself
            // for any line but the first.
            ImportValidationManager.AddImportRule(ValidateQuantity, Severity.Warning, PROPERTY_QUANTITY, true);
            ImportValidationManager.AddImportRule(ValidatePrice, Severity.Error, PROPERTY_PRICE);
            ImportValidationManager.AddImportRule(ValidateItemDiscount, Severity.Error, PROPERTY_ITEM_DISCOUNT);
            ImportValidationManager.AddImportRule(ValidateItemTotal, Severity.Warning, PROPERTY_TOTAL);
            ImportValidationManager.AddImportRule(ValidateOrder, Severity.Warning, PROPERTY_ORDER);
            ImportValidationManager.AddImportRule(ValidateReceived, Severity.Warning, PROPERTY_RECEIVED);
            ImportValidationManager.AddImportRule(ValidateBill, Severity.Warning, PROPERTY_BILLED);
            ImportValidationManager.AddImportRule(ValidateLocation, Severity.Error, PROPERTY_LOCATION_ID);
        }
        #endregion

        #region Common Fields

        protected override bool ValidatePurchaseStatus(ref string value, ImportRuleArgs e)
        {
            // Only the first resord validation will be call as rule specified 'recordOnly: true'

            if (e.RecordIndex != 0)
            {
                // Status is carried by the first line only; later lines are blanked and pass.
                value = "";
                return true;
            }

            //Set the default Status
            if (value != "Q" &&
                value != "O" &&
                value != "B" &&
                value != "R")
            {
                // The comparison is case-sensitive: "O" is kept, while "o", "X" or a blank all
                // become "B".
                value = "B";
            }

            return true;
        }

        #endregion

        #region Item Fields

        /// <summary>
        /// Validation to the Item Number
        /// Item number cannot exceed 30 characters
        /// Cannot blank the whole line item
        /// Item must be a purchased item
        /// </summary>
        private bool ValidateItemNo(ref string value, ImportRuleArgs e)
        {
            // _currentItems is refreshed during OnAfterFetchRecord
            if (_currentItems.Count > 0)
                return true;

            var index = 0;
            // get all item numbers in current transaction
            var itemNumbers = GetRecordValuesByBatchSize(PROPERTY_ITEM_NO, 100);

            // get all related order lines into array
            foreach (var itemNumberCollection in itemNumbers)
            {
                var items = GetItemByNumbers(itemNumberCollection);
                foreach (var itemNumber in itemNumberCollection)             
                {
                    // The slot is added before the checks, so _currentItems[index] exists for this
                    // line even when a check fails and it stays null.
                    _currentItems.Add(null);
                    // On the first bad line, both the current value and that line's stored value
                    // are blanked, the error is set and the scan stops, so later lines get no
                    // slots.
                    if (string.IsNullOrEmpty(itemNumber))
                    {
                        value = "";
                        SetRecordValue(PROPERTY_ITEM_NO, index, "");
                        e.SetErrorCode(ValidationCodes.ImportExportSingleRecordRequireNonNullOrEmptyProperty);
                        return false;
                    }
                    if (itemNumber.Length > 30)
                    {
                        value = "";
                        SetRecordValue(PROPERTY_ITEM_NO, index, "");
                        e.SetErrorCode(ValidationCodes.ImportExportSingleRecordIdentifierExceedsMaxLength);
                        return false;
                    }

                    // Items are matched by exact, case-sensitive number; no match, or an item not
                    // flagged as purchased, fails the line.
                    var item = items.SingleOrDefault(c => c.ItemNumber.Equals(itemNumber));

                    if (item == null || !item.IsPurchased)
                    {
                        value = "";
                        SetRecordValue(PROPERTY_ITEM_NO, index, "");
                        e.SetErrorCode(ValidationCodes.ImportExportRecordUnrelatedPurchasedItemNumber);
                        return false;
                    }

                    _currentItems[index] = item;

                    if (index == 0)
                        value = item.Id.ToString();

                    SetRecordValue(PROPERTY_ITEM_NO, index, item.Id.ToString());
                    index++;           
                }
            }

            return true;
        }

        /// <summary>
        /// Validation to quantity
        /// Allows blank
        /// Optional field - blank line when blank
        /// </summary>
        private bool ValidateQuantity(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
                return true;

            var index = 0;
            var quantityByItemAndLocation = new Dictionary<string, decimal>();
            var quantityOnHand = new Dictionary<string, decimal>();
            // index follows line position through every branch, blank and non-inventoried lines
            // included, so it matches _currentItems and the location values.
            var enumerator = GetAllRecordValues(PROPERTY_QUANTITY).GetEnumerator();
            while (enumerator.MoveNext())
            {
                var quantityString = enumerator.Current;

                if (!string.IsNullOrEmpty(quantityString))
                {
                    var quantity = quantityString.ToDecimal();
                    
                    // A quantity that does not parse or exceeds 99,999,999.999 fails the whole
                    // record at once; negative quantities pass this check.
                    if (!quantity.HasValue || quantity > MAX_DECIMAL_8_3)
                    {
                        e.SetErrorCode(ValidationCodes.ImportExportRecordInvalidQuantity);
                        return false;
                    }

                    var item = _currentItems[index];

                    // if item is not found, this issue should be caught by other methods
                    if (item == null)
                        return true;

                    // Non-inventoried items do not affect stock and are left out of the totals.
                    if (!item.IsInventoried)
                    {
                        index++;
                        continue;
                    }

                    // Quotations use no location and so get a whole-item key; other types use the
                    // line's location ID, falling back to the default location when it is blank or
                    // not found.
                    var location = _purchaseType == PurchasesTypes.Quotation 
                        ? null 
                        : GetLocationByIdentifier(GetRecordValue(PROPERTY_LOCATION_ID, index)) ?? GetDefaultLocation();
                    var locationId = location?.Id;
                    // Lines are grouped by item and location, e.g. item 42 at location 7 gives
                    // "42::7", and item 42 in a quotation gives "42::".
                    var itemAndLocation = $"{item.Id}::{locationId}";

                    if (!quantityByItemAndLocation.ContainsKey(itemAndLocation))
                    {
                        quantityByItemAndLocation.Add(itemAndLocation, 0);
                    }

                    if (!quantityOnHand.ContainsKey(itemAndLocation))
                    {
                        // On-hand stock is fetched once per key and then summed against.
                        quantityOnHand.Add(itemAndLocation, GetItemQuantityOnHand(item.Id, locationId));
                    }

                    quantityByItemAndLocation[itemAndLocation] += quantity.Value;
                }

                index++;
            }
            
            // Example: 5 on hand at "42::7" with line quantities -3 and -4 gives 5 + (-7) = -2, so
            // the record is flagged. With AllowNegativeInventory this is a warning code, otherwise
            // an error, and false is returned either way.
            if (quantityByItemAndLocation.Any(x => quantityOnHand[x.Key] + x.Value < 0))
            {
                if (CompanyPreferences.AllowNegativeInventory)
                    e.SetWarningCode(ValidationCodes.ImportExportRecordWarningNegativeItemsInInventorySystem);
                else
                    e.SetErrorCode(ValidationCodes.ImportExportRecordNegativeItemsInInventorySystem);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Validation to the price
        /// Allows blank
        /// If price empty then total zero and Qty zero - blank line
        /// If price < 0 if error price ( use Last purchase price)
        /// Price cannot be minus
        /// </summary>
        private bool ValidatePrice(ref string value, ImportRuleArgs e)
        {
            // The line's foreign-currency status is passed to the amount parser.
            var isForeignCurrencyTransaction = IsForeignCurrencyTransaction(e.RecordIndex);
            var price = value.ToAmount(isForeignCurrencyTransaction);
            // A price that does not parse, is negative or exceeds 9,999,999,999,999 is replaced
            // rather than rejected outright.
            if (!price.HasValue || price > 9999999999999m || price < 0)
            {
                // setting price to empty will cause further calculation unsuccessful.
                // so use previous price as default value if found.
                
                if (GetRecordValue(PROPERTY_TOTAL, e.RecordIndex).ToAmount(isForeignCurrencyTransaction, 0) == 0 ||
                    GetRecordValue(PROPERTY_QUANTITY, e.RecordIndex).ToAmount(isForeignCurrencyTransaction, 0) == 0)
                {
                    //Set the price and total to "" so as to make the amount zero in the system.
                    value = "";
                }
                
                // The fallback is the resolved item's last purchased price, rounded to currency,
                // reported with a weak-rule code and false. With no resolved purchased item for
                // the line, an InvalidOperationException is thrown.
                if (_currentItems.Count > e.RecordIndex && _currentItems[e.RecordIndex] != null && _currentItems[e.RecordIndex].PurchasedItem != null)
                {
                    value = RoundCurrency(_currentItems[e.RecordIndex].PurchasedItem.LastPurchasedPrice);
                    e.Result.Code = ValidationCodes.ImportExportSingleRecordInvalidItemPriceWeakRule;
                    return false;
                }
                else
                {
                    throw new InvalidOperationException("Item is null or not purchased item!");
                }
            }
            value = RoundCurrency(price.Value);
            return true;
        }

        /// <summary>
        /// Validation to Item Discount
        /// Allows blank
        /// Not a valid percentage and there is no sign for Discount
        /// </summary>
        private bool ValidateItemDiscount(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // A trailing percent sign is dropped, so "12.5%" becomes "12.50". Values above
                // 100, or that do not parse, are blanked with an error, and any value up to 100
                // passes.
                value = value.TrimEnd('%');
                var discount = value.ToDecimal();
                if (!discount.HasValue || discount > 100)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ImportExportSingleRecordInvalidItemDiscount;
                    return false;
                }
                else
                {
                    value = discount.Value.ToString("0.00");
                }
            }
            return true;
        }

        /// <summary>
        /// Validation to Item Total
        /// Allows blank
        /// Quantity, Price and Discount is correct to ensure the Item Total is perfect
        /// </summary>
        private bool ValidateItemTotal(ref string value, ImportRuleArgs e)
        {
            var isForeignCurrencyTransaction = IsForeignCurrencyTransaction(e.RecordIndex);
            var total = value.ToAmount(isForeignCurrencyTransaction);
            var quantity = GetRecordValue(PROPERTY_QUANTITY, e.RecordIndex).ToDecimal(0);
            // The discount is held as a percentage, so 15 becomes 0.15; missing quantity, discount
            // and price default to 0.
            var discount = GetRecordValue(PROPERTY_ITEM_DISCOUNT, e.RecordIndex).ToDecimal(0) / 100;
            var price = GetRecordValue(PROPERTY_PRICE, e.RecordIndex).ToAmount(isForeignCurrencyTransaction, 0);
            // Example: quantity 3, price 10.00 and discount 15 give 3 × 10.00 × 0.85 = 25.50,
            // rounded to two places.
            var finalTotal = RoundingUtility.Round(quantity * price * (1 - discount), 2);

            // The entered total must equal the recomputed total exactly and must not have the
            // opposite sign to the quantity, with zero on either side passing that test; any
            // failure blanks the total.
            if (!total.HasValue || total > 9999999999999m || total * quantity < 0 || total != finalTotal)
            {
                value = "";
                e.Result.Code = ValidationCodes.ImportExportSingleRecordInvalidItemTotal;
                return false;
            }
            // A valid total is stored rounded to currency.
            value = RoundCurrency(total.Value);
            return true;
        }

        /// <summary>
        /// Validation to Order
        /// Allows blank
        /// Not a valid decimal
        /// </summary>
        private bool ValidateOrder(ref string value, ImportRuleArgs e)
        {
            // Blank passes. Otherwise the order quantity must parse and stay within
            // MAX_DECIMAL_8_3, and it is stored with three decimals, e.g. "5" becomes "5.000".
            if (!string.IsNullOrEmpty(value))
            {
                var order = value.ToDecimal();
                if (!order.HasValue || order > MAX_DECIMAL_8_3)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ImportExportSingleRecordInvalidItemQuantityOrdered;
                    return false;
                }
                else
                {
                    value = order.Value.ToString("0.000");
                }
            }
            return true;
        }

        /// <summary>
        /// Validation to Received
        /// Allows blank
        /// Not a valid decimal
        /// Received cannot be minus
        /// </summary>
        private bool ValidateReceived(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                var received = value.ToDecimal();
                if (!received.HasValue || received > MAX_DECIMAL_8_3)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ImportExportSingleRecordInvalidItemQuantityReceived;
                    return false;
                }

                // After the range check, the further rule depends on the purchase type; other
                // types get only the range check.
                switch (_purchaseType)
                {
                    case PurchasesTypes.PurchaseOrder:
                        // Purchase orders: the received quantity cannot be negative.
                        if (received.Value < 0)
                        {
                            value = "";
                            e.Result.Code = ValidationCodes.ImportExportSingleRecordInvalidItemQuantityReceivedTwo;
                            return false;
                        }
                        break;

                    case PurchasesTypes.ReceiveItems:
                        // Received items: the received quantity must be non-negative and, when an
                        // order quantity is given, not above it, e.g. order 10 with received 12
                        // fails.
                        if (received.Value < 0 || (!string.IsNullOrEmpty(GetRecordValue(PROPERTY_ORDER, e.RecordIndex)) &&
                                                   received.Value >
                                                   GetRecordValue(PROPERTY_ORDER, e.RecordIndex).ToDecimal(0)))
                        {
                            value = "";
                            e.Result.Code = ValidationCodes.ImportExportSingleRecordInvalidItemQuantityReceivedThree;
                            return false;
                        }
                        break;

                    case PurchasesTypes.Bill:
                        // Bills: when an order quantity is given, received may not be below
                        // billed, e.g. billed 4 with received 3 fails; a blank billed counts as 0.
                        if (!string.IsNullOrEmpty(GetRecordValue(PROPERTY_ORDER, e.RecordIndex)) &&
                        received.Value <
                            GetRecordValue(PROPERTY_BILLED, e.RecordIndex).ToDecimal(0))
                        {
                            value = "";
                            e.Result.Code = ValidationCodes.ImportExportSingleRecordInvalidItemQuantityReceivedFive;
                            return false;
                        }
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Validation to Billed
        /// Allows blank
        /// Not a valid decimal
        /// </summary>
        private bool ValidateBill(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                var bill = value.ToDecimal();
                if (!bill.HasValue || bill > MAX_DECIMAL_8_3)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ImportExportSingleRecordInvalidItemQuantityBilled;
                    return false;
                }

                // For purchase orders with a received quantity given, billed may not exceed it,
                // e.g. received 5 with billed 6 fails.
                if (_purchaseType == PurchasesTypes.PurchaseOrder &&
                    !string.IsNullOrEmpty(GetRecordValue(PROPERTY_RECEIVED, e.RecordIndex)) &&
                    bill.Value > GetRecordValue(PROPERTY_RECEIVED, e.RecordIndex).ToDecimal(0))
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ImportExportSingleRecordInvalidItemQuantityBilledTwo;
                    return false;
                }

                // Stored with three decimals, e.g. "2" becomes "2.000".
                value = bill.Value.ToString("0.000");
            }
            return true;
        }

        /// <summary>
        /// Validation to the Location ID
        /// If it is an non-inventory item, location must be empty
        /// If it is an inventory item, allow blank
        /// Cannot not exceed 10 characters
        /// Location ID must be an existing location
        /// </summary>
        private bool ValidateLocation(ref string value, ImportRuleArgs e)
        {
            // Lines beyond the resolved slots are treated as having no item and go on to the
            // location checks.
            var item = _currentItems.Count > e.RecordIndex ? _currentItems[e.RecordIndex] : null;
            
            // A known non-inventoried item cannot carry a location, so a non-blank entry is
            // cleared and flagged.
            if (item != null && !item.IsInventoried)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ImportExportSingleRecordFailedConditionalValidationTwo;
                    return false;
                }
            }
            else if (_purchaseType != PurchasesTypes.Quotation)
            {
                // Outside quotations, a blank or over-long entry is replaced by the default
                // location's ID with a code and false, an unknown location is blanked, and a found
                // one is stored as its ID.
                var location = GetDefaultLocation();

                if (string.IsNullOrEmpty(value))
                {
                    value = location.Id.ToString();
                    e.Result.Code = ValidationCodes.ImportExportSingleRecordBlankLocationDefaultLocationApplied;
                    return false;
                }
                if (value.Length > 10)
                {
                    value = location.Id.ToString();
                    e.Result.Code = ValidationCodes.ImportExportSingleRecordLocationExceedsMaxLength;
                    return false;
                }

                var enteredLocation = GetLocationByIdentifier(value);

                if (enteredLocation == null)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ImportExportSingleRecordUnrelatedLocation;
                    return false;
                }
                value = enteredLocation.Id.ToString();
            }
            else
            {
                // Quotations never keep a location: the value is always cleared, and only an
                // identifier matching an existing location is flagged, while unknown identifiers
                // are dropped without a code.
                if (!string.IsNullOrEmpty(value))
                {
                    var quoteLocation = GetLocationByIdentifier(value);
                    value = "";

                    if(quoteLocation != null)
                    {
                        e.Result.Code = ValidationCodes.ImportExportSingleRecordInvalidLocationInQuote;
                        return false;
                    }
                }
            }

            return true;
        }
        #endregion

        #region IItemService

        /// <summary>
        /// Duplicates are removed so each number is looked up once, and the item service is created
        /// on first use.
        /// </summary>
        private IEnumerable<IItem> GetItemByNumbers(IEnumerable<string> itemNumbers)
        { 
            // Duplicate all identifiers should NOT cause error in here, it will be check using other rule.
            // Here is for Item identifier evaluation only.
            var itNumbers = itemNumbers.Distinct();
            if (_itemService == null)
            {
                _itemService = CompanyFile.Application.CreateService<IItemService>(CompanyFile);
            }
            return _itemService.GetItemByNumbers(itNumbers);          
        }
        #endregion

        #region ILocation

        protected ILocation GetLocationByIdentifier(string identifier)
        {
            // A blank identifier returns null without any lookup.
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }

            // Results are cached by exact identifier, null ones included, so an unknown location
            // is queried only once per import.
            if (!_locationCache.ContainsKey(identifier))
            {
                _locationCache.Add(identifier,
                    CompanyFile.Application.CreateService<ILocationService>(CompanyFile)
                        .GetLocationByIdentifier(identifier));
            }

            return _locationCache[identifier];
        }

        protected ILocation GetDefaultLocation()
        {
            // Fetched once per import and also seeded into _locationCache under its identifier, so
            // a line naming it hits the cache. A null result is not remembered and is fetched
            // again on the next call.
            if (_defaultLocation == null)
            {
                _defaultLocation =
                    CompanyFile.Application.CreateService<ILocationService>(CompanyFile).GetDefaultLocation();

                if (_defaultLocation != null && !_locationCache.ContainsKey(_defaultLocation.Identifier))
                {
                    _locationCache.Add(_defaultLocation.Identifier, _defaultLocation);
                }
            }

            return _defaultLocation;
        }
        #endregion

        #region IInventoryPool

        protected decimal GetItemQuantityOnHand(int itemId, int? locationId)
        {
            // Uses the same key format as ValidateQuantity, so a null location gives a key such as
            // "42::".
            var key = $"{itemId}::{locationId}";
            if (!_itemQuantityCache.ContainsKey(key))
            {
                // With a location, stock at that location is read; without one, the item's total
                // on hand is read and cast to decimal.
                if (locationId != null)
                {
                    _itemQuantityCache.Add(
                        key,
                        CompanyFile.Application.CreateService<IIntInventoryPoolService>(CompanyFile)
                            .GetQuantityOnHandByItemAndLocation(itemId, locationId.Value)
                    );
                }
                else
                {
                    _itemQuantityCache.Add(
                        key,
                        (decimal)CompanyFile.Application.CreateService<IIntInventoryPoolService>(CompanyFile)
                            .GetQuantityOnHandByItem(itemId)
                    );
                }
            }

            return _itemQuantityCache[key];
        }
        #endregion
    }
}
