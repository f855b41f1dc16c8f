/*
 * Validates and normalizes the item-line columns of a sales import, keeping properties that start
 * with Sales_ or ItemSales_, and builds the sale through SalesItemFormatter. On its first call
 * after each fetch, the item-number rule looks up the items for the rows in batches of 100. It
 * caches each row's item in _currentItems and rewrites the stored ItemNumber to the item's Id. The
 * price and location rules read that cache, and the line-total rule reads the stored quantity,
 * price and discount values. The quantity and location rules do their work only when called for
 * record 0, and then scan every row at once. OnAfterFetchRecord empties the cache so the next
 * record set is looked up again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Formatters;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Core;
using static VALNEVIK.Huxley.ApplicationServices.ImportExport.ImportExportExtensions;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    /// <summary>
    /// Registered both as the profiled type and as the endpoint contract for
    /// ISalesItemImportService.
    /// </summary>
    [RegisterProfiledType(typeof(ISalesItemImportService))]
    [EndpointContract(typeof(ISalesItemImportService))]
    public class SalesItemImportService : SalesImportService, ISalesItemImportService
    {
        /// <summary>
        /// Uses new to hide the base class constant of the same name; ValidateItemNumber both reads
        /// and rewrites the ItemNumber column through it.
        /// </summary>
        private new const string PROPERTY_ITEM_NUMBER = "ItemNumber";
        private const string PROPERTY_QUANTITY = "Quantity";
        private const string PROPERTY_PRICE = "Price";
        private const string PROPERTY_INC_TAX_PRICE = "IncTaxPrice";
        private const string PROPERTY_DETAILS_DISCOUNT = "ItemLineDiscount";
        private const string PROPERTY_TOTAL = "Amount";

        /// <summary>
        /// Columns accepted only for specific import file versions; IncTaxPrice is limited to
        /// Ver13_1, and any column not listed here falls back to the base class restriction.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, IEnumerable<ImportFileVersion>>
            PropetyRestrictToVersion = new Dictionary<string, IEnumerable<ImportFileVersion>>
            {
                {PROPERTY_INC_TAX_PRICE, new[] {ImportFileVersion.Ver13_1}}
            };

        /// <summary>
        /// Item found for each row, keyed by zero-based row index across the whole fetched record
        /// set; ValidateItemNumber fills it, and the price and location rules read it.
        /// </summary>
        private Dictionary<int, IItem> _currentItems = new Dictionary<int, IItem>();

        public SalesItemImportService(ICompanyFile cf) : base(cf)
        {
            // Only ImportMode duplicate checking is accepted, and an existing sale can be matched
            // by invoice, back order or order number.
            AcceptableMode = DuplicateCheckMode.ImportMode;
            AcceptableIdentifyBy = IdentifyBy.InvoiceNumber | IdentifyBy.BackOrderNumber | IdentifyBy.OrderNumber;
        }

        protected override SalesBaseFormatter GetFormatter()
        {
            return new SalesItemFormatter(CompanyFile, Cache);
        }

        protected override IEnumerable<ImportFileVersion> GetPropetyRestrictionToVersion(ImportExportAttribute attribute)
        {
             // The lookup uses the attribute's Label, so a listed label returns its own version
             // list instead of the base result.
             if (!PropetyRestrictToVersion.TryGetValue(attribute.Label, out IEnumerable<ImportFileVersion> versions))
            {
                return base.GetPropetyRestrictionToVersion(attribute);
            }

            return versions;
        }

        public override IEnumerable<IImportExportPropertyInfo> GetProperties()
        {
            // Keeps only properties whose attribute begins with one of the two prefixes, which
            // leaves out columns that belong to other sale layouts.
            return base.GetProperties().Where(x => x.Attribute.StartsWith(new[] {"Sales_", "ItemSales_"}));
        }

        protected override void OnAfterFetchRecord()
        {
            base.OnAfterFetchRecord();

            // Clearing the cache makes the next ValidateItemNumber call look up items for the new
            // records, instead of reusing the previous set's items by row index.
            _currentItems.Clear();
        }

        protected override void AddCommonFieldsValidations<T>(ImportValidationManager<T> ImportValidationManager)
        {
            // The base header rules are registered first; then come the item-sale rules, of which
            // freight and tax amounts, item number, quantity, line total and location are errors
            // and the rest are warnings.
            base.AddCommonFieldsValidations(ImportValidationManager);

            ImportValidationManager.AddImportRule(ValidationAddress, Severity.Warning, PROPERTY_ADDR_LINE1);
            ImportValidationManager.AddImportRule(ValidationShipment, Severity.Warning, PROPERTY_SHIPMENT_VIA);
            ImportValidationManager.AddImportRule(ValidationDeliveryStatus, Severity.Warning, PROPERTY_DELIVERY_STATUS);
            ImportValidationManager.AddImportRule(ValidationDescription, Severity.Warning, PROPERTY_DESCRIPTION);
            ImportValidationManager.AddImportRule(ValidateComment, Severity.Warning, PROPERTY_COMMENT);
            ImportValidationManager.AddImportRule(ValidateJournalMemo, Severity.Warning, PROPERTY_JOURNAL_MEMO);
            ImportValidationManager.AddImportRule(ValidateShippingDate, Severity.Warning, PROPERTY_SHIPPING_DATE);
            ImportValidationManager.AddImportRule(ValidateFreightAmount, Severity.Error, PROPERTY_FREIGHT_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateFreightTaxCode, Severity.Warning, PROPERTY_FREIGHT_TAX_CODE,
                true);
            // One tax-amount rule is registered for each of the four freight tax columns.
            ImportValidationManager.AddImportRule(ValidateTaxAmount, Severity.Error, PROPERTY_FREIGHT_TAX_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateTaxAmount, Severity.Error, PROPERTY_FREIGHT_NON_GST_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateTaxAmount, Severity.Error, PROPERTY_FREIGHT_GST_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateTaxAmount, Severity.Error, PROPERTY_FREIGHT_LCT_AMOUNT);

            ImportValidationManager.AddImportRule(ValidateItemNumber, Severity.Error, PROPERTY_ITEM_NUMBER);
            ImportValidationManager.AddImportRule(ValidateQuantity, Severity.Error, PROPERTY_QUANTITY, true);
            ImportValidationManager.AddImportRule(ValidatePrice, Severity.Warning, PROPERTY_PRICE);
            ImportValidationManager.AddImportRule(ValidateDetailDiscount, Severity.Warning, PROPERTY_DETAILS_DISCOUNT);

            ImportValidationManager.AddImportRule(ValidateItemLineTotal, Severity.Error, PROPERTY_TOTAL);
            ImportValidationManager.AddImportRule(ValidateLocation, Severity.Error, PROPERTY_LOCATION, true);
        }

        /// <summary>
        /// When the cache is empty, walks every row's ItemNumber in batches of 100 and makes one
        /// GetItemByNumbers call per batch. The first row that is blank, longer than 30 characters,
        /// unknown or not sold stops the scan with its code. Once the cache holds entries, later
        /// calls skip the scan and return true.
        /// </summary>
        private bool ValidateItemNumber(ref string value, ImportRuleArgs e)
        {
            if (_currentItems.Count > 0)
            {
                return true;
            }

            var index = 0;
            // Example: with 150 rows, the first batch fills slots 0 to 99, and the second batch's
            // first entry becomes slot 100, because index keeps counting across batches.
            foreach (var itemNumbers in GetRecordValuesByBatchSize(PROPERTY_ITEM_NUMBER, 100))
            {
                var itemsInItemNumbers = GetItemByNumbers(itemNumbers);
                foreach (var itemNumber in itemNumbers)
                {
                    // The slot is added as null before the checks, so it exists even when the row
                    // then fails.
                    _currentItems.Add(index, null);

                    if (string.IsNullOrEmpty(itemNumber))
                    {
                        e.Result.Code = ValidationCodes.SaleItemNumberNotSet;
                        return false;
                    }

                    if (itemNumber.Length > 30)
                    {
                        e.Result.Code = ValidationCodes.SaleItemNumberTooLong;
                        return false;
                    }

                    // Item numbers are compared exactly and case-sensitively, and at most one item
                    // in the batch may match.
                    _currentItems[index] = itemsInItemNumbers.SingleOrDefault(c => c.ItemNumber.Equals(itemNumber));

                    if (_currentItems[index] == null || !_currentItems[index].IsSold)
                    {
                        e.Result.Code = ValidationCodes.SaleItemNumberNotExist;
                        return false;
                    }

                    // Replacing the typed number with the Id means every later reader of this
                    // column gets the Id.
                    SetRecordValue(PROPERTY_ITEM_NUMBER, index, _currentItems[index].Id.ToString());
                    index++;
                }
            }

            // The current record's value becomes its item's Id, taken from the cache.
            value = _currentItems[e.RecordIndex].Id.ToString();
            return true;
        }

        /// <summary>
        /// Does its check only when called for record 0, and skips Premier company files entirely.
        /// Otherwise it scans the Quantity of every row and fails on the first non-blank value that
        /// does not parse as a decimal; blank quantities pass.
        /// </summary>
        private bool ValidateQuantity(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                return true;
            }

            if (CompanyFile.ProductProfile.ProductCode == ProductCode.Premier)
            {
                return true;
            }

            var rowIndex = 0;
            foreach (var quantity in GetAllRecordValues(PROPERTY_QUANTITY))
            {
                if (!string.IsNullOrEmpty(quantity))
                {
                    if (!quantity.ToDecimal().HasValue)
                    {
                        e.SetErrorCode(ValidationCodes.PriceIsNotNumeric);
                        return false;
                    }
                }

                rowIndex++;
            }

            return true;
        }

        /// <summary>
        /// Also works only at record 0, over every row. It resolves each row's location and writes
        /// the location Id back into the column. It then adds up the quantities for each item and
        /// location pair and compares each sum with the quantity on hand.
        /// </summary>
        private bool ValidateLocation(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                return true;
            }

            var rowIndex = 0;
            var isMultipleLocation = CompanyFile.Application.CreateService<ILocationService>(CompanyFile).ItemCount() == 1;
            var itemLocationKeyQuantity = new Dictionary<string, decimal>();
            var quantityOnHand = new Dictionary<string, decimal>();
            foreach (var locationIdentifier in GetAllRecordValues(PROPERTY_LOCATION))
            {
                ILocation locationObj = null;

                // Uses the item that ValidateItemNumber cached for this row; when there is none,
                // the row gets no stock check.
                var item = _currentItems.TryGetValue(rowIndex, out var currentItem) ? currentItem : null;

                // On a quotation a blank location stays null. On other sale types it takes the
                // default location when isMultipleLocation is true, and is an error otherwise.
                if (string.IsNullOrEmpty(locationIdentifier))
                {
                    if (_salesType != SalesTypes.Quotation)
                    {
                        if (!isMultipleLocation)
                        {
                            e.SetErrorCode(ValidationCodes.ImportSaleLocationNotSpecify);
                            return false;
                        }

                        locationObj = GetDefaultLocation();
                    }
                }
                else
                {
                    // A location given on a quotation is rejected, as is an identifier over 10
                    // characters, one that matches no location, or one given for an item that is
                    // not inventoried.
                    if (_salesType == SalesTypes.Quotation)
                    {
                        e.SetErrorCode(ValidationCodes.ImportSaleLocationQuotation);
                        return false;
                    }

                    if (locationIdentifier.Length > 10)
                    {
                        e.SetErrorCode(ValidationCodes.ImportSaleLocationInvalidLocKey);
                        return false;
                    }

                    locationObj = GetLocationByIdentifier(locationIdentifier);
                    if (locationObj == null)
                    {
                        e.SetErrorCode(ValidationCodes.ImportSaleLocationNotExist);
                        return false;
                    }
                    else if (item != null && !item.IsInventoried)
                    {
                        e.SetErrorCode(ValidationCodes.ImportSaleLocationItemNotInv);
                        return false;
                    }
                }

                var locationId = locationObj?.Id;
                // Interpolating a null Id gives an empty string, so rows without a location store
                // a blank.
                SetRecordValue(PROPERTY_LOCATION, rowIndex, $"{locationId}");

                if (item != null)
                {
                    // Example: item 7 at location 3 gives the key "7::3", and with no location
                    // "7::", so several rows selling the same item from the same place add their
                    // quantities together.
                    var key = $@"{item.Id}::{locationId}";
                    if (!itemLocationKeyQuantity.ContainsKey(key))
                    {
                        itemLocationKeyQuantity.Add(key, decimal.Zero);
                    }

                    if (!quantityOnHand.ContainsKey(key))
                    {
                        // The on-hand quantity is fetched only once for each key.
                        quantityOnHand.Add(key, GetItemQuantityOnHand(item.Id, locationId));
                    }
                    // A blank or non-numeric quantity adds zero.
                    itemLocationKeyQuantity[key] += GetRecordValue(PROPERTY_QUANTITY, rowIndex, "").ToDecimal(decimal.Zero);
                }

                rowIndex++;
            }

            // The current record's value is set from the rewritten column before the stock check,
            // so it holds the Id even if that check fails.
            value = GetRecordValue(PROPERTY_LOCATION, e.RecordIndex, "");

            // Example: rows of 4 and 3 for one key against 5 on hand give 7 > 5. This is a warning
            // when the company allows negative inventory and an error otherwise, and false is
            // returned in both cases.
            if (itemLocationKeyQuantity.Any(x => x.Value > quantityOnHand[x.Key]))
            {
                if (CompanyPreferences.AllowNegativeInventory)
                {
                    e.SetWarningCode(ValidationCodes.ImportSaleNegLineQty);
                }
                else
                {
                    e.SetErrorCode(ValidationCodes.ImportSaleNoNegLineQty);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// A blank price passes unchanged. A value that does not parse defaults to -1 and so counts
        /// as negative; a negative value or one above MAX_DECIMAL_13_2 is replaced by the item's
        /// base selling price, or "0" if there is none, and flagged. A valid price is rounded with
        /// RoundCurrency.
        /// </summary>
        private bool ValidatePrice(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                var price = value.ToDecimal(-1);
                if (price < 0 || price > MAX_DECIMAL_13_2)
                {
                    // Reads the cache by record index, so this relies on ValidateItemNumber having
                    // filled it.
                    var itemSold = _currentItems[e.RecordIndex]?.SoldItem;
                    if (itemSold?.BaseSellingPrice != null)
                    {
                        value = RoundCurrency((decimal) itemSold.BaseSellingPrice);
                    }
                    else
                    {
                        value = "0";
                    }

                    e.Result.Code = ValidationCodes.ImportSaleLineUnitPriceInvalid;
                    return false;
                }

                value = RoundCurrency(price);
            }

            return true;
        }

        /// <summary>
        /// Strips one trailing "%", so "12.5%" and "12.5" both become 12.5 after RoundCurrency. A
        /// non-numeric value, or one above 100 after rounding to two places, becomes "0" with an
        /// error code. "100.004" rounds to 100 and is accepted. A blank value also becomes "0" but
        /// passes.
        /// </summary>
        private bool ValidateDetailDiscount(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.EndsWith("%"))
                {
                    value = value.RemoveFromEnd(1);
                }

                var discount = value.ToDecimal();
                if (!discount.HasValue || decimal.Round(discount.Value, 2) > 100)
                {
                    value = "0";
                    e.Result.Code = ValidationCodes.SaleItemLineDiscountIsInvalid;
                    return false;
                }

                value = RoundCurrency((decimal) discount);
            }
            else
            {
                value = "0";
            }


            return true;
        }

        /// <summary>
        /// Checks Amount against the same row's stored Quantity, Price and ItemLineDiscount values,
        /// where blank or non-numeric values count as zero. A blank total fails only when a
        /// quantity or price is given.
        /// </summary>
        private bool ValidateItemLineTotal(ref string value, ImportRuleArgs e)
        {
            var total = value.ToDecimal();
            var isQuantitySet = !string.IsNullOrEmpty(GetRecordValue(PROPERTY_QUANTITY, e.RecordIndex, ""));
            var quantity = GetRecordValue(PROPERTY_QUANTITY, e.RecordIndex, "").ToDecimal(decimal.Zero);
            var isPriceSet = !string.IsNullOrEmpty(GetRecordValue(PROPERTY_PRICE, e.RecordIndex, ""));
            var price = GetRecordValue(PROPERTY_PRICE, e.RecordIndex, "").ToDecimal(decimal.Zero);
            var discount = GetRecordValue(PROPERTY_DETAILS_DISCOUNT, e.RecordIndex, "").ToDecimal(decimal.Zero);
            if (!string.IsNullOrEmpty(value))
            {
                if (total == null || total > MAX_DECIMAL_13_2)
                {
                    e.SetErrorCode(ValidationCodes.SaleItemLineTotalInvalid);
                    e.Result.AppendParameter("total invalid number or exceed size");
                    return false;
                }

                // The equality check applies only when a quantity is given. Example: quantity 2,
                // price 10 and discount 25 give 2 × 10 × 0.75 = 15, so a total of 15 passes and 20
                // fails.
                if (isQuantitySet &&
                    !CurrencyEquals(quantity * price * (1 - discount / 100), (decimal) total))
                {
                    e.SetErrorCode(ValidationCodes.SaleItemLineTotalInvalid);
                    e.Result.AppendParameter("total != quantity * price");
                    return false;
                }

                // The product is negative only when exactly one of total and quantity is negative;
                // a zero on either side passes.
                if ((decimal) total * quantity < 0)
                {
                    e.SetErrorCode(ValidationCodes.SaleItemLineTotalInvalid);
                    e.Result.AppendParameter("Total and Quantity not same sign");
                    return false;
                }
            }
            else if (isQuantitySet || isPriceSet)
            {
                e.SetErrorCode(ValidationCodes.SaleItemLineTotalInvalid);
                e.Result.AppendParameter("only total is blank");
                return false;
            }

            return true;
        }
    }
}
