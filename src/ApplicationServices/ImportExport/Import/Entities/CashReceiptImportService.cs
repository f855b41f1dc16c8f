/*
 * Validates and normalises the rows of an imported cash receipt (receive money) before a formatter
 * builds the receipt event from them. Record index 0 is the header, which carries the deposit
 * account, ID number, date, card, memo and payment details, and every later index is an allocation
 * line with its account, amounts, job and tax code. AddImportRules binds one rule per property;
 * each rule gets the cell by ref, may rewrite it to an entity Id, a truncated string or an empty
 * string, sets a validation code and returns false when it rejects or changes the value. Header
 * choices (deposit account, card, payment method, category) are held in fields that
 * OnAfterFetchRecord resets for every record, and the cheque and card detail rules read the
 * payment method that ValidatePaymentMethod stores, which is registered ahead of them. Job,
 * category and payment method lookups are cached for one import run and cleared in
 * OnBeforeImportData.
 */
namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using VALNEVIK.Huxley.API;
    using VALNEVIK.Huxley.API.Configuration;
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Core.Validation;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Enums;
    using VALNEVIK.Huxley.API.Services.Accounting;
    using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
    using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
    using VALNEVIK.Huxley.API.Services.Core;
    using VALNEVIK.Huxley.API.Services.Entities;
    using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
    using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
    using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
    using VALNEVIK.Huxley.Utilities.ARLive.Account;

    /// <summary>
    /// Import service for a cash receipt event.
    /// </summary>
    [RegisterProfiledType(typeof(ICashReceiptImportService))]
    public class CashReceiptImportService : ImportService<ICashReceiptEvent, ICashReceiptService>,
                                            ICashReceiptImportService, IIntImportService
    {
        /// <summary>
        /// Property names used as keys for record values, mapping lookups and rule registration;
        /// GetRecordValueAtIndex matches them exactly against PropertyMapping.Property, so they
        /// must match the names in the mappings.
        /// </summary>
        private const string PROPERTY_DEPOSIT_ACCOUNT = "AccountId";
        private const string PROPERTY_ID_NUMBER = "EventId";
        private const string PROPERTY_DATE = "DateOccurred";
        private const string PROPERTY_PAYMENT_METHOD = "PaymentMethod";
        private const string PROPERTY_INCLUSIVE = "Inclusive";
        private const string PROPERTY_LAST_NAME = "LastName";
        private const string PROPERTY_FIRST_NAME = "FirstName";
        private const string PROPERTY_MEMO = "Memo";
        private const string PROPERTY_ALLOCATION_ACCT = "AllocationAccountId";
        private const string PROPERTY_AMOUNT = "Amount";
        private const string PROPERTY_INC_TAX_AMOUNT = "IncTaxAmount";
        private const string PROPERTY_JOBID = "JobId";
        private const string PROPERTY_TAXCODE_ID = "TaxCodeId";
        private const string PROPERTY_NON_GST_AMOUNT = "NonGSTAmount";
        private const string PROPERTY_TAX_AMOUNT = "EffectiveTaxAmount";
        private const string PROPERTY_IMP_DUTY_AMOUNT = "ImportDutyAmount";
        private const string PROPERTY_CATEGORY = "CategoryId";
        private const string PROPERTY_CARD_ID = "CardId";
        private const string PROPERTY_RECORD_ID = "RecordId";
        private const string PROPERTY_PAYMENT_ACCOUNTNAME = "AccountName";
        private const string PROPERTY_PAYMENT_BANKNUMBER = "BankNumber";
        private const string PROPERTY_PAYMENT_ACCOUNTNUMBER = "AccountNumber";
        private const string PROPERTY_PAYMENT_CHEQUENUMBER = "ChequeNumber";
        private const string PROPERTY_PAYMENT_CARDNUMBER = "CardNumber";
        private const string PROPERTY_PAYMENT_CARDNAME = "CardName";
        private const string PROPERTY_PAYMENT_AUTHORISATIONCODE = "AuthorisationCode";
        private const string PROPERTY_PAYMENT_NOTES = "Notes";
        private const string PROPERTY_ALLOCATION_MEMO = "Description";
        /// <summary>
        /// Allocation line descriptions longer than this are cut to exactly this many characters by
        /// ImportVerifyAllocationMemo, which then flags the line with a warning.
        /// </summary>
        private const int ALLOCATION_MEMO_MAX_LENGTH = 1000;

        /// <summary>
        /// Built with this service and IsForeignCurrencyTransaction as a callback; it supplies the
        /// currency code and exchange rate rules and is reset for every record in
        /// OnAfterFetchRecord.
        /// </summary>
        private readonly MultiCurrencyTransactionImportValidator _multiCurrencyImportValidator;

        /// <summary>
        /// Per-label version restrictions that GetPropetyRestrictionToVersion checks before it
        /// falls back to the base class.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, IEnumerable<ImportFileVersion>> PropetyRestrictToVersion =
            new Dictionary<string, IEnumerable<ImportFileVersion>>();

        /// <summary>
        /// Allocation account resolved for each line, keyed by record index;
        /// ImportVerifyAllocationAccount adds each index with Dictionary.Add, so an index can be
        /// added only once until OnAfterFetchRecord clears the map.
        /// </summary>
        private readonly Dictionary<int, IAccount> _currentAllocationAccounts = new Dictionary<int, IAccount>();
        /// <summary>
        /// Deposit account resolved by ImportVerifyDepositAccount for the header of the current
        /// record; null until that rule succeeds.
        /// </summary>
        private IAccount _currentDepositAccount;
        /// <summary>
        /// First category resolved in the current record; VerifyValidCategory forces every later
        /// line to use the same category.
        /// </summary>
        private ICategory _currentCategory;
        /// <summary>
        /// Payment method resolved from the header; the cheque and card detail rules clear their
        /// fields when it is null or of another type.
        /// </summary>
        private IPaymentMethod _currentPaymentMethod;
        /// <summary>
        /// Australian bank number: three digits, a hyphen and three digits, e.g. "123-456";
        /// "123456" fails because the hyphen is required.
        /// </summary>
        private readonly Regex REGEX_BSB = new Regex("^[0-9]{3}\\-[0-9]{3}$");
        /// <summary>
        /// New Zealand bank and branch: two digits, an optional hyphen and four digits, so both
        /// "12-3456" and "123456" match.
        /// </summary>
        private readonly Regex REGEX_BANKANDBRANCH = new Regex("^[0-9]{2}\\-?[0-9]{4}$");

        /// <summary>
        /// New Zealand account number: seven digits, a hyphen and two or three digits, e.g.
        /// "1234567-89" (10 characters) or "1234567-890" (11), which fits the 11-character cut in
        /// ImportVerifyAccountNumberForNZ.
        /// </summary>
        private readonly Regex REGEX_ACCOUNTNUMBER_NZ = new Regex("^[0-9]{7}\\-[0-9]{2,3}$");

        /// <summary>
        /// Tax code types a line may use when it carries a non-zero non-GST amount;
        /// ValidateNonGSTAmount rejects any other type.
        /// </summary>
        private static readonly TaxCodeType[] VALID_TAXCODETYPE_NONGSTAMOUNT =
        {
            TaxCodeType.ExGST,
            TaxCodeType.None,
            TaxCodeType.NotReportable,
        };

        /// <summary>
        /// Tax code per record index; OnAfterFetchRecord fills one null entry for each index, and
        /// ValidateNonGSTAmount falls back to the TaxCodeId cell whenever the entry is null.
        /// </summary>
        private readonly Dictionary<int, ITaxCode> _currentTaxCodes = new Dictionary<int, ITaxCode>();
        private ICard _currentCard;
        /// <summary>
        /// ValidationCardValid is registered for three properties; this flag makes the card lookup
        /// run once per record, whichever of them is validated first.
        /// </summary>
        private bool _cardValidated;

        /// <summary>
        /// Job and category caches keyed by the raw identifier text; null results are stored as
        /// well, so an unknown identifier reaches the service only once per import run.
        /// </summary>
        private Dictionary<string, IJob> _jobCache = new Dictionary<string, IJob>();
        private Dictionary<string, ICategory> _categoryCache = new Dictionary<string, ICategory>();
        /// <summary>
        /// Every payment method, loaded lazily on the first lookup by description and dropped at
        /// the start of each import run.
        /// </summary>
        private IEnumerable<IPaymentMethod> _allPaymentMethods;

        public CashReceiptImportService(ICompanyFile cf)
            : base(cf)
        {
            // Matching receipts are updated rather than duplicated; GetItem finds them by their ID
            // number.
            AcceptableMode = DuplicateCheckMode.UpdateExisting;
            // Cards can be identified by name, card identifier or record Id; GetRequiredProperties
            // returns the column each of these single modes needs.
            AcceptableIdentifyBy = IdentifyBy.Name | IdentifyBy.CardIdentifier | IdentifyBy.ID;

            // The validator calls back into IsForeignCurrencyTransaction, so its currency
            // decisions follow the same record data as the amount rules here.
            _multiCurrencyImportValidator = new MultiCurrencyTransactionImportValidator(this, IsForeignCurrencyTransaction);
        }

        protected override void InsertItem(ICashReceiptEvent entity, out IEnumerable<IValidationResult> validationResults, bool suppressChanges)
        {
            base.InsertItem(entity, out validationResults, suppressChanges, false);
        }

        /// <summary>
        /// Finds an existing receipt to update; an ID number that is empty or longer than 13
        /// characters resolves to "" and no receipt is matched.
        /// </summary>
        protected override ICashReceiptEvent GetItem(API.Services.CompanyFile.ImportExport.ImportSettings settings)
        {
            var idNumber = GetValidRecordValue<string>(PROPERTY_ID_NUMBER, x => !string.IsNullOrEmpty(x) && x.Length <= 13, "");
            if (!string.IsNullOrEmpty(idNumber))
            {
                return GetReceiptByIdNumber(idNumber);
            }

            return null;
        }

        /// <summary>
        /// A label with an entry in PropetyRestrictToVersion gets that version list; every other
        /// label is decided by the base class.
        /// </summary>
        protected override IEnumerable<ImportFileVersion> GetPropetyRestrictionToVersion(ImportExportAttribute attribute)
        {
            IEnumerable<ImportFileVersion> val;
            if (PropetyRestrictToVersion.TryGetValue(attribute.Label, out val))
            {
                return val;
            }

            return base.GetPropetyRestrictionToVersion(attribute);
        }

        /// <summary>
        /// The switch tests exact IdentifyBy values, so a combined flag such as Name | ID matches
        /// no case and returns an empty list.
        /// </summary>
        protected override IEnumerable<string> GetRequiredProperties(IdentifyBy identifyBy)
        {
            switch (identifyBy)
            {
                case IdentifyBy.Name:
                    return new[]
                    {
                        PROPERTY_LAST_NAME,
                    };
                case IdentifyBy.CardIdentifier:
                    return new[]
                    {
                        PROPERTY_CARD_ID,
                    };
                case IdentifyBy.ID:
                    return new[]
                    {
                        PROPERTY_RECORD_ID,
                    };
            }

            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Runs for each fetched record and clears every header and line choice so that nothing
        /// carries over from the previous receipt.
        /// </summary>
        protected override void OnAfterFetchRecord()
        {
            base.OnAfterFetchRecord();
            _currentDepositAccount = null;
            _currentCard = null;
            _cardValidated = false;
            _currentAllocationAccounts.Clear();
            _currentPaymentMethod = null;
            _currentCategory = null;
            _currentTaxCodes.Clear();

            // One null entry per record index lets ValidateNonGSTAmount index _currentTaxCodes
            // directly; an index at or beyond GetRecordCount() would throw KeyNotFoundException.
            for (var i = 0; i < GetRecordCount(); i++)
            {
                _currentTaxCodes.Add(i, null);
            }

            _multiCurrencyImportValidator.Reset();
        }

        /// <summary>
        /// Runs once per import run; clearing the caches here means jobs, categories and payment
        /// methods are read again for each run rather than reused from an earlier one.
        /// </summary>
        protected override void OnBeforeImportData(API.Services.CompanyFile.ImportExport.ImportSettings settings,
            IEnumerable<PropertyMapping> mappings)
        {
            base.OnBeforeImportData(settings, mappings);

            _jobCache.Clear();
            _categoryCache.Clear();
            _allPaymentMethods = null;
        }

        protected override IEntityFormatter<ICashReceiptEvent> GetFormatter()
        {
            // The formatter shares the service's Cache, so it sees the same accounts and tax codes
            // that the rules resolved.
            return new CashReceiptFormatter(this.CompanyFile, Cache);
        }

        protected override ICashReceiptEvent SetEntity(ICashReceiptEvent entity)
        {
            // Builds the receipt from the current records and mappings once the rules have
            // rewritten the cells to Ids and normalised values.
            return Formatter.SetEntity(entity, Records, Mappings, Mode, IdentifyBy);
        }

        protected override IEnumerable<ValidationCodes> GetRejectItemCodes(ICashReceiptEvent entity)
        {
            // Only the invalid header transaction account code is reported for rejecting the
            // receipt; other error codes are not listed here.
            return new[] { ValidationCodes.CashReceiptHeaderInvalidTransactionAccount, };
        }

        protected override bool SuppressValidationWarning(IValidationResult validationResult)
        {
            // Warnings about a customer signature on a previously sent document are suppressed for
            // receipts; every other result is passed to the base check.
            if (validationResult != null && 
                (validationResult.Code == ValidationCodes.BusinessDocumentPreviouslySentCustomerSignature || validationResult.Code == ValidationCodes.BusinessDocumentPreviouslySentFlasCustomerSignature))
            {
                return true;
            }

            return base.SuppressValidationWarning(validationResult);
        }

        /// <summary>
        /// Each rule is bound to one property and a severity; a rule returning false records its
        /// code at that severity unless the rule sets a severity itself.
        /// </summary>
        protected override void AddImportRules()
        {
            // Header rules come first, and the payment detail rules further down depend on
            // ValidatePaymentMethod having stored _currentPaymentMethod before them.
            ImportValidationManager.AddImportRule(ImportVerifyDepositAccount, Severity.Error, PROPERTY_DEPOSIT_ACCOUNT);
            ImportValidationManager.AddImportRule(ImportVerifyIdNumber, Severity.Warning, PROPERTY_ID_NUMBER);
            ImportValidationManager.AddImportRule(Validate13PeriodDate, Severity.Error, PROPERTY_DATE);
            ImportValidationManager.AddImportRule(Validate13PeriodFinancialYearDate, Severity.Warning, PROPERTY_DATE);
            // Bound to the card ID, record ID and last name columns; _cardValidated makes the
            // lookup happen only on the first of these for each record.
            ImportValidationManager.AddImportRule(ValidationCardValid, Severity.Warning, PROPERTY_CARD_ID);
            ImportValidationManager.AddImportRule(ValidationCardValid, Severity.Warning, PROPERTY_RECORD_ID);
            ImportValidationManager.AddImportRule(ValidationCardValid, Severity.Warning, PROPERTY_LAST_NAME);
            ImportValidationManager.AddImportRule(VerifyMemo, Severity.Warning, PROPERTY_MEMO);
            ImportValidationManager.AddImportRule(ImportVerifyAllocationAccount, Severity.Error,
                PROPERTY_ALLOCATION_ACCT);
            ImportValidationManager.AddImportRule(ImportVerifyAmount, Severity.Error, PROPERTY_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateJobId, Severity.Warning, PROPERTY_JOBID);
            // ValidateTaxCodeId is registered before ValidateNonGSTAmount, which needs the line's
            // tax code to judge a non-GST amount.
            ImportValidationManager.AddImportRule(ValidateTaxCodeId, Severity.Error, PROPERTY_TAXCODE_ID, true);
            ImportValidationManager.AddImportRule(ValidateNonGSTAmount, Severity.Error, PROPERTY_NON_GST_AMOUNT, true);
            ImportValidationManager.AddImportRule(ValidateImportDutyAmount, Severity.Warning, PROPERTY_IMP_DUTY_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateTaxAmount, Severity.Error, PROPERTY_TAX_AMOUNT);

            ImportValidationManager.AddImportRule(_multiCurrencyImportValidator.VerifyCurrencyCode, Severity.Error, PROPERTY_CURRENCY_CODE);
            ImportValidationManager.AddImportRule(_multiCurrencyImportValidator.VerifyExchangeRate, Severity.Error, PROPERTY_EXCHANGE_RATE);

            // Must stay ahead of the account name, bank, cheque and card rules, because those
            // clear their fields when no matching payment method has been stored yet.
            ImportValidationManager.AddImportRule(ValidatePaymentMethod, Severity.Warning, PROPERTY_PAYMENT_METHOD);
            ImportValidationManager.AddImportRule(ImportVerifyAccountName, Severity.Warning, PROPERTY_PAYMENT_ACCOUNTNAME);
            ImportValidationManager.AddImportRule(ImportVerifyBankNumber, Severity.Warning, PROPERTY_PAYMENT_BANKNUMBER);
            ImportValidationManager.AddImportRule(ImportVerifyAccountNumber, Severity.Warning, PROPERTY_PAYMENT_ACCOUNTNUMBER);
            ImportValidationManager.AddImportRule(ImportVerifyChequeNumber, Severity.Warning, PROPERTY_PAYMENT_CHEQUENUMBER);
            ImportValidationManager.AddImportRule(ImportVerifyCardNumber, Severity.Warning, PROPERTY_PAYMENT_CARDNUMBER);
            ImportValidationManager.AddImportRule(ImportVerifyCardName, Severity.Warning, PROPERTY_PAYMENT_CARDNAME);
            ImportValidationManager.AddImportRule(ImportVerifyAuthorisationCode, Severity.Warning, PROPERTY_PAYMENT_AUTHORISATIONCODE);
            ImportValidationManager.AddImportRule(ImportVerifyPaymentNotes, Severity.Warning, PROPERTY_PAYMENT_NOTES);
            ImportValidationManager.AddImportRule(ImportVerifyAllocationMemo, Severity.Warning, PROPERTY_ALLOCATION_MEMO);
            ImportValidationManager.AddImportRule(VerifyValidCategory, Severity.Warning, PROPERTY_CATEGORY, true);
        }

        /// <summary>
        /// Header-only rule: resolves the deposit account, requires it to be a bank or credit card
        /// account and, for a foreign currency account, requires the record's currency code to name
        /// that same currency.
        /// </summary>
        private bool ImportVerifyDepositAccount(ref string value, ImportRuleArgs e)
        {
            // Lines carry no deposit account, so every index above 0 passes without checks.
            if (e.RecordIndex != 0)
            {
                return true;
            }

            if (string.IsNullOrEmpty(value))
            {
                e.Result.Code = ValidationCodes.ImportTransactionHeaderInvalidAccount;
                SetDetailRecordValues(PROPERTY_DEPOSIT_ACCOUNT, "");
                return false;
            }

            string accIdentifier = null;
            // Alphanumeric identifiers are used as typed, up to 10 characters; numeric ones are
            // limited to 6 characters and formatted by AccountUtility before the lookup.
            if (UseAlphaAccountidentifier(this.CompanyFile))
            {
                accIdentifier = value;
                if (accIdentifier.Length > 10)
                {
                    value = "";
                    SetDetailRecordValues(PROPERTY_DEPOSIT_ACCOUNT, "");
                    e.Result.Code = ValidationCodes.ImportCheckFieldLengthError;
                    return false;
                }
            }
            else
            {
                if (value.Length > 6)
                {
                    value = "";
                    SetDetailRecordValues(PROPERTY_DEPOSIT_ACCOUNT, "");
                    e.Result.Code = ValidationCodes.ImportCheckFieldLengthError;
                    return false;
                }

                accIdentifier = AccountUtility.GetFormattedAccountNumber(value);
            }

            var account = Cache.GetItemList<IAccount>().GetAccountByIdentifier(accIdentifier);

            // && binds tighter than ||, so this rejects a missing account or one whose subtype is
            // neither Bank nor CreditCard.
            if (account == null || account.SubType != SubAccountType.Bank && account.SubType != SubAccountType.CreditCard)
            {
                value = "";
                SetDetailRecordValues(PROPERTY_DEPOSIT_ACCOUNT, "");
                e.Result.Code = ValidationCodes.ImportTransactionHeaderInvalidAccount;
                return false;
            }

            // A foreign currency account needs a currency code that resolves to a currency with
            // the same Id; a missing or different code fails with the severity forced to Error.
            if (account.ForeignCurrencyId != null &&
                (GetCurrencyByCode(GetRecordValue<string>(PROPERTY_CURRENCY_CODE, e.RecordIndex, null)) == null ||
                 GetCurrencyByCode(GetRecordValue<string>(PROPERTY_CURRENCY_CODE, e.RecordIndex, null)).Id !=
                 account.ForeignCurrencyId))
            {
                value = "";
                e.Result.Severity = Severity.Error;
                e.Result.Code = ValidationCodes.ImportTransactionAccountDoesntMatchCurrency;
                return false;
            }

            // The account is kept for the record and the cell becomes its numeric Id, which is
            // what the formatter receives.
            _currentDepositAccount = account;
            value = account.Id.ToString();
            SetDetailRecordValues(PROPERTY_DEPOSIT_ACCOUNT, value);
            return true;
        }

        /// <summary>
        /// Header-only rule: the ID number is read again through GetValidRecordValue instead of
        /// from value, must be non-empty and may be at most 13 characters, the same limit GetItem
        /// uses.
        /// </summary>
        private bool ImportVerifyIdNumber(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                return true;
            }

            var receiptNumber = GetValidRecordValue<string>(PROPERTY_ID_NUMBER, x => !string.IsNullOrEmpty(x), "");
            if (string.IsNullOrEmpty(receiptNumber))
            {
                value = "";
                SetDetailRecordValues(PROPERTY_ID_NUMBER, "");
                e.Result.Code = ValidationCodes.ReceiveMoneyIdentifierInvalidNumber;
                return false;
            }

            // A 14-character ID number is cleared and reported with the DuplicatedImportEventId
            // code.
            if (receiptNumber.Length > 13)
            {
                value = "";
                SetDetailRecordValues(PROPERTY_ID_NUMBER, "");
                e.Result.Code = ValidationCodes.DuplicatedImportEventId;
                return false;
            }

            value = receiptNumber;
            SetDetailRecordValues(PROPERTY_ID_NUMBER, receiptNumber);
            return true;
        }

        /// <summary>
        /// Header-only rule: the date must parse, must not fall before the conversion date and must
        /// not fall before the lock period date when one is set. An empty date passes with nothing
        /// rewritten.
        /// </summary>
        private bool Validate13PeriodDate(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                return true;
            }

            var date = GetValidRecordValue<string>(PROPERTY_DATE, x => !string.IsNullOrEmpty(x), "");
            if (!string.IsNullOrEmpty(date))
            {
                var accountingProperties = Cache.GetAccountingProperties();
                var dateValue = date;
                // In a 13-period file the date may carry leading asterisks; they are stripped
                // before parsing only, and the stored value keeps the asterisk as typed.
                if (accountingProperties.NumberPeriods == 13)
                {
                    dateValue = dateValue.TrimStart('*');
                }
                // DateTime.TryParse uses the current culture, so the day and month order follows
                // the machine's settings.
                if (!DateTime.TryParse(dateValue, out var thisDate))
                {
                    value = "";
                    SetDetailRecordValues(PROPERTY_DATE, "");
                    e.Result.Code = ValidationCodes.ReceiveOrSpendMoneyHeaderInvalidDate;
                    return false;
                }
                if (thisDate < accountingProperties.ConvertDate)
                {
                    value = "";
                    SetDetailRecordValues(PROPERTY_DATE, "");
                    e.Result.Code = ValidationCodes.ReceiveMoneyHeaderTransactionsLocked;
                    return false;
                }
                
                var tDate = thisDate;
                // LockPeriodDate is matched with an is-pattern, so a null lock date skips this
                // check entirely.
                if (CompanyFile.LockPeriodDate(CompanyPreferences) is DateTime lockperioddate && tDate < lockperioddate)
                {
                    value = "";
                    SetDetailRecordValues(PROPERTY_DATE, "");
                    e.Result.Code = ValidationCodes.ReceiveMoneyHeaderTransactionLockedPeriod;
                    return false;
                } 

                value = date;
                SetDetailRecordValues(PROPERTY_DATE, value);
            }

            return true;
        }

        /// <summary>
        /// Header-only rule: an empty memo becomes a fixed default text, and a memo over 255
        /// characters keeps its first 255 (a 300-character memo loses 45) and is reported as too
        /// long.
        /// </summary>
        private bool VerifyMemo(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                return true;
            }

            if (string.IsNullOrEmpty(value))
            {
                value = "Imported Receive Money";
                SetDetailRecordValues(PROPERTY_MEMO, value);
                return true;
            }

            if (value.Length > 255)
            {
                value = value.Remove(255);
                SetDetailRecordValues(PROPERTY_MEMO, value);

                e.Result.Code = ValidationCodes.ReceiveOrSpendMoneyHeaderMemoValueTooLong;
                return false;
            }

            SetDetailRecordValues(PROPERTY_MEMO, value);

            return true;
        }

        /// <summary>
        /// Line-only rule: the header's allocation account cell is blanked, and each line must name
        /// an existing account in the home currency.
        /// </summary>
        private bool ImportVerifyAllocationAccount(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex == 0)
            {
                value = "";
                return true;
            }

            // The null entry is stored before any check, so a line that fails still has an index
            // in the map.
            _currentAllocationAccounts.Add(e.RecordIndex, null); // set default value

            if (string.IsNullOrEmpty(value))
            {
                e.Result.Code = ValidationCodes.ImportTransactionEntryAccountMandatory;
                return false;
            }

            string accIdentifier = null;
            // Same identifier rules as the deposit account: alphanumeric identifiers up to 10
            // characters, numeric ones up to 6 and formatted before the lookup.
            if (UseAlphaAccountidentifier(this.CompanyFile))
            {
                accIdentifier = value;
                if (accIdentifier.Length > 10)
                {
                    e.Result.Code = ValidationCodes.ImportCheckFieldLengthError;
                    return false;
                }
            }
            else
            {
                if (value.Length > 6)
                {
                    e.Result.Code = ValidationCodes.ImportCheckFieldLengthError;
                    return false;
                }

                accIdentifier = AccountUtility.GetFormattedAccountNumber(value);
            }
            var account = Cache.GetItemList<IAccount>().GetAccountByIdentifier(accIdentifier);
            if (account == null)
            {
                value = "";
                e.Result.Code = ValidationCodes.ImportTransactionHeaderInvalidAccount;
                return false;
            }

            // Lines may not post to a foreign currency account, whatever the receipt's own
            // currency.
            if (account.ForeignCurrencyId != null)
            {
                value = "";
                e.Result.Code = ValidationCodes.ImportTransactionAccountNotValid;
                return false;
            }

            _currentAllocationAccounts[e.RecordIndex] = account;
            value = account.Id.ToString();
            return true;
        }

        /// <summary>
        /// Runs on every record. With tracking off, any category is dropped with a warning; an
        /// unknown category is an error when the preference requires one and a warning otherwise;
        /// and once a category is found, later lines must use the same one.
        /// </summary>
        private bool VerifyValidCategory(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (!CompanyPreferences.TrackCategories)
                {
                    // if category specified and preference not enabled, ignore the category and we sohuld warn user
                    value = "";
                    e.SetWarningCode(ValidationCodes.CategoryPreferenceDisabled);
                    return false;
                }

                // Under the NoError preference, an identifier over 15 characters is dropped before
                // any lookup; under Error it goes on to the lookup.
                if (value.Length > 15 && CompanyPreferences.RequireCategory == PreferencesUseCategoryTrackingAction.NoError)
                {
                    // ignore category but need to warning user about it
                    value = "";
                    e.SetWarningCode(ValidationCodes.ImportCategoryInvalid);
                    return false;
                }

                var category = GetCategoryByIdentifier(value);
                if (category == null)
                {
                    // require category
                    if (CompanyPreferences.RequireCategory == PreferencesUseCategoryTrackingAction.Error)
                    {
                        e.SetErrorCode(ValidationCodes.CategoryMissing);
                        return false;
                    }

                    e.SetWarningCode(ValidationCodes.ImportCategoryNotFound);
                    return false;
                }

                // The first category found wins: a line naming another one is rewritten to the
                // first category's Id and flagged as inconsistent.
                if (_currentCategory != null && _currentCategory.Id != category.Id)
                {
                    category = _currentCategory;
                    value = category.Id.ToString();
                    e.SetWarningCode(ValidationCodes.ImportCategoryInconsistent);
                    return false;
                }

                _currentCategory = category;
                value = category.Id.ToString();
            }
            else
            {
                // no value
                if (CompanyPreferences.TrackCategories && CompanyPreferences.RequireCategory == PreferencesUseCategoryTrackingAction.Error)
                {
                    e.SetErrorCode(ValidationCodes.CategoryMissing);
                    return false;
                }

                if (CompanyPreferences.TrackCategories && CompanyPreferences.RequireCategory == PreferencesUseCategoryTrackingAction.NoError)
                {
                    e.SetWarningCode(ValidationCodes.ImportCategoryNotFound);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Header-only rule: the description is cut to 20 characters and matched exactly against
        /// the payment methods, and the cell becomes the method's Id.
        /// </summary>
        private bool ValidatePaymentMethod(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                return true;
            }

            if (!string.IsNullOrEmpty(value))
            {
                // Truncation records a code but does not stop the lookup, so a long name whose
                // first 20 characters match still resolves.
                if (value.Length > 20)
                {
                    value = value.Remove(20);
                    e.Result.Code = ValidationCodes.BusinessDocumentTransactionMethodValueTooLong;
                }

                var payment = GetPaymentMethodByDescription(value);
                if (payment == null)
                {
                    value = "";
                    SetDetailRecordValues(PROPERTY_PAYMENT_METHOD, "");

                    e.Results.Add(ValidationCodes.ImportTransactionMethodNotFound);
                    return false;
                }

                _currentPaymentMethod = payment;

                value = payment.Id.ToString();
                SetDetailRecordValues(PROPERTY_PAYMENT_METHOD, value);
            }

            // The result depends on every recorded code: a truncated name that matched returns
            // false with its Id stored, and an untouched match returns true.
            return !e.Results.Any(x => x.Code != ValidationCodes.Ok);
        }

        /// <summary>
        /// Header-only rule: bank account name is kept only for cheque payments and may be 20
        /// characters in New Zealand or 32 elsewhere; a longer name keeps its first characters and
        /// is flagged.
        /// </summary>
        private bool ImportVerifyAccountName(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                return true;
            }

            // PaymentMatchesTypes is false when no payment method was stored, so the field is
            // blanked rather than rejected.
            if (!PaymentMatchesTypes(_currentPaymentMethod, PaymentType.Cheque))
            {
                value = "";
                SetDetailRecordValues(PROPERTY_PAYMENT_ACCOUNTNAME, "");
                return true;
            }

            if (!string.IsNullOrEmpty(value))
            {
                var maxLength = CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.NZ ? 20 : 32;

                if (value.Length > maxLength)
                {
                    value = value.Remove(maxLength);
                    SetDetailRecordValues(PROPERTY_PAYMENT_ACCOUNTNAME, value);

                    e.Result.Code = ValidationCodes.BusinessDocumentChequeBankAccountNameValueTooLong;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Header-only rule for cheque payments that sends Australian files to the BSB check and
        /// New Zealand files to the bank and branch check; other regions keep the value unchanged.
        /// </summary>
        private bool ImportVerifyBankNumber(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                return true;
            }

            if (!PaymentMatchesTypes(_currentPaymentMethod, PaymentType.Cheque))
            {
                value = "";
                SetDetailRecordValues(PROPERTY_PAYMENT_BANKNUMBER, "");
                return true;
            }

            if (CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.AU)
            {
                return ImportVerifyBSB(ref value, e);
            }

            if (CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.NZ)
            {
                return ImportVerifyBankAndBranch(ref value, e);
            }

            return true;
        }

        /// <summary>
        /// Repeats the header and cheque checks so it can also be called on its own; an empty BSB
        /// passes, a BSB that does not match REGEX_BSB is blanked.
        /// </summary>
        private bool ImportVerifyBSB(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                return true;
            }

            if (!PaymentMatchesTypes(_currentPaymentMethod, PaymentType.Cheque))
            {
                value = "";
                return true;
            }

            if (!string.IsNullOrEmpty(value))
            {
                if (!REGEX_BSB.IsMatch(value))
                {
                    value = "";
                    SetDetailRecordValues(PROPERTY_PAYMENT_BANKNUMBER, "");

                    e.Result.Code = ValidationCodes.ImportTransactionChequeInvalidBSB;
                    return false;
                }
            }

            SetDetailRecordValues(PROPERTY_PAYMENT_BANKNUMBER, value);
            return true;
        }

        /// <summary>
        /// New Zealand bank and branch number: empty passes, and a value that does not match
        /// REGEX_BANKANDBRANCH is blanked with a warning code.
        /// </summary>
        private bool ImportVerifyBankAndBranch(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                return true;
            }

            if (!PaymentMatchesTypes(_currentPaymentMethod, PaymentType.Cheque))
            {
                value = "";
                return true;
            }

            if (!string.IsNullOrEmpty(value))
            {
                if (!REGEX_BANKANDBRANCH.IsMatch(value))
                {
                    value = "";
                    SetDetailRecordValues(PROPERTY_PAYMENT_BANKNUMBER, "");

                    e.Result.Code = ValidationCodes.BusinessDocumentChequePayToBSBValueTooLong;
                    return false;
                }
            }

            SetDetailRecordValues(PROPERTY_PAYMENT_BANKNUMBER, value);
            return true;
        }

        /// <summary>
        /// Header-only rule for cheque payments that hands the account number to the region's
        /// check; other regions keep it unchanged.
        /// </summary>
        private bool ImportVerifyAccountNumber(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                return true;
            }

            if (!PaymentMatchesTypes(_currentPaymentMethod, PaymentType.Cheque))
            {
                value = "";
                SetDetailRecordValues(PROPERTY_PAYMENT_ACCOUNTNUMBER, "");
                return true;
            }

            if (CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.AU)
            {
                return ImportVerifyAccountNumberForAU(ref value, e);
            }

            if (CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.NZ)
            {
                return ImportVerifyAccountNumberForNZ(ref value, e);
            }

            return true;
        }

        /// <summary>
        /// Australian account numbers are cut to 9 characters and must then pass IsInteger; for
        /// example "12345678901" becomes "123456789" and is kept, but the too-long code makes the
        /// final check return false.
        /// </summary>
        private bool ImportVerifyAccountNumberForAU(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length > 9)
                {
                    value = value.Remove(9);
                    e.Result.Code = ValidationCodes.BusinessDocumentChequeBankAccountNumberValueTooLong;
                }

                if (!value.IsInteger())
                {
                    value = "";
                    SetDetailRecordValues(PROPERTY_PAYMENT_ACCOUNTNUMBER, "");

                    e.Results.Add(ValidationCodes.ImportTransactionChequeAccountNoMustbeDigits);
                    return false;
                }
            }

            SetDetailRecordValues(PROPERTY_PAYMENT_ACCOUNTNUMBER, value);
            // False whenever any recorded code is not Ok, including a truncation that was
            // otherwise accepted.
            return !e.Results.Any(x => x.Code != ValidationCodes.Ok);
        }

        /// <summary>
        /// New Zealand account numbers are cut to 11 characters, the longest form
        /// REGEX_ACCOUNTNUMBER_NZ accepts, and the cut value must then match it or the field is
        /// blanked.
        /// </summary>
        private bool ImportVerifyAccountNumberForNZ(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length > 11)
                {
                    value = value.Remove(11);
                    e.Result.Code = ValidationCodes.BusinessDocumentChequeBankAccountNumberValueTooLong;
                }

                if (!REGEX_ACCOUNTNUMBER_NZ.IsMatch(value))
                {
                    value = "";
                    SetDetailRecordValues(PROPERTY_PAYMENT_ACCOUNTNUMBER, "");

                    e.Results.Add(ValidationCodes.ImportTransactionChequeAccountNoMustbeDigits);
                    return false;
                }
            }

            SetDetailRecordValues(PROPERTY_PAYMENT_ACCOUNTNUMBER, value);
            return !e.Results.Any(x => x.Code != ValidationCodes.Ok);
        }

        /// <summary>
        /// Header-only rule: cheque number is kept only for cheque payments, and a number over 25
        /// characters keeps its first 25 and is flagged.
        /// </summary>
        private bool ImportVerifyChequeNumber(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                return true;
            }

            if (!PaymentMatchesTypes(_currentPaymentMethod, PaymentType.Cheque))
            {
                value = "";
                SetDetailRecordValues(PROPERTY_PAYMENT_CHEQUENUMBER, "");
                return true;
            }

            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length > 25)
                {
                    value = value.Remove(25);
                    SetDetailRecordValues(PROPERTY_PAYMENT_CHEQUENUMBER, value);

                    e.Result.Code = ValidationCodes.BusinessDocumentChequeNumberValueTooLong;
                    return false;
                }
            }

            SetDetailRecordValues(PROPERTY_PAYMENT_CHEQUENUMBER, value);
            return true;
        }

        /// <summary>
        /// Header-only rule for Eftpos and gift card payments: the card number must be all digits,
        /// and only its last four are kept, so "123456789" is stored as "6789".
        /// </summary>
        private bool ImportVerifyCardNumber(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                return true;
            }

            if (!PaymentMatchesTypes(_currentPaymentMethod, PaymentType.Eftpos, PaymentType.GiftCard))
            {
                value = "";
                SetDetailRecordValues(PROPERTY_PAYMENT_CARDNUMBER, "");
                return true;
            }

            if (!string.IsNullOrEmpty(value))
            {
                // The pattern also accepts an empty string, but empty values never reach it
                // because of the surrounding check.
                if (!Regex.IsMatch(value, @"^[0-9]*$"))
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ReceiveMoneyPaymentCardNumberNotNumeric;
                    return false;
                }
                value = value.ToUpper();

                // Limit to 4 digits or last four characters
                if (value.Length > 4)
                {
                    value = value.Substring(value.Length - 4);
                }
            }

            SetDetailRecordValues(PROPERTY_PAYMENT_CARDNUMBER, value);
            return true;
        }

        /// <summary>
        /// Header-only rule for Eftpos and gift card payments: a card name over 50 characters keeps
        /// its first 50 and is flagged; for other payment types the field is blanked.
        /// </summary>
        private bool ImportVerifyCardName(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                return true;
            }

            if (!PaymentMatchesTypes(_currentPaymentMethod, PaymentType.Eftpos, PaymentType.GiftCard))
            {
                value = "";
                SetDetailRecordValues(PROPERTY_PAYMENT_CARDNAME, "");
                return true;
            }

            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length > 50)
                {
                    value = value.Remove(50);
                    SetDetailRecordValues(PROPERTY_PAYMENT_CARDNAME, value);

                    e.Result.Code = ValidationCodes.BusinessDocumentPaymentCardNameValueTooLong;
                    return false;
                }
            }

            SetDetailRecordValues(PROPERTY_PAYMENT_CARDNAME, value);
            return true;
        }

        /// <summary>
        /// Header-only rule for Eftpos and gift card payments: the authorisation code is limited to
        /// 255 characters, and for other payment types it is blanked.
        /// </summary>
        private bool ImportVerifyAuthorisationCode(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                return true;
            }

            if (!PaymentMatchesTypes(_currentPaymentMethod, PaymentType.Eftpos, PaymentType.GiftCard))
            {
                value = "";
                SetDetailRecordValues(PROPERTY_PAYMENT_AUTHORISATIONCODE, value);
                return true;
            }

            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length > 255)
                {
                    value = value.Remove(255);
                    SetDetailRecordValues(PROPERTY_PAYMENT_AUTHORISATIONCODE, value);

                    e.Result.Code = ValidationCodes.ReceiveMoneyPaymentAuthCodeTooLong;
                    return false;
                }
            }

            SetDetailRecordValues(PROPERTY_PAYMENT_AUTHORISATIONCODE, value);
            return true;
        }

        /// <summary>
        /// Header-only rule: payment notes are kept for any payment type, limited to 255
        /// characters, and a longer note keeps its first 255 and is flagged.
        /// </summary>
        private bool ImportVerifyPaymentNotes(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                return true;
            }

            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length > 255)
                {
                    value = value.Remove(255);
                    SetDetailRecordValues(PROPERTY_PAYMENT_NOTES, value);

                    e.Result.Code = ValidationCodes.ReceiveMoneyPaymentNotesValueTooLong;
                    return false;
                }
            }

            SetDetailRecordValues(PROPERTY_PAYMENT_NOTES, value);
            return true;
        }

        /// <summary>
        /// Runs on every record and only limits length; the cut description is kept in the cell and
        /// the rule returns false with a warning.
        /// </summary>
        private bool ImportVerifyAllocationMemo(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length > ALLOCATION_MEMO_MAX_LENGTH)
                {
                    value = value.Remove(ALLOCATION_MEMO_MAX_LENGTH);
                    e.Result.Code = ValidationCodes.ReceiveOrSpendMoneyHeaderMemoValueTooLong;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// On lines the amount only loses its currency symbol; the header check reads every line
        /// itself and compares the totals for the file's region.
        /// </summary>
        private bool ImportVerifyAmount(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                value = ImportExportExtensions.RemoveCurrencySymbol(value, IsForeignCurrencyTransaction(e.RecordIndex));
                return true;
            }

            switch (CompanyFile.ProductProfile.ComplianceRegion)
            {
                case ComplianceRegion.AU:
                    return ValidateExTaxAmountForAU(ref value, e);
                case ComplianceRegion.NZ:
                    return ValidateAmountForNZ(ref value, e);
                default:
                    return true;
            }
        }

        /// <summary>
        /// New Zealand check: each line's amount plus its tax amount must add up to the header
        /// amount. For lines of 100 with tax 15 and 50 with tax 0, the header must be 165.
        /// </summary>
        private bool ValidateAmountForNZ(ref string value, ImportRuleArgs e)
        {
            string firstRecordAmount = null;
            string firstRecordTaxAmount = null;
            var sumAmounts = true;
            var sumTaxAmounts = true;
            var sumExTaxAmounts = 0m;
            var sumTaxAmounts2 = 0m;

            // The foreign-currency flag is taken from the record being validated (the header) and
            // applied to every line's parsing.
            bool isForeign = IsForeignCurrencyTransaction(e.RecordIndex);

            for (var i = 0; i < GetRecordCount(); i++)
            {
                var thisAmount = GetRecordValue<string>(PROPERTY_AMOUNT, i, "");
                // A non-empty amount that ToAmount turns into 0, using 0 as its fallback, is
                // rejected, so a zero-value line cannot be imported.
                if (!string.IsNullOrEmpty(thisAmount) && thisAmount.ToAmount(isForeign, 0) == 0)
                {
                    e.SetErrorCode(ValidationCodes.BusinessDocumentInvalidAmount);
                    return false;
                }

                var thisTaxAmount = GetRecordValue<string>(PROPERTY_TAX_AMOUNT, i, "");
                var thisIncTaxAmount = GetRecordValue<string>(PROPERTY_INC_TAX_AMOUNT, i, "");

                // When the header's Inclusive cell is empty and a line has no amount, its tax
                // amount becomes the amount, but only if it equals the inc-tax amount; a tax of 15
                // with an inc-tax amount of 15 sets the amount to 15, while 15 against 17 fails.
                if (string.IsNullOrEmpty(GetRecordValue<string>(PROPERTY_INCLUSIVE, 0, "")) && string.IsNullOrEmpty(thisAmount))
                {
                    var tax = thisTaxAmount.ToAmount(isForeign);
                    var taxInc = thisIncTaxAmount.ToAmount(isForeign);
                    if (tax != null)
                    {
                        if (tax == taxInc)
                        {
                            thisAmount = thisTaxAmount;
                            SetRecordValue(PROPERTY_AMOUNT, i, tax.ToString());
                        }
                        else
                        {
                            e.SetErrorCode(ValidationCodes.BusinessDocumentTotalsUnequal);
                            return false;
                        }
                    }
                }

                // Lines add to the running totals; the header's own amount and tax are kept apart
                // for the comparison afterwards.
                if (i != 0)
                {
                    // These flags stay true only while every line's amount (or tax amount) is
                    // blank.
                    sumAmounts = sumAmounts && string.IsNullOrEmpty(thisAmount);
                    sumTaxAmounts = sumTaxAmounts && string.IsNullOrEmpty(thisTaxAmount);
                    sumExTaxAmounts += thisAmount.ToAmount(isForeign) ?? 0;
                    sumTaxAmounts2 += thisTaxAmount.ToAmount(isForeign) ?? 0;
                }
                else
                {
                    firstRecordAmount = thisAmount;
                    firstRecordTaxAmount = thisTaxAmount;
                }
            }

            // A receipt with blank header and line amounts and taxes is accepted as zero, and
            // zeros are written into both columns.
            if (string.IsNullOrEmpty(firstRecordAmount) && string.IsNullOrEmpty(firstRecordTaxAmount) && sumAmounts && sumTaxAmounts)
            {
                SetRecordValue(PROPERTY_AMOUNT, "0");
                SetDetailRecordValues(PROPERTY_TAX_AMOUNT, "0");
                SetRecordValue(PROPERTY_TAX_AMOUNT, "0");
                SetDetailRecordValues(PROPERTY_AMOUNT, "0");

                value = "0";
                return true;
            }

            var amount = firstRecordAmount.ToAmount(isForeign) ?? 0;
            if (amount != sumExTaxAmounts + sumTaxAmounts2)
            {
                e.SetErrorCode(ValidationCodes.BusinessDocumentTotalsUnequal);
                return false;
            }

            // The header amount is written back in general format, so "165.00" becomes "165.00" as
            // a decimal keeps its scale rather than the text typed.
            value = amount.ToString("G");
            return true;
        }

        /// <summary>
        /// Australian check: the header amount must equal the sum of the line amounts plus their
        /// tax, import duty and non-GST amounts. A line of 100 with tax 10 and non-GST 5 needs a
        /// header of 115.
        /// </summary>
        private bool ValidateExTaxAmountForAU(ref string value, ImportRuleArgs e)
        {
            var firstRecordAmount = 0m;
            var otherRecordAmount = 0m;
            var otherRecordTaxAmount = 0m;
            var count = GetRecordCount();
            var isForeign = IsForeignCurrencyTransaction(e.RecordIndex);

            for (var i = 0; i < count; i++)
            {
                // A blank amount on any record, the header included, is written as "0" before
                // parsing, so only text that does not parse fails.
                if (GetRecordValue<string>(PROPERTY_AMOUNT, i, "") == string.Empty)
                {
                    SetRecordValue(PROPERTY_AMOUNT, i, "0");
                }

                var thisAmount = GetRecordValue<string>(PROPERTY_AMOUNT, i, "").ToAmount(isForeign);

                if (thisAmount == null)
                {
                    e.SetErrorCode(ValidationCodes.BusinessDocumentInvalidAmount);
                    return false;
                }

                if (i == 0)
                {
                    firstRecordAmount = thisAmount.Value;
                }
                else
                {
                    otherRecordAmount += thisAmount.Value;
                    // Blank or unparsable tax, duty and non-GST cells count as 0 in the sum
                    // instead of failing.
                    otherRecordTaxAmount +=
                        GetRecordValues(i, PROPERTY_TAX_AMOUNT, PROPERTY_IMP_DUTY_AMOUNT, PROPERTY_NON_GST_AMOUNT)
                            .Sum(x => x.ToAmount(isForeign) ?? 0);
                }
            }

            if (firstRecordAmount != otherRecordAmount + otherRecordTaxAmount)
            {
                e.SetErrorCode(ValidationCodes.BusinessDocumentTotalsUnequal);
                return false;
            }

            value = firstRecordAmount.ToString("G");
            return true;
        }

        /// <summary>
        /// Runs on every record: the job identifier may be up to 30 characters, must name an
        /// existing job that is not a header job, and is replaced by the job's Id.
        /// </summary>
        private bool ValidateJobId(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length > 30)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.JobIdentifierLengthInvalid;
                    return false;
                }

                var job = GetJobByIdentifier(value);
                if (job == null || job.IsHeader)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ReceiveOrSpendMoneyDetailTypeInvalidJob;
                    return false;
                }

                value = job.Id.ToString();
            }

            return true;
        }

        /// <summary>
        /// The header may not carry a tax code. On a line, the code is checked against the non-GST
        /// and import duty columns and then replaced by its Id when it resolves.
        /// </summary>
        private bool ValidateTaxCodeId(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex == 0)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    value = "";
                    e.SetErrorCode(ValidationCodes.ImportTaxCodeFirstLine);
                    return false;
                }

                return true;
            }

            if (!string.IsNullOrEmpty(value))
            {
                var taxCodeFieldInformations = new List<Tuple<TaxCodeHelper.TaxCodeCategory?, bool?, ValidationCodes?>>();
                var taxCodeHelper = new TaxCodeHelper(Cache.GetItemMap<ITaxCode>());

                bool isForeign = IsForeignCurrencyTransaction(e.RecordIndex);

                // These flags mark whether the line puts a non-zero value in the non-GST or import
                // duty column; ToAmount with a 0 fallback makes a blank cell count as not
                // supplied.
                bool nonGSTAmountSupplied = GetRecordValue<string>(PROPERTY_NON_GST_AMOUNT, e.RecordIndex, "").ToAmount(isForeign, 0) != 0;
                bool importDutyAmountSupplied = GetRecordValue<string>(PROPERTY_IMP_DUTY_AMOUNT, e.RecordIndex, "").ToAmount(isForeign, 0) != 0;

                // Each tuple pairs a tax code category with whether its column is used and the
                // code to report if the chosen tax code may not go with it.
                taxCodeFieldInformations.Add(new Tuple<TaxCodeHelper.TaxCodeCategory?, bool?, ValidationCodes?>(TaxCodeHelper.TaxCodeCategory.Gst, nonGSTAmountSupplied, ValidationCodes.ImportTaxCodeCantUseInNonGSTColumn));
                taxCodeFieldInformations.Add(new Tuple<TaxCodeHelper.TaxCodeCategory?, bool?, ValidationCodes?>(TaxCodeHelper.TaxCodeCategory.ImportDuty, importDutyAmountSupplied, ValidationCodes.ImportTaxCodeCantUseInImportDutyColumn));

                // The last argument tells the helper whether the file is not in the Premier
                // format; the helper returns Ok when the code may be used.
                var validationResult = taxCodeHelper.ValidateTaxCodeType(taxCodeFieldInformations, value, TaxCodeHelper.ImportType.ReceiveMoney, (!this.IsPremierFileFormat));
                if (validationResult != ValidationCodes.Ok)
                {
                    value = "";
                    e.SetErrorCode(validationResult);
                    return false;
                }
            }

            // A code the helper accepts but that does not resolve keeps its text instead of being
            // replaced by an Id.
            var taxcode = GetTaxCodeByCode(value);
            if (taxcode != null)
            {
                value = taxcode.Id.ToString();
            }

            return true;
        }

        /// <summary>
        /// Runs on every record: the amount must parse, must be zero on the header, needs an ExGST,
        /// None or NotReportable tax code when non-zero, and must be zero for foreign currency
        /// receipts.
        /// </summary>
        private bool ValidateNonGSTAmount(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                bool isForeign = IsForeignCurrencyTransaction(e.RecordIndex);

                var amount = value.ToAmount(isForeign);
                if (amount == null)
                {
                    value = "";
                    e.SetErrorCode(ValidationCodes.BusinessDocumentInvalidNonGSTAmount);
                    return false;
                }

                if (e.RecordIndex == 0 && amount.Value != 0)
                {
                    value = "";
                    e.SetErrorCode(ValidationCodes.ImportFirstLineNonGSTNotAllowed);
                    return false;
                }

                // GetTaxCodeById only resolves text that parses as an int, such as the Id
                // ValidateTaxCodeId produces; a code string yields null and fails any non-zero
                // amount.
                var tax = _currentTaxCodes[e.RecordIndex] ?? GetTaxCodeById(GetRecordValue<string>(PROPERTY_TAXCODE_ID, e.RecordIndex, ""));
                if (amount.Value != 0)
                {
                    if (tax == null || !tax.IsTypeOf(VALID_TAXCODETYPE_NONGSTAMOUNT))
                    {
                        value = "";
                        e.SetErrorCode(ValidationCodes.BusinessDocumentNonGSTAmountTaxCodeInvalid);
                        return false;
                    }
                }

                if (isForeign && amount.Value != 0)
                {
                    value = "";
                    e.SetErrorCode(ValidationCodes.BusinessDocumentInvalidNonGSTAmount);
                    return false;
                }

                // The cell is rewritten as the parsed decimal's text, so the formatter gets a
                // normalised number.
                value = amount.ToString();
            }

            return true;
        }

        /// <summary>
        /// Runs on every record: the tax amount must parse, must be zero on the header and must be
        /// zero for foreign currency receipts; an accepted value is rewritten as the parsed
        /// decimal's text.
        /// </summary>
        private bool ValidateTaxAmount(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                bool isForeign = IsForeignCurrencyTransaction(e.RecordIndex);

                var amount = value.ToAmount(isForeign);
                if (amount == null)
                {
                    value = "";
                    e.SetErrorCode(ValidationCodes.BusinessDocumentInvalidNonGSTAmount);
                    return false;
                }

                if (e.RecordIndex == 0 && amount.Value != 0)
                {
                    value = "";
                    e.SetErrorCode(ValidationCodes.ImportFirstLineTaxNotAllowed);
                    return false;
                }

                if (isForeign && amount.Value != 0)
                {
                    value = "";
                    e.SetErrorCode(ValidationCodes.BusinessDocumentInvalidNonGSTAmount);
                    return false;
                }

                value = amount.ToString();
            }

            return true;
        }

        /// <summary>
        /// Import duty is never allowed on a receipt: any non-zero value is rejected, and a value
        /// that ToAmount maps to zero is written as "0".
        /// </summary>
        private bool ValidateImportDutyAmount(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                bool isForeign = IsForeignCurrencyTransaction(e.RecordIndex);
                var amount = value.ToAmount(isForeign, decimal.Zero);
                if (amount != 0)
                {
                    value = "";
                    e.SetErrorCode(ValidationCodes.ImportTaxCodeCantUseInImportDutyColumn);
                    return false;
                }

                value = "0";
            }

            return true;
        }

        /// <summary>
        /// Header-only and run once per record: it finds exactly one card from the last name,
        /// record Id and card ID, then writes that card's Id into all four card columns.
        /// </summary>
        private bool ValidationCardValid(ref string value, ImportRuleArgs e)
        {
            if (_cardValidated || e.RecordIndex != 0)
            {
                return true;
            }

            _cardValidated = true;

            var cardidRaw = GetRecordValue<string>(PROPERTY_CARD_ID, 0, "");
            // "*None" counts as blank only for deciding whether any card was given; GetCards reads
            // the raw cell again.
            if (cardidRaw == "*None")
            {
                cardidRaw = "";
            }


            var lastName = GetRecordValue<string>(PROPERTY_LAST_NAME, 0, "");
            var recordId = GetRecordValue<string>(PROPERTY_RECORD_ID, 0, "");

            // With no card details at all, the receipt is imported without a card and nothing is
            // rewritten.
            if (string.IsNullOrEmpty(lastName) && string.IsNullOrEmpty(cardidRaw) && string.IsNullOrEmpty(recordId))
            {
                return true;
            }

            var cards = GetCards();
            // No match and several matches both blank every card column, reported as not found and
            // duplicated respectively.
            if (cards.IsNullOrEmpty())
            {
                value = "";
                UpdateAllCardRelatedFields("");
                e.Result.Code = ValidationCodes.ImportCardNotFound;
                return false;
            }
            else if (cards.HasMoreThanOneItem())
            {
                value = "";
                UpdateAllCardRelatedFields("");
                e.Result.Code = ValidationCodes.ImportDuplicatedCardFound;
                return false;
            }

            _currentCard = cards.Single();
            value = _currentCard.Id.ToString();
            UpdateAllCardRelatedFields(value);

            return true;

        }

        /// <summary>
        /// Every mapping is accepted here; the checks on the values are left to the import rules.
        /// </summary>
        protected override bool VerifyMapping(IEnumerable<IImportExportPropertyInfo> propInfos, PropertyMapping mapping)
        {
            return true;
        }

        /// <summary>
        /// Reads the raw field for a property in a given record. Single throws unless exactly one
        /// mapping names the property, and ElementAt throws for an index past the last record.
        /// </summary>
        private string GetRecordValueAtIndex(string propertyName, int index)
        {
            if (Records == null || Mappings == null)
            {
                return string.Empty;
            }

            var mapping = Mappings.Single(x => x.Property == propertyName);
            return Records.ElementAt(index).Fields[mapping.ColumnNumber];
        }

        /// <summary>
        /// A new service is created on each call and every receipt is scanned; the first one with
        /// an equal EventId is returned.
        /// </summary>
        private ICashReceiptEvent GetReceiptByIdNumber(string idNumber)
        {
            var service = (IBusinessObjectService<ICashReceiptEvent>)CompanyFile.Application.CreateService<IIntCashReceiptEventService>(CompanyFile);
            return service.GetAllItems().FirstOrDefault(x => x.EventId == idNumber);
        }

        /// <summary>
        /// The card criteria narrow one another: a name search gives the candidates, a record Id
        /// keeps only that card, and a card ID keeps only cards with that identifier. Any criterion
        /// that matches nothing returns an empty list at once.
        /// </summary>
        private IList<IIntCard> GetCards()
        {
            var lastName = GetRecordValue<string>(PROPERTY_LAST_NAME, 0, "");
            var firstName = GetRecordValue<string>(PROPERTY_FIRST_NAME, 0, "");
            var cardidRaw = GetRecordValue<string>(PROPERTY_CARD_ID, 0, "");
            var cardRecordId = GetRecordValue<string>(PROPERTY_RECORD_ID, 0, "").ToInteger();

            var result = new List<IIntCard>();

            IIntCardService cardService = CompanyFile.Application.CreateService<IIntCardService>(CompanyFile);

            // get by name
            if (!string.IsNullOrEmpty(lastName))
            {
                // When the last name is present, an empty name search ends the lookup, even if a
                // record Id or card ID would have matched.
                result.AddRange(cardService.GetCardsByName(firstName, lastName));

                if (result.Count == 0)
                {
                    return result;
                }
            }

            // get by record id
            if (cardRecordId.HasValue)
            {
                var card = cardService.GetItemById(cardRecordId.Value);
                if (card == null)
                {
                    return new List<IIntCard>();
                }

                if (result.Count == 0)
                {
                    result.Add(card as IIntCard);
                }
                else
                {
                    result.RemoveItems(c => c.Id != card.Id);
                    if (result.Count == 0)
                    {
                        return result;
                    }
                }
            }

            // get by cardid
            if (!string.IsNullOrEmpty(cardidRaw))
            {
                if (result.Count == 0)
                {
                    // The literal "*None" identifier collects every card that has exactly that
                    // identifier, which can give several cards and a duplicate warning.
                    if (cardidRaw == "*None")
                    {
                        result.AddRange(cardService.GetAllItems().Where(x => x.Identifier == cardidRaw).Cast<IIntCard>());
                    }
                    else
                    {
                        var card = cardService.GetCardByIdentifier(cardidRaw);
                        if (card == null)
                        {
                            return new List<IIntCard>();
                        }

                        result.Add(card as IIntCard);
                    }
                }
                else
                {
                    // With earlier matches, the card ID only filters them and the result is
                    // returned at once.
                    result.RemoveItems(c => c.Identifier != cardidRaw);
                    return result;
                }
            }
            
            return result;
        }

        /// <summary>
        /// Writes the same value, a card Id or an empty string, into the name, card ID and record
        /// ID columns, both on the record and through SetDetailRecordValues.
        /// </summary>
        private void UpdateAllCardRelatedFields(string value)
        {
            this.SetRecordValue(PROPERTY_LAST_NAME, value);
            this.SetDetailRecordValues(PROPERTY_LAST_NAME, value);
            this.SetRecordValue(PROPERTY_FIRST_NAME, value);
            this.SetDetailRecordValues(PROPERTY_FIRST_NAME, value);
            this.SetRecordValue(PROPERTY_CARD_ID, value);
            this.SetDetailRecordValues(PROPERTY_CARD_ID, value);
            this.SetRecordValue(PROPERTY_RECORD_ID, value);
            this.SetDetailRecordValues(PROPERTY_RECORD_ID, value);
        }

        /// <summary>
        /// Empty identifiers return null without touching the cache; others are looked up once per
        /// import run, a null result included.
        /// </summary>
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

        /// <summary>
        /// Builds a new TaxCodeHelper over the cached tax code map on each call, so each lookup
        /// sees the current cache contents.
        /// </summary>
        private ITaxCode GetTaxCodeByCode(string code)
        {
            var helper = new TaxCodeHelper(Cache.GetItemMap<ITaxCode>());
            return helper.GetTaxCodeByCode(code);
        }

        /// <summary>
        /// Text that does not parse as an int returns null without asking the helper.
        /// </summary>
        private ITaxCode GetTaxCodeById(string id)
        {
            var helper = new TaxCodeHelper(Cache.GetItemMap<ITaxCode>());
            int taxId;
            if (int.TryParse(id, out taxId))
            {
                return helper.GetTaxCodeById(taxId);
            }

            return null;
        }

        /// <summary>
        /// Matches the description with ordinal string equality, so case and spacing must agree;
        /// with duplicate descriptions the first method listed wins.
        /// </summary>
        private IPaymentMethod GetPaymentMethodByDescription(string desc)
        {
            if (string.IsNullOrEmpty(desc))
            {
                return null;
            }

            if (_allPaymentMethods == null)
            {
                _allPaymentMethods = CompanyFile.Application.CreateService<IPaymentMethodService>(CompanyFile).GetAllItems();
            }

            return _allPaymentMethods.FirstOrDefault(x => x.Description == desc);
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
        /// A null payment method matches no type, so with no method resolved every cheque and card
        /// detail field is blanked.
        /// </summary>
        private bool PaymentMatchesTypes(IPaymentMethod payment, params PaymentType[] types)
        {
            if (payment == null || types == null)
            {
                return false;
            }

            return types.Contains(payment.Type);
        }
    }
}
