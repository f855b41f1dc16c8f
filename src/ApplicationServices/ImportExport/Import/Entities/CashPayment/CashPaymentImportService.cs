/*
 * Validates cash payment rows from an import file, each made of one header line and its detail
 * lines, and turns them into cash payment events through the generic ImportService base. The
 * constructor sets the accepted duplicate and identification modes, and AddImportRules binds one
 * rule method to each column. Each rule receives the cell by ref, may rewrite it (often to an
 * internal Id or a normalised amount) and records an outcome on e.Result or e.Results. Many
 * header-line rules also read and rewrite the detail lines, so totals, category, delivery status
 * and cheque number are settled once for the whole transaction. Per-record flags are cleared in
 * OnAfterFetchRecord, while the job, currency and category lookup caches last as long as the
 * service instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Text;
using System.Text.RegularExpressions;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.ApplicationServices.Taxation;
using VALNEVIK.Huxley.ApplicationServices.XMLData;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Framework.DynamicQuery;
using VALNEVIK.Huxley.PresentationDomain.MappingManager;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.ARLive.Account;
using VALNEVIK.Huxley.ValidationFramework;
using ValidationCodes = VALNEVIK.Huxley.API.ValidationCodes;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    [RegisterProfiledType(typeof (ICashPaymentImportService), ProductCode.Essentials2015, ComplianceRegion.All)]
    public partial class CashPaymentImportService :
        ImportService<ICashPaymentEvent, ICashPaymentService>, ICashPaymentImportService
    {
        #region Private constants          
        /// <summary>
        /// Property names serve two purposes: AddImportRules uses them to attach rules, and
        /// GetRecordValue, SetRecordValue and the detail-record helpers use them to read and write
        /// cells. Renaming one changes which import column a rule sees and which cells the
        /// cross-line rules rewrite.
        /// </summary>
        private const string PROPERTY_CHEQUE_ACCOUNT = "AccountId";
        private const string PROPERTY_CHEQUE_NUMBER = "EventId";
        private const string PROPERTY_DATE = "DateOccurred";
        private const string PROPERTY_INCLUSIVE = "Inclusive";
        private const string PROPERTY_LAST_NAME = "LastName";
        private const string PROPERTY_FIRST_NAME = "FirstName";
        private const string PROPERTY_ADDRESS1 = "Address1";
        private const string PROPERTY_ADDRESS2 = "Address2";
        private const string PROPERTY_ADDRESS3 = "Address3";
        private const string PROPERTY_ADDRESS4 = "Address4";
        private const string PROPERTY_ADDRESS = "Address";
        private const string PROPERTY_MEMO = "Memo";
        private const string PROPERTY_ALLOCATION_ACCT = "AllocationAccountId";
        private const string PROPERTY_AMOUNT = "Amount";
        private const string PROPERTY_AMOUNT_INCTAX = "IncTaxAmount";
        private const string PROPERTY_JOBID = "JobId";
        private const string PROPERTY_TAXCODE_ID = "TaxCodeId";
        private const string PROPERTY_NON_GST_AMOUNT = "NonGSTAmount";
        private const string PROPERTY_TAX_AMOUNT = "EffectiveTaxAmount";
        private const string PROPERTY_IMP_DUTY_AMOUNT = "ImportDutyAmount";
        private const string PROPERTY_DESC = "Description";
        private const string PROPERTY_CHEQUE_PRINT = "ChequeAlreadyPrinted";
        private const string PROPERTY_TEXT01 = "Text01";
        private const string PROPERTY_TEXT02 = "Text02";
        private const string PROPERTY_TEXT03 = "Text03";
        private const string PROPERTY_CATEGORY = "CategoryId";
        private const string PROPERTY_CARD_ID = "CardId";
        private const string PROPERTY_RECORD_ID = "RecordId";
        private const string PROPERTY_REMIT_STATUS = "DeliveryIntention";
        /// <summary>
        /// Written into the header cheque number cell when the imported value is empty or longer
        /// than 13 characters, and then copied to every detail line of that record.
        /// </summary>
        private const string DEFAULT_CHEQUE_NUMBER = "1";
        /// <summary>
        /// Keys are attribute labels equal to the values of PROPERTY_AMOUNT_INCTAX,
        /// PROPERTY_NON_GST_AMOUNT and PROPERTY_IMP_DUTY_AMOUNT. GetPropetyRestrictionToVersion
        /// returns the listed file versions for these labels and asks the base class for every
        /// other label.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, IEnumerable<ImportFileVersion>> PropetyRestrictToVersion =
            new Dictionary<string, IEnumerable<ImportFileVersion>>
            {
                {
                    "IncTaxAmount",
                    new[] { ImportFileVersion.PremierVersion1 }
                },
                {
                    "NonGSTAmount",
                    new[] { ImportFileVersion.PremierVersion1 }
                },
                {
                    "ImportDutyAmount",
                    new[] { ImportFileVersion.PremierVersion1 }
                }
            };
        /// <summary>
        /// Takes the line number from a rule's property name, so "Address3" yields 3. "Address" has
        /// no digit, so it does not match and ImportAddressValidation passes it through unchanged.
        /// </summary>
        private static readonly Regex REGEX_ADDRESSLINE = new Regex("Address(?<line>[1-4])");
        /// <summary>
        /// Compared with upper-cased cell values in VerifyDeliveryStatus. When no line holds one of
        /// these codes, the record falls back to "P".
        /// </summary>
        private static readonly string[] VALID_DELIVERY_STATUSES = new[] { "P", "E", "A", "B" };
        #endregion
        /// <summary>
        /// This service validates and inserts new CashPayment records into the database.
        /// </summary>
        public CashPaymentImportService(ICompanyFile cf)
            : base(cf)
        {
            // A flag combination. Update and Ignore are the only duplicate-handling modes this
            // importer accepts.
            AcceptableMode = DuplicateCheckMode.Update | DuplicateCheckMode.Ignore;
            // Cards may be identified by name, by card reference id or by record id.
            // GetIdentifierPropertyValidator then requires the column that matches the chosen
            // mode.
            AcceptableIdentifyBy = IdentifyBy.LastNameAndFirstName | IdentifyBy.ReferenceId | IdentifyBy.RowId;
            // The validator is given this service and the IsForeignCurrencyTransaction callback.
            // Its currency code and exchange rate rules are registered in AddImportRules, and its
            // per-record state is cleared in OnAfterFetchRecord.
            this._multiCurrencyImportValidator =
                new MultiCurrencyTransactionImportValidator(this, this.IsForeignCurrencyTransaction);
        }

        protected override void InsertItem(ICashPaymentEvent entity,
            out IEnumerable<IValidationResult> validationResults,
            bool suppressChanges)
        {
            // Forwards to the four-argument overload and passes false as the final argument.
            InsertItem(entity, out validationResults, suppressChanges, false);
        }

        /// <summary>
        /// Builds an unsaved event from the current record's cheque account and cheque number. It
        /// returns that event only when IsDuplicateChequeExists finds a matching cheque, and null
        /// otherwise, so a non-null result means "duplicate". ImportChequeNumberValidation depends
        /// on exactly that meaning. The settings argument is not read.
        /// </summary>
        protected override ICashPaymentEvent GetItem(ImportSettings settings)
        {
            var cashPaymentEventService = CompanyFile.Application.CreateService<IIntCashPaymentEventService>(CompanyFile);
            var newItem = cashPaymentEventService.GetNewItem();
            var cashPaymentAccountIdentifier = GetRecordValue(CashPaymentImportService.PROPERTY_CHEQUE_ACCOUNT);
            // Numeric account identifiers go through GetFormattedAccountNumber before the cache
            // lookup, while alphanumeric identifiers are looked up as typed. The same split
            // appears in the account validation rules.
            if (!CashPaymentImportService.UseAlphaAccountidentifier(CompanyFile))
            {
                cashPaymentAccountIdentifier = AccountUtility.GetFormattedAccountNumber(cashPaymentAccountIdentifier);
            }
            var cashpaymentAccount =
                this.Cache.GetItemList<IAccount>().GetAccountByIdentifier(cashPaymentAccountIdentifier);
            // If no account matches, AccountId keeps whatever GetNewItem gave it, and the
            // duplicate check still runs with the cheque number alone.
            if (cashpaymentAccount != null)
            {
                newItem.AccountId = cashpaymentAccount.Id;
            }
            newItem.EventId = GetRecordValue(CashPaymentImportService.PROPERTY_CHEQUE_NUMBER);

            if (cashPaymentEventService.IsDuplicateChequeExists(newItem))
            {
                return newItem;
            }
            return null;
        }
        private IEnumerable<IValidationResult> GetIdentifierPropertyValidator(ImportSettings settings,
            IReadOnlyCollection<string> headers)
        {
            // Requires a mapped column for the chosen identification mode: last name, card id or
            // record id. Any other mode, AutoDetect included, adds no mapping requirement.
            switch (settings.IdentifyBy)
            {
                case IdentifyBy.LastNameAndFirstName:
                    return VerifyMandatoryField(headers, CashPaymentImportService.PROPERTY_LAST_NAME,
                        ImportExportAttributeName.LastName);

                case IdentifyBy.ReferenceId:
                    return VerifyMandatoryField(headers, CashPaymentImportService.PROPERTY_CARD_ID,
                        ImportExportAttributeName.IdentifyByReferenceId);

                case IdentifyBy.RowId:
                    return VerifyMandatoryField(headers, CashPaymentImportService.PROPERTY_RECORD_ID,
                        ImportExportAttributeName.IdentifyByRowId);

                default:
                    return Enumerable.Empty<IValidationResult>();
            }
        }

        protected override IEnumerable<Func<ImportSettings, IReadOnlyCollection<string>, IEnumerable<IValidationResult>>>
            GetMappingValidators()
        {
            // Keeps every mapping check from the base class and appends the identifier-column
            // check, so a mapping that lacks the identifying column is reported before any rows
            // are validated.
            return base.GetMappingValidators()
                .Concat(new Func<ImportSettings, IReadOnlyCollection<string>, IEnumerable<IValidationResult>>[]
                {
                    GetIdentifierPropertyValidator
                });
        }
        protected override IEntityFormatter<ICashPaymentEvent> GetFormatter()
        {
            return new CashPaymentFormatter(CompanyFile, Cache);
        }

        protected override IEnumerable<ValidationCodes> GetRejectItemCodes(ICashPaymentEvent entity)
        {
            // A duplicate cheque number is the one validation code this importer reports to the
            // base class as rejecting the whole item.
            return new[] { ValidationCodes.LinkDuplicateChequeNumberIdentifier };
        }

        protected override void OnAfterFetchRecord()
        {
            base.OnAfterFetchRecord();

            // These flags describe the record just finished. Clearing them makes
            // IsElectronicPaymentTransaction read the raw account identifier again until the next
            // record's account rule has run. _totalLineChequeNumber is not cleared here; the next
            // header line overwrites it.
            this._cardValidated = false;

            this._chequeAccountValidated = false;

            this._multiCurrencyImportValidator.Reset();
        }

        protected override ICashPaymentEvent SetEntity(ICashPaymentEvent entity)
        {
            // Entity population is left to CashPaymentFormatter, which receives the raw records,
            // the column mappings, and the duplicate and identification modes.
            return Formatter.SetEntity(entity, Records, Mappings, Mode, IdentifyBy);
        }

        protected override IEnumerable<ImportFileVersion> GetPropetyRestrictionToVersion(ImportExportAttribute attribute)
        {
            IEnumerable<ImportFileVersion> importFileVersions;
            // Labels missing from the static map fall back to the base class's version
            // restriction.
            if (!PropetyRestrictToVersion.TryGetValue(attribute.Label, out importFileVersions))
            {
                return base.GetPropetyRestrictionToVersion(attribute);
            }
            return importFileVersions;
        }
        protected override void AddImportRules()
        {
            // Each call binds a rule method to a property with a default severity. Several rules
            // override that severity by writing e.Result.Severity themselves. ValidationCardValid
            // is bound to all three card identifier columns, so whichever one the file maps is
            // checked.
            ImportValidationManager.AddImportRule(ValidationCardValid, Severity.Error,
                CashPaymentImportService.PROPERTY_LAST_NAME, true);
            ImportValidationManager.AddImportRule(ValidationCardValid, Severity.Error,
                CashPaymentImportService.PROPERTY_CARD_ID, true);
            ImportValidationManager.AddImportRule(ValidationCardValid, Severity.Error,
                CashPaymentImportService.PROPERTY_RECORD_ID, true);
            ImportValidationManager.AddImportRule(ImportChequeAccountValidation, Severity.Warning,
                CashPaymentImportService.PROPERTY_CHEQUE_ACCOUNT);
            ImportValidationManager.AddImportRule(ImportChequeNumberValidation, Severity.Error,
                CashPaymentImportService.PROPERTY_CHEQUE_NUMBER, true);
            // The date column carries two rules: Validate13PeriodDate reports as a warning, and
            // Validate13PeriodFinancialYearDate reports as an error.
            ImportValidationManager.AddImportRule(Validate13PeriodDate, Severity.Warning,
                CashPaymentImportService.PROPERTY_DATE);
            ImportValidationManager.AddImportRule(Validate13PeriodFinancialYearDate, Severity.Error,
                CashPaymentImportService.PROPERTY_DATE);
            ImportValidationManager.AddImportRule(ImportInclusiveValidation, Severity.Warning,
                CashPaymentImportService.PROPERTY_INCLUSIVE);
            // One method serves all four address lines. It finds out which line it is checking
            // from e.Rule.PropertyName using REGEX_ADDRESSLINE.
            ImportValidationManager.AddImportRule(ImportAddressValidation, Severity.Error,
                CashPaymentImportService.PROPERTY_ADDRESS1);
            ImportValidationManager.AddImportRule(ImportAddressValidation, Severity.Error,
                CashPaymentImportService.PROPERTY_ADDRESS2);
            ImportValidationManager.AddImportRule(ImportAddressValidation, Severity.Error,
                CashPaymentImportService.PROPERTY_ADDRESS3);
            ImportValidationManager.AddImportRule(ImportAddressValidation, Severity.Error,
                CashPaymentImportService.PROPERTY_ADDRESS4);
            ImportValidationManager.AddImportRule(ImportMemoValidation, Severity.Error,
                CashPaymentImportService.PROPERTY_MEMO);
            ImportValidationManager.AddImportRule(ImportAllocationAccountValidation, Severity.Warning,
                CashPaymentImportService.PROPERTY_ALLOCATION_ACCT);
            ImportValidationManager.AddImportRule(ImportAmountValidation, Severity.Warning,
                CashPaymentImportService.PROPERTY_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateJobId, Severity.Error,
                CashPaymentImportService.PROPERTY_JOBID);
            ImportValidationManager.AddImportRule(ValidateTaxCodeId, Severity.Warning,
                CashPaymentImportService.PROPERTY_TAXCODE_ID, true);
            ImportValidationManager.AddImportRule(ValidateTaxAmount, Severity.Warning,
                CashPaymentImportService.PROPERTY_TAX_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateNonGSTAmount, Severity.Warning,
                CashPaymentImportService.PROPERTY_NON_GST_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateImportDutyAmount, Severity.Warning,
                CashPaymentImportService.PROPERTY_IMP_DUTY_AMOUNT, true);

            // Currency code and exchange rate checks are delegated to the shared multi-currency
            // validator rather than defined as methods here.
            ImportValidationManager.AddImportRule(this._multiCurrencyImportValidator.VerifyCurrencyCode,
                Severity.Warning, CashPaymentImportService.PROPERTY_CURRENCY_CODE, true);
            ImportValidationManager.AddImportRule(this._multiCurrencyImportValidator.VerifyExchangeRate,
                Severity.Warning, CashPaymentImportService.PROPERTY_EXCHANGE_RATE);

            ImportValidationManager.AddImportRule(VerifyText1, Severity.Error,
                CashPaymentImportService.PROPERTY_TEXT01);
            ImportValidationManager.AddImportRule(VerifyText2, Severity.Error,
                CashPaymentImportService.PROPERTY_TEXT02);
            ImportValidationManager.AddImportRule(VerifyText3, Severity.Error,
                CashPaymentImportService.PROPERTY_TEXT03);

            // Description has no method of its own. It uses the common maximum-length rule and
            // reports with the memo-too-long code.
            ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Error,
                CashPaymentImportService.PROPERTY_DESC, ValidationCodes.SourceTransactionMemoTooBig);
            ImportValidationManager.AddImportRule(VerifyValidCategory, Severity.Error,
                CashPaymentImportService.PROPERTY_CATEGORY, true);

            // Delivery status is resolved once on the header line and then pushed to every line of
            // the record.
            ImportValidationManager.AddImportRule(VerifyDeliveryStatus, Severity.Error,
                CashPaymentImportService.PROPERTY_REMIT_STATUS);
        }

        #region Validation Methods
        /// <summary>
        /// An empty date is replaced with today's date and passes. A non-empty date fails, and is
        /// blanked, if it cannot be parsed, falls before the company's conversion date, or falls
        /// before the locked-period date. The checks run in that order.
        /// </summary>
        private bool Validate13PeriodDate(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                var dateValue = value;
                // In a 13-period company, leading '*' characters are removed only from the copy
                // that is parsed. A date that passes validation is written back exactly as
                // imported, asterisks included.
                if (CompanyFile.AccountingProperties.NumberPeriods == 13)
                {
                    dateValue = dateValue.TrimStart(new[] {'*'});
                }
                DateTime date;
                if (!DateTime.TryParse(dateValue, out date))
                {
                    value = "";
                    e.Result.Code = ValidationCodes.InvalidDate;
                    return false;
                }
                if (date < CompanyFile.AccountingProperties.ConvertDate)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.LinkDatePreConversionDate;
                    return false;
                }
                var transactionDate = date;
                if (transactionDate < CompanyFile.LockPeriodDate(CompanyPreferences))
                {
                    value = "";
                    e.Result.Code = ValidationCodes.TransactionDateLocked;
                    return false;
                }
            }
            else
            {
                // The value is produced by DateTime.ToString(), so it uses the current culture's
                // general date format.
                value = DateUtility.TodayForServices().ToString();
            }
            return true;
        }

        /// <summary>
        /// Any non-empty value, whatever its text, becomes "X". An empty value stays empty. The
        /// rule never fails.
        /// </summary>
        private bool ImportInclusiveValidation(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                value = "X";
            }
            return true;
        }

        private bool ImportAddressValidation(ref string value, ImportRuleArgs e)
        {
            var match = CashPaymentImportService.REGEX_ADDRESSLINE.Match(e.Rule.PropertyName);
            if (match.Success)
            {
                var line = int.Parse(match.Groups["line"].Value);
                // The limit comes from the rule's "Length" parameter, which defaults to 255.
                var maxLength = e.Rule.Parameters.GetFirstValueByName<int>("Length", 255);
                var longAddressLine = GetAddressLine(line);
                if (longAddressLine.Length > maxLength)
                {
                    value = value.RemoveFromEnd(longAddressLine.Length - maxLength);
                    e.Result.Code = ValidationCodes.LinkCheckPaymentToAddressTooBig;
                    return false;
                }
            }
            return true;
        }

        private bool ImportMemoValidation(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // Oversized memos are truncated rather than blanked. With the 255 default, a
                // 300-character memo keeps its first 255 characters and reports that the memo is
                // too long.
                var maxLength = e.Rule.Parameters.GetFirstValueByName<int>("Length", 255);
                if (value.Length > maxLength)
                {
                    value = value.Remove(maxLength);
                    e.Result.Code = ValidationCodes.SourceTransactionMemoTooBig;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The header line must not carry an allocation account; a value there is cleared silently.
        /// Each detail line must name one that exists, is not a header account and is not a
        /// foreign-currency account. On success the cell is replaced by the account's Id.
        /// </summary>
        private bool ImportAllocationAccountValidation(ref string value, ImportRuleArgs e)
        {
            var identifier = value;
            if (string.IsNullOrEmpty(identifier))
            {
                // A missing account fails only on detail lines. An empty header cell passes.
                if (!e.IsHeader)
                {
                    e.Result.Code = ValidationCodes.ImportItemAccountMissing;
                    return false;
                }
            }
            else if (e.IsHeader)
            {
                value = "";
            }
            else
            {
                if (!CashPaymentImportService.UseAlphaAccountidentifier(e.CompanyFile))
                {
                    identifier = AccountUtility.GetFormattedAccountNumber(identifier);
                }
                var account = this.Cache.GetItemList<IAccount>().GetAccountByIdentifier(identifier);
                if (account == null || account.IsHeader)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ImportAccountInvalid;
                    return false;
                }
                if (account.ForeignCurrencyId.HasValue)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.LinkForeignCurrencyAccount;
                    return false;
                }
                value = account.Id.ToString();
            }
            return true;
        }

        private bool VerifyText1(ref string value, ImportRuleArgs e)
        {
            // The first text column means different things by region. New Zealand treats it as
            // statement text (18 characters), the United Kingdom as particulars (12 characters),
            // and other regions accept it unchanged.
            switch (CompanyFile.ProductProfile.ComplianceRegion)
            {
                case ComplianceRegion.NewZealand:
                    {
                        return ValidateStatementText(ref value, e);
                    }
                case ComplianceRegion.UnitedKingdom:
                    {
                        return ValidateParticulars(ref value, e);
                    }
                default:
                    return true;
            }
        }

        /// <summary>
        /// Detail lines are always blanked. On the header line, text is kept only when the cheque
        /// account is the default electronic payments account. There, an empty value becomes
        /// "PAYMENT" and a value over 18 characters is cut to 18; both cases return false with an
        /// informational code.
        /// </summary>
        private bool ValidateStatementText(ref string value, ImportRuleArgs e)
        {
            if (!e.IsHeader)
            {
                value = "";
                return true;
            }
            const string statementText = "PAYMENT";
            const int maxLengthNZStatementText = 18;

            if (IsElectronicPaymentTransaction())
            {
                if (string.IsNullOrEmpty(value))
                {
                    value = statementText;
                    e.Result.Code = ValidationCodes.ElectronicPaymentTextAssigned;
                    return false;
                }
                if (value.Length > maxLengthNZStatementText)
                {
                    value = value.Remove(maxLengthNZStatementText);
                    e.Result.Code = ValidationCodes.ElectronicPaymentsTextTransferLimitExceeded;
                    return false;
                }
            }
            else
            {
                value = "";
            }
            return true;
        }

        private bool ValidateParticulars(ref string value, ImportRuleArgs e)
        {
            return ValidateNZText(ref value, e, 12, ValidationCodes.ACHParticularsCharacterLimitExceeded);
        }

        private bool VerifyText2(ref string value, ImportRuleArgs e)
        {
            return ValidateNZText(ref value, e, 12, ValidationCodes.ACHCodeCharacterLimitExceeded);
        }

        private bool VerifyText3(ref string value, ImportRuleArgs e)
        {
            return ValidateNZText(ref value, e, 12, ValidationCodes.ACHReferenceCharacterLimitExceeded);
        }

        /// <summary>
        /// An over-length value fails. It is cut to maxLength on the header line and blanked on
        /// detail lines; for example, a 15-character code on the header keeps its first 12
        /// characters. A value within the limit survives only on the header of an electronic
        /// payment transaction; everywhere else it is silently cleared.
        /// </summary>
        private bool ValidateNZText(ref string value, ImportRuleArgs e, int maxLength,
            ValidationCodes codeWhenTextTooLong)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length > maxLength)
                {
                    value = e.IsHeader ? value.Remove(maxLength) : "";
                    e.Result.Code = codeWhenTextTooLong;
                    return false;
                }
                if (!e.IsHeader || !IsElectronicPaymentTransaction())
                {
                    value = "";
                }
            }
            return true;
        }

        /// <summary>
        /// Runs only on the header line and decides the category for the whole record. It gathers
        /// the category cells of every line, resolves them, writes the first one that resolves to
        /// the header and all details, and reports every problem found along the way.
        /// </summary>
        private bool VerifyValidCategory(ref string value, ImportRuleArgs e)
        {
            if (!e.IsHeader)
            {
                return true;
            }

            // Each raw cell is paired with a status that starts as passed. Later steps replace a
            // pair with either a resolved Id or an empty value plus a failure code.
            var categories = GetAllRecordValues(CashPaymentImportService.PROPERTY_CATEGORY)
                .Select(c => new
                {
                    Category = c,
                    Code = ValidationCodes.PassedValidation
                })
                .ToList();
            // Counts distinct non-empty raw values before any lookup. For example, "A", "A", "B"
            // gives 2, which later triggers the more-than-one-category error even if "B" does not
            // resolve.
            var processedCategories = categories.Select(x => x.Category).Distinct().Count(x => !string.IsNullOrEmpty(x));
            // When category tracking is off, every category cell is cleared. The record fails only
            // if some line actually supplied a value.
            if (!CompanyPreferences.TrackCategories)
            {
                value = "";
                SetDetailRecordValues(CashPaymentImportService.PROPERTY_CATEGORY, "");
                if (categories.Any(x => !string.IsNullOrEmpty(x.Category)))
                {
                    //Required or not, we are not tracking on categories, so all category data would be ignored.
                    e.Result.Code = ValidationCodes.SourceTransactionIgnoredCategoryInfo;
                    e.Result.Severity = Severity.Error;
                    return false;
                }
                return true;
            }
            // Values over 15 characters are rejected without a lookup. Empty cells also end up as
            // "not found", because GetCategoryByIdentifier returns null for an empty identifier.
            for (var i = 0; i < categories.Count; i++)
            {
                if (categories[i].Category.Length > 15)
                {
                    categories[i] = new
                    {
                        Category = "",
                        Code = ValidationCodes.LinkCategoryLimitExceeded
                    };
                    continue;
                }
                var catById = GetCategoryByIdentifier(categories[i].Category);
                categories[i] = catById == null
                    ? new
                    {
                        Category = "",
                        Code = ValidationCodes.LinkCategoryNotFoundInFile
                    }
                    : new
                    {
                        Category = catById.Id.ToString(),
                        Code = ValidationCodes.PassedValidation
                    };
            }
            var firstValidCategory = categories.FirstOrDefault(x => x.Code == ValidationCodes.PassedValidation);
            if (firstValidCategory == null)
            {
                value = "";
                SetDetailRecordValues(CashPaymentImportService.PROPERTY_CATEGORY, "");
                // With no resolved category, the outcome depends on the preference. If categories
                // are required for banking, pay bills and sales, the rule fails with "not
                // assigned" as a warning; otherwise it fails with "not found" as an error.
                if (CompanyPreferences.RequireCategory == PreferencesUseCategoryTrackingAction.Banking_PayBills_Sales)
                {
                    //We require category and there are no valid categories.
                    e.Result.Code = ValidationCodes.LinkCategoryNotAssigned;
                    e.Result.Severity = Severity.Warning;
                    return false;
                }
                //No valid categories and we do not require.
                e.Result.Code = ValidationCodes.LinkCategoryNotFoundInFile;
                e.Result.Severity = Severity.Error;
                return false;
            }
            // The first resolved category, in line order, wins. Its Id is written to the header
            // and to every detail line, replacing any other category given on those lines.
            value = firstValidCategory.Category;
            SetDetailRecordValues(CashPaymentImportService.PROPERTY_CATEGORY, firstValidCategory.Category);
            // This sets the error on e.Result but does not return. The method continues adding the
            // per-line failure codes and returns false at the end, because e.Result.Code is no
            // longer the passed code.
            if (processedCategories > 1)
            {
                e.Result.Code = ValidationCodes.MoreThanOneValidCategoryDefined;
                e.Result.Severity = Severity.Error;
            }
            foreach (
                var code in
                    categories.Where(x => x.Code != ValidationCodes.PassedValidation)
                        .Select(x => x.Code)
                        .Distinct()
                )
            {
                // Each distinct failure code is added once, as an error, however many lines
                // produced it.
                e.Results.Add(new ValidationResult(code, Severity.Warning) { Severity = Severity.Error });
            }
            //We did at least one valid replacement
            if (e.Results.HasMoreThanOneItem())
            {
                // Leaves only the failure entries when there is more than one result, so a passed
                // entry is not listed beside real errors.
                e.Results.RemoveItems(x => x.Code == ValidationCodes.PassedValidation);
            }

            // The outcome depends only on e.Result.Code. Failure codes added to e.Results alone do
            // not make this return false.
            return e.Result.Code == ValidationCodes.PassedValidation;
        }

        /// <summary>
        /// On a detail line, an unparsable amount becomes "0" and passes. On the header line, the
        /// amount must parse and must equal the sum of all detail amounts, tax amounts, non-GST
        /// amounts and import duty amounts.
        /// </summary>
        private bool ImportAmountValidation(ref string value, ImportRuleArgs e)
        {
            // Whether the record is in a foreign currency is passed to ToAmount for every parse,
            // for both the header and the detail values.
            var isForeign = IsForeignCurrencyTransaction(e.RecordIndex);
            var amountValue = value.ToAmount(isForeign);
            if (!e.IsHeader)
            {
                value = amountValue != null ? amountValue.ToString() : "0";
                return true;
            }
            //Bug #306749 Validation - PASSED message (Bug Bash 07 - Page 28)
            if (amountValue == null)
            {
                e.Result.Code = ValidationCodes.ImportAmountInvalid;
                return false;
            }
            //Bug #399156- Import Cash Payments - Allows entire payment to be tax
            if (amountValue !=
                GetDetailRecordValues(CashPaymentImportService.PROPERTY_AMOUNT)
                    .Select(v => v.ToAmount(isForeign).GetValueOrDefault())
                    .Sum() +
                GetDetailRecordValues(CashPaymentImportService.PROPERTY_TAX_AMOUNT)
                    .Select(v => v.ToAmount(isForeign).GetValueOrDefault())
                    .Sum() +
                GetDetailRecordValues(CashPaymentImportService.PROPERTY_NON_GST_AMOUNT)
                    .Select(v => v.ToAmount(isForeign).GetValueOrDefault())
                    .Sum() +
                GetDetailRecordValues(CashPaymentImportService.PROPERTY_IMP_DUTY_AMOUNT)
                    .Select(v => v.ToAmount(isForeign).GetValueOrDefault())
                    .Sum()
                )
            {
                // For example, a header of 110 against detail amount 100 and tax 15 (a total of
                // 115) fails here. Detail cells that do not parse count as 0 in the sum.
                e.Result.Code = ValidationCodes.SourceTransactionAmountIsNotEqualsToDetailAmount;
                return false;
            }
            if (amountValue == 0)
            {
                // update all as this is a 0 amount file, so it will be processed as a detail only.
                // when processing the top line and we do an update operation, we would do a check for the transaction
                // if the top amount is 0 and the account does not have a detail then it will fail.
                // bug 209074; if the amounts are 0 then we need to update all values to ensure they are not required
                value = "0";
                SetRecordValue(CashPaymentImportService.PROPERTY_AMOUNT, "0");
                SetRecordValue(CashPaymentImportService.PROPERTY_TAX_AMOUNT, "0");
                SetRecordValue(CashPaymentImportService.PROPERTY_NON_GST_AMOUNT, "0");
                SetRecordValue(CashPaymentImportService.PROPERTY_IMP_DUTY_AMOUNT, "0");
                SetDetailRecordValues(CashPaymentImportService.PROPERTY_AMOUNT, "0");
                SetDetailRecordValues(CashPaymentImportService.PROPERTY_TAX_AMOUNT, "0");
                SetDetailRecordValues(CashPaymentImportService.PROPERTY_NON_GST_AMOUNT, "0");
                SetDetailRecordValues(CashPaymentImportService.PROPERTY_IMP_DUTY_AMOUNT, "0");
            }
            // For a zero total, this replaces the "0" written above with amountValue's own string
            // form.
            value = amountValue.ToString();
            return true;
        }

        /// <summary>
        /// Runs only on the header line. It picks the first cell, across the header and detail
        /// lines, whose upper-cased value is P, E, A or B, and writes that value to every line. For
        /// example, an empty header with a detail holding "e" gives "E" everywhere.
        /// </summary>
        private bool VerifyDeliveryStatus(ref string value, ImportRuleArgs e)
        {
            if (!e.IsHeader)
            {
                return true;
            }

            value =
                GetAllRecordValues(CashPaymentImportService.PROPERTY_REMIT_STATUS)
                    .Select(x => (x ?? "").ToUpper())
                    .FirstOrDefault(x => CashPaymentImportService.VALID_DELIVERY_STATUSES.Contains(x));
            // No valid status anywhere means every line is set to "P". The rule then returns false
            // with the "not specified" code, so the default is reported.
            if (string.IsNullOrEmpty(value))
            {
                value = "P";
                SetRecordValue(CashPaymentImportService.PROPERTY_REMIT_STATUS, "P");
                SetDetailRecordValues(CashPaymentImportService.PROPERTY_REMIT_STATUS, "P");
                e.Result.Code = ValidationCodes.LinkRemitanceStatusNotSpecified;
                return false;
            }
            SetRecordValue(CashPaymentImportService.PROPERTY_REMIT_STATUS, value);
            SetDetailRecordValues(CashPaymentImportService.PROPERTY_REMIT_STATUS, value);
            return true;
        }

        /// <summary>
        /// An empty job passes as empty. A value over 30 characters is rejected before any lookup.
        /// A known job is replaced by its Id; an unknown one is blanked and rejected.
        /// </summary>
        private bool ValidateJobId(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length > 30)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ImportJobFormatNotValid;
                    return false;
                }
                var job = GetJob(value);
                if (job == null)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ImportJobInvalid;
                    return false;
                }
                value = job.Id.ToString();
            }
            return true;
        }

        /// <summary>
        /// Runs on the header line and checks every detail line's tax code against that line's tax
        /// amounts. A recognised code is replaced by its Id in place.
        /// </summary>
        private bool ValidateTaxCodeId(ref string value, ImportRuleArgs e)
        {
            if (!e.IsHeader)
            {
                return true;
            }
            // A tax code on the header line itself is reported as extra.
            if (!string.IsNullOrEmpty(value))
            {
                e.Result.Code = ValidationCodes.SourceTaxCodeExtra;
                e.Result.Severity = Severity.Warning;
                return false;
            }

            var isForeign = IsForeignCurrencyTransaction(e.RecordIndex);
            // The four lists are read in parallel by detail position. The Count checks below treat
            // a missing amount for a position as zero.
            var taxCodes = GetDetailRecordValues(CashPaymentImportService.PROPERTY_TAXCODE_ID).ToList();
            var tax = GetDetailRecordValues(CashPaymentImportService.PROPERTY_TAX_AMOUNT).ToList();
            var nonGstTax = GetDetailRecordValues(CashPaymentImportService.PROPERTY_NON_GST_AMOUNT).ToList();
            var impDutTax =
                GetDetailRecordValues(CashPaymentImportService.PROPERTY_IMP_DUTY_AMOUNT).ToList();

            for (var i = 0; i < taxCodes.Count; i++)
            {
                if (!string.IsNullOrEmpty(taxCodes[i]))
                {
                    var taxValue = tax.Count > i && tax[i].ToAmount(isForeign).GetValueOrDefault() != 0;
                    var nonTaxValue = nonGstTax.Count > i && nonGstTax[i].ToAmount(isForeign).GetValueOrDefault() != 0;
                    var impDutValue = impDutTax.Count > i && impDutTax[i].ToAmount(isForeign).GetValueOrDefault() != 0;
                    var anyTaxValue = taxValue || nonTaxValue || impDutValue;
                    //The detail record invokes this function first and the no tax 's value is N-T. WEl need to skip if it had no tax.
                    if (anyTaxValue && taxCodes[i] == "N-T")
                    {
                        e.Result.Code = ValidationCodes.SourceTaxCodeInvalid;
                        e.Result.Severity = Severity.Warning;
                        return false;
                    }
                    // The lookup is by code only. A numeric Id in the cell is not tried, unlike
                    // GetTaxCode.
                    var taxCode = GetTaxCodeByCode(taxCodes[i]);
                    if (taxCode == null)
                    {
                        if (anyTaxValue)
                        {
                            // An unknown code on a line that has tax clears that line's three tax
                            // amounts and adds an error. The loop then moves on, so later lines
                            // are still checked.
                            SetDetailRecordValue(CashPaymentImportService.PROPERTY_TAX_AMOUNT, i, "");
                            SetDetailRecordValue(CashPaymentImportService.PROPERTY_NON_GST_AMOUNT, i, "");
                            SetDetailRecordValue(CashPaymentImportService.PROPERTY_IMP_DUTY_AMOUNT, i, "");
                            e.Results.Add(new ValidationResult(ValidationCodes.ImportTaxCodeInvalid, Severity.Warning)
                            {
                                Severity = Severity.Error
                            });
                        }
                        else
                        {
                            //We do not specify a tax value, so, the detail is fully nontax.
                            e.Result.Code = ValidationCodes.SourceTransactionAmountIsNotEqualsToDetailAmount;
                            e.Result.Severity = Severity.Warning;
                            return false;
                        }
                    }
                    else
                    {
                        // A code of the non-GST type is refused for a detail line here, even when
                        // the line has no tax amounts.
                        if (taxCode != null && taxCode.CodeType == TaxCodeType.NonGst)
                        {
                            e.Result.Code = ValidationCodes.LinkNonTaxableNonGstCannotBeNontaxable;
                            e.Result.Severity = Severity.Warning;
                            return false;
                        }

                        //We are done with updates, the tax code ID as finally defined to its code.
                        SetDetailRecordValue(CashPaymentImportService.PROPERTY_TAXCODE_ID, i, taxCode.Id.ToString());
                    }
                }
            }

            if (e.Results.Count > 1)
            {
                //We did at least one valid replacement
                e.Results.RemoveItems(x => x.Code == ValidationCodes.PassedValidation);
            }

            // As in VerifyValidCategory, only e.Result.Code decides the return value.
            return e.Result.Code == ValidationCodes.PassedValidation;
        }

        /// <summary>
        /// Applies only to premier-format files in New Zealand; everything else passes. Detail
        /// cells are normalised, with unparsable values becoming 0. The header must be zero and is
        /// blanked, and each detail's non-GST amount is then checked against that line's tax code
        /// type and the record's currency.
        /// </summary>
        private bool ValidateNonGSTAmount(ref string value, ImportRuleArgs e)
        {
            if (!IsPremierFileFormat || CompanyFile.ProductProfile.ComplianceRegion != ComplianceRegion.NewZealand)
            {
                return true;
            }
            var isForeign = IsForeignCurrencyTransaction(e.RecordIndex);
            var nonTaxAmount = value.ToAmount(isForeign).GetValueOrDefault();
            if (!e.IsHeader)
            {
                // The "G" format writes the parsed amount without grouping separators, so 12.50 is
                // written as "12.5".
                value = nonTaxAmount.ToString("G");
                return true;
            }
            //bug 540037 : Cash Payment Premier - at top level, we should not allow to input values and error
            if (nonTaxAmount != 0)
            {
                e.Result.Code = ValidationCodes.ImportTopLevelHasNonTaxValue;
                return false;
            }

            value = string.Empty;
            var taxCodeAmounts = GetDetailRecordValues(CashPaymentImportService.PROPERTY_NON_GST_AMOUNT).ToList();
            // The tax-code list is passed through ToList with the amount count so that it can be
            // indexed by the same position i as the amounts.
            var taxCodes = GetDetailRecordValues(CashPaymentImportService.PROPERTY_TAXCODE_ID).ToList().ToList(taxCodeAmounts.Count);
            for (var i = 0; i < taxCodeAmounts.Count; i++)
            {
                // An empty detail cell counts as 0. Any other value that does not parse fails the
                // header with "tax not valid".
                var amountValue = string.IsNullOrEmpty(taxCodeAmounts[i])
                    ? 0
                    : taxCodeAmounts[i].ToAmount(isForeign);
                if (!amountValue.HasValue)
                {
                    e.Result.Code = ValidationCodes.SourceTaxNotValid;
                    return false;
                }

                if (amountValue.Value != 0)
                {
                    var taxCode = GetTaxCode(taxCodes[i]);
                    if (taxCode != null)
                    {
                        // A non-GST amount cannot sit on a GST, taxable-capital or import-duty
                        // code. An unknown code is not checked here.
                        if (taxCode.CodeType == TaxCodeType.GST || taxCode.CodeType == TaxCodeType.TaxableCapital ||
                            taxCode.CodeType == TaxCodeType.ImportDuty)
                        {
                            e.Result.Code = ValidationCodes.SourceTaxCodeInvalid;
                            return false;
                        }
                    }
                }
                // In a foreign-currency record, any non-zero detail amount fails. This also blanks
                // the header value.
                if (isForeign && amountValue.Value != 0)
                {
                    value = "";
                    e.SetErrorCode(ValidationCodes.SourceTaxNotValid);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Chooses between the premier-format rules and the Huxley-format rules based on the import
        /// file's format.
        /// </summary>
        private bool ValidateTaxAmount(ref string value, ImportRuleArgs e)
        {
            if (!IsPremierFileFormat)
            {
                return ValidateTaxAmountHuxleyFormat(ref value, e);
            }
            return ValidateTaxAmountPremierFormat(ref value, e);
        }

        /// <summary>
        /// The premier-format check applies only in New Zealand. Details are normalised as in
        /// ValidateNonGSTAmount. The header must be zero and is blanked. A non-zero detail tax
        /// amount may not use an exempt or non-taxable code, and a foreign-currency record may not
        /// have any non-zero detail tax amount.
        /// </summary>
        private bool ValidateTaxAmountPremierFormat(ref string value, ImportRuleArgs e)
        {
            if (CompanyFile.ProductProfile.ComplianceRegion != ComplianceRegion.NewZealand)
            {
                return true;
            }

            var isForeign = IsForeignCurrencyTransaction(e.RecordIndex);
            var taxAmount = value.ToAmount(isForeign).GetValueOrDefault();
            if (!e.IsHeader)
            {
                value = taxAmount.ToString("G");
                return true;
            }

            //Bug 533939: Premier - cash payment - recognized top level tax amount different than 0
            if (taxAmount != 0)
            {
                e.Result.Code = ValidationCodes.ImportTaxAmountIsNotZero;
                return false;
            }

            value = "";
            var taxCodeAmounts =
                GetDetailRecordValues(CashPaymentImportService.PROPERTY_TAX_AMOUNT).ToList();
            var taxCodes =
                GetDetailRecordValues(CashPaymentImportService.PROPERTY_TAXCODE_ID).ToList().ToList(taxCodeAmounts.Count);
            
            for (var i = 0; i < taxCodeAmounts.Count; i++)
            {
                var amountValue = string.IsNullOrEmpty(taxCodeAmounts[i])
                    ? 0
                    : taxCodeAmounts[i].ToAmount(isForeign);
                if (!amountValue.HasValue)
                {
                    e.Result.Code = ValidationCodes.SourceTaxNotValid;
                    return false;
                }

                if (amountValue.Value != 0)
                {
                    var taxCode = GetTaxCode(taxCodes[i]);
                    if (taxCode != null)
                    {
                        if (taxCode.CodeType == TaxCodeType.Exempt || taxCode.CodeType == TaxCodeType.NonTaxable)
                        {
                            e.Result.Code = ValidationCodes.SourceTransactionTaxCodeTypeInvalid;
                            return false;
                        }
                    }
                }
                if (isForeign && amountValue.Value != 0)
                {
                    value = "";
                    e.SetErrorCode(ValidationCodes.SourceTaxNotValid);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// An empty cell counts as 0 on both kinds of line. On the header any non-zero amount
        /// fails. On a detail line an unparsable value fails. In a foreign-currency record any
        /// non-zero amount fails and is blanked.
        /// </summary>
        private bool ValidateTaxAmountHuxleyFormat(ref string value, ImportRuleArgs e)
        {
            var isForeign = IsForeignCurrencyTransaction(e.RecordIndex);
            var taxAmount = string.IsNullOrEmpty(value) ? 0 : value.ToAmount(isForeign);
            if (e.IsHeader)
            {
                //Bug 533939: Premier - cash payment - recognized top level tax amount different than 0
                if (taxAmount.HasValue && taxAmount.Value != 0)
                {
                    e.Result.Code = ValidationCodes.ImportTaxAmountIsNotZero;
                    return false;
                }
            }
            else if (!taxAmount.HasValue)
            {
                e.Result.Code = ValidationCodes.SourceTaxNotValid;
                return false;
            }
            if (isForeign && taxAmount.GetValueOrDefault() != 0)
            {
                value = "";
                e.SetErrorCode(ValidationCodes.SourceTaxNotValid);
                return false;
            }
            // Only a parsed amount is written back. A header value that fails to parse is left as
            // it was.
            if (taxAmount.HasValue)
            {
                value = taxAmount.ToString();
            }
            return true;
        }

        /// <summary>
        /// Applies only to premier-format files in New Zealand. Details are normalised and the
        /// header must be zero. A detail line with a non-zero duty amount and a known tax code that
        /// is not of the import-duty type has its duty amount cleared and gets an error.
        /// </summary>
        private bool ValidateImportDutyAmount(ref string value, ImportRuleArgs e)
        {
            if (!IsPremierFileFormat || CompanyFile.ProductProfile.ComplianceRegion != ComplianceRegion.NewZealand)
            {
                return true;
            }
            var isForeign = IsForeignCurrencyTransaction(e.RecordIndex);
            var dutyAmount = value.ToAmount(isForeign).GetValueOrDefault();
            if (!e.IsHeader)
            {
                value = dutyAmount.ToString("G");
                return true;
            }
            //bug 540037 : Cash Payment Premier - at top level, we should not allow to input values and error
            if (dutyAmount != 0)
            {
                e.Result.Code = ValidationCodes.ImportTopLevelHasDutyAmountValue;
                return false;
            }

            value = "";
            var taxCodeAmounts =
                GetDetailRecordValues(CashPaymentImportService.PROPERTY_IMP_DUTY_AMOUNT).ToList();
            var taxCodes =
                GetDetailRecordValues(CashPaymentImportService.PROPERTY_TAXCODE_ID).ToList().ToList(taxCodeAmounts.Count);

            for (var i = 0; i < taxCodeAmounts.Count; i++)
            {
                var amountValue = string.IsNullOrEmpty(taxCodeAmounts[i])
                    ? 0
                    : taxCodeAmounts[i].ToAmount(isForeign);
                if (!amountValue.HasValue)
                {
                    e.Result.Code = ValidationCodes.SourceTaxNotValid;
                    return false;
                }

                if (amountValue.Value != 0)
                {
                    var taxCode = GetTaxCode(taxCodes[i]);
                    if (taxCode != null && taxCode.CodeType != TaxCodeType.ImportDuty)
                    {
                        //The only way of adding a value to this field is if the tax code chosen for the detail is 
                        //the import taxcode type.
                        SetDetailRecordValue(CashPaymentImportService.PROPERTY_IMP_DUTY_AMOUNT, i, "");
                        e.Results.Add(new ValidationResult(ValidationCodes.LinkImportDutiesTaxCodeIncorrect,
                            Severity.Warning)
                        {
                            Severity = Severity.Error
                        });
                    }
                }
            }
            // After the passed entries are removed, All is true on an empty list. The method
            // therefore returns true unless some line added an import-duty code error.
            e.Results.RemoveItems(x => x.Code == ValidationCodes.PassedValidation);
            return e.Results.All(x => x.Code == ValidationCodes.PassedValidation);
        }

        /// <summary>
        /// Runs only on the header line. The account is required and must fit the identifier
        /// format: at most 10 characters for alphanumeric identifiers, or 6 for numeric ones (so a
        /// 7-digit number fails). It must be a non-header bank or credit card account whose foreign
        /// currency, if it has one, matches the record's currency code. On success the cell becomes
        /// the account Id.
        /// </summary>
        private bool ImportChequeAccountValidation(ref string value, ImportRuleArgs e)
        {
            try
            {
                var identifier = value;
                string formattedAlphaIdentifier;

                if (!e.IsHeader)
                {
                    return true;
                }

                if (string.IsNullOrEmpty(value))
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ImportAccountInvalid;
                    return false;
                }

                var useAlphaIdFormat = CashPaymentImportService.UseAlphaAccountidentifier(e.CompanyFile);

                var maxLength =
                    useAlphaIdFormat
                        ? 10
                        : 6;
                if (identifier.Length > maxLength)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ImportAccountFormatNotValid;
                    return false;
                }

                //VerifyIdentifier with GetAccountByIdentifier
                formattedAlphaIdentifier = (!useAlphaIdFormat)
                    ? AccountUtility.GetFormattedAccountNumber(identifier)
                    : identifier;
                var account = this.Cache.GetItemList<IAccount>().GetAccountByIdentifier(formattedAlphaIdentifier);

                //Does account exist
                var allowAccounts = new[] { SubAccountType.Bank, SubAccountType.CreditCard };
                if (account == null || !allowAccounts.Contains(account.SubType) || account.IsHeader)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ImportAccountInvalid;
                    return false;
                }
                if (account.ForeignCurrencyId.HasValue)
                {
                    // The record's currency code is resolved through the currency cache. A missing
                    // code, an unknown code or a different currency all count as a mismatch.
                    var currency = GetCurrencyByCode(GetRecordValue(CashPaymentImportService.PROPERTY_CURRENCY_CODE,
                        e.RecordIndex));
                    if (currency == null || currency.Id != account.ForeignCurrencyId.Value)
                    {
                        value = "";
                        e.Result.Severity = Severity.Warning;
                        e.Result.Code = ValidationCodes.ImportCurrencyMismatch;
                        return false;
                    }
                }
                value = account.Id.ToString();
                return true;
            }
            finally
            {
                // The finally block runs on every path, detail lines and failures included. From
                // then on, IsElectronicPaymentTransaction treats the account cell as an Id; a cell
                // blanked on failure converts to no Id and counts as not electronic.
                _chequeAccountValidated = true;
            }
        }

        /// <summary>
        /// The header line settles the cheque number, and every detail line copies it. Header lines
        /// must therefore be validated before their details for the copy to be correct.
        /// </summary>
        private bool ImportChequeNumberValidation(ref string value, ImportRuleArgs e)
        {
            //Try to import value if not assing 1
            if (e.IsHeader)
            {
                try
                {
                    // An empty number, or one of 14 or more characters, is replaced by "1" and
                    // reported as an error. The duplicate check is skipped in that case.
                    if (string.IsNullOrEmpty(value) ||
                        value.Length >
                        13)
                    {
                        value = CashPaymentImportService.DEFAULT_CHEQUE_NUMBER;
                        e.Result.Code = ValidationCodes.ImportCashPaymentChequeNumberNotImported;
                        e.Result.Severity = Severity.Error;
                        return false;
                    }
                    // GetItem returns an event only when a cheque with this account and number
                    // already exists. The number is then blanked and the duplicate is reported as
                    // a warning.
                    var cashPaymentEvent = GetItem(null); // also checks for duplicates
                    if (cashPaymentEvent != null)
                    {
                        value = "";
                        e.Result.Code = ValidationCodes.LinkDuplicateChequeNumberIdentifier;
                        e.Result.Severity = Severity.Warning;
                        return false;
                    }
                }
                finally
                {
                    // Whatever the header's value is when the method exits is stored for the
                    // detail lines: the accepted number, "1", or an empty string after a
                    // duplicate.
                    this._totalLineChequeNumber = value;
                }
            }
            else
            {
                value = this._totalLineChequeNumber;
            }

            return true;
        }

        /// <summary>
        /// Every property mapping is accepted without checking against the property info.
        /// </summary>
        protected override bool VerifyMapping(IEnumerable<IImportExportPropertyInfo> propInfos, PropertyMapping mapping)
        {
            return true;
        }

        /// <summary>
        /// Looks up the default account setting for cheque payments on every read.
        /// IsElectronicPaymentAccount can read it twice per call.
        /// </summary>
        private int? DefaultElectronicPaymentsAccountId
        {
            get
            {
                var defaultAccountSetting = CompanyFile
                    .DefaultAccountSettingsService.GetDefaultAccounts()
                    .FirstOrDefault(x => x.SettingType == DefaultAccountSettingType.ChequePayments);
                return defaultAccountSetting == null ? default(int?) : defaultAccountSetting.AccountId;
            }
        }

        private bool IsElectronicPaymentTransaction()
        {
            // Before the account rule has run for this record, the cell holds the identifier as
            // imported and is looked up through the account cache. After it has run, the cell
            // holds the account Id, which is compared directly.
            return !this._chequeAccountValidated ? IsElectronicPaymentAccount(GetRecordValue(CashPaymentImportService.PROPERTY_CHEQUE_ACCOUNT)) : IsElectronicPaymentAccount(GetRecordValue(CashPaymentImportService.PROPERTY_CHEQUE_ACCOUNT).ToInteger());
        }

        /// <summary>
        /// Resolves the identifier through the account cache. Returns true only when the account
        /// exists, a default electronic payments account is set, and the two Ids are equal.
        /// </summary>
        private bool IsElectronicPaymentAccount(string identifier)
        {
            if (CashPaymentImportService.UseAlphaAccountidentifier(CompanyFile))
            {
                identifier = AccountUtility.GetFormattedAccountNumber(identifier);
            }
            var account = this.Cache.GetItemList<IAccount>().GetAccountByIdentifier(identifier);
            if (account != null && DefaultElectronicPaymentsAccountId.HasValue)
            {
                return account.Id == DefaultElectronicPaymentsAccountId.Value;
            }
            return false;
        }

        /// <summary>
        /// Returns false when either the given Id or the default electronic payments account is
        /// missing.
        /// </summary>
        private bool IsElectronicPaymentAccount(int? accountId)
        {
            if (accountId.HasValue && DefaultElectronicPaymentsAccountId.HasValue)
            {
                return accountId.Value == DefaultElectronicPaymentsAccountId.Value;
            }
            return false;
        }

        /// <summary>
        /// Writes the same value into all four card identifier columns of the current record.
        /// </summary>
        private void UpdateCardRelatedFields(string value)
        {
            SetRecordValue(CashPaymentImportService.PROPERTY_LAST_NAME, value);
            SetRecordValue(CashPaymentImportService.PROPERTY_FIRST_NAME, value);
            SetRecordValue(CashPaymentImportService.PROPERTY_CARD_ID, value);
            SetRecordValue(CashPaymentImportService.PROPERTY_RECORD_ID, value);
        }

        /// <summary>
        ///     This function will take in Records[] RecordValues [CustomerLastName, CustomerFirstName, 
        ///     CardId, RecordId as per GetFilter function], and check to see whether the link exists or not
        ///     RecordIndex used to see the record number if required.
        /// </summary>
        private IList<IIntCard> GetCards(CardType[] cardTypes)
        {
            // Narrows the candidate cards step by step according to IdentifyBy. AutoDetect applies
            // all three steps in order: name, record id, then card id. An empty list means no
            // unique match. For example, two cards matching the name plus a record id matching one
            // of them leaves one card.
            var lastName = GetRecordValue(CashPaymentImportService.PROPERTY_LAST_NAME);
            var firstName = GetRecordValue(CashPaymentImportService.PROPERTY_FIRST_NAME);
            var cardidRaw = GetRecordValue(CashPaymentImportService.PROPERTY_CARD_ID);
            var recordIdRaw = GetRecordValue(CashPaymentImportService.PROPERTY_RECORD_ID);
            var recordId = recordIdRaw.ToInteger();
            var cards = new List<IIntCard>();
            var cardService = CompanyFile.Application.CreateService<IIntCardService>(CompanyFile);

            //Filter the files by the required mode. Note, the mode will also filter the data to the specific type in the
            //main Records[] value 

            //Filter the files by IDENTIFIERS!! Bug 491140 - Import customer payment attempts to find customer after rejecting a duplicate customer

            if (IdentifyBy == IdentifyBy.LastNameAndFirstName || IdentifyBy == IdentifyBy.AutoDetect)
            {
                if (!string.IsNullOrEmpty(lastName))
                {
                    // A name search that finds no card of the allowed types ends the search with
                    // an empty list, even under AutoDetect.
                    cards.AddRange(cardService.GetCardsByName(firstName, lastName).Where(c => cardTypes.Contains(c.Type)));
                    if (cards.Count == 0)
                    {
                        return cards;
                    }
                }
            }

            if (IdentifyBy == IdentifyBy.RowId || IdentifyBy == IdentifyBy.AutoDetect)
            {
                // A record id that does not parse as an integer skips this step entirely.
                if (recordId.HasValue)
                {
                    // If the IdentifyBy flag is eRowID (or AutoDetect), try to look up by RecordId.
                    // Find a person with the specified RecordId (may be a supplier, agent, or employee)
                    var cardLookup = cardService.GetItemById(recordId.Value);

                    // Ok, if you didn't find the person with that Identifier, OR they have the wrong roll for the mode
                    if (cardLookup == null || !cardTypes.Contains(cardLookup.Type))
                    {
                        // An unknown record id, or a card of the wrong type, empties the result
                        // even when the name step found matches.
                        return new List<IIntCard>();
                    }
                    if (cards.Count == 0)
                    {
                        // If a person could not be found by any other methods
                        // add the found result to the list.
                        cards.Add(cardLookup as IIntCard);
                    }
                    else
                    {
                        // If the person list is not empty, remove all items
                        // in the result set that do not match the found value/s
                        cards.RemoveItems(
                            c => !(c.Id == cardLookup.Id && cardTypes.Contains(c.Type)));
                        if (cards.Count == 0)
                        {
                            return cards;
                        }
                    }
                }
            }

            if (IdentifyBy == IdentifyBy.ReferenceId || IdentifyBy == IdentifyBy.AutoDetect)
            {
                if (!string.IsNullOrEmpty(cardidRaw))
                {
                    if (cards.Count == 0)
                    {
                        // The literal "*None" gathers every supplier and employee and keeps those
                        // whose identifier equals "*None". Any other value is a direct lookup by
                        // identifier.
                        if (cardidRaw == "*None")
                        {
                            cards.AddRange(cardService.GetAllSuppliers().Cast<IIntCard>());
                            cards.AddRange(cardService.GetAllEmployees().Cast<IIntCard>());
                            cards.RemoveItems(c => c.Identifier != cardidRaw);
                        }
                        else
                        {
                            var card = cardService.GetCardByIdentifier(cardidRaw);
                            if (card == null || !cardTypes.Contains(card.Type))
                            {
                                return new List<IIntCard>();
                            }
                            cards.Add(card as IIntCard);
                        }
                    }
                    else
                    {
                        // When earlier steps already found cards, the card id only filters them.
                        // The result is returned at once.
                        cards.RemoveItems(c => c.Identifier != cardidRaw || !cardTypes.Contains(c.Type));
                        return cards;
                    }
                }
            }

            return cards;
        }

        /// <summary>
        /// Accepts either an Id or a code. An integer string is tried as an Id first and falls back
        /// to a code lookup, so "5" with no tax code of Id 5 is looked up as code "5". Empty input
        /// gives null.
        /// </summary>
        private ITaxCode GetTaxCode(string codeOrId)
        {
            if (string.IsNullOrEmpty(codeOrId))
            {
                return null;
            }

            ITaxCode taxCode = null;
            if (codeOrId.IsInteger())
            {
                taxCode = GetTaxCodeById(codeOrId);
            }
            if (taxCode == null)
            {
                taxCode = GetTaxCodeByCode(codeOrId);
            }
            return taxCode;
        }

        private ITaxCode GetTaxCodeByCode(string code)
        {
            // A new TaxCodeHelper is built from the cached tax code map on every call.
            var taxCodeHelper = new TaxCodeHelper(Cache.GetItemMap<ITaxCode>());
            return taxCodeHelper.GetTaxCodeByCode(code);
        }

        private ITaxCode GetTaxCodeById(string id)
        {
            // Text that does not parse as an integer gives null without touching the helper.
            var taxId = id.ToInteger();
            if (!taxId.HasValue)
            {
                return null;
            }
            var taxCodeHelper = new TaxCodeHelper(Cache.GetItemMap<ITaxCode>());
            return taxCodeHelper.GetTaxCodeById(taxId.Value);
        }

        private IJob GetJob(string number)
        {
            if (string.IsNullOrEmpty(number))
            {
                return null;
            }

            // Results are cached by job number, including null for unknown jobs, so each distinct
            // number is looked up at most once per service instance. The default comparer makes
            // keys case-sensitive.
            if (!this._jobCache.ContainsKey(number))
            {
                var cfintService = CompanyFile.Application.CreateService<IIntJobService>(CompanyFile);
                this._jobCache.Add(number, cfintService.GetJobByIdentifier(number));
            }
            return this._jobCache[number];
        }
        /// <summary>
        /// Shared by the currency rules registered in AddImportRules and reset for each record in
        /// OnAfterFetchRecord.
        /// </summary>
        private readonly MultiCurrencyTransactionImportValidator _multiCurrencyImportValidator;
        private bool _cardValidated;
        /// <summary>
        /// Set by ImportChequeAccountValidation and cleared per record. It tells
        /// IsElectronicPaymentTransaction whether the account cell already holds an Id.
        /// </summary>
        private bool _chequeAccountValidated;
        /// <summary>
        /// The cheque number settled on the latest header line, copied into each following detail
        /// line by ImportChequeNumberValidation.
        /// </summary>
        private string _totalLineChequeNumber = "";

        /// <summary>
        /// Job lookups keyed by the number as imported. This cache is never cleared between
        /// records.
        /// </summary>
        private Dictionary<string, IJob> _jobCache = new Dictionary<string, IJob>();

        private Dictionary<string, ICurrency> _currencyCache = new Dictionary<string, ICurrency>();

        private Dictionary<string, ICategory> _categoryCache = new Dictionary<string, ICategory>();

        /// <summary>
        /// Null for an empty code. Otherwise each code is fetched from the currency service once
        /// and cached, a missing currency included.
        /// </summary>
        private ICurrency GetCurrencyByCode(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return null;
            }

            if (!this._currencyCache.ContainsKey(code))
            {
                this._currencyCache.Add(code,
                    CompanyFile.Application.CreateService<ICurrencyService>(CompanyFile).GetCurrencyByCode(code));
            }
            return this._currencyCache[code];
        }

        /// <summary>
        /// Null for an empty identifier. Otherwise each identifier is fetched from the category
        /// service once and cached, an unknown category included.
        /// </summary>
        private ICategory GetCategoryByIdentifier(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }

            if (!this._categoryCache.ContainsKey(identifier))
            {
                this._categoryCache.Add(identifier,
                    CompanyFile.Application.CreateService<ICategoryService>(CompanyFile)
                        .GetCategoryByIdentifier(identifier));
            }
            return this._categoryCache[identifier];
        }

        private string GetAddressLine(int untilLine)
        {
            if (untilLine >= 1 && untilLine <= 4)
            {
                var sb = new StringBuilder();
                for (var i = 1; i <= untilLine; i++)
                {
                    sb.AppendLine(GetRecordValue($"Address{i}"));
                }
                return sb.ToString().Trim();
            }
            return "";
        }
        #endregion
    }
}
