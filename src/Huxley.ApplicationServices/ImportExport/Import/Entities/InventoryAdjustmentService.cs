/*
 * Validates and normalises the rows of an inventory adjustment import before a formatter turns
 * them into an adjustment event. AddImportRules registers one handler per mapped field. Each
 * handler gets the raw text by ref, may rewrite it (often to an internal Id, a default or a
 * recalculated figure), sets a code on the rule args and returns false when that code should be
 * reported. Header fields (event Id, date, memo, category) are checked only on record 0, while
 * item, location, quantity/cost/amount, account and job are checked on every record. Handlers
 * share per-record state (current item, account, job and the record indexes whose quantity
 * combination was already checked), which OnAfterFetchRecord clears, and lookup caches, which
 * OnBeforeImportData clears apart from the job cache. The nested validator classifies quantity,
 * unit cost and amount as blank, zero, positive or negative and looks the triple up in a fixed
 * scenario table that decides whether to accept, reject or fill in values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Utilities.ARLive.Account;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    /// <summary>
    /// Inventory adjustment import service class
    /// </summary>
    [RegisterProfiledType(typeof(IInventoryAdjustmentImportService))]
    public class InventoryAdjustmentImportService : ImportService<IInventoryAdjustmentEvent, IInventoryAdjustmentEventService>, IInventoryAdjustmentImportService
    {
        /// <summary>
        /// These strings key both the rules in AddImportRules and the sibling lookups in
        /// GetRecordValue and SetRecordValue, so changing one changes which mapped field a rule or
        /// lookup reaches.
        /// </summary>
        private const string PROPERTY_JOURNAL_NUMBER = "EventId";
        private const string PROPERTY_DATE = "DateOccurred";
        private const string PROPERTY_JOURNAL_DATE = "IsYearEndAdjustment";
        private const string PROPERTY_MEMO = "Memo";
        private const string PROPERTY_CATEGORY = "CategoryId";
        private const string PROPERTY_ITEM_NUMBER = "ItemId";
        private const string PROPERTY_LOCATION = "LocationId";
        private const string PROPERTY_QUANTITY = "Quantity";
        private const string PROPERTY_UNIT_AMOUNT = "UnitAmount";
        private const string PROPERTY_AMOUNT = "Amount";
        private const string PROPERTY_ACCOUNT_NUMBER = "AccountId";
        private const string PROPERTY_JOBID = "JobId";
        private const string PROPERTY_ALLOCATION_MEMO = "Description";

        /// <summary>
        /// Substituted by ImportVerifyMemo when the first record has no memo.
        /// </summary>
        private const string DEFAULT_MEMO = "Imported Inventory Adjustment";

        /// <summary>
        /// Anchored pattern of letters and digits only, so "AB12" matches, "AB-12" does not, and an
        /// empty string matches because of the *.
        /// </summary>
        private Regex VALID_JOURNALNUMBER = new Regex("^[a-zA-Z0-9]*$");
        /// <summary>
        /// One validator per service instance; its constructor builds the scenario table, and
        /// GetMessage throws for an unknown label, so a bad table entry fails when this service is
        /// constructed.
        /// </summary>
        private QuantityUnitCostAmountValidator _validator = new QuantityUnitCostAmountValidator();
        /// <summary>
        /// Record indexes of the current fetched entry whose quantity/cost/amount triple has
        /// already been checked; it lets the three rules registered for those fields do the work
        /// once per record, and OnAfterFetchRecord empties it.
        /// </summary>
        private List<int> _combinationValidated = new List<int>();

        /// <summary>
        /// Set by ImportVerifyItemNumber and read by the quantity check; null when the item rule
        /// failed or has not run, which the quantity check treats as zero stock.
        /// </summary>
        private IItem _currentItem;
        private IAccount _currentAccount;
        private IJob _currentJob;
        /// <summary>
        /// Loaded lazily by GetAllLocations and set back to null before each import so a fresh list
        /// is read.
        /// </summary>
        private IEnumerable<ILocation> _allLocations = null;

        /// <summary>
        /// Lookup caches keyed by the exact text; the default Dictionary comparer is
        /// case-sensitive, so "abc" and "ABC" are separate entries, and a null lookup result is
        /// stored too, so an unknown number is queried only once.
        /// </summary>
        private Dictionary<string, IItem> _itemCache = new Dictionary<string, IItem>();
        private Dictionary<string, IJob> _jobCache = new Dictionary<string, IJob>();
        private Dictionary<string, ICategory> _categoryCache = new Dictionary<string, ICategory>();

        /// <summary>
        /// initializes a new instance of the InventoryAdjustmentImportService class
        /// </summary>
        /// <param name="cf">company file instance</param>
        public InventoryAdjustmentImportService(ICompanyFile cf)
            : base(cf)
        {
            this.AcceptableMode = DuplicateCheckMode.Individual;
            this.AcceptableIdentifyBy = IdentifyBy.AllMatch;
        }

        /// <summary>
        /// gets the event
        /// </summary>
        /// <param name="settings">import settings</param>
        /// <returns>null</returns>
        protected override IInventoryAdjustmentEvent GetItem(ImportSettings settings)
        {
            return null;
        }

        /// <summary>
        /// gets the formatter
        /// </summary>
        /// <returns>inventory adjustment formatter</returns>
        protected override IEntityFormatter<IInventoryAdjustmentEvent> GetFormatter()
        {
            // A new formatter is built on each call, sharing this service's company file and
            // cache.
            return new InventoryAdjustmentFormatter(CompanyFile, Cache);
        }

        /// <summary>
        /// sets the properties of the event
        /// </summary>
        /// <param name="entity">inventory adjustment</param>
        /// <returns>the inventory adjustment entity</returns>
        protected override IInventoryAdjustmentEvent SetEntity(IInventoryAdjustmentEvent entity)
        {
            // Passes every fetched record together with the mappings, duplicate mode and
            // identify-by setting to the formatter, whose result becomes the event.
            return Formatter.SetEntity(entity, Records, Mappings, Mode, IdentifyBy);
        }

        /// <summary>
        /// Resets the field and validation cached for each record
        /// </summary>
        protected override void OnAfterFetchRecord()
        {
            // Base handling runs first, then the per-record state is cleared so an item, account
            // or job resolved for one entry cannot carry into the next, and the checked-index list
            // restarts because record indexes begin at 0 again.
            base.OnAfterFetchRecord();
            _currentItem = null;
            _currentAccount = null;
            _currentJob = null;
            _combinationValidated.Clear();
        }

        /// <summary>
        /// Resets the cache
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="mappings"></param>
        protected override void OnBeforeImportData(ImportSettings settings, IEnumerable<PropertyMapping> mappings)
        {
            // Item, category and location caches are cleared at the start of each import so
            // changes made between imports are read again.
            base.OnBeforeImportData(settings, mappings);

            _itemCache.Clear();
            _allLocations = null;
            _categoryCache.Clear();
        }

        /// <summary>
        /// Add validator for each importing field
        /// </summary>
        protected override void AddImportRules()
        {
            // Registration order matters: ImportVerifyItemNumber sets _currentItem, which the
            // location and combination rules registered after it rely on.
            ImportValidationManager.AddImportRule(new ImportRuleHandler(ValidationJournalNumber),
                Severity.Warning, PROPERTY_JOURNAL_NUMBER);

            // Verify 13 Period company file
            ImportValidationManager.AddImportRule(new ImportRuleHandler(Validate13PeriodDate),
                Severity.Error, PROPERTY_DATE);

            // Verify the inventory adjustment date is before the financial year
            ImportValidationManager.AddImportRule(new ImportRuleHandler(Validate13PeriodFinancialYearDate),
                Severity.Warning, PROPERTY_DATE);
            // Memo is a header field; an empty memo is replaced with DEFAULT_MEMO and reported.
            ImportValidationManager.AddImportRule(new ImportRuleHandler(ImportVerifyMemo), Severity.Warning, PROPERTY_MEMO);
            // Item is checked on every record and resolves the number to an item Id.
            ImportValidationManager.AddImportRule(new ImportRuleHandler(ImportVerifyItemNumber), Severity.Error,
                PROPERTY_ITEM_NUMBER);
            // Should always run after item number (need for item in this rule)
            ImportValidationManager.AddImportRule(new ImportRuleHandler(ImportVerifyLocation), Severity.Error,
                PROPERTY_LOCATION, true);
            // given either quantity, unit cost or amount, can modifly or error out 
            ImportValidationManager.AddImportRule(new ImportRuleHandler(ImportVerifyQuantityCostAmountCombinations),
                Severity.Error, PROPERTY_QUANTITY, true);
            // given either quantity, unit cost or amount, can modifly or error out 
            ImportValidationManager.AddImportRule(new ImportRuleHandler(ImportVerifyQuantityCostAmountCombinations),
                Severity.Error, PROPERTY_UNIT_AMOUNT, true);
            // given either quantity, unit cost or amount, can modifly or error out 
            ImportValidationManager.AddImportRule(new ImportRuleHandler(ImportVerifyQuantityCostAmountCombinations),
                Severity.Error, PROPERTY_AMOUNT, true);
            // The account rule reads Amount through GetRecordValue, so it sees any amount the
            // combination rule has already written back, such as the recalculated amount of
            // scenario 41.
            ImportValidationManager.AddImportRule(new ImportRuleHandler(ValidateAccountId), Severity.Error,
                PROPERTY_ACCOUNT_NUMBER);
            // Job is optional; a failure is a warning and the value is cleared rather than
            // rejecting the row.
            ImportValidationManager.AddImportRule(new ImportRuleHandler(ValidateJobId), Severity.Warning, PROPERTY_JOBID);
            ImportValidationManager.AddImportRule(new ImportRuleHandler(VerifyValidCategory), Severity.Warning, PROPERTY_CATEGORY, true);
            // The allocation memo (Description) uses the shared length rule and reports its own
            // code when too long.
            ImportValidationManager.AddImportRule(new ImportRuleHandler(CommonImportRules.StringMaxLength),
                Severity.Warning, PROPERTY_ALLOCATION_MEMO, ValidationCodes.AllocationMemoLongerThanMaxLength);
        }

        /// <summary>
        ///     Validates the event Id.
        /// </summary>
        /// <param name="value">value</param>
        /// <param name="e">import rule args</param>
        /// <returns>true if valid, false otherwise</returns>
        private bool ValidationJournalNumber(ref string value, ImportRuleArgs e)
        {
            // Event Id is a header field: only record 0 is checked, and on later records the value
            // is cleared and accepted.
            if (e.RecordIndex != 0)
            {
                value = "";
                return true;
            }

            // An empty Id is accepted as is; only supplied text is checked for characters and
            // length.
            if (!string.IsNullOrEmpty(value))
            {
                // Any character outside letters and digits clears the whole value rather than
                // stripping the bad characters.
                if (!VALID_JOURNALNUMBER.IsMatch(value))
                {
                    value = "";
                    e.Result.Code = ValidationCodes.EventIdIsNotAlphaNumeric;
                    return false;
                }

                // Longer Ids are cut to 13 characters, e.g. "ABC1234567890XY" (15) becomes
                // "ABC1234567890", and reported.
                if (value.Length > 13)
                {
                    value = value.Remove(13);
                    e.Result.Code = ValidationCodes.EventIdLongerThan13Characters;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Verifies that the date is an on or after convert date and not a locked period
        /// </summary>
        /// <param name="value">date as string</param>
        /// <param name="e">import rule args</param>
        /// <returns>true if valid, false otherwise</returns>
        private bool Validate13PeriodDate(ref string value, ImportRuleArgs e)
        {
            // Date is a header field; later records are cleared and accepted.
            if (e.RecordIndex != 0)
            {
                value = "";
                return true;
            }

            if (!string.IsNullOrEmpty(value))
            {
                var dateString = value;

                // In a 13-period file a leading '*' is allowed before the date; only the parsed
                // copy loses it, so a valid value keeps its '*'. The empty check above makes
                // value[0] safe.
                if (CompanyFile.AccountingProperties.NumberPeriods == 13 && value[0] == '*')
                {
                    dateString = value.Substring(1);
                }

                // Strip off the '*' before import, if applicable
                var date = dateString.ToDateTime();

                // Checks run in order (parse, convert date, locked period), the first failure
                // clears the value and sets its code.
                if (!date.HasValue)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.DateStringCannotConvert;
                    return false;
                }

                if (date < CompanyFile.AccountingProperties.ConvertDate)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.DateCannotBeBeforeConvertDate;
                    return false;
                }

                // The lock date is computed from the company preferences held in Cache, so a date
                // before it falls in a locked period and is rejected.
                if (date < CompanyFile.LockPeriodDate(Cache.GetCompanyPreferences()))
                {
                    value = "";
                    e.Result.Code = ValidationCodes.NoMatchDateInUnlockedPeriod;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Verifies one and only one memo exists, and it doesn't exceed 255 characters
        /// </summary>
        /// <param name="value">memo as string</param>
        /// <param name="e">import rule args</param>
        /// <returns>true if valid, false otherwise</returns>
        private bool ImportVerifyMemo(ref string value, ImportRuleArgs e)
        {
            // Memo is a header field; later records are cleared and accepted.
            if (e.RecordIndex != 0)
            {
                value = "";
                return true;
            }

            // An empty memo is filled with DEFAULT_MEMO and the rule returns false so the
            // substitution is reported.
            if (string.IsNullOrEmpty(value))
            {
                value = DEFAULT_MEMO;
                e.Result.Code = ValidationCodes.MemoLongerThan255Characters;
                return false;
            }

            // A 300-character memo is cut to its first 255 characters and reported.
            if (value.Length > 255)
            {
                value = value.Remove(255);
                e.Result.Code = ValidationCodes.MemoLongerThan255Characters;
                return false;
            }

            return true;
        }

        /// <summary>
        /// verifies the correctness of item number (case-insensitive)
        /// </summary>
        /// <param name="value">item number as string</param>
        /// <param name="e">import rule args</param>
        /// <returns>true if valid, false otherwise</returns>
        private bool ImportVerifyItemNumber(ref string value, ImportRuleArgs e)
        {
            // Cleared first so any failure below leaves no item from an earlier record in place.
            _currentItem = null;
            if (string.IsNullOrEmpty(value))
            {
                e.Result.Code = ValidationCodes.ItemNumberIsNull;
                return false;
            }

            // Numbers over 30 characters are reported as not found without a lookup.
            if (value.Length > 30)
            {
                value = "";
                e.Result.Code = ValidationCodes.ItemNumberNotFound;
                return false;
            }

            // Goes through the case-sensitive item cache; a null result is cached as well.
            _currentItem = GetItemByNumber(value);
            if (_currentItem == null)
            {
                value = "";
                e.Result.Code = ValidationCodes.ItemNumberNotFound;
                return false;
            }

            // The number is replaced by the item Id, so later processing gets the Id rather than
            // the text the user typed.
            value = _currentItem.Id.ToString();
            return true;
        }

        /// <summary>
        /// verifies the correctness of location ID (case-insensitive)
        /// </summary>
        /// <param name="value">location ID as string</param>
        /// <param name="e">import rule args</param>
        /// <returns>true if valid, false otherwise</returns>
        private bool ImportVerifyLocation(ref string value, ImportRuleArgs e)
        {
            // The count decides the path: several locations need a matching identifier, one
            // location is always applied, and none leaves the field blank.
            int locationCount = GetAllLocations().Count();
            if (locationCount > 1)
            {
                // Company file has multiple locations, so location name is essential
                if (string.IsNullOrEmpty(value))
                {
                    e.SetErrorCode(ValidationCodes.LocationIDIsNull);
                    return false;
                }

                string locId = value;
                // Matching uses ==, so it is exact and case-sensitive; SingleOrDefault throws
                // InvalidOperationException if two locations share an identifier.
                var location = GetAllLocations().SingleOrDefault(x => x.Identifier == locId);

                if (location == null)
                {
                    e.SetErrorCode(ValidationCodes.InvalidLocationId);
                    return false;
                }

                value = location.Id.ToString();
            }
            else if (locationCount == 1)
            {
                // Company file has only one location, so it doesn't matter what location user specified.
                // Default location will be applied.
                var location = this.GetAllLocations().Single();

                // With one location, a blank value or its own identifier is accepted silently; any
                // other text is replaced by that location's Id and reported as a warning, so
                // returning false here does not drop the value.
                if (!string.IsNullOrEmpty(value) && value != location.Identifier)
                {
                    // A warning should be reported with default location name and location ID.
                    value = location.Id.ToString();
                    e.SetWarningCode(ValidationCodes.IgnoredInvalidLocationName);
                    return false;
                }

                value = location.Id.ToString();
            }
            else
            {
                // No locations: the field is cleared and accepted.
                value = "";
            }

            return true;
        }

        /// <summary>
        /// verifies the correctness of quantity, unit amount and amount
        /// </summary>
        /// <param name="value">the same value as input param e</param>
        /// <param name="e">import rule args</param>
        /// <returns>true if valid, false otherwise</returns>
        private bool ImportVerifyQuantityCostAmountCombinations(ref string value, ImportRuleArgs e)
        {
            // Multiple records with adjustment fields... just evaluate the first record and skip the rest
            if (_combinationValidated.Contains(e.RecordIndex))
            {
                // The three registrations share this entry: the first to run for a record, e.g.
                // the Quantity rule for record 2, checks all three fields and records index 2, and
                // the UnitAmount and Amount rules for record 2 then return at once.
                return true;
            }
            _combinationValidated.Add(e.RecordIndex);

            // All three raw values are read from the record because the scenario depends on the
            // combination, not on the field being validated.
            string quantity = GetRecordValue(PROPERTY_QUANTITY, e.RecordIndex, "");
            string unitCost = GetRecordValue(PROPERTY_UNIT_AMOUNT, e.RecordIndex, "");
            string amount = GetRecordValue(PROPERTY_AMOUNT, e.RecordIndex, "");

            // The validator may rewrite any of the three strings. On false, the field under
            // validation receives its rewritten text through value, and all three are written back
            // so the sibling fields, whose rules will skip, carry the rewrite too.
            if (!_validator.Validate(ref quantity, ref unitCost, ref amount, e))
            {
                switch (e.Rule.PropertyName)
                {
                    case PROPERTY_QUANTITY: value = quantity; break;
                    case PROPERTY_UNIT_AMOUNT: value = unitCost; break;
                    case PROPERTY_AMOUNT: value = amount; break;
                }

                SetRecordValue(PROPERTY_QUANTITY, e.RecordIndex, quantity);
                SetRecordValue(PROPERTY_UNIT_AMOUNT, e.RecordIndex, unitCost);
                SetRecordValue(PROPERTY_AMOUNT, e.RecordIndex, amount);

                return false;
            }

            // Only reached when the scenario was accepted without a rewrite; text that does not
            // parse counts as 0.
            decimal newQuantityAmount = quantity.ToDecimal(0M);
            decimal newValueAmount = amount.ToDecimal(0M);

            // Check if user is attempting to reduce inventory quantity or value as a result of adjustment.
            // If remaining quantity is less than 0, then the adjustment should be accepted
            // only when "Allow of Sale of Inventory that Lowers Value..." option is selected from preferences.
            IInventoryPoolService inventoryPoolService = CompanyFile.Application.CreateService<IInventoryPoolService>(CompanyFile);

            // The adjustment quantity is added to the current quantity on hand for purchases and
            // adjustments, e.g. 5 on hand plus -8 gives -3, which is an error unless negative
            // inventory is allowed.
            decimal newQuantityOnHand = (_currentItem == null ? 0 : (decimal)inventoryPoolService.GetQuantityOnHandForPurchasesAndAdjustments(_currentItem.Id)) + newQuantityAmount;
            // only error if  quantity on hand will be negative and then only if company prefs says don't allow that
            if (!this.CompanyPreferences.AllowNegativeInventory && newQuantityOnHand < 0)
            {
                e.SetErrorCode(ValidationCodes.NegativeQuantityOnHand);
                return false;
            }

            // The same is done for value, e.g. 100 on hand plus -120 gives -20. A negative result
            // is an error when quantity stays above zero or reaches exactly zero; with negative
            // quantity (already allowed by the check above) it passes.
            decimal newValueOnHand = (_currentItem == null ? 0 : inventoryPoolService.GetCurrentValueOnHandForPurchasesAndAdjustments(_currentItem.Id)) + newValueAmount;
            if (newValueOnHand < 0)
            {
                if (newQuantityOnHand > 0)
                {
                    e.SetErrorCode(ValidationCodes.NegativeValueOnHand);
                    return false;
                }
                else if (newQuantityOnHand == 0)
                {
                    e.SetErrorCode(ValidationCodes.ZeroedQuantityOnHand);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// validates the account ID
        /// </summary>
        /// <param name="value">account ID as string</param>
        /// <param name="e">import rule args</param>
        /// <returns>true if valid, false otherwise</returns>
        private bool ValidateAccountId(ref string value, ImportRuleArgs e)
        {
            // Works on a copy so the raw text stays in value for the digit stripping below.
            var accountId = value;

            // A non-zero amount needs an account. Amount parses with a default of 0, so a blank or
            // unparsable amount counts as zero.
            if (string.IsNullOrEmpty(accountId) &&
                GetRecordValue(PROPERTY_AMOUNT, e.RecordIndex, "").ToDecimal(0M) != 0M)
            {
                e.Result.Code = ValidationCodes.AccountIdIsNull;
                return false;
            }

            // With a zero amount any supplied account is cleared and accepted, since no account
            // posting is needed.
            if (GetRecordValue(PROPERTY_AMOUNT, e.RecordIndex, "").ToDecimal(0M) == 0m)
            {
                value = "";
                return true;
            }

            // When UseAlphaAccountidentifier returns false, every non-digit is removed, e.g.
            // "1-1200" becomes "11200", before AccountUtility formats the number for lookup.
            if (!UseAlphaAccountidentifier(e.CompanyFile))
            {
                accountId = Regex.Replace(value, "[^0-9]", "");
                // pad it
                accountId = AccountUtility.GetFormattedAccountNumber(accountId);
            }

            // The found account is kept in _currentAccount and its Id replaces the text.
            _currentAccount = AccountService.GetAccountByIdentifier(accountId);

            if (_currentAccount == null)
            {
                value = "";
                e.Result.Code = ValidationCodes.AccountNotFound;
                return false;
            }

            value = _currentAccount.Id.ToString();
            return true;
        }

        /// <summary>
        /// verifies the supplied category against various conditions.
        /// </summary>
        /// <param name="value">category identifier as string</param>
        /// <param name="e">import rule args</param>
        /// <returns>true if valid, false otherwise</returns>
        private bool VerifyValidCategory(ref string value, ImportRuleArgs e)
        {
            // only verify this field once 
            if (e.RecordIndex != 0)
            {
                // Later records are cleared and accepted, so only one category is applied.
                value = "";
                return true;
            }

            // CategoryId validation
            var categoryId = this.GetValidRecordValue(PROPERTY_CATEGORY, x => !string.IsNullOrEmpty(x));
            // categoryId comes from GetValidRecordValue with a non-empty test, so an empty result
            // means no usable category was supplied; that is an error only when tracking is on and
            // set to always require.
            if (string.IsNullOrEmpty(categoryId))
            {
                // Company file tracks categories and is set to "Always Require"
                // So category missing is AN ERROR.
                if (CompanyPreferences.TrackCategories && CompanyPreferences.RequireCategory == PreferencesUseCategoryTrackingAction.Always)
                {
                    e.SetErrorCode(ValidationCodes.CategoryNotFoundInImport);
                    return false;
                }
            }
            else
            {
                // A supplied category with tracking off is cleared and reported as a warning.
                if (!CompanyPreferences.TrackCategories)
                {
                    value = "";
                    e.SetWarningCode(ValidationCodes.CategoryTrackingNotEnabledInImport);
                    return false;
                }

                // Looked up through the case-sensitive category cache; a null result is cached
                // too.
                ICategory category = GetCategoryByIdentifier(categoryId);
                if (category == null)
                {
                    // An unknown category is cleared; RequireCategory then decides: Always gives
                    // an error, AskDuringTransaction a warning, and any other setting accepts the
                    // blank.
                    value = "";

                    // Company file "Do Not Use Setting" is not applicable here
                    if (CompanyPreferences.TrackCategories)
                    {
                        if (CompanyPreferences.RequireCategory == PreferencesUseCategoryTrackingAction.Always)
                        {
                            e.SetErrorCode(ValidationCodes.CategoryNotFoundInCompanyFile);
                            return false;
                        }
                        else if (CompanyPreferences.RequireCategory == PreferencesUseCategoryTrackingAction.AskDuringTransaction)
                        {
                            e.SetWarningCode(ValidationCodes.CategoryNotFoundAndMissingInImport);
                            return false;
                        }
                    }
                }
                else
                {
                    // A known category is replaced by its Id.
                    value = category.Id.ToString();
                }
            }
            return true;
        }

        /// <summary>
        /// verifies the correctness of job ID (case-insensitive)
        /// </summary>
        /// <param name="value">job ID as string</param>
        /// <param name="e">import rule args</param>
        /// <returns>true if valid, false otherwise</returns>
        private bool ValidateJobId(ref string value, ImportRuleArgs e)
        {
            // Reset on each call so a job from an earlier record is not reused; runs on every
            // record.
            _currentJob = null;
            if (!string.IsNullOrEmpty(value))
            {
                // Looked up through the case-sensitive job cache, which OnBeforeImportData does
                // not clear.
                _currentJob = GetJobByIdentifier(value);

                if (_currentJob == null)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.JobNumberNotFound;
                    return false;
                }

                // Header jobs cannot take postings here, so the value is cleared and reported.
                if (_currentJob.IsHeader)
                {
                    _currentJob = null;
                    value = "";
                    e.Result.Code = ValidationCodes.JobIsHeader;
                    return false;
                }

                value = _currentJob.Id.ToString();
            }
            // Reached when no job was given; the company preference can turn that into a reported
            // warning, matching the rule's Warning severity.
            if (_currentJob == null && this.CompanyPreferences.WarnTransactionNoJobAssigned)
            {
                e.Result.Code = ValidationCodes.WarnTransactionNoJobAssigned;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each miss creates an item service and stores the result, even null, under the exact
        /// number text; the job and category helpers below follow the same pattern.
        /// </summary>
        private IItem GetItemByNumber(string itemNumber)
        {
            if (string.IsNullOrEmpty(itemNumber))
            {
                return null;
            }
            if (!_itemCache.ContainsKey(itemNumber))
            {
                _itemCache.Add(itemNumber, CompanyFile.Application.CreateService<IItemService>(CompanyFile).GetItemByNumber(itemNumber));
            }

            return _itemCache[itemNumber];
        }

        /// <summary>
        /// Loads every location once per import; OnBeforeImportData sets the list back to null.
        /// </summary>
        private IEnumerable<ILocation> GetAllLocations()
        {
            if (_allLocations == null)
            {
                _allLocations = CompanyFile.Application.CreateService<ILocationService>(CompanyFile).GetAllItems();
            }

            return _allLocations;
        }
        
        private IJob GetJobByIdentifier(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }
            if (!_jobCache.ContainsKey(identifier))
            {
                _jobCache.Add(identifier, CompanyFile.Application.CreateService<IJobService>(CompanyFile).GetJobByIdentifier(identifier));
            }

            return _jobCache[identifier];
        }

        private ICategory GetCategoryByIdentifier(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }
            if (!_categoryCache.ContainsKey(identifier))
            {
                _categoryCache.Add(identifier, CompanyFile.Application.CreateService<ICategoryService>(CompanyFile).GetCategoryByIdentifier(identifier));
            }

            return _categoryCache[identifier];
        }

        /// <summary>
        /// A table action: receives the current quantity, unit cost and amount text and returns the
        /// replacement text for one field.
        /// </summary>
        private delegate string FieldAction(string quantity, string unitCost, string amount);

        /// <summary>
        /// Sign class of a parsed value; Blank means no value.
        /// </summary>
        private enum FieldStatus
        {
            Blank,
            Zero,
            Positive,
            Negative
        }

        /// <summary>
        /// One row of the scenario table: the status triple it matches, the severity and code
        /// derived from its label, optional actions that fill in fields, and a flag for the extra
        /// consistency check.
        /// </summary>
        private class QuantityUnitCostAmountScenario
        {
            public QuantityUnitCostAmountScenario(int scenario,
                Severity severity, ValidationCodes message,
                FieldStatus quantityStatus, FieldStatus unitCostStatus, FieldStatus amountStatus,
                FieldAction quantityAction, FieldAction unitCostAction, FieldAction amountAction)
            {
                this.Scenario = scenario;
                this.Severity = severity;
                this.Message = message;
                this.QuantityStatus = quantityStatus;
                this.UnitCostStatus = unitCostStatus;
                this.AmountStatus = amountStatus;
                this.QuantityAction = quantityAction;
                this.UnitCostAction = unitCostAction;
                this.AmountAction = amountAction;
            }

            public QuantityUnitCostAmountScenario(int scenario,
                Severity severity, ValidationCodes message,
                FieldStatus quantity, FieldStatus unitCost, FieldStatus amount)
                : this(scenario, severity, message, quantity, unitCost, amount, null, null, null)
            {
            }

            public int Scenario { get; set; }

            public FieldStatus QuantityStatus { get; set; }
            public FieldStatus UnitCostStatus { get; set; }
            public FieldStatus AmountStatus { get; set; }

            public FieldAction QuantityAction { get; set; }
            public FieldAction UnitCostAction { get; set; }
            public FieldAction AmountAction { get; set; }

            /// <summary>
            /// Set only on scenario 61, the one row where Validate compares quantity times unit
            /// cost against amount.
            /// </summary>
            public bool CheckForWarning29 { get; set; }

            public Severity Severity { get; set; }
            public ValidationCodes Message { get; set; }

            /// <summary>
            /// A row matches only when all three statuses agree.
            /// </summary>
            public bool IsMatch(decimal? quantity, decimal? unitCost, decimal? amount)
            {
                return QuantityStatus == GetStatus(quantity)
                    && UnitCostStatus == GetStatus(unitCost)
                    && AmountStatus == GetStatus(amount);
            }

            /// <summary>
            /// Examples: null gives Blank, -0.5 Negative, 0 Zero, 2 Positive.
            /// </summary>
            private FieldStatus GetStatus(decimal? value)
            {
                if (!value.HasValue)
                    return FieldStatus.Blank;
                if (value < 0M)
                    return FieldStatus.Negative;
                if (value > 0M)
                    return FieldStatus.Positive;
                return FieldStatus.Zero;
            }

            public override string ToString()
            {
                // Renders a row as e.g. "43: Positive-Positive-Positive ->
                // InventoryAdjustmentScenarioOK".
                return string.Format("{0}: {1}-{2}-{3} -> {4}", this.Scenario, this.QuantityStatus, this.UnitCostStatus, this.AmountStatus, this.Message);
            }
        }

        private class QuantityUnitCostAmountValidator
        {
            /// <summary>
            /// Holds 64 rows, exactly one for each combination of the four statuses across three
            /// fields.
            /// </summary>
            private List<QuantityUnitCostAmountScenario> _scenarios = new List<QuantityUnitCostAmountScenario>();

            public QuantityUnitCostAmountValidator()
            {
                this.InitializeScenarios();
            }

            /// <summary>
            /// Steps: normalise the text of all three fields, classify them, find the row, then
            /// report an error, apply warning actions, or run the consistency check. The ref
            /// parameters carry any rewritten text back to the caller.
            /// </summary>
            public bool Validate(ref string rawQuantity, ref string rawUnitCost, ref string rawAmount, ImportRuleArgs e)
            {
                // ensure the values are valid for the current scenario 
                rawQuantity = this.ValidateDecimal(rawQuantity, 11, 3);
                rawUnitCost = this.ValidateDecimal(rawUnitCost, 11, 4);
                rawAmount = this.ValidateDecimal(rawAmount, 13, 2);

                // Text that ValidateDecimal rejected has become "" and so classifies as Blank,
                // e.g. a quantity of "abc" is treated as missing.
                decimal? quantity = rawQuantity.ToDecimal();
                decimal? unitCost = rawUnitCost.ToDecimal();
                decimal? amount = rawAmount.ToDecimal();

                QuantityUnitCostAmountScenario scenario = this.GetScenario(quantity, unitCost, amount);
                if (scenario == null)
                {
                    return true;
                }

                // Error rows leave the text unchanged and append the scenario number as a
                // parameter for the message.
                if (scenario.Severity == Severity.Error)
                {
                    e.SetErrorCode(scenario.Message);
                    e.Result.AppendParameter("Scenario #" + scenario.Scenario);
                    return false;
                }

                // Warning rows apply actions in order, so the unit cost action sees an already
                // replaced quantity. The method still returns false so the warning is reported,
                // and the caller writes the new text back.
                if (scenario.Severity == Severity.Warning)
                {
                    e.SetWarningCode(scenario.Message);
                    e.Result.AppendParameter("Scenario #" + scenario.Scenario);

                    if (scenario.QuantityAction != null)
                        rawQuantity = scenario.QuantityAction(rawQuantity, rawUnitCost, rawAmount);
                    if (scenario.UnitCostAction != null)
                        rawUnitCost = scenario.UnitCostAction(rawQuantity, rawUnitCost, rawAmount);
                    if (scenario.AmountAction != null)
                        rawAmount = scenario.AmountAction(rawQuantity, rawUnitCost, rawAmount);

                    return false;
                }

                // Rows labelled OK get Info severity (GetSeverity falls through on 'O') and reach
                // here. For scenario 61, quantity -3, unit cost 2.5 and amount -10.00 give -7.50
                // against -10.00, so this branch runs.
                if (scenario.CheckForWarning29 && decimal.Round(quantity.Value * unitCost.Value, 2) != decimal.Round(amount.Value, 2))
                {
                    // Unit cost is rederived from amount and quantity, e.g. -10.00 / -3 gives
                    // "3.3333", and reported as W29; the caller stores the new cost.
                    rawUnitCost = (amount.Value / quantity.Value).ToString("0.0000");
                    e.SetWarningCode(this.GetMessage("W29"));
                    e.Result.AppendParameter("Scenario #" + scenario.Scenario);
                    return false;
                }

                return true;
            }

            private string ValidateDecimal(string value, int beforeDecimal, int decimalPlace)
            {
                // Blank stays blank so it classifies as Blank instead of Zero.
                if (string.IsNullOrEmpty(value))
                    return "";

                // Everything except minus, point and digits is removed, e.g. "$1,234.50" becomes
                // "1234.50".
                string clean = Regex.Replace(value, "[^\\-.0-9]", "");
                decimal? converted = clean.ToDecimal();

                // The point's index equals the number of characters before it, e.g.
                // "123456789012.5" has 12, over the limit of 11, so it becomes "".
                if (!converted.HasValue || clean.IndexOf('.') > beforeDecimal)
                    return "";

                // The pattern is built from "0." and decimalPlace, and the value is re-rendered
                // with it, so differently written inputs reach the table in one form.
                string pattern = ("0.").Append("0", decimalPlace);
                return converted.Value.ToString(pattern);
            }

            private void InitializeScenarios()
            {
                // Each row's label picks severity by its first letter and the code through
                // GetMessage; actions are given in quantity, unit cost, amount order.
                this.AddScenario(1, "E17", FieldStatus.Blank, FieldStatus.Blank, FieldStatus.Blank);
                this.AddScenario(2, "E17", FieldStatus.Blank, FieldStatus.Blank, FieldStatus.Zero);
                // Amount alone: quantity and unit cost are set to "0" and the row is a warning.
                this.AddScenario(3, "W21", FieldStatus.Blank, FieldStatus.Blank, FieldStatus.Positive, this.SubstitudeZero, this.SubstitudeZero, null);
                this.AddScenario(4, "W21", FieldStatus.Blank, FieldStatus.Blank, FieldStatus.Negative, this.SubstitudeZero, this.SubstitudeZero, null);
                this.AddScenario(5, "E17", FieldStatus.Blank, FieldStatus.Zero, FieldStatus.Blank);
                this.AddScenario(6, "E17", FieldStatus.Blank, FieldStatus.Zero, FieldStatus.Zero);
                this.AddScenario(7, "W22", FieldStatus.Blank, FieldStatus.Zero, FieldStatus.Positive, this.SubstitudeZero, null, null);
                this.AddScenario(8, "W22", FieldStatus.Blank, FieldStatus.Zero, FieldStatus.Negative, this.SubstitudeZero, null, null);
                this.AddScenario(9, "E17", FieldStatus.Blank, FieldStatus.Positive, FieldStatus.Blank);
                this.AddScenario(10, "E17", FieldStatus.Blank, FieldStatus.Positive, FieldStatus.Zero);
                // Unit cost and amount without quantity: quantity is derived, e.g. amount 10.00
                // and unit cost 2.5000 give 4.000.
                this.AddScenario(11, "W23", FieldStatus.Blank, FieldStatus.Positive, FieldStatus.Positive, this.RecalculateQuantity, null, null);
                this.AddScenario(12, "W23", FieldStatus.Blank, FieldStatus.Positive, FieldStatus.Negative, this.RecalculateQuantity, null, null);
                this.AddScenario(13, "E17", FieldStatus.Blank, FieldStatus.Negative, FieldStatus.Blank);
                this.AddScenario(14, "E17", FieldStatus.Blank, FieldStatus.Negative, FieldStatus.Zero);
                this.AddScenario(15, "E17", FieldStatus.Blank, FieldStatus.Negative, FieldStatus.Positive);
                this.AddScenario(16, "E17", FieldStatus.Blank, FieldStatus.Negative, FieldStatus.Negative);
                this.AddScenario(17, "E17", FieldStatus.Zero, FieldStatus.Blank, FieldStatus.Blank);
                this.AddScenario(18, "E17", FieldStatus.Zero, FieldStatus.Blank, FieldStatus.Zero);
                this.AddScenario(19, "W24", FieldStatus.Zero, FieldStatus.Blank, FieldStatus.Positive, null, this.SubstitudeZero, null);
                this.AddScenario(20, "W24", FieldStatus.Zero, FieldStatus.Blank, FieldStatus.Negative, null, this.SubstitudeZero, null);
                this.AddScenario(21, "E17", FieldStatus.Zero, FieldStatus.Zero, FieldStatus.Blank);
                this.AddScenario(22, "E17", FieldStatus.Zero, FieldStatus.Zero, FieldStatus.Zero);
                this.AddScenario(23, "OK", FieldStatus.Zero, FieldStatus.Zero, FieldStatus.Positive);
                this.AddScenario(24, "OK", FieldStatus.Zero, FieldStatus.Zero, FieldStatus.Negative);
                this.AddScenario(25, "E17", FieldStatus.Zero, FieldStatus.Positive, FieldStatus.Blank);
                this.AddScenario(26, "E17", FieldStatus.Zero, FieldStatus.Positive, FieldStatus.Zero);
                this.AddScenario(27, "E17", FieldStatus.Zero, FieldStatus.Positive, FieldStatus.Positive);
                this.AddScenario(28, "E17", FieldStatus.Zero, FieldStatus.Positive, FieldStatus.Negative);
                this.AddScenario(29, "E17", FieldStatus.Zero, FieldStatus.Negative, FieldStatus.Blank);
                this.AddScenario(30, "E17", FieldStatus.Zero, FieldStatus.Negative, FieldStatus.Zero);
                this.AddScenario(31, "E17", FieldStatus.Zero, FieldStatus.Negative, FieldStatus.Positive);
                this.AddScenario(32, "E17", FieldStatus.Zero, FieldStatus.Negative, FieldStatus.Negative);
                this.AddScenario(33, "W25", FieldStatus.Positive, FieldStatus.Blank, FieldStatus.Blank, null, this.SubstitudeZero, this.SubstitudeZero);
                this.AddScenario(34, "W24", FieldStatus.Positive, FieldStatus.Blank, FieldStatus.Zero, null, this.SubstitudeZero, null);
                // Quantity and positive amount without unit cost: unit cost is derived, e.g. 10.00
                // / 4.000 gives 2.5000.
                this.AddScenario(35, "W26", FieldStatus.Positive, FieldStatus.Blank, FieldStatus.Positive, null, this.RecalculateUnitCost, null);
                this.AddScenario(36, "E17", FieldStatus.Positive, FieldStatus.Blank, FieldStatus.Negative);
                this.AddScenario(37, "W27", FieldStatus.Positive, FieldStatus.Zero, FieldStatus.Blank, null, null, this.SubstitudeZero);
                this.AddScenario(38, "OK", FieldStatus.Positive, FieldStatus.Zero, FieldStatus.Zero);
                this.AddScenario(39, "E17", FieldStatus.Positive, FieldStatus.Zero, FieldStatus.Positive);
                this.AddScenario(40, "E17", FieldStatus.Positive, FieldStatus.Zero, FieldStatus.Negative);
                // Quantity and unit cost without amount: amount is derived, e.g. 3.000 times
                // 2.5000 gives 7.50.
                this.AddScenario(41, "W28", FieldStatus.Positive, FieldStatus.Positive, FieldStatus.Blank, null, null, this.RecalculateAmount);
                this.AddScenario(42, "E17", FieldStatus.Positive, FieldStatus.Positive, FieldStatus.Zero);
                this.AddScenario(43, "OK", FieldStatus.Positive, FieldStatus.Positive, FieldStatus.Positive);
                this.AddScenario(44, "E17", FieldStatus.Positive, FieldStatus.Positive, FieldStatus.Negative);
                this.AddScenario(46, "E17", FieldStatus.Positive, FieldStatus.Negative, FieldStatus.Blank);
                this.AddScenario(47, "E17", FieldStatus.Positive, FieldStatus.Negative, FieldStatus.Zero);
                this.AddScenario(48, "E17", FieldStatus.Positive, FieldStatus.Negative, FieldStatus.Positive);
                this.AddScenario(49, "E17", FieldStatus.Positive, FieldStatus.Negative, FieldStatus.Negative);
                this.AddScenario(50, "W25", FieldStatus.Negative, FieldStatus.Blank, FieldStatus.Blank, null, this.SubstitudeZero, this.SubstitudeZero);
                this.AddScenario(51, "W24", FieldStatus.Negative, FieldStatus.Blank, FieldStatus.Zero, null, this.SubstitudeZero, null);
                this.AddScenario(52, "E17", FieldStatus.Negative, FieldStatus.Blank, FieldStatus.Positive);
                this.AddScenario(53, "W26", FieldStatus.Negative, FieldStatus.Blank, FieldStatus.Negative, null, this.RecalculateUnitCost, null);
                this.AddScenario(54, "W27", FieldStatus.Negative, FieldStatus.Zero, FieldStatus.Blank, null, null, this.SubstitudeZero);
                this.AddScenario(55, "OK", FieldStatus.Negative, FieldStatus.Zero, FieldStatus.Zero);
                this.AddScenario(56, "E17", FieldStatus.Negative, FieldStatus.Zero, FieldStatus.Positive);
                this.AddScenario(57, "E17", FieldStatus.Negative, FieldStatus.Zero, FieldStatus.Negative);
                this.AddScenario(58, "W28", FieldStatus.Negative, FieldStatus.Positive, FieldStatus.Blank, null, null, this.RecalculateAmount);
                this.AddScenario(59, "E17", FieldStatus.Negative, FieldStatus.Positive, FieldStatus.Zero);
                this.AddScenario(60, "E17", FieldStatus.Negative, FieldStatus.Positive, FieldStatus.Positive);
                // The flag is set on the returned row, which is why AddScenario returns it.
                this.AddScenario(61, "OK", FieldStatus.Negative, FieldStatus.Positive, FieldStatus.Negative).CheckForWarning29 = true;
                this.AddScenario(63, "E17", FieldStatus.Negative, FieldStatus.Negative, FieldStatus.Blank);
                this.AddScenario(64, "E17", FieldStatus.Negative, FieldStatus.Negative, FieldStatus.Zero);
                this.AddScenario(65, "E17", FieldStatus.Negative, FieldStatus.Negative, FieldStatus.Positive);
                this.AddScenario(66, "E17", FieldStatus.Negative, FieldStatus.Negative, FieldStatus.Negative);
            }

            private QuantityUnitCostAmountScenario AddScenario(int scenario, string message,
                FieldStatus quantityStatus, FieldStatus unitCostStatus, FieldStatus amountStatus)
            {
                // Shorthand for rows with no actions.
                return this.AddScenario(scenario, message,
                    quantityStatus, unitCostStatus, amountStatus,
                    null, null, null);
            }

            private QuantityUnitCostAmountScenario AddScenario(int scenario, string message,
                FieldStatus quantityStatus, FieldStatus unitCostStatus, FieldStatus amountStatus,
                FieldAction quantityAction, FieldAction unitCostAction, FieldAction amountAction)
            {
                // Severity and code are resolved once here, so the label strings are not kept on
                // the row.
                QuantityUnitCostAmountScenario q = new QuantityUnitCostAmountScenario(scenario, this.GetSeverity(message), this.GetMessage(message),
                  quantityStatus, unitCostStatus, amountStatus, quantityAction, unitCostAction, amountAction);
                _scenarios.Add(q);
                return q;
            }

            /// <summary>
            /// Maps a table label to its validation code, ignoring case; an unknown label throws
            /// ArgumentException, so a row with a new label needs a case here.
            /// </summary>
            private ValidationCodes GetMessage(string number)
            {
                switch (number.ToUpper())
                {
                    case "OK": return ValidationCodes.InventoryAdjustmentScenarioOK;
                    case "E17": return ValidationCodes.InventoryAdjustmentScenario17;
                    case "W21": return ValidationCodes.InventoryAdjustmentScenario21;
                    case "W22": return ValidationCodes.InventoryAdjustmentScenario22;
                    case "W23": return ValidationCodes.InventoryAdjustmentScenario23;
                    case "W24": return ValidationCodes.InventoryAdjustmentScenario24;
                    case "W25": return ValidationCodes.InventoryAdjustmentScenario25;
                    case "W26": return ValidationCodes.InventoryAdjustmentScenario26;
                    case "W27": return ValidationCodes.InventoryAdjustmentScenario27;
                    case "W28": return ValidationCodes.InventoryAdjustmentScenario28;
                    case "W29": return ValidationCodes.InventoryAdjustmentScenario29;
                    default: throw new ArgumentException("Message number not supported: " + number, "number");
                }
            }

            private Severity GetSeverity(string number)
            {
                if (!string.IsNullOrEmpty(number))
                {
                    switch (number.ToUpper()[0])
                    {
                        case 'E': return Severity.Error;
                        case 'W': return Severity.Warning;
                        case 'I': return Severity.Info;
                    }
                }

                return Severity.Info;
            }

            private QuantityUnitCostAmountScenario GetScenario(decimal? quantity, decimal? unitCost, decimal? amount)
            {
                // Because each status triple appears once in the table, the first match is the
                // only match.
                return _scenarios.FirstOrDefault(x => x.IsMatch(quantity, unitCost, amount));
            }

            private string SubstitudeZero(string quantity, string unitCost, string amount)
            {
                // Returns "0" whatever the inputs.
                return "0";
            }

            private string RecalculateQuantity(string quantity, string unitCost, string amount)
            {
                // Used only on rows where unit cost is Positive, so the divisor is non-zero; e.g.
                // 10.00 / 2.5000 gives "4.000".
                return (amount.ToDecimal(0M) / unitCost.ToDecimal(0M)).ToString("0.000");
            }

            private string RecalculateUnitCost(string quantity, string unitCost, string amount)
            {
                // Used only on rows where quantity is Positive or Negative; e.g. -15.00 / -6.000
                // gives "2.5000".
                return (amount.ToDecimal(0M) / quantity.ToDecimal(0M)).ToString("0.0000");
            }

            private string RecalculateAmount(string quantity, string unitCost, string amount)
            {
                // Multiplies quantity by unit cost and renders two decimals; e.g. -2.000 times
                // 1.2500 gives "-2.50".
                return (quantity.ToDecimal(0M) * unitCost.ToDecimal(0M)).ToString("0.00");
            }
        }
    }
}
