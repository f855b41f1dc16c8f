/*
 * Validates and reshapes the rows of a pay-bill import before they become IPayBillEvent entities,
 * building on the generic ImportService pipeline. Each record passes through the rules registered
 * in AddImportRules. Rules that take a string may rewrite the field value, often into an internal
 * id, and set result codes; rules that take an object adjust the formatted entity. The rules share
 * per-record state (_currentSupplier, _currentPaymentAccount, _currentBill and the validated
 * flags), which OnAfterFetchRecord resets, so the supplier and payment account found by earlier
 * rules narrow the bill, amount and remittance checks. Supplier, bill and quote lookups are cached
 * in fields, and the bill and quote caches are cleared in OnBeforeImportData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;

using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.Utilities.ARLive.Account;
using VALNEVIK.Huxley.Utilities.Context;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Utilities.Conversions;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    /// <summary>
    /// Import service for pay-bill events. It plugs its own rules, formatter and lookups into the
    /// generic ImportService for IPayBillEvent, which works through IIntPayBillEventService.
    /// </summary>
    [RegisterProfiledType(typeof(IPayBillImportService), ProductCode.Declared, ComplianceRegion.Declared)]
    public class PayBillImportService : ImportService<IPayBillEvent, IIntPayBillEventService>,
        IPayBillImportService
    {
        /// <summary>Property Name for Last Name</summary>
        private const string PROPERTY_LAST_NAME = "LastName";

        /// <summary>Property Name for First Name</summary>
        private const string PROPERTY_FIRST_NAME = "FirstName";

        /// <summary>Property Name for Address Line 1</summary>
        private const string PROPERTY_ADDRESS1 = "Address1";

        /// <summary>Property Name for Address Line 2</summary>
        private const string PROPERTY_ADDRESS2 = "Address2";

        /// <summary>Property Name for Address Line 3</summary>
        private const string PROPERTY_ADDRESS3 = "Address3";

        /// <summary>Property Name for Address Line 4</summary>
        private const string PROPERTY_ADDRESS4 = "Address4";

        /// <summary>Property Name for Payment Account</summary>
        private const string PROPERTY_PAYMENT_ACCOUNT = "AccountId";

        /// <summary>Property Name for Cheque Number</summary>
        private const string PROPERTY_CHEQUE_NUMBER = "EventId";

        /// <summary>Property Name for Date</summary>
        private const string PROPERTY_DATE = "DateOccurred";

        /// <summary>Property Name for Memo</summary>
        private const string PROPERTY_MEMO = "Memo";

        /// <summary>Property Name for Print</summary>
        private const string PROPERTY_PRINT = "ChequeAlreadyPrinted";

        /// <summary>Property Name for Currency Id</summary>
        private const string PROPERTY_CURRENCY_ID = "CurrencyId";

        /// <summary>Property Name for Exchange Rate</summary>
        private const string PROPERTY_CURRENCY_RATE = "Rate";

        /// <summary>Property Name for Particulars</summary>
        private const string PROPERTY_PARTICULARS = "Particulars";

        /// <summary>Property Name for Code</summary>
        private const string PROPERTY_CODE = "Code";

        /// <summary>Property Name for Reference</summary>
        private const string PROPERTY_REFERENCE = "Reference";

        /// <summary>Property Name for Card Identifier</summary>
        private const string PROPERTY_CARD_ID = "CardId";

        /// <summary>Property Name for Card Record Id</summary>
        private const string PROPERTY_RECORD_ID = "RecordId";

        /// <summary>Property Name for Delivery Status</summary>
        private const string PROPERTY_DELIVERY_STATUS = "DeliveryIntention";

        /// <summary>Property Name for Purchase Number</summary>
        private const string PROPERTY_PURCHASE_NUMBER = "PurchaseNumber";

        /// <summary>Property Name for Supplier Number</summary>
        private const string PROPERTY_SUPPLIER_NUMBER = "SupplierNumber";

        /// <summary>Property Name for Bill Date</summary>
        private const string PROPERTY_BILL_DATE = "BillDate";

        /// <summary>Property Name for Auto-Apply Amount</summary>
        private const string PROPERTY_AMOUNT = "Amount";

        /// <summary>Property Name for Text01</summary>
        private const string PROPERTY_TEXT01 = "Text01";

        /// <summary>Property Name for Text02</summary>
        private const string PROPERTY_TEXT02 = "Text02";

        /// <summary>Property Name for Text03</summary>
        private const string PROPERTY_TEXT03 = "Text03";

        /// <summary>Max Length of non-alpha acc id without delimiter</summary>
        private const int NON_ALPHA_ACCOUNT_IDENTIFIER_MAX_LENGTH = 5;

        /// <summary>Max Length of alpha acc id</summary>
        private const int ALPHA_ACCOUNT_IDENTIFIER_MAX_LENGTH = 10;

        /// <summary>Regular Expression for the Statement Text</summary>
        private static Regex REGEX_STATEMENTTEXT = new Regex("^[0-9A-Z\\/\\-&\\*\\.\\ ]*$");

        /// <summary>
        /// Regex for  Account Number
        /// </summary>
        private static Regex REGEX_ACCOUNTNUMBER = new Regex("^[0-9]-?[0-9]{4,}$");

        /// <summary>
        /// The base constructor binds the service to the company file. The two settings below limit
        /// which duplicate modes and identification choices an import may use.
        /// </summary>
        public PayBillImportService(ICompanyFile cf)
            : base(cf)
        {
            // Only Reject and Replace are accepted. ImportVerifyChequeNumber handles both: Reject
            // fails a record whose cheque number already exists, and Replace blanks the number
            // instead.
            AcceptableMode = DuplicateCheckMode.Reject | DuplicateCheckMode.Replace;
            // These three flags match the cases handled by GetIdentifierPropertyValidator and
            // ValidationCardValid. ValidationCardValid throws InvalidOperationException for any
            // other IdentifyBy when no identifying value is present.
            AcceptableIdentifyBy = IdentifyBy.CardIdentifier | IdentifyBy.CardRecordIdentifier | IdentifyBy.LastName;
        }

        /// <summary>
        /// Finds an already stored pay bill for the current record by cheque number (EventId) and
        /// payment account. The account text is formatted the same way ImportVerifyPaymentAccount
        /// normalises it, so the cache lookup sees the same identifier.
        /// </summary>
        protected override IPayBillEvent GetItem(ImportSettings settings)
        {
            string eventId = GetRecordValue(PROPERTY_CHEQUE_NUMBER, "");
            string accountId = GetRecordValue(PROPERTY_PAYMENT_ACCOUNT, "");

            // With numeric account identifiers the raw text is formatted before lookup. With
            // alphanumeric identifiers it is used exactly as imported.
            if (!UseAlphaAccountidentifier(CompanyFile))
            {
                accountId = AccountUtility.GetFormattedAccountNumber(accountId);
            }

            // If no account matches, the null-conditional passes a null account id. The duplicate
            // check then runs on the cheque number alone.
            var paymentAccount = Cache.GetItemList<IAccount>().GetAccountByIdentifier(accountId);
            return GetExistingEntity(eventId, paymentAccount?.Id);
        }

        /// <summary>
        /// ImportEntityPayBillPurchaseEventIdNotUnique is the code reported when an entity is
        /// rejected as an item. It is the same code ImportVerifyChequeNumber sets for a duplicate
        /// cheque in Reject mode.
        /// </summary>
        protected override IEnumerable<ValidationCodes> GetRejectItemCodes(IPayBillEvent entity)
        {
            return new[] { ValidationCodes.ImportEntityPayBillPurchaseEventIdNotUnique };
        }

        /// <summary>
        /// A new PayBillFormatter is created with the company file and this service's cache.
        /// SetEntity below uses it to turn records into the entity.
        /// </summary>
        protected override IEntityFormatter<IPayBillEvent> GetFormatter()
        {
            return new PayBillFormatter(CompanyFile, Cache);
        }

        protected override IPayBillEvent SetEntity(IPayBillEvent entity)
        {
            // All record-to-entity mapping is done by the formatter, using the records, mappings,
            // duplicate mode and identification choice held by the base service.
            return Formatter.SetEntity(entity, Records, Mappings, Mode, IdentifyBy);
        }
        /// <summary>
        /// Registers the per-property rules. The rules that set _currentSupplier,
        /// _currentPaymentAccount and _currentBill are listed before the rules that read them (bill
        /// lookup, Text02/Text03 and line amount).
        /// </summary>
        protected override void AddImportRules()
        {
            // Validate Last Name, First name  and Card Identifier
            ImportValidationManager.AddImportRule(ValidationCardValid, Severity.Reject, PROPERTY_CARD_ID);

            // Validate Record Id
            ImportValidationManager.AddImportRule(ValidationCardValid, Severity.Reject, PROPERTY_RECORD_ID);

            // All three identifier properties share ValidationCardValid. The _cardValidated flag
            // makes the supplier search run only once per record, whichever of these properties is
            // validated first.
            ImportValidationManager.AddImportRule(ValidationCardValid, Severity.Reject, PROPERTY_LAST_NAME);
            // Payment account
            ImportValidationManager.AddImportRule(ImportVerifyPaymentAccount, Severity.Reject, PROPERTY_PAYMENT_ACCOUNT, true);

            //purchase number and supplier number
            ImportValidationManager.AddImportRule(ImportVerifyBillValid, Severity.Warn, PROPERTY_PURCHASE_NUMBER, true);
            // PurchaseNumber, SupplierNumber and BillDate all map to ImportVerifyBillValid. The
            // method reads all three values itself and uses _billValidated to do the work once per
            // record index.
            ImportValidationManager.AddImportRule(ImportVerifyBillValid, Severity.Warn, PROPERTY_SUPPLIER_NUMBER, true);
            // The bill date only narrows the matches found by purchase or supplier number.
            // ImportVerifyBillValid does not overwrite the value of this property with the bill
            // id.
            ImportValidationManager.AddImportRule(ImportVerifyBillValid, Severity.Warn, PROPERTY_BILL_DATE, true);

            // Cheque Number
            ImportValidationManager.AddImportRule(ImportVerifyChequeNumber, Severity.Warn, PROPERTY_CHEQUE_NUMBER, true);

            // Payment Date
            ImportValidationManager.AddImportRule(ImportVerifyPaymentDate, Severity.Warn, PROPERTY_DATE, true);

            //Validate period
            ImportValidationManager.AddImportRule(Validate13PeriodFinancialYearDate, Severity.Warn, PROPERTY_DATE, true);

            // Address 1
            ImportValidationManager.AddImportRule(ValidateAddressTooLong, Severity.Warn, PROPERTY_ADDRESS1);
            // ValidateAddressTooLong checks entity.Address as a whole. Each of these registrations
            // repeats the same 255-character check rather than testing its own address line.
            ImportValidationManager.AddImportRule(ValidateAddressTooLong, Severity.Warn, PROPERTY_ADDRESS2);
            ImportValidationManager.AddImportRule(ValidateAddressTooLong, Severity.Warn, PROPERTY_ADDRESS3);
            ImportValidationManager.AddImportRule(ValidateAddressTooLong, Severity.Warn, PROPERTY_ADDRESS4);

            // Text01
            ImportValidationManager.AddImportRule(VerifyText1, Severity.Warn, PROPERTY_TEXT01);

            // Text02
            ImportValidationManager.AddImportRule(VerifyText2, Severity.Warn, PROPERTY_TEXT02);

            // Text03
            ImportValidationManager.AddImportRule(VerifyText3, Severity.Warn, PROPERTY_TEXT03);

            // Memo
            ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warn, PROPERTY_MEMO, ValidationCodes.MemoTextTooLong);
            // This runs after the memo length rule. On the first record it fills an empty memo
            // with a generated text; on later records it blanks the memo.
            ImportValidationManager.AddImportRule(ReplaceNullOrEmpty, Severity.Warn, PROPERTY_MEMO);


            // Validate Line Amount
            ImportValidationManager.AddImportRule(ValidationLineAmount, Severity.Reject, PROPERTY_AMOUNT, true);
            
            // Validate Delivery Status
            ImportValidationManager.AddImportRule(VerifyDeliveryStatus, Severity.Warn, PROPERTY_DELIVERY_STATUS);
        }

        /// <summary>
        /// Resets lookup caches at the start of each import. Without this, the quote list and
        /// purchase events read during an earlier import on the same instance would be reused.
        /// </summary>
        protected override void OnBeforeImportData(ImportSettings settings, IEnumerable<PropertyMapping> mappings)
        {
            base.OnBeforeImportData(settings, mappings);
            _allPurchaseQuotes = null;
            _purchaseEventCache.Clear();
        }

        /// <summary>
        /// Clears all per-record state. Supplier, account and bill matches from one record must not
        /// carry over into the validation of the next record.
        /// </summary>
        protected override void OnAfterFetchRecord()
        {
            base.OnAfterFetchRecord();
            _currentSupplier = null;
            _currentPaymentAccount = null;
            _cardValidated = false;
            _accountIdValidated = false;
            _currentBill = null;
            _currentBills.Clear();
            _billValidated.Clear();
        }

        protected override bool SuppressValidationWarning(IValidationResult validationResult)
        {
            // This cross-check code is always suppressed for pay bills. Every other code goes
            // through the base decision.
            if (validationResult.Code == ValidationCodes.ImportEntityPurchaseEventRejectCross)
            {
                return true; // always user force for paybill
            }
            return base.SuppressValidationWarning(validationResult);
        }

        /// <summary>
        /// Every mapping is accepted here. Required columns are enforced instead by the validators
        /// added in GetMappingValidators.
        /// </summary>
        protected override bool VerifyMapping(IEnumerable<IImportExportPropertyInfo> propInfos, PropertyMapping mapping)
        {
            return true;
        }

        /// <summary>
        /// Checks that the column matching the chosen identification mode is present in the file
        /// headers. Example: IdentifyBy.CardIdentifier requires a CardId column.
        /// </summary>
        private IEnumerable<IValidationResult> GetIdentifierPropertyValidator(
            ImportSettings settings, IReadOnlyCollection<string> headers)
        {
            switch (settings.IdentifyBy)
            {
                case IdentifyBy.LastName:
                    return VerifyMandatoryField(headers, PROPERTY_LAST_NAME, ImportExportAttributeName.SupplierLastName);
                case IdentifyBy.CardIdentifier:
                    return VerifyMandatoryField(headers, PROPERTY_CARD_ID, ImportExportAttributeName.CardIdSupplier);
                case IdentifyBy.CardRecordIdentifier:
                    return VerifyMandatoryField(headers, PROPERTY_RECORD_ID, ImportExportAttributeName.CardIdSupplierRecId);
                default:
                    // Any other identification mode adds no mapping requirement here.
                    return Enumerable.Empty<IValidationResult>();
            }
        }

        /// <summary>
        /// Extends the base mapping validators with the identifier check and the conditional
        /// property check, keeping the base validators first.
        /// </summary>
        protected override IEnumerable<Func<ImportSettings, IReadOnlyCollection<string>, IEnumerable<IValidationResult>>>
            GetMappingValidators()
        {
            // Concat is lazy, so these validators are only called when the caller enumerates the
            // combined sequence.
            return base.GetMappingValidators().Concat(new Func<ImportSettings, IReadOnlyCollection<string>, IEnumerable<IValidationResult>>[]
            {
                GetIdentifierPropertyValidator,
                GetConditionlPropertyValidations
            });
        }

        /// <summary>
        /// Validate the payment account Identifier or number.
        /// If it is empty, use default payment account from file.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool ImportVerifyPaymentAccount(ref string value, ImportRuleArgs e)
        {
            /* This method must be executed once for one record even though it has more than one properties in mapping. */
            if (_accountIdValidated)
            {
                // The guard flag is reset per record in OnAfterFetchRecord. Later calls for the
                // same record report success without repeating the lookup or the write-back.
                return true;
            }
            _accountIdValidated = true;
            // Cleared up front so that every failing branch below leaves no account for
            // VerifyText2 and VerifyText3 to test against.
            _currentPaymentAccount = null;

            if (string.IsNullOrEmpty(value))
            {
                // An empty account falls back to the file's default pay-bill account. If none is
                // configured, the whole import fails with an exception instead of a per-record
                // result.
                int? accountId = GetDefaultAccountId(DefaultAccountSettingType.PayBillAccount);
                if (!accountId.HasValue)
                {
                    throw new HuxleyImportException("Default Pay Bill Account not configured");
                }
                // The default account id is written to the value and to the detail records, with a
                // warning. This path leaves _currentPaymentAccount null and returns false.
                value = accountId.ToString();
                SetDetailRecordValues(PROPERTY_PAYMENT_ACCOUNT, value);
                e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventAccountDefault;
                e.Result.Severity = Severity.Warn;
                return false;
            }
            if (!UseAlphaAccountidentifier(CompanyFile))            
            {
                // REGEX_ACCOUNTNUMBER accepts one digit, an optional hyphen, then four or more
                // digits. For example, "1-1100" and "11100" pass, but "1-110" and "A-1100" do not.
                if (!IsValidAccountNumber(value))
                {
                    value = "";
                    SetDetailRecordValues(PROPERTY_PAYMENT_ACCOUNT, value);
                    e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventAccountNumberInvalid;
                    e.Result.Severity = Severity.Reject;
                    return false;
                }
                // Deal with leading zeros and number size
                value = value.Replace("-", "");
                // The length is checked after hyphens are removed. Example: "1-1100" becomes
                // "11100" (5 characters) and passes; "1-11000" becomes "110000" (6) and is
                // rejected.
                if (value.Length > NON_ALPHA_ACCOUNT_IDENTIFIER_MAX_LENGTH)
                {
                    value = "";
                    SetDetailRecordValues(PROPERTY_PAYMENT_ACCOUNT, value);
                    e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventAccountNumberTooLong;
                    e.Result.Severity = Severity.Reject;
                    return false;
                }
                // The digits are normalised so that the identifier compares equal to the stored
                // account identifier in the lookup below.
                value = AccountUtility.NormalizeNonAlphaAccountIdentifier(value);
            }
            else if (value.Length > ALPHA_ACCOUNT_IDENTIFIER_MAX_LENGTH)
            {
                value = "";
                SetDetailRecordValues(PROPERTY_PAYMENT_ACCOUNT, value);
                e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventAccountNumberTooLong;
                e.Result.Severity = Severity.Reject;
                return false;
            }

            var accountCodeService = AccountService;
            // The account is resolved through the account service here, not the cache used in
            // GetItem.
            var account = accountCodeService.GetAccountByIdentifier(value);

            // A missing account and a header account get the same rejection, because header
            // accounts cannot receive postings.
            if (account == null || account.IsHeader)
            {
                value = "";
                SetDetailRecordValues(PROPERTY_PAYMENT_ACCOUNT, value);
                e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventAccountNotPosting;
                e.Result.Severity = Severity.Reject;
                return false;
            }

            if (account.SubType != SubAccountType.Bank)
            {
                value = "";
                SetDetailRecordValues(PROPERTY_PAYMENT_ACCOUNT, value);
                e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventAccountNotBank;
                e.Result.Severity = Severity.Reject;
            }
            // From here on the value holds the internal account id rather than the imported
            // identifier. Later rules and the formatter read that id.
            _currentPaymentAccount = account;
            value = account.Id.ToString();
            SetDetailRecordValues(PROPERTY_PAYMENT_ACCOUNT, value);
            return true;
        }

        /// <summary>
        /// Validate Supplier number and reference
        /// </summary>
        private bool ImportVerifyBillValid(ref string value, ImportRuleArgs e)
        {
            /* This method must be executed once for one record even though it has more than one properties in mapping. */
            if (_billValidated.Contains(e.RecordIndex))
            {
                // _billValidated is keyed by record index, and the bill lookup is per detail line.
                // Once a record index has been processed, its other two properties return true at
                // once.
                return true;
            }
            _billValidated.Add(e.RecordIndex);

            string purchaseNumber = GetRecordValue(PROPERTY_PURCHASE_NUMBER, e.RecordIndex, "");
            string supplierNumber = GetRecordValue(PROPERTY_SUPPLIER_NUMBER, e.RecordIndex, "");
            // A bill date that cannot be parsed gives null, so the date filter further down is
            // skipped rather than rejecting the row.
            DateTime? billDate = GetRecordValue(PROPERTY_BILL_DATE, e.RecordIndex, "").ToDateTime();

            // At least one of purchase number and supplier number is required to locate the bill
            // being paid.
            if (string.IsNullOrEmpty(purchaseNumber) && string.IsNullOrEmpty(supplierNumber))
            {
                e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventPaidNoBillPaidSupplier;
                e.Result.Severity = Severity.Reject;
                return false;
            }

            // bills and billsByPurchaseNumber hold the same sequence. Either one may stay null
            // when its number is empty or when the purchase-number search finds nothing.
            IEnumerable<IPurchaseEvent> bills = null, billsByPurchaseNumber = null, billsBySupplierNumber = null;
            IEnumerable<IPurchaseEvent> result = null;

            if (!string.IsNullOrEmpty(purchaseNumber))
            {
                // Validate purchase number
                billsByPurchaseNumber = ValidateBillForPurchaseNumber(ref purchaseNumber, supplierNumber, e);
                bills = billsByPurchaseNumber;
                // A possibly truncated purchase number goes back through value when this rule runs
                // for that property. Otherwise it is written straight into the record so the
                // stored field stays consistent.
                if (e.Rule.PropertyName == PROPERTY_PURCHASE_NUMBER)
                {
                    value = purchaseNumber;
                }
                else
                {
                    SetRecordValue(PROPERTY_PURCHASE_NUMBER, e.RecordIndex, purchaseNumber);
                }
                // e.Results also holds anything ValidateBillForPurchaseNumber added, such as a
                // supplier mismatch, an overpaid bill or an already matched bill. Any Reject among
                // them stops the lookup.
                if (e.Results.Any(x => x.Severity == Severity.Reject))
                {
                    return false;
                }
            }
            // The supplier number is matched against each bill's ReferenceForCard, which is the
            // supplier's own reference for the bill.
            if (!string.IsNullOrEmpty(supplierNumber))
            {
                // Validate supplier number (Reference)
                billsBySupplierNumber = ValidateBillForSupplierNumber(ref supplierNumber, purchaseNumber, e);
                if (e.Rule.PropertyName == PROPERTY_SUPPLIER_NUMBER)
                {
                    value = supplierNumber;
                }
                else
                {
                    SetRecordValue(PROPERTY_SUPPLIER_NUMBER, e.RecordIndex, supplierNumber);
                }
                // A Reject here comes from ValidateBillForSupplierNumber, which only rejects when
                // no purchase number was given and no bill matched.
                if (e.Results.Any(x => x.Severity == Severity.Reject))
                {
                    return false;
                }
            }

            if (bills.IsNullOrEmpty() && billsBySupplierNumber.IsNullOrEmpty())
            {
                // When neither search finds a bill, a purchase quote with the same number changes
                // the message. The number exists, but it belongs to a quote rather than a bill.
                var quote = SearchQuotesByPurchaseNumber(purchaseNumber);
                if (quote.Any())
                {
                    e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventBillNotFoundUsingBillReference;
                }
                else
                {
                    e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventBillNotExistsSupplierAndPurchaseNumbers;
                }
                e.Result.Severity = Severity.Reject;
                return false;
            }
            // Only the supplier reference matched. That match is used, with a warning when a
            // purchase number was also supplied but found nothing.
            if (bills.IsNullOrEmpty())
            {
                result = billsBySupplierNumber;
                if (!string.IsNullOrEmpty(purchaseNumber))
                {
                    e.Results.Add(ValidationCodes.ImportEntityPayBillPurchaseEventBillNotFoundUsingPurchaseSupplierFound, Severity.Warn);
                }
            }
            else if (billsBySupplierNumber.IsNullOrEmpty())
            {
                // Only the purchase number matched. That match is used, with a warning when a
                // supplier reference was supplied but found nothing.
                result = bills;
                if (!string.IsNullOrEmpty(supplierNumber))
                {
                    e.Results.Add(ValidationCodes.ImportEntityPayBillPurchaseEventBillNotFoundUsingSupplierPurchaseFound, Severity.Warn);
                }
            }
            else
            {
                // Both searches found bills, so only purchase-number matches whose
                // ReferenceForCard also appears among the supplier-number matches are kept.
                // Example: purchase matches with references A and B, and supplier matches with
                // reference B, leave the bill with B.
                result = bills.Where(x => billsBySupplierNumber.Any(y => y.ReferenceForCard == x.ReferenceForCard));
                if (result.IsNullOrEmpty())
                {
                    e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventBillNotExistsSupplierAndPurchaseNumbers;
                    e.Result.Severity = Severity.Reject;
                    return false;
                }
            }

            if (billDate.HasValue)
            {
                // The comparison is exact DateTime equality. A bill whose DateOccurred carries a
                // time part will not match a date-only import value.
                result = result.Where(x => x.DateOccurred == billDate.Value);
                if (result.IsNullOrEmpty())
                {
                    e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventBillNoMatchWithBillDate;
                    e.Result.Severity = Severity.Reject;
                    return false;
                }
            }

            // When several bills remain, the first in enumeration order is taken. _currentBill is
            // what ValidationLineAmount compares the amount against.
            var bill = result.First();
            _currentBill = bill;
            // Recording the bill id means that later lines of the same record can no longer match
            // this bill through the purchase-number search.
            _currentBills.Add(bill.Id);

            // For the BillDate property the date value is kept. For the two number properties,
            // value becomes the bill id.
            if (e.Rule.PropertyName != PROPERTY_BILL_DATE)
            {
                value = bill.Id.ToString();
            }
            // Both number columns are overwritten with the bill id, so later stages read the
            // resolved bill and not the imported numbers.
            SetRecordValue(PROPERTY_PURCHASE_NUMBER, e.RecordIndex, bill.Id.ToString());
            SetRecordValue(PROPERTY_SUPPLIER_NUMBER, e.RecordIndex, bill.Id.ToString());
            // Returns false whenever any result carries a code, including warnings such as
            // truncation or one-sided matches.
            return !e.Results.Any(x => x.Code != ValidationCodes.None);
        }

        /// <summary>
        /// Searches bills by supplier reference after truncating it to 20 characters. Example: a
        /// 25-character reference keeps its first 20 characters, and no warning is added.
        /// </summary>
        private IEnumerable<IPurchaseEvent> ValidateBillForSupplierNumber(ref string supplierNumber, string purchaseNumber, ImportRuleArgs e)
        {
            //To truncate long numbers to the maximum of 20 digit for TranRef which is the maximum value permitted by the Supplier Number. 
            //Otherwise, an incorrect validation like "Either the Supplier number or the Payment Voucher Number is invalid. Unable to find the record using both." is given if the TranRef file length review is more than 20 digits.
            if (supplierNumber.Length > 20)
            {
                supplierNumber = supplierNumber.Remove(20);
            }
            var searchBillsBySupplierNumber = SearchBillsBySupplierNumber(supplierNumber);

            // A missing match is only rejected when there is no purchase number either. Otherwise
            // ImportVerifyBillValid decides using both result sets.
            if (string.IsNullOrEmpty(purchaseNumber) && searchBillsBySupplierNumber.IsNullOrEmpty())
            {
                e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventBillNotFoundUsingSupplierNumber;
                e.Result.Severity = Severity.Reject;
            }
            return searchBillsBySupplierNumber;
        }

        /// <summary>
        /// Searches bills by purchase number, then narrows the matches step by step. The chain is
        /// lazy, so _currentSupplier and _currentBills are read whenever the sequence is
        /// enumerated.
        /// </summary>
        private IEnumerable<IPurchaseEvent> ValidateBillForPurchaseNumber(ref string purchaseNumber, string supplierNumber, ImportRuleArgs e)
        {
            // Numbers longer than 13 characters are cut to 13 with a warning. Example:
            // "ABCDEFGHIJKLMNO" becomes "ABCDEFGHIJKLM".
            if (purchaseNumber.Length > 13)
            {
                purchaseNumber = purchaseNumber.Remove(13);
                e.Results.Add(ValidationCodes.ImportEntityPayBillPurchaseEventNumberTooLong, Severity.Warn);
            }

            var searchBillByPurchaseNumber = SearchBillsByPurchaseNumber(purchaseNumber);
            if (searchBillByPurchaseNumber.IsNullOrEmpty())
            {
                // Returns null rather than an empty sequence when nothing matches. The caller
                // treats null and empty the same through IsNullOrEmpty.
                return null;
            }

            if (_currentSupplier != null)
            {
                // When ValidationCardValid found a supplier, only bills whose card is that
                // supplier are kept.
                searchBillByPurchaseNumber = searchBillByPurchaseNumber.Where(x => x.CardId.HasValue && x.CardId.Value == _currentSupplier.Id);
                if (!searchBillByPurchaseNumber.Any())
                {
                    e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventBillHasNoMatchWithSuppliertIdAndNumber;
                    e.Result.Severity = Severity.Reject;
                    return searchBillByPurchaseNumber;
                }
            }

            // Bills flagged as overpaid are excluded. If nothing is left, the record is rejected
            // with the bill-reference not-found code.
            searchBillByPurchaseNumber = searchBillByPurchaseNumber.Where(x => x.IsOverpaid == false);
            if (!searchBillByPurchaseNumber.Any())
            {
                e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventBillNotFoundUsingBillReference;
                e.Result.Severity = Severity.Reject;
                return searchBillByPurchaseNumber;
            }

            // Bills already matched to an earlier line of this record are excluded. This prevents
            // two lines from paying the same bill.
            searchBillByPurchaseNumber = searchBillByPurchaseNumber.Where(x => !_currentBills.Contains(x.Id));
            if (!searchBillByPurchaseNumber.Any())
            {
                e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventBillNotUnique;
                e.Result.Severity = Severity.Reject;
                return searchBillByPurchaseNumber;
            }

            return searchBillByPurchaseNumber;
        }

        /// <summary>
        /// Validate Cheque Number
        /// </summary>
        /// <param name="value"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool ImportVerifyChequeNumber(ref string value, ImportRuleArgs e)
        {
            /* This method must be executed once for one record even though it has more than one properties in mapping. */
            if (e.RecordIndex > 0)
            {
                // Only record 0 carries the cheque number. The value is copied to the detail
                // records with SetDetailRecordValues, so later records skip this check.
                return true;
            }

            if (string.IsNullOrEmpty(value))
            {
                // A missing cheque number is a warning, not a rejection. The detail records get an
                // empty number.
                SetDetailRecordValues(PROPERTY_CHEQUE_NUMBER, "");
                e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventNoNumberInTransactionSupplied;
                e.Result.Severity = Severity.Warn;
                return false;
            }
            if (value.Length > 13)
            {
                // Numbers longer than 13 characters are truncated with a warning, and checking
                // continues with the shortened number.
                value = value.Remove(13);
                SetDetailRecordValues(PROPERTY_CHEQUE_NUMBER, value);
                e.Result.Code = ValidationCodes.ImportActionUpdateCheckNumberTooLong;
                e.Result.Severity = Severity.Warn;
            }

            // The duplicate check here passes no account id, so GetExistingEntity tests the cheque
            // number without restricting it to a payment account.
            if (GetExistingEntity(value) != null)
            {
                if (Mode == DuplicateCheckMode.Reject)
                {
                    value = "";
                    SetDetailRecordValues(PROPERTY_CHEQUE_NUMBER, "");
                    e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventIdNotUnique;
                    e.Result.Severity = Severity.Reject;
                    return false;
                }
                if (Mode == DuplicateCheckMode.Replace)
                {
                    // In Replace mode the duplicate number is dropped. The record is then imported
                    // without a cheque number rather than rejected.
                    value = "";
                }
            }

            SetDetailRecordValues(PROPERTY_CHEQUE_NUMBER, value);
            // Returns false if any code was set, for example the truncation warning, even though
            // the record is not rejected.
            return !e.Results.Any(x => x.Code != ValidationCodes.None);
        }

        /// <summary>
        /// Validate the payment date entered
        /// </summary>
        /// <param name="value"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool ImportVerifyPaymentDate(ref string value, ImportRuleArgs e)
        {
            /* This method must be executed once for one record even though it has more than one properties in mapping. */
            if (e.RecordIndex > 0)
            {
                // Like the cheque number, the payment date is taken from record 0 only and copied
                // to the detail records.
                return true;
            }

            if (!string.IsNullOrEmpty(value))
            {
                // Strings that do not parse as a date are rejected and the date is cleared on all
                // detail records.
                DateTime? datValue = value.ToDateTime();

                if (!datValue.HasValue)
                {
                    value = "";
                    SetDetailRecordValues(PROPERTY_DATE, "");
                    e.Result.Code = ValidationCodes.ImportDateInvalid;
                    e.Result.Severity = Severity.Reject;
                    return false;
                }

                // A date before the company file's conversion date is rejected.
                if (datValue < CompanyFile.AccountingProperties.ConvertDate)
                {
                    value = "";
                    SetDetailRecordValues(PROPERTY_DATE, "");
                    e.Result.Code = ValidationCodes.ImportDateBeforeConversionDate;
                    e.Result.Severity = Severity.Reject;
                    return false;
                }

                // A date before the lock-period date from the company preferences is rejected.
                if (datValue < CompanyFile.LockPeriodDate(Cache.GetCompanyPreferences()))
                {
                    value = "";
                    SetDetailRecordValues(PROPERTY_DATE, "");
                    e.Result.Code = ValidationCodes.ImportDateWithinLockedDate;
                    e.Result.Severity = Severity.Reject;
                    return false;
                }


                SetDetailRecordValues(PROPERTY_DATE, value);
            }
            else
            {
                // A missing date is only a warning. The detail records get an empty date.
                SetDetailRecordValues(PROPERTY_DATE, "");
                e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventDateNotSupplied;
                e.Result.Severity = Severity.Warn;
                return false;
            }

            return true;
        }


        /// <summary>
        /// An empty currency returns false without a result code. A supplied currency is blanked
        /// when multi-currency is off in the company preferences.
        /// </summary>
        private bool VerifyCurrencyId(ref string value, ImportRuleArgs e)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            var companyPrefs = Cache.GetCompanyPreferences();
            if (companyPrefs.UseMultiCurrency)
            {
                return true;
            }
            value = string.Empty;
            e.Result.Code = ValidationCodes.ImportEntityPayBillSaleEventMultiCurrencyDisabled;            
            return false;
        }

        /// <summary>
        /// An empty rate while a currency code is present is replaced by that currency's manual
        /// exchange rate, formatted with the invariant culture.
        /// </summary>
        private bool VerifyExchangeRate(ref string value, ImportRuleArgs e)
        {
            if (string.IsNullOrEmpty(value))
            {
                if (!string.IsNullOrEmpty(GetRecordValue(PROPERTY_CURRENCY_ID, "")))
                {
                    var currencyService = CompanyFile.Application.CreateService<ICurrencyService>(CompanyFile);
                    var currency = currencyService.GetCurrencyByCode(GetRecordValue(PROPERTY_CURRENCY_ID, ""));
                    value = currency.ManualExchangeRate.ToString(CultureInfo.InvariantCulture);
                    e.Result.Code = ValidationCodes.ImportEntityPayBillSaleEventExchangeRateRequired;
                    return false;
                }
            }
            else
            {
                double temp;
                // Any text that does not parse as a double also falls back to the currency's
                // manual rate. Parsing uses NumberStyles.Any with the current culture.
                if (!double.TryParse(value, NumberStyles.Any, null, out temp))
                {
                    var currencyService = CompanyFile.Application.CreateService<ICurrencyService>(CompanyFile);
                    var currency = currencyService.GetCurrencyByCode(GetRecordValue(PROPERTY_CURRENCY_ID, ""));
                    value = currency.ManualExchangeRate.ToString(CultureInfo.InvariantCulture);
                    e.Result.Code = ValidationCodes.ImportEntityPayBillSaleEventExchangeRateRequired;
                    return false;
                }

                var companyPrefs = Cache.GetCompanyPreferences();
                if (!companyPrefs.UseMultiCurrency)
                {
                    // A rate supplied while multi-currency is disabled becomes "0.00" and is
                    // flagged.
                    value = "0.00";
                    e.Result.Code = ValidationCodes.ImportEntityPayBillSaleEventMultiCurrencyDisabled;
                    return false;
                }
            }            
            return true;
        }

        /// <summary>
        /// Object-level rule on the formatted entity. AU files check the field as bank statement
        /// text, NZ files as EFT particulars, and other regions accept it unchanged.
        /// </summary>
        private bool VerifyText1(object businessObject, BusinessRuleArgs e)
        {
            var entity = businessObject as IPayBillEvent;

            if (CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.AU)
            {
                return ValidateStatementText(e, entity);
            }

            if (CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.NZ)
            {
                return ValidateParticulars(e, entity);
            }
            return true;           
        }

        private bool ValidateStatementText(BusinessRuleArgs e, IPayBillEvent entity)
        {
            // A null account id is passed as 0. That id counts as new, so it is never treated as
            // the electronic payment account.
            bool isElectronicPaymentAccount = IsElectronicPaymentAccount(entity.AccountId ?? 0);

            if (string.IsNullOrEmpty(entity.Text01))
            {
                // EFT only
                if (isElectronicPaymentAccount)
                {
                    // For the EFT account an empty statement text defaults to "PAYMENT " plus the
                    // upper-cased cheque number. Any other account accepts an empty value.
                    entity.Text01 = String.Format("PAYMENT {0}", entity.EventId.ToUpper());
                    e.Result.Code = ValidationCodes.ImportEntityPayBillEFTStatementTextWasNotEntered;
                    return false;
                }
                else
                {
                    // CC card then don't care
                    return true;
                }
            }
            // The text is upper-cased before matching. The pattern allows only digits, capital
            // letters, space and the characters slash, hyphen, ampersand, asterisk and dot.
            entity.Text01 = entity.Text01.ToUpper();
            if (!REGEX_STATEMENTTEXT.IsMatch(entity.Text01))
            {
                if (isElectronicPaymentAccount)
                {
                    // With the EFT account, text that fails the pattern is reset to "PAYMENT "
                    // plus the cheque number. With any other account it is blanked.
                    entity.Text01 = "PAYMENT " + entity.EventId;
                    e.Result.Code = ValidationCodes.ImportEntityPayBillStatementTextContainsUnsupportedCharactersResetToPayment;
                    return false;
                }
                else
                {
                    entity.Text01 = "";
                    e.Result.Code = ValidationCodes.ImportEntityPayBillStatementTextRejected;
                    return false;
                }
            }
            if (entity.Text01.Length > 18)
            {
                // Text longer than 18 characters is truncated to 18 and flagged. Example: "PAYMENT
                // INV 12345678" (20 characters) becomes "PAYMENT INV 123456".
                entity.Text01 = entity.Text01.Remove(18);
                e.Result.Code = ValidationCodes.ImportEntityPayBillStatementTextTooLong;
                return false;
            }

            return true;
        }

        private bool ValidateParticulars(BusinessRuleArgs e, IPayBillEvent entity)
        {
            // Particulars only apply to the default electronic payment account. For any other
            // account Text01 is cleared and the rule passes.
            if (GetDefaultAccountId(DefaultAccountSettingType.ElectronicPaymentAccount).GetValueOrDefault() != entity.AccountId.GetValueOrDefault())
            {
                entity.Text01 = "";
            }
            else
            {
                // Particulars longer than 12 characters are cut to 12. The code set is the
                // statement-text-rejected code.
                if (entity.Text01 != null && entity.Text01.Length > 12)
                {
                    entity.Text01 = entity.Text01.Remove(12);
                    e.Result.Code = ValidationCodes.ImportEntityPayBillStatementTextRejected;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// NZ remittance information 1. Later records reuse record 0's value when it is set;
        /// otherwise the value is cleared for non-EFT accounts and limited to 12 characters.
        /// </summary>
        private bool VerifyText2(ref string value, ImportRuleArgs e)
        {
            const int MAX_REMITTANCE_INFO_LENGTH = 12;
            if (CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.NZ)
            {
                // When record 0 has a value, every later record takes that value, whatever was
                // imported on it.
                if (e.RecordIndex != 0 && !string.IsNullOrEmpty(GetRecordValue(PROPERTY_TEXT02, 0, "")))
                {
                    value = GetRecordValue(PROPERTY_TEXT02, 0, "");
                }
                else if (!string.IsNullOrEmpty(value))
                {
                    // Only a known non-EFT payment account clears the value. If no account was
                    // resolved (_currentPaymentAccount is null), the text is kept.
                    if (_currentPaymentAccount != null && !IsElectronicPaymentAccount(_currentPaymentAccount.Id))
                    {
                        value = "";
                        return true;
                    }
                    if (value.Length > MAX_REMITTANCE_INFO_LENGTH)
                    {
                        value = value.Remove(MAX_REMITTANCE_INFO_LENGTH);
                        e.Result.Code = ValidationCodes.ImportEntityPayBillEFTRemittanceInfo1TooLong;
                    }
                    if (e.RecordIndex != 0)
                    {
                        // On later records the checked value is also stored through
                        // SetRecordValue.
                        SetRecordValue(PROPERTY_TEXT02, value);
                    }
                    // Returns false only when truncation set a code. A value that was already
                    // short enough passes.
                    return e.Result.Code == ValidationCodes.None;
                }
            }
            return true;
        }

        /// <summary>
        /// Same steps as VerifyText2 for remittance information 2 (Text03), with its own too-long
        /// code.
        /// </summary>
        private bool VerifyText3(ref string value, ImportRuleArgs e)
        {
            const int MAX_REMITTANCE_INFO_LENGTH = 12;
            if (CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.NZ)
            {
                // Record 0's Text03, when present, overrides the value on every later record.
                if (e.RecordIndex != 0 && !string.IsNullOrEmpty(GetRecordValue(PROPERTY_TEXT03, 0, "")))
                {
                    value = GetRecordValue(PROPERTY_TEXT03, 0, "");
                }
                else if (!string.IsNullOrEmpty(value))
                {
                    // A known non-EFT payment account blanks the field and passes.
                    if (_currentPaymentAccount != null && !IsElectronicPaymentAccount(_currentPaymentAccount.Id))
                    {
                        value = "";
                        return true;
                    }
                    if (value.Length > MAX_REMITTANCE_INFO_LENGTH)
                    {
                        // More than 12 characters are cut to 12 and flagged with the
                        // RemittanceInfo2 code.
                        value = value.Remove(MAX_REMITTANCE_INFO_LENGTH);
                        e.Result.Code = ValidationCodes.ImportEntityPayBillEFTRemittanceInfo2TooLong;
                    }
                    if (e.RecordIndex != 0)
                    {
                        SetRecordValue(PROPERTY_TEXT03, value);
                    }
                    return e.Result.Code == ValidationCodes.None;
                }
            }
            return true;
        }

        /// <summary>
        /// Validate the Address
        /// </summary>
        /// <param name="businessObject"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool ValidateAddressTooLong(object businessObject, BusinessRuleArgs e)
        {
            // The entity is obtained with as, so a null or differently typed business object
            // simply passes.
            IPayBillEvent entity = businessObject as IPayBillEvent;

            if (entity != null && entity.Address != null)
            {
                if (entity.Address.Length > 255)
                {
                    // The combined address is cut to its first 255 characters and the truncation
                    // code is set.
                    entity.Address = entity.Address.Remove(255);
                    e.Result.Code = ValidationCodes.ImportAddressTooLongImportTruncated;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Validate the Line of the Bill Amount.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool ValidationLineAmount(ref string value, ImportRuleArgs e)
        {
            // Validate to check whether the value is empty or string not a decimal
            var amount = value.ToDecimal();
            // Empty or non-numeric amounts give no value and are rejected. ToDecimal handles the
            // parsing.
            if (!amount.HasValue)
            {
                value = "";
                e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventLineAmountMissingOrNotPositiveValue;
                e.Result.Severity = Severity.Reject;
                return false;
            }
            // Once a bill is matched, an amount above its balance due is only a warning. Example:
            // a balance due of 100 and an amount of 120 warns but still imports.
            if (_currentBill != null && amount.Value > _currentBill.GetBalanceDue())
            {
                e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventLineAmountExceedsBillBalanceDue;
                e.Result.Severity = Severity.Warn;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validate delivery status
        /// </summary>
        /// <param name="value"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool VerifyDeliveryStatus(ref string value, ImportRuleArgs e)
        {
            /* This method must be executed once for one record even though it has more than one properties in mapping. */
            if (e.RecordIndex == 0)
            {
                // Only record 0's value is checked. It is upper-cased and reduced to its first
                // character, so "paper" becomes "P".
                value = (value ?? "").ToUpper();

                if (value.Length > 1)
                {
                    value = value.Substring(0, 1);
                }

                // Only P, E, B and A are accepted. Any other letter, or an empty value, becomes
                // "P" with an invalid-code warning.
                if (String.IsNullOrEmpty(value) || (value != "P" && value != "E" && value != "B" && value != "A"))
                {
                    value = "P";
                    e.Result.Code = ValidationCodes.ImportEntityPayBillIntentionCodeInvalid;
                    return false;
                }
            }
            else
            {
                // Later records copy record 0's status, defaulting to "P" when it is absent.
                value = GetRecordValue(PROPERTY_DELIVERY_STATUS, 0, "P");
            }

            return true;
        }

        private bool ValidationCardValid(ref string value, ImportRuleArgs e)
        {
            /* This method must be executed once for one record even though it has more than one properties in mapping. */
            if (_cardValidated)
            {
                // The flag makes the supplier search run once per record, even though three
                // properties map to this rule.
                return true;
            }

            _currentSupplier = null;
            _cardValidated = true;

            // Each identifier is read through a validity filter. CardId must be non-empty and at
            // most 15 characters, and RecordId must be an integer.
            string lastName = GetValidRecordValue(PROPERTY_LAST_NAME, x => !string.IsNullOrEmpty(x));
            string cardId = GetValidRecordValue(PROPERTY_CARD_ID, x => !string.IsNullOrEmpty(x) && x.Length <= 15);
            string recordId = GetValidRecordValue(PROPERTY_RECORD_ID, x => x.IsInteger());

            // With no usable identifier at all, the error code follows the chosen identification
            // mode.
            if (string.IsNullOrEmpty(lastName) && string.IsNullOrEmpty(cardId) && string.IsNullOrEmpty(recordId))
            {
                switch (IdentifyBy)
                {
                    case IdentifyBy.LastName:
                        e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventSupplierLastNameRequiredForIdentification;
                        break;
                    case IdentifyBy.CardIdentifier:
                        e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventSupplierCardIdentifierRequiredForIdentification;
                        break;
                    case IdentifyBy.CardRecordIdentifier:
                        e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventSupplierCardRecordIdentifierRequiredForIdentification;
                        break;
                    default:
                        throw new InvalidOperationException(string.Format("Identify By '{0}' not allowed", IdentifyBy));
                }
                return false;
            }

            string firstName = GetValidRecordValue(PROPERTY_FIRST_NAME, x => !string.IsNullOrEmpty(x)) ?? "";

            // SearchSuppliers combines every identifier that was supplied, so all given values
            // must agree on one supplier card.
            var suppliers = SearchSuppliers(lastName, firstName, cardId, recordId);
            if (suppliers.IsNullOrEmpty())
            {
                e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventNameCardIdentifierRecordIdentifierMismatch;
                return false;
            }
            // More than one matching supplier is reported instead of picking one, so a payment is
            // never assigned to an ambiguous card.
            if (suppliers.Count > 1)
            {
                e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventMultipleSupplierFound;
                return false;
            }

            // All three identifier fields are overwritten with the supplier's id, so later stages
            // see the resolved card whichever column was used.
            _currentSupplier = suppliers[0];
            value = _currentSupplier.Id.ToString();
            SetRecordValue(PROPERTY_LAST_NAME, value);
            SetRecordValue(PROPERTY_CARD_ID, value);
            SetRecordValue(PROPERTY_RECORD_ID, value);
            return true;
        }

        private bool ReplaceNullOrEmpty(ref string value, ImportRuleArgs e)
        {
            // Memo handling applies only to the Memo property. Other properties pass unchanged.
            if (e.Rule.PropertyName == PROPERTY_MEMO)
            {
                if (e.RecordIndex != 0)
                {
                    // Only record 0 keeps a memo. Every later record's memo is blanked.
                    value = "";
                    return true;
                }
                if (string.IsNullOrEmpty(value))
                {
                    // An empty memo becomes "PAYMENT". With a known supplier it becomes "PAYMENT;
                    // " plus either Name and Name2 for an individual or CompanyName otherwise.
                    value = "PAYMENT";
                    if (_currentSupplier != null)
                    {
                        value += "; " + (_currentSupplier.IsIndividual ? _currentSupplier.Name + ", " + _currentSupplier.Name2 : _currentSupplier.CompanyName);
                    }
                    e.Result.Code = ValidationCodes.ImportEntityPayBillPurchaseEventMemoNotMachine;
                    return false;
                }
            }
            return true;
        }

        private bool IsValidAccountNumber(string accountNumber)
        {
            // Checks the pattern only. The length and normalisation rules are applied afterwards
            // in ImportVerifyPaymentAccount.
            return REGEX_ACCOUNTNUMBER.IsMatch(accountNumber);
        }

        /// <summary>
        /// Finds supplier cards from record id, name and card identifier, in that order, each step
        /// narrowing the previous result. Results are cached by the combined key.
        /// </summary>
        private IList<ISupplier> SearchSuppliers(string lastName, string firstName, string cardId, string recordId)
        {
            // The key joins all four inputs with colons. Example: last name "Lee" and card id "S1"
            // with no first name or record id give "Lee::S1:".
            var key = string.Format("{0}:{1}:{2}:{3}", lastName, firstName, cardId, recordId);
            if (!_cardCache.ContainsKey(key))
            {
                var cardService = CompanyFile.Application.CreateService<IIntCardService>(CompanyFile);
                var result = new List<ISupplier>();
                if (!string.IsNullOrEmpty(recordId))
                {
                    // A record id pointing at a missing card or a non-supplier card ends the
                    // search with an empty list.
                    var card = cardService.GetItemById(recordId.ToInteger().GetValueOrDefault());
                    if (card == null || card.Type != CardType.Supplier)
                    {
                        _cardCache.Add(key, result);
                        return result;
                    }
                    result.Add(card as ISupplier);
                }
                if (!string.IsNullOrEmpty(lastName))
                {
                    if (result.Count > 0)
                    {
                        // Without a first name the last name is compared to CompanyName. With a
                        // first name it is compared to Name and Name2.
                        if (string.IsNullOrEmpty(firstName))
                        {
                            result = result.Where(x => x.CompanyName == lastName).ToList();
                        }
                        else
                        {
                            result = result.Where(x => x.Name == lastName && x.Name2 == firstName).ToList();
                        }
                    }
                    else
                    {
                        // Without a record-id match, the name search asks the card service and
                        // keeps supplier cards only.
                        result.AddRange(cardService.GetCardsByName(firstName, lastName).Where(x => x.Type == CardType.Supplier).Cast<ISupplier>());
                    }
                    if (result.Count == 0)
                    {
                        _cardCache.Add(key, result);
                        return result;
                    }
                }
                if (!string.IsNullOrEmpty(cardId))
                {
                    if (result.Count > 0)
                    {
                        // An earlier match is narrowed to cards whose Identifier equals the
                        // imported card id.
                        result = result.Where(x => x.Identifier == cardId && x.Type == CardType.Supplier).ToList();
                    }
                    else if (cardId != "*None")
                    {
                        var card = cardService.GetCardByIdentifier(cardId);
                        if (card == null || card.Type != CardType.Supplier)
                        {
                            // Here null is cached and returned instead of an empty list.
                            // ValidationCardValid treats both as no match through IsNullOrEmpty.
                            _cardCache.Add(key, null);
                            return null;
                        }
                        result.Add(card as ISupplier);
                    }
                    else
                    {
                        result.AddRange(cardService.GetAllSuppliers().Where(x => x.Identifier == cardId));
                    }
                    if (result.Count == 0)
                    {
                        _cardCache.Add(key, result);
                        return result;
                    }
                }
                _cardCache.Add(key, result);
            }
            // Cached lists are returned as they are, so repeated identical identifiers do not
            // query the card service again.
            return _cardCache[key];
        }

        private IEnumerable<IPurchaseEvent> SearchBillsBySupplierNumber(string supplierNumber)
        {
            var eventService = CompanyFile.Application.CreateService<IIntPurchaseEventService>(CompanyFile);
            // Bill ids with this supplier reference are loaded through the purchase-event cache.
            // Ids that give no event are dropped; the sequence is lazy.
            return eventService.GetPurchasesIdByReferenceForCard(supplierNumber).Select(x => GetPurchaseEventById(x)).Where(x => x != null);
        }

        private IEnumerable<IPurchaseEvent> SearchBillsByPurchaseNumber(string purchaseNumber)
        {
            var eventService = CompanyFile.Application.CreateService<IIntPurchaseEventService>(CompanyFile);
            // Same as the supplier search, but matching on the bill's EventId, that is the
            // purchase number.
            return eventService.GetPurchasesIdByEventId(purchaseNumber).Select(x => GetPurchaseEventById(x)).Where(x => x != null);
        }

        private IPurchaseEvent GetPurchaseEventById(int id)
        {
            // New, unsaved ids are never looked up and give null, which the search methods filter
            // out.
            if (id.IsNew())
            {
                return null;
            }
            // Each purchase event is fetched once per import and kept until OnBeforeImportData
            // clears the cache.
            if (!_purchaseEventCache.ContainsKey(id))
            {
                _purchaseEventCache.Add(id,
                    CompanyFile.Application.CreateService<IPurchaseEventService>(CompanyFile).GetItemById(id));
            }
            return _purchaseEventCache[id];
        }

        private IEnumerable<IPurchaseQuote> SearchQuotesByPurchaseNumber(string purchaseNumber)
        {
            // All purchase quotes are loaded on first use in an import. Each later search filters
            // that in-memory list by EventId.
            if (_allPurchaseQuotes == null)
            {
                _allPurchaseQuotes = CompanyFile.Application.CreateService<IPurchaseQuoteService>(CompanyFile)
                    .GetAllItems();
            }
            return _allPurchaseQuotes.Where(x => x.EventId == purchaseNumber);
        }

        /// <summary>
        /// Ids of bills already matched within the current record. ValidateBillForPurchaseNumber
        /// excludes them and OnAfterFetchRecord clears them.
        /// </summary>
        private List<int> _currentBills = new List<int>();
        /// <summary>
        /// Record indexes already handled by ImportVerifyBillValid for the current record.
        /// </summary>
        private List<int> _billValidated = new List<int>();
        /// <summary>
        /// Set by the first payment-account rule call of a record, so the other calls skip the
        /// lookup.
        /// </summary>
        private bool _accountIdValidated;
        /// <summary>
        /// Resolved payment account of the current record. VerifyText2 and VerifyText3 read it to
        /// decide whether remittance text applies.
        /// </summary>
        private IAccount _currentPaymentAccount;
        /// <summary>
        /// Bill last matched by ImportVerifyBillValid. ValidationLineAmount compares amounts with
        /// its balance due.
        /// </summary>
        private IPurchaseEvent _currentBill;
        /// <summary>
        /// Set by the first identifier rule call of a record, so ValidationCardValid searches once
        /// per record.
        /// </summary>
        private bool _cardValidated;
        /// <summary>
        /// Supplier search results keyed by the joined last name, first name, card id and record
        /// id. Unlike the two caches cleared in OnBeforeImportData, it is only cleared by creating
        /// a new service instance.
        /// </summary>
        private Dictionary<string, IList<ISupplier>> _cardCache = new Dictionary<string, IList<ISupplier>>();
        /// <summary>
        /// Supplier matched for the current record. It filters bills by card and feeds the default
        /// memo text.
        /// </summary>
        private ISupplier _currentSupplier;
        /// <summary>
        /// Purchase events by id. Cleared at the start of each import.
        /// </summary>
        private Dictionary<int, IPurchaseEvent> _purchaseEventCache = new Dictionary<int, IPurchaseEvent>();
        /// <summary>
        /// Lazily loaded list of all purchase quotes. Null means it has not been loaded in this
        /// import.
        /// </summary>
        private IEnumerable<IPurchaseQuote> _allPurchaseQuotes;

        /// <summary>
        /// Builds a new pay bill holding only the cheque number and optional account, and asks the
        /// service whether such a cheque already exists. The returned object is that probe, not the
        /// stored entity.
        /// </summary>
        private IPayBillEvent GetExistingEntity(string chequeNumber, int? accountId = null)
        {
            IPayBillEvent payBill = Service.GetNewItem();
            payBill.EventId = chequeNumber;
            payBill.AccountId = accountId;

            if (!Service.IsDuplicateChequeExists(payBill))
            {
                return null;
            }
            return payBill;
        }

        /// <summary>
        /// True only when the account id is saved and equals the default electronic payment
        /// account. New or zero ids always give false.
        /// </summary>
        private bool IsElectronicPaymentAccount(int accountId)
        {
            if (accountId.IsNew())
            {
                return false;
            }

            return GetDefaultAccountId(DefaultAccountSettingType.ElectronicPaymentAccount).GetValueOrDefault() == accountId;
        }
    }
}
