/*
 * Imports employee cards. Rules that AddImportRules registers with the import validation manager
 * check each incoming record field by field. A CardEmployeeFormatter then turns the record into a
 * card and, for Australian files whose product code is 30 or more, into an employee payroll
 * details item as well, and both are saved through their services. The rules rewrite their own
 * value through the ref parameter, read and overwrite sibling fields of the same record through
 * GetRecordValue and SetRecordValue, and report through codes on e.Result. OnAfterFetchRecord
 * resets the state the rules share for each record: the helper's view of the record, a guard that
 * runs the bank details check once, and lazily loaded payroll settings and tax-table status.
 * Insert and update both stop with a HuxleyImportException as soon as the collected results hold
 * an error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.AuditHistory;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Utilities.ARLive.Account;
using IService = VALNEVIK.Huxley.API.Services.Core.IService;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    [RegisterProfiledType(typeof(ICardEmployeeImportServices), ProductCode.Unspecified, ComplianceRegion.Unspecified)]
    public class CardEmployeeImportServices : ImportService<ICard, ICardService>, ICardEmployeeImportServices
    {
        /// <summary>
        /// Outcome class of one bank field, kept apart from severity. Blank marks an empty field,
        /// so BankDetailsValidation.GetCodes can drop that field's code when a bank slot is not
        /// expected to be filled.
        /// </summary>
        private enum FieldValidationStatus
        {
            NotApplicable,
            Blank,
            Valid,
            Invalid
        }

        /// <summary>
        /// Result of checking one bank field: a status, a severity and a validation code, built
        /// through the static factories below. Being a struct, it is held by value inside
        /// BankDetailsValidation.
        /// </summary>
        private struct FieldValidationResult
        {
            public static FieldValidationResult Ok()
            {
                // Plain success: Valid status, Information severity, no code.
                return new FieldValidationResult {Status = FieldValidationStatus.Valid, Severity = Severity.Information, Code = ValidationCodes.None};
            }

            /// <summary>
            /// Marks a field that this check does not look at. ValidateBankDetails uses it for the
            /// value and value-type fields, which have rules of their own.
            /// </summary>
            public static FieldValidationResult NA()
            {
                return new FieldValidationResult
                {
                    Status = FieldValidationStatus.NotApplicable,
                    Severity = Severity.Information,
                    Code = ValidationCodes.None
                };
            }

            /// <summary>
            /// Success that keeps a caller-chosen status, with Information severity and no code.
            /// </summary>
            public static FieldValidationResult Ok(FieldValidationStatus status)
            {
                return new FieldValidationResult
                {
                    Status = status,
                    Severity = Severity.Information,
                    Code = ValidationCodes.None
                };
            }

            /// <summary>
            /// Error result. The code may be None, as ValidateBSB does for a blank BSB: the slot
            /// then counts as failed but adds no message of its own.
            /// </summary>
            public static FieldValidationResult Error(FieldValidationStatus status, ValidationCodes code)
            {
                return new FieldValidationResult {Status = status, Code = code, Severity = Severity.Error};
            }

            /// <summary>
            /// Warning result, used by ValidateBSB when a slot 2 or 3 BSB longer than seven
            /// characters has been cut down rather than rejected.
            /// </summary>
            public static FieldValidationResult Warning(FieldValidationStatus status, ValidationCodes code)
            {
                return new FieldValidationResult {Status = status, Code = code, Severity = Severity.Warning};
            }

            public FieldValidationStatus Status { get; set; }
            public ValidationCodes Code { get; set; }
            public Severity Severity { get; set; }
            /// <summary>
            /// Anything that is neither a warning nor an error counts as OK, so an Information
            /// result with any status is OK.
            /// </summary>
            public bool IsOk
            {
                get { return Severity != Severity.Warning && Severity != Severity.Error; }
            }

            public bool IsError
            {
                get { return Severity == Severity.Error; }
            }

            public bool IsWarning
            {
                get { return Severity == Severity.Warning; }
            }

            /// <summary>
            /// Looks only at the status, so a result can be both blank and an error, which is what
            /// ValidateBSB and ValidateBankAccountName return for an empty field.
            /// </summary>
            public bool IsBlank
            {
                get { return Status == FieldValidationStatus.Blank; }
            }

            /// <summary>
            /// Prints status, severity and code, separated by dashes, for diagnostics.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0} - {1} - {2}", Status, Severity, Code);
            }
        }

        /// <summary>
        /// Gathers the five field results of one bank slot (1 to 3), as built by
        /// ValidateBankDetails, so ValidateBankAccountDetails can decide on the whole slot at once.
        /// </summary>
        private class BankDetailsValidation
        {
            public FieldValidationResult BSB { get; set; }
            public FieldValidationResult AccountNumber { get; set; }
            public FieldValidationResult AccountName { get; set; }
            public FieldValidationResult BankValue { get; set; }
            public FieldValidationResult BankValueType { get; set; }

            /// <summary>
            /// True when any field is an error. A blank BSB, account number or account name is an
            /// error, so an empty slot counts as failed even when it adds no code.
            /// </summary>
            public bool IsError
            {
                get { return BSB.IsError || AccountNumber.IsError || AccountName.IsError || BankValue.IsError || BankValueType.IsError; }
            }

            /// <summary>
            /// A slot is a warning only when none of its fields is an error; an error always
            /// outranks a warning.
            /// </summary>
            public bool IsWarning
            {
                get { return !IsError && (BSB.IsWarning || AccountNumber.IsWarning || AccountName.IsWarning || BankValue.IsWarning || BankValueType.IsWarning); }
            }

            /// <summary>
            /// Yields each field's code that is not None, in field order. When ignoreBlank is set,
            /// codes of blank fields are skipped. Example: slot 2 with an empty account number
            /// carries ErrorBankAccountMissing2 with Blank status; with two accounts declared,
            /// ignoreBlank is false (2 &lt; 2 fails) and the code is yielded, but with one account
            /// declared it is dropped.
            /// </summary>
            public IEnumerable<ValidationCodes> GetCodes(bool ignoreBlank)
            {
                // The blank test reduces to "not blank, or blanks not ignored"; the same test
                // repeats for each of the five fields.
                if (BSB.Code != ValidationCodes.None && (!BSB.IsBlank || (BSB.IsBlank && !ignoreBlank)))
                {
                    yield return BSB.Code;
                }
                if (AccountNumber.Code != ValidationCodes.None && (!AccountNumber.IsBlank || (AccountNumber.IsBlank && !ignoreBlank)))
                {
                    yield return AccountNumber.Code;
                }
                if (AccountName.Code != ValidationCodes.None && (!AccountName.IsBlank || (AccountName.IsBlank && !ignoreBlank)))
                {
                    yield return AccountName.Code;
                }
                if (BankValue.Code != ValidationCodes.None && (!BankValue.IsBlank || (BankValue.IsBlank && !ignoreBlank)))
                {
                    yield return BankValue.Code;
                }
                if (BankValueType.Code != ValidationCodes.None && (!BankValueType.IsBlank || (BankValueType.IsBlank && !ignoreBlank)))
                {
                    yield return BankValueType.Code;
                }
            }
        }

        /// <summary>
        /// Property names of the card and employee record, used in rule registration,
        /// GetRecordValue and SetRecordValue. The last name is stored under Name and the first name
        /// under Name2.
        /// </summary>
        private const string PROPERTY_LAST_NAME                         = "Name";
        private const string PROPERTY_FIRST_NAME                        = "Name2";
        private const string PROPERTY_CARD_IDENTIFIER                   = "CardId";
        private const string PROPERTY_IS_VISIBLE                        = "IsVisible";
        private const string PROPERTY_CURRENCY_ID                       = "AssignedCurrencyId";
        private const string PROPERTY_CARD_IMAGE                        = "CardImage";
        private const string PROPERTY_NOTES                             = "Notes";
        private const string PROPERTY_RECORD_ID                         = "RecordId";
        private const string PROPERTY_ADDR1_LINE1                       = "Address1Line1";
        private const string PROPERTY_ADDR1_LINE2                       = "Address1Line2";
        private const string PROPERTY_ADDR1_LINE3                       = "Address1Line3";
        private const string PROPERTY_ADDR1_LINE4                       = "Address1Line4";
        private const string PROPERTY_ADDR1_CITY                        = "Address1City";
        private const string PROPERTY_ADDR1_STATE                       = "Address1State";
        private const string PROPERTY_ADDR1_POSTCODE                    = "Address1Postcode";
        private const string PROPERTY_ADDR1_COUNTRY                     = "Address1Country";
        private const string PROPERTY_ADDR1_PHONE01                     = "Address1Phone01";
        private const string PROPERTY_ADDR1_PHONE02                     = "Address1Phone02";
        private const string PROPERTY_ADDR1_PHONE03                     = "Address1Phone03";
        private const string PROPERTY_ADDR1_FAX                         = "Address1Fax";
        private const string PROPERTY_ADDR1_EMAIL                       = "Address1Email";
        private const string PROPERTY_ADDR1_WEB                         = "Address1WebAddress";
        private const string PROPERTY_ADDR1_SALUTATION                  = "Address1Salutation";
        private const string PROPERTY_ADDR2_LINE1                       = "Address2Line1";
        private const string PROPERTY_ADDR2_LINE2                       = "Address2Line2";
        private const string PROPERTY_ADDR2_LINE3                       = "Address2Line3";
        private const string PROPERTY_ADDR2_LINE4                       = "Address2Line4";
        private const string PROPERTY_ADDR2_CITY                        = "Address2City";
        private const string PROPERTY_ADDR2_STATE                       = "Address2State";
        private const string PROPERTY_ADDR2_POSTCODE                    = "Address2Postcode";
        private const string PROPERTY_ADDR2_COUNTRY                     = "Address2Country";
        private const string PROPERTY_ADDR2_PHONE01                     = "Address2Phone01";
        private const string PROPERTY_ADDR2_PHONE02                     = "Address2Phone02";
        private const string PROPERTY_ADDR2_PHONE03                     = "Address2Phone03";
        private const string PROPERTY_ADDR2_FAX                         = "Address2Fax";
        private const string PROPERTY_ADDR2_EMAIL                       = "Address2Email";
        private const string PROPERTY_ADDR2_WEB                         = "Address2WebAddress";
        private const string PROPERTY_ADDR2_SALUTATION                  = "Address2Salutation";
        private const string PROPERTY_ADDR3_LINE1                       = "Address3Line1";
        private const string PROPERTY_ADDR3_LINE2                       = "Address3Line2";
        private const string PROPERTY_ADDR3_LINE3                       = "Address3Line3";
        private const string PROPERTY_ADDR3_LINE4                       = "Address3Line4";
        private const string PROPERTY_ADDR3_CITY                        = "Address3City";
        private const string PROPERTY_ADDR3_STATE                       = "Address3State";
        private const string PROPERTY_ADDR3_POSTCODE                    = "Address3Postcode";
        private const string PROPERTY_ADDR3_COUNTRY                     = "Address3Country";
        private const string PROPERTY_ADDR3_PHONE01                     = "Address3Phone01";
        private const string PROPERTY_ADDR3_PHONE02                     = "Address3Phone02";
        private const string PROPERTY_ADDR3_PHONE03                     = "Address3Phone03";
        private const string PROPERTY_ADDR3_FAX                         = "Address3Fax";
        private const string PROPERTY_ADDR3_EMAIL                       = "Address3Email";
        private const string PROPERTY_ADDR3_WEB                         = "Address3WebAddress";
        private const string PROPERTY_ADDR3_SALUTATION                  = "Address3Salutation";
        private const string PROPERTY_ADDR4_LINE1                       = "Address4Line1";
        private const string PROPERTY_ADDR4_LINE2                       = "Address4Line2";
        private const string PROPERTY_ADDR4_LINE3                       = "Address4Line3";
        private const string PROPERTY_ADDR4_LINE4                       = "Address4Line4";
        private const string PROPERTY_ADDR4_CITY                        = "Address4City";
        private const string PROPERTY_ADDR4_STATE                       = "Address4State";
        private const string PROPERTY_ADDR4_POSTCODE                    = "Address4Postcode";
        private const string PROPERTY_ADDR4_COUNTRY                     = "Address4Country";
        private const string PROPERTY_ADDR4_PHONE01                     = "Address4Phone01";
        private const string PROPERTY_ADDR4_PHONE02                     = "Address4Phone02";
        private const string PROPERTY_ADDR4_PHONE03                     = "Address4Phone03";
        private const string PROPERTY_ADDR4_FAX                         = "Address4Fax";
        private const string PROPERTY_ADDR4_EMAIL                       = "Address4Email";
        private const string PROPERTY_ADDR4_WEB                         = "Address4WebAddress";
        private const string PROPERTY_ADDR4_SALUTATION                  = "Address4Salutation";
        private const string PROPERTY_ADDR5_LINE1                       = "Address5Line1";
        private const string PROPERTY_ADDR5_LINE2                       = "Address5Line2";
        private const string PROPERTY_ADDR5_LINE3                       = "Address5Line3";
        private const string PROPERTY_ADDR5_LINE4                       = "Address5Line4";
        private const string PROPERTY_ADDR5_CITY                        = "Address5City";
        private const string PROPERTY_ADDR5_STATE                       = "Address5State";
        private const string PROPERTY_ADDR5_POSTCODE                    = "Address5Postcode";
        private const string PROPERTY_ADDR5_COUNTRY                     = "Address5Country";
        private const string PROPERTY_ADDR5_PHONE01                     = "Address5Phone01";
        private const string PROPERTY_ADDR5_PHONE02                     = "Address5Phone02";
        private const string PROPERTY_ADDR5_PHONE03                     = "Address5Phone03";
        private const string PROPERTY_ADDR5_FAX                         = "Address5Fax";
        private const string PROPERTY_ADDR5_EMAIL                       = "Address5Email";
        private const string PROPERTY_ADDR5_WEB                         = "Address5WebAddress";
        private const string PROPERTY_ADDR5_SALUTATION                  = "Address5Salutation";
        private const string PROPERTY_TAGS                              = "Tags";
        private const string PROPERTY_CUSTOM_LIST1                      = "CustomList1";
        private const string PROPERTY_CUSTOM_LIST2                      = "CustomList2";
        private const string PROPERTY_CUSTOM_LIST3                      = "CustomList3";
        private const string PROPERTY_CUSTOM_FIELD1                     = "CustomField1";
        private const string PROPERTY_CUSTOM_FIELD2                     = "CustomField2";
        private const string PROPERTY_CUSTOM_FIELD3                     = "CustomField3";
        private const string PROPERTY_COST_PER_HOUR                     = "CostPerHour";
        /// <summary>
        /// Statement text and the New Zealand particulars below both use the Detail1 property; the
        /// compliance region decides which of the two rules AddImportRules registers on it.
        /// </summary>
        private const string PROPERTY_STATEMENT_TEXT                    = "Detail1";
        private const string PROPERTY_BILLING_RATE                      = "BillingRate";
        /// <summary>
        /// Payment method property. ValidatePaymentMethod accepts only "1", "2" or "3" here, and
        /// SetDefaultPaymentMethod overwrites it when bank details fail.
        /// </summary>
        private const string PROPERTY_PAYMENT_METHOD                    = "EmployeePaymentMethod";
        /// <summary>
        /// Declared count of bank accounts, 0 to MaxBankNumber. ValidateBankAccountDetails may
        /// rewrite it to 1, 2 or 3 to match the slots that passed.
        /// </summary>
        private const string PROPERTY_NUMBER_OF_BANK_ACCOUNTS           = "NumberOfBankAccounts";
        private const string PROPERTY_BANK_NUMBER                       = "BankNumber";
        private const string PROPERTY_ACCT_NUMBER                       = "AccountNumber";
        private const string PROPERTY_ACCT_NAME                         = "AccountName";
        private const string PROPERTY_BANK_VALUE                        = "BankValue";
        private const string PROPERTY_BANK_VALUE_TYPE                   = "BankValueType";
        /// <summary>
        /// Slot 2 has a value and a value type like slot 1; slot 3 has only a BSB, an account
        /// number and a name.
        /// </summary>
        private const string PROPERTY_BANK_NUMBER_2                     = "BankNumber2";
        private const string PROPERTY_ACCOUNT_NUMBER_2                  = "AccountNumber2";
        private const string PROPERTY_ACCOUNT_NANE_2                    = "AccountName2";
        private const string PROPERTY_BANK_VALUE_2                      = "BankValue2";
        private const string PROPERTY_BANK_VALUE_TYPE_2                 = "BankValueType2";
        private const string PROPERTY_BANK_NUMBER_3                     = "BankNumber3";
        private const string PROPERTY_ACCOUNT_NUMBER_3                  = "AccountNumber3";
        private const string PROPERTY_ACCOUNT_NANE_3                    = "AccountName3";        
        private const string PROPERTY_EMPLOYMENT_BASIS                  = "EmploymentBasis";
        private const string PROPERTY_EMPLOYEE_CLASSIFICATION           = "EmploymentClassificationId";
        private const string PROPERTY_DATE_OF_BIRTH                     = "DateOfBirth";
        private const string PROPERTY_GENDER                            = "EmployeeGender";
        private const string PROPERTY_START_DATE                        = "StartDate";
        private const string PROPERTY_TERMINATION_DATE                  = "TerminationDate";
        private const string PROPERTY_PAY_BASIS                         = "PayBasis";
        /// <summary>
        /// HourlyRate holds either an hourly rate or a salary. ValidateSalaryRate picks the allowed
        /// precision from the PayBasis value in the same record.
        /// </summary>
        private const string PROPERTY_SALARY_OR_RATE                    = "HourlyRate";
        private const string PROPERTY_PAY_FREQUENCY                     = "PayFrequency";
        private const string PROPERTY_HOURSIN_PAY_PERIOD                = "WeeklyPayPeriodHours";
        private const string PROPERTY_WAGES_EXPENSES_ACCOUNT            = "WagesExpenseAccountId";
        private const string PROPERTY_SUPERANNUATION_FUND               = "SuperannuationFundId";
        private const string PROPERTY_EMPLOYEE_MEMBERSHIP               = "SuperannuationFundMembershipNumber";
        /// <summary>
        /// The tax file number is stored spaced as three groups of three digits; see
        /// ValidateTaxFileNumber.
        /// </summary>
        private const string PROPERTY_TAX_FILE_NUMBER                   = "TaxFileNumber";
        /// <summary>
        /// The incoming value is a tax table description; ValidateTaxTable replaces it with the
        /// table's id.
        /// </summary>
        private const string PROPERTY_TAX_TABLE                         = "TaxTableId";
        private const string PROPERTY_WITH_HOLDING_VARIATION_RATE       = "WithholdingVariationRate";
        private const string PROPERTY_TOTAL_REBATES                     = "TotalRebates";
        private const string PROPERTY_EXTRA_TAX                         = "ExtraTax";
        private const string PROPERTY_DEFAULT_CATEGORY                  = "CategoryId";
        private const string PROPERTY_EMPLOYMENT_CATEGORY               = "EmploymentCategory";
        private const string PROPERTY_EMPLOMENT_STATUS                  = "Status";
        private const string PROPERTY_TERMINATED_BY                     = "TerminatedBy";
        private const string PROPERTY_METHOD_OF_TERMINATION             = "MethodOfTermination";
        private const string PROPERTY_TERMINATION_REASON                = "TerminationReason";
        private const string PROPERTY_PAYSLIP_DELIVERY                  = "PayslipDelivery";
        private const string PROPERTY_PAYSLIP_EMAIL                     = "PaySlipEmail";
        /// <summary>
        /// The New Zealand particulars, codes and references each hold at most 12 characters, and
        /// ValidateEmployeePaymentDetailsNZ uppercases them.
        /// </summary>
        private const string PROPERTY_PARTICULARS                       = "Detail1";
        private const string PROPERTY_CODES                             = "Detail2";
        private const string PROPERTY_REFERENCES                        = "Detail3";

        private const int PaymentMethodMinValue = 0;
        private const int PaymentMethodMaxValue = 4;
        /// <summary>
        /// The accepted pay frequency codes. Any other value, including blank, becomes "W" in
        /// ValidatePayFrequency.
        /// </summary>
        private static readonly string[] VALID_PAYFREQUENCY = new[] { "W", "F", "T", "M", "Q" };
        /// <summary>
        /// Upper bound for the declared number of bank accounts and for slot numbers in the bank
        /// checks.
        /// </summary>
        private const int MaxBankNumber = 3;
        /// <summary>
        /// Account numbers longer than this are cut to nine characters, and the check still reports
        /// an error code for the length.
        /// </summary>
        private const int AccountNumberMaxLength = 9;
        /// <summary>
        /// Account names longer than this are rejected and blanked, not truncated, in the
        /// Australian bank rules and in the New Zealand account name rule.
        /// </summary>
        private const int AccountNameMaxLength = 32;
        private const int StatusMaxLength = 1;
        private const string DefaultCardStatus = "N";
        /// <summary>
        /// Digits only, of any length; used by ValidateBankAccountNumber for the slot checks.
        /// </summary>
        private const string RegExOneOrMoreDigits = "^[0-9]+$";
        /// <summary>
        /// At least nine digits; a value of eight digits such as 12345678 fails, and ten or more
        /// digits are cut to nine.
        /// </summary>
        private const string RegExNineOrMoreDigits = "^[0-9]{9,}$";
        /// <summary>
        /// Six digits with an optional hyphen after the third, so both 123456 and 123-456 pass.
        /// </summary>
        private const string RegExBSB = "^[0-9]{3}-?[0-9]{3}$";
        /// <summary>
        /// Four hyphen-separated digit groups of 2, 4 and 7 digits and then 2 or 3 digits, e.g.
        /// 12-3456-1234567-00, which is 18 characters long.
        /// </summary>
        private const string RegExNZBankAccountNumber = "^[0-9]{2}-[0-9]{4}-[0-9]{7}-[0-9]{2,3}$";
        /// <summary>
        /// Digits, capital letters, space and the characters &amp; * . / and -. The rule uppercases
        /// the value first, so lower-case letters pass.
        /// </summary>
        private const string RegExStatementText = @"^[0-9A-Z&*\./\- ]+$";

        /// <summary>
        /// Statement text is cut to 18 characters. The New Zealand particulars, codes and
        /// references limits below are 12 each.
        /// </summary>
        private const int STATEMENT_TEXT_MAX_LENGTH = 18;
        private const int NZ_PARTICULARS_MAX_LENGTH = 12;
        private const int NZ_CODES_MAX_LENGTH = 12;
        private const int NZ_REFERENCES_MAX_LENGTH = 12;

        /// <summary>
        /// Every bank field of all three slots plus the account count, cleared as a group when the
        /// payment method does not allow bank details. Statement text is not in this list.
        /// </summary>
        private static readonly string[] FIELDS_ALL_BANK_DETAILS =
            new[]
            {
                PROPERTY_NUMBER_OF_BANK_ACCOUNTS, 
                PROPERTY_BANK_NUMBER, PROPERTY_ACCT_NUMBER, PROPERTY_ACCT_NAME, PROPERTY_BANK_VALUE, PROPERTY_BANK_VALUE_TYPE,
                PROPERTY_BANK_NUMBER_2, PROPERTY_ACCOUNT_NUMBER_2, PROPERTY_ACCOUNT_NANE_2, PROPERTY_BANK_VALUE_2, PROPERTY_BANK_VALUE_TYPE_2, 
                PROPERTY_BANK_NUMBER_3, PROPERTY_ACCOUNT_NUMBER_3, PROPERTY_ACCOUNT_NANE_3
            };
        /// <summary>
        /// Slot 1 fields for ClearBankDetails, including statement text, which is only associated
        /// with the first account.
        /// </summary>
        private static readonly string[] FIELDS_BANK_DETAILS1 =
            new[] { PROPERTY_BANK_NUMBER, PROPERTY_ACCT_NAME, PROPERTY_ACCT_NUMBER, PROPERTY_BANK_VALUE, PROPERTY_BANK_VALUE_TYPE, PROPERTY_STATEMENT_TEXT };
        private static readonly string[] FIELDS_BANK_DETAILS2 =
            new[] { PROPERTY_BANK_NUMBER_2, PROPERTY_ACCOUNT_NANE_2, PROPERTY_ACCOUNT_NUMBER_2, PROPERTY_BANK_VALUE_2, PROPERTY_BANK_VALUE_TYPE_2 };
        /// <summary>
        /// Slot 3 fields; slot 3 carries no value or value type.
        /// </summary>
        private static readonly string[] FIELDS_BANK_DETAILS3 =
            new[] { PROPERTY_BANK_NUMBER_3, PROPERTY_ACCOUNT_NANE_3, PROPERTY_ACCOUNT_NUMBER_3 };

        /// <summary>
        /// Wraps card-level rules and access to the current record; created in AddImportRules and
        /// given each record in OnAfterFetchRecord.
        /// </summary>
        private CardEmployeeValidationHelper _helper;
        /// <summary>
        /// Set by InjectAuditHistoryNotifier and handed to the card service in CreateTService, so
        /// it has to be injected before that service is created to take effect.
        /// </summary>
        private IAuditHistoryNotifier _auditHistoryNotifier;
        /// <summary>
        /// Once-per-record guard. ValidateBankAccountDetails is registered on many bank properties
        /// and does its cross-field work only for the first of them; OnAfterFetchRecord clears it.
        /// </summary>
        private bool _bankAccountDetailsValidated;

        /// <summary>
        /// With the flag, a null settings result is also remembered, so the service is asked once
        /// per record whether or not settings exist.
        /// </summary>
        private bool _isPayrollSettingsLoaded;
        private IPayrollSettings _payrollSettings;
        /// <summary>
        /// Tax tables looked up by description, including null results for descriptions that are
        /// not found. It is never cleared, so it lasts for the whole life of this import service.
        /// </summary>
        private readonly Dictionary<string, ITaxTable> _taxTableCache = new Dictionary<string, ITaxTable>();
        /// <summary>
        /// Null means not yet asked; OnAfterFetchRecord sets it back to null so each record queries
        /// the tax table service again.
        /// </summary>
        private bool? _taxTableLoaded;

        /// <summary>
        /// Allows the DontCheck, Error and Update duplicate modes and identifying records by record
        /// id, data file id or user company id; VerifyImportOption checks the chosen options
        /// against these.
        /// </summary>
        public CardEmployeeImportServices(ICompanyFile cf) : base(cf)
        {
			AcceptableMode = DuplicateCheckMode.DontCheck | DuplicateCheckMode.Error | DuplicateCheckMode.Update;
			AcceptableIdentifyBy = IdentifyBy.RecordId | IdentifyBy.DataFileId | IdentifyBy.UserCompanyId;
        }

        /// <summary>
        /// Stores the notifier that CreateTService passes to the card service; without it the
        /// service is created with null.
        /// </summary>
        public void InjectAuditHistoryNotifier(IAuditHistoryNotifier auditHistoryNotifier)
        {
            _auditHistoryNotifier = auditHistoryNotifier;
        }

        /// <summary>
        /// Runs once a record has been fetched and resets everything the rules share, so nothing
        /// carries over from the previous record.
        /// </summary>
        protected override void OnAfterFetchRecord()
        {
            // Gives the helper the current identify-by, mode, mappings, records and result list;
            // ClearNonEmptyFields and item lookup work against this state.
            this._helper.InitHelper(IdentifyBy, this.Mode, this.Mappings, this.Records, this.ValidationResults);
            _bankAccountDetailsValidated = false;

            // Forces PayrollSettings and TaxTableLoaded to query their services again on first use
            // for this record.
            _isPayrollSettingsLoaded = false;
            _payrollSettings = null;
            _taxTableLoaded = null;
        }
        /// <summary>
        /// Finding the existing card is left to the helper, which has the identify-by option from
        /// InitHelper.
        /// </summary>
        protected override ICard GetItem(ImportSettings settings)
        {
            return _helper.GetItem();
        }

        /// <summary>
        /// OnItemCreated runs only when the helper actually produced a card; a null is returned
        /// unchanged.
        /// </summary>
        protected override ICard GetNewItem()
        {
            ICard item = _helper.GetNewItem();
            if (item != null)
            {
                OnItemCreated(item);
            }
            return item;
        }

        /// <summary>
        /// Order matters here. Data validation runs first and aborts before anything is formatted.
        /// For Australian files with product code 30 or more a fresh payroll details item is
        /// created; the formatter fills the card and that item from the record. Object validation
        /// runs on the result, and only then are the card and the payroll details saved.
        /// </summary>
        protected override void InsertItem(ICard entity, out IEnumerable<IValidationResult> validationResults, bool suppressChanges, bool validateItem)
        {
            // The out parameter is set to an empty sequence and left that way; results are
            // gathered in the ValidationResults property, which the checks below inspect.
            validationResults = Enumerable.Empty<IValidationResult>();
            ValidationResults.AddRange(PerformInsertDataValidation());
            // Any error in the collected results, including ones gathered earlier for this record,
            // aborts the insert with an exception carrying the whole list.
            if (ValidationResults.Any(x => x.Severity == Severity.Error))
            {
                throw new HuxleyImportException(ValidationResults);
            }

            // Relies on GetFormatter creating a CardEmployeeFormatter; SetEntity exists only on
            // that type.
            var cardFormatter = Formatter as CardEmployeeFormatter;
            IEmployeePayrollDetailsService employeePayrollDetailsService = null;
            IEmployeePayrollDetails employeePayrollDetails = null;

            // The product code enum is compared by its numeric value. When the condition fails,
            // both payroll variables stay null and SetEntity gets a null payroll details item.
            if (CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.Australia && (int)CompanyFile.ProductProfile.ProductCode >= 30)
            {
                employeePayrollDetailsService = CompanyFile.Application.CreateService<IEmployeePayrollDetailsService>(
                    CompanyFile);
                employeePayrollDetails = employeePayrollDetailsService.GetNewItem();
            }

            // The entity the formatter returns, not the one passed in, is validated and saved from
            // here on.
            var entity1 = cardFormatter.SetEntity(entity, employeePayrollDetails, Records, Mappings, Mode, IdentifyBy);

            ValidationResults.AddRange(PerformInsertObjectValidation(entity1));

            if (ValidationResults.Any(x => x.Severity == Severity.Error))
            {
                throw new HuxleyImportException(ValidationResults);
            }

            // With suppressChanges set, the record is validated and formatted but nothing is
            // saved.
            if (!suppressChanges)
            {
                var card = Service.InsertItem(entity1);
                if (employeePayrollDetailsService != null && employeePayrollDetails != null)
                {
                    // The payroll details need the new card's id, which exists only once the card
                    // is inserted, so the card has to be saved first.
                    employeePayrollDetails.EmployeeId = card.Id;
                    employeePayrollDetailsService.InsertItem(employeePayrollDetails);
                }
            }
        }

        /// <summary>
        /// Same as the four-argument overload with validateItem set to false.
        /// </summary>
        protected override void InsertItem(ICard entity, out IEnumerable<IValidationResult> validationResults, bool suppressChanges)
        {
            InsertItem(entity, out validationResults, suppressChanges, false);
        }

        /// <summary>
        /// Follows the insert flow, but data validation receives the existing entity, and the
        /// payroll details are loaded by employee id. When none exist a new item is created, and it
        /// is inserted or updated according to IsNew.
        /// </summary>
        protected override void UpdateItem(ICard entity, WarningsConfirmationDelegate warningCallback, bool suppressChanges)
        {
            var validationResults = PerformUpdateDataValidation(entity);
            ValidationResults.AddRange(validationResults);
            if (ValidationResults.Any(x => x.Severity == Severity.Error))
            {
                throw new HuxleyImportException(ValidationResults);
            }

            var cardFormatter = Formatter as CardEmployeeFormatter;
            IEmployeePayrollDetailsService employeePayrollDetailsService = null;
            IEmployeePayrollDetails employeePayrollDetails = null;

            if (CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.Australia && ((int)CompanyFile.ProductProfile.ProductCode >= 30))
            {
                employeePayrollDetailsService = CompanyFile.Application.CreateService<IEmployeePayrollDetailsService>(
                    CompanyFile);
                employeePayrollDetails = employeePayrollDetailsService.GetEmployeePayrollDetailsByEmployee(entity.Id);
            }

            // An existing employee without payroll details gets a new item instead of having
            // payroll fields dropped.
            if (employeePayrollDetailsService != null && employeePayrollDetails == null)
            {
                employeePayrollDetails = employeePayrollDetailsService.GetNewItem();
            }

            var entity1 = cardFormatter.SetEntity(entity, employeePayrollDetails, Records, Mappings, Mode, IdentifyBy);

            ValidationResults.AddRange(PerformUpdateObjectValidation(entity1));

            // Same test as the Any checks above: at least one error result aborts the update.
            if (ValidationResults.Count(x => x.Severity == Severity.Error) > 0)
            {
                throw new HuxleyImportException(ValidationResults);
            }

            if (!suppressChanges)
            {
                Service.UpdateItem(entity1);
                if (employeePayrollDetailsService != null && employeePayrollDetails != null)
                {
                    // Items from GetNewItem are new and need InsertItem; loaded ones are updated
                    // in place.
                    if (employeePayrollDetails.IsNew)
                    {
                        employeePayrollDetailsService.InsertItem(employeePayrollDetails);
                    }
                    else
                    {
                        employeePayrollDetailsService.UpdateItem(employeePayrollDetails);
                    }
                }
            }
        }

        /// <summary>
        /// Formatter used by both insert and update; it shares the import cache with this service.
        /// </summary>
        protected override IEntityFormatter<ICard> GetFormatter()
        {
            return new CardEmployeeFormatter(CompanyFile, Cache);
        }

        /// <summary>
        /// Only the IsVisible warning on the IsVisible property is suppressed; every other warning
        /// is reported.
        /// </summary>
        protected override bool SuppressValidationWarning(IValidationResult validationResult)
        {
            if (validationResult.PropertyName == PROPERTY_IS_VISIBLE && validationResult.Code == ValidationCodes.IsVisible)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Allowed duplicate modes depend only on the identify-by option and come from the shared
        /// card helper.
        /// </summary>
        public override DuplicateCheckMode GetAcceptableMode(IdentifyBy identifyBy)
        {
            return CardValidationHelper.GetAcceptableMode(identifyBy);
        }

        /// <summary>
        /// The card service is created with the audit notifier, so saved cards go through the audit
        /// history hook when one was injected.
        /// </summary>
        protected override ICardService CreateTService()
        {
            return CompanyFile.Application.CreateService<VALNEVIK.Huxley.Services.API.EntityServices.ISAPICardService>(CompanyFile, _auditHistoryNotifier);
        }

        /// <summary>
        /// Limits the exposed properties to those whose Attribute passes the StartsWith check
        /// against the "Card_" and "EmployeeCard_" prefixes.
        /// </summary>
        public override IEnumerable<IImportExportPropertyInfo> GetProperties()
        {
            return base.GetProperties().Where(x =>
                x.Attribute.StartsWith("Card_", "EmployeeCard_"));
        }

        /// <summary>
        /// Required columns depend on how records are identified and come from the shared card
        /// helper.
        /// </summary>
        protected override IEnumerable<string> GetRequiredProperties(IdentifyBy identifyBy)
        {
            return CardValidationHelper.GetRequiredProperties(identifyBy);
        }

        /// <summary>
        /// Checks the chosen options by text: a combined flags value prints as a comma-separated
        /// list of names, so Mode is allowed when its name occurs in AcceptableMode's text.
        /// Example: "Update" occurs in "DontCheck, Error, Update" and passes. The same is done for
        /// IdentifyBy.
        /// </summary>
        protected override void VerifyImportOption()
        {
            if (AcceptableMode.ToString().IndexOf(Mode.ToString(), StringComparison.Ordinal) < 0)
                throw new HuxleyApplicationException(ExceptionCodes.UnknownError, "Invalid Import Option: " + Mode.ToString());

            if (AcceptableIdentifyBy.ToString().IndexOf(IdentifyBy.ToString(), StringComparison.Ordinal) < 0)
                throw new HuxleyApplicationException(ExceptionCodes.UnknownError, "Invalid Import Option: " + IdentifyBy.ToString());

            //Only RecordID is able to use the DontCheck import option
            if (IdentifyBy != IdentifyBy.RecordId && Mode == DuplicateCheckMode.DontCheck)
                throw new HuxleyApplicationException(ExceptionCodes.UnknownError, "Invalid Import Option: " + Mode.ToString() + IdentifyBy.ToString());
        }

        /// <summary>
        /// Builds the helper and its card rules first, then registers the employee rules by
        /// compliance region: bank slot and statement text rules for Australia, account and payment
        /// reference rules for New Zealand, payment method, billing rate and cost per hour for
        /// every region, and the payroll field rules for Australia only.
        /// </summary>
        protected override void AddImportRules()
        {
            this._helper = new CardEmployeeValidationHelper(CompanyFile, ImportValidationManager);
            this._helper.InitializeCardRules();

            if (CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.Australia)
            {
                // The same cross-field check sits on ten bank properties; because of the
                // _bankAccountDetailsValidated guard, only the first one evaluated per record does
                // the work and carries its codes.
                ImportValidationManager.AddImportRule(ValidateBankAccountDetails, Severity.Error, PROPERTY_NUMBER_OF_BANK_ACCOUNTS);
                ImportValidationManager.AddImportRule(ValidateBankAccountDetails, Severity.Error, PROPERTY_BANK_NUMBER);
                ImportValidationManager.AddImportRule(ValidateBankAccountDetails, Severity.Error, PROPERTY_ACCT_NUMBER);
                ImportValidationManager.AddImportRule(ValidateBankAccountDetails, Severity.Error, PROPERTY_ACCT_NAME);
                // Value and value type of slots 1 and 2 have rules of their own, because
                // ValidateBankDetails marks them as not applicable.
                ImportValidationManager.AddImportRule(ValidateBankAccount1ValueType, Severity.Error, PROPERTY_BANK_VALUE_TYPE);
                ImportValidationManager.AddImportRule(ValidateBankAccount1Value, Severity.Error, PROPERTY_BANK_VALUE);
                ImportValidationManager.AddImportRule(ValidateBankAccountDetails, Severity.Error, PROPERTY_BANK_NUMBER_2);
                ImportValidationManager.AddImportRule(ValidateBankAccountDetails, Severity.Error, PROPERTY_ACCOUNT_NUMBER_2);
                ImportValidationManager.AddImportRule(ValidateBankAccountDetails, Severity.Error, PROPERTY_ACCOUNT_NANE_2);
                ImportValidationManager.AddImportRule(ValidateBankAccount2ValueType, Severity.Error, PROPERTY_BANK_VALUE_TYPE_2);
                ImportValidationManager.AddImportRule(ValidateBankAccount2Value, Severity.Error, PROPERTY_BANK_VALUE_2);
                ImportValidationManager.AddImportRule(ValidateBankAccountDetails, Severity.Error, PROPERTY_BANK_NUMBER_3);
                ImportValidationManager.AddImportRule(ValidateBankAccountDetails, Severity.Error, PROPERTY_ACCOUNT_NUMBER_3);
                ImportValidationManager.AddImportRule(ValidateBankAccountDetails, Severity.Error, PROPERTY_ACCOUNT_NANE_3);
                ImportValidationManager.AddImportRule(ValidateBankAccountStatemetText, Severity.Error, PROPERTY_STATEMENT_TEXT);
            }
            if (CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.NewZealand)
            {
                // New Zealand uses the same account number and name properties as Australia, but
                // with the NZ account format and no slot logic.
                ImportValidationManager.AddImportRule(ValidateEmployeePaymentDetailsNZ, Severity.Error, PROPERTY_ACCT_NUMBER);
                ImportValidationManager.AddImportRule(ValidateEmployeePaymentDetailsNZ, Severity.Error, PROPERTY_ACCT_NAME);
                ImportValidationManager.AddImportRule(ValidateEmployeePaymentDetailsNZ, Severity.Error, PROPERTY_PARTICULARS);
                ImportValidationManager.AddImportRule(ValidateEmployeePaymentDetailsNZ, Severity.Error, PROPERTY_CODES);
                ImportValidationManager.AddImportRule(ValidateEmployeePaymentDetailsNZ, Severity.Error, PROPERTY_REFERENCES);
            }

            // These three rules apply in every compliance region.
            ImportValidationManager.AddImportRule(ValidatePaymentMethod, Severity.Error, PROPERTY_PAYMENT_METHOD);
            ImportValidationManager.AddImportRule(ValidateBillingRate, Severity.Error, PROPERTY_BILLING_RATE);
            ImportValidationManager.AddImportRule(ValidationCostPerHour, Severity.Error, PROPERTY_COST_PER_HOUR);

            if (CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.Australia)
            {
                // Payroll rules for Australia. Several of them read other fields of the record,
                // such as pay basis, start date, tax table or payslip email, so a rule sees
                // whatever those fields hold when it runs.
                ImportValidationManager.AddImportRule(ValidateEmploymentClassification, Severity.Error, PROPERTY_EMPLOYEE_CLASSIFICATION);
                ImportValidationManager.AddImportRule(ValidateEmployeeDateOfBirth, Severity.Error, PROPERTY_DATE_OF_BIRTH);
                ImportValidationManager.AddImportRule(ValidateEmployeeGender, Severity.Error, PROPERTY_GENDER);
                ImportValidationManager.AddImportRule(ValidateEmployeeStartDate, Severity.Error, PROPERTY_START_DATE);
                ImportValidationManager.AddImportRule(ValidateEmployeeTerminationDate, Severity.Error, PROPERTY_TERMINATION_DATE);
                ImportValidationManager.AddImportRule(ValidatePayBasis, Severity.Error, PROPERTY_PAY_BASIS);
                ImportValidationManager.AddImportRule(ValidateSalaryRate, Severity.Error, PROPERTY_SALARY_OR_RATE);
                ImportValidationManager.AddImportRule(ValidatePayFrequency, Severity.Error, PROPERTY_PAY_FREQUENCY);
                ImportValidationManager.AddImportRule(ValidateHoursInPayPeriod, Severity.Error, PROPERTY_HOURSIN_PAY_PERIOD);
                ImportValidationManager.AddImportRule(ValidateWagesExpenseAccount, Severity.Error, PROPERTY_WAGES_EXPENSES_ACCOUNT);
                ImportValidationManager.AddImportRule(ValidateSuperannuationFund, Severity.Error, PROPERTY_SUPERANNUATION_FUND);
                ImportValidationManager.AddImportRule(ValidateSupperannuationFundMembership, Severity.Error, PROPERTY_EMPLOYEE_MEMBERSHIP);
                ImportValidationManager.AddImportRule(ValidateTaxFileNumber, Severity.Error, PROPERTY_TAX_FILE_NUMBER);
                ImportValidationManager.AddImportRule(ValidateTaxTable, Severity.Error, PROPERTY_TAX_TABLE);
                ImportValidationManager.AddImportRule(ValidateWithholdingVariationRate, Severity.Error, PROPERTY_WITH_HOLDING_VARIATION_RATE);
                ImportValidationManager.AddImportRule(ValidateTotalRebates, Severity.Error, PROPERTY_TOTAL_REBATES);
                ImportValidationManager.AddImportRule(ValidateExtraTax, Severity.Error, PROPERTY_EXTRA_TAX);
                ImportValidationManager.AddImportRule(ValidateDefaultCategory, Severity.Error, PROPERTY_DEFAULT_CATEGORY);
                ImportValidationManager.AddImportRule(ValidateEmploymentCategory, Severity.Error, PROPERTY_EMPLOYMENT_CATEGORY);
                ImportValidationManager.AddImportRule(ValidateEmploymentStatus, Severity.Error, PROPERTY_EMPLOMENT_STATUS);
                ImportValidationManager.AddImportRule(ValidateTerminatedBy, Severity.Error, PROPERTY_TERMINATED_BY);
                ImportValidationManager.AddImportRule(ValidateTerminationMethod, Severity.Error, PROPERTY_METHOD_OF_TERMINATION);
                ImportValidationManager.AddImportRule(ValidateTerminationReason, Severity.Error, PROPERTY_TERMINATION_REASON);
                ImportValidationManager.AddImportRule(ValidatePaySlipDelivery, Severity.Error, PROPERTY_PAYSLIP_DELIVERY);
                ImportValidationManager.AddImportRule(ValidatePaySlipEmail, Severity.Error, PROPERTY_PAYSLIP_EMAIL);
            }
        }

        /// <summary>
        /// Blank passes. On an update of an existing card, a Terminated By value without a
        /// termination date in the record is blanked with an error. Otherwise values over 40
        /// characters keep their first 40 and return a truncation warning.
        /// </summary>
        private bool ValidateTerminatedBy(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (e.ExistingEntity != null && this.Mode == DuplicateCheckMode.Update)
                {
                    string terminationDate = GetRecordValue(PROPERTY_TERMINATION_DATE, "");
                    if (string.IsNullOrEmpty(terminationDate))
                    {
                        value = "";
                        e.Result.Code = ValidationCodes.ErrorInvalidTerminatedBy; //Invalid/not calc (blank) as Terminated By
                        return false;
                    }
                }

                if (value.Length > 40) //Max lenght of the field Terminated By is 40 characters
                {
                    value = value.Remove(40);
                    e.Result.Code = ValidationCodes.WarningTerminatedByTruncated;
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// A blank method is filled with "O" when the record has a termination date and otherwise
        /// stays blank; both cases pass. A non-blank value has to be C, N, S or O, and on an update
        /// it also needs a termination date.
        /// </summary>
        private bool ValidateTerminationMethod(ref string value, ImportRuleArgs e)
        {
            if (string.IsNullOrEmpty(value))
            {
                var terminationDate = GetRecordValue(PROPERTY_TERMINATION_DATE, "");
                if (!string.IsNullOrEmpty(terminationDate))
                {
                    // if termination date has value then method of termination should have value
                    value = "O";
                }
                return true;
            }

            if (value != "C" &&
                value != "N" &&
                value != "S" &&
                value != "O")
            {
                value = "";

                e.Result.Code = ValidationCodes.ErrorInvalidTerminationMethod; //Invalid Termination Method
                return false;
            }

            // For new cards, or modes other than Update, a valid method is accepted without a
            // termination date.
            if (e.ExistingEntity != null && this.Mode == DuplicateCheckMode.Update)
            {
                string terminationDate = GetRecordValue(PROPERTY_TERMINATION_DATE, "");
                if (string.IsNullOrEmpty(terminationDate))
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ErrorTerminationWithoutTerminationDate; //Invalid/not calc (blank) as termination method.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Like ValidateTerminatedBy, a non-blank reason needs a termination date on update. Text
        /// over 255 characters is cut, and the method still returns true with the truncation
        /// warning set in e.Result.
        /// </summary>
        private bool ValidateTerminationReason(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (e.ExistingEntity != null && this.Mode == DuplicateCheckMode.Update)
                {
                    string terminationDate = GetRecordValue(PROPERTY_TERMINATION_DATE, "");
                    if (string.IsNullOrEmpty(terminationDate))
                    {
                        value = "";
                        e.Result.Code = ValidationCodes.ErrorTerminationWithoutTerminationDate;
                        return false;
                    }
                }

                const int max = 255; //Max lenght of the field Termination Reason is 255 characters
                
                if (value.Length > max)
                {
                    value = value.Remove(max);
                    e.Result.Code = ValidationCodes.WarningTerminationReasonTruncated;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks run in this order: the category has to exist, tax tables have to be loaded,
        /// payroll settings have to exist and category tracking has to be on. The first failure
        /// blanks the value with its code. On success the identifier is replaced by the category's
        /// id.
        /// </summary>
        private bool ValidateDefaultCategory(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                var categoryService = CompanyFile.Application.CreateService<ICategoryService>(CompanyFile);
                var category = categoryService.GetCategoryByIdentifier(value);

                if (category == null)
                {
                    e.Result.Code = ValidationCodes.ErrorInvalidDefaultCategory;
                    value = "";
                    return false;
                }

                if (!TaxTableLoaded)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ErrorTaxTableDataNotLoad; //Tax tables have not been loaded
                    return false;
                }

                if (!HasPayrollSettings)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ErrorTaxRegulationDataNotLoad; //Tax regulations have not been activated
                    return false;
                }

                var preferenceService = CompanyFile.Application.CreateService<ICompanyPreferencesService>(CompanyFile);
                // The cast throws InvalidCastException if the preferences object does not
                // implement IIntCompanyPreferences.
                var pref = (IIntCompanyPreferences)preferenceService.GetPreferences();

                if (!pref.TrackCategories)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ErrorClassTrackingOff;
                    return false;
                }

                value = category.Id.ToString();
            }
            return true;
        }

        /// <summary>
        /// Accepts the codes in VALID_PAYFREQUENCY with "W" as the default. Example: "X" in a file
        /// with tax tables loaded and payroll settings present becomes "W" with
        /// WarningPayFrequencySubstituted, and the rule returns false.
        /// </summary>
        private bool ValidatePayFrequency(ref string value, ImportRuleArgs e)
        {
            return ValidateAuPayrollRelatedFields(
                ref value,
                e,
                x => VALID_PAYFREQUENCY.Contains(x),
                "W",
                ValidationCodes.WarningTaxListNotActive,
                ValidationCodes.WarningTaxRegulationsNotActive,
                ValidationCodes.WarningPayFrequencySubstituted,
                ValidationCodes.WarningPayFrequencyBlanked
                );
        }

        /// <summary>
        /// Accepts "H" or "S", with "S" as the default. ValidateSalaryRate reads this field from
        /// the record to choose its precision.
        /// </summary>
        private bool ValidatePayBasis(ref string value, ImportRuleArgs e)
        {
            return ValidateAuPayrollRelatedFields(
                ref value,
                e,
                x => x == "H" || x == "S",
                "S",
                ValidationCodes.WarningPayBasisTaxListNotActive,
                ValidationCodes.WarningPayBasisTaxRegulationsNotActive,
                ValidationCodes.WarningSelectedValueSubstitutedWithDefault,
                ValidationCodes.WarningPayBasisBlanked
                );
        }

        /// <summary>
        /// Shared logic for payroll fields that fall back to a default. A value that passes the
        /// predicate is accepted only when tax tables are loaded and payroll settings exist;
        /// otherwise it becomes defaultValue with the not-loaded or not-set code. A value that
        /// fails the predicate becomes defaultValue with codeWhenInvalidSubstitute when both are
        /// available, or with the not-loaded or not-set code when not. A return of true means the
        /// value passed unchanged.
        /// </summary>
        private bool ValidateAuPayrollRelatedFields(ref string value,
            ImportRuleArgs e,
            Predicate<string> validate, string defaultValue,
            ValidationCodes codeWhenTaxTableNotLoaded,
            ValidationCodes codeWhenPayrollNotSet,
            ValidationCodes codeWhenInvalidSubstitute,
            ValidationCodes codeWhenInvalidIgnore)
        {
            if (validate(value))
            {
                // The tax table test comes first, so a file lacking both tax tables and payroll
                // settings reports the tax table code.
                if (!TaxTableLoaded)
                {
                    value = defaultValue;
                    e.Result.Code = codeWhenTaxTableNotLoaded;
                    return false;
                }

                if (!HasPayrollSettings)
                {
                    value = defaultValue;
                    e.Result.Code = codeWhenPayrollNotSet;
                    return false;
                }

                return true;
            }

            if (TaxTableLoaded && HasPayrollSettings)
            {
                value = defaultValue;
                e.Result.Code = codeWhenInvalidSubstitute;
            }
            else
            {
                if (!TaxTableLoaded)
                {
                    value = defaultValue;
                    e.Result.Code = codeWhenTaxTableNotLoaded;
                    return false;
                }

                if (!HasPayrollSettings)
                {
                    value = defaultValue;
                    e.Result.Code = codeWhenPayrollNotSet;
                    return false;
                }

                value = "";
                e.Result.Code = codeWhenInvalidIgnore;
            }

            return false;
        }

        /// <summary>
        /// The precision depends on the pay basis in the record: "H" checks the rate against "13.4"
        /// and anything else against "13.2". Both use "$0.00" as the default and the same four
        /// codes.
        /// </summary>
        private bool ValidateSalaryRate(ref string value, ImportRuleArgs e)
        {
            if (GetRecordValue(PROPERTY_PAY_BASIS, "") == "H")
            {
                return ValidateAuPayrollRelatedFields(
                    ref value,
                    e,
                    x => x.IsValidDecimal("13.4"),
                    "$0.00",
                    ValidationCodes.WarningSalaryRateTaxListNotActive,
                    ValidationCodes.WarningSalaryRateTaxRegulationsNotActive,
                    ValidationCodes.WarningSalaryRateSubstituted,
                    ValidationCodes.WarningSalaryRateBlanked
                    );
            }

            return ValidateAuPayrollRelatedFields(
                ref value,
                e,
                x => x.IsValidDecimal("13.2"),
                "$0.00",
                ValidationCodes.WarningSalaryRateTaxListNotActive,
                ValidationCodes.WarningSalaryRateTaxRegulationsNotActive,
                ValidationCodes.WarningSalaryRateSubstituted,
                ValidationCodes.WarningSalaryRateBlanked
                );
        }

        /// <summary>
        /// Anything other than P, E, B or A, including blank, becomes "P" with a warning. E and B
        /// need a payslip email in the record; without one the delivery is blanked with
        /// WarningPayslipEmailMissing.
        /// </summary>
        private bool ValidatePaySlipDelivery(ref string value, ImportRuleArgs e)
        {
            if (value != "P" && value != "E" && value != "B" && value != "A")
            {
                value = "P";
                e.Result.Code = ValidationCodes.WarningInvalidPayslipDelivery;
                return false;
            }

            if (value == "E" || value == "B")
            {
                if (string.IsNullOrEmpty(GetRecordValue(PROPERTY_PAYSLIP_EMAIL, "")))
                {
                    value = "";
                    e.Result.Code = ValidationCodes.WarningPayslipEmailMissing;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Blank becomes "F" with a warning. A value other than F, P, O or C is blanked with an
        /// error in Update mode and replaced by "F" with a warning in Error mode; in DontCheck mode
        /// neither branch applies and the value passes unchanged.
        /// </summary>
        private bool ValidateEmploymentStatus(ref string value, ImportRuleArgs e)
        {
            if (string.IsNullOrEmpty(value))
            {
                value = "F";
                e.Result.Code = ValidationCodes.WarningEmploymentStatusBlank;
                return false;
            }

            if (value != "F" && value != "P" && value != "O" && value != "C")
            {
                if (this.Mode == DuplicateCheckMode.Update)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ErrorInvalidEmploymentStatusUpdate;
                    return false;
                }

                if (this.Mode == DuplicateCheckMode.Error)
                {
                    value = "F";
                    e.Result.Code = ValidationCodes.WarningInvalidEmploymentStatusSubstituted;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Blank, or anything but "P" or "T", becomes "P". The warning code depends on the mode; in
        /// DontCheck mode the substitution happens and the rule still returns true.
        /// </summary>
        private bool ValidateEmploymentCategory(ref string value, ImportRuleArgs e)
        {
            if (string.IsNullOrEmpty(value))
            {
                value = "P";
                e.Result.Code = ValidationCodes.WarningEmploymentCategoryBlank;
                return false;
            }

            if (value != "P" && value != "T")
            {
                value = "P";
                if (this.Mode == DuplicateCheckMode.Error)
                {
                    e.Result.Code = ValidationCodes.WarningInvalidEmploymentCategorySubstituted;
                    return false;
                }

                if (this.Mode == DuplicateCheckMode.Update)
                {
                    e.Result.Code = ValidationCodes.WarningInvalidEmploymentCategoryUpdate;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Blank, "F", "M" and "I" pass; any other value is blanked with an error.
        /// </summary>
        private bool ValidateEmployeeGender(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value) && value != "F" && value != "M" && value != "I")
            {
                value = "";
                e.Result.Code = ValidationCodes.ErrorInvalidGender;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds on ValidateAuPayrollRelatedFields. The value passes when the existing employee
        /// already has a tax table or the value names a known table, and the fallback is the table
        /// described as "Tax Free Threshold" ("" if none). On success the description becomes the
        /// new table's id, or "" when only the existing employee had one.
        /// </summary>
        private bool ValidateTaxTable(ref string value, ImportRuleArgs e)
        {
            var taxFreeThresholdTable = GetTaxTableByDescription("Tax Free Threshold");
            string defaultTaxTableId = taxFreeThresholdTable == null ? "" : taxFreeThresholdTable.Id.ToString();

            // Both tax table lookups go through GetTaxTableByDescription, so repeated descriptions
            // across records are read from the cache.
            var payrollDetails = ImportExportExtensions.GetAUEmployeePayrollDetails(e.ExistingEntity as IEmployee, CompanyFile);
            bool hasExistingValue = payrollDetails != null && payrollDetails.TaxTableId.HasValue;
            var newTaxTableEntity = GetTaxTableByDescription(value);

            // The predicate ignores its argument and uses the two flags worked out above; the same
            // not-loaded code serves as both the tax table code and the invalid-and-ignored code.
            if (ValidateAuPayrollRelatedFields(
                ref value,
                e,
                x => hasExistingValue || newTaxTableEntity != null,
                defaultTaxTableId,
                ValidationCodes.WarningTaxTableNotLoaded,
                ValidationCodes.WarningTaxTablePayrollNotSet,
                ValidationCodes.WarningInvalidTaxTable,
                ValidationCodes.WarningTaxTableNotLoaded))
            {
                value = newTaxTableEntity != null ? newTaxTableEntity.Id.ToString() : "";
                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches the fund by exact description. SingleOrDefault throws InvalidOperationException
        /// if two funds share one. An unknown fund, missing tax tables or missing payroll settings
        /// each fall back to the default fund id with a warning; a match becomes the fund's id.
        /// </summary>
        private bool ValidateSuperannuationFund(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                var fundService = CompanyFile.Application.CreateService<ISuperannuationFundService>(CompanyFile);
                string fundDescription = value;
                var fund = fundService.GetAllItems().SingleOrDefault(x => x.Description == fundDescription);

                if (fund == null)
                {
                    value = GetDefaultSuperannuationFundValue();
                    e.Result.Code = ValidationCodes.WarningInvalidSuperannuationFund;
                    return false;
                }

                if (!TaxTableLoaded)
                {
                    value = GetDefaultSuperannuationFundValue();
                    e.Result.Code = ValidationCodes.WarningSuperannuationFundTaxTableNotLoaded;
                    return false;
                }

                if (!HasPayrollSettings)
                {
                    value = GetDefaultSuperannuationFundValue();
                    e.Result.Code = ValidationCodes.WarningSuperannuationFundPayrollNotSet;
                    return false;
                }

                value = fund.Id.ToString();
            }
            return true;
        }

        /// <summary>
        /// Returns the payroll settings' default fund id as text, or "" when there are no settings
        /// or no default.
        /// </summary>
        private string GetDefaultSuperannuationFundValue()
        {
            int? defaultFundId = PayrollSettings != null ? PayrollSettings.DefaultSuperannuationFundId : null;
            return defaultFundId.HasValue ? defaultFundId.Value.ToString() : "";
        }

        /// <summary>
        /// Numbers over 16 characters are cut with a warning before the payroll checks run. When
        /// tables or settings are missing, only a warning is set and the value is kept.
        /// </summary>
        private bool ValidateSupperannuationFundMembership(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length > 16)
                {
                    value = value.Remove(16);
                    e.Result.Code = ValidationCodes.WarningMembershipNumberTruncated;
                    return false;
                }

                if (!TaxTableLoaded)
                {
                    e.Result.Code = ValidationCodes.WarningMembershipTaxTableNotLoaded;
                    return false;
                }

                if (!HasPayrollSettings)
                {
                    e.Result.Code = ValidationCodes.WarningMembershipPayrollNotSet;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Text over 255 characters is cut with a warning and then looked up as a case-sensitive
        /// exact description. A known classification becomes its id, but the rule returns true only
        /// if nothing was cut. Example: a 300-character value whose first 255 characters match
        /// returns the id with the truncation warning and false.
        /// </summary>
        private bool ValidateEmploymentClassification(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length > 255)
                {
                    value = value.Remove(255);
                    e.Result.Code = ValidationCodes.WarningEmploymentClassificationTruncated;
                }

                var classificationService = CompanyFile.Application.CreateService<IEmploymentClassificationService>(CompanyFile);
                string query = value;
                var classification = classificationService.GetAllItems().FirstOrDefault(t => t.Description.Equals(query));

                if (classification == null)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ErrorInvalidEmploymentClassification;
                    return false;
                }

                value = classification.Id.ToString();
                return e.Result.Code == ValidationCodes.None;
            }
            return true;
        }

        /// <summary>
        /// Blank becomes "0.00" and passes without a code. A value ToDecimal cannot read with the
        /// "10.4" spec, or a negative one, becomes "0.00" with an error.
        /// </summary>
        private bool ValidateBillingRate(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                decimal? rate = value.ToDecimal("10.4");
                if (!rate.HasValue || rate.Value < 0)
                {
                    value = "0.00";
                    e.Result.Code = ValidationCodes.ErrorInvalidBillingRate;
                    return false;
                }
            }
            else
            {
                value = "0.00";
            }
            return true;
        }

        /// <summary>
        /// CommonImportRules.IsDouble may rewrite the value by ref before double.Parse reads it.
        /// Negative or non-numeric input becomes "0.00" with an error, and blank is left blank.
        /// </summary>
        private bool ValidationCostPerHour(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (!CommonImportRules.IsDouble(ref value, e) || double.Parse(value) < 0d)
                {
                    value = "0.00";
                    e.Result.Code = ValidationCodes.ErrorInvalidCostPerHour;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A value that parses to zero passes untouched. With C#'s lifted comparison a null result
        /// is not equal to 0, so unreadable text also goes on to the precision check. A bad
        /// precision is blanked with an error when payroll data is missing, and becomes "$0.00"
        /// with a warning otherwise.
        /// </summary>
        private bool ValidateExtraTax(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                decimal? extraTax = value.ToDecimal();
                if (extraTax != 0)
                {
                    if (!extraTax.IsValidPrecision("13.2"))
                    {
                        if (!TaxTableLoaded || !HasPayrollSettings)
                        {
                            value = "";
                            e.Result.Code = ValidationCodes.ErrorInvalidExtraTaxBlanked;
                        }
                        else
                        {
                            value = "$0.00";
                            e.Result.Code = ValidationCodes.WarningInvalidExtraTaxSubstituted;
                        }
                        return false;
                    }

                    // Only a valid nonzero amount reaches these checks, and each of them blanks it
                    // with an error.
                    if (!TaxTableLoaded)
                    {
                        value = "";
                        e.Result.Code = ValidationCodes.ErrorExtraTaxTaxTableNotLoaded;
                        return false;
                    }

                    if (!HasPayrollSettings)
                    {
                        value = "";
                        e.Result.Code = ValidationCodes.ErrorExtraTaxPayrollNotSet;
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Same flow as ValidateExtraTax, except that precision is checked on the text with
        /// IsValidDecimal instead of on the parsed decimal.
        /// </summary>
        private bool ValidateTotalRebates(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                decimal? totalRebates = value.ToDecimal();
                if (totalRebates != 0)
                {
                    if (!value.IsValidDecimal("13.2"))
                    {
                        if (!TaxTableLoaded || !HasPayrollSettings)
                        {
                            value = "";
                            e.Result.Code = ValidationCodes.ErrorInvalidTotalRebatesBlanked;
                        }
                        else
                        {
                            value = "$0.00";
                            e.Result.Code = ValidationCodes.WarningInvalidTotalRebatesSubstituted;
                        }
                        return false;
                    }

                    if (!TaxTableLoaded)
                    {
                        value = "";
                        e.Result.Code = ValidationCodes.ErrorTotalRebatesTaxTableNotLoaded;
                        return false;
                    }

                    if (!HasPayrollSettings)
                    {
                        value = "";
                        e.Result.Code = ValidationCodes.ErrorTotalRebatesPayrollNotSet;
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks run in order: the record's tax table has to be the one described "Withholding
        /// Variation" unless the rate is zero, the rate has to parse, be non-negative and fit the
        /// digit limits, a rate above 100 is clamped to 100 with a warning, and then tax tables and
        /// payroll settings have to be present.
        /// </summary>
        private bool ValidateWithholdingVariationRate(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                string taxTableId = GetRecordValue(PROPERTY_TAX_TABLE, "");
                string taxTableDescription = string.Empty;

                if (!string.IsNullOrEmpty(taxTableId))
                {
                    var taxTableService = CompanyFile.Application.CreateService<ITaxTableService>(CompanyFile);
                    // int.Parse expects the tax table field to hold a numeric id, as
                    // ValidateTaxTable writes; a description still in the field would throw
                    // FormatException.
                    var taxTable = taxTableService.GetItemById(int.Parse(taxTableId));
                    if (taxTable != null)
                    {
                        taxTableDescription = taxTable.Description;
                    }
                }

                decimal? rate = value.ToDecimal();
                int charsBeforeDecimal;
                int charsAfterDecimal;
                bool exceedsPrecision = false;

                // The digit limits come from the rule's parameters, matched by lower-cased name; a
                // value that is not an integer becomes -1, which turns that limit off.
                var afterDecimalParameter = e.Rule.Parameters.FirstOrDefault(p => p.Name.ToLower() == "numericcharsafterdecimal");
                if (!int.TryParse(afterDecimalParameter.Value, out charsAfterDecimal))
                {
                    charsAfterDecimal = -1;
                }

                var beforeDecimalParameter = e.Rule.Parameters.FirstOrDefault(p => p.Name.ToLower() == "numericcharsbeforedecimal");
                if (!int.TryParse(beforeDecimalParameter.Value, out charsBeforeDecimal))
                {
                    charsBeforeDecimal = -1;
                }

                if (charsBeforeDecimal > 0 || charsAfterDecimal > 0)
                {
                    // Splits on the current culture's decimal separator; leading zeros before it
                    // and trailing zeros after it do not count. Example: with limits 3 and 2,
                    // "007.500" counts 1 and 1 digits and passes, while "12.345" counts 3 decimals
                    // and exceeds the limit.
                    var parts = value.Split(new[] { CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator }, StringSplitOptions.None);
                    int digitsBefore = parts.Length != 0 ? parts[0].TrimStart('0').Length : 0;
                    int digitsAfter = parts.Length == 2 ? parts[1].TrimEnd('0').Length : 0;

                    if (charsBeforeDecimal >= 0 && digitsBefore > charsBeforeDecimal)
                    {
                        exceedsPrecision = true;
                    }

                    if (charsAfterDecimal >= 0 && digitsAfter > charsAfterDecimal)
                    {
                        exceedsPrecision = true;
                    }
                }

                // A nonzero rate, or an unreadable one since null is not equal to 0, under any
                // other tax table is blanked with an error; zero passes with any table.
                if (taxTableDescription != "Withholding Variation" && rate != 0)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ErrorWithholdingVariationRateNotAllowed;
                    return false;
                }

                if (rate != 0 && (!rate.HasValue || exceedsPrecision || rate < 0))
                {
                    value = "0";
                    e.Result.Code = ValidationCodes.ErrorInvalidWithholdingVariationRate;
                    return false;
                }

                if (rate > 100)
                {
                    value = "100";
                    e.Result.Code = ValidationCodes.WarningWithholdingVariationRateAbove100;
                    return false;
                }

                if (!TaxTableLoaded)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ErrorWithholdingVariationRateTaxTableNotLoaded;
                    return false;
                }

                if (!HasPayrollSettings)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ErrorWithholdingVariationRatePayrollNotSet;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Payroll checks come first, so a number in a file without tax tables or settings is
        /// blanked. Spaces are removed, anything beyond nine characters is dropped silently, and
        /// the result has to be nine digits. Example: "123 456 7890" becomes "1234567890", then
        /// "123456789", and is stored as "123 456 789".
        /// </summary>
        private bool ValidateTaxFileNumber(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (!TaxTableLoaded)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ErrorTaxFileNumberTaxTableNotLoaded;
                    return false;
                }

                if (!HasPayrollSettings)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ErrorTaxFileNumberPayrollNotSet;
                    return false;
                }

                value = value.Replace(" ", "");
                if (value.Length > 9)
                {
                    value = value.Remove(9);
                }

                if (value.Length != 9 || !value.IsInteger())
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ErrorInvalidTaxFileNumber;
                    return false;
                }

                value = string.Format("{0} {1} {2}", value.Substring(0, 3), value.Substring(3, 3), value.Substring(6, 3));
            }
            return true;
        }

        /// <summary>
        /// Reading PayrollSettings to build the default loads the settings before the shared logic
        /// runs. The default is the settings' hours in a work week, or "38" without settings, and
        /// both invalid cases use the same warning code.
        /// </summary>
        private bool ValidateHoursInPayPeriod(ref string value, ImportRuleArgs e)
        {
            return ValidateAuPayrollRelatedFields(
                ref value,
                e,
                x => x.IsValidDecimal("3.3"),
                PayrollSettings != null ? PayrollSettings.HoursInWorkWeek.ToString() : "38",
                ValidationCodes.WarningHoursInPayPeriodTaxTableNotLoaded,
                ValidationCodes.WarningHoursInPayPeriodPayrollNotSet,
                ValidationCodes.WarningInvalidHoursInPayPeriod,
                ValidationCodes.WarningInvalidHoursInPayPeriod
                );
        }

        /// <summary>
        /// Emails over 255 characters are cut with a warning. When the rule has a non-empty Pattern
        /// parameter, a value that does not match it is blanked with an error.
        /// </summary>
        private bool ValidatePaySlipEmail(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length > 255)
                {
                    value = value.Remove(255);
                    e.Result.Code = ValidationCodes.WarningPayslipEmailTruncated;
                }

                string pattern = e.Rule.Parameters.GetFirstValueByName("Pattern", "");
                if (!string.IsNullOrEmpty(pattern) && !Regex.IsMatch(value, pattern))
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ErrorInvalidPayslipEmail;
                }
            }

            // If the email ends up blank while the record asks for E or B delivery, the delivery
            // field is blanked instead. This assignment replaces any code set above, so an invalid
            // email with delivery "E" ends with the missing-email warning.
            if (string.IsNullOrEmpty(value))
            {
                string delivery = GetRecordValue(PROPERTY_PAYSLIP_DELIVERY, "");
                if (delivery == "E" || delivery == "B")
                {
                    SetRecordValue(PROPERTY_PAYSLIP_DELIVERY, "");
                    e.Result.Code = ValidationCodes.WarningPayslipEmailMissing;
                }
            }

            // Passes only if no entry in e.Results carries a code.
            return !e.Results.Any(x => x.Code != ValidationCodes.None);
        }

        /// <summary>
        /// The date has to parse, the record's start date has to parse, and the termination date
        /// may not fall before the start date; each failure blanks the value with an error. A valid
        /// date that differs from the stored payroll details, or has no payroll details to compare
        /// against, returns false with WarningTerminationDateChanged while keeping the value.
        /// </summary>
        private bool ValidateEmployeeTerminationDate(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                DateTime? terminationDate = value.ToDateTime();
                if (!terminationDate.HasValue)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ErrorInvalidTerminationDate;
                    return false;
                }

                DateTime? startDate = GetRecordValue(PROPERTY_START_DATE, "").ToDateTime();
                if (!startDate.HasValue)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ErrorTerminationDateWithoutStartDate;
                    return false;
                }

                if (terminationDate < startDate)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ErrorInvalidTerminationDate;
                    return false;
                }

                var payrollDetails = ImportExportExtensions.GetAUEmployeePayrollDetails(e.ExistingEntity as IEmployee, CompanyFile);
                if (payrollDetails == null || payrollDetails.TerminationDate != terminationDate)
                {
                    e.Result.Code = ValidationCodes.WarningTerminationDateChanged;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only parsing is checked; an unreadable start date is blanked with an error.
        /// </summary>
        private bool ValidateEmployeeStartDate(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (!value.ToDateTime().HasValue)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ErrorInvalidStartDate;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only parsing is checked; an unreadable birth date is blanked with an error.
        /// </summary>
        private bool ValidateEmployeeDateOfBirth(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (!value.ToDateTime().HasValue)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ErrorInvalidDateOfBirth;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Works on the formatted identifier, because numeric account numbers go through
        /// AccountUtility formatting unless the file uses alpha identifiers. Given an identifier,
        /// payroll data has to be present; an unknown account falls back to the default wages
        /// expense account for new cards and to "" for existing ones. Left blank, new cards get the
        /// default with a warning and existing ones get "".
        /// </summary>
        private bool ValidateWagesExpenseAccount(ref string value, ImportRuleArgs e)
        {
            // Null when no default wages expense account is configured; Nullable's ToString then
            // gives "" in the fallbacks below.
            int? defaultAccountId = CompanyFile.DefaultAccountSettingsService.GetDefaultAccount(DefaultAccountSettingType.WagesExpense)?.AccountId;
            bool useAlphaIdentifier = UseAlphaAccountidentifier(e.CompanyFile);

            string accountIdentifier = value;
            if (!useAlphaIdentifier)
            {
                accountIdentifier = AccountUtility.GetFormattedAccountNumber(accountIdentifier);
            }

            if (!string.IsNullOrEmpty(accountIdentifier))
            {
                if (!TaxTableLoaded)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ErrorWagesExpenseAccountTaxTableNotLoaded;
                    return false;
                }

                if (!HasPayrollSettings)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ErrorWagesExpenseAccountPayrollNotSet;
                    return false;
                }

                var account = CompanyFile.Application.CreateService<IAccountService>(CompanyFile).GetAccountByIdentifier(accountIdentifier);
                if (account == null && e.ExistingEntity == null)
                {
                    value = defaultAccountId.ToString();
                    e.Result.Code = ValidationCodes.WarningInvalidWagesExpenseAccount;
                    return false;
                }

                value = account != null ? account.Id.ToString() : "";
            }
            else
            {
                if (!TaxTableLoaded || !HasPayrollSettings)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ErrorWagesExpenseAccountNotSet;
                    return false;
                }

                if (e.ExistingEntity == null)
                {
                    value = defaultAccountId.ToString();
                    e.Result.Code = ValidationCodes.WarningWagesExpenseAccountDefaulted;
                    return false;
                }

                value = "";
            }
            return true;
        }

        /// <summary>
        /// Only "1", "2" and "3" are accepted. Anything else becomes "2" with every bank field
        /// cleared and a warning. "1" and "2" also clear the bank fields, and warn when
        /// ClearNonEmptyFields returns true, so bank details survive only with "3".
        /// </summary>
        private bool ValidatePaymentMethod(ref string value, ImportRuleArgs e)
        {
            if (value != "1" && value != "2" && value != "3")
            {
                value = "2";
                _helper.ClearNonEmptyFields(FIELDS_ALL_BANK_DETAILS);
                e.Result.Code = ValidationCodes.WarningInvalidPaymentMethod;
                return false;
            }

            if (value == "1" || value == "2")
            {
                if (_helper.ClearNonEmptyFields(FIELDS_ALL_BANK_DETAILS))
                {
                    e.Result.Code = ValidationCodes.WarningBankDetailsIgnored;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Cross-field check of all bank slots, done once per record. Bank fields are cleared when
        /// the payment method is neither electronic nor unknown, and the record is rejected when
        /// the declared count is outside 0 to 3. The three slots are then checked. A failed slot 1
        /// falls back to the default payment method; a failed slot 2 or 3 is cleared and the count
        /// lowered; when all pass, the count is raised to 3.
        /// </summary>
        private bool ValidateBankAccountDetails(ref string value, ImportRuleArgs e)
        {
            if (_bankAccountDetailsValidated)
            {
                return true;
            }
            _bankAccountDetailsValidated = true;

            // ToPayMethod turns the record's raw text into PayMethod; an empty or unreadable value
            // is allowed through here only if it maps to Unknown.
            var payMethod = GetRecordValue(PROPERTY_PAYMENT_METHOD, "").ToPayMethod();
            if (payMethod != PayMethod.Electronic && payMethod != PayMethod.Unknown)
            {
                value = "";
                _helper.ClearNonEmptyFields(FIELDS_ALL_BANK_DETAILS);
                return true;
            }

            // A missing or unreadable count stays null; GetValueOrDefault below then treats it as
            // 0, so every blank slot's codes are dropped.
            int? numberOfAccounts = GetRecordValue(PROPERTY_NUMBER_OF_BANK_ACCOUNTS, "").ToInteger();
            if (numberOfAccounts.HasValue)
            {
                if (numberOfAccounts.Value < 0 || numberOfAccounts.Value > MaxBankNumber)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ErrorInvalidNumberOfBankAccounts;
                    _helper.ClearNonEmptyFields(FIELDS_ALL_BANK_DETAILS);
                    return false;
                }
            }

            // Each check reads the record and may rewrite it, clearing invalid fields and cutting
            // long ones, before any decision is made below.
            var bank1 = ValidateBankDetails(1);
            var bank2 = ValidateBankDetails(2);
            var bank3 = ValidateBankDetails(3);

            try
            {
                // A blank slot 1 is also an error, because a blank BSB returns Error with Blank
                // status. The payment method then falls back to the default and all bank fields
                // are cleared.
                if (bank1.IsError)
                {
                    value = "";
                    SetDefaultPaymentMethod();
                    ImportExportExtensions.AddRange(e.Results, bank1.GetCodes(numberOfAccounts.GetValueOrDefault() < 1));
                    ImportExportExtensions.Add(e.Results, ValidationCodes.ErrorInvalidBank);
                    return false;
                }

                // Example: count "2", slot 1 complete, slot 2 empty. Slot 2 fails; with 2 < 2
                // false, the missing account code is reported, slots 2 and 3 are cleared and the
                // count is set to "1" with a warning. With count "1", the blank codes are dropped
                // and the rule falls through to the final check.
                if (bank2.IsError)
                {
                    ClearBankDetails(2);
                    ClearBankDetails(3);
                    ImportExportExtensions.AddRange(e.Results, bank2.GetCodes(numberOfAccounts.GetValueOrDefault() < 2));
                    if (!numberOfAccounts.HasValue || numberOfAccounts.GetValueOrDefault() > 1)
                    {
                        // The ref value is changed only when this rule instance is the count
                        // property; for other properties only the record field is rewritten.
                        if (e.Rule.PropertyName == PROPERTY_NUMBER_OF_BANK_ACCOUNTS)
                        {
                            value = "1";
                        }
                        SetRecordValue(PROPERTY_NUMBER_OF_BANK_ACCOUNTS, "1");
                        ImportExportExtensions.Add(e.Results, ValidationCodes.WarningNumberOfBankAccountsAdjusted);
                        return false;
                    }
                }
                else if (bank3.IsError)
                {
                    ClearBankDetails(3);
                    ImportExportExtensions.AddRange(e.Results, bank3.GetCodes(numberOfAccounts.GetValueOrDefault() < 3));
                    if (!numberOfAccounts.HasValue || numberOfAccounts.GetValueOrDefault() > 2)
                    {
                        if (e.Rule.PropertyName == PROPERTY_NUMBER_OF_BANK_ACCOUNTS)
                        {
                            value = "2";
                        }
                        SetRecordValue(PROPERTY_NUMBER_OF_BANK_ACCOUNTS, "2");
                        ImportExportExtensions.Add(e.Results, ValidationCodes.WarningNumberOfBankAccountsAdjusted);
                        return false;
                    }
                }
                else
                {
                    ImportExportExtensions.AddRange(e.Results, bank1.GetCodes(numberOfAccounts.GetValueOrDefault() < 1));
                    ImportExportExtensions.AddRange(e.Results, bank2.GetCodes(numberOfAccounts.GetValueOrDefault() < 2));
                    ImportExportExtensions.AddRange(e.Results, bank3.GetCodes(numberOfAccounts.GetValueOrDefault() < 3));
                    if (numberOfAccounts.GetValueOrDefault() != 3)
                    {
                        if (e.Rule.PropertyName == PROPERTY_NUMBER_OF_BANK_ACCOUNTS)
                        {
                            value = "3";
                        }
                        SetRecordValue(PROPERTY_NUMBER_OF_BANK_ACCOUNTS, "3");
                        e.Result.Code = ValidationCodes.WarningNumberOfBankAccountsAdjusted;
                        return false;
                    }
                }

                return !e.Results.Any(x => x.Code != ValidationCodes.None);
            }
            finally
            {
                // When more than one result is present, entries without a code are dropped, so
                // only real messages remain after AddRange added to the list.
                if (e.Results.Count > 1)
                {
                    ImportExportExtensions.RemoveItems(e.Results, x => x.Code == ValidationCodes.None);
                }
            }
        }

        /// <summary>
        /// The text is uppercased before the pattern check, so the stored value is uppercase. Text
        /// with other characters is blanked with an error, and over 18 characters it is cut with a
        /// warning.
        /// </summary>
        private bool ValidateBankAccountStatemetText(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                value = value.ToUpper();
                if (!Regex.IsMatch(value, RegExStatementText))
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ErrorInvalidStatementText;
                    return false;
                }

                if (value.Length > STATEMENT_TEXT_MAX_LENGTH)
                {
                    value = value.Remove(STATEMENT_TEXT_MAX_LENGTH);
                    e.Result.Code = ValidationCodes.WarningStatementTextTruncated;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Applies when the count is 1 to 3. The BSB is cut to seven characters and must then match
        /// RegExBSB; failing that, the payment method falls back to the default. Example:
        /// "123-4567" becomes "123-456" and passes. With no valid count, any value is cleared.
        /// </summary>
        private bool ValidateBankNumber(ref string value, ImportRuleArgs e)
        {
            if (IsValidNumberOfBankAccounts(1))
            {
                if (value.Length > 7)
                {
                    value = value.Remove(7);
                }

                if (!IsValidBSB(value))
                {
                    value = "";
                    SetDefaultPaymentMethod();
                    e.Result.Code = ValidationCodes.ErrorInvalidBank;
                    return false;
                }
            }
            else if (!string.IsNullOrEmpty(value))
            {
                value = "";
            }
            return true;
        }

        /// <summary>
        /// Applies when the count is 1 to 3. The number must have nine or more digits; more than
        /// nine are cut to nine with a length error. Non-digits, fewer than nine digits or a blank
        /// value switch the payment method to the default, which clears all bank fields.
        /// </summary>
        private bool ValidateBankAccount1Number(ref string value, ImportRuleArgs e)
        {
            if (IsValidNumberOfBankAccounts(1))
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (Regex.IsMatch(value, RegExNineOrMoreDigits))
                    {
                        if (value.Length > AccountNumberMaxLength)
                        {
                            value = value.Remove(AccountNumberMaxLength);
                            e.Result.Code = ValidationCodes.ErrorInvalidBankAccountNumberLength;
                            return false;
                        }
                    }
                    else
                    {
                        value = "";
                        SetDefaultPaymentMethod();
                        e.Result.Code = ValidationCodes.ErrorInvalidBankAccountNumber;
                        return false;
                    }
                }
                else
                {
                    SetDefaultPaymentMethod();
                    e.Result.Code = ValidationCodes.ErrorInvalidBank;
                    return false;
                }
            }
            else if (!string.IsNullOrEmpty(value))
            {
                value = "";
            }
            return true;
        }

        /// <summary>
        /// A name is required only when the record has a slot 1 account number, and may not exceed
        /// 32 characters; without a number the name is cleared.
        /// </summary>
        private bool ValidateBankAccount1Name(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(GetRecordValue(PROPERTY_ACCT_NUMBER, "")))
            {
                if (string.IsNullOrEmpty(value) || value.Length > AccountNameMaxLength)
                {
                    value = "";
                    SetDefaultPaymentMethod();
                    e.Result.Code = ValidationCodes.ErrorInvalidBankAccountName;
                    return false;
                }
            }
            else
            {
                value = "";
            }
            return true;
        }

        /// <summary>
        /// Reads the value type as it stands in the record. With "P" the value must fit "3.2" and
        /// be at most 100, e.g. "150" fails and resets the payment method; with "D" it must fit
        /// "13.2", or becomes "0" with an error; any other type clears the value.
        /// </summary>
        private bool ValidateBankAccount1Value(ref string value, ImportRuleArgs e)
        {
            string valueType = GetRecordValue(PROPERTY_BANK_VALUE_TYPE, "");
            if (valueType == "P")
            {
                if (!value.IsValidDecimal("3.2") || value.ToDecimal(decimal.Zero) > 100)
                {
                    value = "";
                    SetDefaultPaymentMethod();
                    e.Result.Code = ValidationCodes.ErrorInvalidBankValue;
                    return false;
                }
            }
            else if (valueType == "D")
            {
                if (!value.IsValidDecimal("13.2"))
                {
                    value = "0";
                    e.Result.Code = ValidationCodes.ErrorInvalidBankValue;
                    return false;
                }
            }
            else
            {
                value = "";
            }
            return true;
        }

        /// <summary>
        /// Applies when the count is 1 to 3. Blank becomes "P". Another invalid type becomes "P"
        /// when the record's bank value is between 0 and 100, and otherwise is blanked with the
        /// payment method reset.
        /// </summary>
        private bool ValidateBankAccount1ValueType(ref string value, ImportRuleArgs e)
        {
            if (IsValidNumberOfBankAccounts(1))
            {
                if (string.IsNullOrEmpty(value))
                {
                    value = "P";
                }
                else if (value != "P" && value != "D")
                {
                    decimal? bankValue = GetRecordValue(PROPERTY_BANK_VALUE, "").ToDecimal();
                    if (bankValue.HasValue && bankValue.Value >= 0 && bankValue.Value <= 100)
                    {
                        value = "P";
                    }
                    else
                    {
                        value = "";
                        SetDefaultPaymentMethod();
                        e.Result.Code = ValidationCodes.ErrorInvalidBankValue;
                        return false;
                    }
                }
            }
            else
            {
                value = "";
            }
            return true;
        }

        /// <summary>
        /// Applies when the count is 2 or 3. A blank BSB clears slots 2 and 3 with a count warning;
        /// an invalid BSB, after cutting to seven characters, clears both slots with an error.
        /// Below 2 the value is cleared.
        /// </summary>
        private bool ValidateBankNumber2(ref string value, ImportRuleArgs e)
        {
            if (IsValidNumberOfBankAccounts(2))
            {
                if (string.IsNullOrEmpty(value))
                {
                    _helper.ClearNonEmptyFields(FIELDS_BANK_DETAILS2);
                    _helper.ClearNonEmptyFields(FIELDS_BANK_DETAILS3);
                    e.Result.Code = ValidationCodes.WarningNumberOfBankAccountsAdjusted;
                    return false;
                }

                if (value.Length > 7)
                {
                    value = value.Remove(7);
                }

                if (!IsValidBSB(value))
                {
                    value = "";
                    _helper.ClearNonEmptyFields(FIELDS_BANK_DETAILS2);
                    _helper.ClearNonEmptyFields(FIELDS_BANK_DETAILS3);
                    e.Result.Code = ValidationCodes.ErrorInvalidBankNumber2;
                    return false;
                }
            }
            else
            {
                value = "";
            }
            return true;
        }

        /// <summary>
        /// Same checks as ValidateBankAccount1Number, but only when the count is 2 or 3; below that
        /// the value is cleared.
        /// </summary>
        private bool ValidateBankAccount2Number(ref string value, ImportRuleArgs e)
        {
            if (IsValidNumberOfBankAccounts(2))
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (Regex.IsMatch(value, RegExNineOrMoreDigits))
                    {
                        if (value.Length > AccountNumberMaxLength)
                        {
                            value = value.Remove(AccountNumberMaxLength);
                            e.Result.Code = ValidationCodes.ErrorInvalidBankAccountNumberLength;
                            return false;
                        }
                    }
                    else
                    {
                        value = "";
                        SetDefaultPaymentMethod();
                        e.Result.Code = ValidationCodes.ErrorInvalidBankAccountNumber;
                        return false;
                    }
                }
                else
                {
                    SetDefaultPaymentMethod();
                    e.Result.Code = ValidationCodes.ErrorInvalidBank;
                    return false;
                }
            }
            else
            {
                value = "";
            }
            return true;
        }

        /// <summary>
        /// A name is required only when slot 2 has an account number, and may not exceed 32
        /// characters.
        /// </summary>
        private bool ValidateBankAccount2Name(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(GetRecordValue(PROPERTY_ACCOUNT_NUMBER_2, "")))
            {
                if (string.IsNullOrEmpty(value) || value.Length > AccountNameMaxLength)
                {
                    value = "";
                    SetDefaultPaymentMethod();
                    e.Result.Code = ValidationCodes.ErrorInvalidBankAccountName;
                    return false;
                }
            }
            else
            {
                value = "";
            }
            return true;
        }

        /// <summary>
        /// When the count is 2 or 3, anything other than "P" or "D" becomes "P" without a code;
        /// below that the type is cleared.
        /// </summary>
        private bool ValidateBankAccount2ValueType(ref string value, ImportRuleArgs e)
        {
            if (IsValidNumberOfBankAccounts(2))
            {
                if (string.IsNullOrEmpty(value) || (value != "P" && value != "D"))
                {
                    value = "P";
                }
            }
            else
            {
                value = "";
            }
            return true;
        }

        /// <summary>
        /// Percentages are also checked across slots: when slot 1 is "P" too, the two values may
        /// not total more than 100. Example: 60 on slot 1 and 50 on slot 2 give 110, so the value
        /// is blanked and the payment method reset.
        /// </summary>
        private bool ValidateBankAccount2Value(ref string value, ImportRuleArgs e)
        {
            string valueType = GetRecordValue(PROPERTY_BANK_VALUE_TYPE_2, "");
            if (!string.IsNullOrEmpty(valueType))
            {
                if (valueType == "P")
                {
                    if (!value.IsValidDecimal("3.2"))
                    {
                        value = "";
                        SetDefaultPaymentMethod();
                        e.Result.Code = ValidationCodes.ErrorInvalidBankValue;
                        return false;
                    }

                    if (GetRecordValue(PROPERTY_BANK_VALUE_TYPE, "") == "P" &&
                        GetRecordValue(PROPERTY_BANK_VALUE, "").ToDecimal(decimal.Zero) + value.ToDecimal(decimal.Zero) > 100)
                    {
                        value = "";
                        SetDefaultPaymentMethod();
                        e.Result.Code = ValidationCodes.ErrorInvalidBankValue;
                        return false;
                    }
                }
                else if (valueType == "D" && !value.IsValidDecimal("13.2"))
                {
                    value = "0";
                    e.Result.Code = ValidationCodes.ErrorInvalidBankValue;
                    return false;
                }
            }
            else
            {
                value = "";
            }
            return true;
        }

        /// <summary>
        /// Only acts when the count is 3. A blank BSB clears slot 3 with a count warning; an
        /// invalid BSB clears slots 2 and 3 with an error.
        /// </summary>
        private bool ValidateBankNumber3(ref string value, ImportRuleArgs e)
        {
            if (IsValidNumberOfBankAccounts(3))
            {
                if (string.IsNullOrEmpty(value))
                {
                    _helper.ClearNonEmptyFields(FIELDS_BANK_DETAILS3);
                    e.Result.Code = ValidationCodes.WarningNumberOfBankAccountsAdjusted;
                    return false;
                }

                if (value.Length > 7)
                {
                    value = value.Remove(7);
                }

                if (!IsValidBSB(value))
                {
                    value = "";
                    _helper.ClearNonEmptyFields(FIELDS_BANK_DETAILS2);
                    _helper.ClearNonEmptyFields(FIELDS_BANK_DETAILS3);
                    e.Result.Code = ValidationCodes.ErrorInvalidBankNumber3;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same checks as the other account number rules, but only when the count is 3.
        /// </summary>
        private bool ValidateBankAccount3Number(ref string value, ImportRuleArgs e)
        {
            if (IsValidNumberOfBankAccounts(3))
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (Regex.IsMatch(value, RegExNineOrMoreDigits))
                    {
                        if (value.Length > AccountNumberMaxLength)
                        {
                            value = value.Remove(AccountNumberMaxLength);
                            e.Result.Code = ValidationCodes.ErrorInvalidBankAccountNumberLength;
                            return false;
                        }
                    }
                    else
                    {
                        value = "";
                        SetDefaultPaymentMethod();
                        e.Result.Code = ValidationCodes.ErrorInvalidBankAccountNumber;
                        return false;
                    }
                }
                else
                {
                    SetDefaultPaymentMethod();
                    e.Result.Code = ValidationCodes.ErrorInvalidBank;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A name is required only when slot 3 has an account number, and may not exceed 32
        /// characters.
        /// </summary>
        private bool ValidateBankAccount3Name(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(GetRecordValue(PROPERTY_ACCOUNT_NUMBER_3, "")))
            {
                if (string.IsNullOrEmpty(value) || value.Length > AccountNameMaxLength)
                {
                    value = "";
                    SetDefaultPaymentMethod();
                    e.Result.Code = ValidationCodes.ErrorInvalidBankAccountName;
                    return false;
                }
            }
            else
            {
                value = "";
            }
            return true;
        }

        /// <summary>
        /// One method serves five New Zealand properties, picked by the rule's property name. An
        /// account number that does not match the NZ pattern is blanked along with the account
        /// name, names over 32 characters are blanked, and particulars, codes and references over
        /// 12 characters are cut with a warning. Values that pass are uppercased.
        /// </summary>
        private bool ValidateEmployeePaymentDetailsNZ(ref string value, ImportRuleArgs e)
        {
            if (CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.NewZealand)
            {
                switch (e.Rule.PropertyName)
                {
                    case PROPERTY_ACCT_NUMBER:
                        if (!string.IsNullOrEmpty(value) && !Regex.IsMatch(value, RegExNZBankAccountNumber))
                        {
                            value = "";
                            SetRecordValue(PROPERTY_ACCT_NAME, "");
                            e.Result.Code = ValidationCodes.ErrorInvalidBankAccountNumberNZ;
                            return false;
                        }
                        value = value.ToUpper();
                        break;
                    case PROPERTY_ACCT_NAME:
                        if (!string.IsNullOrEmpty(value) && value.Length > AccountNameMaxLength)
                        {
                            value = "";
                            e.Result.Code = ValidationCodes.ErrorInvalidBankAccountNameNZ;
                            return false;
                        }
                        value = value.ToUpper();
                        break;
                    case PROPERTY_PARTICULARS:
                        if (!string.IsNullOrEmpty(value) && value.Length > NZ_PARTICULARS_MAX_LENGTH)
                        {
                            value = value.Remove(NZ_PARTICULARS_MAX_LENGTH);
                            e.Result.Code = ValidationCodes.WarningParticularsTruncated;
                            return false;
                        }
                        value = value.ToUpper();
                        break;
                    case PROPERTY_CODES:
                        if (!string.IsNullOrEmpty(value) && value.Length > NZ_CODES_MAX_LENGTH)
                        {
                            value = value.Remove(NZ_CODES_MAX_LENGTH);
                            e.Result.Code = ValidationCodes.WarningCodesTruncated;
                            return false;
                        }
                        value = value.ToUpper();
                        break;
                    case PROPERTY_REFERENCES:
                        if (!string.IsNullOrEmpty(value) && value.Length > NZ_REFERENCES_MAX_LENGTH)
                        {
                            value = value.Remove(NZ_REFERENCES_MAX_LENGTH);
                            e.Result.Code = ValidationCodes.WarningReferencesTruncated;
                            return false;
                        }
                        value = value.ToUpper();
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Reading this loads the payroll settings on first use for the record.
        /// </summary>
        private bool HasPayrollSettings
        {
            get { return PayrollSettings != null; }
        }

        /// <summary>
        /// Loaded at most once per record; the flag, not the value, marks the load, so missing
        /// settings are not queried again.
        /// </summary>
        private IPayrollSettings PayrollSettings
        {
            get
            {
                if (!_isPayrollSettingsLoaded)
                {
                    var service = CompanyFile.Application.CreateService<IPayrollSettingsService>(CompanyFile);
                    _payrollSettings = service.GetPayrollSettings();
                    _isPayrollSettingsLoaded = true;
                }

                return _payrollSettings;
            }
        }

        /// <summary>
        /// Asks the tax table service once per record whether tax table data is loaded; the answer
        /// is cached until OnAfterFetchRecord clears it.
        /// </summary>
        private bool TaxTableLoaded
        {
            get
            {
                if (_taxTableLoaded == null)
                {
                    var service = CompanyFile.Application.CreateService<ITaxTableService>(CompanyFile);
                    _taxTableLoaded = service.IsTaxTableDataLoaded();
                }
                return _taxTableLoaded.Value;
            }
        }

        private bool IsValidBSB(string value)
        {
            return Regex.IsMatch(value, RegExBSB);
        }

        /// <summary>
        /// Checks the BSB, account number and name of one slot straight from the record. Value and
        /// value type are marked not applicable because their own rules handle them.
        /// </summary>
        private BankDetailsValidation ValidateBankDetails(int bankNumber)
        {
            return new BankDetailsValidation
                       {
                           BSB = ValidateBSB(bankNumber),
                           AccountNumber = ValidateBankAccountNumber(bankNumber),
                           AccountName = ValidateBankAccountName(bankNumber),
                           BankValue = FieldValidationResult.NA(),
                           BankValueType = FieldValidationResult.NA()
                       };
        }

        /// <summary>
        /// 0 clears all three slots; any number other than 0 to 3 throws ArgumentException.
        /// </summary>
        private void ClearBankDetails(int bankNumber)
        {
            switch (bankNumber)
            {
                case 1:
                    _helper.ClearNonEmptyFields(FIELDS_BANK_DETAILS1);
                    break;
                case 2:
                    _helper.ClearNonEmptyFields(FIELDS_BANK_DETAILS2);
                    break;
                case 3:
                    _helper.ClearNonEmptyFields(FIELDS_BANK_DETAILS3);
                    break;
                case 0:
                    _helper.ClearNonEmptyFields(FIELDS_BANK_DETAILS1);
                    _helper.ClearNonEmptyFields(FIELDS_BANK_DETAILS2);
                    _helper.ClearNonEmptyFields(FIELDS_BANK_DETAILS3);
                    break;

                default:
                    throw new ArgumentException("bankNumber");
            }
        }

        /// <summary>
        /// Uses a looser pattern than RegExBSB: six digits, or three digits, a hyphen and three or
        /// more digits. Over seven characters, slot 1 is cleared with an error, while slots 2 and 3
        /// are cut to seven with a warning; e.g. "123-4567" on slot 2 becomes "123-456". Blank
        /// gives an error with Blank status and no code.
        /// </summary>
        private FieldValidationResult ValidateBSB(int bankNumber)
        {
            string propBankNumber;
            switch (bankNumber)
            {
                case 3:
                    propBankNumber = PROPERTY_BANK_NUMBER_3;
                    break;
                case 2:
                    propBankNumber = PROPERTY_BANK_NUMBER_2;
                    break;
                case 1:
                    propBankNumber = PROPERTY_BANK_NUMBER;
                    break;
                default:
                    propBankNumber = "";
                    break;
            }

            if (propBankNumber == "")
            {
                throw new ArgumentException("bankNumber");
            }
            
            ValidationCodes code;
            switch (bankNumber)
            {
                case 3:
                    code = ValidationCodes.ErrorInvalidBankNumber3;
                    break;
                case 2:
                    code = ValidationCodes.ErrorInvalidBankNumber2;
                    break;
                case 1:
                    code = ValidationCodes.ErrorInvalidBank;
                    break;
                default:
                    code = ValidationCodes.ParameterCannotBeNull;
                    break;
            }
           
            var value = GetRecordValue(propBankNumber, "");
            if (!string.IsNullOrEmpty(value))
            {
                if (!Regex.IsMatch(value, "^[0-9]{6}$|^[0-9]{3}-[0-9]{3,}$"))
                {
                    SetRecordValue(propBankNumber, "");
                    return FieldValidationResult.Error(FieldValidationStatus.Invalid, code);
                }

                if (value.Length > 7)
                {
                    if (bankNumber == 1)
                    {
                        SetRecordValue(propBankNumber, "");
                        return FieldValidationResult.Error(FieldValidationStatus.Invalid, ValidationCodes.ErrorInvalidEmployeeBankDetails1);
                    }

                    SetRecordValue(propBankNumber, value.Remove(7));
                    return FieldValidationResult.Warning(FieldValidationStatus.Invalid, code);
                }
            }
            else
            {
                return FieldValidationResult.Error(FieldValidationStatus.Blank, ValidationCodes.None);
            }

            return FieldValidationResult.Ok();
        }

        /// <summary>
        /// Digits only. Over nine digits the field is cut to nine but still returns an error. A
        /// blank number returns an error with Blank status and a slot-specific missing code, which
        /// GetCodes can drop for slots beyond the declared count.
        /// </summary>
        private FieldValidationResult ValidateBankAccountNumber(int bankNumber)
        {
            string propBankNumber;
            switch (bankNumber)
            {
                case 3:
                    propBankNumber = PROPERTY_ACCOUNT_NUMBER_3;
                    break;
                case 2:
                    propBankNumber = PROPERTY_ACCOUNT_NUMBER_2;
                    break;
                case 1:
                    propBankNumber = PROPERTY_ACCT_NUMBER;
                    break;
                default:
                    propBankNumber = "";
                    break;
            }

            if (propBankNumber == "")
            {
                throw new ArgumentException("bankNumber");
            }

            var value = GetRecordValue(propBankNumber, "");
            if (!string.IsNullOrEmpty(value))
            {
                if (!Regex.IsMatch(value, RegExOneOrMoreDigits))
                {
                    SetRecordValue(propBankNumber, "");
                    return FieldValidationResult.Error(FieldValidationStatus.Invalid, ValidationCodes.ErrorInvalidBankAccountNumber);
                }

                if (value.Length > AccountNumberMaxLength)
                {
                    SetRecordValue(propBankNumber, value.Remove(AccountNumberMaxLength));
                    return FieldValidationResult.Error(FieldValidationStatus.Invalid, ValidationCodes.ErrorInvalidBankAccountNumberLength);
                }
            }
            else
            {
                ValidationCodes code;
                switch (bankNumber)
                {
                    case 3:
                        code = ValidationCodes.ErrorBankAccountMissing3;
                        break;
                    case 2:
                        code = ValidationCodes.ErrorBankAccountMissing2;
                        break;
                    case 1:
                        code = ValidationCodes.ErrorInvalidBank;
                        break;
                    default:
                        code = ValidationCodes.ParameterCannotBeNull;
                        break;
                }
                return FieldValidationResult.Error(FieldValidationStatus.Blank, code);
            }
            return FieldValidationResult.Ok();
        }

        /// <summary>
        /// A name over 32 characters is cleared with an error. A blank name is an error with Blank
        /// status and no code, so it fails the slot without a message.
        /// </summary>
        private FieldValidationResult ValidateBankAccountName(int bankNumber)
        {
            string propBankNumber;
            switch (bankNumber)
            {
                case 3:
                    propBankNumber = PROPERTY_ACCOUNT_NANE_3;
                    break;
                case 2:
                    propBankNumber = PROPERTY_ACCOUNT_NANE_2;
                    break;
                case 1:
                    propBankNumber = PROPERTY_ACCT_NAME;
                    break;
                default:
                    propBankNumber = "";
                    break;
            }

            if (propBankNumber == "")
            {
                throw new ArgumentException("bankNumber");
            }

            var value = GetRecordValue(propBankNumber, "");
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length > AccountNameMaxLength)
                {
                    SetRecordValue(propBankNumber, "");
                    return FieldValidationResult.Error(FieldValidationStatus.Invalid, ValidationCodes.ErrorInvalidBankAccountName);
                }
            }
            else
            {
                return FieldValidationResult.Error(FieldValidationStatus.Blank, ValidationCodes.None);
            }
            
            return FieldValidationResult.Ok();
        }

        /// <summary>
        /// True only when the declared count parses and lies between minValue and 3; a blank or
        /// unreadable count fails every slot test.
        /// </summary>
        private bool IsValidNumberOfBankAccounts(int minValue)
        {
            var v = GetRecordValue(PROPERTY_NUMBER_OF_BANK_ACCOUNTS, "").ToInteger();
            return v.HasValue && v.Value >= minValue && v.Value <= MaxBankNumber;
        }

        /// <summary>
        /// Sets the payment method to the Cheque import string and clears every bank field; the
        /// bank rules call this when slot data cannot be used.
        /// </summary>
        private string SetDefaultPaymentMethod()
        {
            var value = PayMethod.Cheque.ToImportString();
            SetRecordValue(PROPERTY_PAYMENT_METHOD, value);
            _helper.ClearNonEmptyFields(FIELDS_ALL_BANK_DETAILS);
            return value;
        }

        /// <summary>
        /// Looks each description up once and keeps the result, null included, in _taxTableCache
        /// for later records.
        /// </summary>
        private ITaxTable GetTaxTableByDescription(string desc)
        {
            if (!_taxTableCache.ContainsKey(desc))
            {
                var taxTableService = CompanyFile.Application.CreateService<ITaxTableService>(CompanyFile);

                _taxTableCache.Add(desc, taxTableService.GetTaxTableByDescription(desc));
            }

            return _taxTableCache[desc];
        }
    }
}
