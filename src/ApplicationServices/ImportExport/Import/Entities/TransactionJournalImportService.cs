namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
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
    using VALNEVIK.Huxley.ValidationFramework;
    using VALNEVIK.Huxley.Utilities.ARLive.Account;

    /// <summary>
    /// TransactionJournal import object class.
    /// </summary>        
    [RegisterProfiledType(typeof(ITransactionJournalImportService), ProductCode.None, ComplianceRegion.None)]
    public sealed class TransactionJournalImportService : ImportService<IGeneralAccountingEvent, IIntGeneralAccountingEventService>, ITransactionJournalImportService
    {
        /// <summary>
        /// Mapped PROPERTY to AccountId of IGeneralAccountingEvent.
        /// </summary>
        private const string PROPERTY_ACCOUNT_NUMBER = "AccountId";

        /// <summary>
        /// Mapped PROPERTY to EventId of IGeneralAccountingEvent.
        /// </summary>
        private const string PROPERTY_EVENT_ID = "EventId";

        /// <summary>
        /// Mapped PROPERTY to DateOccurred of IGeneralAccountingEvent.
        /// </summary>
        private const string PROPERTY_DATE_OCCURRED = "DateOccurred";

        /// <summary>
        /// Mapped PROPERTY to Memo of IGeneralAccountingEvent.
        /// </summary>
        private const string PROPERTY_MEMO = "Memo";

        /// <summary>
        /// Mapped PROPERTY to CurrencyId of IGeneralAccountingEvent.
        /// </summary>
        private const string PROPERTY_CURRENCY_ID = "CurrencyId";

        /// <summary>
        /// Mapped PROPERTY to Rate of IGeneralAccountingEvent.
        /// </summary>
        private const string PROPERTY_CURRENCY_RATE = "Rate";

        /// <summary>
        /// The PROPERTY_CATEGORY.
        /// </summary>
        private const string PROPERTY_CATEGORY = "CategoryId";

        /// <summary>
        /// The PROPERTY_AMOUNT.
        /// </summary>
        private const string PROPERTY_AMOUNT = "Amount";

        /// <summary>
        /// The PROPERTY_AMOUNT_DEBIT.
        /// </summary>
        private const string PROPERTY_AMOUNT_DEBIT = "InDebitAmount";

        /// <summary>
        /// The PROPERTY_AMOUNT_CREDIT.
        /// </summary>
        private const string PROPERTY_AMOUNT_CREDIT = "InCreditAmount";

        /// <summary>
        /// The PROPERTY_ISCREDIT.
        /// </summary>
        private const string PROPERTY_ISCREDIT = "IsCredit";

        /// <summary>
        /// The PROPERTYJOB_ID.
        /// </summary>
        private const string PROPERTY_JOBID = "JobId";

        /// <summary>
        /// The PROPERTYALLOCATION_MEMO
        /// </summary>
        private const string PROPERTY_ALLOCATION_MEMO = "Description";

        /// <summary>
        /// The Property restrict to version.
        /// </summary>
        private static readonly IReadOnlyDictionary<ImportExportAttributeName, IEnumerable<ImportFileVersion>> PropetyRestrictToVersion = new Dictionary<ImportExportAttributeName, IEnumerable<ImportFileVersion>>()
        {
            { ImportExportAttributeName.TransactionJournal_Amount, new[] { ImportFileVersion.OneSeventeen } },
            { ImportExportAttributeName.TransactionJournal_InCreditAmount, new[] { ImportFileVersion.OneSix } },
            { ImportExportAttributeName.TransactionJournal_InDebitAmount, new[] { ImportFileVersion.OneSix } },
            { ImportExportAttributeName.TransactionJournal_IsCredit, new[] { ImportFileVersion.OneSeventeen } }
        };

        /// <summary>
        /// Collection of validation warnings that will not prevent from an import being processed.
        /// </summary>
        private static readonly List<ValidationCodes> WarningsToIgnore = new List<ValidationCodes> { ValidationCodes.GeneralAccountingEvent_AccountNumberCantAddToHeaderAccount, ValidationCodes.GeneralAccountingEvent_CanNotAddToControlAccount };

        /// <summary>
        /// Value of the first occuring category in the import file.
        /// </summary>
        private string _firstCategory;

        /// <summary>
        /// Flag to ensure the application only validates the transaction lines' amount once.
        /// </summary>
        private bool _huxleyLineAmountValidated;

        /// <summary>
        /// Flag to ensure the application only validates the transaction lines' amount once.
        /// </summary>
        private bool _premierLineAmountValidated;

        /// <summary>
        /// Value of the first occuring currency in the import file.
        /// </summary>
        private string _firstCurrency;

        /// <summary>
        /// Local copy of the job list to reduce database/web service calls.
        /// </summary>
        private readonly Dictionary<string, IJob> _jobCache = new Dictionary<string, IJob>();

        /// <summary>
        /// Local copy of the category list to reduce database/web service calls.
        /// </summary>
        private readonly Dictionary<string, ICategory> _categoryCache = new Dictionary<string, ICategory>();

        /// <summary>
        /// Initializes a new instance of the TransactionJournalImportService class.
        /// </summary>
        /// <param name="cf">Current company file.</param>
        public TransactionJournalImportService(ICompanyFile cf)
            : base(cf)
        {
            // VerifyImportOption tests Mode and IdentifyBy against these two values.
            this.AcceptableMode = DuplicateCheckMode.OverwriteFile | DuplicateCheckMode.ImportFileOnly;
            this.AcceptableIdentifyBy = IdentifyBy.Huxley;
        }

        /// <summary>
        /// Gets the property restriction to version.
        /// </summary>
        /// <param name="attribute">Import attribute.</param>
        /// <returns>Returns collection of restricted import file version.</returns>
        protected override IEnumerable<ImportFileVersion> GetPropetyRestrictionToVersion(ImportExportAttribute attribute)
        {
            IEnumerable<ImportFileVersion> restriction;

            // Attributes missing from the map fall back to the base rule. Amount and IsCredit are
            // tied to OneSeventeen files, and InDebitAmount and InCreditAmount to OneSix files.
            if (!PropetyRestrictToVersion.TryGetValue(attribute.Attribute, out restriction))
            {
                return base.GetPropetyRestrictionToVersion(attribute);
            }

            return restriction;
        }

        /// <summary>
        /// Return all importable properties as list.
        /// </summary>
        /// <returns>List of import properties.</returns>
        public override IEnumerable<IImportExportPropertyInfo> GetProperties()
        {
            ProductCode productCode = ((ICompanyFile)this.CompanyFile).ProductProfile.ProductCode;
            ComplianceRegion region = ((ICompanyFile)this.CompanyFile).ProductProfile.ComplianceRegion;

            // A service KeyGroup of zero accepts every group, and an attribute Product or Region
            // of zero matches any company. Only labelled, importable "TransactionJournal_"
            // attributes are offered, sorted by attribute so the order is stable.
            var properties = from i in typeof(IGeneralAccountingEvent).GetImportExportAttributes()
                             where i.CanImport && !string.IsNullOrEmpty(i.Label)
                                     && (this.KeyGroup == 0 || i.KeyGroup == this.KeyGroup)
                                     && (i.Product == 0 || i.Product == productCode)
                                     && (i.Region == 0 || i.Region == region)
                                     && i.Attribute.StartsWith("TransactionJournal_")
                             select new ImportExportPropertyInfo(i, this.GetPropetyRestrictionToVersion(i));

            return from x in properties orderby x.Attribute select x;
        }

        /// <summary>
        /// Set all the mapped properties to the entity object.
        /// </summary>
        /// <param name="entity">Target entity object to set.</param>
        /// <returns>Returns mapped entity object.</returns>
        protected override IGeneralAccountingEvent SetEntity(IGeneralAccountingEvent entity)
        {
            return this.Formatter.SetEntity(entity, this.Records, this.Mappings, this.Mode, this.CompanyFile);
        }

        private IEnumerable<IValidationResult> GetMandatoryPropertiesValidations(ImportSettings settings, IReadOnlyCollection<string> headers)
        {
            IEnumerable<string> requiredProperties = this.GetRequiredProperties(settings.IdentifyBy);
            // Properties tied to other file versions are left out. A OneSix file is not asked for
            // Amount, and a OneSeventeen file is not asked for InDebitAmount. An empty restriction
            // list means the property applies to every version.
            return from p in this.GetProperties().Where(p => !p.RestrictToFileVersions.Any() || p.RestrictToFileVersions.Any(a => a == settings.FileVersion))
                   where (p.IsMandatory || requiredProperties.Contains(p.Label)) && !headers.Contains(p.Label)
                   select new ValidationResult(ValidationCodes.CommonImportRule_MandatoryPropertyNotSet, Severity.Error)
                   {
                       PropertyName = p.Label,
                       Parameters = new object[] { p.Attribute }
                   };
        }

        /// <summary>
        /// Gets the mapping validators.
        /// </summary>
        /// <returns>The validators.</returns>
        protected override IEnumerable<Func<ImportSettings, IReadOnlyCollection<string>, IEnumerable<IValidationResult>>> GetMappingValidators()
        {
            // When mappings are validated, only the mandatory-column check runs.
            return new Func<ImportSettings, IReadOnlyCollection<string>, IEnumerable<IValidationResult>>[] { this.GetMandatoryPropertiesValidations };
        }

        /// <summary>
        /// Verify import option.
        /// </summary>
        protected override void VerifyImportOption()
        {
            // Acceptance is a text search. Mode passes when its ToString() appears anywhere in
            // AcceptableMode.ToString(), so renaming an enum member, or adding one whose name
            // contains another, changes what is accepted.
            if (this.AcceptableMode.ToString().IndexOf(this.Mode.ToString()) < 0)
            {
                throw new HuxleyApplicationException(ExceptionCodes.ImportExportOptionsInvalidGenericFault, "Invalid Import Option: " + this.Mode);
            }

            // IdentifyBy gets the same text-search test against AcceptableIdentifyBy, which the
            // constructor sets to Huxley.
            if (this.AcceptableIdentifyBy.ToString().IndexOf(this.IdentifyBy.ToString()) < 0)
            {
                throw new HuxleyApplicationException(ExceptionCodes.ImportExportOptionsInvalidGenericFault, "Invalid Import Option: " + this.IdentifyBy);
            }
        }

        /// <summary>
        ///Perform data validation before insertion.
        /// </summary>
        /// <returns>Validation results.</returns>
        protected override IEnumerable<IValidationResult> PerformInsertDataValidation()
        {
            return this.ValidateRawRecord(ImportAction.Insert, this.Records, this.Mappings);
        }

        /// <summary>
        /// Performs the object validation before insert.
        /// </summary>
        /// <param name="entity">Target entity object.</param>
        /// <returns>Validation chek results.</returns>
        protected override IEnumerable<IValidationResult> PerformInsertObjectValidation(IGeneralAccountingEvent entity)
        {
            // Warnings are decided at the import layer. Table Modules are unaware of how the data will change
            // if the action is 'Add and Reject'. So some warnings can't be suppressed at the import layer.
            return from x in this.ValidateBusinessObject(ImportAction.Insert, entity) where x.Severity == Severity.Error || !this.SuppressValidationWarning(x) select x;
        }

        /// <summary>
        /// Decides wheather the warning should be suppressed or not depending in the mode.
        /// </summary>
        /// <param name="validationResult">Valdiation result object to check.</param>
        /// <returns>Returns true if higher layer is about to handle the warning.</returns>
        protected override bool SuppressValidationWarning(IValidationResult validationResult)
        {
            // Keep these two codes in step with WarningsToIgnore. The warnings dropped here are
            // the same ones InsertItem accepts when the service reports them on insert.
            if (validationResult.PropertyName == PROPERTY_ACCOUNT_NUMBER && validationResult.Code == ValidationCodes.GeneralAccountingEvent_AccountNumberCantAddToHeaderAccount)
            {
                return true;
            }

            if (validationResult.PropertyName == PROPERTY_ACCOUNT_NUMBER && validationResult.Code == ValidationCodes.GeneralAccountingEvent_CanNotAddToControlAccount)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the formatter object.
        /// </summary>
        /// <returns>Formatter object.</returns>
        protected override IEntityFormatter<IGeneralAccountingEvent> GetFormatter()
        {
            return new TransactionJournalFormatter(this.CompanyFile, this.Cache);
        }

        /// <summary>
        /// Called when item created.
        /// </summary>
        protected override void OnAfterFetchRecord()
        {
            // Reset first occuring property value
            this._firstCategory = null;
            // Category and currency are compared with the first value seen in the current
            // transaction. Clearing them here stops one transaction's values from failing the next
            // one as a mismatch.
            this._firstCurrency = null;

            // Reset line amount checks
            this._premierLineAmountValidated = false;
            // Clearing these lets the balance check run again for the next transaction. If they
            // stayed set, every later transaction would skip it.
            this._huxleyLineAmountValidated = false;
        }

        /// <summary>
        /// Gets the new item. Override to implement event or behavior on new entity creation.
        /// </summary>
        /// <returns>GeneralAccountingEvent object.</returns>
        protected override IGeneralAccountingEvent GetNewItem()
        {
            // OnItemCreated is empty, so a new item is returned as the service created it.
            IGeneralAccountingEvent item = this.Service.GetNewItem();
            this.OnItemCreated(item);
            return item;
        }

        /// <summary>
        /// Occurs on item creation. Implement this function to implement item's custom behavior on creation.
        /// </summary>
        /// <param name="item">Newly created GeneralAccountingEvent object.</param>
        protected override void OnItemCreated(IGeneralAccountingEvent item)
        {
        }

        /// <summary>
        /// Get existing item using primary key and user-specific import settings.
        /// </summary>
        /// <param name="settings">Import settings.</param>
        /// <returns>Returns the targeted import object. Return null if the object does not exists.</returns>
        protected override IGeneralAccountingEvent GetItem(ImportSettings settings)
        {
            // Get the EventId in the import record
            string eventId = this.GetRecordValue(PROPERTY_EVENT_ID);

            IGeneralAccountingEvent entity = null;

            if (!string.IsNullOrEmpty(eventId))
            {
                // An empty or null EventId skips the lookup and returns null, which turns the
                // record into an insert. The lookup loads all events and takes the first
                // case-sensitive match.
                entity = this.Service.GetAllItems().Where(x => x.EventId.Equals(eventId)).FirstOrDefault();
            }

            // return null to add new GeneralAccountingEvent
            return entity;
        }

        /// <summary>
        /// Inserts the item, performing all necessary validations.
        /// </summary>
        /// <param name="entity">Target entity object.</param>
        /// <param name="validationResults">Validation results.</param>
        public void InsertItem(IGeneralAccountingEvent entity, out IEnumerable<IValidationResult> validationResults)
        {
            this.ValidationResults.AddRange(this.PerformInsertDataValidation());

            if (this.ValidationResults.Count(x => x.Severity == Severity.Error) > 0)
            {
                throw new HuxleyImportException(this.ValidationResults);
            }

            IGeneralAccountingEvent item = this.SetEntity(entity);

            // if line amount = 0, then ignore the record and continue processing other records.
            if (this.ValidationResults.All(x => x.Code == ValidationCodes.CommonImportRule_IgnoreRecord) && (item.Lines.Count == 0))
            {
                validationResults = Enumerable.Empty<IValidationResult>();
                return;
            }

            this.ValidationResults.AddRange(this.PerformInsertObjectValidation(item));

            if (this.ValidationResults.Count(x => x.Severity == Severity.Error) > 0)
            {
                throw new HuxleyImportException(this.ValidationResults);
            }

            // If there's no error during data and business object validation, perform insert.
            if (this.Service.InsertItem(item, out validationResults) == null)
            {
                // If there are no other errors and all other reported severity are warnings, 
                // then catch the result. Otherwise, don't catch the result.
                if (!validationResults.Any(r => r.Severity == Severity.Error))
                {
                    if (validationResults.All(r => r.Severity == Severity.Warning && r.PropertyName == PROPERTY_ACCOUNT_NUMBER && WarningsToIgnore.Contains(r.Code)))
                    {
                        this.Service.InsertItem(item);
                    }
                }
            }
        }

        /// <summary>
        /// Performs dataSet validation before updation.
        /// </summary>
        /// <param name="entity">Target entity object to update.</param>
        /// <returns>Validation results.</returns>
        protected override IEnumerable<IValidationResult> PerformUpdateDataValidation(IGeneralAccountingEvent entity)
        {
            return this.ValidateRawRecord(ImportAction.Update, this.Records, this.Mappings, entity);
        }

        /// <summary>
        /// Performs business object validation before updation.
        /// </summary>
        /// <param name="entity">Target entity object to update.</param>
        /// <returns>Validation results.</returns>
        protected override IEnumerable<IValidationResult> PerformUpdateObjectValidation(IGeneralAccountingEvent entity)
        {
            return this.ValidateBusinessObject(ImportAction.Update, entity);
        }

        /// <summary>
        /// Update the item values. Validations are included.
        /// </summary>
        /// <param name="entity">Target entity object.</param>
        /// <param name="warningCallback">Warning callback.</param>
        /// <param name="suppressChanges">Flag to indicate whether all changes will be suppressed.</param>
        protected override void UpdateItem(IGeneralAccountingEvent entity, WarningsConfirmationDelegate warningCallback, bool suppressChanges = false)
        {
            this.ValidationResults.AddRange(this.PerformUpdateDataValidation(entity));

            if (this.ValidationResults.Count(x => x.Severity == Severity.Error) > 0)
            {
                throw new HuxleyImportException(this.ValidationResults);
            }

            // Formatting here matches SetEntity, and the ignore-record check below works on the
            // formatted lines.
            var item = this.Formatter.SetEntity(entity, this.Records, this.Mappings, this.Mode, this.CompanyFile);

            // if line amount = 0, then ignore the record and continue processing other records.
            if (this.ValidationResults.All(x => x.Code == ValidationCodes.CommonImportRule_IgnoreRecord) && (item.Lines.Count == 0))
            {
                // A record whose only results are ignore-record codes, and which has no lines, is
                // dropped without touching the stored event.
                return;
            }

            // Unlike insert, update object validation does not filter warnings through
            // SuppressValidationWarning, so both account warnings stay in the results.
            this.ValidationResults.AddRange(this.PerformUpdateObjectValidation(item));

            if (this.ValidationResults.Count(x => x.Severity == Severity.Error) > 0)
            {
                throw new HuxleyImportException(this.ValidationResults);
            }

            // If there's no error during data and business object validation, perform update.
            this.Service.UpdateItem(item);
        }

        /// <summary>
        /// Performs deletion validation.
        /// </summary>
        /// <param name="entity">Target entity object.</param>
        /// <returns>Validation results.</returns>
        protected override IEnumerable<IValidationResult> PerformDeleteValidation(IGeneralAccountingEvent entity)
        {
            return new List<IValidationResult>();
        }

        /// <summary>
        /// Delete the entity item. Insert validation included. Override to implement entity deletion behavior.
        /// </summary>
        /// <param name="entity">Target entity object.</param>
        /// <param name="warningCallback">Warning callback.</param>
        protected override void DeleteItem(IGeneralAccountingEvent entity, WarningsConfirmationDelegate warningCallback)
        {
            IEnumerable<IValidationResult> results = this.PerformDeleteValidation(entity);

            this.ValidationResults.AddRange(results);

            // Only the results of this delete are checked, not earlier entries in
            // ValidationResults. PerformDeleteValidation returns an empty list, so the delete
            // always goes ahead here.
            if (results.Count(x => x.Severity == Severity.Error) > 0)
            {
                throw new HuxleyImportException(this.ValidationResults);
            }

            this.Service.DeleteItem(entity.Id);
        }

        /// <summary>
        /// Reject the entity item.
        /// </summary>
        /// <param name="entity">Target entity object.</param>
        protected override void RejectItem(IGeneralAccountingEvent entity)
        {
            List<IValidationResult> results = new List<IValidationResult>();

            IEnumerable<ValidationCodes> codes = this.GetRejectItemCodes(entity);
            // A null or empty code list falls back to ItemNotFoundByIdentifier, so the rejection
            // always carries at least one error.
            if (codes == null || !codes.Any())
            {
                codes = new[] { ValidationCodes.CommonImportRule_ItemNotFoundByIdentifier };
            }

            foreach (ValidationCodes code in codes)
            {
                var validation = new ValidationResult(code, Severity.Error)
                {
                    BusinessObject = entity,
                    Severity = Severity.Error
                };
                results.Add(validation);
            }

            // Rejection always ends in an exception, and nothing is stored for this record.
            throw new HuxleyImportException(results);
        }

        /// <summary>
        /// Gets reject confirmation codes.
        /// </summary>
        /// <param name="entity">Target entity object.</param>
        /// <returns>A collection of validation codes.</returns>
        protected override IEnumerable<ValidationCodes> GetRejectItemCodes(IGeneralAccountingEvent entity)
        {
            return new[] { ValidationCodes.CommonImportRule_ItemNotFoundByIdentifier };
        }

        /// <summary>
        /// Adds the import rules.
        /// </summary>
        protected override void AddImportRules()
        {
            // add rules EventId - Journal Number
            this.ImportValidationManager.AddImportRule(ValidationJournalNumber, Severity.Warning, PROPERTY_EVENT_ID);

            // add rules DateOccuried - Date
            this.ImportValidationManager.AddImportRule(this.Validate13PeriodDate, Severity.Error, PROPERTY_DATE_OCCURRED);
            this.ImportValidationManager.AddImportRule(this.Validate13PeriodFinancialYearDate, Severity.Warning, PROPERTY_DATE_OCCURRED);

            // add rules memo - Description
            this.ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_MEMO, ValidationCodes.CommonImportRule_StringLengthLong);

            // add rules Account ID - Account
            this.ImportValidationManager.AddImportRule(this.ImportAccountNumberValidation, Severity.Error, PROPERTY_ACCOUNT_NUMBER);

            // add rules InDebitAmount - Debits
            this.ImportValidationManager.AddImportRule(this.ValidationLineAmount, Severity.Error, PROPERTY_AMOUNT_DEBIT, true);

            // add rules InCreditAmount - Credit
            this.ImportValidationManager.AddImportRule(this.ValidationLineAmount, Severity.Error, PROPERTY_AMOUNT_CREDIT, true);

            // add rules Amount
            this.ImportValidationManager.AddImportRule(this.ValidationLineAmount, Severity.Error, PROPERTY_AMOUNT, true); 

            // add rules JobID - Job
            this.ImportValidationManager.AddImportRule(this.ValidateJobId, Severity.Warning, PROPERTY_JOBID); 

            // add rules CurrencyID - Currency
            this.ImportValidationManager.AddImportRule(this.IsValidCurrency, Severity.Warning, PROPERTY_CURRENCY_ID, true);

            // add rules Rate - ExchangeRate
            this.ImportValidationManager.AddImportRule(this.VerifyExchangeRate, Severity.Warning, PROPERTY_CURRENCY_RATE);

            // add rules AllocationMemo - Line Description
            this.ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_ALLOCATION_MEMO, ValidationCodes.CommonImportRule_StringLengthLong);

            // add rules CategoryID - Category
            this.ImportValidationManager.AddImportRule(this.VerifyValidCategory, Severity.Warning, PROPERTY_CATEGORY, true);
        }

        /// <summary>
        /// Validates the length of the transaction journal number. 
        /// </summary>
        /// <param name="value">Value of the record.</param>
        /// <param name="e">ImportRuleArgs</param>
        /// <returns>True if the validation passes. False otherwise.</returns>
        private bool ValidationJournalNumber(ref string value, ImportRuleArgs e)
        {
            const int MaxJournalNumberLength = 13;
            // Values longer than 13 characters are cut to 13 and reported with a warning, so the
            // import continues with the shortened number. Example: a 15-character number keeps its
            // first 13 characters.
            if (value.Length > MaxJournalNumberLength)
            {
                value = value.Remove(MaxJournalNumberLength);
                e.Result.Code = ValidationCodes.GeneralAccountingEvent_JournalMemoLength;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the 13period date.
        /// </summary>
        /// <param name="value">Date value.</param>
        /// <param name="e">e</param>
        /// <returns>True or false.</returns>
        private bool Validate13PeriodDate(ref string value, ImportRuleArgs e)
        {
            // Check for null or empty date.
            if (!string.IsNullOrEmpty(value))
            {
                // An empty date passes this rule untouched.
                string dateString = value;

                // Verify Formatted date.
                if (this.IsPremierFileFormat)
                {
                    if (this.CompanyFile.AccountingProperties.NumberPeriods == 13)
                    {
                        // Leading '*' characters are removed only for Premier files of a company
                        // with 13 periods. All other files are parsed as given.
                        dateString = dateString.TrimStart('*');
                    }
                }

                DateTime date;
                // Parsing uses the current culture. A failed parse, a date before ConvertDate, or
                // a date before the lock-period date clears the value and fails as an error.
                if (!DateTime.TryParse(dateString, out date))
                {
                    value = string.Empty;
                    e.Result.Code = ValidationCodes.CommonImportRule_DateInvalid;

                    return false;
                }

                // Set up valid datetime period begin and end date.
                if (date < CompanyFile.AccountingProperties.ConvertDate)
                {
                    value = string.Empty;
                    e.Result.Code = ValidationCodes.CommonImportRule_DateEraStartDate;

                    return false;
                }

                DateTime importDate = date;

                // Change function to get latest start financial year itself.
                DateTime? lastFinancialYearStartDate = this.CompanyFile.LockPeriodDate(this.Cache.GetCompanyPreferences());

                // Seting future date restriction
                if (lastFinancialYearStartDate.HasValue && importDate < lastFinancialYearStartDate.Value)
                {
                    // Dates earlier than the lock-period date are rejected. When no lock date is
                    // returned, there is no lower limit here beyond ConvertDate.
                    value = string.Empty;
                    e.Result.Code = ValidationCodes.CommonImportRule_LockPeriodDate;

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Imports the account number validation.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="e">The e.</param>
        /// <returns>True or false.</returns>
        private bool ImportAccountNumberValidation(ref string value, ImportRuleArgs e)
        {
            if (string.IsNullOrEmpty(value))
            {
                e.Result.Code = ValidationCodes.GeneralAccountingEvent_AccountNumberIsMissing;
                return false;
            }

            string account = value;
            // Unless alpha identifiers are in use, the text is normalised by
            // GetFormattedAccountNumber before lookup. An empty result then fails with
            // AccountNumberIsNull, which is distinct from a missing value.
            if (!UseAlphaAccountidentifier(this.CompanyFile))
            {
                account = AccountUtility.GetFormattedAccountNumber(account);
            }

            if (string.IsNullOrEmpty(account))
            {
                e.Result.Code = ValidationCodes.GeneralAccountingEvent_AccountNumberIsNull;
                return false;
            }

            IAccount accountInfo = this.Cache.GetItemList<IAccount>().GetAccountByIdentifier(account);

            if (accountInfo == null)
            {
                e.Result.Code = ValidationCodes.GeneralAccountingEvent_InvalidAccount;
                return false;
            }

            // Header accounts fail with the same InvalidAccount code as unknown accounts, so the
            // result does not tell the two apart.
            if (accountInfo.IsHeader)
            {
                e.Result.Code = ValidationCodes.GeneralAccountingEvent_InvalidAccount;
                return false;
            }

            // On success the typed identifier is replaced by the account Id, so later steps see
            // the Id.
            value = accountInfo.Id.ToString();
            return true;
        }

        /// <summary>
        /// Verifies the exchange rate.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="e">The e.</param>
        /// <returns>True or false.</returns>
        private bool VerifyExchangeRate(ref string value, ImportRuleArgs e)
        {
            string currencyId = this.GetRecordValue(PROPERTY_CURRENCY_ID);

            const int RATE_MAX_LENGTH = 13;
            // Length is tested first, so 14 or more characters fail even when the value is
            // numeric.
            if (value.Length > RATE_MAX_LENGTH)
            {
                e.Result.Code = ValidationCodes.GeneralAccountingEvent_ExchangeRateTooLong;
                return false;
            }

            // Measure the rate length and then verify if its a decimal value. Set to error if its not.
            double dbl;
            // A non-zero rate with no currency fails. A zero rate with no currency passes, and an
            // unparseable one is left to the next test. Parsing uses NumberStyles.Any with the
            // current culture.
            if (string.IsNullOrEmpty(currencyId) && double.TryParse(value, System.Globalization.NumberStyles.Any, null, out dbl) && dbl != 0)
            {
                e.Result.Code = ValidationCodes.GeneralAccountingEvent_ExchangeRateNotEmptyNoCurrencyId;
                return false;
            }

            // An empty rate passes.
            if (!string.IsNullOrEmpty(value) && !double.TryParse(value, System.Globalization.NumberStyles.Any, null, out dbl))
            {
                e.Result.Code = ValidationCodes.GeneralAccountingEvent_ExchangeRateInvalidValue;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Verify category with the ffg:
        /// 1. No categories found in the import file or VALNEVIK database
        /// 2. Mandatory category
        /// 3. Incorrect category.
        /// </summary>
        /// <param name="value">Value to check.</param>
        /// <param name="e">e</param>
        /// <returns>True or false.</returns>
        private bool VerifyValidCategory(ref string value, ImportRuleArgs e)
        {
            // With tracking on, an accepted value is replaced by the category Id and compared with
            // the first category of this transaction.
            if (this.CompanyPreferences.TrackCategories)
            {
                if (this.CompanyPreferences.RequireCategory == PreferencesUseCategoryTrackingAction.Mandatory)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        e.Result.Code = ValidationCodes.GeneralAccountingEvent_CategoryIsMissing;
                        e.Result.Severity = Severity.Error;
                        return false;
                    }

                    // Set category ID
                    ICategory category = this.GetCategoryByIdentifier(value);
                    if (category == null)
                    {
                        // Under mandatory tracking, a missing or unknown category is an error and
                        // its value is cleared.
                        value = "";
                        e.Result.Code = ValidationCodes.GeneralAccountingEvent_CategoryIsInvalid;
                        e.Result.Severity = Severity.Error;
                        return false;
                    }

                    value = category.Id.ToString();
                }
                else
                {
                    // Set category ID
                    ICategory category = this.GetCategoryByIdentifier(value);
                    // Under optional tracking, an empty value also ends up here, because
                    // GetCategoryByIdentifier returns null for it. It fails as a
                    // CategoryIsNotSelected warning with the value cleared.
                    if (category == null)
                    {
                        value = "";
                        e.Result.Code = ValidationCodes.GeneralAccountingEvent_CategoryIsNotSelected;
                        e.Result.Severity = Severity.Warning;
                        return false;
                    }

                    value = category.Id.ToString();
                }

                // Check if the value matches with the value of the first occuring category on import file.
                if (!string.IsNullOrEmpty(this._firstCategory) && this._firstCategory != value)
                {
                    // A differing category is overwritten with the first one rather than cleared,
                    // so the transaction keeps a single category.
                    value = this._firstCategory;
                    e.Result.Code = ValidationCodes.GeneralAccountingEvent_CategoryMixmatch;
                    return false;
                }

                // The first accepted category becomes the reference. An empty or rejected value
                // never sets it.
                this._firstCategory = value;

                // Output of this function is the category ID
                return true;
            }
            else
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // With tracking off, any supplied category is cleared and reported.
                    value = "";
                    e.Result.Code = ValidationCodes.GeneralAccountingEvent_TrackingIsOff;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Validates the line amount in the import record.
        /// </summary>
        /// <param name="value">Raw value of the Amount or InDebitAmount or InCreditAmount column.</param>
        /// <param name="e">Import rule arguments.</param>
        /// <returns>True if validation is passed. False otherwise.</returns>        
        private bool ValidationLineAmount(ref string value, ImportRuleArgs e)
        {
            if (this.IsPremierFileFormat)
            {
                return this.ValidatePremierLineAmount(ref value, e);
            }

            return this.ValidateHuxleyLineAmount(ref value, e);
        }

        private bool ValidateHuxleyLineAmount(ref string value, ImportRuleArgs e)
        {
            // if validation was already performed on the lines for this transaction, then don't perform it again.
            if (this._huxleyLineAmountValidated)
            {
                return true;
            }

            // The flag is set before the loop, so a transaction still counts as validated when a
            // bad line causes an early return. The same rule is registered for three amount
            // columns. Only the first call per transaction reports a result, and later calls
            // return true until OnAfterFetchRecord clears the flag.
            this._huxleyLineAmountValidated = true;

            List<ValidationCodes> ignoreRecordValidationErrors = new List<ValidationCodes>();

            decimal totalCredit, totalDebit;
            totalCredit = totalDebit = 0;

            // The balance check covers the whole transaction in one pass over every record,
            // whichever column fired the rule, and the totals are compared only after the loop.
            // Example: a debit of 100 plus two lines marked "Y" for 60 and 40 balance at 100 each
            // side. A zero line adds nothing to either side.
            for (int idx = 0; idx < this.GetRecordCount(); idx++)
            {
                string amount = this.GetRecordValue(PROPERTY_AMOUNT, idx, string.Empty);
                // An empty Amount counts as zero and so becomes an ignored line. A null from
                // ToDecimal is treated as not a number.
                decimal? amountDecimal = string.IsNullOrEmpty(amount) ? decimal.Zero : amount.ToDecimal();
                // Only an exact "Y" marks a credit. "y", "yes" or an empty IsCredit all count as a
                // debit.
                bool isCredit = this.GetRecordValue(PROPERTY_ISCREDIT, idx, string.Empty) == "Y";

                // Not a number
                if (amountDecimal == null)
                {
                    e.Result.Code = isCredit ? ValidationCodes.GeneralAccountingEvent_InCreditAmountInvalid : ValidationCodes.GeneralAccountingEvent_InDebitAmountInvalid;
                    e.Result.Severity = Severity.Error;
                    return false;
                }

                if (amountDecimal == 0)
                {
                    // A zero line is blanked and recorded as an ignore-record warning instead of
                    // being counted.
                    this.SetRecordValue(PROPERTY_AMOUNT, idx, string.Empty);
                    ignoreRecordValidationErrors.Add(ValidationCodes.CommonImportRule_IgnoreRecord);
                }
                else
                {
                    totalCredit += isCredit ? amountDecimal.Value : decimal.Zero;
                    totalDebit += !isCredit ? amountDecimal.Value : decimal.Zero;
                }
            }

            // The balance is checked before ignore-record warnings are raised, so an unbalanced
            // journal reports only the balance error.
            if (totalCredit != totalDebit)
            {
                e.Result.Code = ValidationCodes.GeneralAccountingEvent_DebitIsNotEqualToCredit;
                e.Result.Severity = Severity.Error;
                return false;
            }

            if (ignoreRecordValidationErrors.Count > 0)
            {
                // One IgnoreRecord warning is added per zero line, and the rule fails as a warning
                // so the record is not rejected. InsertItem and UpdateItem rely on these codes to
                // skip records that have no lines.
                e.Results.AddRange(ignoreRecordValidationErrors, Severity.Warning);
                e.Result.Severity = Severity.Warning;
                return false;
            }

            return true;
        }

        private bool ValidatePremierLineAmount(ref string value, ImportRuleArgs e)
        {
            // if validation was already performed on the lines for this transaction, then don't perform it again.
            if (this._premierLineAmountValidated)
            {
                return true;
            }

            // This uses the same once-per-transaction rule as the Huxley path. The flag is set
            // before any early return, so only the first column to fire reports a result.
            this._premierLineAmountValidated = true;

            List<ValidationCodes> ignoreRecordValidationErrors = new List<ValidationCodes>();

            decimal totalCredit, totalDebit;
            totalCredit = totalDebit = 0;

            for (int idx = 0; idx < this.GetRecordCount(); idx++)
            {
                string debit = this.GetRecordValue(PROPERTY_AMOUNT_DEBIT, idx, string.Empty);
                string credit = this.GetRecordValue(PROPERTY_AMOUNT_CREDIT, idx, string.Empty);

                bool hasDebit = !string.IsNullOrEmpty(debit);
                bool hasCredit = !string.IsNullOrEmpty(credit);

                // Both debit and credit have a value.
                if (hasDebit && hasCredit)
                {
                    // A line may carry a debit or a credit, not both. Two filled columns are an
                    // error even when one of them is zero.
                    e.Result.Code = ValidationCodes.GeneralAccountingEvent_DebitAndCreditNotZeroAmount;
                    e.Result.Severity = Severity.Error;
                    return false;
                }

                if (!hasDebit && !hasCredit)
                {
                    // A line with both columns empty is ignored and not counted.
                    ignoreRecordValidationErrors.Add(ValidationCodes.CommonImportRule_IgnoreRecord);
                }
                else if (hasDebit)
                {
                    decimal? amountDebit = debit.ToDecimal();
                    if (amountDebit == null)
                    {
                        e.Result.Code = ValidationCodes.GeneralAccountingEvent_InDebitAmountInvalid;
                        e.Result.Severity = Severity.Error;
                        return false;
                    }
                    else
                    {
                        if (amountDebit == 0)
                        {
                            // Replace 0 with empty to prevent error in other validation.
                            this.SetRecordValue(PROPERTY_AMOUNT_DEBIT, idx, string.Empty);
                            ignoreRecordValidationErrors.Add(ValidationCodes.CommonImportRule_IgnoreRecord);
                        }
                        else
                        {
                            totalDebit += amountDebit.GetValueOrDefault();
                        }
                    }
                }
                else if (hasCredit)
                {
                    decimal? amountCredit = credit.ToDecimal();
                    if (amountCredit == null)
                    {
                        e.Result.Code = ValidationCodes.GeneralAccountingEvent_InCreditAmountInvalid;
                        e.Result.Severity = Severity.Error;
                        return false;
                    }
                    else
                    {
                        if (amountCredit == 0)
                        {
                            // Replace 0 with empty to prevent error in other validation.
                            this.SetRecordValue(PROPERTY_AMOUNT_CREDIT, idx, string.Empty);
                            ignoreRecordValidationErrors.Add(ValidationCodes.CommonImportRule_IgnoreRecord);
                        }
                        else
                        {
                            totalCredit += amountCredit.GetValueOrDefault();
                        }
                    }
                }
            }

            if (totalCredit != totalDebit)
            {
                e.Result.Code = ValidationCodes.GeneralAccountingEvent_DebitIsNotEqualToCredit;
                e.Result.Severity = Severity.Error;
                return false;
            }

            if (ignoreRecordValidationErrors.Count > 0)
            {
                e.Results.AddRange(ignoreRecordValidationErrors, Severity.Warning);
                e.Result.Severity = Severity.Warning;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if the Job Number in the import file is valid.
        /// </summary>
        /// <param name="value">Job Number in the import file.</param>
        /// <param name="e">Import rule arguments.</param>        
        /// <returns>True if validation is passed. False otherwise.</returns>
        private bool ValidateJobId(ref string value, ImportRuleArgs e)
        {
            // The lookup runs before the empty check. GetJobByIdentifier returns null for an empty
            // value without calling the service.
            IJob jobInfo = this.GetJobByIdentifier(value);

            if (!string.IsNullOrEmpty(value))
            {
                // If JobID in the import file is wrong.
                if (jobInfo == null)
                {
                    // Unknown and header jobs are cleared and reported as warnings, so the line
                    // imports without a job.
                    value = string.Empty;
                    e.Result.Code = ValidationCodes.Job_NotFound;
                    return false;
                }

                // If JobID is header.
                if (jobInfo.IsHeader)
                {
                    value = string.Empty;
                    e.Result.Code = ValidationCodes.GeneralAccountingEvent_CanNotAddHeaderJobIdWarning;
                    return false;
                }

                // A valid job is replaced by its Id.
                value = jobInfo.Id.ToString();
            }
            else
            {
                // An empty job raises a warning only when the preference asks for a job on every
                // transaction.
                if (this.CompanyPreferences.WarnTransactionNoJobAssigned)
                {
                    e.Result.Code = ValidationCodes.GeneralAccountingEvent_TrackingIsMandory;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks if the Currency ID in the import file is valid.
        /// </summary>
        /// <param name="value">Currency ID in the import file.</param>
        /// <param name="e">Import rule arguments.</param>        
        /// <returns>True if validation is passed. False otherwise.</returns>
        private bool IsValidCurrency(ref string value, ImportRuleArgs e)
        {
            if (this.CompanyPreferences.UseMultiCurrency)
            {
                // Check for unspecified currency
                if (string.IsNullOrEmpty(value))
                {
                    // With multi-currency on, an empty currency is replaced by "%local%" and
                    // flagged as a warning. This does not set the first-currency reference.
                    value = "%local%";
                    e.Result.Code = ValidationCodes.GeneralAccountingEvent_CurrencyEmpty;
                    e.Result.Severity = Severity.Warning;
                    return false;
                }

                // Check for invalid currency
                if (value.Length > 3)
                {
                    // Codes longer than three characters are an error before any lookup.
                    value = string.Empty;

                    e.Result.Code = ValidationCodes.GeneralAccountingEvent_CurrencyTooLong;
                    e.Result.Severity = Severity.Error;

                    return false;
                }

                ICurrency currency = this.GetCurrencyByCode(value);

                if (currency == null)
                {
                    value = string.Empty;

                    e.Result.Code = ValidationCodes.GeneralAccountingEvent_CurrencyInvalid;
                    e.Result.Severity = Severity.Error;

                    return false;
                }

                value = currency.Id.ToString();

                // Check if the value matches with the value of the first occuring currency on import file.
                if (!string.IsNullOrEmpty(this._firstCurrency) && this._firstCurrency != value)
                {
                    // A differing currency is cleared, unlike a differing category, which is
                    // replaced by the first one.
                    value = string.Empty;
                    e.Result.Code = ValidationCodes.GeneralAccountingEvent_CurrencyMixmatch;
                    return false;
                }

                // The first valid currency Id becomes the reference for the rest of this
                // transaction.
                this._firstCurrency = value;
            }
            else
            {
                // Check only for filled in value
                if (!string.IsNullOrEmpty(value))
                {
                    // Without multi-currency, any supplied currency is cleared with a warning.
                    value = string.Empty;
                    e.Result.Code = ValidationCodes.GeneralAccountingEvent_InvalidCurrencyId;
                    e.Result.Severity = Severity.Warning;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the job by identifier.
        /// </summary>
        /// <param name="identifier">Identifier.</param>
        /// <returns>Job.</returns>
        private IJob GetJobByIdentifier(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }

            if (!this._jobCache.ContainsKey(identifier))
            {
                // Misses are cached too: a null result is stored, so an unknown job is queried
                // only once per instance. The dictionary uses the default comparer, so identifiers
                // that differ only in case are separate entries. Entries are never removed.
                this._jobCache.Add(
                    identifier,
                    this.CompanyFile.Application.CreateService<IJobService>(this.CompanyFile).GetJobByIdentifier(
                        identifier));
            }

            return this._jobCache[identifier];
        }

        /// <summary>
        /// Gets the category by identifier.
        /// </summary>
        /// <param name="identifier">Identifier.</param>
        /// <returns>Category.</returns>
        private ICategory GetCategoryByIdentifier(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }

            if (!this._categoryCache.ContainsKey(identifier))
            {
                // This uses the same caching as jobs. Null results are stored, keys are
                // case-sensitive, and entries last for the life of this service.
                this._categoryCache.Add(
                    identifier,
                    this.CompanyFile.Application.CreateService<ICategoryService>(this.CompanyFile).GetCategoryByIdentifier(
                        identifier));
            }

            return this._categoryCache[identifier];
        }
    }
}
