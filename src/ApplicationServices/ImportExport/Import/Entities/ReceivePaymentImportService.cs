/*
 * Validates and imports customer receipt events, where one imported item spans several records.
 * The rules treat record index 0 as holding the receipt's header fields, while the invoice and
 * amount rules run for every record. The rules registered in AddImportRules are called per
 * property and record, and most of them write a cleaned value back through SetDetailRecordValues
 * or SetRecordValue. They share per-item state: the payment-method rule sets the method that the
 * card and cheque rules check. The card rule sets the customer read by the memo default and by
 * invoice matching, and the invoice rule sets the invoice the amount rule compares against. So
 * results depend on the order the validation manager runs the rules in, and OnAfterFetchRecord
 * clears this state once each item is fetched.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Utilities.ARLive.Account;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    /// <summary>
    /// Registered against IReceivePaymentImportService. One instance carries per-item state from
    /// rule to rule, so a single instance must not validate two items at the same time.
    /// </summary>
    [RegisterProfiledType(typeof(IReceivePaymentImportService))]
    public class ReceivePaymentImportService :
        ImportService<IReceivePaymentEvent, API.Services.Accounting.IReceivePaymentEventService>, IReceivePaymentImportService
    {
        /// <summary>
        /// Property names as used in the import mappings and record lookups; each rule below is
        /// keyed to one or more of them.
        /// </summary>
        private const string PROPERTY_ACCOUNT_ID = "AccountId";
        private const string PROPERTY_EVENT_ID = "EventId";
        private const string PROPERTY_CARD_ID = "CardId";
        private const string PROPERTY_RECORD_ID = "RecordId";
        private const string PROPERTY_LAST_NAME = "LastName";
        private const string PROPERTY_FIRST_NAME = "FirstName";
        private const string PROPERTY_MEMO = "Memo";
        private const string PROPERTY_CURRENCY_ID = "CurrencyId";
        private const string PROPERTY_CURRENCY_RATE = "Rate";
        private const string PROPERTY_RECEIPT_DATE = "DateOccurred";
        private const string PROPERTY_PAYMENT_METHOD = "PaymentMethod";
        private const string PROPERTY_PAYMENT_NOTES = "PaymentNotes";
        private const string PROPERTY_CARDNAME = "CardName";
        private const string PROPERTY_CARDNUMBER = "CardNumber";
        private const string PROPERTY_AUTHORISATION_CODE = "AuthorisationCode";
        private const string PROPERTY_BSB = "BSB";
        private const string PROPERTY_ACCOUNT_NUMBER = "AccountNumber";
        private const string PROPERTY_DRAWER_ACCOUNT_NAME = "DrawerAccountName";
        private const string PROPERTY_BANK_BRANCH = "BankBranch";
        private const string PROPERTY_ACCOUNTNAME = "AccountName";
        private const string PROPERTY_CHEQUE_NUMBER = "ChequeNumber";
        private const string PROPERTY_INVOICE_DATE = "InvoiceDate";
        private const string PROPERTY_INVOICE_NUMBER = "InvoiceNo";
        private const string PROPERTY_AMOUNT_APPLIED = "Amount";
        private const string PROPERTY_CUSTOMERPO_NUMBER = "CustomerPONo";

        /// <summary>
        /// Formats checked for cheque details. BSB needs three digits, a dash, then three digits,
        /// as in "123-456". The NZ account number needs seven digits, a dash, then at least two
        /// digits, as in "1234567-12". Bank and branch needs two digits, an optional dash, then
        /// four digits, so "12-3456" and "123456" both match.
        /// </summary>
        private Regex REGEX_BSB = new Regex("^[0-9]{3}\\-[0-9]{3}$");
        private Regex REGEX_ACCOUNTNUMBER_NZ = new Regex("^[0-9]{7}\\-[0-9]{2,}$");
        private Regex REGEX_BANKANDBRANCH = new Regex("^[0-9]{2}\\-?[0-9]{4}$");

        /// <summary>
        /// Existing receipt events, loaded lazily by GetAllEntities and cleared for each item so
        /// duplicate-ID checks re-read the service.
        /// </summary>
        private IEnumerable<IReceivePaymentEvent> _allEntities;
        /// <summary>
        /// Deposit account resolved by ImportVerifyDepositAccount for the current item.
        /// </summary>
        private IAccount _currentAccount;
        /// <summary>
        /// Payment method resolved by ValidatePaymentMethod. The card and cheque detail rules read
        /// its Type; while it is null they skip the type check.
        /// </summary>
        private IPaymentMethod _currentPaymentMethod;
        private IAccountingProperties _accountingProperties;
        /// <summary>
        /// Set on the first call of ValidationCardValid for an item. The rule is registered on
        /// three properties, and this flag makes only the first of those calls do the lookup.
        /// </summary>
        private bool _cardValidated;
        /// <summary>
        /// Customer matched for the current item. VerifyMemo uses its name in the default memo, and
        /// ValidateInvoiceForInvoiceNumber uses its Id to narrow the invoices.
        /// </summary>
        private ICustomer _currentCard;
        /// <summary>
        /// Invoice matched by the most recent ImportVerifyInvoice call; ValidationLineAmount
        /// compares the applied amount with its balance due.
        /// </summary>
        private ISaleEvent _currentInvoice;
        /// <summary>
        /// Ids of invoices already matched within this item. Later records cannot pick the same
        /// invoice twice.
        /// </summary>
        private List<int> _currentInvoiceIds = new List<int>();
        /// <summary>
        /// Record indexes whose invoice matching is done. ImportVerifyInvoice is registered on
        /// three properties, and this list lets it match once per record.
        /// </summary>
        private List<int> _invoiceValidated = new List<int>();
        /// <summary>
        /// Lazily created services and a lazily loaded list of "*None" customer cards. The list
        /// lives for the instance's lifetime, not per item.
        /// </summary>
        private ISaleEventService _saleEventService;
        private ISaleQuoteService _saleQuoteService;
        private List<IIntCard> _genericCustomerCards;
        /// <summary>
        /// Card identifier for the generic customer. In ValidationCardValid it counts as no card
        /// id; in GetCustomerCards it selects every customer card with this identifier.
        /// </summary>
        private const string GENERIC_CARD = "*None";
        /// <summary>
        /// Name lookups cached by a "[first-last]" key for the instance's lifetime, so each name
        /// pair is queried from the card service once.
        /// </summary>
        private Dictionary<string, List<IIntCard>> _cardsByName = new Dictionary<string, List<IIntCard>>();
        /// <summary>
        /// Cached default account setting for customer receipts. It stays null, and is queried
        /// again, while no such setting exists.
        /// </summary>
        private IDefaultAccountSetting _defBankAccountCustomerReceipts;
        /// <summary>
        /// Payment methods loaded on first lookup and cleared at the start of each import run.
        /// </summary>
        private IEnumerable<IPaymentMethod> _allPaymentMethods;

        public ReceivePaymentImportService(ICompanyFile cf) : base(cf)
        {
            // Allows duplicates or checks them by ID number, and customers can be identified by
            // name, card ID or record ID.
            AcceptableMode = DuplicateCheckMode.AllowDuplicates | DuplicateCheckMode.IdNumber;
            AcceptableIdentifyBy = IdentifyBy.LastNameFirstName |
                                   IdentifyBy.CardId |
                                   IdentifyBy.RecordId;
        }

        /// <summary>
        /// Finds an existing event whose EventId equals the record's EventId; returns null when
        /// none matches.
        /// </summary>
        protected override IReceivePaymentEvent GetItem(ImportSettings settings)
        {
            var eventId = GetRecordValue(PROPERTY_EVENT_ID);
            return GetAllEntities().FirstOrDefault(x => x.EventId == eventId);
        }
        
        protected override IEntityFormatter<IReceivePaymentEvent> GetFormatter()
        {
            return new ReceivePaymentFormatter(CompanyFile, Cache);
        }

        /// <summary>
        /// Clears the per-item state, so the card and invoice rules run again for the newly fetched
        /// item. The name cache and generic card list are not cleared here.
        /// </summary>
        protected override void OnAfterFetchRecord()
        {
            base.OnAfterFetchRecord();
            _allEntities = null;
            _cardValidated = false;
            _currentCard = null;
            _currentAccount = null;
            _currentPaymentMethod = null;
            _currentInvoice = null;
            _invoiceValidated.Clear();
            _currentInvoiceIds.Clear();
        }

        protected override void OnBeforeImportData(ImportSettings settings, IEnumerable<PropertyMapping> mappings)
        {
            base.OnBeforeImportData(settings, mappings);
            // Forces GetPaymentMethodByDesc to reload the methods for each import run.
            _allPaymentMethods = null;
        }

        protected override bool SuppressValidationWarning(IValidationResult validationResult)
        {
            // The nothing-to-import warning is suppressed; all other results go to the base class.
            if (validationResult != null && validationResult.Code == ValidationCodes.WarningNothingToImport)
            {
                return true;
            }
            return base.SuppressValidationWarning(validationResult);
        }

        /// <summary>
        /// Requires the header column that matches the chosen identification mode. Any other
        /// IdentifyBy value adds no requirement.
        /// </summary>
        private IEnumerable<IValidationResult> GetIdentifierPropertyValidator(ImportSettings settings,
            IReadOnlyCollection<string> headers)
        {
            switch (settings.IdentifyBy)
            {
                case IdentifyBy.LastNameFirstName:
                    return VerifyMandatoryField(headers, PROPERTY_LAST_NAME,
                        ImportExportAttributeName.CustomerLastName);

                case IdentifyBy.CardId:
                    return VerifyMandatoryField(headers, PROPERTY_CARD_ID, ImportExportAttributeName.CardId);
   
                case IdentifyBy.RecordId:
                    return VerifyMandatoryField(headers, PROPERTY_RECORD_ID, ImportExportAttributeName.CardRecordId);
     
            }
            return Enumerable.Empty<IValidationResult>();
        }

        protected override IEnumerable<Func<ImportSettings, IReadOnlyCollection<string>, IEnumerable<IValidationResult>>>
            GetMappingValidators()
        {
            // Keeps the base validators and appends the identifier check and
            // GetConditionlPropertyValidations.
            return base.GetMappingValidators().Concat(new[]
            {
                new Func<ImportSettings, IReadOnlyCollection<string>, IEnumerable<IValidationResult>>(
                    GetIdentifierPropertyValidator),
                GetConditionlPropertyValidations
            });
        }

        /// <summary>
        /// Any existing item matched by GetItem is rejected with ErrorCannotUpdateRecord, so
        /// receipts are only added, never updated.
        /// </summary>
        protected override IEnumerable<ValidationCodes> GetRejectItemCodes(IReceivePaymentEvent entity)
        {
            return new[] {ValidationCodes.ErrorCannotUpdateRecord};
        }

        protected override IReceivePaymentEvent SetEntity(IReceivePaymentEvent entity)
        {
            // Builds or fills the entity from all records of the item, using the current mappings,
            // duplicate mode and identification mode.
            return Formatter.SetEntity(entity, Records, Mappings, Mode, IdentifyBy);
        }

        protected override void AddImportRules()
        {
            // The card check is registered on card ID, record ID and last name. _cardValidated
            // makes only the first call for an item do any work.
            ImportValidationManager.AddImportRule(ValidationCardValid, Severity.Error, PROPERTY_CARD_ID);
            ImportValidationManager.AddImportRule(ValidationCardValid, Severity.Error, PROPERTY_RECORD_ID);
            ImportValidationManager.AddImportRule(ValidationCardValid, Severity.Error, PROPERTY_LAST_NAME);
            // Header rules follow: deposit account, ID number, receipt date, and the
            // thirteen-period financial year date check.
            ImportValidationManager.AddImportRule(ImportVerifyDepositAccount, Severity.Error, PROPERTY_ACCOUNT_ID, true);
            ImportValidationManager.AddImportRule(ValidateIdNumber, Severity.Warning, PROPERTY_EVENT_ID, true);
            ImportValidationManager.AddImportRule(ImportVerifyReceiptDate, Severity.Warning, PROPERTY_RECEIPT_DATE,
                true);
            ImportValidationManager.AddImportRule(Validate13PeriodFinancialYearDate, Severity.Warning,
                PROPERTY_RECEIPT_DATE, true);
            // Invoice matching is registered on invoice number, customer PO and invoice date.
            // _invoiceValidated keeps the matching to once per record.
            ImportValidationManager.AddImportRule(ImportVerifyInvoice, Severity.Warning, PROPERTY_INVOICE_NUMBER, true);
            ImportValidationManager.AddImportRule(ImportVerifyInvoice, Severity.Warning, PROPERTY_CUSTOMERPO_NUMBER, true);
            ImportValidationManager.AddImportRule(ImportVerifyInvoice, Severity.Warning, PROPERTY_INVOICE_DATE, true);
            // The amount rule compares against _currentInvoice, which the invoice rules set for
            // the record.
            ImportValidationManager.AddImportRule(ValidationLineAmount, Severity.Error, PROPERTY_AMOUNT_APPLIED, true);
            ImportValidationManager.AddImportRule(VerifyCurrencyId, Severity.Warning, PROPERTY_CURRENCY_ID);
            ImportValidationManager.AddImportRule(VerifyExchangeRate, Severity.Warning, PROPERTY_CURRENCY_RATE);
            ImportValidationManager.AddImportRule(VerifyMemo, Severity.Warning, PROPERTY_MEMO);
            ImportValidationManager.AddImportRule(VerifyCurrencyId, Severity.Warning, PROPERTY_CURRENCY_ID);
            ImportValidationManager.AddImportRule(VerifyExchangeRate, Severity.Warning, PROPERTY_CURRENCY_RATE);
            // The payment method rule runs before the card and cheque detail rules are registered,
            // and those rules read _currentPaymentMethod.
            ImportValidationManager.AddImportRule(ValidatePaymentMethod, Severity.Warning, PROPERTY_PAYMENT_METHOD);
            ImportValidationManager.AddImportRule(ImportVerifyPaymentNotes, Severity.Warning, PROPERTY_PAYMENT_NOTES);
            ImportValidationManager.AddImportRule(ImportVerifyNameOnCard, Severity.Warning, PROPERTY_CARDNAME);
            ImportValidationManager.AddImportRule(ImportVerifyCardNumber, Severity.Warning, PROPERTY_CARDNUMBER);
            ImportValidationManager.AddImportRule(ImportVerifyAuthorisationCode, Severity.Warning,
                PROPERTY_AUTHORISATION_CODE);

            // Cheque detail rules differ by compliance region: AU checks BSB and drawer name, and
            // NZ checks bank and branch and account name.
            if (CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.AU)
            {
                ImportValidationManager.AddImportRule(ImportVerifyBSB, Severity.Warning, PROPERTY_BSB);
                ImportValidationManager.AddImportRule(ImportVerifyDrawerAccountName, Severity.Warning,
                    PROPERTY_DRAWER_ACCOUNT_NAME);
            }
            else if (CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.NZ)
            {
                ImportValidationManager.AddImportRule(ImportVerifyBankAndBranch, Severity.Warning, PROPERTY_BANK_BRANCH);
                ImportValidationManager.AddImportRule(ImportVerifyAccountName, Severity.Warning, PROPERTY_ACCOUNTNAME);
            }

            // Registered in every region, but ImportVerifyAccountNumber only handles AU and NZ.
            ImportValidationManager.AddImportRule(ImportVerifyAccountNumber, Severity.Warning, PROPERTY_ACCOUNT_NUMBER);
            ImportValidationManager.AddImportRule(ImportVerifyChequeNumber, Severity.Warning, PROPERTY_CHEQUE_NUMBER);
        }

        /// <summary>
        /// Resolves the deposit bank account text to an account Id and stores it as the value. Only
        /// record index 0 is checked. Every failure blanks the field and returns false.
        /// </summary>
        private bool ImportVerifyDepositAccount(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                return true;
            }

            var accountId = value;
            // A missing account falls back to the default customer-receipts bank account. If no
            // default exists, the nullable Id converts to an empty string. Either way the warning
            // is raised and false is returned.
            if (string.IsNullOrEmpty(accountId))
            {
                value = DefaultBankAccountCustomerReceiptsAccountId.ToString();
                SetDetailRecordValues(PROPERTY_ACCOUNT_ID, value);
                e.SetWarningCode(ValidationCodes.WarningMissingDepositAccount);
                return false;
            }

            // Alphanumeric account identifiers may have up to 10 characters, numeric ones up to 5.
            // For example, an 11-character alphanumeric identifier is rejected before any lookup.
            var useAlpha = UseAlphaAccountidentifier(e.CompanyFile);
            var maxlength = useAlpha ? 10 : 5;
            if (accountId.Length > maxlength)
            {
                value = "";
                SetDetailRecordValues(PROPERTY_ACCOUNT_ID, value);
                e.SetErrorCode(ValidationCodes.ErrorInvalidAccount);
                return false;
            }

            if (!useAlpha)
            {
                // Numeric identifiers are normalised by AccountUtility before lookup; a null
                // result means the text does not fit the account number format.
                accountId = AccountUtility.GetFormattedAccountNumber(accountId);
                if (accountId == null)
                {
                    value = "";
                    SetDetailRecordValues(PROPERTY_ACCOUNT_ID, value);
                    e.SetErrorCode(ValidationCodes.ErrorInvalidAccountFormat);
                    return false;
                }
            }

            // The account must exist, must not be a header account, and must have the Bank subtype
            // before it is accepted.
            var account = Cache.GetItemList<IAccount>().GetAccountByIdentifier(accountId);
            if (account != null)
            {
                if (account.IsHeader)
                {
                    value = "";
                    SetDetailRecordValues(PROPERTY_ACCOUNT_ID, value);
                    e.SetErrorCode(ValidationCodes.ErrorHeaderAccount);
                    return false;
                }

                if (account.SubType != SubAccountType.Bank)
                {
                    value = "";
                    SetDetailRecordValues(PROPERTY_ACCOUNT_ID, value);
                    e.SetErrorCode(ValidationCodes.ErrorNonBankDepositAccount);
                    return false;
                }

                // On success the identifier text is replaced by the account's internal Id, and the
                // account is kept for the item.
                _currentAccount = account;
                value = account.Id.ToString();
                SetDetailRecordValues(PROPERTY_ACCOUNT_ID, value);
            }
            else
            {
                value = "";
                SetDetailRecordValues(PROPERTY_ACCOUNT_ID, value);
                e.SetErrorCode(ValidationCodes.ErrorHeaderAccount);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only record index 0 keeps a memo; other records are blanked but still pass.
        /// </summary>
        private bool VerifyMemo(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                value = "";
                return true;
            }
            // An empty memo becomes "PAYMENT", followed by "; " and the customer's name if the
            // card rule has already found a customer. It still returns false with a warning.
            if (string.IsNullOrEmpty(value))
            {
                value = "PAYMENT";
                if (_currentCard != null)
                    value += "; " + _currentCard.GetName();
                e.Result.Code = ValidationCodes.WarningMemoDescriptionTruncated;
                return false;
            }
            // Memos longer than 255 characters are cut to their first 255 characters.
            if (value.Length > 255)
            {
                value = value.Remove(255);
                e.Result.Code = ValidationCodes.WarningMemoDescriptionWasTruncated;
                return false;
            }
            return true;
        }

        private bool VerifyCurrencyId(ref string value, ImportRuleArgs e)
        {
            // An empty currency returns false without setting a code. When multi-currency is off,
            // a given currency is blanked with a warning.
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            var preferences = Cache.GetCompanyPreferences();

            if (preferences.UseMultiCurrency == false)
            {
                value = string.Empty;
                e.Result.Code = ValidationCodes.WarningCurrencyIdBlanked;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills or checks the exchange rate. Parsing uses NumberStyles.Any with a null provider,
        /// which means the current culture's number format.
        /// </summary>
        private bool VerifyExchangeRate(ref string value, ImportRuleArgs e)
        {
            if (string.IsNullOrEmpty(value))
            {
                // With no rate but a currency code given, the currency's manual exchange rate is
                // used, looked up through ICurrencyService.
                if (!string.IsNullOrEmpty(GetRecordValue(PROPERTY_CURRENCY_ID, "")))
                {
                    var fcCurrencyService = CompanyFile.Application.CreateService<ICurrencyService>(CompanyFile);
                    var fcCurrency = fcCurrencyService.GetCurrencyByCode(GetRecordValue(PROPERTY_CURRENCY_ID, ""));
                    value = fcCurrency.ManualExchangeRate.ToString();
                    e.Result.Code = ValidationCodes.WarningExchangeRateNotProvided;
                    return false;
                }
            }
            else
            {
                double result;
                // Unparseable text is also replaced by the manual rate of the record's currency.
                if (!double.TryParse(value, NumberStyles.Any, null, out result))
                {
                    var fcCurrencyService = CompanyFile.Application.CreateService<ICurrencyService>(CompanyFile);
                    var fcCurrency = fcCurrencyService.GetCurrencyByCode(GetRecordValue(PROPERTY_CURRENCY_ID, ""));
                    value = fcCurrency.ManualExchangeRate.ToString();
                    e.Result.Code = ValidationCodes.WarningExchangeRateNotProvided;
                    return false;
                }
                // A valid rate in a file without multi-currency is reset to "0.00".
                if (Cache.GetCompanyPreferences().UseMultiCurrency == false)
                {
                    value = "0.00";
                    e.Result.Code = ValidationCodes.WarningCurrencyIdBlanked;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Resolves the payment method description at record index 0 to a method Id and sets
        /// _currentPaymentMethod for the detail rules.
        /// </summary>
        private bool ValidatePaymentMethod(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                return true;
            }
            var paymentMethod = GetValidRecordValue(PROPERTY_PAYMENT_METHOD, x => !string.IsNullOrEmpty(x), "");
            if (!string.IsNullOrEmpty(paymentMethod))
            {
                // Descriptions over 20 characters are cut to 20 and then looked up. For example, a
                // 25-character description is searched by its first 20 characters.
                if (paymentMethod.Length > 20)
                {
                    paymentMethod = paymentMethod.Remove(20);
                    e.Result.Code = ValidationCodes.WarningPaymentMethodWasTruncated;
                }
                // The lookup is an exact, case-sensitive match on Description. With no match, the
                // field is blanked with a warning.
                _currentPaymentMethod = GetPaymentMethodByDesc(paymentMethod);
                if (_currentPaymentMethod == null)
                {
                    value = "";
                    SetDetailRecordValues(PROPERTY_PAYMENT_METHOD, value);
                    e.Result.Code = ValidationCodes.WarningMissingPaymentMethod;
                    return false;
                }
                value = _currentPaymentMethod.Id.ToString();
                SetDetailRecordValues(PROPERTY_PAYMENT_METHOD, value);
                // A found method still returns false if the truncation warning was set above.
                return e.Result.Code == ValidationCodes.Success;
            }
            // Without a payment method the field is stored empty and the rule passes.
            value = "";
            SetDetailRecordValues(PROPERTY_PAYMENT_METHOD, value);
            return true;
        }

        /// <summary>
        /// Payment notes are kept only at record index 0, and only when a payment method is also
        /// present.
        /// </summary>
        private bool ImportVerifyPaymentNotes(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                return true;
            }
            var paymentNotes = GetValidRecordValue(PROPERTY_PAYMENT_NOTES, x => !string.IsNullOrEmpty(x), "");
            if (!string.IsNullOrEmpty(paymentNotes))
            {
                var paymentMethod = GetValidRecordValue(PROPERTY_PAYMENT_METHOD, x => !string.IsNullOrEmpty(x), "");
                if (string.IsNullOrEmpty(paymentMethod))
                {
                    value = "";
                    SetDetailRecordValues(PROPERTY_PAYMENT_NOTES, value);
                    e.Result.Code = ValidationCodes.WarningPaymentNotesWereBlanked;
                    return false;
                }
                // Notes over 255 characters keep their first 255 with a truncation warning.
                if (paymentNotes.Length > 255)
                {
                    value = paymentNotes.Remove(255);
                    SetDetailRecordValues(PROPERTY_PAYMENT_NOTES, value);
                    e.Result.Code = ValidationCodes.WarningNotesWereTruncated;
                    return false;
                }
            }
            value = paymentNotes;
            SetDetailRecordValues(PROPERTY_PAYMENT_NOTES, value);
            return true;
        }

        /// <summary>
        /// Checks the receipt ID number at record index 0; other records pass unchanged.
        /// </summary>
        private bool ValidateIdNumber(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                return true;
            }
            if (string.IsNullOrEmpty(value))
            {
                SetDetailRecordValues(PROPERTY_EVENT_ID, "");
                e.SetWarningCode(ValidationCodes.WarningNoIdNoProvided);
                return false;
            }

            // IDs over 13 characters keep their first 13. A warning is raised, but checking
            // continues so the shortened ID is still tested for duplicates.
            if (value.Length > 13)
            {
                value = value.Remove(13);
                SetDetailRecordValues(PROPERTY_EVENT_ID, value);
                e.SetWarningCode(ValidationCodes.WarningIdNoWasTruncated);
            }
            var eventId = value;
            // Only when Mode is exactly IdNumber is an ID already used by an existing receipt
            // event an error; the field is then blanked.
            if (Mode == DuplicateCheckMode.IdNumber && GetAllEntities().Any(x => x.EventId == eventId))
            {
                value = "";
                SetDetailRecordValues(PROPERTY_EVENT_ID, value);
                e.SetErrorCode(ValidationCodes.ErrorCannotUpdateRecord);
                return false;
            }

            SetDetailRecordValues(PROPERTY_EVENT_ID, value);
            // Returns false whenever any result has a non-zero code, so a truncated ID fails even
            // though it was stored.
            return e.Results.Any(x => (int) x.Code != 0) == false;
        }

        /// <summary>
        /// Loaded from the company file on first use and kept for the instance.
        /// </summary>
        private IAccountingProperties AccountingProperties
        {
            get { return _accountingProperties ?? (_accountingProperties = CompanyFile.AccountingProperties); }
        }

        /// <summary>
        /// Checks the receipt date at record index 0. Each failure blanks the field.
        /// </summary>
        private bool ImportVerifyReceiptDate(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                return true;
            }
            if (string.IsNullOrEmpty(value))
            {
                value = "";
                SetDetailRecordValues(PROPERTY_RECEIPT_DATE, value);
                e.SetWarningCode(ValidationCodes.WarningNoDepositDateProvided);
                return false;
            }
            // Text that ToDateTime cannot parse is an error. A parsed date must also be on or
            // after the conversion date, and then on or after the lock period date.
            var dateOccurred = value.ToDateTime();
            if (dateOccurred == null)
            {
                value = "";
                SetDetailRecordValues(PROPERTY_RECEIPT_DATE, value);
                e.SetErrorCode(ValidationCodes.ErrorInvalidDate);
                return false;
            }
            if (dateOccurred < AccountingProperties.ConvertDate)
            {
                value = "";
                SetDetailRecordValues(PROPERTY_RECEIPT_DATE, value);
                e.SetErrorCode(ValidationCodes.ErrorDateOutsideConversionDate);
                return false;
            }
            if (dateOccurred < CompanyFile.LockPeriodDate(Cache.GetCompanyPreferences()))
            {
                value = "";
                SetDetailRecordValues(PROPERTY_RECEIPT_DATE, value);
                e.SetErrorCode(ValidationCodes.ErrorDateOutsideOfLockPeriod);
                return false;
            }
            SetDetailRecordValues(PROPERTY_RECEIPT_DATE, value);
            return true;
        }

        /// <summary>
        /// Runs for every record, not just index 0. Text that is not a decimal is blanked with an
        /// error.
        /// </summary>
        private bool ValidationLineAmount(ref string value, ImportRuleArgs e)
        {
            var amount = value.ToDecimal();
            if (amount == null)
            {
                value = "";
                e.SetErrorCode(ValidationCodes.ErrorAmountAppliedInvalid);
                return false;
            }

            // An amount above the balance due of the invoice matched by the invoice rule gives a
            // warning and keeps the value. With no matched invoice, any valid decimal passes.
            if (_currentInvoice != null && amount > _currentInvoice.GetBalanceDue())
            {
                e.SetWarningCode(ValidationCodes.WarningAmountAppliedExceedsBalanceDue);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds the item's customer once, at record index 0, from the last name, record ID and
        /// card ID fields.
        /// </summary>
        private bool ValidationCardValid(ref string value, ImportRuleArgs e)
        {
            if (_cardValidated || e.RecordIndex != 0)
            {
                return true;
            }

            _cardValidated = true;
            var cardid = GetRecordValue(PROPERTY_CARD_ID, 0, "");
            // "*None" counts as no card ID for this emptiness check only. GetCustomerCards still
            // receives the raw value and treats it as the generic card.
            if (cardid == GENERIC_CARD)
                cardid = "";

            // With no identifier at all, the error code follows the chosen identification mode.
            // Any other mode reports the identifier-length error.
            if (string.IsNullOrEmpty(GetRecordValue(PROPERTY_LAST_NAME, 0, "")) &&
                string.IsNullOrEmpty(cardid) &&
                string.IsNullOrEmpty(GetRecordValue(PROPERTY_RECORD_ID, 0, "")))
            {
                switch (IdentifyBy)
                {
                    case IdentifyBy.LastNameFirstName:
                        e.Result.Code = ValidationCodes.ErrorEmptyLastName;
                        break;
                    case IdentifyBy.CardId:
                        e.Result.Code = ValidationCodes.ErrorEmptyCardId;
                        break;
                    case IdentifyBy.RecordId:
                        e.Result.Code = ValidationCodes.ErrorEmptyCardRecordId;
                        break;
                    default:
                        e.Result.Code = ValidationCodes.ErrorCardIdentifierLengthExceed;
                        break;
                }
                return false;
            }

            // No match and more than one match both blank all four card fields and return a
            // warning.
            var cards = GetCustomerCards();
            if (cards.IsNullOrEmpty())
            {
                value = "";
                UpdateAllCardRelatedFields("");

                e.Result.Code = ValidationCodes.WarningCustomerNotFound;
                return false;
            }

            if (cards.HasMoreThanOneItem())
            {
                value = "";
                UpdateAllCardRelatedFields("");
                e.Result.Code = ValidationCodes.WarningDuplicateCustomerFound;
                return false;
            }

            // A single match becomes the current customer, and its internal Id is written into all
            // four card fields.
            _currentCard = cards.Single() as ICustomer;
            value = _currentCard.Id.ToString();
            UpdateAllCardRelatedFields(value);

            return true;
        }

        /// <summary>
        /// Name on card keeps its first 50 characters.
        /// </summary>
        private bool ImportVerifyNameOnCard(ref string value, ImportRuleArgs e)
        {
            return ImportVerifyCardPaymentProperties(ref value, e, x => x.Length > 50 ? x.Remove(50) : x,
                ValidationCodes.WarningNameOnCardBlanked, ValidationCodes.WarningNameOnCardWasTruncated);
        }

        /// <summary>
        /// Card number keeps only its last four characters. For example, "4111111111111111" becomes
        /// "1111" with a truncation warning.
        /// </summary>
        private bool ImportVerifyCardNumber(ref string value, ImportRuleArgs e)
        {
            return ImportVerifyCardPaymentProperties(ref value, e, x => x.Length > 4 ? x.Substring(x.Length - 4) : x,
                ValidationCodes.WarningCardNumberBlanked, ValidationCodes.WarningCardNumberWasTruncated);
        }

        /// <summary>
        /// Authorisation code keeps its first 255 characters.
        /// </summary>
        private bool ImportVerifyAuthorisationCode(ref string value, ImportRuleArgs e)
        {
            return ImportVerifyCardPaymentProperties(ref value, e, x => x.Length > 255 ? x.Remove(255) : x,
                ValidationCodes.WarningAuthorisationCodeBlanked, ValidationCodes.WarningAuthorisationCodeWasTruncated);
        }

        /// <summary>
        /// Shared check for the card payment fields at record index 0. The field's value is passed
        /// through the validate transform, and a changed result counts as invalid.
        /// </summary>
        private bool ImportVerifyCardPaymentProperties(ref string value, ImportRuleArgs e,
            Func<string, string> validate, ValidationCodes codeWhenPaymentMethodInvalid,
            ValidationCodes codeWhenValueInvalid)
        {
            if (e.RecordIndex != 0)
            {
                return true;
            }
            var newValue = GetValidRecordValue(e.Rule.PropertyName, x => !string.IsNullOrEmpty(x));
            if (!string.IsNullOrEmpty(newValue))
            {
                var paymentMethod = GetValidRecordValue(PROPERTY_PAYMENT_METHOD, x => !string.IsNullOrEmpty(x), "");
                // A card detail with no payment method in the item is blanked with the first code.
                if (string.IsNullOrEmpty(paymentMethod))
                {
                    value = "";
                    SetDetailRecordValues(e.Rule.PropertyName, value);
                    e.Result.Code = codeWhenPaymentMethodInvalid;
                    return false;
                }
                // A resolved method whose type is neither Card nor DirectDebit also blanks the
                // field. An unresolved method skips this test.
                if (_currentPaymentMethod != null && _currentPaymentMethod.Type != PaymentType.Card &&
                    _currentPaymentMethod.Type != PaymentType.DirectDebit)
                {
                    value = "";
                    SetDetailRecordValues(e.Rule.PropertyName, value);
                    e.Result.Code = codeWhenPaymentMethodInvalid;
                    return false;
                }
                // If the transform changes the value, the changed value is stored with the second
                // code. For example, a 60-character name is stored as its first 50 characters.
                var processedValue = validate(newValue);
                if (processedValue != newValue)
                {
                    value = processedValue;
                    SetDetailRecordValues(e.Rule.PropertyName, value);
                    e.Result.Code = codeWhenValueInvalid;
                    return false;
                }
            }
            value = newValue;
            SetDetailRecordValues(e.Rule.PropertyName, value);
            return true;
        }

        /// <summary>
        /// BSB text that does not match the pattern becomes empty and gets the WasTruncated code.
        /// There is no length limit.
        /// </summary>
        private bool ImportVerifyBSB(ref string value, ImportRuleArgs e)
        {
            return ImportVerifyChequePaymentProperties(ref value, e, x => REGEX_BSB.IsMatch(x) ? x : "", x => x,
                ValidationCodes.WarningBSBBlanked, ValidationCodes.WarningBSBWasTruncated, ValidationCodes.Success);
        }

        /// <summary>
        /// The account number rule depends on the region. AU keeps the first 9 characters and has
        /// no format test.
        /// </summary>
        private bool ImportVerifyAccountNumber(ref string value, ImportRuleArgs e)
        {
            if (CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.AU)
            {
                return ImportVerifyChequePaymentProperties(ref value, e, x => x, x => x.Length > 9 ? x.Remove(9) : x,
                    ValidationCodes.WarningAccountNumberBlanked, ValidationCodes.Success,
                    ValidationCodes.WarningAccountNumberWasTruncated);
            }
            if (CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.NZ)
            {
                // NZ first requires the digits-dash-digits pattern, then keeps the first 10
                // characters. For example, "1234567-123" becomes "1234567-12".
                return ImportVerifyChequePaymentProperties(ref value, e, x => REGEX_ACCOUNTNUMBER_NZ.IsMatch(x) ? x : "",
                    x => x.Length > 10 ? x.Remove(10) : x,
                    ValidationCodes.WarningAccountNameBlanked, ValidationCodes.Success,
                    ValidationCodes.WarningAccountNameWasTruncated);
            }
            // Any region other than AU or NZ reaches this exception when the rule runs.
            throw new InvalidOperationException("Compliance Region must be either AU or NZ");
        }

        /// <summary>
        /// Drawer account name keeps its first 32 characters, with no format test.
        /// </summary>
        private bool ImportVerifyDrawerAccountName(ref string value, ImportRuleArgs e)
        {
            return ImportVerifyChequePaymentProperties(ref value, e, x => x, x => x.Length > 32 ? x.Remove(32) : x,
                ValidationCodes.WarningAccountNameBlanked, ValidationCodes.Success,
                ValidationCodes.WarningAccountNameWasTruncated);
        }

        /// <summary>
        /// Bank and branch text that fails the pattern becomes empty. There is no length limit.
        /// </summary>
        private bool ImportVerifyBankAndBranch(ref string value, ImportRuleArgs e)
        {
            return ImportVerifyChequePaymentProperties(ref value, e,
                x => REGEX_BANKANDBRANCH.IsMatch(x) ? x : "",
                x => x, ValidationCodes.WarningBSBBlanked, ValidationCodes.WarningBSBWasTruncated,
                ValidationCodes.Success);
        }

        /// <summary>
        /// Account name and cheque number are limited to 32 and 25 characters, with no format test.
        /// </summary>
        private bool ImportVerifyAccountName(ref string value, ImportRuleArgs e)
        {
            return ImportVerifyChequePaymentProperties(ref value, e, x => x,
                x => x.Length > 32 ? x.Remove(32) : x,
                ValidationCodes.WarningAccountNameBlanked, ValidationCodes.Success,
                ValidationCodes.WarningAccountNameWasTruncated);
        }

        private bool ImportVerifyChequeNumber(ref string value, ImportRuleArgs e)
        {
            return ImportVerifyChequePaymentProperties(ref value, e, x => x,
                x => x.Length > 25 ? x.Remove(25) : x,
                ValidationCodes.WarningChequeNumberBlanked, ValidationCodes.Success,
                ValidationCodes.WarningChequeNumberWasTruncated);
        }

        /// <summary>
        /// Shared check for the cheque fields at record index 0. The format test runs before the
        /// length test, and each failure stores the transformed value with its own code.
        /// </summary>
        private bool ImportVerifyChequePaymentProperties(ref string value, ImportRuleArgs e,
            Func<string, string> validateFormat,
            Func<string, string> validateMaxLength, ValidationCodes codeWhenInvalidPaymentMethod,
            ValidationCodes codeWhenInvalidFormat, ValidationCodes codeWhenExceedMaxLength)
        {
            if (e.RecordIndex != 0)
            {
                return true;
            }
            var newValue = GetValidRecordValue(e.Rule.PropertyName, x => !string.IsNullOrEmpty(x), "");
            if (!string.IsNullOrEmpty(newValue))
            {
                // A cheque detail is blanked when the item has no payment method, or when the
                // resolved method is not of type Cheque.
                if (string.IsNullOrEmpty(GetValidRecordValue(PROPERTY_PAYMENT_METHOD, x => !string.IsNullOrEmpty(x), "")) ||
                    _currentPaymentMethod != null && _currentPaymentMethod.Type != PaymentType.Cheque)
                {
                    value = "";
                    SetDetailRecordValues(e.Rule.PropertyName, value);
                    e.Result.Code = codeWhenInvalidPaymentMethod;
                    return false;
                }
                // Format transforms return "" on mismatch, so a format failure always stores an
                // empty field.
                var processedValue = validateFormat(newValue);
                if (processedValue != newValue)
                {
                    value = processedValue;
                    SetDetailRecordValues(e.Rule.PropertyName, value);
                    e.Result.Code = codeWhenInvalidFormat;
                    return false;
                }
                // The length test runs on the original text, which passed the format test.
                processedValue = validateMaxLength(newValue);
                if (processedValue != newValue)
                {
                    value = processedValue;
                    SetDetailRecordValues(e.Rule.PropertyName, value);
                    e.Result.Code = codeWhenExceedMaxLength;
                    return false;
                }
            }
            value = newValue;
            SetDetailRecordValues(e.Rule.PropertyName, value);
            return true;
        }

        /// <summary>
        /// Matches the record's invoice number or customer PO to one sale event and replaces the
        /// references with that event's Id.
        /// </summary>
        private bool ImportVerifyInvoice(ref string value, ImportRuleArgs e)
        {
            // After the first of the three registered properties has run for a record, later calls
            // return true without changing their value.
            if (_invoiceValidated.Contains(e.RecordIndex))
            {
                return true;
            }

            _invoiceValidated.Add(e.RecordIndex);
            var invoiceNumber = GetRecordValue(PROPERTY_INVOICE_NUMBER, e.RecordIndex, "");
            var hasInvoiceNumber = !string.IsNullOrEmpty(invoiceNumber);
            var customerPo = GetRecordValue(PROPERTY_CUSTOMERPO_NUMBER, e.RecordIndex, "");
            var hasCustomerPo = !string.IsNullOrEmpty(customerPo);
            var invoiceDate = GetRecordValue(PROPERTY_INVOICE_DATE, e.RecordIndex, "").ToDateTime();
            // At least one of invoice number or customer PO is required; the invoice date alone
            // cannot find an invoice.
            if (!hasInvoiceNumber && !hasCustomerPo)
            {
                e.SetErrorCode(ValidationCodes.WarningNoInvoiceNumberAndPONumber);
                return false;
            }
            IEnumerable<ISaleEvent> matchInvoiceList = null;
            IEnumerable<ISaleEvent> matchForCustomerPoList = null;
            IEnumerable<ISaleEvent> resultList = null;

            // The invoice number may be truncated by the helper. The shortened text goes into the
            // current value or back into the record, and any error from the helper stops matching.
            if (hasInvoiceNumber)
            {
                matchInvoiceList = ValidateInvoiceForInvoiceNumber(ref invoiceNumber, customerPo, e);
                if (e.Rule.PropertyName == PROPERTY_INVOICE_NUMBER)
                {
                    value = invoiceNumber;
                }
                else
                {
                    SetRecordValue(PROPERTY_INVOICE_NUMBER, e.RecordIndex, invoiceNumber);
                }
                if (e.Results.Any(x => x.Severity == Severity.Error))
                {
                    return false;
                }
            }

            if (hasCustomerPo)
            {
                matchForCustomerPoList = ValidateInvoiceForCustomerPONumber(ref customerPo, invoiceNumber, e);
                if (e.Rule.PropertyName == PROPERTY_CUSTOMERPO_NUMBER)
                {
                    value = customerPo;
                }
                else
                {
                    SetRecordValue(PROPERTY_CUSTOMERPO_NUMBER, e.RecordIndex, customerPo);
                }
                if (e.Results.Any(x => x.Severity == Severity.Error))
                {
                    return false;
                }
            }

            // Neither lookup found anything: the error names the invoice number if one was given,
            // otherwise the PO.
            if (matchInvoiceList.IsNullOrEmpty() && matchForCustomerPoList.IsNullOrEmpty())
            {
                if (hasInvoiceNumber)
                {
                    e.SetErrorCode(ValidationCodes.ErrorCustomerInvoiceNotFound);
                }
                else if (hasCustomerPo)
                {
                    e.SetErrorCode(ValidationCodes.ErrorInvoiceForPONotFound);
                }
                return false;
            }

            // When only one lookup has matches, its list is used. A warning is added if the other
            // reference was given but found nothing.
            if (matchInvoiceList.IsNullOrEmpty())
            {
                resultList = matchForCustomerPoList;
                if (hasInvoiceNumber)
                    e.Results.Add(ValidationCodes.WarningMultipleInvoiceFound, Severity.Warning);
            }
            else if (matchForCustomerPoList.IsNullOrEmpty())
            {
                resultList = matchInvoiceList;
                if (hasCustomerPo)
                    e.Results.Add(ValidationCodes.WarningMultipleInvoiceForSamePOFound, Severity.Warning);
            }
            else
            {
                // When both lookups have matches, invoice-number matches are kept only if some PO
                // match has the same ReferenceForCard. For example, if the number matches events A
                // and B and the PO matches an event with A's reference, only A remains.
                resultList = matchInvoiceList.Where(x =>
                    matchForCustomerPoList.Any(y => y.ReferenceForCard == x.ReferenceForCard));
                if (resultList.IsNullOrEmpty())
                {
                    e.SetErrorCode(ValidationCodes.ErrorCustomerInvoiceNotFound);
                    return false;
                }
            }

            // A parsed invoice date must equal the event's DateOccurred exactly, or matching
            // fails.
            if (invoiceDate != null)
            {
                resultList = resultList.Where(x => x.DateOccurred == invoiceDate.Value);
                if (resultList.IsNullOrEmpty())
                {
                    e.SetErrorCode(ValidationCodes.ErrorDateForInvoiceInvalid);
                    return false;
                }
            }
            // The first remaining event is chosen. Its Id is recorded so later records of this
            // item skip it.
            _currentInvoice = resultList.First();
            _currentInvoiceIds.Add(_currentInvoice.Id);
            if (e.Rule.PropertyName != PROPERTY_INVOICE_DATE)
            {
                value = _currentInvoice.Id.ToString();
            }
            // Both the invoice number and PO fields of this record are overwritten with the chosen
            // event's Id, whichever property triggered the rule.
            SetRecordValue(PROPERTY_INVOICE_NUMBER, e.RecordIndex, _currentInvoice.Id.ToString());
            SetRecordValue(PROPERTY_CUSTOMERPO_NUMBER, e.RecordIndex, _currentInvoice.Id.ToString());
            // Returns false if any warning or error was recorded, even though an invoice was
            // matched.
            return e.Results.Any(x => (int) x.Code != 0) == false;
        }

        /// <summary>
        /// Both services are created on first use and reused for the instance.
        /// </summary>
        private ISaleEventService GetSaleEventService()
        {
            return _saleEventService ??
                   (_saleEventService =
                       CompanyFile.Application.CreateService<ISaleEventService>(CompanyFile));
        }

        private ISaleQuoteService GetSaleQuoteService()
        {
            return _saleQuoteService ??
                   (_saleQuoteService = CompanyFile.Application.CreateService<ISaleQuoteService>(CompanyFile));
        }

        /// <summary>
        /// Returns candidate sale events for an invoice number. Null means none was found, and each
        /// empty filter stage sets an error code and returns the empty sequence.
        /// </summary>
        private IEnumerable<ISaleEvent> ValidateInvoiceForInvoiceNumber(ref string invoiceNumber, string customerPO,
            ImportRuleArgs e)
        {
            // Numbers over 8 characters are cut to 8 with a warning. Through ref, the caller sees
            // the shortened number too.
            if (invoiceNumber.Length > 8)
            {
                invoiceNumber = invoiceNumber.Remove(8);
                e.Results.Add(ValidationCodes.WarningInvoiceExceedMaxlength, Severity.Warning);
            }
            var invoiceNum = invoiceNumber.ToString();
            var result = GetSaleEventService().GetSaleEventsByInvoiceNo(invoiceNum);
            // If no sale event has this number but a quote does, the quote error is set; otherwise
            // null means not found.
            if (result.IsNullOrEmpty())
            {
                if (!GetSaleQuoteService().HasQuoteRecord(invoiceNum))
                {
                    return null;
                }
                e.SetErrorCode(ValidationCodes.ErrorInvoiceIsQuote);
                return null;
            }

            // With a known customer, only that customer's events are kept.
            if (_currentCard != null)
            {
                result = result.Where(x => x.CardId.HasValue && x.CardId.Value == _currentCard.Id);
                if (!result.Any())
                {
                    e.SetErrorCode(ValidationCodes.WarningDuplicateCustomerFound);
                    return result;
                }
            }

            // Events with a negative balance due are dropped next.
            result = result.Where(x => x.GetBalanceDue() >= 0);
            if (!result.Any())
            {
                e.SetErrorCode(ValidationCodes.ErrorInvoiceIsQuote);
                return result;
            }

            // Invoices already matched earlier in this item are dropped last.
            result = result.Where(x => _currentInvoiceIds.Contains(x.Id) == false);
            if (!result.Any())
            {
                e.SetErrorCode(ValidationCodes.ErrorInvoiceAlreadyApplied);
                return result;
            }

            return result;
        }

        /// <summary>
        /// PO references over 20 characters are an error. Other references are looked up by
        /// ReferenceForCard without filtering by customer.
        /// </summary>
        private IEnumerable<ISaleEvent> ValidateInvoiceForCustomerPONumber(ref string customerPO,
            string invoiceNumber, ImportRuleArgs e)
        {
            if (customerPO.Length > 20)
            {
                e.SetErrorCode(ValidationCodes.ErrorInvoiceForPONotFound);
                return null;
            }
            return GetSaleEventService().GetSaleEventsByReferenceForCard(customerPO);
        }

        /// <summary>
        /// Returns the mapped field of the record at index; empty when records or mappings are not
        /// set. Single throws unless exactly one mapping has the property.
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
        /// True when stripping non-alphanumeric characters leaves the trimmed text unchanged. For
        /// example, " AB12 " gives true and "AB-12" gives false.
        /// </summary>
        private bool RegularExpressionMatchAlphaNumeric(string value)
        {
            var rgx = new Regex("[^a-zA-Z0-9]");
            var result = rgx.Replace(value, "");
            if (value.ToString().Trim().Equals(result.ToString().Trim()) == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// All customer cards whose identifier is "*None", loaded once for the instance.
        /// </summary>
        private List<IIntCard> GetGenericCustomerCards(IIntCardService cardService)
        {
            return _genericCustomerCards ??
                   (_genericCustomerCards =
                       cardService.GetAllCustomers().Where(x => x.Identifier == GENERIC_CARD).Cast<IIntCard>().ToList());
        }

        private List<IIntCard> GetCardsByNameAndType(string firstnameRaw, string lastnameRaw,
            IIntCardService cardService)
        {
            // Empty names become "$$" in the key. For example, first "Jo" and last "Smith" give
            // "[Jo-Smith]", and no first name gives "[$$-Smith]".
            var key = string.Format("[{0}-{1}]",
                string.IsNullOrEmpty(firstnameRaw) ? "$$" : firstnameRaw,
                string.IsNullOrEmpty(lastnameRaw) ? "$$" : lastnameRaw);
            List<IIntCard> cards;
            if (!_cardsByName.TryGetValue(key, out cards))
            {
                cards = new List<IIntCard>(cardService.GetCardsByNameAndType(firstnameRaw, lastnameRaw,
                    CardType.Customer));
                _cardsByName[key] = cards;
            }
            // Returns a copy so the caller's RemoveItems calls leave the cached list unchanged.
            return new List<IIntCard>(cards);
        }

        /// <summary>
        /// Narrows the candidate customer cards using record index 0's identifiers, in order: last
        /// and first name, then record ID, then card ID. Any stage that rules out every candidate
        /// returns an empty list.
        /// </summary>
        private IList<IIntCard> GetCustomerCards()
        {
            var lastnameRaw = GetRecordValue(PROPERTY_LAST_NAME, 0, "");
            var firstnameRaw = GetRecordValue(PROPERTY_FIRST_NAME, 0, "");
            var cardidRaw = GetRecordValue(PROPERTY_CARD_ID, 0, "");
            var recordIdValue = GetRecordValue(PROPERTY_RECORD_ID, 0, "");
            var cardRecordId = recordIdValue.ToInteger();

            var result = new List<IIntCard>();
            var cardService = CompanyFile.Application.CreateService<IIntCardService>(CompanyFile);

            // Name matches form the starting list. No name match ends the search with no cards.
            if (!string.IsNullOrEmpty(lastnameRaw))
            {
                result = GetCardsByNameAndType(firstnameRaw, lastnameRaw, cardService);
                if (result.Count == 0)
                {
                    return result;
                }
            }

            // A record ID that is not an integer is skipped. An ID that is not a customer card
            // returns no cards. Otherwise the ID sets the list or filters the name matches down to
            // that card.
            if (cardRecordId != null)
            {
                var cardByRecordId = cardService.GetItemById(cardRecordId.Value);
                if (cardByRecordId == null || cardByRecordId.Type != CardType.Customer)
                {
                    return new List<IIntCard>();
                }
                if (result.Count == 0)
                {
                    result.Add(cardByRecordId as IIntCard);
                }
                else
                {
                    // For example, two cards named Smith with record ID matching one of them leave
                    // just that one.
                    result.RemoveItems(c => !(c.Id == cardByRecordId.Id));
                    if (result.Count == 0)
                    {
                        return result;
                    }
                }
            }

            // A card ID with no earlier candidates adds the matching card, or all generic cards
            // for "*None", which gives a duplicate warning when there are several.
            if (!string.IsNullOrEmpty(cardidRaw))
            {
                if (result.Count == 0)
                {
                    if (cardidRaw == GENERIC_CARD)
                        result.AddRange(GetGenericCustomerCards(cardService));
                    else
                    {
                        var cardByIdentifier = cardService.GetCardByIdentifier(cardidRaw);
                        if (cardByIdentifier == null || cardByIdentifier.Type != CardType.Customer)
                        {
                            return new List<IIntCard>();
                        }
                        result.Add(cardByIdentifier as IIntCard);
                    }
                }
                else
                {
                    // With earlier candidates, the card ID only filters them by Identifier, and
                    // "*None" is compared as literal text here.
                    result.RemoveItems(c => c.Identifier != cardidRaw);

                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// Writes one value into last name, first name, card ID and record ID through both setters;
        /// the card rule passes "" on failure or the card's Id on success.
        /// </summary>
        private void UpdateAllCardRelatedFields(string value)
        {
            SetRecordValue(PROPERTY_LAST_NAME, value);
            SetDetailRecordValues(PROPERTY_LAST_NAME, value);
            SetRecordValue(PROPERTY_FIRST_NAME, value);
            SetDetailRecordValues(PROPERTY_FIRST_NAME, value);
            SetRecordValue(PROPERTY_CARD_ID, value);
            SetDetailRecordValues(PROPERTY_CARD_ID, value);
            SetRecordValue(PROPERTY_RECORD_ID, value);
            SetDetailRecordValues(PROPERTY_RECORD_ID, value);
        }

        /// <summary>
        /// Id of the bank account set as the default for customer receipts, or null when no such
        /// setting exists.
        /// </summary>
        private int? DefaultBankAccountCustomerReceiptsAccountId
        {
            get
            {
                if (_defBankAccountCustomerReceipts == null)
                {
                    _defBankAccountCustomerReceipts =
                        CompanyFile.DefaultAccountSettingsService.GetDefaultAccounts()
                            .FirstOrDefault(x => x.SettingType == DefaultAccountSettingType.BankAccountCustomerReceipts);
                }

                return _defBankAccountCustomerReceipts == null
                    ? (int?) null
                    : _defBankAccountCustomerReceipts.AccountId;
            }
        }

        /// <summary>
        /// Loads all receipt events once per item; OnAfterFetchRecord clears the cache.
        /// </summary>
        private IEnumerable<IReceivePaymentEvent> GetAllEntities()
        {
            return _allEntities ?? (_allEntities = Service.GetAllItems());
        }

        /// <summary>
        /// Loads payment methods once per import run and returns the first whose Description
        /// matches exactly, or null.
        /// </summary>
        private IPaymentMethod GetPaymentMethodByDesc(string desc)
        {
            if (_allPaymentMethods == null)
            {
                _allPaymentMethods = CompanyFile.Application.CreateService<IPaymentMethodService>(CompanyFile)
                    .GetAllItems();
            }
            return _allPaymentMethods.FirstOrDefault(x => x.Description == desc);
        }
    }
}
