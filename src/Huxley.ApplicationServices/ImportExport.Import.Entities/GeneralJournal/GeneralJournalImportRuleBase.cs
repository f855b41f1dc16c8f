/*
 * Validates the cells of an imported general journal before they are saved, as an abstract base
 * for rule sets over an aggregate type T. The constructor registers per-property callbacks with an
 * ImportValidationManager. Each callback receives the cell value by ref, may rewrite it (for
 * example replacing a code with an internal id) and records failure codes on the ImportRuleArgs.
 * Header-level rules scan every journal line through GeneralJournalImportService, reading and
 * writing cells by name and row, while the other rules act on one value. A TaxCodeValidated flag
 * in the status cache makes the tax code pass run once, and later rules read it to know whether
 * TaxCodeId cells already hold ids or still hold codes.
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
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.ValidationFramework;
using VALNEVIK.Huxley.Utilities.ARLive.Account;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities.GeneralJournal
{
    internal abstract class GeneralJournalImportRuleBase<T> : StatusCache
        where T : class, IAggregateRoot
    {
        #region Fields

        private GeneralJournalImportService _journalService;
        private readonly ImportValidationManager<T> _validationManager;
        /// <summary>
        /// Static, so one validator is shared by every rule object of the same closed type T;
        /// GetMultiCurrencyValidator creates it on first use and Reset drops it.
        /// </summary>
        private static MultiCurrencyTransactionImportValidator _multiCurrencyImportValidator;
        /// <summary>
        /// Lookups are cached per identifier, including null results, so a repeated unknown
        /// category or job is fetched from its service only once per rule object.
        /// </summary>
        private readonly Dictionary<string, ICategory> _categoryCache = new Dictionary<string, ICategory>();
        private readonly Dictionary<string, IJob> _jobCache = new Dictionary<string, IJob>();

        protected const string CACHE_TAXCODE_FLAG = "TaxCodeState";
        protected const string VALID_DECIMAL_FORMAT = "13.2";
        protected const string SALE_KEY = "S";
        protected const string PURCHASE_KEY = "P";
        protected const string EMPTY = "";
        protected const string Y = "Y";
        protected const string ZERO= "0";
        /// <summary>
        /// Supplied by derived classes: given the number of AccountId values, returns the amount
        /// text for each line at the same index, which ImportAccountNumberValidation uses to allow
        /// a blank account only on a line without an amount.
        /// </summary>
        protected abstract Func<int, IList<string>> GetAllAmountValuesFunc { get; }

        #endregion

        #region Properties
        /// <summary>
        /// True once ValidateTaxCodeId has run its header pass; from then on TaxCodeId cells hold
        /// numeric tax code ids rather than the imported codes.
        /// </summary>
        protected bool TaxCodeValidated
        {
            get => GetCache(CACHE_TAXCODE_FLAG);
            set => SetCache(CACHE_TAXCODE_FLAG, value);
        }
        
        private TaxCodeHelper _taxCodeHelper;

        protected TaxCodeHelper TaxCodeHelper
        {
            // Built lazily from the service cache's tax code map on first access and then reused
            // for the life of this object.
            get => _taxCodeHelper ?? (_taxCodeHelper = new TaxCodeHelper(_journalService.Cache?.GetItemMap<ITaxCode>()));
        }

        protected GeneralJournalImportService JournalService => _journalService;

        public ImportValidationManager<T> ValidationManager => _validationManager;

        #endregion

        #region Constructors

        /// <summary>
        /// InitStatusCache and InitImportRules reach virtual methods from the base constructor, so
        /// overrides in derived classes run before the derived constructor body and must not rely
        /// on fields that body sets.
        /// </summary>
        public GeneralJournalImportRuleBase(ICompanyFile cf, GeneralJournalImportService importService)
        {
            _journalService = importService;
            _validationManager = new ImportValidationManager<T>(cf);
            InitStatusCache();
            InitImportRules();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Resets the tax code flag and lets derived classes reset their own status entries through
        /// InitAdditionalStatus.
        /// </summary>
        internal void InitStatusCache()
        {
            TaxCodeValidated = false;
            InitAdditionalStatus();
        }

        internal virtual void InitAdditionalStatus() { }

        internal MultiCurrencyTransactionImportValidator GetMultiCurrencyValidator() => _multiCurrencyImportValidator ??
                                      (_multiCurrencyImportValidator = new MultiCurrencyTransactionImportValidator(_journalService, _journalService.IsForeignTransaction));

        /// <summary>
        /// Init Import Entry Rules
        /// </summary>
        public virtual void InitImportRules()
        {
            // Several rules (account, amount, tax code, LCT and category) do their work only when
            // e.IsHeader is true and then scan every line. ValidationLineAmount calls
            // IsValidTaxCode and ValidateLctAmount reads TaxCodeValidated, so their outcome
            // depends on whether the tax code pass has already rewritten TaxCodeId cells. Memo
            // gets two rules: a null-or-empty replacement and a maximum-length check.
            _validationManager.AddImportRule(VerifyCurrencyCode, Severity.Error, "CurrencyCode", true);
            _validationManager.AddImportRule(ValidateExchangeRate, Severity.Error, "ExchangeRate", true);
            _validationManager.AddImportRule(Validate13PeriodDate, Severity.Error, "DateOccurred");
            _validationManager.AddImportRule(CommonImportRules.ReplaceNullOrEmpty, Severity.Completion, "Memo", ValidationCodes.NoError);
            _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, "Memo", ValidationCodes.StringMaxLength);
            _validationManager.AddImportRule(ValidateGSTSelection, Severity.Warning, "BasReportType");
            _validationManager.AddImportRule(ImportAccountNumberValidation, Severity.Error, "AccountId");
            _validationManager.AddImportRule(ValidationLineAmount, Severity.Error, "Amount", true);
            _validationManager.AddImportRule(ValidateTaxCodeId, Severity.Warning, "TaxCodeId", true);
            _validationManager.AddImportRule(ValidateTaxAmount, Severity.Error, "EffectiveTaxAmount", true);
            _validationManager.AddImportRule(ValidateJobId, Severity.Warning, "JobId");
            _validationManager.AddImportRule(ValidateLctAmount, Severity.Error, "LCTAmount", true);
            _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, "Description", ValidationCodes.StringMaxLength);
            _validationManager.AddImportRule(VerifyValidCategory, Severity.Warning, "CategoryId", true);
        }

        private bool ValidateExchangeRate(ref string value, ImportRuleArgs e) => GetMultiCurrencyValidator().ValidateExchangeRate(ref value, e);

        /// <summary>
        /// Clears the tax code flag so the next header pass resolves codes again, then resets and
        /// discards the shared multi-currency validator so the next call builds a fresh one.
        /// </summary>
        public virtual void Reset()
        {
            TaxCodeValidated = false;
            GetMultiCurrencyValidator().Reset();
            _multiCurrencyImportValidator = null;
        }

        /// <summary>
        /// Triggers the tax code pass with a throwaway value if it has not run yet. The record
        /// counts as invalid only when that pass added a result of Error severity, so warnings such
        /// as an unsuitable tax code type still let the amount check go on. Once the flag is set,
        /// it returns true without looking at earlier results.
        /// </summary>
        protected bool IsValidTaxCode(ImportRuleArgs e)
        {
            var isValid = true;
            if (!TaxCodeValidated)
            {
                var value = "";
                if (!ValidateTaxCodeId(ref value, e))
                {
                    if (e.Results.Any(x => x.Severity == Severity.Error))
                        isValid = false;
                }
            }
            return isValid;
        }

        /// <summary>
        /// Blanks the tax code and zeroes every tax amount cell of one row. It is used when a row
        /// has no tax code or its tax code fails a check, so no stale tax amounts stay with it.
        /// </summary>
        protected virtual void ClearTaxAllocation(int recordIndex)
        {
            _journalService.SetCellValue("TaxCodeId", recordIndex, EMPTY);
            _journalService.SetCellValue("EffectiveTaxAmount", recordIndex, ZERO);
            _journalService.SetCellValue("ImportDutyAmount", recordIndex, ZERO);
            _journalService.SetCellValue("LCTAmount", recordIndex, ZERO);
            _journalService.SetCellValue("NonGSTAmount", recordIndex, ZERO);
            _journalService.SetCellValue("EffectiveTaxAmountForeign", recordIndex, ZERO);
        }

        protected ITaxCode GetTaxCodeById(string id)
        {
            // Non-numeric text falls back to 0 through ToInteger, and the helper is then asked to
            // resolve that id.
            var taxInt = id.ToInteger(0);
            return TaxCodeHelper?.GetTaxCodeById(taxInt);
        }

        /// <summary>
        /// Checks run in order and the first failure wins: more than three characters, then
        /// characters other than letters, digits and hyphen, then an unknown code. For example,
        /// "ABCD" reports TaxCodeIdTooLong without being looked up.
        /// </summary>
        private ValidationCodes IsTaxCodeValid(string lineValue)
        {
            if (lineValue.Length > 3)
                return ValidationCodes.TaxCodeIdTooLong;
            if (!Regex.IsMatch(lineValue, @"^[a-zA-Z0-9\-]*$"))
                return ValidationCodes.InvalidTaxCodeIdCharacters;
            if (GetTaxCodeByCode(lineValue) == null)
                return ValidationCodes.InvalidTaxCodeId;
            return ValidationCodes.NoError;
        }

        protected ITaxCode GetTaxCodeByCode(string code)
        {
            return TaxCodeHelper?.GetTaxCodeByCode(code);
        }

        /// <summary>
        /// Sorts text into blank, parseable or not parseable; decimalValue stays zero unless the
        /// result is IsValid.
        /// </summary>
        protected virtual FieldStatus ValidateDecimalField(string value, out decimal decimalValue)
        {
            decimalValue = decimal.Zero;
            if (string.IsNullOrEmpty(value))
                return FieldStatus.IsBlank;

            var validValue = value.ToDecimal();
            if (validValue.HasValue)
            {
                decimalValue = validValue.Value;
                return FieldStatus.IsValid;
            }

            return FieldStatus.IsInvalid;
        }
        
        protected bool VerifyCurrencyCode(ref string value, ImportRuleArgs e) => GetMultiCurrencyValidator().ValidateCurrency(ref value, e);

        /// <summary>
        /// Only checks the text against VALID_DECIMAL_FORMAT through IsValidDecimal; derived
        /// classes can override it to add amount rules.
        /// </summary>
        protected virtual bool ValidateTaxAmount(ref string value, ImportRuleArgs e)
        {
            if (!value.IsValidDecimal(VALID_DECIMAL_FORMAT))
            {
                e.Result.Code = ValidationCodes.InvalidDecimal;
                e.Result.Severity = Severity.Error;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Header-only balance check across all lines. Debits contribute amount minus tax and
        /// credits amount plus tax; for example, a debit of 110 with tax 10 and a credit of 90 with
        /// tax 10 both total 100 and balance. The first unparseable Amount stops the scan with a
        /// debit- or credit-specific error.
        /// </summary>
        protected virtual bool ValidationLineAmount(ref string value, ImportRuleArgs e)
        {
            if (!IsValidTaxCode(e))
                return false;

            if (!e.IsHeader)
                return true;

            var debitTotal = 0m;
            var creditTotal = 0m;
            for (var i = 0; i < _journalService.GetCount(); i++)
            {
                // A line is a credit only when IsCredit is exactly "Y"; anything else, including
                // blank, is treated as a debit.
                var isCredit = GetValue("IsCredit", i, EMPTY) == Y;
                if (ValidateDecimalField(GetValue("Amount", i, EMPTY), out var amountValue) != FieldStatus.IsValid)
                {
                    var errorCode = isCredit ? ValidationCodes.InvalidLineTotalAmountForCreditField : ValidationCodes.InvalidLineTotalAmountForDebitField;
                    e.Results.Add(new ValidationResult(errorCode, Severity.Error){Severity = Severity.Error});
                    return false;
                }
                // Unparseable or blank tax amounts count as zero here rather than failing the
                // line.
                var taxAmount = GetDecimalValue("EffectiveTaxAmount", i, ZERO);
                debitTotal += isCredit ? decimal.Zero : amountValue - taxAmount;
                creditTotal += isCredit ? amountValue + taxAmount : decimal.Zero;
            }

            if (debitTotal != creditTotal)
            {
                e.Results.Add(new ValidationResult(ValidationCodes.LineTotalAmountsNotBalanced, Severity.Error){Severity = Severity.Error});
                return false;
            }

            // Returns false if any earlier rule on this record left a result other than NoError,
            // even when the totals balance.
            return !e.Results.Any(x => x.Code != ValidationCodes.NoError);
        }

        /// <summary>
        /// Header-only: resolves each line's AccountId to an account and rewrites it to the
        /// internal id, stopping at the first failure.
        /// </summary>
        public virtual bool ImportAccountNumberValidation(ref string value, ImportRuleArgs e)
        {
            if (!e.IsHeader)
                return true;

            var accIdList = _journalService.GetAllLineValues("AccountId").ToList();
            var accIdAmounts = GetAllAmountValuesFunc(accIdList.Count);

            for (var id = 0; id < accIdList.Count; id++)
            {
                if (string.IsNullOrEmpty(accIdList[id]) && !string.IsNullOrEmpty(accIdAmounts[id]))
                {
                    e.Result.Code = ValidationCodes.MissingTransactionAccountNumber;
                    return false;
                }

                // With alphanumeric identifiers the text is looked up as it stands; otherwise it
                // is first formatted by AccountUtility.GetFormattedAccountNumber, whose null
                // result is reported as MissingAccountNumber.
                var isAlphaAccountidentifier = _journalService.UseAlphaAccountIdentifier(e.CompanyFile);

                string accountNumber = null;

                if (isAlphaAccountidentifier)
                {
                    accountNumber = accIdList[id];
                }
                else
                {
                    accountNumber = AccountUtility.GetFormattedAccountNumber(accIdList[id]);
                    if (accountNumber == null)
                    {
                        e.Result.Code = ValidationCodes.MissingAccountNumber;
                        return false;
                    }
                }

                var account = _journalService.Cache.GetItemList<IAccount>()
                    .GetAccountByIdentifier(accountNumber);
                if (account == null)
                {
					e.Result.Code = ValidationCodes.InvalidAccountNumber;
                    return false;
                }

                // Row 0 is the header's own value and goes back through the ref parameter; later
                // rows are written as detail lines, whose index is one less than their position in
                // the AccountId list.
                if (id == 0)
                    value = account.Id.ToString();
                else
                    //need to set back to list as pulling it out in Array is just a copy not an actual reference
                    _journalService.SetDetailLineValue("AccountId", id - 1, account.Id.ToString());
            }

            return true;
        }

        /// <summary>
        /// Unparseable text counts as zero, so it reports no amount.
        /// </summary>
        protected bool HasAmount(string name, int index, string defaultValue)
        {
	        return GetDecimalValue(name, index, defaultValue) != decimal.Zero;
        }
        protected decimal GetDecimalValue(string name, int index, string defaultValue)
        {
            return GetValue(name, index, defaultValue).ToDecimal() ?? decimal.Zero;
        }
        
        protected string GetValue(string name, int index, string defaultValue = EMPTY)
        {
            return _journalService.GetCellValue(name, index, defaultValue);
        }

        /// <summary>
        /// Runs once per status cycle, on the header record. Each line's tax code text is checked,
        /// matched against its BAS report type and its non-GST, import duty and LCT amounts, and on
        /// success replaced by the tax code's id. A failing line has its tax allocation cleared and
        /// the loop moves on. The flag is set before the loop, so later calls return true without
        /// rescanning even if some lines failed.
        /// </summary>
        internal virtual bool ValidateTaxCodeId(ref string value, ImportRuleArgs e)
        {
            if (!e.IsHeader || TaxCodeValidated)
                return true;

            TaxCodeValidated = true;

            for (var i = 0; i < _journalService.GetCount(); i++)
            {
                var lineValue = GetValue("TaxCodeId", i, EMPTY);
                if (string.IsNullOrEmpty(lineValue))
                {
                    ClearTaxAllocation(i);
                    continue;
                }

                //Check amount fields for what tax amounts we want to validate against.
                var validationRules = new List<Tuple<TaxCodeHelper.TaxCodeCategory?, bool?, ValidationCodes?>>();
                var hasNonGST = HasAmount("NonGSTAmount", i, EMPTY);
                var hasImportDuty = HasAmount("ImportDutyAmount", i, EMPTY);
                var hasLCT = HasAmount("LCTAmount", i, EMPTY);
                // Each tuple pairs a tax category with whether the line carries an amount of that
                // kind and the code to report when the tax code does not suit it.
                validationRules.Add(new Tuple<TaxCodeHelper.TaxCodeCategory?, bool?, ValidationCodes?>(TaxCodeHelper.TaxCodeCategory.Gst, hasNonGST, ValidationCodes.InvalidNonGSTTaxCodeId));
                validationRules.Add(new Tuple<TaxCodeHelper.TaxCodeCategory?, bool?, ValidationCodes?>(TaxCodeHelper.TaxCodeCategory.ImportDuty, hasImportDuty, ValidationCodes.InvalidImportDutyCodeId));
                validationRules.Add(new Tuple<TaxCodeHelper.TaxCodeCategory?, bool?, ValidationCodes?>(TaxCodeHelper.TaxCodeCategory.Lct, hasLCT, ValidationCodes.InvalidLCTCodeId));
                
                //Check for Valid TaxCode or none
                var validCode = IsTaxCodeValid(lineValue);
                // If IsTaxCodeValid reports a problem, the BAS check is skipped and the line goes
                // straight to ValidateTaxCodeType.
                if (validCode == ValidationCodes.NoError)
                {
                    validCode = GetBASReporting(lineValue, i);
                    //If an incorrect BasReporting is used in conjunction with a tax code then clear the allocation.
                    if (validCode != ValidationCodes.NoError)
                    {
                        ClearTaxAllocation(i);
                        // The object initializer runs after the constructor, so the stored
                        // severity is the one in braces: Error here, Warning at the type check
                        // below.
                        e.Results.Add(new ValidationResult(validCode, Severity.Error){Severity = Severity.Error});
                        continue;
                    }
                }

                //Check if the Tax Code is valid for the various amounts.
                var validType = TaxCodeHelper.ValidateTaxCodeType(validationRules, lineValue, TaxCodeHelper.ImportType.Journal, _journalService.IsHuxleyFormat);
                if (validType != ValidationCodes.NoError)
                {
                    ClearTaxAllocation(i);
                    e.Results.Add(new ValidationResult(validType, Severity.Error){Severity = Severity.Warning});
                    continue;
                }

                //Set the valid Code.
                var taxCode = GetTaxCodeByCode(lineValue);
                // Only the row being validated returns the id through value; every row, including
                // that one, also gets the id written to its cell.
                if (i == e.RecordIndex)
                    value = taxCode.Id.ToString();
                _journalService.SetCellValue("TaxCodeId", i, taxCode.Id.ToString());
            }

            // When several results exist, placeholder NoError entries are dropped so only real
            // failures remain; the pass succeeds only if none are left.
            if (e.Results.HasMoreThanOneItem())
            {
                e.Results.RemoveItems(x => x.Code == ValidationCodes.NoError);
            }

            return e.Results.All(x => x.Code == ValidationCodes.NoError);
        }
        
        /// <summary>
        /// Compares the line's BasReportType with the categories of the tax code's children: an LCT
        /// child conflicts with "P", and a GST or import duty child conflicts with "S". Any other
        /// report type, including blank or "None", never conflicts.
        /// </summary>
        private ValidationCodes GetBASReporting(string lineValue, int recordIndex)
        {
            var value = GetValue("BasReportType", recordIndex, EMPTY);

            var taxCode = GetTaxCodeByCode(lineValue);

            if (taxCode == null)
                return ValidationCodes.InvalidTaxCodeId;

            foreach (var childTaxCode in TaxCodeHelper.GetChildTaxCodes(taxCode))
            {
                var codeType = TaxCodeHelper.GetTaxCodeCategory(childTaxCode.CodeType);
                switch (codeType)
                {
                    case TaxCodeHelper.TaxCodeCategory.Lct:
                        if (value == PURCHASE_KEY)
                            return ValidationCodes.ImportMismatchBASReportTypeWithTaxCode;
                        break;
                    case TaxCodeHelper.TaxCodeCategory.Gst:
                    case TaxCodeHelper.TaxCodeCategory.ImportDuty:
                        if (value == SALE_KEY)
                            return ValidationCodes.ImportMismatchBASReportTypeWithTaxCode;
                        break;
                }
            }
            return ValidationCodes.NoError;
        }

        /// <summary>
        /// Validate 13 Period Date
        /// </summary>
        /// <param name="value"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool Validate13PeriodDate(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                var ap = _journalService.Cache.GetAccountingProperties();
                var dateValue = value;
                // In a 13-period year a leading "*" on the date is stripped before the text is
                // parsed with the company file's culture.
                if (ap.NumberPeriods == 13)
                {
                    dateValue = dateValue.TrimStart(new char[] { '*' });
                }
                var date = dateValue.ToDateTime(_journalService.GetCompanyFile().Culture.CultureInfo);
                // Failures are checked in order (unparseable, before the conversion date, before
                // the lock period date), and each blanks the value before returning false. Blank
                // dates pass untouched.
                if (!date.HasValue)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.InvalidDateOccurred;
                    return false;
                }

                if (date < ap.ConvertDate)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.DateOccurredBeforeConvertDate;
                    return false;
                }

                if (date < _journalService.GetCompanyFile().LockPeriodDate(_journalService.Cache.GetCompanyPreferences()))
                {
                    value = "";
                    e.Result.Code = ValidationCodes.DateOccurredBeforeLockPeriodDate;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Validate JobId
        /// </summary>
        /// <param name="value"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool ValidateJobId(ref string value, ImportRuleArgs e)
        {
            // A blank job passes; a known identifier is replaced by the job's internal id, and an
            // unknown one is blanked and reported.
            if (!string.IsNullOrEmpty(value))
            {
                var job = GetJobByIdentifier(value);
                if (job == null)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.InvalidJob;
                    return false;
                }

                // keep the actual ID
                value = job.Id.ToString();
            }

            return true;
        }
        
        /// <summary>
        /// Validate that LCT Amounts are only present together with a NonGST TaxCode
        /// </summary>
        /// <param name="value"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool ValidateLctAmount(ref string value, ImportRuleArgs e)
        {
            // Header-only: every line's LCT amount must parse, and a non-zero amount is refused
            // when its tax code resolves to a type other than NonGst. A tax code that cannot be
            // resolved does not block it.
            if (!e.IsHeader)
                return true;

            for (var i = 0; i < _journalService.GetCount(); i++)
            {
                var lctValue = GetValue("LCTAmount", i, EMPTY);
                var lctAmount = lctValue.FormatAndRoundDecimal();
                if (!lctAmount.HasValue)
                {
                    e.Result.Code = ValidationCodes.InvalidDecimal;
                    e.Result.Severity = Severity.Error;
                    return false;
                }

                if (lctAmount.Value != decimal.Zero)
                {
                    var taxCodeValue = GetValue("TaxCodeId", i, EMPTY);
                    // Once the tax code pass has run, TaxCodeId cells hold ids, otherwise codes,
                    // so the lookup method follows the flag.
                    var taxCode = TaxCodeValidated ? GetTaxCodeById(taxCodeValue) : GetTaxCodeByCode(taxCodeValue);
                    if(taxCode != null && taxCode.CodeType != TaxCodeType.NonGst)
                    {
						e.Result.Code = ValidationCodes.InvalidLCTCodeId;
                        e.Result.Severity = Severity.Error;
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Validate GST Selection. 
        /// Don't error out if no value specified. Export as None for Record in GST reports.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool ValidateGSTSelection(ref string value, ImportRuleArgs e)
        {
            // Normalises BasReportType. After upper-casing, "S" stays, any other text made only of
            // letters, digits and hyphens becomes "P", and anything else is blanked and reported.
            // For example, "s" gives "S", "x1" gives "P" and "a b" is rejected.
            var isInValid = false;
            if (!string.IsNullOrEmpty(value))
            {
                value = value.ToUpper();
                if (value != SALE_KEY)
                {
                    if (RegularExpressionMatchAlphaNumeric(value))
                    {
                        value = PURCHASE_KEY;
                        return true;
                    }
                    value = EMPTY;
                    isInValid = true;
                    e.Result.Code = ValidationCodes.InvalidBasReportType;
                }
            }

            // A blank or rejected value is derived from the AccountId cell read without a row
            // index. Income, OtherRevenue, SalesCostOfSales and OwnerEquity accounts give "P";
            // Expense, OtherExpense, Asset and Liability give "S"; any other type, or no account,
            // leaves "None".
            if (string.IsNullOrEmpty(value))
            {
                var accountId = _journalService.GetCellValue("AccountId");
                var cf = _journalService.GetCompanyFile();
                var accSrv = cf.Application.CreateService<IAccountService>(cf);

                value = "None";
                if (!string.IsNullOrEmpty(accountId))
                {
                    var accId = int.Parse(accountId);
                    var account = accSrv.GetItemById(accId);
                    if (account != null)
                    {
						if (account.AccountType == AccountType.Income || account.AccountType == AccountType.OtherRevenue ||
                            account.AccountType == AccountType.SalesCostOfSales || account.AccountType == AccountType.OwnerEquity)
                            value = PURCHASE_KEY;
                        else if (account.AccountType == AccountType.Expense || account.AccountType == AccountType.OtherExpense ||
                                account.AccountType == AccountType.Asset || account.AccountType == AccountType.Liability)
                            value = SALE_KEY;
                    }
                }
            }

            // False only for rejected input, even though value has by now been replaced with a
            // derived type.
            return !isInValid;
        }

        /// <summary>
        /// Verify Category Field is Valid
        /// </summary>
        /// <param name="value"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool VerifyValidCategory(ref string value, ImportRuleArgs e)
        {
            // Header-only: all lines end up with one category. When tracking is off every
            // CategoryId is cleared. Otherwise each line is resolved and the first valid category
            // is copied to every line. Problems are warnings, unless the preferences require a
            // category and none is valid.
            if (!e.IsHeader)
                return true;

            var categoryList = _journalService.GetAllLineValues("CategoryId").Select(c => new { Category = c, Code = ValidationCodes.NoError }).ToList();
            // Counts distinct non-blank entries as imported, before resolution, to detect mixed
            // categories.
            var categoryCount = categoryList.Select(x => x.Category).Distinct().Count(x => !string.IsNullOrEmpty(x));

            if (!_journalService.GetCompanyPreferences().TrackCategories)
            {
                _journalService.SetCellValues("CategoryId", value = EMPTY); //clear out the category list if the preferences is not set.
             
                if (categoryList.Any(x => !string.IsNullOrEmpty(x.Category)))
                {
                    e.Result.Code = ValidationCodes.InvalidCategoryUsageNotSet;
                    e.Result.Severity = Severity.Warning;
                    return false;
                }
                return true;
            }

            for (var i = 0; i < categoryList.Count; i++)
            {
                // Identifiers longer than 15 characters are not looked up. Blank entries resolve
                // to null and so are marked InvalidCategoryId.
                if (categoryList[i].Category?.Length > 15)
                {
                    categoryList[i] = new {Category = "", Code = ValidationCodes.InvalidShortCategory};
                }
                else
                {
                    var category = GetCategoryByIdentifier(categoryList[i].Category);
                    if (category == null)
                    {
                        categoryList[i] = new { Category = "", Code = ValidationCodes.InvalidCategoryId };
                    }
                    else
                    {
                        categoryList[i] = new {Category = category.Id.ToString(), Code = ValidationCodes.NoError};
                    }
                }  
            }

            // Example: with lines "A", "B" and blank, where A and B are known, A's id is written
            // to every line. categoryCount is 2, so AllCategoriesMustBeEqual is set, and one
            // InvalidCategoryId warning is added for the blank line.
            var firstCategory = categoryList.FirstOrDefault(x => x.Code == ValidationCodes.NoError);
            if (firstCategory == null)
            {
                _journalService.SetCellValues("CategoryId", value = EMPTY); //if no valid categories, clear out the category list.
              
                // With no valid category, an Error preference takes priority; otherwise a too-long
                // identifier is reported before an unknown one.
                if (_journalService.GetCompanyPreferences().RequireCategory == PreferencesUseCategoryTrackingAction.Error)
                {
                    e.Result.Code = ValidationCodes.RequireCategoryError;
                    e.Result.Severity = Severity.Error;
                }
                else if (categoryList.FirstOrDefault(x => x.Code == ValidationCodes.InvalidShortCategory) != null)
                {
                    e.Result.Code = ValidationCodes.InvalidShortCategory;
                    e.Result.Severity = Severity.Warning;
                }
                else
                {
                    e.Result.Code = ValidationCodes.InvalidCategoryId;
                    e.Result.Severity = Severity.Warning;
                }
                return false;
            }

            value = firstCategory.Category;
            _journalService.SetCellValues("CategoryId", firstCategory.Category);

            if (categoryCount > 1)
            {
                e.Result.Code = ValidationCodes.AllCategoriesMustBeEqual;
                e.Result.Severity = Severity.Warning;
            }

            // These validations appear once per page
            foreach (var validationCode in categoryList.Where(x => x.Code != ValidationCodes.NoError).Select(x => x.Code).Distinct())
            {
                // Each distinct line problem is added once, with Warning severity because the
                // braces override the constructor argument.
                e.Results.Add(new ValidationResult(validationCode, Severity.Error){Severity = Severity.Warning});
            }

            // Don't return error at this point, we allow it to be error free if all categories in the list are valid.
            if (e.Results.HasMoreThanOneItem())
            {
                e.Results.RemoveItems(x => x.Code == ValidationCodes.NoError);
            }

            // Success depends only on the main result code, so line warnings added to Results do
            // not fail the rule.
            return e.Result.Code == ValidationCodes.NoError;
        }

        /// <summary>
        /// Deletes every character other than A to Z, digits and hyphen, then compares the trimmed
        /// forms. The caller has already upper-cased the value. "AB-1" matches, and so does "AB "
        /// after trimming, while "A B" does not because its inner space is removed.
        /// </summary>
        private bool RegularExpressionMatchAlphaNumeric(string value)
        {
            //REGEX - characters not to be replaced.
            string regexKeepOnly = "[^A-Z0-9-]";

            string result = new Regex(regexKeepOnly).Replace(value, "");

            return value.ToString().Trim().Equals(result.ToString().Trim());
        }
        
        /// <summary>
        /// Blank identifiers return null without a lookup; a null result from the service is cached
        /// like any other.
        /// </summary>
        private ICategory GetCategoryByIdentifier(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
                return null;

            if (!_categoryCache.ContainsKey(identifier))
            {
                var cf = _journalService.GetCompanyFile();
                var svc = cf.Application.CreateService<ICategoryService>(cf);

                _categoryCache.Add(identifier, svc.GetCategoryByIdentifier(identifier));
            }

            return _categoryCache[identifier];
        }

        private IJob GetJobByIdentifier(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
                return null;

            if (!_jobCache.ContainsKey(identifier))
            {
                var cf = _journalService.GetCompanyFile();
                var svc = cf.Application.CreateService<IJobService>(cf);

                _jobCache.Add(identifier, svc.GetJobByIdentifier(identifier));
            }

            return _jobCache[identifier];
        }

        /// <summary>
        /// For example, "GeneralJournal_Memo" becomes "Memo", and a null name stays null.
        /// </summary>
        protected string GetPropertyNameWithoutPrefix(string attributeName)
        {
            return attributeName?.Replace(nameof(GeneralJournal) + "_", "");
        }

        /// <summary>
        /// True when the rule being run targets the given attribute, compared without its prefix.
        /// </summary>
        protected bool IsMatchedProperty(ImportRuleArgs e, string attributeName)
        {
            return e.Rule.PropertyName == GetPropertyNameWithoutPrefix(attributeName);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The three outcomes of ValidateDecimalField.
        /// </summary>
        protected enum FieldStatus
        {
            IsBlank = 1,
            IsInvalid = 2,
            IsValid = 4
        }

        #endregion

        /// <summary>
        /// Protected and static, so derived rule classes share this one array of tax code types.
        /// </summary>
        protected static readonly TaxCodeType[] VALID_TAXCODETYPE_NONGST =
            {TaxCodeType.NonGst, TaxCodeType.ExportCode, TaxCodeType.TaxFreeCode};
    }
}
