/*
 * Imports time-billing sales records by extending the general sales import with rules for detail
 * lines that name either an activity or an item. The activity-or-item rule resolves each record's
 * identifier, rewrites it as a tagged Id and appends a DetailLine to _currentDetails. The
 * location, unit count and unit amount rules read that list by record index, so it must already
 * hold an entry for the record they check. The list is emptied after each fetch. The location and
 * unit count rules also total unit counts per item and location across all records and compare
 * each total with the quantity on hand.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    [RegisterProfiledType(typeof (ISalesTimebillingImportService),
        ProductCode.Business,
        ComplianceRegion.None)]
    [EndpointContract(typeof (ISalesTimebillingImportService))]
    public class SalesTimebillingImportService : SalesImportService, ISalesTimebillingImportService
    {
        /// <summary>
        /// Property names used both to register rules and to read or rewrite record values by
        /// index.
        /// </summary>
        private const string PROPERTY_ACTIVITY_ID = "ActivityId";
        private const string PROPERTY_UNIT_COUNT = "UnitCount";
        private const string PROPERTY_UNIT_AMOUNT = "UnitAmount";
        /// <summary>
        /// One entry per record, appended in record order by ValidateActivity and indexed by
        /// e.RecordIndex elsewhere; an entry with neither Item nor Activity marks a record whose
        /// identifier failed.
        /// </summary>
        private List<DetailLine> _currentDetails = new List<DetailLine>();

        public SalesTimebillingImportService(ICompanyFile cf) : base(cf)
        {
            // Identification by activity or item number matches how ValidateActivity resolves each
            // identifier: it tries activities first, then items.
            AcceptableMode = DuplicateCheckMode.DepositCheckForMatchingFlag;
            AcceptableIdentifyBy = IdentifyBy.ActivityOrItemNumber;
        }

        protected override SalesBaseFormatter GetFormatter()
        {
            return new SalesTimebillingFormatter(CompanyFile, Cache);
        }

        public override IEnumerable<IImportExportPropertyInfo> GetProperties()
        {
            // When items are not allowed on time-billing invoices, the address, shipment, freight
            // and location fields are hidden by label.
            var excludeFields = UserPreferences.IncludeItemsonTimeBillingInvoices ? Enumerable.Empty<string>() : FIELDS_VALID_ONLY_WHEN_INCLUDE_ITEMS;

            // A property survives only if its label is not excluded and its attribute passes the
            // prefix check against "Sales_" and "TimeBillingSales_".
            return base.GetProperties()
                       .Where(
                           x => !excludeFields.Contains(x.Label) && x.Attribute.StartsWith("Sales_", "TimeBillingSales_"));
        }

        protected override void OnAfterFetchRecord()
        {
            base.OnAfterFetchRecord();
            // Cleared so entries left from a previous fetch cannot shift the record indexes that
            // the detail-line rules depend on.
            _currentDetails.Clear();
        }

        protected override void AddCommonFieldsValidations<T>(ImportValidationManager<T> ImportValidationManager)
        {
            base.AddCommonFieldsValidations(ImportValidationManager);
            // Address, shipping, memo and comment problems only warn, while dates, freight
            // amounts, location and the time-billing quantities are errors that reject the record.
            ImportValidationManager.AddImportRule(ValidationAddress, Severity.Warning, PROPERTY_ADDR_LINE1);
            ImportValidationManager.AddImportRule(ValidationShipment, Severity.Warning, PROPERTY_SHIPMENT_VIA);
            ImportValidationManager.AddImportRule(ValidationDeliveryStatus, Severity.Warning, PROPERTY_DELIVERY_STATUS);
            ImportValidationManager.AddImportRule(ValidationDescription, Severity.Warning, PROPERTY_DESCRIPTION);
            ImportValidationManager.AddImportRule(ValidateComment, Severity.Warning, PROPERTY_COMMENT);
            ImportValidationManager.AddImportRule(ValidateJournalMemo, Severity.Warning, PROPERTY_JOURNAL_MEMO);
            ImportValidationManager.AddImportRule(ValidateShippingDate, Severity.Warning, PROPERTY_SHIPPING_DATE);
            ImportValidationManager.AddImportRule(ValidateDetailDate, Severity.Error, PROPERTY_DETAIL_DATE);
            ImportValidationManager.AddImportRule(ValidateFreightAmount, Severity.Error, PROPERTY_FREIGHT_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateFreightTaxCode, Severity.Warning, PROPERTY_FREIGHT_TAX_CODE, true);
            // The same tax-amount check is reused for all three freight tax fields.
            ImportValidationManager.AddImportRule(ValidateTaxAmount, Severity.Error, PROPERTY_FREIGHT_TAX_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateTaxAmount, Severity.Error, PROPERTY_FREIGHT_NON_GST_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateTaxAmount, Severity.Error, PROPERTY_FREIGHT_GST_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateLocation, Severity.Error, PROPERTY_LOCATION, true);
            // Unlike the field rules around it, this rule receives the built business object and
            // checks all its lines together.
            ImportValidationManager.AddImportRule(ValidateTimeBillingAmount, Severity.Error, PROPERTY_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateTimeBillingUnitCount, Severity.Error, PROPERTY_UNIT_COUNT, true);
            ImportValidationManager.AddImportRule(ValidateTimeBillingUnitAmount, Severity.Error, PROPERTY_UNIT_AMOUNT, true);
            ImportValidationManager.AddImportRule(ValidateActivity, Severity.Error, PROPERTY_ACTIVITY_ID, true);
        }

        private bool ValidateLocation(ref string value, ImportRuleArgs e)
        {
            // The whole location column is checked in one pass when the first record is validated,
            // and every later record passes here.
            if (e.RecordIndex != 0)
                return true;

            int recordIndex = 0;
            // A location count of exactly one means an empty location can fall back to the default
            // location instead of being an error.
            var isCheckOutInventorySettingOn = CompanyFile.Application.CreateService<ILocationService>(CompanyFile).ItemCount() == 1;

            // Both maps are keyed "itemId::locationId": the first totals requested unit counts,
            // the second caches quantity on hand so each pair is looked up once.
            var listOfItemLocationUnitCount = new Dictionary<string, decimal>();
            var listOfItemLocationInfo = new Dictionary<string, decimal>();
            foreach (var record in GetAllRecordValues(PROPERTY_LOCATION))
            {
                ILocation location = null;
                var item = _currentDetails[e.RecordIndex] != null ? _currentDetails[e.RecordIndex].Item : null;

                if (string.IsNullOrEmpty(record))
                {
                    // Quotes may leave the location empty, and then no location is resolved.
                    if (_salesType != SalesTypes.Quotation)
                    {
                        if (!isCheckOutInventorySettingOn)
                        {
                            e.SetErrorCode(ValidationCodes.TimeBillingItemLocationNotSpecified);
                            return false;
                        }
                        location = GetDefaultLocation();
                    }
                }
                else
                {
                    // Quotes must not name a location at all.
                    if (_salesType == SalesTypes.Quotation)
                    {
                        e.SetErrorCode(ValidationCodes.TimeBillingItemLocationInQuote);
                        return false;
                    }

                    if (record.Length > 10)
                    {
                        e.SetErrorCode(ValidationCodes.TimeBillingItemLocationLengthError);
                        return false;
                    }

                    location = GetLocationByIdentifier(record);

                    // A location given without an item is an error; with neither an item nor a
                    // location, the record is skipped.
                    if (item == null)
                    {
                        if (location != null)
                        {
                            e.SetErrorCode(ValidationCodes.TimeBillingItemLocationAssigningError);
                            return false;
                        }
                        recordIndex++;
                        continue;
                    }

                    if (location == null)
                    {
                        e.SetErrorCode(ValidationCodes.ValueNotExists);
                        return false;
                    }

                    if (!item.IsInventoried)
                    {
                        e.SetErrorCode(ValidationCodes.TimeBillingItemLocationAssigningError);
                        return false;
                    }

                    int? locationId = location != null ? ((IEntity) location).Id : (int?) null;
                    // The identifier is replaced in the record by the location's numeric Id, so
                    // later steps see the Id rather than the text that was typed.
                    SetRecordValue(PROPERTY_LOCATION, recordIndex, locationId.ToString());

                    // For example, item 5 at location 3 gives the key "5::3"; with unit counts 4
                    // and 3 its total is 7.
                    var itemLocationKey = string.Format("{0}::{1}", item.Id, locationId);
                    if (!listOfItemLocationUnitCount.ContainsKey(itemLocationKey))
                        listOfItemLocationUnitCount.Add(itemLocationKey, 0);
                    if (!listOfItemLocationInfo.ContainsKey(itemLocationKey))
                    {
                        listOfItemLocationInfo.Add(itemLocationKey, GetItemQuantityOnHand(item.Id, locationId));
                    }

                    listOfItemLocationUnitCount[itemLocationKey] += GetRecordValue(PROPERTY_UNIT_COUNT, recordIndex).ToDecimal(0);
                }

                recordIndex++;
            }

            // The rewritten location of the current record becomes this rule's output value.
            value = GetRecordValue(PROPERTY_LOCATION, e.RecordIndex);

            // With the example total of 7 and 6 on hand, the rule fails, warning if negative
            // inventory is allowed and erroring otherwise; both cases return false.
            if (listOfItemLocationUnitCount.Any(x => x.Value > listOfItemLocationInfo[x.Key]))
            {
                if (CompanyPreferences.AllowNegativeInventory)
                {
                    e.SetWarningCode(ValidationCodes.AllowNegativeInventory);
                }
                else
                {
                    e.SetErrorCode(ValidationCodes.InsufficientInventoryQuantity);
                }
                return false;
            }

            return true;
        }

        private bool ValidateActivity(ref string value, ImportRuleArgs e)
        {
            if (string.IsNullOrEmpty(value))
            {
                // Every failing path still appends an entry, so the list keeps one entry per
                // record and later index lookups line up.
                e.Result.Code = ValidationCodes.TimeBillingBothActivityAndItemNumberAreEmpty;
                _currentDetails.Add(new DetailLine(null));
                return false;
            }

            if (value.Length > 30)
            {
                value = "";
                e.Result.Code = ValidationCodes.TimeBillingInvalidCharactersInActivityOrItemNumber;
                _currentDetails.Add(new DetailLine(null));
                return false;
            }

            // Activities are tried before items, so an identifier matching both resolves to the
            // activity.
            var activity = GetActivityByIdentifier(value);

            if (activity != null)
            {
                // The "A:" or "I:" prefix tells later processing whether the Id belongs to an
                // activity or an item.
                value = string.Format("A:{0}", activity.Id);
                _currentDetails.Add(new DetailLine(activity));
                return true;
            }

            var item = GetItemByNumber(value);

            if (item == null)
            {
                value = "";
                e.Result.Code = ValidationCodes.TimeBillingSpecifiedDetailDoesNotExist;
                _currentDetails.Add(new DetailLine(null));
                return false;
            }

            // Items are accepted only when the preference allows items on time-billing invoices
            // and the item is sold.
            if (UserPreferences.IncludeItemsonTimeBillingInvoices)
            {
                if (!item.IsSold)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.TimeBillingItemIsNotSold;
                    _currentDetails.Add(null);
                    return false;
                }

                value = string.Format("I:{0}", item.Id);
                _currentDetails.Add(new DetailLine(item));
                return true;
            }
            value = "";
            e.Result.Code = ValidationCodes.TimeBillingTemplateIsNotIncludeItems;
            _currentDetails.Add(new DetailLine(null));
            return false;

        }

        private bool ValidateTimeBillingAmount(object businessObject, BusinessRuleArgs e)
        {
            // Check for negative amount
            var saleEvent = businessObject as ISaleEvent;
            // Each sale type (event, order, quote) is checked the same way on its time-billing
            // lines; other objects pass unchecked.
            if (saleEvent != null)
            {
                foreach (var line in saleEvent.Lines.OfType<ISaleEventTimeBillingLine>())
                {
                    // A negative product means unit count and amount have opposite signs; for
                    // example, 2 units with an amount of -10 gives -20 and is rejected.
                    if (line.UnitCount * line.Amount.Value < 0 )
                    {
                        e.Result.Code = ValidationCodes.InvalidTimebillingAmount;
                        return false;
                    }

                    // The amount must equal unit count times unit price under currency comparison:
                    // 2 units at 12.50 must total 25.00.
                    var expectedAmount = line.UnitCount * line.UnitAmount.Value;
                    if (!CurrencyEquals(expectedAmount, line.Amount.Value))
                    {
                        e.Result.Code = ValidationCodes.InvalidTimebillingAmount;
                        return false;
                    }
                }

                return true;
            }

            var saleOrder = businessObject as ISaleOrder;
            if (saleOrder != null)
            {
                foreach (var line in saleOrder.Lines.OfType<ISaleOrderTimeBillingLine>())
                {
                    if (line.UnitCount * line.Amount.Value < 0)
                    {
                        e.Result.Code = ValidationCodes.InvalidTimebillingAmount;
                        return false;
                    }

                    var expectedAmount = line.UnitCount * line.UnitAmount.Value;
                    if (!CurrencyEquals(expectedAmount, line.Amount.Value))
                    {
                        e.Result.Code = ValidationCodes.InvalidTimebillingAmount;
                        return false;
                    }
                }

                return true;
            }

            var saleQuote = businessObject as ISaleQuote;
            if (saleQuote != null)
            {
                foreach (var line in saleQuote.Lines.OfType<ISaleQuoteTimeBillingLine>())
                {
                    if (line.UnitCount * line.Amount.Value < 0)
                    {
                        e.Result.Code = ValidationCodes.InvalidTimebillingAmount;
                        return false;
                    }

                    var expectedAmount = line.UnitCount * line.UnitAmount.Value;
                    if (!CurrencyEquals(expectedAmount, line.Amount.Value))
                    {
                        e.Result.Code = ValidationCodes.InvalidTimebillingAmount;
                        return false;
                    }
                }

                return true;
            }

            return true;
        }

        private bool ValidateTimeBillingUnitCount(ref string value, ImportRuleArgs e)
        {
            var includeItems = UserPreferences.IncludeItemsonTimeBillingInvoices;
            int recordIndex = 0;
            var listOfItemLocationUnitCount = new Dictionary<string, decimal>();
            var listOfItemLocationInfo = new Dictionary<string, decimal>();
            // Every non-empty unit count must parse as a decimal before any stock check takes
            // place.
            foreach (var record in GetAllRecordValues(PROPERTY_UNIT_COUNT))
            {
                if (!string.IsNullOrEmpty(record))
                {
                    decimal? unitCount = value.ToDecimal();
                    if (!unitCount.HasValue)
                    {
                        e.SetErrorCode(ValidationCodes.InvalidTimeBillingUnitCount);
                        return false;
                    }

                    if (includeItems)
                    {
                        var item = _currentDetails[e.RecordIndex] as IItem;
                        if (item != null)
                        {
                            // An unresolved location identifier falls back to the default
                            // location, so the key still names a location when one exists.
                            var location = GetLocationByIdentifier(GetRecordValue(PROPERTY_LOCATION, e.RecordIndex)) ?? GetDefaultLocation();
                            var locationId = location != null ? ((IEntity)location).Id : (int?) null;
                            var itemLocationKey = string.Format("{0}::{1}", item.Id, locationId);
                            if (!listOfItemLocationUnitCount.ContainsKey(itemLocationKey))
                                listOfItemLocationUnitCount.Add(itemLocationKey, 0);
                            if (!listOfItemLocationInfo.ContainsKey(itemLocationKey))
                            {
                                listOfItemLocationInfo.Add(itemLocationKey, GetItemQuantityOnHand(item.Id, locationId));
                            }

                            listOfItemLocationUnitCount[itemLocationKey] += unitCount.Value;
                        }
                    }
                }
                recordIndex++;
            }

            // Stock totals are compared only when items are allowed; shortfalls warn or error
            // according to the negative inventory preference.
            if (includeItems && listOfItemLocationUnitCount.Any( x => x.Value > listOfItemLocationInfo[x.Key]))
            {
                if (CompanyPreferences.AllowNegativeInventory)
                {
                    e.SetWarningCode(ValidationCodes.TimeBillingNoItemsInStock);
                }
                else
                {
                    e.SetErrorCode(ValidationCodes.TimeBillingInsufficientStock);
                }
                return false;
            }

            return true;
        }

        private bool ValidateTimeBillingUnitAmount(ref string value, ImportRuleArgs e)
        {
            // An unparseable value becomes -1, so it fails the range check below.
            var unitAmount = value.ToDecimal(-1);

            // Values outside 0 to 9999999999999 are replaced with the item's base selling price,
            // or 0 if it has none, or with the activity's rate; the rule still returns false so
            // the replacement is reported.
            if (unitAmount < 0 || unitAmount > 9999999999999)
            {
                if (_currentDetails[e.RecordIndex].IsItem)
                {
                    var soldItem = _currentDetails[e.RecordIndex].Item.SoldItem;
                    if (soldItem == null || !soldItem.BaseSellingPrice.HasValue)
                    {
                        value = "0";
                    }
                    else
                    {
                        value = RoundCurrency(soldItem.BaseSellingPrice.Value);
                    }
                    e.Result.Code = ValidationCodes.TimeBillingItemUnitAmountIsInvalid;
                }
                else if (_currentDetails[e.RecordIndex].IsActivity)
                {
                    if (_currentDetails[e.RecordIndex].Activity.Rate.HasValue)
                    {
                        value = RoundCurrency(_currentDetails[e.RecordIndex].Activity.Rate.Value);
                        e.Result.Code = ValidationCodes.TimeBillingActivityUnitAmountIsInvalid;
                    }
                    else
                    {
                        // An activity detail with no rate has no fallback price, so import stops
                        // with an exception.
                        throw new InvalidOperationException("Activity rate is not set!");
                    }
                }

                // An entry holding neither an item nor an activity keeps its value unchanged and
                // still fails.
                return false;
            }

            // A valid amount is passed on rounded to currency precision.
            value = RoundCurrency(unitAmount);
            return true;
        }

        /// <summary>
        /// Compared with property labels in GetProperties and hidden when items are not allowed on
        /// time-billing invoices.
        /// </summary>
        private static readonly string[] FIELDS_VALID_ONLY_WHEN_INCLUDE_ITEMS =
        {
            "AddressLine1", "AddressLine2", "AddressLine3",
            "AddressLine4", "ShipmentVia", "FreightAmount",
            "LocationId", "FreightTaxCode", "FreightTaxAmount",
            "FreightNonGSTAmount", "FreightGstAmount"
        };

        /// <summary>
        /// Holds the resolved activity or item of one record; at most one is set, and both stay
        /// null for a failed or empty identifier.
        /// </summary>
        class DetailLine
        {
            public DetailLine(object instance)
            {
                if (instance == null) return;
                var activity = instance as IActivity;
                if (activity != null)
                {
                    Activity = activity;
                    return;
                }
                var item = instance as IItem;
                if (item != null)
                {
                    Item = item;
                    return;
                }
                // Any object that is neither an activity nor an item is rejected, so IsItem and
                // IsActivity can never both be true.
                throw new InvalidOperationException("instance must be either activity or item");
            }
            public IItem Item { get; private set; }
            public IActivity Activity { get; private set; }
            public bool IsItem { get { return Item != null; } }
            public bool IsActivity { get { return Activity != null; } }
        }
    }
}
