/*
 * Imports purchase transactions (bills, purchase orders with an optional received-item event, and
 * quotes) from delimited rows into the company file. ImportData has a formatter group rows into
 * records and reads the purchase status of each group's first record to pick the transaction type.
 * InsertItem then runs every mapped field of every record through the matching
 * ImportValidationManager, builds the entity with the formatter, validates that object and saves
 * it, together with any payment or receive-item event. The field validators registered in the
 * constructor share per-group state: _records, _mappings, _lineCounter, the resolved supplier card
 * and once-only flags. They rewrite field values in place, so later rules and the formatter see
 * ids and normalised text instead of raw input. Each record group yields one ImportResult carrying
 * its validation messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.ValidationFramework;
using VALNEVIK.Huxley.API.Services.OrderQuote;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities.Strategies;
using TaxCodeCategory = VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities.TaxCodeHelper.TaxCodeCategory;
using ImportType = VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities.TaxCodeHelper.ImportType;
using VALNEVIK.Huxley.Utilities.ARLive.Account;
using System.Text.RegularExpressions;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import
{
    /// <summary>
    /// Import Purchases transactions service implementation.
    /// </summary>
    public abstract class PurchasesImportService : ImportBaseService
    {
        /// <summary>
        /// Property names used to find a column through PropertyMapping.Property and to key
        /// validation rules. The string value, not the constant's name, is what must match the
        /// mapping, so "Name" and "Name2" are the keys ValidationCard uses for the last and first
        /// name columns.
        /// </summary>
        protected const string PROPERTY_LAST_NAME = "Name";
        protected const string PROPERTY_FIRST_NAME = "Name2";
        protected const string PROPERTY_CARD_ID = "CardID";
        protected const string PROPERTY_RECORD_ID = "RecordID";
        protected const string PROPERTY_PURCHASE_STATUS = "PurchaseStatus";
        protected const string PROPERTY_PURCHASE_ORDER = "PoNumber";
        protected const string PROPERTY_DATE_INVOICES = "DateInvoices";
        protected const string PROPERTY_SUPPLIER_INVOICE_NO = "SupplierInvoiceNo";
        protected const string PROPERTY_INCLUSIVE = "Inclusive";
        protected const string PROPERTY_DELIVERY_STATUS = "DeliveryStatus";
        protected const string PROPERTY_JOURNAL_MEMO = "JournalMemo";
        protected const string PROPERTY_SHIP_VIA = "ShipVia";
        protected const string PROPERTY_SHIPPING_DATE = "ShippingDate";
        protected const string PROPERTY_DESCRIPTION = "Description";
        protected const string PROPERTY_JOB = "Job";
        protected const string PROPERTY_ACCOUNT_NO = "AccountNo";
        protected const string PROPERTY_AMOUNT = "Amount";
        protected const string PROPERTY_INCLUSIVE_TAX_AMOUNT = "IncTaxAmount";
        protected const string PROPERTY_TAX_CODE = "TaxCode";
        protected const string PROPERTY_TAX_AMOUNT = "EffectiveTaxAmount";
        protected const string PROPERTY_NON_GST_AMOUNT = "NonGSTAmount";
        protected const string PROPERTY_GST_AMOUNT = "GSTAmount";
        protected const string PROPERTY_IMPORT_DUTY_AMOUNT = "ImportDutyAmount";
        protected const string PROPERTY_PAYMENT_DUE = "TermsPaymentDue";
        protected const string PROPERTY_DISCOUNT_DAYS = "TermsDiscountDays";
        protected const string PROPERTY_BALANCE_DUE_DAYS = "TermsBalanceDueDays";
        protected const string PROPERTY_DISCOUNT = "TermsPercentDiscount";
        protected const string PROPERTY_AMOUNT_PAID = "AmountPaid";
        protected const string PROPERTY_CATEGORY = "Category";
        protected const string PROPERTY_COMMENT = "Comment";
        protected const string PROPERTY_FREIGHT_AMOUNT = "FreightAmount";
        protected const string PROPERTY_INCLUSIVE_TAX_FREIGHT_AMOUNT = "IncTaxFreightAmount";
        protected const string PROPERTY_FREIGHT_TAX_CODE = "FreightTaxCode";
        protected const string PROPERTY_FREIGHT_TAX_AMOUNT = "EffectiveFreightTaxAmount";
        protected const string PROPERTY_FREIGHT_NON_GST_AMOUNT = "FreightNonGSTAmount";
        protected const string PROPERTY_FREIGHT_GST_AMOUNT = "FreightGSTAmount";
        protected const string PROPERTY_FREIGHT_IMPORT_DUTY_AMOUNT = "FreightImportDutyAmount";
        protected const string PROPERTY_ADDR_LINE1 = "AddrLine1";
        protected const string PROPERTY_ADDR_LINE2 = "AddrLine2";
        protected const string PROPERTY_ADDR_LINE3 = "AddrLine3";
        protected const string PROPERTY_ADDR_LINE4 = "AddrLine4";

        /// <summary>
        /// Maps a property label to the file versions that property is restricted to;
        /// GetPropetyRestrictionToVersion returns the list for GetProperties. The two effective tax
        /// amount fields are tied to the default ImportFileVersion. The inclusive, GST, non-GST and
        /// import duty fields, for lines and freight alike, are tied to Version1Premier. Labels
        /// absent here get no restriction list.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, IEnumerable<ImportFileVersion>> PropetyRestrictToVersion
            = new Dictionary<string, IEnumerable<ImportFileVersion>>
            {
                { PROPERTY_TAX_AMOUNT, new[] { default(ImportFileVersion) } },
                { PROPERTY_FREIGHT_TAX_AMOUNT, new[] { default(ImportFileVersion) } },
                { PROPERTY_INCLUSIVE_TAX_AMOUNT, new[] { ImportFileVersion.Version1Premier } },
                { PROPERTY_INCLUSIVE_TAX_FREIGHT_AMOUNT, new[] { ImportFileVersion.Version1Premier } },
                { PROPERTY_GST_AMOUNT, new[] { ImportFileVersion.Version1Premier } },
                { PROPERTY_NON_GST_AMOUNT, new[] { ImportFileVersion.Version1Premier } },
                { PROPERTY_IMPORT_DUTY_AMOUNT, new[] { ImportFileVersion.Version1Premier } },
                { PROPERTY_FREIGHT_GST_AMOUNT, new[] { ImportFileVersion.Version1Premier } },
                { PROPERTY_FREIGHT_NON_GST_AMOUNT, new[] { ImportFileVersion.Version1Premier } },
                { PROPERTY_FREIGHT_IMPORT_DUTY_AMOUNT, new[] { ImportFileVersion.Version1Premier } }
            };

        /// <summary>
        /// One validation manager per entity type. getValidateResult and ValidateBusinessObject
        /// choose among them by _purchaseType, with ReceiveItems sharing the order manager and
        /// unknown types falling back to the bill manager.
        /// </summary>
        private readonly ImportValidationManager<IPurchaseEvent> _validationBillManager;
        private readonly ImportValidationManager<IPurchaseQuote> _validationQuotationManager;
        private readonly ImportValidationManager<IPurchaseOrder> _validationOrderManager;

        /// <summary>
        /// Index of the record currently being validated within _records. ValidateRawRecord
        /// advances it by reference, so the GetRecordValue and SetRecordValue overloads without an
        /// index read and write the record under validation. ImportData resets it to 0, the header,
        /// for each record group.
        /// </summary>
        protected int _lineCounter;
        protected PurchaseBaseFormatter _formatter;
        /// <summary>
        /// Records of the group being imported, the first being the header and the rest detail
        /// records, plus the column mappings used to find a property in them. Both are replaced for
        /// each group and read by every field validator.
        /// </summary>
        protected IEnumerable<IRecord> _records;
        protected IEnumerable<PropertyMapping> _mappings;
        /// <summary>
        /// Messages gathered for the current record group; ImportData recreates the list per group
        /// and returns it in that group's ImportResult.
        /// </summary>
        protected List<IValidationResult> _validationResults;
        private readonly MultiCurrencyTransactionImportValidator _multiCurrencyImportValidator;

        /// <summary>
        /// Transaction type of the current group. It is set from the purchase status field before
        /// validation and picks both the validation manager and the insert path.
        /// </summary>
        protected PurchasesTypes _purchaseType;
        private IPurchaseEventService _purchaseEventServ;
        private IPurchaseOrderService _purchaseOrderServ;
        private IPurchaseQuoteService _purchaseQuoteServ;
        private IReceiveItemEventService _receiveItemEventService;
        /// <summary>
        /// Delivery status codes accepted by ValidateDeliveryStatus. The comparison is exact, so
        /// lower-case or padded values fail.
        /// </summary>
        private static readonly string[] VALID_DELIVERYSTATUS = { "P", "B", "E", "A" };
        /// <summary>
        /// Limits GetProperties to attributes of this key group; 0 means no filter.
        /// </summary>
        protected int KeyGroup { get; set; }
        /// <summary>
        /// Duplicate handling and supplier lookup option for the running import. ImportData sets
        /// them from ImportSettings and resets them to their defaults in its finally block.
        /// </summary>
        protected DuplicateCheckMode Mode { get; private set; }
        protected IdentifyBy IdentifyBy { get; private set; }
        private IIntCompanyPreferences _companyPreferences;
        private IIntCompanySettings _companySettings;

        /// <summary>
        /// Supplier resolved by ValidationCard for the current group. It stays null until that rule
        /// has run, or when no single supplier matched; ValidateSupplierInvoiceNumber and
        /// ValidateFreightTax read it.
        /// </summary>
        protected ISupplier _currentCard;
        /// <summary>
        /// Once-per-group flags, so the card lookup and the address join run only on the first of
        /// the fields they are registered for. OnAfterFetchRecord clears them.
        /// </summary>
        private bool _cardValidated;
        private bool _addressLineValidated;
        /// <summary>
        /// Lazily loaded list of shipping methods. OnBeforeImportData drops it, so each import
        /// reads it afresh.
        /// </summary>
        private IEnumerable<IShippingMethod> _allShippingMethods;

        /// <summary>
        /// Lookups by identifier are cached for one import, including misses stored as null, so a
        /// repeated unknown job or category is queried only once.
        /// </summary>
        private Dictionary<string, IJob> _jobCache = new Dictionary<string, IJob>();
        private Dictionary<string, ICategory> _categoryCache = new Dictionary<string, ICategory>();

        /// <summary>
        /// initialize the component
        /// </summary>
        /// <param name="cf">company file</param>
        protected PurchasesImportService(ICompanyFile cf)
            : base(cf)
        {
            // The managers must exist before AddCommonFieldsValidations runs. The multi-currency
            // validator is given this service and IsForeignCurrencyTransaction so it can read the
            // current record. Common rules are added before the type-specific hooks. Those hooks
            // are virtual and called from the base constructor, so a subclass override runs before
            // the subclass's own constructor body.
            _validationBillManager = new ImportValidationManager<IPurchaseEvent>(cf);
            _validationQuotationManager = new ImportValidationManager<IPurchaseQuote>(cf);
            _validationOrderManager = new ImportValidationManager<IPurchaseOrder>(cf);
            _multiCurrencyImportValidator = new MultiCurrencyTransactionImportValidator(this, IsForeignCurrencyTransaction);
            AddCommonFieldsValidations();
            AddSpecificFieldRules();
        }

        /// <summary>
        /// Add specific rules for each entity type
        /// </summary>
        private void AddSpecificFieldRules()
        {
            // Each hook is empty here; a subclass adds its bill, quote and order rules after the
            // common ones are in place.
            AddImportBillRules();
            AddImportQuoteRules();
            AddImportOrderRules();
        }

        private void AddCommonFieldsValidations()
        {
            // Registers the same common rule set on all three managers, so bills, orders and
            // quotes validate their shared columns alike.
            AddCommonFieldsValidations(_validationBillManager);
            AddCommonFieldsValidations(_validationOrderManager);
            AddCommonFieldsValidations(_validationQuotationManager);
        }

        protected virtual void AddCommonFieldsValidations<T>(ImportValidationManager<T> importValidationManager) where T : IDomainObject
        {
            // Currency and exchange rate are checked by the shared multi-currency validator, whose
            // state OnAfterFetchRecord resets per group.
            importValidationManager.AddImportRule(_multiCurrencyImportValidator.ValidateCurrency, Severity.Error, PROPERTY_CURRENCY_CODE, true);
            importValidationManager.AddImportRule(_multiCurrencyImportValidator.ValidateExchangeRate, Severity.Error, PROPERTY_EXCHANGE_RATE, true);
            // ValidationCard is bound to three card columns but does its lookup only once per
            // group. Whichever of them is validated first resolves the supplier and rewrites all
            // card columns to its id.
            importValidationManager.AddImportRule(ValidationCard, Severity.Error, PROPERTY_LAST_NAME);
            importValidationManager.AddImportRule(ValidationCard, Severity.Error, PROPERTY_CARD_ID);
            importValidationManager.AddImportRule(ValidationCard, Severity.Error, PROPERTY_RECORD_ID);
            importValidationManager.AddImportRule(ValidatePONumber, Severity.Warning, PROPERTY_PURCHASE_ORDER, true);
            importValidationManager.AddImportRule(ValidationDateInvoices, Severity.Error, PROPERTY_DATE_INVOICES);
            importValidationManager.AddImportRule(Validate13PeriodFinancialYearDate, Severity.Warning, PROPERTY_DATE_INVOICES);
            importValidationManager.AddImportRule(ValidateSupplierInvoiceNumber, Severity.Error, PROPERTY_SUPPLIER_INVOICE_NO, true);
            importValidationManager.AddImportRule(ValidateInclusive, Severity.Warning, PROPERTY_INCLUSIVE);
            importValidationManager.AddImportRule(ValidateDescription, Severity.Warning, PROPERTY_DESCRIPTION);
            importValidationManager.AddImportRule(ValidateJob, Severity.Warning, PROPERTY_JOB);
            importValidationManager.AddImportRule(ValidateJournalMemo, Severity.Warning, PROPERTY_JOURNAL_MEMO);
            importValidationManager.AddImportRule(ValidateTax, Severity.Warning, PROPERTY_TAX_CODE, true);
            // One amount validator serves the effective tax amount and the GST, non-GST and import
            // duty columns. An error on any of them blanks that column and stops the insert.
            importValidationManager.AddImportRule(ValidateTaxAmount, Severity.Error, PROPERTY_TAX_AMOUNT);
            importValidationManager.AddImportRule(ValidateTaxAmount, Severity.Error, PROPERTY_NON_GST_AMOUNT);
            importValidationManager.AddImportRule(ValidateTaxAmount, Severity.Error, PROPERTY_GST_AMOUNT);
            importValidationManager.AddImportRule(ValidateTaxAmount, Severity.Error, PROPERTY_IMPORT_DUTY_AMOUNT);
            importValidationManager.AddImportRule(ValidatePurchaseStatus, Severity.Warning, PROPERTY_PURCHASE_STATUS);
            importValidationManager.AddImportRule(ValidatePaymentTerms, Severity.Warning, PROPERTY_PAYMENT_DUE);
            importValidationManager.AddImportRule(ValidateDiscountDays, Severity.Warning, PROPERTY_DISCOUNT_DAYS);
            importValidationManager.AddImportRule(ValidateBalanceDueDays, Severity.Warning, PROPERTY_BALANCE_DUE_DAYS);
            importValidationManager.AddImportRule(ValidateDiscount, Severity.Warning, PROPERTY_DISCOUNT);
            importValidationManager.AddImportRule(ValidateAmountPaid, Severity.Warning, PROPERTY_AMOUNT_PAID, true);
            importValidationManager.AddImportRule(ValidateCategory, Severity.Warning, PROPERTY_CATEGORY, true);
        }

        /// <summary>
        /// Add specfic entity rules and override common field rules
        /// </summary>
        protected virtual void AddImportBillRules()
        {
        }

        /// <summary>
        /// Add specfic entity rules and override common field rules
        /// </summary>
        protected virtual void AddImportOrderRules()
        {
        }

        /// <summary>
        /// Add specfic entity rules and override common field rules
        /// </summary>
        protected virtual void AddImportQuoteRules()
        {
        }

        /// <summary>
        /// Exposes the bill manager so callers and subclasses can add or inspect rules; the quote
        /// and order properties below do the same for their managers.
        /// </summary>
        public ImportValidationManager<IPurchaseEvent> ImportPurchaseBillValidationManager
        {
            get
            {
                return _validationBillManager;
            }
        }

        public ImportValidationManager<IPurchaseQuote> ImportPurchaseQuotationValidationManager
        {
            get
            {
                return _validationQuotationManager;
            }
        }

        public ImportValidationManager<IPurchaseOrder> ImportPurchaseOrderValidationManager
        {
            get
            {
                return _validationOrderManager;
            }
        }

        /// <summary>
        /// Validates the raw string input entity
        /// </summary>
        /// <param name="action">action to verify</param>
        /// <param name="records">records of values</param>
        /// <param name="mappings">mapping of entity fields to column index</param>
        /// <param name="entity">the purchase event entity</param>
        /// <param name="lineCounter">the line counter which used in validation messages</param>
        public IEnumerable<IValidationResult> ValidateRawRecord(ImportAction action, IEnumerable<IRecord> records, IEnumerable<PropertyMapping> mappings, IPurchaseEvent entity, ref int lineCounter)
        {
            // Walks the records in order, treating the first as the header, and runs every mapped
            // column through the rule set for _purchaseType. Each rule may rewrite the field by
            // reference, and the result is written back into the record, so the formatter and
            // later rules read normalised values. For three records, recordIndex runs 0, 1, 2 and
            // lineCounter ends 3 higher than it started.
            var validationResults = new List<IValidationResult>();
            bool isHeader = true;
            int recordIndex = 0;
            foreach (var record in records)
            {
                foreach (var mapping in mappings)
                {
                    // Plain index access, so every record must have the mapped column.
                    var fieldValue = record.Fields[mapping.ColumnNumber];
                    var fieldValidationResult = getValidateResult(action, ref fieldValue, mapping.Property, entity, isHeader, recordIndex);
                    validationResults.AddRange(fieldValidationResult);

                    record.Fields[mapping.ColumnNumber] = fieldValue;
                }
                recordIndex++;
                isHeader = false;
                // lineCounter is passed by reference. When called from PerformInsertDataValidation
                // it is _lineCounter, which keeps index-free record access pointing at the record
                // being validated.
                lineCounter++;
            }

            return validationResults;
        }

        private IEnumerable<IValidationResult> getValidateResult(ImportAction action, ref string fieldValue, string fieldName, object entity, bool header, int recordIndex)
        {
            IEnumerable<IValidationResult> fieldValidationResult;

            // ReceiveItems validates as a purchase order, and any other type as a bill. The entity
            // is cast to the manager's type, so a non-null entity of another type fails the cast.
            switch (_purchaseType)
            {
                case PurchasesTypes.Bill:
                    fieldValidationResult = _validationBillManager.Validate(action, ref fieldValue, fieldName, (IPurchaseEvent)entity, header, recordIndex);
                    break;
                case PurchasesTypes.Quotation:
                    fieldValidationResult = _validationQuotationManager.Validate(action, ref fieldValue, fieldName, (IPurchaseQuote)entity, header, recordIndex);
                    break;
                case PurchasesTypes.PurchaseOrder:
                    fieldValidationResult = _validationOrderManager.Validate(action, ref fieldValue, fieldName, (IPurchaseOrder)entity, header, recordIndex);
                    break;
                case PurchasesTypes.ReceiveItems:
                    fieldValidationResult = _validationOrderManager.Validate(action, ref fieldValue, fieldName, (IPurchaseOrder)entity, header, recordIndex);
                    break;
                default:
                    fieldValidationResult = _validationBillManager.Validate(action, ref fieldValue, fieldName, (IPurchaseEvent)entity, header, recordIndex);
                    break;
            }
            return fieldValidationResult;
        }

        /// <summary>
        /// Validates the input entity.
        /// </summary>
        /// <param name="action">action to verify</param>
        /// <param name="entity">The entity.</param>
        /// <returns>IValidationResult</returns>
        public IEnumerable<IValidationResult> ValidateBusinessObject(ImportAction action, object entity)
        {
            // Object-level validation after the formatter has built the entity, dispatched the
            // same way as getValidateResult.
            switch (_purchaseType)
            {
                case PurchasesTypes.Bill:
                    return _validationBillManager.Validate(action, (IPurchaseEvent)entity);
                case PurchasesTypes.Quotation:
                    return _validationQuotationManager.Validate(action, (IPurchaseQuote)entity);
                case PurchasesTypes.PurchaseOrder:
                    return _validationOrderManager.Validate(action, (IPurchaseOrder)entity);
                case PurchasesTypes.ReceiveItems:
                    return _validationOrderManager.Validate(action, (IPurchaseOrder)entity);
                default:
                    return _validationBillManager.Validate(action, (IPurchaseEvent)entity);
            }
        }

        protected virtual IEnumerable<ImportFileVersion> GetPropetyRestrictionToVersion(ImportExportAttribute attribute)
        {
            // Labels not listed in PropetyRestrictToVersion get an empty version list.
            return PropetyRestrictToVersion.TryGetValue(attribute.Label, out var list) ? list : System.Linq.Enumerable.Empty<ImportFileVersion>();
        }

        /// <summary>
        /// Gets the list of properties of the service.
        /// </summary>
        /// <returns>An enumerable list of import export property info</returns>
        public override IEnumerable<IImportExportPropertyInfo> GetProperties()
        {
            // Offers only attributes that are importable and labelled, that match KeyGroup (0
            // takes all groups), and that fit the file's product and compliance region. An
            // attribute value of 0 fits any product or region. Results are ordered by the
            // attribute's integer value and carry their version restriction.
            var product = CompanyFile.ProductProfile.ProductCode;
            var complianceRegion = CompanyFile.ProductProfile.ComplianceRegion;

            return typeof(IPurchaseEvent).GetImportExportAttributes()
                .Where(ie =>
                    ie.CanImport &&
                    !String.IsNullOrEmpty(ie.Label) &&
                    (KeyGroup == 0 || ie.KeyGroup == KeyGroup) &&
                    (ie.Product == 0 || ie.Product == product) &&
                    (ie.Region == 0 || ie.Region == complianceRegion)).Select(ie => new ImportExportPropertyInfo(ie, GetPropetyRestrictionToVersion(ie))).OrderBy(x => (int)x.Attribute);
        }

        /// <summary>
        /// Gets the list of required properties of the service.
        /// </summary>
        /// <returns>An enumerable list of required properties.</returns>
        protected override IEnumerable<string> GetRequiredProperties(IdentifyBy identifyBy)
        {
            // Only the column that identifies the supplier under the chosen option is required; an
            // unrecognised option requires none.
            switch (identifyBy)
            {
                case IdentifyBy.CardId:
                    return new[] { PROPERTY_CARD_ID };
                case IdentifyBy.Name:
                    return new[] { PROPERTY_LAST_NAME };
                case IdentifyBy.RecordId:
                    return new[] { PROPERTY_RECORD_ID };
                default:
                    return System.Linq.Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// Guards the need to init an object.
        /// </summary>
        private void InitObject()
        {
            // Services are created for each ImportData call and cleared by EmptyObject in its
            // finally block; the private InsertItem overload also calls this.
            _purchaseEventServ = CompanyFile.Application.CreateService<IPurchaseEventService>(CompanyFile);
            _purchaseOrderServ = CompanyFile.Application.CreateService<IPurchaseOrderService>(CompanyFile);
            _purchaseQuoteServ = CompanyFile.Application.CreateService<IPurchaseQuoteService>(CompanyFile);
            _receiveItemEventService = CompanyFile.Application.CreateService<IReceiveItemEventService>(CompanyFile);
        }

        /// <summary>
        /// Remove the init object, refer to bugID C-106035 for more details.
        /// </summary>
        private void EmptyObject()
        {
            // Drops the bill, order and quote services after an import so they are not held
            // between calls.
            if (_purchaseEventServ != null)
            {
                _purchaseEventServ = null;
            }
            if (_purchaseOrderServ != null)
            {
                _purchaseOrderServ = null;
            }
            if (_purchaseQuoteServ != null)
            {
                _purchaseQuoteServ = null;
            }
        }

        /// <summary>
        /// Init the purchase type according to the input value
        /// </summary>
        /// <param name="value">P/O type</param>
        /// <returns>PurchaseTypes</returns>
        private PurchasesTypes InitPurchaseType(string value)
        {
            // The value is trimmed and upper-cased, so " q " gives Quotation, and empty or unknown
            // text gives Bill. This runs on the raw status field before the base
            // ValidatePurchaseStatus normalises it, so an "R" read here yields ReceiveItems even
            // though that rule later rewrites it to "B".
            switch (value.ToString().Trim().ToUpper())
            {
                case "Q":
                    return PurchasesTypes.Quotation;
                case "B":
                    return PurchasesTypes.Bill;
                case "O":
                    return PurchasesTypes.PurchaseOrder;
                case "R":
                    return PurchasesTypes.ReceiveItems;
            }

            return PurchasesTypes.Bill;
        }

        /// <summary>
        /// Imports the specified raw data file.
        /// </summary>
        /// <param name="settings">The import settings.</param>
        /// <param name="mappings">The field/column mappings.</param>
        /// <param name="rows">The comma separated values.</param>
        /// <returns>An enumerable list of import results.</returns>
        public override IEnumerable<IImportResult> ImportData(ImportSettings settings, IEnumerable<PropertyMapping> mappings, IEnumerable<IEnumerable<string>> rows)
        {
            // As an iterator this runs lazily: nothing executes until the caller enumerates, and
            // the finally block runs when enumeration ends or the enumerator is disposed. Caches
            // are cleared and the file format recorded before any record is read.
            OnBeforeImportData(settings, mappings);
            IsPremierFileFormat = settings.FileVersion == ImportFileVersion.Version1Premier;
            try
            {
                InitObject();
                Mode = settings.DuplicateCheckMode;
                IdentifyBy = settings.IdentifyBy;
                // Mappings and the identify and duplicate options are checked once up front. A
                // failure throws out of the first MoveNext instead of producing a result.
                VerifyPropertyMappings(settings, mappings);
                VerifyImportOption();

                _formatter = GetFormatter();
                _formatter.SubType = settings.SubType;

                // The formatter groups raw rows into records; each group becomes one transaction
                // and one ImportResult.
                foreach (var record in _formatter.GetRowsToRecords(rows))
                {
                    // Per-group state is reset before anything reads the record: a new message
                    // list, the counter back at the header, and the card and address flags cleared
                    // in OnAfterFetchRecord.
                    _validationResults = new List<IValidationResult>();
                    _lineCounter = 0;

                    try
                    {
                        _records = record;
                        OnAfterFetchRecord();
                        _mappings = mappings;
                        // Both _records and _mappings must be set first, because GetRecordValue
                        // returns empty without them. The status comes from the header record; an
                        // unmapped status yields "" and so a bill.
                        _purchaseType = InitPurchaseType(GetRecordValue(PROPERTY_PURCHASE_STATUS, ""));

                        VerifyPropertyMappings(settings, mappings);

                        // Each branch takes a fresh entity from the matching service; ReceiveItems
                        // starts from a new purchase order.
                        switch (_purchaseType)
                        {
                            case PurchasesTypes.Bill:
                                InsertItem(_purchaseEventServ.GetNewItem(), OnWarningsRaised);
                                break;
                            case PurchasesTypes.PurchaseOrder:
                            case PurchasesTypes.ReceiveItems:
                                InsertItem(_purchaseOrderServ.GetNewItem(), OnWarningsRaised);
                                break;
                            case PurchasesTypes.Quotation:
                                InsertItem(_purchaseQuoteServ.GetNewItem(), OnWarningsRaised);
                                break;
                            default:
                                InsertItem(_purchaseEventServ.GetNewItem(), OnWarningsRaised);
                                break;
                        }
                    }
                    catch (HuxleyImportException e)
                    {
                        // Validation failures thrown by InsertItem carry the whole message list,
                        // which replaces the group's list.
                        _validationResults = (List<IValidationResult>)e.ValidationResults;
                    }
                    catch (HuxleyValidationException e)
                    {
                        // Validation errors raised inside services are appended to what was
                        // already gathered.
                        _validationResults.AddRange(e.ValidationResults);
                    }
                    catch (Exception ex)
                    {
                        // Any other exception becomes one error result holding its message, an
                        // unknown code, the stack trace and the inner exception, so one failing
                        // group does not stop the rest of the file.
                        IValidationResult result = new ValidationResult(ValidationCodes.InternalValidationResult, Severity.Error)
                        {
                            Parameters = new object[] { ex.Message, ExceptionCodes.Unknown, ex.StackTrace, ex.InnerException },
                            Severity = Severity.Error
                        };
                        _validationResults.Add(result);
                    }

                    // Results include the records, whose fields now hold the values the validators
                    // rewrote.
                    yield return new ImportResult(_validationResults, _records);
                }
            }
            finally
            {
                // Restores the no-import state even if the caller stops enumerating early.
                EmptyObject();
                Mode = default(DuplicateCheckMode);
                IdentifyBy = default(IdentifyBy);
            }
        }

        /// <summary>
        /// Get a new purchases event line formatter
        /// </summary>
        /// <returns>PurchaseBaseFormatter</returns>
        protected virtual PurchaseBaseFormatter GetFormatter()
        {
            // Subclasses can supply a formatter suited to their file layout.
            return new PurchaseBaseFormatter(CompanyFile, Cache);
        }

        /// <summary>
        /// Verifies the import option value.
        /// </summary>
        protected virtual void VerifyImportOption()
        {
            // Both checks treat the options as flag sets: IdentifyBy must lie wholly inside
            // AcceptableIdentifyBy, and Mode inside the modes allowed for that IdentifyBy. Any
            // flag outside the allowed set throws before any record is processed.
            if ((AcceptableIdentifyBy & IdentifyBy) != IdentifyBy)
            {
                throw new HuxleyApplicationException(ExceptionCodes.ServiceProvider, "Invalid Import Option: " + IdentifyBy);
            }

            if ((GetAcceptableMode(IdentifyBy) & Mode) != Mode)
            {
                throw new HuxleyApplicationException(ExceptionCodes.ServiceProvider, "Invalid Import Option: " + Mode);
            }
        }

        /// <summary>
        /// inserts a new purchase entity fetched from import file
        /// </summary>
        /// <param name="entity">purchase event entity to insert</param>
        /// <param name="warningCallback">callback to implement to catch any warnings during importing</param>
        protected void InsertItem(IPurchaseEvent entity, WarningsConfirmationDelegate warningCallback)
        {
            // Bills are checked in two phases. Raw field rules run first and also resolve ids and
            // normalise text in the records; rules on the built entity run second. Any
            // Error-severity result after either phase throws HuxleyImportException, which
            // ImportData turns into the group's result, so nothing is saved for that group.
            _validationResults.AddRange(PerformInsertDataValidation());

            if (_validationResults.Count(x => x.Severity == Severity.Error) > 0)
            {
                throw new HuxleyImportException(_validationResults);
            }

            IPayBillEvent payBillEvent = null;
            // The formatter builds the bill from the normalised records and may return a payment
            // event through the out parameter.
            IPurchaseEvent newEntity = SetEntity(entity, out payBillEvent);
            _validationResults.AddRange(PerformInsertObjectValidation(newEntity));

            if (_validationResults.Count(x => x.Severity == Severity.Error) > 0)
            {
                throw new HuxleyImportException(_validationResults);
            }

            InsertToDb(newEntity, payBillEvent);
        }

        /// <summary>
        /// inserts a new purchase order entity fetched from import file
        /// </summary>
        /// <param name="entity">purchase order enity to insert</param>
        /// <param name="warningCallback">callback to implement to catch any warnings during importing</param>
        protected void InsertItem(IPurchaseOrder entity, WarningsConfirmationDelegate warningCallback)
        {
            // Same two phases as the bill overload; here the formatter may also return a
            // receive-item event as well as a payment.
            _validationResults.AddRange(PerformInsertDataValidation());

            if (_validationResults.Count(x => x.Severity == Severity.Error) > 0)
            {
                throw new HuxleyImportException(_validationResults);
            }

            IPayBillEvent payBillEvent = null;
            IReceiveItemEvent receiveItemEvent = null;
            IPurchaseOrder newEntity = SetEntity(entity, out receiveItemEvent, out payBillEvent);
            _validationResults.AddRange(PerformInsertObjectValidation(newEntity));

            if (_validationResults.Count(x => x.Severity == Severity.Error) > 0)
            {
                throw new HuxleyImportException(_validationResults);
            }

            InsertToDb(newEntity, receiveItemEvent, payBillEvent);
        }

        /// <summary>
        /// inserts a new purchase quote entity fetched from import file
        /// </summary>
        /// <param name="entity">purchase quote entity to insert</param>
        /// <param name="warningCallback">callback to implement to catch any warnings during importing</param>
        protected void InsertItem(IPurchaseQuote entity, WarningsConfirmationDelegate warningCallback)
        {
            // Quotes have no payment or receive-item event, so only the quote itself is saved.
            _validationResults.AddRange(PerformInsertDataValidation());

            if (_validationResults.Count(x => x.Severity == Severity.Error) > 0)
            {
                throw new HuxleyImportException(_validationResults);
            }

            IPurchaseQuote newEntity = SetEntity(entity);
            _validationResults.AddRange(PerformInsertObjectValidation(newEntity));

            if (_validationResults.Count(x => x.Severity == Severity.Error) > 0)
            {
                throw new HuxleyImportException(_validationResults);
            }

            InsertToDb(newEntity);
        }

        /// <summary>
        /// Get a new purchases event from the specified entity and other parameters
        /// </summary>
        /// <param name="entity">purchases event entity to complete with other data</param>
        /// <returns>purchases event entity to insert</returns>
        protected virtual IPurchaseEvent SetEntity(IPurchaseEvent entity, out IPayBillEvent payment)
        {
            // Delegates to the formatter with the current records, mappings and duplicate mode.
            return _formatter.SetEntity(entity, _records, _mappings, Mode, out payment);
        }

        /// <summary>
        /// Get a new purchase order from the specified entity and other parameters
        /// </summary>
        /// <param name="entity">purchase order entity to complete with other data</param>
        /// <returns>purchase order entity to insert</returns>
        protected virtual IPurchaseOrder SetEntity(IPurchaseOrder entity, out IPayBillEvent payment)
        {
            return _formatter.SetEntity(entity, _records, _mappings, Mode, out payment);
        }

        /// <summary>
        /// Get a new purchase quote from the specified entity and other parameters
        /// </summary>
        /// <param name="entity">purchase quote entity to complete with other data</param>
        /// <returns>purchase quote entity to insert</returns>
        protected virtual IPurchaseQuote SetEntity(IPurchaseQuote entity)
        {
            return _formatter.SetEntity(entity, _records, _mappings, Mode);
        }

        /// <summary>
        /// Get a new purchase order from the specified entity and other parameters
        /// </summary>
        /// <param name="entity">purchase order entity to complete with other data</param>
        /// <param name="receiveItem">receive items of order to insert</param>
        /// <returns>purchase order entity to insert</returns>
        protected virtual IPurchaseOrder SetEntity(IPurchaseOrder entity, out IReceiveItemEvent receiveItem, out IPayBillEvent payment)
        {
            // This overload, with a receive-item output, is the one the order InsertItem uses.
            return _formatter.SetEntity(entity, _records, _mappings, Mode, out receiveItem, out payment);
        }

        protected virtual IEnumerable<IValidationResult> PerformInsertDataValidation()
        {
            // Validates the current group as an insert with no entity yet, advancing _lineCounter
            // by reference.
            return ValidateRawRecord(ImportAction.Insert, _records, _mappings, null, ref _lineCounter);
        }

        protected virtual IEnumerable<IValidationResult> PerformInsertObjectValidation(object entity)
        {
            // Errors always pass. A warning is dropped only when SuppressValidationWarning returns
            // true, which the base version never does.
            return ValidateBusinessObject(ImportAction.Insert, entity).Where(x => x.Severity == Severity.Error || !SuppressValidationWarning(x));
        }

        /// <summary>
        /// Inserts the entity to the databas based on the defined settings.
        /// </summary>
        /// <param name="entity">purchases event to insert</param>
        /// <param name="payment">payment for that purchases event</param>
        private void InsertToDb(IPurchaseEvent entity, IPayBillEvent payment)
        {
            // The saved bill returned by the service carries the id assigned on insert. Every bill
            // line of the payment is pointed at that id before the payment is saved, so the
            // payment can only be saved after the bill.
            entity = _purchaseEventServ.InsertItem(entity);

            if (payment != null)
            {
                foreach (var line in payment.Lines.OfType<IPayBillToPurchaseEventLine>())
                {
                    line.PurchaseEventId = entity.Id;
                }

                CompanyFile.Application.CreateService<IPayBillEventService>(CompanyFile).InsertItem(payment);
            }
        }

        /// <summary>
        /// Inserts the entity to the databas based on the defined settings.
        /// </summary>
        /// <param name="entity">purchases order to insert</param>
        /// <param name="receiveItem">receive item of order</param>
        /// <param name="payment">payment for that purchases order</param>
        private void InsertToDb(IPurchaseOrder entity, IReceiveItemEvent receiveItem, IPayBillEvent payment)
        {
            // The order is saved first so its id exists. A receive-item event is rebuilt from the
            // saved order, and only UnitCount is copied across, line by line by position. The
            // formatter's receive lines must therefore align with the saved order's lines and be
            // no more numerous. The payment is then linked to the order id and saved.
            entity = _purchaseOrderServ.InsertItem(entity);

            if (receiveItem != null)
            {
                IReceiveItemEvent newREntity = _receiveItemEventService.GetNewReceiveItemFromPurchaseOrder(entity);
                for (int i = 0; i < receiveItem.Lines.Count; i++)
                {
                    CopyReceiveItemData(receiveItem.Lines[i], newREntity.Lines[i]);
                }
                _receiveItemEventService.InsertItem(newREntity);
            }

            if (payment != null)
            {
                foreach (var line in payment.Lines.OfType<IPayBillToPurchaseOrderLine>())
                {
                    line.PurchaseOrderId = entity.Id;
                }
                CompanyFile.Application.CreateService<IPayBillEventService>(CompanyFile).InsertItem(payment);
            }
        }

        /// <summary>
        /// Only the received quantity moves over; everything else comes from the event built from
        /// the saved order.
        /// </summary>
        private void CopyReceiveItemData(IReceiveItemEventLine source, IReceiveItemEventLine target)
        {
            target.UnitCount = source.UnitCount;
        }

        /// <summary>
        /// Inserts the entity to the databas based on the defined settings.
        /// </summary>
        /// <param name="entity">purchases quote to insert</param>
        private void InsertToDb(IPurchaseQuote entity)
        {
            _purchaseQuoteServ.InsertItem(entity);
        }

        /// <summary>
        /// Set the import data
        /// </summary>
        /// <param name="settings">settings file</param>
        /// <param name="mappings">field mappings</param>
        protected virtual void OnBeforeImportData(ImportSettings settings, IEnumerable<PropertyMapping> mappings)
        {
            // Lookup caches live for one ImportData call, so changes to jobs, categories or
            // shipping methods between imports are seen.
            _jobCache.Clear();
            _categoryCache.Clear();
            _allShippingMethods = null;
        }

        protected virtual void OnAfterFetchRecord() {
            // Clears everything tied to one record group before its rules run, so a supplier, flag
            // or currency state from the previous group never carries over.
            _currentCard = null;
            _cardValidated = false;
            _addressLineValidated = false;
            _multiCurrencyImportValidator.Reset();
        }

        /// <summary>
        /// Determines whether the validation warning should be suppressed or not.
        /// </summary>
        /// <param name="validationResult">he validation result.</param>
        protected virtual bool SuppressValidationWarning(IValidationResult validationResult)
        {
            // Hook for subclasses; returning true hides a warning from the object validation
            // results.
            return false;
        }

        /// <summary>
        /// Called when [warnings raised].
        /// </summary>
        /// <param name="wcea">The WCEA.</param>
        protected void OnWarningsRaised(WarningsConfirmationEventArgs wcea)
        {
            // Collects warnings raised through the callback into the current group's results.
            _validationResults.AddRange(wcea.Warnings);
        }

        /// <summary>
        /// Get the current record's property value.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <returns>field value</returns>
        protected string GetRecordValue(string propertyName)
        {
            // Reads from the record at _lineCounter. Single throws when the property has no
            // mapping or more than one, so this overload suits only columns that must be mapped.
            if (_records == null || _mappings == null)
            {
                return string.Empty;
            }

            PropertyMapping mapping = _mappings.Single(x => x.Property == propertyName);
            return _records.ElementAt(_lineCounter).Fields[mapping.ColumnNumber];
        }

        /// <summary>
        /// Get the current record's property value or the specified value when property is not found.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <param name="defaultVal">The default value if property is not found.</param>
        /// <returns>field value</returns>
        protected string GetRecordValue(string propertyName, string defaultVal)
        {
            // Like the overload above but tolerant of an unmapped property, for which it returns
            // defaultVal. With no current records or mappings it returns an empty string rather
            // than defaultVal.
            if (_records == null || _mappings == null)
            {
                return string.Empty;
            }

            PropertyMapping mapping = _mappings.SingleOrDefault(x => x.Property == propertyName);
            if (mapping.Property == propertyName)
            {
                return _records.ElementAt(_lineCounter).Fields[mapping.ColumnNumber];
            }

            return defaultVal;
        }

        /// <summary>
        /// Get the specified property's column value out of that column's property mapping.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <param name="recordIndex">Index of the record.</param>
        /// <param name="defaultValue">The default value if property is not found.</param>
        /// <returns>field value</returns>
        protected string GetRecordValue(string propertyName, int recordIndex, string defaultValue = "")
        {
            // Reads a given record by position rather than at _lineCounter. An unmapped property,
            // an index past the last record, or a record too short for the column all give
            // defaultValue.
            if (_records == null || _mappings == null)
            {
                return defaultValue;
            }

            PropertyMapping mapping = _mappings.SingleOrDefault(x => x.Property == propertyName);
            if (mapping.Property == propertyName)
            {
                var record = _records.Skip(recordIndex).FirstOrDefault();
                if (record != null && record.Fields.Count> mapping.ColumnNumber)
                {
                    return record.Fields[mapping.ColumnNumber];
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Get all of the specified property's column value.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <returns>Enumerable list of field values</returns>
        protected IEnumerable<string> GetAllRecordValues(string propertyName)
        {
            // Returns one column's values across header and details. A record too short yields
            // null at its position, and an unmapped property yields no values. The Select is
            // deferred, so values are read when enumerated and reflect any rewrites made in
            // between.
            PropertyMapping mapping = _mappings.SingleOrDefault(x => x.Property == propertyName);
            if (mapping.Property == propertyName)
            {
                return _records.Select(r => r.Fields.Count > mapping.ColumnNumber ? r.Fields[mapping.ColumnNumber] : null);
            }

            return new string[0];
        }

        /// <summary>
        /// Get all records' value in specified propery.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <param name="batchSize">batch size</param>
        /// <returns>Enumerable list of record values</returns>
        protected virtual IEnumerable<IEnumerable<string>> GetRecordValuesByBatchSize(string propertyName, int batchSize)
        {
            // Splits one column's values into consecutive batches; five values with batchSize 2
            // give batches of 2, 2 and 1. The values are copied into a list first, and an unmapped
            // property gives no batches.
            List<IEnumerable<string>> result = new List<IEnumerable<string>>();

            PropertyMapping mapping = _mappings.SingleOrDefault(x => x.Property == propertyName);
            if (mapping.Property == propertyName)
            {
                List<string> rec = _records.Select(r => r.Fields.Count > mapping.ColumnNumber ? r.Fields[mapping.ColumnNumber] : null).ToList();
                for (int i = 0; i < rec.Count; i += batchSize)
                {
                    IEnumerable<string> records = rec.Skip(i).Take(batchSize);
                    result.Add(records);
                }
                return result;
            }

            return new List<IEnumerable<string>>();
        }

        /// <summary>
        /// Get the specified property's column value that meets the requirements defined in the delegate.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <param name="validateValue">The record value validation.</param>
        /// <returns>field value</returns>
        protected string GetValidRecordValue(string propertyName, Predicate<string> validateValue)
        {
            // Returns the first value in any record, header included, that the predicate accepts,
            // or null when none match. The predicate may be handed null for records too short to
            // hold the column.
            return GetAllRecordValues(propertyName).FirstOrDefault(x => validateValue(x));
        }

        /// <summary>
        /// Get the specified property's column value that meets the requirements defined in the delegate or specified default value.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <param name="validateValue">The record value validation.</param>
        /// <param name="defaultValue">The default value if no valid value is found.</param>
        /// <returns>field value</returns>
        protected string GetValidRecordValue(string propertyName, Predicate<string> validateValue, string defaultValue)
        {
            return GetValidRecordValue(propertyName, validateValue) ?? defaultValue;
        }

        /// <summary>
        /// Sets the value of the record of the specified property.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <param name="value">The value to set.</param>
        protected void SetRecordValue(string propertyName, string value)
        {
            // Writes into the record at _lineCounter and does nothing when no mapping exists.
            // Unlike the indexed overload it does not check the record's length.
            if (_records == null || _mappings == null)
            {
                return;
            }

            PropertyMapping mapping = _mappings.SingleOrDefault(x => x.Property == propertyName);
            if (mapping.Property == propertyName)
            {
                _records.ElementAt(_lineCounter).Fields[mapping.ColumnNumber] = value;
            }
        }

        /// <summary>
        /// Sets the value of the record of the specified property using the record index.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <param name="recordIndex">Index of the record.</param>
        /// <param name="value">The value to set.</param>
        protected bool SetRecordValue(string propertyName, int recordIndex, string value)
        {
            // Returns whether the write happened: false for an unmapped property, an index past
            // the end, or a record too short for the column.
            if (_records == null || _mappings == null)
            {
                return false;
            }

            PropertyMapping mapping = _mappings.SingleOrDefault(x => x.Property == propertyName);
            if (mapping.Property == propertyName)
            {
                IRecord record = _records.Skip(recordIndex).FirstOrDefault();
                if (record != null && record.Fields.Count > mapping.ColumnNumber)
                {
                    record.Fields[mapping.ColumnNumber] = value;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Set all records' value in specified propery.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <param name="value">field value</param>
        protected bool SetRecordValues(string propertyName, string value)
        {
            // Writes the same value into this column of every record long enough to hold it. True
            // means the property is mapped, not that any record changed.
            PropertyMapping mapping = _mappings.SingleOrDefault(x => x.Property == propertyName);
            if (mapping.Property == propertyName)
            {
                foreach (var r in _records)
                {
                    if (r.Fields.Count > mapping.ColumnNumber)
                    {
                        r.Fields[mapping.ColumnNumber] = value;
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// SetRecordValue with ignore header record role.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <param name="value">field value.</param>
        protected bool SetDetailRecordValues(string propertyName, string value)
        {
            // Like SetRecordValues, but skips the first record so the header keeps its value.
            PropertyMapping mapping = _mappings.SingleOrDefault(x => x.Property == propertyName);
            if (mapping.Property == propertyName)
            {
                foreach (var r in _records.Skip(1))
                {
                    if (r.Fields.Count > mapping.ColumnNumber)
                    {
                        r.Fields[mapping.ColumnNumber] = value;
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Set detail record value in specified propery.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <param name="detailRecordIndex">detail record index</param>
        /// <param name="value">field value</param>
        protected bool SetDetailRecordValue(string propertyName, int detailRecordIndex, string value)
        {
            // Detail indexes start after the header, so detail 0 is record 1.
            return SetRecordValue(propertyName, detailRecordIndex + 1, value);
        }

        /// <summary>
        /// Gets the company preferences.
        /// </summary>
        /// <value>The company preferences.</value>
        protected IIntCompanyPreferences CompanyPreferences
        {
            get
            {
                // Resolved once and kept for the lifetime of this service. The shared cache is
                // tried first, and the preferences service only when the cache is absent or
                // returns null. OnBeforeImportData does not clear it.
                if (_companyPreferences != null)
                {
                    return _companyPreferences;
                }

                if (Cache != null)
                {
                    _companyPreferences = Cache.GetCompanyPreferences();
                }

                if (_companyPreferences != null)
                {
                    return _companyPreferences;
                }

                var pp = CompanyFile.Application.CreateService<ICompanyPreferencesService>(CompanyFile);
                _companyPreferences = (IIntCompanyPreferences)pp.GetPreferences();
                return _companyPreferences;
            }
        }

        /// <summary>
        /// Gets the company settings.
        /// </summary>
        /// <value>The company settings.</value>
        protected IIntCompanySettings CompanySettings
        {
            get
            {
                // Same lookup order and lifetime as CompanyPreferences.
                if (_companySettings != null)
                {
                    return _companySettings;
                }

                if (Cache != null)
                {
                    _companySettings = Cache.GetCompanySettings();
                }

                if (_companySettings != null)
                {
                    return _companySettings;
                }

                var pp = CompanyFile.Application.CreateService<ICompanySettingsService>(CompanyFile);
                _companySettings = (IIntCompanySettings)pp.GetSettings();
                return _companySettings;
            }
        }

        /// <summary>
        /// Get user preference.
        /// </summary>
        protected IUserPreferences UserPreferences
        {
            get
            {
                // Not cached; each access asks the service for the current user's preferences.
                return CompanyFile.Application.CreateService<IUserPreferencesService>(CompanyFile).GetPreferences(CompanyFile.CurrentUser.Id);
            }
        }

        protected bool ValidationCard(ref string value, ImportRuleArgs e) {
            // The lookup runs once per group. Calls for the other card columns return true with
            // their value untouched, because the first call has already rewritten every card
            // column. A failed lookup also sets the flag, so its error is reported only once.
            if (_cardValidated) return true;

            _cardValidated = true;
            _currentCard = null;

            // all applicable fields
            string lastnameRaw = GetRecordValue(PROPERTY_LAST_NAME, 0, "");
            // All four identifiers are read from the header record, whichever record triggered the
            // rule.
            string firstnameRaw = GetRecordValue(PROPERTY_FIRST_NAME, 0, "");
            string recordidRaw = GetRecordValue(PROPERTY_RECORD_ID, 0, "");
            string cardidRaw = GetRecordValue(PROPERTY_CARD_ID, 0, "");

            // verify required fields
            if (String.IsNullOrEmpty(lastnameRaw))
            {
                // An error is raised only when every identifier is missing: no last name, no card
                // id ("*None" counts as none) and no record id. The message follows the chosen
                // IdentifyBy. With any one identifier present the lookup proceeds.
                if (string.IsNullOrEmpty(cardidRaw) || cardidRaw == "*None")
                {
                    if (string.IsNullOrEmpty(recordidRaw))
                    {
                        switch (IdentifyBy)
                        {
                            case IdentifyBy.Name:
                                e.Result.Code = ValidationCodes.Import_SuppierLastNameRequired;
                                break;
                            case IdentifyBy.CardId:
                                e.Result.Code = ValidationCodes.Import_SuppierCardIdRequired;
                                break;
                            case IdentifyBy.RecordId:
                                e.Result.Code = ValidationCodes.Import_SuppierRecordIdRequired;
                                break;
                            default:
                                e.Result.Code = ValidationCodes.InternalValidationResult;
                                break;
                        }
                        return false;
                    }
                }
            }

            // Find the card.
            var cards = GetSupplierCards(lastnameRaw, firstnameRaw, cardidRaw, recordidRaw.ToInteger());

            // If we didn't find the card, Error.
            if (cards.IsNullOrEmpty())
            {
                // With no match, the field and every card column in all records are blanked, so no
                // raw identifier reaches the formatter.
                value = "";
                UpdateAllCardRelatedFields("");

                e.Result.Code = ValidationCodes.Import_SupplierSearchFail;
                return false;
            }

            // Found Multiple Cards, Error.
            if (cards.HasMoreThanOneItem())
            {
                // Several matching suppliers also count as failure and blank the card columns the
                // same way.
                value = "";
                UpdateAllCardRelatedFields("");

                e.Result.Code = ValidationCodes.Import_SupplierSearchMultiple;
                return false;
            }

            // Set the card.
            _currentCard = cards.Single() as ISupplier;
            // The supplier's id replaces the raw identifier in this field and in all card columns
            // of every record. _currentCard is kept for later rules in the group.
            value = _currentCard.Id.ToString();
            UpdateAllCardRelatedFields(value);

            return true;
        }

        private IList<IIntCard> GetSupplierCards(string lastnameRaw, string firstnameRaw, string cardidRaw, int? recordidRaw) {
            // Narrows the candidates by each supplied identifier in turn: name, then record id,
            // then card id. Each step either seeds the empty list or filters the existing one. An
            // identifier that matches nothing, or matches a non-supplier, ends with an empty list.
            // Example: a name matching suppliers 7 and 9 plus record id 9 leaves only card 9, and
            // a card id that card 9 does not carry then empties the list.
            var cards = new List<IIntCard>();

            var cardService = CompanyFile.Application.CreateService<IIntCardService>(CompanyFile);

            // Get all cards with given last/first name.
            if (!String.IsNullOrEmpty(lastnameRaw)) {
                // Last names over 50 characters or first names over 20 are rejected without a
                // query, returning no cards.
                if (lastnameRaw.Length > 50 || firstnameRaw.Length > 20) {
                    return cards;
                }

                // Name matches are kept only if they are suppliers; if none are found the search
                // ends.
                cards.AddRange(cardService.GetCardsByName(firstnameRaw, lastnameRaw).Where(x => x.Type == CardType.Supplier));

                if (cards.Count == 0) {
                    return cards;
                }
            }

            // Get a card given a recordid.
            if (recordidRaw.HasValue) {
                // A record id that exists but is not a supplier gives no match. Otherwise it seeds
                // an empty list, or keeps only the name matches with that id.
                var card = cardService.GetItemById(recordidRaw.Value);

                if (card == null || card.Type != CardType.Supplier) {
                  return new List<IIntCard>();
                }

                if (cards.Count == 0) {
                    cards.Add(card as IIntCard);
                } else {
                    cards.RemoveItems(c => (c.Id != card.Id));

                    if (cards.Count == 0) {
                        return cards;
                    }
                }
            }

            // Get a card given a cardid.
            if (!String.IsNullOrEmpty(cardidRaw)) {
                if (cards.Count == 0) {
                    // "*None" is not looked up directly; it is compared with the identifier of
                    // every supplier, and all suppliers that carry it are kept.
                    if (cardidRaw == "*None") {
                        cards.AddRange(cardService.GetAllSuppliers().Where(x => x.Identifier == cardidRaw).Cast<IIntCard>());
                    } else {
                        var card = cardService.GetCardByIdentifier(cardidRaw);

                        if (card == null || card.Type != CardType.Supplier) {
                            return new List<IIntCard>();
                        }

                        cards.Add(card as IIntCard);
                    }
                } else {
                    // When earlier steps left candidates, the card id only filters them, and the
                    // result is returned as it stands.
                    cards.RemoveItems(c => (c.Identifier != cardidRaw));

                    return cards;
                }
            }

            return cards;
        }

        private void UpdateAllCardRelatedFields(string value) {
            // Writes the same value into both name columns and both id columns, first in the
            // record at _lineCounter and then in every detail record, so header and details agree
            // on the supplier.
            SetRecordValue(PROPERTY_LAST_NAME, value);
            SetDetailRecordValues(PROPERTY_LAST_NAME, value);
            SetRecordValue(PROPERTY_FIRST_NAME, value);
            SetDetailRecordValues(PROPERTY_FIRST_NAME, value);
            SetRecordValue(PROPERTY_CARD_ID, value);
            SetDetailRecordValues(PROPERTY_CARD_ID, value);
            SetRecordValue(PROPERTY_RECORD_ID, value);
            SetDetailRecordValues(PROPERTY_RECORD_ID, value);
        }

        protected bool ValidatePONumber(ref string value, ImportRuleArgs e)
        {
            // The PO number is a header field; detail records have it blanked and always pass.
            if (e.RecordIndex != 0)
            {
                value = string.Empty;
                return true;
            }

            if (!string.IsNullOrEmpty(value))
            {
                // Kept to 13 characters with a warning; for example, the 16 characters
                // "ABCDEFGHIJKLMNOP" become "ABCDEFGHIJKLM".
                if (value.Length > 13)
                {
                    value = value.Remove(13);
                    e.SetWarningCode(ValidationCodes.Import_PONumberTruncated);
                }

                bool warnOnDup = CompanyPreferences.WarnDuplicatePO;
                bool warnDupPur = CompanyPreferences.DuplicatePurchaseWarningType == PreferencesWarnForDuplicateOnPurchasesAction.WarnOnDuplicatePONumber ||
                                  CompanyPreferences.DuplicatePurchaseWarningType == PreferencesWarnForDuplicateOnPurchasesAction.WarnOnDuplicatePONumberAndSupplierInvoice;
                // The duplicate check runs when the company warns on duplicate POs, or when the
                // mode is anything but Warn. In Skip mode a duplicate blanks the field and sets an
                // error, which stops the group being inserted. In other modes it warns only when
                // the duplicate-warning preference covers PO numbers.
                if (warnOnDup || Mode != DuplicateCheckMode.Warn)
                {
                    if (IsDuplicatedPONumber(value))
                    {
                        if (Mode == DuplicateCheckMode.Skip)
                        {
                            value = String.Empty;
                            e.SetErrorCode(ValidationCodes.Import_MatchFoundSkipRecord);
                            return false;
                        }
                        else if (warnDupPur)
                        {
                            e.SetWarningCode(ValidationCodes.Import_DuplicatePONumber);
                            return false;
                        }
                    }
                }
            }

            // Returns false whenever any code was set, so a truncation alone also reports the rule
            // as failed while keeping the shortened value.
            return e.Result.Code == ValidationCodes.None;
        }

        protected bool ValidationDateInvoices(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                value = string.Empty;
                return true;
            }

            if (!string.IsNullOrEmpty(value))
            {
                // Parsed with the company file's culture. An unparseable date is an error but
                // keeps its text. A date before the data conversion date or before the lock period
                // date is blanked and reported as an error. Empty dates pass.
                DateTime? convertedDate = value.ToDateTime(CompanyFile.Culture.CultureInfo);
                IAccountingProperties ap = Cache.GetAccountingProperties();
                if (convertedDate == null)
                {
                    e.Result.Code = ValidationCodes.FieldTypeIsInvalidForDateInvoices;
                    return false;
                }
                else if (((DateTime)convertedDate) < ap.ConvertDate)
                {
                    value = String.Empty;
                    e.Result.Code = ValidationCodes.DateInvoicesIsPriorToDataConversionDate;
                    return false;
                }
                else if (((DateTime)convertedDate) < CompanyFile.LockPeriodDate(CompanyPreferences))
                {
                    value = String.Empty;
                    e.Result.Code = ValidationCodes.DateInvoicesIsInLockPeriod;
                    return false;
                }
            }
            return true;
        }

        protected bool ValidateSupplierInvoiceNumber(ref string value, ImportRuleArgs e)
        {
            // Header only, like the PO number.
            if (e.RecordIndex != 0)
            {
                value = string.Empty;
                return true;
            }

            if (!string.IsNullOrEmpty(value))
            {
                // Truncated to 20 characters with a warning.
                if (value.Length > 20)
                {
                    value = value.Remove(20);
                    e.SetWarningCode(ValidationCodes.Import_SupplierInvoiceTruncated);
                }

                bool warnOnDup = CompanyPreferences.WarnDuplicatePO;
                bool warnDupPurchase = CompanyPreferences.DuplicatePurchaseWarningType == PreferencesWarnForDuplicateOnPurchasesAction.WarnOnDuplicateSupplierInvoice ||
                                       CompanyPreferences.DuplicatePurchaseWarningType == PreferencesWarnForDuplicateOnPurchasesAction.WarnOnDuplicatePONumberAndSupplierInvoice;
                // Uses the same preference test as ValidatePONumber, but the duplicate check is
                // made per supplier and so needs _currentCard; until ValidationCard has resolved a
                // supplier the check is skipped. In Skip mode a duplicate is an error that blanks
                // the value.
                if (warnOnDup || Mode != DuplicateCheckMode.Warn)
                {
                    if (_currentCard != null && IsDuplicateSupplierInvoice(value, _currentCard.Id))
                    {
                        if (Mode == DuplicateCheckMode.Skip)
                        {
                            value = String.Empty;
                            e.SetErrorCode(ValidationCodes.Import_SupplierInvoiceNumberDuplicate);
                            return false;
                        }
                        else if (warnDupPurchase)
                        {
                            e.SetWarningCode(ValidationCodes.Import_DuplicateSupplierInvoice);
                            return false;
                        }
                    }
                }
            }

            return e.Result.Code == ValidationCodes.None;
        }

        protected bool ValidateInclusive(ref string value, ImportRuleArgs e)
        {
            // Any non-empty text, even "N", becomes "X"; empty stays empty.
            value = string.IsNullOrEmpty(value) ? String.Empty : "X";
            return true;
        }

        protected bool ValidateDeliveryStatus(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                value = string.Empty;
                return true;
            }

            // An empty value also fails, so a header with no delivery status is blanked and
            // reported. This rule is not among the common rules registered above.
            if (!VALID_DELIVERYSTATUS.Contains(value))
            {
                value = String.Empty;
                e.Result.Code = ValidationCodes.Import_OrderDeliveryStatus;
                return false;
            }
            return true;
        }

        protected bool ValidateJournalMemo(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                value = string.Empty;
                return true;
            }

            // Memos over 255 characters are cut to 255, and the rule reports failure while keeping
            // the shortened text.
            if (!string.IsNullOrEmpty(value) && value.Length > 255)
            {
                value = value.Remove(255);
                e.Result.Code = ValidationCodes.JournalMemoFieldWasTruncated;
                return false;
            }
            return true;
        }

        protected bool ValidateDescription(ref string value, ImportRuleArgs e)
        {
            // Unlike most rules here, this applies to every record, header and details alike; text
            // over 1000 characters is cut to 1000.
            if (!string.IsNullOrEmpty(value) && value.Length > 1000)
            {
                value = value.Remove(1000);
                e.Result.Code = ValidationCodes.Import_OrderDescription;
                return false;
            }
            return true;
        }

        protected bool ValidateJob(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // A known job identifier is replaced by the job's id; an unknown one is blanked
                // with a no-match code. An empty job fails only when the company preference warns
                // on transactions without a job.
                var job = GetJobByIdentifier(value);
                if (job == null)
                {
                    value = string.Empty;
                    e.Result.Code = ValidationCodes.Import_JobNoMatch;
                    return false;
                }
                else
                {
                    value = job.Id.ToString();
                }
            }
            else
            {
                if(CompanyPreferences.WarnTransactionNoJobAssigned)
                {
                    e.Result.Code = ValidationCodes.NoJobAssignedWarnIsActive;
                    return false;
                }
            }

            return e.Result.Code == ValidationCodes.None;
        }

        protected bool ValidateTax(ref string value, ImportRuleArgs e)
        {
            // For this record, notes which of the GST, non-GST and import duty amounts are
            // non-zero, and pairs each category with the code to report when the tax code does not
            // fit it. The amounts come from the same record, are parsed as foreign when the group
            // is foreign, and default to 0.
            var taxHelper = new TaxCodeHelper(Cache.GetItemMap<ITaxCode>());
            var taxLogic = new List<Tuple<TaxCodeCategory?, bool?, ValidationCodes?>>();
            bool isForeign = IsForeignCurrencyTransaction(e.RecordIndex);
            bool hasGst = GetRecordValue(PROPERTY_GST_AMOUNT, e.RecordIndex, "").ToAmount(isForeign, 0) != 0;
            bool hasNonGst = GetRecordValue(PROPERTY_NON_GST_AMOUNT, e.RecordIndex, "").ToAmount(isForeign, 0) != 0;
            bool hasLct = GetRecordValue(PROPERTY_IMPORT_DUTY_AMOUNT, e.RecordIndex, "").ToAmount(isForeign, 0) != 0;

            taxLogic.Add(new Tuple<TaxCodeCategory?, bool?, ValidationCodes?>(TaxCodeCategory.Gst, hasGst, ValidationCodes.TaxCode_MustNotBeGst));
            taxLogic.Add(new Tuple<TaxCodeCategory?, bool?, ValidationCodes?>(TaxCodeCategory.NonGst, hasNonGst, ValidationCodes.TaxCode_MustNotBeNonGst));
            taxLogic.Add(new Tuple<TaxCodeCategory?, bool?, ValidationCodes?>(TaxCodeCategory.Lct, hasLct, ValidationCodes.TaxCode_MustNotBeLct));

            if (!String.IsNullOrEmpty(value))
            {
                // The helper judges the code against those three rules. Any failure blanks the
                // code and all tax amount columns of this record before the error is set.
                var code = taxHelper.ValidateTaxCodeType(taxLogic, value, ImportType.Purchase, !IsPremierFileFormat);

                if (code != ValidationCodes.None)
                {
                    value = String.Empty;
                    SetTaxAmountFields(e.RecordIndex, "");
                    e.SetErrorCode(code);
                    return false;
                }
            }
            else if (hasGst || hasNonGst || hasLct)
            {
                // No code but some component amount: the rule passes and leaves the code blank.
                return true;
            }

            // A known code is replaced by its id. An unknown code, or an empty one with no
            // amounts, is left as it was.
            var taxCode = GetTaxCodeByCode(value);
            if (taxCode != null)
            {
                value = taxCode.Id.ToString();
            }

            return true;
        }

        private IEnumerable<ITaxCode> GetChildTaxCodes(ITaxCode taxCode)
        {
            // A composite code with children expands into its child codes, looked up by id; any
            // other code stands for itself. Null gives an empty list, so the Has...TaxComponent
            // checks then return false.
            if (taxCode == null || taxCode.CodeType != TaxCodeType.Composite || taxCode.Children == null || taxCode.Children.Count == 0)
            {
                return taxCode == null ? new ITaxCode[0] : new[] { taxCode };
            }

            return taxCode.Children.Select(GetTaxCodeById);
        }

        private void SetTaxAmountFields(int recordIndex, string value)
        {
            // Sets or clears the effective, GST, non-GST and import duty amount columns of one
            // record together.
            SetRecordValue(PROPERTY_TAX_AMOUNT, recordIndex, value);
            SetRecordValue(PROPERTY_GST_AMOUNT, recordIndex, value);
            SetRecordValue(PROPERTY_NON_GST_AMOUNT, recordIndex, value);
            SetRecordValue(PROPERTY_IMPORT_DUTY_AMOUNT, recordIndex, value);
        }

        protected bool ValidateTaxAmount(ref string value, ImportRuleArgs e)
        {
            // An empty value means zero.
            if (string.IsNullOrEmpty(value))
            {
                value = "0";
                return true;
            }

            bool foreignCurrencyTransaction = IsForeignCurrencyTransaction(e.RecordIndex);
            decimal? amount = value.ToAmount(foreignCurrencyTransaction);
            // Text that does not parse, or that exceeds MaximumApplicableAmount, is blanked and
            // reported as an error.
            if (amount == null || amount > TransactionUtilities.MaximumApplicableAmount)
            {
                value = String.Empty;
                e.SetErrorCode(ValidationCodes.Import_TaxAmountInvalid);
                return false;
            }
            // A foreign-currency record may carry no tax amount; any non-zero value is an error.
            if (foreignCurrencyTransaction && amount != 0)
            {
                value = String.Empty;
                e.SetErrorCode(ValidationCodes.Import_TaxAmountInvalid);
                return false;
            }

            // Stored with four decimals: 12.5 becomes "12.5000" and 12.34567 becomes "12.3457".
            value = RoundCurrency(amount.Value);
            return true;
        }

        protected virtual bool ValidatePurchaseStatus(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                value = string.Empty;
                return true;
            }

            // Anything other than Q, O or B is rewritten to B, including lower case and empty
            // values; detail records were already blanked above.
            if (value != "Q" && value != "O" && value != "B")
            {
                value = "B";
            }

            return true;
        }

        protected bool ValidatePaymentTerms(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                value = string.Empty;
                return true;
            }

            // Only terms codes that IsInRange(0, 5) accepts are kept; anything else is blanked
            // with an error.
            if (!value.IsInRange(0, 5))
            {
                value = string.Empty;
                e.Result.Code = ValidationCodes.PaymentTermsMustBeOneOfTheValues;
                return false;
            }
            return true;
        }

        protected bool ValidateDiscountDays(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                value = string.Empty;
                return true;
            }

            // The allowed day range depends on the payment terms in the header. Codes 0, 1, 2 and
            // 4 allow 0 to 999 days; codes 3 and 5 allow 1 to 31. An out-of-range or unparsable
            // value becomes the minimum, so terms 3 with "45" gives "1". Terms outside 0 to 5
            // blank the field.
            int paymentTerm = GetRecordValue(PROPERTY_PAYMENT_DUE, "").ToInteger(-1);

            // date validation occurs inside terms validation
            if (paymentTerm >= 0 && paymentTerm <= 5)
            {
                int minDays = 0, maxDays = 0;
                if (paymentTerm == 0 || paymentTerm == 1 || paymentTerm == 2 || paymentTerm == 4)
                {
                    minDays = 0;
                    maxDays = 999;
                }
                else
                {
                    minDays = 1;
                    maxDays = 31;
                }

                int days = value.ToInteger(-1);
                if (days < minDays || days > maxDays)
                {
                    value = minDays.ToString();
                    e.Result.Code = ValidationCodes.DiscountDaysFieldCouldHaveBeenTruncated;
                    return false;
                }
            }
            else
            {
                value = string.Empty;
            }
            return true;
        }

        protected bool ValidateBalanceDueDays(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                value = string.Empty;
                return true;
            }

            // Same ranges as ValidateDiscountDays, but the fallback is 0 for terms 0, 1, 2 and 4
            // and 31 for terms 3 and 5; for example, terms 5 with "0" becomes "31".
            int paymentTerm = GetRecordValue(PROPERTY_PAYMENT_DUE, "").ToInteger(-1);

            // date validation occurs inside terms validation
            if (paymentTerm >= 0 && paymentTerm <= 5)
            {
                int minDays = 0, maxDays = 0, defaultVal = 0;
                if (paymentTerm == 0 || paymentTerm == 1 || paymentTerm == 2 || paymentTerm == 4)
                {
                    minDays = 0;
                    maxDays = 999;
                    defaultVal = 0;
                }
                else
                {
                    minDays = 1;
                    maxDays = 31;
                    defaultVal = 31;
                }

                int days = value.ToInteger(-1);
                if (days < minDays || days > maxDays)
                {
                    value = defaultVal.ToString();
                    e.Result.Code = ValidationCodes.BalanceDueDaysFieldCouldHaveBeenTruncated;
                    return false;
                }
            }
            else
            {
                value = string.Empty;
            }

            return true;
        }

        protected bool ValidateDiscount(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                value = string.Empty;
                return true;
            }

            if (GetRecordValue(PROPERTY_PAYMENT_DUE, "").IsInRange(0, 5))
            {
                // Rounded to two places with Decimal.Round's default banker's rounding. Text that
                // ToDecimal cannot convert falls back to -1. A result outside 0 to 99.99 becomes
                // "0"; otherwise it is written with two decimals, so "12.3" becomes "12.30" and
                // "150" becomes "0".
                decimal newDiscount = Decimal.Round(value.ToDecimal(-1), 2);
                if (newDiscount < 0 || newDiscount > 99.99M)
                {
                    value = "0";
                    e.Result.Code = ValidationCodes.PercentDiscountValueWasRounded;
                    return false;
                }

                value = newDiscount.ToString("0.00");
            }
            else
            {
                value = string.Empty;
                // not need to return an errormessage, becaus tht does not changes, the discount is stil 
                // accepted by our validator.
            }

            return true;
        }

        protected bool ValidateAmountPaid(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                value = string.Empty;
                return true;
            }

            // Checks run in order and the first hit wins. Empty becomes "0", and unparsable or
            // over-maximum text is an error. A non-zero amount on a quote, a negative amount, or
            // any amount on a debit memo is reset to "0" with a warning. A valid amount is written
            // with ToString, not RoundCurrency.
            if (string.IsNullOrEmpty(value))
            {
                value = "0";
                return true;
            }

            bool isForeign = IsForeignCurrencyTransaction(e.RecordIndex);
            decimal? paidAmount = value.ToAmount(isForeign);

            // amount paid is too long
            if (paidAmount == null || paidAmount.Value > TransactionUtilities.MaximumApplicableAmount)
            {
                value = string.Empty;
                e.SetErrorCode(ValidationCodes.PaidAmountIsInvalid);
                return false;
            }

            // The status is read from the record at _lineCounter, which is the header here, and
            // compared with an exact "Q".
            if (GetRecordValue(PROPERTY_PURCHASE_STATUS, "") == "Q" && paidAmount.Value != 0)
            {
                value = "0";
                e.SetWarningCode(ValidationCodes.PaidAmountHigherThanDocumentAmount);
                return false;
            }

            // amount paid is negative
            if (paidAmount.Value < 0)
            {
                value = "0";
                e.SetWarningCode(ValidationCodes.PaidAmountNegative);
                return false;
            }

            // if this purchase invoice is a Debit Memo, No Payments Are Allowed
            if (IsDebitMemo(isForeign) && paidAmount.Value != 0)
            {
                value = "0";
                e.SetWarningCode(ValidationCodes.PaidAmountNotAllowed);
                return false;
            }

            value = paidAmount.ToString();
            return true;
        }

        protected bool ValidateCategory(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                value = string.Empty;
                return true;
            }

            // Three cases. With tracking off, any category is rejected. With tracking on and a
            // category required, a known category is demanded and a missing one is an error. With
            // tracking on but optional, a given value is checked for length, existence and
            // uniqueness, with warnings only.
            if (!CompanyPreferences.TrackCategories)
            {
                if (!String.IsNullOrEmpty(value))
                {
                    value = string.Empty;
                    e.Result.Code = ValidationCodes.TrackByCategoryIsDisabled;
                    return false;
                }
            }
            else if (CompanyPreferences.RequireCategory == PreferencesUseCategoryTrackingAction.Enabled)
            {
                var category = GetCategoryByIdentifier(value);

                if (category == null)
                {
                    value = string.Empty;
                    e.SetErrorCode(ValidationCodes.NoCategoryAssignedAndRqReq);
                    return false;
                }

                // Every record's category column is resolved. If any names a different category
                // from the header's, the header keeps its id but a warning reports multiple
                // categories.
                if (GetAllRecordValues(PROPERTY_CATEGORY).Select(x => GetCategoryByIdentifier(x)).Any(x => x != null && x.Id != category.Id))
                {
                    value = category.Id.ToString();
                    e.SetWarningCode(ValidationCodes.MultipleCategoryAssignedAndRqReq);
                    return false;
                }

                value = category.Id.ToString();
            }
            else if (!String.IsNullOrEmpty(value))
            {
                // Identifiers over 15 characters are dropped with a warning before any lookup.
                if (value.Length > 15)
                {
                    value = string.Empty;
                    e.SetWarningCode(ValidationCodes.CategoryIsTooLong);
                    return false;
                }

                var category = GetCategoryByIdentifier(value);

                if (category == null)
                {
                    value = string.Empty;
                    e.SetWarningCode(ValidationCodes.CategoryDoNotExist);
                    return false;
                }

                if (GetAllRecordValues(PROPERTY_CATEGORY).Select(x => GetCategoryByIdentifier(x)).Any(x => x != null && x.Id != category.Id))
                {
                    value = category.Id.ToString();
                    e.SetWarningCode(ValidationCodes.MultipleCategoryAssignedAndRqReq);
                    return false;
                }

                value = category.Id.ToString();
            }

            return true;
        }

        protected bool IsForeignCurrencyTransaction(int index)
        {
            // A record is foreign only when it names a currency other than the local currency code
            // and multi-currency is on. No currency, a blank one, or an exact match of the local
            // code counts as local; the comparison is case-sensitive.
            string currencyCode = GetRecordValue(PROPERTY_CURRENCY_CODE, index, null);
            if (string.IsNullOrWhiteSpace(currencyCode))
            {
                return false;
            }
            else
            {
                if (currencyCode.Equals(CompanySettings.LocalCurrencyFormat.CurrencyCode))
                {
                    return false;
                }

                else
                {
                    return CompanyPreferences.UseMultiCurrency;
                }
            }

        }

        protected bool ValidateAccount(ref string value, ImportRuleArgs e)
        {
            // This rule is not among the common rules here. A given account must pass the
            // identifier format, exist, not be a header account and carry no foreign currency; it
            // is then replaced by its id.
            if (!string.IsNullOrEmpty(value))
            {
                var accountNumber = value;
                // Alpha identifiers only have their length checked. Numeric ones must format
                // through GetFormattedAccountNumber, and the raw text must be one digit, an
                // optional hyphen and four digits, so "1-1200" and "11200" pass but "1-120" fails.
                if (UseAlphaAccountidentifier(CompanyFile))
                {
                    if (!AccountUtility.VerifyAlphaAccountIdentifierLength(accountNumber))
                    {
                        value = string.Empty;
                        e.Result.Code = ValidationCodes.Import_InvalidAccountIdentifier;
                        return false;
                    }
                }
                else
                {
                    accountNumber = AccountUtility.GetFormattedAccountNumber(value);

                    if (accountNumber == null || !Regex.IsMatch(value, @"^(\d{1}-?\d{4})$"))
                    {
                        value = string.Empty;
                        e.Result.Code = ValidationCodes.Import_InvalidAccountIdentifier;
                        return false;
                    }
                }

                var account = AccountService.GetAccountByIdentifier(accountNumber);

                if (account == null || account.IsHeader)
                {
                    value = string.Empty;
                    e.Result.Code = ValidationCodes.AccountDoesNotExist;
                    return false;
                }

                if (account.ForeignCurrencyId != null)
                {
                    value = string.Empty;
                    e.Result.Code = ValidationCodes.Import_PurchasesLineAccountDoesNotAcceptsForeignCurrency;
                    return false;
                }
                else
                {
                    value = account.Id.ToString();
                }
            }
            else
            {
                // An empty account is allowed only when the record's amount is zero.
                decimal amount = GetRecordValue(PROPERTY_AMOUNT, e.RecordIndex, "").ToAmount(IsForeignCurrencyTransaction(e.RecordIndex), 0);
                if (amount != 0)
                {
                    value = string.Empty;
                    e.Result.Code = ValidationCodes.AccountNumberIsMandatory;
                    return false;
                }
            }

            return true;
        }

        protected bool ValidateAmount(ref string value, ImportRuleArgs e)
        {
            // Unlike the tax and freight rules, there is no empty check before parsing. A valid
            // amount is stored with four decimals.
            decimal? amount = value.ToAmount(IsForeignCurrencyTransaction(e.RecordIndex));

            if (amount == null || amount.Value > TransactionUtilities.MaximumApplicableAmount)
            {
                value = string.Empty;
                e.Result.Code = ValidationCodes.AmountWasInvalid;
                return false;
            }

            value = RoundCurrency(amount.Value);
            return true;
        }

        protected bool ValidateComment(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                value = string.Empty;
                return true;
            }

            // Comments over 2000 characters are cut to 2000, and the rule reports failure.
            if (!string.IsNullOrEmpty(value) && value.Length > 2000)
            {
                value = value.Remove(2000);
                e.Result.Code = ValidationCodes.Import_CommentTruncated;
                return false;
            }

            return true;
        }

        protected bool ValidateShippingDate(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                value = string.Empty;
                return true;
            }

            if (!string.IsNullOrEmpty(value))
            {
                // Only whether the date parses under the company culture is checked; the text
                // itself is kept.
                DateTime? convertedValue = value.ToDateTime(CompanyFile.Culture.CultureInfo);
                if (convertedValue == null)
                {
                    value = string.Empty;
                    e.Result.Code = ValidationCodes.Import_ShippingDateBad;
                    return false;
                }
            }

            return true;
        }

        protected bool ValidationAddress(ref string value, ImportRuleArgs e)
        {
            // The four address columns are joined once, on the first address rule of the header.
            // Later calls, and all detail records, get an empty value.
            if (_addressLineValidated || e.RecordIndex != 0)
            {
                value = string.Empty;
                return true;
            }

            _addressLineValidated = true;

            // all applicable fields
            string lineOne = GetRecordValue(PROPERTY_ADDR_LINE1, "") ?? "";
            string lineTwo = GetRecordValue(PROPERTY_ADDR_LINE2, "") ?? "";
            string lineThree = GetRecordValue(PROPERTY_ADDR_LINE3, "") ?? "";
            string lineFour = GetRecordValue(PROPERTY_ADDR_LINE4, "") ?? "";

            // Lines are joined with CRLF and trimmed, so blank trailing lines vanish: "Unit 4",
            // "", "", "" gives "Unit 4". Over 255 characters the text is cut to 255 and a code is
            // set, but the text is still kept.
            string addressRaw = String.Format("{0}\r\n{1}\r\n{2}\r\n{3}", lineOne, lineTwo, lineThree, lineFour).Trim();
            if (addressRaw.Length > 255)
            {
                addressRaw = addressRaw.Remove(255);
                e.Result.Code = ValidationCodes.Import_ShippingAddressTruncated;
            }

            value = addressRaw;
            // The combined address is written into all four columns of the record at _lineCounter.
            SetRecordValue(PROPERTY_ADDR_LINE1, value);
            SetRecordValue(PROPERTY_ADDR_LINE2, value);
            SetRecordValue(PROPERTY_ADDR_LINE3, value);
            SetRecordValue(PROPERTY_ADDR_LINE4, value);

            return e.Result.Code == ValidationCodes.None;
        }

        protected bool ValidateShippingMethod(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                value = string.Empty;
                return true;
            }

            if (!string.IsNullOrEmpty(value))
            {
                // A description over 20 characters is cut to 20 before lookup, so it can only
                // match a method whose description is exactly those 20 characters. Even then the
                // rule reports failure, because the truncation code stays set.
                if (value.Length > 20)
                {
                    value = value.Remove(20);
                    e.Result.Code = ValidationCodes.Import_ShippingMethodTruncated;
                }

                // Matched by exact description; a match is replaced by the method's id.
                var sm = GetShippingMethodByDesc(value);
                if (sm == null)
                {
                    value = string.Empty;
                    e.Result.Code = ValidationCodes.Import_ShippingMethodNotFound;
                    return false;
                }
                else
                {
                    value = sm.Id.ToString();
                }
            }

            return e.Result.Code == ValidationCodes.None;
        }

        protected bool ValidateFreightAmount(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                value = string.Empty;
                return true;
            }

            // A given freight amount must parse and stay within the maximum, and is then stored
            // with four decimals. An empty freight amount alongside a tax-inclusive freight amount
            // reports the same code.
            if (!string.IsNullOrEmpty(value))
            {
                var amount = value.ToAmount(IsForeignCurrencyTransaction(e.RecordIndex));

                if (amount == null || amount.Value > TransactionUtilities.MaximumApplicableAmount)
                {
                    value = string.Empty;
                    e.Result.Code = ValidationCodes.Import_FreightAmountTooBig;
                    return false;
                }

                value = RoundCurrency(amount.Value);
            }
            else if (!String.IsNullOrEmpty(GetRecordValue(PROPERTY_INCLUSIVE_TAX_FREIGHT_AMOUNT, "")))
            {
                e.Result.Code = ValidationCodes.Import_FreightAmountTooBig;
                return false;
            }

            return true;
        }

        protected bool ValidateFreightTax(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex != 0)
            {
                value = string.Empty;
                return true;
            }

            // Works on the header only. It first decides which freight amounts are present. It
            // then checks an explicit freight tax code, or, for Premier files with no code, picks
            // the supplier's default freight tax code to suit the amounts.
            bool isForeign = IsForeignCurrencyTransaction(e.RecordIndex);
            // hasValue treats empty as absent. For a foreign group it also rewrites the parsed
            // amount into the column at _lineCounter in general format. A non-empty value that
            // does not parse counts as present, because a null amount compares unequal to zero.
            Func<string, bool> hasValue = property =>
            {
                string fieldValue = GetRecordValue(property, e.RecordIndex, "");
                if (String.IsNullOrEmpty(fieldValue)) return false;
                decimal? amount = fieldValue.ToAmount(isForeign);
                if (amount != null && isForeign)
                {
                    SetRecordValue(property, ((decimal)amount).ToString("G"));
                }
                return amount != 0;
            };

            bool hasFreightAmount = hasValue(PROPERTY_FREIGHT_AMOUNT);
            bool hasFreightGst = hasValue(PROPERTY_FREIGHT_GST_AMOUNT);
            bool hasFreightNonGst = hasValue(PROPERTY_FREIGHT_NON_GST_AMOUNT);
            bool hasFreightLct = hasValue(PROPERTY_FREIGHT_IMPORT_DUTY_AMOUNT);

            if (!string.IsNullOrEmpty(value))
            {
                // A code longer than 3 characters, or with characters other than letters, digits
                // and hyphens, is rejected, and so is an unknown code. Either case clears the
                // freight tax code and all freight tax amount columns, with a warning.
                if (value.Length > 3 || !Regex.IsMatch(value, @"^[a-zA-Z0-9\-]*$"))
                {
                    value = "";
                    SetFreightTaxAmountFields("");
                    e.SetWarningCode(ValidationCodes.Import_FreightTaxCodeInvalid);
                    return false;
                }

                var taxCode = GetTaxCodeByCode(value);

                if (taxCode == null)
                {
                    value = "";
                    SetFreightTaxAmountFields("");
                    e.SetWarningCode(ValidationCodes.NOT_A_VALID_TAX_CODE);
                    return false;
                }

                // Premier files also check the code's components against the amounts. Non-GST and
                // GST amounts need matching components, an import duty amount needs an import duty
                // component, and a luxury car tax component is rejected. Only the import duty case
                // clears the amounts; the others keep the code text and set an error.
                if (IsPremierFileFormat)
                {
                    var childTaxCodes = GetChildTaxCodes(taxCode);

                    if (hasFreightNonGst && !HasNonGstTaxComponent(childTaxCodes))
                    {
                        e.SetErrorCode(ValidationCodes.TaxCode_MustNotBeGst);
                        return false;
                    }

                    if (hasFreightGst && !HasGstTaxComponent(childTaxCodes))
                    {
                        e.SetErrorCode(ValidationCodes.Import_TaxCodeMustBeGst);
                        return false;
                    }

                    if (hasFreightLct && !HasImportDutyTaxComponent(childTaxCodes))
                    {
                        value = "";
                        SetFreightTaxAmountFields("");
                        e.SetWarningCode(ValidationCodes.Import_TaxCodeMustBeImportDuty);
                        return false;
                    }

                    if (HasLctTaxComponent(childTaxCodes))
                    {
                        e.SetErrorCode(ValidationCodes.Import_TaxCodeMustNotBeLct);
                        return false;
                    }
                }

                value = taxCode.Id.ToString();
            }
            else if (IsPremierFileFormat)
            {
                // With no code in a Premier file, nothing is needed unless a freight, GST or
                // non-GST amount is present. Otherwise the default comes from the current
                // supplier's buying details; with no supplier it is null, which passes none of the
                // component checks.
                if (!hasFreightAmount && !hasFreightGst && !hasFreightNonGst)
                {
                    return true;
                }

                var defaultTaxCode = _currentCard != null && _currentCard.BuyingDetails != null
                    ? GetTaxCodeById(_currentCard.BuyingDetails.FreightTaxCodeId.GetValueOrDefault())
                    : null;

                // Each branch returns false, whether it applied the default with a warning or set
                // an error. GST is checked first, then non-GST, then import duty. The import duty
                // branch is reached only when a freight amount is also present, since the early
                // return above ignores an import duty amount on its own.
                if (hasFreightGst)
                {
                    if (HasGstTaxComponent(GetChildTaxCodes(defaultTaxCode)))
                    {
                        value = defaultTaxCode.Id.ToString();
                        e.SetWarningCode(ValidationCodes.Import_FreightTaxCodeDefaulted);
                    }
                    else
                    {
                        e.SetErrorCode(ValidationCodes.Import_TaxCodeMustBeGst);
                    }
                    return false;
                }

                if (hasFreightNonGst)
                {
                    // Non-GST freight needs a default that exists and has no GST component.
                    if (defaultTaxCode == null || HasGstTaxComponent(GetChildTaxCodes(defaultTaxCode)))
                    {
                        e.SetErrorCode(ValidationCodes.Import_TaxCodeMustBeNonGst);
                    }
                    else
                    {
                        value = defaultTaxCode.Id.ToString();
                        e.SetWarningCode(ValidationCodes.Import_FreightTaxCodeDefaulted);
                    }
                    return false;
                }

                if (hasFreightLct)
                {
                    if (HasImportDutyTaxComponent(GetChildTaxCodes(defaultTaxCode)))
                    {
                        value = defaultTaxCode.Id.ToString();
                        e.SetWarningCode(ValidationCodes.Import_FreightTaxCodeDefaulted);
                    }
                    else
                    {
                        value = "";
                        SetRecordValue(PROPERTY_FREIGHT_IMPORT_DUTY_AMOUNT, "");
                        e.SetWarningCode(ValidationCodes.Import_FreightTaxCodeMustBeImportDuty);
                    }
                    return false;
                }
            }

            return true;
        }

        private void SetFreightTaxAmountFields(string value)
        {
            // Sets or clears the four freight tax amount columns of the record at _lineCounter
            // together.
            SetRecordValue(PROPERTY_FREIGHT_TAX_AMOUNT, value);
            SetRecordValue(PROPERTY_FREIGHT_GST_AMOUNT, value);
            SetRecordValue(PROPERTY_FREIGHT_NON_GST_AMOUNT, value);
            SetRecordValue(PROPERTY_FREIGHT_IMPORT_DUTY_AMOUNT, value);
        }

        /// <summary>
        /// Checks if the Po Number is duplicated.
        /// </summary>
        /// <param name="poNumber">The po number.</param>
        protected bool IsDuplicatedPONumber(string poNumber)
        {
            // Asks the purchase event service whether the PO number is already used; no supplier
            // is involved.
            return CompanyFile.Application.CreateService<IIntPurchaseEventService>(CompanyFile).IsDuplicatePurchaseEvent(poNumber);
        }

        /// <summary>
        /// Checks if the Supplier Invoice is duplicated.
        /// </summary>
        /// <param name="supplierInvoice">The supplier invoice.</param>
        /// <param name="cardId">The purchase card id.</param>
        protected bool IsDuplicateSupplierInvoice(string supplierInvoice, int cardId)
        {
            // Supplier invoice numbers are checked for duplicates within one supplier card.
            return CompanyFile.Application.CreateService<IIntPurchaseEventService>(CompanyFile).IsDuplicateSupplierInvoice(cardId, supplierInvoice, 0);
        }

        /// <summary>
        /// Gets the job by identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        protected IJob GetJobByIdentifier(string identifier)
        {
            // Empty identifiers return null without a query or a cache entry.
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }

            if (!_jobCache.ContainsKey(identifier))
            {
                _jobCache.Add(identifier, CompanyFile.Application.CreateService<IIntJobService>(CompanyFile).GetJobByIdentifier(identifier));
            }

            return _jobCache[identifier];
        }

        protected ITaxCode GetTaxCodeByCode(string code)
        {
            // A new TaxCodeHelper is built on each call over the cached tax code map.
            var taxHelper = new TaxCodeHelper(Cache.GetItemMap<ITaxCode>());
            return taxHelper.GetTaxCodeByCode(code);
        }

        private ITaxCode GetTaxCodeById(int id)
        {
            var taxHelper = new TaxCodeHelper(Cache.GetItemMap<ITaxCode>());
            return taxHelper.GetTaxCodeById(id);
        }

        /// <summary>
        /// Gets the category by identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        protected ICategory GetCategoryByIdentifier(string identifier)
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

        protected IShippingMethod GetShippingMethodByDesc(string description)
        {
            if (string.IsNullOrEmpty(description))
            {
                return null;
            }

            // Loaded once per import and matched by exact, case-sensitive description; the first
            // match wins.
            if (_allShippingMethods == null)
            {
                _allShippingMethods = CompanyFile.Application.CreateService<IShippingMethodService>(CompanyFile).GetAllItems();
            }

            return _allShippingMethods.FirstOrDefault(x => x.Description == description);
        }

        internal static bool HasGstTaxComponent(IEnumerable<ITaxCode> taxCodes)
        {
            // Component tests used by ValidateFreightTax on GetChildTaxCodes results: GST; non-GST
            // (the exempt, incapacity, export and input types); import duty; and luxury car tax.
            return taxCodes.Any(x => x.CodeType == TaxCodeType.Gst);
        }

        internal static bool HasNonGstTaxComponent(IEnumerable<ITaxCode> taxCodes)
        {
            return taxCodes.Any(x => x.CodeType == TaxCodeType.ExemptFromGst || x.CodeType == TaxCodeType.Incapacity || x.CodeType == TaxCodeType.Export || x.CodeType == TaxCodeType.Input);
        }

        internal static bool HasImportDutyTaxComponent(IEnumerable<ITaxCode> taxCodes)
        {
            return taxCodes.Any(x => x.CodeType == TaxCodeType.ImportDuty);
        }

        internal static bool HasLctTaxComponent(IEnumerable<ITaxCode> taxCodes)
        {
            return taxCodes.Any(x => x.CodeType == TaxCodeType.LuxuryCarTax);
        }

        /// <summary>
        /// Currency Handling
        /// </summary>
        protected string RoundCurrency(decimal value)
        {
            // Fixed four decimal places with trailing zeros, so 3 becomes "3.0000"; the decimal
            // separator follows the current culture.
            return value.ToString("0.0000");
        }

        protected bool IsDebitMemo(bool isForeign)
        {
            // Sums the amount columns of every record, header and details, and treats a negative
            // total as a debit memo. Non-Premier files add the amount, effective tax, freight and
            // effective freight tax columns. Premier files add amount, non-GST, GST and import
            // duty for both lines and freight. For example, line amounts 100 and -150 with no tax
            // total -50, which is a debit memo.
            return !IsPremierFileFormat ? (GetAllRecordValues(PROPERTY_AMOUNT).Sum(x => x.ToAmount(isForeign, 0M)) +
                                       GetAllRecordValues(PROPERTY_TAX_AMOUNT).Sum(x => x.ToAmount(isForeign, 0M)) +
                                       GetAllRecordValues(PROPERTY_FREIGHT_AMOUNT).Sum(x => x.ToAmount(isForeign, 0M)) +
                                       GetAllRecordValues(PROPERTY_FREIGHT_TAX_AMOUNT).Sum(x => x.ToAmount(isForeign, 0M))) < 0M
                                    : (GetAllRecordValues(PROPERTY_AMOUNT).Sum(x => x.ToAmount(isForeign, 0M)) +
                                       GetAllRecordValues(PROPERTY_NON_GST_AMOUNT).Sum(x => x.ToAmount(isForeign, 0M)) +
                                       GetAllRecordValues(PROPERTY_GST_AMOUNT).Sum(x => x.ToAmount(isForeign, 0M)) +
                                       GetAllRecordValues(PROPERTY_IMPORT_DUTY_AMOUNT).Sum(x => x.ToAmount(isForeign, 0M)) +
                                       GetAllRecordValues(PROPERTY_FREIGHT_AMOUNT).Sum(x => x.ToAmount(isForeign, 0M)) +
                                       GetAllRecordValues(PROPERTY_FREIGHT_NON_GST_AMOUNT).Sum(x => x.ToAmount(isForeign, 0M)) +
                                       GetAllRecordValues(PROPERTY_FREIGHT_GST_AMOUNT).Sum(x => x.ToAmount(isForeign, 0M)) +
                                       GetAllRecordValues(PROPERTY_FREIGHT_IMPORT_DUTY_AMOUNT).Sum(x => x.ToAmount(isForeign, 0M))) < 0M;
        }

        private void InsertItem(IAggregateRoot entity, IEnumerable<IRecord> records, IEnumerable<PropertyMapping> mappings, out IEnumerable<IValidationResult> validationResults)
        {
            // Inserts one record group outside ImportData. Services and the formatter are created
            // here, duplicates only warn, and the type is read from the header's purchase status.
            // Only bills, purchase orders and quotes have a branch, so ReceiveItems inserts
            // nothing. Errors still surface as HuxleyImportException from the InsertItem
            // overloads.
            InitObject();
            _validationResults = new List<IValidationResult>();
            _formatter = GetFormatter();

            _records = records;
            _mappings = mappings;
            Mode = DuplicateCheckMode.Warn;
            _purchaseType = InitPurchaseType(GetRecordValue(PROPERTY_PURCHASE_STATUS, ""));

            if (_purchaseType == PurchasesTypes.Bill)
            {
                InsertItem((IPurchaseEvent)entity, OnWarningsRaised);
            }
            else if (_purchaseType == PurchasesTypes.PurchaseOrder)
            {
                InsertItem((IPurchaseOrder)entity, OnWarningsRaised);
            }
            else if (_purchaseType == PurchasesTypes.Quotation)
            {
                InsertItem((IPurchaseQuote)entity, OnWarningsRaised);
            }

            validationResults = _validationResults;
        }

        /// <summary>
        /// Transaction kinds chosen in InitPurchaseType from the purchase status letters B, O, Q
        /// and R.
        /// </summary>
        protected enum PurchasesTypes
        {
            Bill,
            PurchaseOrder,
            Quotation,
            ReceiveItems,
        }
    }
}
