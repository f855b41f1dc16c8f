/*
 * Imports sales transactions (quotes, orders and invoices) from mapped text rows into the company
 * file. ImportData asks a subclass formatter to group the rows into one record set per sale, then
 * for each set runs raw field validation, has the formatter build the entity, validates that
 * object, and inserts the sale together with any receive-payment event. Rule callbacks take a
 * field value by ref, may rewrite it, set a result code, and often rewrite other columns of the
 * current record set through GetRecordValue and SetRecordValue. Lookup caches live for one import
 * and are cleared in OnBeforeImportData. Per-sale state (current customer, payment method,
 * salesperson, freight tax code) is cleared in OnAfterFetchRecord before each record set.
 */
namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Text.RegularExpressions;
    using VALNEVIK.Huxley.API;
    using VALNEVIK.Huxley.API.Configuration;
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Core.Validation;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Entities.Cards;
    using VALNEVIK.Huxley.API.Entities.Core;
    using VALNEVIK.Huxley.API.Entities.Lines;
    using VALNEVIK.Huxley.API.Entities.Lines.Documents;
    using VALNEVIK.Huxley.API.Entities.Lines.Service;
    using VALNEVIK.Huxley.API.Entities.TimeBilling;
    using VALNEVIK.Huxley.API.Entities.ValueObjects;
    using VALNEVIK.Huxley.API.Entities.ValueObjects.Details;
    using VALNEVIK.Huxley.API.Entities.ValueObjects.Settings;
    using VALNEVIK.Huxley.API.Enums;
    using VALNEVIK.Huxley.API.HuxleyWarnings;
    using VALNEVIK.Huxley.API.Interfaces.Write.Entities.TimeBilling;
    using VALNEVIK.Huxley.API.Services.Accounting;
    using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
    using VALNEVIK.Huxley.API.Services.Core;
    using VALNEVIK.Huxley.API.Services.Entities;
    using VALNEVIK.Huxley.API.Services.Helpers;
    using VALNEVIK.Huxley.API.Services.TimeBilling;
    using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities;
    using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
    using VALNEVIK.Huxley.ServiceModel.ImportExport;
    using VALNEVIK.Huxley.Utilities;
    using VALNEVIK.Huxley.Utilities.ARLive.Account;
    using VALNEVIK.Huxley.Utilities.General;
    using VALNEVIK.Huxley.ValidationFramework;
    using ImportExportService = VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;

    /// <summary>
    /// Abstract base for sales imports: subclasses supply the formatter through GetFormatter and
    /// may override the virtual hooks and validators. All state is held in instance fields that
    /// ImportData rewrites per record set, so one instance serves one import at a time.
    /// </summary>
    public abstract class SalesImportService : SalesCustomValidatingImportService<ISaleEvent>
    {
        /// <summary>
        /// Each label is compared exactly with PropertyMapping.Property and with attribute labels,
        /// so the strings must stay as written to keep matching file mappings. The last name maps
        /// to the label "Name" and the first name to "Name2".
        /// </summary>
        protected const string PROPERTY_LAST_NAME = "Name";

        protected const string PROPERTY_FIRST_NAME = "Name2";

        protected const string PROPERTY_CARD_ID = "CardID";

        protected const string PROPERTY_RECORD_ID = "RecordID";

        protected const string PROPERTY_ADDR_LINE1 = "AddressLine1";

        protected const string PROPERTY_ADDR_LINE2 = "AddressLine2";

        protected const string PROPERTY_ADDR_LINE3 = "AddressLine3";

        protected const string PROPERTY_ADDR_LINE4 = "AddressLine4";

        protected const string PROPERTY_SALE_STATUS = "SalesStatus";

        protected const string PROPERTY_INCLUSIVE = "Inclusive";

        protected const string PROPERTY_INVOICES_NO = "InvoicesNo";

        protected const string PROPERTY_DATE_INVOICES = "DateInvoices";

        protected const string PROPERTY_CUSTOMER_PO = "CustomerPO";

        protected const string PROPERTY_PAYMENT_TERMS = "PaymentTerms";

        protected const string PROPERTY_PAYMENT_NOTES = "PaymentNotes";

        protected const string PROPERTY_DISCOUNT_DAYS = "DiscountDays";

        protected const string PROPERTY_BALANCE_DUE_DAYS = "BalancesDueDays";

        protected const string PROPERTY_DISCOUNT = "Discount";

        protected const string PROPERTY_MONTHLY_CHARGES = "MonthlyCharges";

        protected const string PROPERTY_AMOUNT_PAID = "AmountPaid";

        protected const string PROPERTY_PAYMENT_METHOD = "PaymentMethod";

        protected const string PROPERTY_NAME_ON_CARD = "NameOnCard";

        protected const string PROPERTY_CARD_NUMBER = "CardNumber";

        protected const string PROPERTY_AUTHORIZATION_CODE = "AuthorizationCode";

        protected const string PROPERTY_BSB = "BSB";

        protected const string PROPERTY_ACCOUNT_NUMBER = "AccountNumber";

        protected const string PROPERTY_ACCOUNT_NAME = "AccountName";

        protected const string PROPERTY_CHEQUE_NUMBER = "ChequeNumber";

        protected const string PROPERTY_ACCOUNT_NO = "AccountNO";

        protected const string PROPERTY_JOB = "Job";

        protected const string PROPERTY_JOURNAL_MEMO = "JournalMemo";

        protected const string PROPERTY_AMOUNT = "Amount";

        protected const string PROPERTY_INC_TAX_AMOUNT = "IncTaxAmount";

        protected const string PROPERTY_TAX_CODE = "TaxCode";

        protected const string PROPERTY_TAX_AMOUNT = "TaxAmount";

        protected const string PROPERTY_GST_AMOUNT = "GSTAmount";

        protected const string PROPERTY_NON_GST_AMOUNT = "NonGSTAmount";

        protected const string PROPERTY_LCT_AMOUNT = "LCTAmount";

        protected const string PROPERTY_CATEGORY = "Category";

        protected const string PROPERTY_REFERRAL_SOURCE = "ReferralSource";

        protected const string PROPERTY_SALES_PERSON_LAST_NAME = "SalePersonLastName";

        protected const string PROPERTY_SALES_PERSON_FIRST_NAME = "SalePersonFirstName";

        protected const string PROPERTY_DELIVERY_STATUS = "DeliveryStatus";

        protected const string PROPERTY_DESCRIPTION = "Description";

        protected const string PROPERTY_SHIPMENT_VIA = "ShipmentVia";

        protected const string PROPERTY_SHIPPING_DATE = "ShippingDate";

        protected const string PROPERTY_COMMENT = "Comment";

        protected const string PROPERTY_FREIGHT_AMOUNT = "FreightAmount";

        protected const string PROPERTY_INC_FREIGHT_AMOUNT = "IncFreightAmount";

        protected const string PROPERTY_FREIGHT_TAX_CODE = "FreightTaxCode";

        protected const string PROPERTY_FREIGHT_TAX_AMOUNT = "FreightTaxAmount";

        protected const string PROPERTY_FREIGHT_GST_AMOUNT = "FreightGstAmount";

        protected const string PROPERTY_FREIGHT_NON_GST_AMOUNT = "FreightNonGSTAmount";

        protected const string PROPERTY_FREIGHT_LCT_AMOUNT = "FreightLctAmount";

        protected const string PROPERTY_CURRENCY_CODE = "CurrecyCode";

        protected const string PROPERTY_EXCHANGE_RATE = "ExchangeRate";

        protected const string PROPERTY_DETAIL_DATE = "DetailDate";

        protected const string PROPERTY_LOCATION = "LocationId";

        /// <summary>
        /// Inclusive bounds for every amount column (Amount, TaxAmount, FreightAmount, AmountPaid).
        /// The validators reject a parsed value above this or below MIN_DECIMAL_13_2 and clear the
        /// field.
        /// </summary>
        protected static readonly decimal MAX_DECIMAL_13_2 = 9999999999999m;

        protected static readonly decimal MIN_DECIMAL_13_2 = -9999999999999m;

        /// <summary>
        /// Lists the only file versions that offer each listed column. A label that is missing here
        /// has no restriction (see GetPropetyRestrictionToVersion).
        /// GetMandatoryPropertiesValidations skips columns whose list leaves out the current file
        /// version. For example, TaxAmount is checked only for V2021_1 files, and the GST, non-GST
        /// and LCT splits only for PremierFormat files.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, IEnumerable<ImportFileVersion>>
            PropetyRestrictToVersion = new Dictionary<string, IEnumerable<ImportFileVersion>>
                                       {
                                           {
                                               PROPERTY_TAX_AMOUNT,
                                               new[] { ImportFileVersion.V2021_1 }
                                           },
                                           {
                                               PROPERTY_FREIGHT_TAX_AMOUNT,
                                               new[] { ImportFileVersion.V2021_1 }
                                           },
                                           {
                                               PROPERTY_NON_GST_AMOUNT,
                                               new[] { ImportFileVersion.PremierFormat }
                                           },
                                           {
                                               PROPERTY_GST_AMOUNT,
                                               new[] { ImportFileVersion.PremierFormat }
                                           },
                                           {
                                               PROPERTY_LCT_AMOUNT,
                                               new[] { ImportFileVersion.PremierFormat }
                                           },
                                           {
                                               PROPERTY_INC_TAX_AMOUNT,
                                               new[] { ImportFileVersion.PremierFormat }
                                           },
                                           {
                                               PROPERTY_INC_FREIGHT_AMOUNT,
                                               new[] { ImportFileVersion.PremierFormat }
                                           },
                                           {
                                               PROPERTY_FREIGHT_GST_AMOUNT,
                                               new[] { ImportFileVersion.PremierFormat }
                                           },
                                           {
                                               PROPERTY_FREIGHT_NON_GST_AMOUNT,
                                               new[] { ImportFileVersion.PremierFormat }
                                           },
                                           {
                                               PROPERTY_FREIGHT_LCT_AMOUNT,
                                               new[] { ImportFileVersion.PremierFormat }
                                           }
                                       };

        /// <summary>
        /// Sale status codes accepted by ValidateSalesStatus. These are the same letters that
        /// InitSalesType maps to quotation, sales order and invoice.
        /// </summary>
        private static readonly string[] VALID_SALESTATUS = { "Q", "O", "I" };

        /// <summary>
        /// Delivery status letters accepted by ValidationDeliveryStatus. Any other value, the empty
        /// string included, is cleared and reported as an error.
        /// </summary>
        private static readonly string[] VALID_DELIVERYSTATUS = { "P", "E", "B", "A" };

        /// <summary>
        /// Employee cards keyed by "lastName|firstName". A miss stores null, so the same name is
        /// not looked up twice in one import.
        /// </summary>
        private readonly
            Dictionary<string, ICard>
            _employeeCache =
                new Dictionary<string, ICard>();

        /// <summary>
        /// Employee cards keyed by card identifier. Both GetEmployeeByName and GetEmployeeByCardId
        /// fill it, and it also stores null for identifiers that are not employees.
        /// </summary>
        private readonly
            Dictionary<string, ICard>
            _employeeByCardIdCache =
                new Dictionary<string, ICard>();

        /// <summary>
        /// The category, job, item, location and activity caches below are keyed by the identifier
        /// or number as written in the file, and they cache null results too. OnBeforeImportData
        /// clears them at the start of each import.
        /// </summary>
        private readonly
            Dictionary<string, ICategory>
            _categoryCache =
                new Dictionary<string, ICategory>();

        private readonly
            Dictionary<string, IJob>
            _jobCache =
                new Dictionary<string, IJob>();

        private readonly
            Dictionary<string, IItem>
            _itemCache =
                new Dictionary<string, IItem>();

        /// <summary>
        /// Quantity on hand keyed by "itemId::locationId". Unlike the other caches,
        /// OnAfterFetchRecord clears it for each record set.
        /// </summary>
        private readonly
            Dictionary<string, decimal>
            _itemQuantityCache =
                new Dictionary<string, decimal>();

        private readonly
            Dictionary<string, ILocation>
            _locationCache =
                new Dictionary<string, ILocation>();

        private readonly Dictionary<string, IActivity> _activityCache = new
            Dictionary<string, IActivity>();

        private const string DEFAULT_SALESTATUS = "I";

        /// <summary>
        /// Index into _records that the overloads without an index use to read and write.
        /// ImportData resets it to 0 for each record set and passes it by ref to ValidateRawRecord,
        /// which may move it.
        /// </summary>
        protected int _lineCounter;

        protected SalesBaseFormatter _formatter;

        /// <summary>
        /// Records of the sale being imported. Element 0 is the first line; SetDetailRecordValues
        /// and SetDetailRecordValue treat the rest as detail lines.
        /// </summary>
        protected IEnumerable<IRecord> _records;
        protected IEnumerable<PropertyMapping> _mappings;
        /// <summary>
        /// Results gathered for the current record set. They are returned through ImportResult, and
        /// InsertItem throws them as a HuxleyImportException once any entry is an error.
        /// </summary>
        protected List<IValidationResult> _validationResults;
        /// <summary>
        /// Built once per import in ImportData from the cached tax code map. ValidateTax,
        /// ValidateFreightTaxCode and GetChildTaxCodes use it for lookups.
        /// </summary>
        private TaxCodeHelper _taxCodeHelper;

        /// <summary>
        /// The three sale services are created in InitObject and released in EmptyObject when
        /// ImportData finishes.
        /// </summary>
        private ISaleEventService _saleEventServ;

        private ISaleOrderService _saleOrderServ;

        private ISaleQuoteService _saleQuoteServ;

        /// <summary>
        /// Customer resolved by ValidationCard. Later rules read it for fallback credit terms, the
        /// default tax code and duplicate customer PO checks, so it stays null until the card rule
        /// has succeeded for this sale.
        /// </summary>
        protected ICustomer _currentCard;

        /// <summary>
        /// Set on the first ValidationCard call for a record set. Later calls for the other
        /// identifying columns then return at once. OnAfterFetchRecord resets it.
        /// </summary>
        private bool _cardValidated;

        /// <summary>
        /// Set by ValidatePaymentMethod. IsCurrentPaymentMethodTypeMatches reads it to decide
        /// whether card or bank fields are kept.
        /// </summary>
        protected IPaymentMethod _currentPaymentMethod;

        protected ICard _currentSalesperson;

        /// <summary>
        /// Counts LCT tax codes among the freight tax code and its children for the current record
        /// set. ValidateFreightTaxCode rejects a count above 1.
        /// </summary>
        private int _currentLctTaxCount;

        private ITaxCode _currentFreightTaxCode;

        /// <summary>
        /// Record index of the last ValidateSalesMan call, starting at -1 so the first call counts
        /// as a new index. A change of index discards the cached salesperson.
        /// </summary>
        private int _currentRecordIndexSalesMan = -1;

        private IAccount _currentAccount;

        /// <summary>
        /// These three lists are loaded in full on first use in an import and then searched in
        /// memory by description. Setting them to null in OnBeforeImportData forces a reload.
        /// </summary>
        private IEnumerable<IPaymentMethod> _allPaymentMethods;

        private IEnumerable<IReferralSource> _allReferralSources;

        private IEnumerable<IShippingMethod> _allShippingMethods;

        /// <summary>
        /// Width to which a purely numeric invoice number is left-padded with zeros before the
        /// duplicate check. For example, "42" becomes "00000042".
        /// </summary>
        private const int InvoiceMaxLength = 8;

        /// <summary>
        /// Created on the first GetItemByNumbers call and then reused. OnBeforeImportData does not
        /// reset it.
        /// </summary>
        private IItemService _itemService;

        private ILocation _defaultLocation;

        protected SalesImportService(ICompanyFile cf) : base(cf)
        {
        }

        /// <summary>
        /// A value of 0 turns off the key group filter in GetProperties. Any other value keeps only
        /// attributes with that KeyGroup.
        /// </summary>
        protected int KeyGroup { get; set; }

        /// <summary>
        /// ImportData sets this from the settings and sets it back to None in its finally block.
        /// The duplicate checks for invoice number and customer PO branch on it.
        /// </summary>
        protected DuplicateCheckMode Mode { get; private set; }

        protected IdentifyBy IdentifyBy { get; private set; }

        /// <summary>
        /// Supplies the formatter that turns raw rows into per-sale record sets and fills the sale,
        /// order or quote entity from them.
        /// </summary>
        protected abstract SalesBaseFormatter GetFormatter();

        /// <summary>
        /// Returns the file versions a property is limited to. An empty result means the property
        /// applies to every file version.
        /// </summary>
        protected virtual IEnumerable<ImportFileVersion> GetPropetyRestrictionToVersion(
            ImportExportAttribute attribute)
        {
            return PropetyRestrictToVersion.TryGetValue(attribute.Label, out IEnumerable<ImportFileVersion> versions) ? versions : Enumerable.Empty<ImportFileVersion>();
        }

        /// <summary>
        /// Reads the import/export attributes declared on ISaleEvent. It keeps those that can be
        /// imported, have a label, fall in the current KeyGroup (any group when KeyGroup is 0), and
        /// either name no product and region (the default) or match the company file's product code
        /// and compliance region. Results are ordered by the numeric value of their Attribute.
        /// </summary>
        public override IEnumerable<IImportExportPropertyInfo> GetProperties()
        {
            var currentProductCode = CompanyFile.ProductProfile.ProductCode;
            var currentComplianceRegion = CompanyFile.ProductProfile.ComplianceRegion;

            return typeof (ISaleEvent).GetImportExportAttributes()
                .Where(
                    ie => ie.CanImport && !string.IsNullOrEmpty(ie.Label) && (KeyGroup == 0 || ie.KeyGroup == KeyGroup)
                          && (ie.Product == default(ProductCode) || ie.Product == currentProductCode)
                          && (ie.Region == default(ComplianceRegion) || ie.Region == currentComplianceRegion))
                .Select(ie => new ImportExportPropertyInfo(ie, GetPropetyRestrictionToVersion(ie)))
                .OrderBy(ie => (int)ie.Attribute);
        }

        /// <summary>
        /// Names the one column needed to find the customer card for the chosen identify mode:
        /// CardID for ContributionCode, Name for Name, and RecordID for RecordId. Any other mode
        /// requires nothing extra.
        /// </summary>
        protected override IEnumerable<string> GetRequiredProperties(IdentifyBy identifyBy)
        {
            switch (identifyBy)
            {
                case API.Services.CompanyFile.ImportExport.IdentifyBy.ContributionCode: //Card ID
                    return new[] { PROPERTY_CARD_ID };
                case API.Services.CompanyFile.ImportExport.IdentifyBy.Name:
                    return new[] { PROPERTY_LAST_NAME };
                case API.Services.CompanyFile.ImportExport.IdentifyBy.RecordId:
                    return new[] { PROPERTY_RECORD_ID };
                default:
                    return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// Each of these helpers asks the application to create a new service bound to this company
        /// file.
        /// </summary>
        private ISaleEventService InitSalesEventServices()
        {
            return CompanyFile.Application.CreateService<ISaleEventService>(CompanyFile);
        }

        private ISaleOrderService InitSalesOrderServices()
        {
            return CompanyFile.Application.CreateService<ISaleOrderService>(CompanyFile);
        }

        private ISaleQuoteService InitSalesQuotationServices()
        {
            return CompanyFile.Application.CreateService<ISaleQuoteService>(CompanyFile);
        }

        private void InitObject()
        {
            _saleEventServ = InitSalesEventServices();
            _saleOrderServ = InitSalesOrderServices();
            _saleQuoteServ = InitSalesQuotationServices();
        }

        /// <summary>
        /// Drops the sale service references once an import finishes. InitObject must run again
        /// before the next insert.
        /// </summary>
        private void EmptyObject()
        {
            if (_saleEventServ != null)
            {
                _saleEventServ = null;
            }
            if (_saleOrderServ != null)
            {
                _saleOrderServ = null;
            }
            if (_saleQuoteServ != null)
            {
                _saleQuoteServ = null;
            }
        }

        /// <summary>
        /// Trims and uppercases the status before matching, so " o " selects a sales order. Every
        /// unmatched value, the empty string included, falls back to an invoice.
        /// </summary>
        private SalesTypes InitSalesType(string value)
        {
            switch (value.ToString().Trim().ToUpper())
            {
                case "Q":
                    return SalesTypes.Quotation;
                case "I":
                    return SalesTypes.Invoices;
                case "O":
                    return SalesTypes.SalesOrder;
                default:
                    return SalesTypes.Invoices;
            }
        }

        /// <summary>
        /// The sale is inserted first because its returned Id is written into every sale-event
        /// payment line before the payment is inserted. Payment lines of other types keep whatever
        /// link they already had.
        /// </summary>
        private void InsertToDb(ISaleEvent entity, IReceivePaymentEvent payment)
        {
            entity = _saleEventServ.InsertItem(entity);
            if (payment != null)
            {
                foreach (IReceivePaymentToSaleEventLine line in
                    payment.Lines.OfType<IReceivePaymentToSaleEventLine>())
                {
                    line.SaleEventId = entity.Id;
                }
                CompanyFile.Application.CreateService<IReceivePaymentEventService>(CompanyFile).InsertItem(
                    payment);
            }
        }

        /// <summary>
        /// Same sequence as the invoice overload, but the payment lines are tied to the new sale
        /// order through SaleOrderId.
        /// </summary>
        private void InsertToDb(ISaleOrder entity, IReceivePaymentEvent payment)
        {
            entity = _saleOrderServ.InsertItem(entity);
            if (payment != null)
            {
                foreach (IReceivePaymentToSaleOrderLine line in
                    payment.Lines.OfType<IReceivePaymentToSaleOrderLine>())
                {
                    line.SaleOrderId = entity.Id;
                }
                CompanyFile.Application.CreateService<IReceivePaymentEventService>(CompanyFile).InsertItem(
                    payment);
            }
        }

        /// <summary>
        /// Quotes take no payment, so only the quote is inserted.
        /// </summary>
        private void InsertToDb(ISaleQuote entity)
        {
            _saleQuoteServ.InsertItem(entity);
        }

        /// <summary>
        /// This is an iterator, so nothing in it runs until the caller enumerates the results, not
        /// even the tax helper setup and cache clearing. Each record set is validated and inserted
        /// only when its result is requested. Stopping the enumeration early still runs the finally
        /// block.
        /// </summary>
        public override IEnumerable<IImportResult> ImportData(ImportSettings settings, IEnumerable<PropertyMapping> mappings, IEnumerable<IEnumerable<string>> rows)
        {
            _taxCodeHelper = new TaxCodeHelper(Cache.GetItemMap<ITaxCode>());
            OnBeforeImportData(settings, mappings);
            // Switches the tax checks and the credit memo total between the single TaxAmount
            // columns and the Premier GST, non-GST and LCT split columns.
            IsPremierFileFormat = settings.FileVersion == ImportFileVersion.PremierFormat;

            try
            {
                InitObject();
                Mode = settings.DuplicateCheckMode;
                IdentifyBy = settings.IdentifyBy;
                // These checks sit outside the per-record try, so a HuxleyApplicationException
                // from VerifyImportOption ends the whole enumeration instead of being reported as
                // one record's result.
                VerifyPropertyMappings(settings, mappings);
                VerifyImportOption();

                _formatter = GetFormatter();
                // Each element is the record set for one sale, typically a first line followed by
                // detail lines.
                var records = _formatter.GetRowsToRecords(rows);
                foreach (var fields in records)
                {
                    // Results and the line index start fresh for each sale, so one sale's errors
                    // never carry over to the next.
                    _validationResults = new List<IValidationResult>();
                    _lineCounter = 0;
                    try
                    {
                        _records = fields;
                        OnAfterFetchRecord();

                        _mappings = mappings;
                        // The sale type is chosen from the raw status on the current line before
                        // any rule runs. A status that ValidateSalesStatus later rewrites does not
                        // change which service handles the record.
                        _salesType = InitSalesType(GetRecordValue(PROPERTY_SALE_STATUS));
                        VerifyPropertyMappings(settings, mappings);
                        var salesType = _salesType;
                        switch (salesType)
                        {
                            case SalesTypes.Invoices:
                                var saleEvent = _saleEventServ.GetNewItem();
                                // Online payment settings apply only to invoices. A null
                                // OnlineInvoicePayment leaves the new item's defaults unchanged.
                                // The surcharge flag is set only when online payment is on and
                                // ApplySurcharge was supplied.
                                if (settings.OnlineInvoicePayment != null)
                                {
                                    saleEvent.OnlinePaymentMethod = settings.OnlineInvoicePayment.Value ? 1 : 0;
                                    if (settings.OnlineInvoicePayment.Value)
                                    {
                                        if (settings.ApplySurcharge != null)
                                        {
                                            saleEvent.CanApplySurcharge = settings.ApplySurcharge.Value;
                                        }
                                    }
                                }
                                InsertItem(saleEvent, OnWarningsRaised);
                                break;
                            case SalesTypes.SalesOrder:
                                InsertItem(_saleOrderServ.GetNewItem(), OnWarningsRaised);
                                break;
                            case SalesTypes.Quotation:
                                InsertItem(_saleQuoteServ.GetNewItem(), OnWarningsRaised);
                                break;
                            default:
                                InsertItem(_saleEventServ.GetNewItem(), OnWarningsRaised);
                                break;
                        }
                    }
                    catch(HuxleyImportException ex)
                    {
                        _validationResults = (List<IValidationResult>)ex.ValidationResults;
                    }
                    catch (HuxleyValidationException ex)
                    {
                        _validationResults.AddRange(ex.ValidationResults);
                    }
                    catch (Exception ex)
                    {
                        _validationResults.Add(
                            new ValidationResult(
                                ValidationCodes.GenericValidationError,
                                Severity.Error,
                                ex.Message,
                                ExceptionCodes.Default,
                                ex.StackTrace,
                                ex.InnerException));
                    }

                    // One result is yielded per record set, successful or not, with the records as
                    // the rules left them.
                    yield return new ImportResult(_validationResults, _records);
                }
            }
            finally
            {
                EmptyObject();
                Mode = DuplicateCheckMode.None;
                IdentifyBy = IdentifyBy.None;
            }
        }

        /// <summary>
        /// Sealed so the record format always comes from the subclass formatter. Each read calls
        /// GetFormatter again.
        /// </summary>
        public sealed override ImportExportService.ImportExportRecordFormat RecordFormat
        {
            get
            {
                return GetFormatter().RecordFormat;
            }
        }

        /// <summary>
        /// Reports an unmapped column as a MandatoryPropertyNotMapped error when the column applies
        /// to the file version and is either mandatory or required by the identify mode. For
        /// example, IdentifyBy.RecordId with no RecordID header gives one error. A
        /// PremierFormat-only column is never reported for a V2021_1 file.
        /// </summary>
        private IEnumerable<IValidationResult> GetMandatoryPropertiesValidations(ImportSettings settings, IReadOnlyCollection<string> headers)
        {
            var requiredProperties = GetRequiredProperties(settings.IdentifyBy);
            return GetProperties().Where(
                p => !p.RestrictToFileVersions.Any() || p.RestrictToFileVersions.Any(a=> a == settings.FileVersion))
                                            .Where(
                                                p =>
                                                (p.IsMandatory || requiredProperties.Contains(p.Label))
                                                && !headers.Contains(p.Label))
                                            .Select(
                                                p =>
                                                new ValidationResult(
                                                    ValidationCodes.MandatoryPropertyNotMapped,
                                                    Severity.Error)
                                                {
                                                    PropertyName = p.Label,
                                                    Parameters = new object[] { p.Attribute }
                                                });
        }

        protected override IEnumerable<Func<ImportSettings, IReadOnlyCollection<string>, IEnumerable<IValidationResult>>> GetMappingValidators()
        {
            return new Func<ImportSettings, IReadOnlyCollection<string>, IEnumerable<IValidationResult>>[]
                   {
                       GetMandatoryPropertiesValidations
                   };
        }

        /// <summary>
        /// Both checks are bit-flag tests: every bit in the chosen option must also appear in the
        /// acceptable set. For example, if AcceptableIdentifyBy lacks the RecordId bit, choosing
        /// RecordId throws. A zero option such as None always passes.
        /// </summary>
        protected virtual void VerifyImportOption()
        {
            if ((AcceptableIdentifyBy & IdentifyBy) != IdentifyBy)
            {
                throw new HuxleyApplicationException(
                    ExceptionCodes.InvalidParameter,
                    "Invalid Import Option: " + IdentifyBy.ToString());
            }
            if ((GetAcceptableMode(IdentifyBy) & Mode) != Mode)
            {
                throw new HuxleyApplicationException(
                    ExceptionCodes.InvalidParameter,
                    "Invalid Import Option: " + Mode);
            }
        }

        /// <summary>
        /// Runs the registered field rules over the whole record set. _lineCounter is passed by
        /// ref, so the shared line index may be changed by the time this returns.
        /// </summary>
        protected virtual IEnumerable<IValidationResult> PerformInsertDataValidation()
        {
            return ValidateRawRecord(ImportAction.Insert, _records, _mappings, null, ref _lineCounter);
        }

        /// <summary>
        /// Errors are always kept. A warning is dropped only when SuppressValidationWarning returns
        /// true for it, and the base hook never does.
        /// </summary>
        protected virtual IEnumerable<IValidationResult> PerformInsertObjectValidation(object entity)
        {
            return this.ValidateBusinessObject(ImportAction.Insert, entity).Where(x => x.Severity == Severity.Error || !SuppressValidationWarning(x));
        }

        /// <summary>
        /// Validation runs in two stages: raw field rules first, then validation of the built
        /// object. An error at either stage throws with all results so far, warnings included, and
        /// nothing is inserted. Warnings alone do not stop the insert.
        /// </summary>
        protected void InsertItem(ISaleEvent entity, WarningsConfirmationDelegate warningCallback)
        {
            _validationResults.AddRange(PerformInsertDataValidation());
            if (_validationResults.Count(x => x.Severity == Severity.Error) > 0)
            {
                throw new HuxleyImportException(_validationResults);
            }

            IReceivePaymentEvent paymentEvent;
            var item = this.SetEntity(entity, out paymentEvent);

            _validationResults.AddRange(this.PerformInsertObjectValidation(item));

            if (_validationResults.Count(x => x.Severity == Severity.Error) > 0)
            {
                throw new HuxleyImportException(_validationResults);
            }

            InsertToDb(item, paymentEvent);
        }

        /// <summary>
        /// Same two-stage check as the invoice overload. The formatter may also return a payment to
        /// insert with the order.
        /// </summary>
        protected void InsertItem(ISaleOrder entity, WarningsConfirmationDelegate warningCallback)
        {
            _validationResults.AddRange(PerformInsertDataValidation());
            if (_validationResults.Count(x => x.Severity == Severity.Error) > 0)
            {
                throw new HuxleyImportException(_validationResults);
            }

            IReceivePaymentEvent paymentEvent;
            var item = this.SetEntity(entity, out paymentEvent);
            
            _validationResults.AddRange(this.PerformInsertObjectValidation(item));

            if (_validationResults.Count(x => x.Severity == Severity.Error) > 0)
            {
                throw new HuxleyImportException(_validationResults);
            }

            InsertToDb(item, paymentEvent);
        }

        /// <summary>
        /// Same two-stage check, but quotes never produce a payment event.
        /// </summary>
        protected void InsertItem(ISaleQuote entity, WarningsConfirmationDelegate warningCallback)
        {
            _validationResults.AddRange(PerformInsertDataValidation());
            if (_validationResults.Count(x => x.Severity == Severity.Error) > 0)
            {
                throw new HuxleyImportException(_validationResults);
            }

            var item = this.SetEntity(entity);
            _validationResults.AddRange(this.PerformInsertObjectValidation(item));

            if (_validationResults.Count(x => x.Severity == Severity.Error) > 0)
            {
                throw new HuxleyImportException(_validationResults);
            }

            InsertToDb(item);
        }

        protected virtual ISaleEvent SetEntity(ISaleEvent entity, out IReceivePaymentEvent payment)
        {
            return _formatter.SetEntity(entity, _records, _mappings, Mode, out payment);
        }

        protected virtual ISaleOrder SetEntity(ISaleOrder entity, out IReceivePaymentEvent payment)
        {
            return _formatter.SetEntity(entity, _records, _mappings, Mode, out payment);
        }

        protected virtual ISaleQuote SetEntity(ISaleQuote entity)
        {
            return _formatter.SetEntity(entity, _records, _mappings, Mode);
        }

        /// <summary>
        /// Registers one rule per column with the severity reported when it fails. ValidationCard
        /// is registered for all three identifying columns and resolves the card only once per
        /// record set. ValidateTaxAmount is shared by the single tax amount column and the three
        /// Premier split columns.
        /// </summary>
        protected override void AddCommonFieldsValidations<T>(ImportValidationManager<T> ImportValidationManager)
        {
            ImportValidationManager.AddImportRule(ValidationCard, Severity.Error, PROPERTY_LAST_NAME, true);
            ImportValidationManager.AddImportRule(ValidationCard, Severity.Error, PROPERTY_CARD_ID, true);
            ImportValidationManager.AddImportRule(ValidationCard, Severity.Error, PROPERTY_RECORD_ID, true);
            ImportValidationManager.AddImportRule(ValidationInvoices, Severity.Warning, PROPERTY_INVOICES_NO, true);
            ImportValidationManager.AddImportRule(ValidationDateInvoices, Severity.Error, PROPERTY_DATE_INVOICES);
            ImportValidationManager.AddImportRule(
                Validate13PeriodFinancialYearDate,
                Severity.Warning,
                PROPERTY_DATE_INVOICES);
            ImportValidationManager.AddImportRule(ValidationCustomerPO, Severity.Warning, PROPERTY_CUSTOMER_PO, true);
            ImportValidationManager.AddImportRule(ValidateSalesStatus, Severity.Warning, PROPERTY_SALE_STATUS);
            ImportValidationManager.AddImportRule(ValidateAmount, Severity.Error, PROPERTY_AMOUNT);
            ImportValidationManager.AddImportRule(ValidatePaymentTerms, Severity.Warning, PROPERTY_PAYMENT_TERMS);
            ImportValidationManager.AddImportRule(ValidateDiscountDays, Severity.Warning, PROPERTY_DISCOUNT_DAYS);
            ImportValidationManager.AddImportRule(ValidateBalanceDueDays, Severity.Warning, PROPERTY_BALANCE_DUE_DAYS);
            ImportValidationManager.AddImportRule(ValidateDiscount, Severity.Warning, PROPERTY_DISCOUNT);
            ImportValidationManager.AddImportRule(
                ValidateMonthlyCharges,
                Severity.Warning,
                PROPERTY_MONTHLY_CHARGES);
            ImportValidationManager.AddImportRule(ValidateInclusive, Severity.Warning, PROPERTY_INCLUSIVE);
            ImportValidationManager.AddImportRule(ValidateAmountPaid, Severity.Warning, PROPERTY_AMOUNT_PAID, true);
            ImportValidationManager.AddImportRule(
                ValidatePaymentMethod,
                Severity.Warning,
                PROPERTY_PAYMENT_METHOD);
            ImportValidationManager.AddImportRule(
                ValidatePaymentNotes,
                Severity.Warning,
                PROPERTY_PAYMENT_NOTES);
            ImportValidationManager.AddImportRule(
                ValidateNameOnCard,
                Severity.Warning,
                PROPERTY_NAME_ON_CARD);
            ImportValidationManager.AddImportRule(ValidationCardNumber, Severity.Warning, PROPERTY_CARD_NUMBER);
            ImportValidationManager.AddImportRule(
                ValidationOnAuthorizationCode,
                Severity.Warning,
                PROPERTY_AUTHORIZATION_CODE);
            ImportValidationManager.AddImportRule(ValidationBSB, Severity.Warning, PROPERTY_BSB);
            ImportValidationManager.AddImportRule(
                ValidationAccountNumber,
                Severity.Warning,
                PROPERTY_ACCOUNT_NUMBER);
            ImportValidationManager.AddImportRule(
                ValidationAccountName,
                Severity.Warning,
                PROPERTY_ACCOUNT_NAME);
            ImportValidationManager.AddImportRule(
                ValidationOnCheque,
                Severity.Warning,
                PROPERTY_CHEQUE_NUMBER);
            ImportValidationManager.AddImportRule(
                ValidateCategory,
                Severity.Warning,
                PROPERTY_CATEGORY,
                true);
            ImportValidationManager.AddImportRule(
                ValidateReferralSource,
                Severity.Warning,
                PROPERTY_REFERRAL_SOURCE);
            ImportValidationManager.AddImportRule(ValidateJob, Severity.Warning, PROPERTY_JOB);
            ImportValidationManager.AddImportRule(ValidateTax, Severity.Warning, PROPERTY_TAX_CODE, true);
            ImportValidationManager.AddImportRule(ValidateTaxAmount, Severity.Error, PROPERTY_TAX_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateTaxAmount, Severity.Error, PROPERTY_NON_GST_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateTaxAmount, Severity.Error, PROPERTY_GST_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateTaxAmount, Severity.Error, PROPERTY_LCT_AMOUNT);
            ImportValidationManager.AddImportRule(
                ValidateSalesMan,
                Severity.Warning,
                PROPERTY_SALES_PERSON_LAST_NAME);
            ImportValidationManager.AddImportRule(ValidateCurrency, Severity.Warning, PROPERTY_CURRENCY_CODE, true);
            ImportValidationManager.AddImportRule(
                ValidateExchangeRate,
                Severity.Warning,
                PROPERTY_EXCHANGE_RATE);
        }

        /// <summary>
        /// Reads the mapped column from the record at _lineCounter. It returns empty when there are
        /// no records or mappings, or when the property is not mapped. Single throws if the
        /// property is mapped to more than one column.
        /// </summary>
        protected string GetRecordValue(string propertyName)
        {
            if (_records == null || _mappings == null)
            {
                return string.Empty;
            }
            if (_mappings.Any(x => x.Property == propertyName))
            {
                var mapping = _mappings.Single(x => x.Property == propertyName);

                return _records.ElementAt(_lineCounter).Fields[mapping.ColumnNumber];
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns defaultVal only when the property is not mapped. With no records or mappings it
        /// returns the empty string instead, and the column index is not checked against the row
        /// length.
        /// </summary>
        protected string GetRecordValue(string propertyName, string defaultVal)
        {
            if (_records == null || _mappings == null)
            {
                return string.Empty;
            }
            var mapping = _mappings.SingleOrDefault(x => x.Property == propertyName);
            if (mapping.Property == propertyName)
            {
                return _records.ElementAt(_lineCounter).Fields[mapping.ColumnNumber];
            }
            return defaultVal;
        }

        /// <summary>
        /// Reads from an explicit record index and checks the bounds. It returns defaultValue when
        /// the record does not exist or the row is shorter than the mapped column. For example,
        /// index 5 in a three-record set gives defaultValue.
        /// </summary>
        protected string GetRecordValue(string propertyName, int recordIndex, string defaultValue = "")
        {
            if (_records == null || _mappings == null)
            {
                return defaultValue;
            }
            var mapping = _mappings.SingleOrDefault(x => x.Property == propertyName);
            if (mapping.Property == propertyName)
            {
                var record = _records.Skip(recordIndex).FirstOrDefault();
                if (record != null && record.Fields.Count > mapping.ColumnNumber)
                {
                    return record.Fields[mapping.ColumnNumber];
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Yields one entry per record, with null where a row is too short for the column. Select
        /// is deferred, so each enumeration reads the fields as they are then, including later
        /// rewrites. An unmapped property gives an empty sequence.
        /// </summary>
        protected IEnumerable<string> GetAllRecordValues(string propertyName)
        {
            var mapping = _mappings.SingleOrDefault(x => x.Property == propertyName);
            if (mapping.Property == propertyName)
            {
                return
                    _records.Select(
                        r =>
                        r.Fields.Count <= mapping.ColumnNumber ? null : r.Fields[mapping.ColumnNumber]);
            }
            return new string[0];
        }

        /// <summary>
        /// Splits the column values of all records into consecutive chunks. For example, 5 records
        /// with batchSize 2 give chunks of indexes 0 and 1, 2 and 3, and 4. An unmapped property
        /// gives an empty list.
        /// </summary>
        protected virtual IEnumerable<IEnumerable<string>> GetRecordValuesByBatchSize(string propertyName, int batchSize)
        {
            var mapping = _mappings.SingleOrDefault(x => x.Property == propertyName);
            var list = new List<IEnumerable<string>>();
            if (mapping.Property == propertyName)
            {
                var records = _records.Select(r => r.Fields.Count <= mapping.ColumnNumber ? null : r.Fields[mapping.ColumnNumber]).ToList();
                for (var i = 0; i < records.Count; i += batchSize)
                {
                    var items = records.Skip(i).Take(batchSize);
                    list.Add(items);
                }
                return list;
            }
            return new List<IEnumerable<string>>();
        }

        /// <summary>
        /// Returns the first value in record order that satisfies the predicate, or null when none
        /// does. Null entries from short rows are passed to the predicate too.
        /// </summary>
        protected string GetValidRecordValue(string propertyName, Predicate<string> validateValue)
        {
            return
                this.GetAllRecordValues(propertyName)
                    .FirstOrDefault(x => validateValue.Invoke(x));
        }

        protected string GetValidRecordValue(string propertyName, Predicate<string> validateValue, string defaultValue)
        {
            return this.GetValidRecordValue(propertyName, validateValue)
                   ?? defaultValue;
        }

        /// <summary>
        /// Writes to the record at _lineCounter only. An unmapped property or missing records leave
        /// everything unchanged.
        /// </summary>
        protected void SetRecordValue(string propertyName, string value)
        {
            if (_records == null || _mappings == null)
            {
                return;
            }
            var mapping = _mappings.SingleOrDefault(x => x.Property == propertyName);
            if (mapping.Property == propertyName)
            {
                _records.ElementAt(_lineCounter).Fields[mapping.ColumnNumber] = value;
            }
        }

        /// <summary>
        /// Writes to an explicit record and returns true only when the write happened, that is,
        /// when the property is mapped and the row exists and is long enough.
        /// </summary>
        protected bool SetRecordValue(string propertyName, int recordIndex, string value)
        {
            if (_records == null || _mappings == null)
            {
                return false;
            }
            var mapping = _mappings.SingleOrDefault(x => x.Property == propertyName);
            if (mapping.Property == propertyName)
            {
                var record = _records.Skip(recordIndex).FirstOrDefault();
                if (record != null && record.Fields.Count > mapping.ColumnNumber)
                {
                    record.Fields[mapping.ColumnNumber] = value;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the value to every record, the first included, and skips rows too short for the
        /// column. It returns true whenever the property is mapped, even if no row was long enough.
        /// </summary>
        protected bool SetRecordValues(string propertyName, string value)
        {
            var mapping = _mappings.SingleOrDefault(x => x.Property == propertyName);
            if (mapping.Property == propertyName)
            {
                foreach (var record in _records)
                {
                    if (record.Fields.Count > mapping.ColumnNumber)
                    {
                        record.Fields[mapping.ColumnNumber] = value;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Like SetRecordValues, but skips the first record so only detail lines change.
        /// </summary>
        protected bool SetDetailRecordValues(string propertyName, string value)
        {
            var mapping = _mappings.SingleOrDefault(x => x.Property == propertyName);
            if (mapping.Property == propertyName)
            {
                foreach (var record in _records.Skip(1))
                {
                    if (record.Fields.Count > mapping.ColumnNumber)
                    {
                        record.Fields[mapping.ColumnNumber] = value;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Detail indexes are zero-based and start after the first record, so detail 0 is record 1.
        /// </summary>
        protected bool SetDetailRecordValue(string propertyName, int detailRecordIndex, string value)
        {
            return SetRecordValue(propertyName, detailRecordIndex + 1, value);
        }

        /// <summary>
        /// Every read goes back to the cache, so preference changes made during an import are seen
        /// by later rules.
        /// </summary>
        protected IIntCompanyPreferences CompanyPreferences
        {
            get
            {
                return Cache.GetCompanyPreferences();
            }
        }

        /// <summary>
        /// Every read creates a preferences service and fetches the current user's preferences
        /// again.
        /// </summary>
        protected IUserPreferences UserPreferences
        {
            get
            {
                return
                    CompanyFile.Application.CreateService<IUserPreferencesService>(CompanyFile)
                        .GetPreferences(CompanyFile.CurrentUser.Id);
            }
        }

        protected void OnWarningsRaised(WarningsConfirmationEventArgs wcea)
        {
            _validationResults.AddRange(wcea.Warnings);
        }

        /// <summary>
        /// Clears only the lookups that last one import. The item quantity cache and the per-sale
        /// fields are reset in OnAfterFetchRecord instead.
        /// </summary>
        protected virtual void OnBeforeImportData(ImportSettings settings, IEnumerable<PropertyMapping> mappings)
        {
            _employeeCache.Clear();
            _employeeByCardIdCache.Clear();
            _allPaymentMethods = null;
            _categoryCache.Clear();
            _allReferralSources = null;
            _jobCache.Clear();
            _allShippingMethods = null;
            _itemCache.Clear();
            _defaultLocation = null;
            _locationCache.Clear();
            _activityCache.Clear();
        }

        /// <summary>
        /// Clears per-sale state before the rules run for a new record set. Otherwise the previous
        /// sale's customer, payment method or freight tax code would feed into this sale's
        /// fallbacks.
        /// </summary>
        protected virtual void OnAfterFetchRecord()
        {
            _currentCard = null;
            _cardValidated = false;
            _currentPaymentMethod = null;
            _currentSalesperson = null;
            _currentFreightTaxCode = null;
            _currentLctTaxCount = 0;
            _currentAccount = null;
            _itemQuantityCache.Clear();
        }

        protected virtual bool SuppressValidationWarning(IValidationResult validationResult)
        {
            return false;
        }

        /// <summary>
        /// Always reads last name, first name, record ID and card ID from record 0, whichever
        /// identifying column triggered the rule. If no card is found, or more than one is, the
        /// identifying columns are blanked and the rule fails. On a single match the card Id is
        /// written into all four identifying columns so later steps work with the Id.
        /// </summary>
        protected bool ValidationCard(ref string value, ImportRuleArgs e)
        {
            if (_cardValidated)
            {
                // Need to prevent loop validation
                return true;
            }
            _cardValidated = true;
            _currentCard = null;
            var lastname = GetRecordValue(PROPERTY_LAST_NAME, 0, "");
            var firstname = GetRecordValue(PROPERTY_FIRST_NAME, 0, "");
            var recordid = GetRecordValue(PROPERTY_RECORD_ID, 0, "");
            var cardid = GetRecordValue(PROPERTY_CARD_ID, 0, "");

            // The nested tests fail the rule only when all three identifiers are missing. A card
            // ID of "*None" counts as missing here, and the error code depends on the identify
            // mode.
            if (string.IsNullOrEmpty(lastname))
            {
                if (string.IsNullOrEmpty(cardid) || cardid == "*None")
                {
                    if (string.IsNullOrEmpty(recordid))
                    {
                        switch (IdentifyBy)
                        {
                            case API.Services.CompanyFile.ImportExport.IdentifyBy.Name:
                                e.Result.Code = ValidationCodes.NameCannotBeNullOrEmpty;
                                break;
                            case API.Services.CompanyFile.ImportExport.IdentifyBy.ContributionCode:
                                e.Result.Code = ValidationCodes.ContributionCodeCannotBeNullOrEmpty;
                                break;
                            case API.Services.CompanyFile.ImportExport.IdentifyBy.RecordId:
                                e.Result.Code = ValidationCodes.RecordIDCannotBeNullOrEmpty;
                                break;
                            default:
                                e.Result.Code = ValidationCodes.GenericValidationError;
                                break;
                        }
                        return false;
                    }
                }
            }
            // Every supplied identifier must match the same customer. The lookup is skipped for
            // none of them, since the all-empty case returned above.
            var card = this.GetCustomerCards(lastname, firstname, cardid, recordid.ToInteger());
            if (card.IsNullOrEmpty())
            {
                value = "";
                UpdateAllCardRelatedFields("");
                e.Result.Code = ValidationCodes.CustomerContributionDoesNotExist;
                return false;
            }
            if (card.HasMoreThanOneItem())
            {
                value = "";
                UpdateAllCardRelatedFields("");
                e.Result.Code = ValidationCodes.DuplicateCustomerImported;
                return false;
            }

            // The single match is kept for the rules that follow, and its Id replaces the
            // identifying columns on every record.
            _currentCard = card.Single() as ICustomer;
            value = _currentCard.Id.ToString();
            UpdateAllCardRelatedFields(value);
            return true;
        }    

        /// <summary>
        /// Combines the supplied criteria with AND, in the order name, card ID, record ID. Example:
        /// the name "Smith" matches two customers and card ID "C001" matches one of them, so only
        /// that one is returned. An empty list means no match. A list of more than one means the
        /// criteria were ambiguous.
        /// </summary>
        private IList<IIntCard> GetCustomerCards(
            string lastnameRaw,
            string firstnameRaw,
            string cardidRaw,
            int? recordidRaw)
        {
            var result = new List<IIntCard>();
            var cardService =
                CompanyFile.Application.CreateService<IIntCardService>(CompanyFile);
            if (!string.IsNullOrEmpty(lastnameRaw))
            {
                // Names longer than the card limits of 50 characters for the last name and 20 for
                // the first name cannot match, so the result is empty without a lookup.
                if (lastnameRaw.Length > 50 || firstnameRaw.Length > 20)
                {
                    return result;
                }
                result.AddRange(
                    cardService.GetCardsByName(firstnameRaw, lastnameRaw)
                        .Where(x => x.Type == CardType.Customer));

                if (result.Count == 0)
                {
                    return result;
                }
            }
            if (!string.IsNullOrEmpty(cardidRaw))
            {
                if (result.Count == 0)
                {
                    // "*None" is not looked up as an identifier. Instead, all customers are
                    // scanned for that literal identifier.
                    if (cardidRaw == "*None")
                    {
                        result.AddRange(
                            cardService.GetAllCustomers().Where(x => x.Identifier == cardidRaw).Cast<IIntCard>());
                    }
                    else
                    {
                        var card = cardService.GetCardByIdentifier(cardidRaw);
                        if (card == null || card.Type != CardType.Customer)
                        {
                            return new List<IIntCard>();
                        }
                        result.Add(card as IIntCard);
                    }
                }
                else
                {
                    // Result contains items from name check
                    // 'And' condition, should remove any item not qualify
                    result.RemoveItems(c => c.Identifier != cardidRaw);
                    // Returning here means a record ID is not consulted once a name match has been
                    // narrowed by card ID.
                    return result;
                }
            }
            if (recordidRaw != null && recordidRaw.HasValue)
            {
                var card = cardService.GetItemById(recordidRaw.Value);
                // A record ID that names a missing or non-customer card empties the result, even
                // if the name or card ID already matched.
                if (card == null || card.Type != CardType.Customer)
                {
                    return new List<IIntCard>();
                }
                if (result.Count == 0)
                {
                    result.Add(card as IIntCard);
                }
                else
                {
                    // Result contains items from name check
                    // 'And' condition, should remove any item not qualify
                    result.RemoveItems(c => c.Id != card.Id);
                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the value into each identifying column on the line at _lineCounter and on every
        /// detail record. With _lineCounter at 0 this covers the whole record set.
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
        /// Joins the four address lines with CRLF, trims the ends, and cuts the result to 255
        /// characters. The combined text is written back into all four line columns of the current
        /// record. For example, "1 Main St" with three empty lines becomes "1 Main St", because
        /// Trim removes the trailing CRLFs.
        /// </summary>
        protected bool ValidationAddress(ref string value, ImportRuleArgs e)
        {
            var line1 = GetRecordValue(PROPERTY_ADDR_LINE1, "") ?? "";
            var line2 = GetRecordValue(PROPERTY_ADDR_LINE2, "") ?? "";
            var line3 = GetRecordValue(PROPERTY_ADDR_LINE3, "") ?? "";
            var line4 = GetRecordValue(PROPERTY_ADDR_LINE4, "") ?? "";

            var address = $"{line1}\r\n{line2}\r\n{line3}\r\n{line4}".Trim();
            if (address.Length > 255)
            {
                address = address.Remove(255);
                e.Result.Code = ValidationCodes.AddressMoreThan255Characters;
            }
            value = address;
            SetRecordValue(PROPERTY_ADDR_LINE1, value);
            SetRecordValue(PROPERTY_ADDR_LINE2, value);
            SetRecordValue(PROPERTY_ADDR_LINE3, value);
            SetRecordValue(PROPERTY_ADDR_LINE4, value);

            return e.Result.Code == ValidationCodes.Valid;
        }

        /// <summary>
        /// Any non-empty value, even "N" or "0", becomes "X". Only an empty value means not
        /// inclusive.
        /// </summary>
        protected bool ValidateInclusive(ref string value, ImportRuleArgs e)
        {
            value = string.IsNullOrEmpty(value) ? "" : "X";
            return true;
        }

        /// <summary>
        /// Truncates to the rule's Length parameter (13 by default) with a warning, then checks for
        /// a duplicate according to the mode. In Reject mode a duplicate is an error unless
        /// duplicate warnings are on but limited to customer PO. In UpdateDuplicates mode a
        /// duplicate is only a warning, and only when warnings are on for invoices. Any other mode
        /// fails. Numeric numbers are zero-padded to 8 before the lookup.
        /// </summary>
        protected bool ValidationInvoices(ref string value, ImportRuleArgs e)
        {
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }

            var maxLength = e.Rule.Parameters.GetFirstValueByName("Length", 13);

            if (value.Length > maxLength)
            {
                value = value.Remove(maxLength);
                e.SetWarningCode(ValidationCodes.InvoicesNoMoreThan13Characters);
            }
            var shouldWarnDuplicateInvoice = CompanyPreferences.WarnDuplicateInvoice;
            var duplicateSaleWarningType = CompanyPreferences.DuplicateSaleWarningType;
            var isInvoice = duplicateSaleWarningType == PreferencesWarnForDuplicateOnSaleAction.Invoices ||
                            duplicateSaleWarningType == PreferencesWarnForDuplicateOnSaleAction.Both;

            if (Mode == DuplicateCheckMode.Reject)
            {
                // This test is true when duplicate warnings are off, or when they are on and cover
                // invoices. Only the CustomerPO-only preference lets a duplicate through in Reject
                // mode.
                if (((shouldWarnDuplicateInvoice && isInvoice) || !shouldWarnDuplicateInvoice) &&
                    IsDuplicatedInvoiceNumber(FormatInvoiceNumber(value, value.IsInteger())))
                {
                    e.SetErrorCode(ValidationCodes.ADuplicateValueFoundForInvoiceNumber);

                    return false;
                }
            }
            else if (Mode == DuplicateCheckMode.UpdateDuplicates)
            {
                if (shouldWarnDuplicateInvoice && isInvoice &&
                    IsDuplicatedInvoiceNumber(FormatInvoiceNumber(value, value.IsInteger())))
                {
                    e.SetWarningCode(ValidationCodes.ADuplicateValueExistingInvoiceNumber);
                    return false;
                }
            }
            else
            {
                e.SetErrorCode(ValidationCodes.GenericValidationError);
                return false;
            }
            return e.Result.Code == ValidationCodes.Valid;
        }

        /// <summary>
        /// Truncates to the Length parameter (20 by default) with a warning. It then checks
        /// duplicates per customer with the same mode and preference logic as invoice numbers.
        /// Without a resolved _currentCard the duplicate check is skipped and only the length rule
        /// applies.
        /// </summary>
        protected bool ValidationCustomerPO(ref string value, ImportRuleArgs e)
        {
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }

            var maxLength = e.Rule.Parameters.GetFirstValueByName("Length", 20);

            if (value.Length > maxLength)
            {
                value = value.Remove(maxLength);
                e.SetWarningCode(ValidationCodes.CustomerPoNoMoreThan20Characters);
            }
            var shouldWarnDuplicateInvoice = CompanyPreferences.WarnDuplicateInvoice;
            var duplicateSaleWarningType = CompanyPreferences.DuplicateSaleWarningType;
            var isCustomerPO = duplicateSaleWarningType == PreferencesWarnForDuplicateOnSaleAction.CustomerPO ||
                               duplicateSaleWarningType == PreferencesWarnForDuplicateOnSaleAction.Both;
            if (_currentCard != null)
            {
                if (Mode == DuplicateCheckMode.Reject)
                {
                    if (((shouldWarnDuplicateInvoice && isCustomerPO) || !shouldWarnDuplicateInvoice) &&
                        IsDuplicateCustomerPO(value, _currentCard.Id))
                    {
                        e.SetErrorCode(ValidationCodes.AValueFoundForCustomerPOnumberFoundIfWarningIsActive);
                        return false;
                    }
                }
                else if (Mode == DuplicateCheckMode.UpdateDuplicates)
                {
                    if (shouldWarnDuplicateInvoice && isCustomerPO && IsDuplicateCustomerPO(value, _currentCard.Id))
                    {
                        e.SetWarningCode(ValidationCodes.AValueCustomerPOnumberFoundForCustomer);
                        return false;
                    }
                }
                else
                {
                    e.SetErrorCode(ValidationCodes.GenericValidationError);
                    return false;
                }
            }
            return e.Result.Code == ValidationCodes.Valid;
        }

        /// <summary>
        /// Only the first record carries the invoice date; later records are cleared. A date that
        /// will not parse fails. A date before the accounting conversion date or before the lock
        /// period date is cleared and fails. An empty date passes.
        /// </summary>
        protected bool ValidationDateInvoices(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex > 0)
            {
                value = "";
                return true;
            }

            if (!string.IsNullOrEmpty(value))
            {
                var accountingProperties = Cache.GetAccountingProperties();
                var dateInvoices = value.ToDateTime();
                if (!dateInvoices.HasValue)
                {
                    e.Result.Code = ValidationCodes.DateInvalid;
                    return false;
                }
                
                if (dateInvoices < accountingProperties.ConvertDate)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.DateOlderThanStartDate;
                    return false;
                }

                var lockPeriodDate =
                    CompanyFile.LockPeriodDate(Cache.GetCompanyPreferences());

                if (lockPeriodDate != null && dateInvoices < lockPeriodDate)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.DateBeforeLockPeriodDate;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The comparison is exact and case-sensitive, so "q" or " Q" is rewritten to "I". The rule
        /// never fails, it only normalises.
        /// </summary>
        protected bool ValidateSalesStatus(ref string value, ImportRuleArgs e)
        {
            if (!VALID_SALESTATUS.Contains(value))
            {
                value = DEFAULT_SALESTATUS;
            }
            return true;
        }

        /// <summary>
        /// Only the first record keeps payment terms. A value outside the 0 to 5 range, as
        /// IsInRange judges it, is cleared and fails.
        /// </summary>
        protected bool ValidatePaymentTerms(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex > 0)
            {
                value = "";
                return true;
            }

            if (!value.IsInRange(0, 5))
            {
                value = "";
                e.Result.Code = ValidationCodes.ImportPaymentTermMustBeBetween0And5;
                return false;
            }
            return true;
        }

        /// <summary>
        /// The allowed range depends on the payment terms column: terms 3 or 5 allow 1 to 31, terms
        /// 0, 1, 2 and 4 allow 0 to 999. An invalid value is cleared and fails. It falls back to
        /// the customer's discount days only when those fit the same range. Example: terms "3" and
        /// value "45" fail, and a customer value of 10 becomes "10". Terms outside 0 to 5 clear the
        /// field and pass.
        /// </summary>
        protected bool ValidateDiscountDays(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex > 0)
            {
                value = "";
                return true;
            }
            var paymentTerms = GetRecordValue(PROPERTY_PAYMENT_TERMS, "");
            if (paymentTerms.IsInRange(0, 5))
            {
                var isValid = true;
                switch (paymentTerms)
                {
                    case "3":
                    case "5":
                        isValid = value.IsInRange(1, 31);
                        break;
                    case "0":
                    case "1":
                    case "2":
                    case "4":
                        isValid = value.IsInRange(0, 999);
                        break;
                }
                if (!isValid)
                {
                    e.Result.Code = ValidationCodes.ImportDiscountDaysMustBeBetween0And999Or1And31;
                    value = "";
                    if (_currentCard == null || _currentCard.SellingDetails == null
                        || _currentCard.SellingDetails.CreditTerms == null)
                    {
                        return false;
                    }
                    var terms = _currentCard.SellingDetails.CreditTerms;
                    if ((paymentTerms.In("3", "5")
                         && terms.NumberOfDaysForDiscount >= 1 && terms.NumberOfDaysForDiscount <= 31)
                        ||
                        (paymentTerms.In("0", "1", "2", "4")
                         && terms.NumberOfDaysForDiscount >= 0 && terms.NumberOfDaysForDiscount <= 999))
                    {
                        value = _currentCard.SellingDetails.CreditTerms.NumberOfDaysForDiscount.ToString();
                    }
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
        /// Same range rules and customer fallback as ValidateDiscountDays, applied to balance due
        /// days. Example: terms "0" with "1200" fails, and a customer balance of 30 days is filled
        /// in.
        /// </summary>
        protected bool ValidateBalanceDueDays(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex > 0)
            {
                value = "";
                return true;
            }
            var paymentTerms = GetRecordValue(PROPERTY_PAYMENT_TERMS, "");
            if (paymentTerms.IsInRange(0, 5))
            {
                var isValid = true;
                switch (paymentTerms)
                {
                    case "3":
                    case "5":
                        isValid = value.IsInRange(1, 31);
                        break;
                    case "0":
                    case "1":
                    case "2":
                    case "4":
                        isValid = value.IsInRange(0, 999);
                        break;
                }
                if (!isValid)
                {
                    e.Result.Code = ValidationCodes.ImportBalanceDueDeaysMustBetween0And999Or1And31;
                    value = "";
                    if (_currentCard == null || _currentCard.SellingDetails == null
                        || _currentCard.SellingDetails.CreditTerms == null)
                    {
                        return false;
                    }
                    var terms = _currentCard.SellingDetails.CreditTerms;
                    if ((paymentTerms.In("3", "5")
                         && terms.NumberOfDaysForBalanceDue >= 1 && terms.NumberOfDaysForBalanceDue <= 31)
                        ||
                        (paymentTerms.In("0", "1", "2", "4")
                         && terms.NumberOfDaysForBalanceDue >= 0 && terms.NumberOfDaysForBalanceDue <= 999))
                    {
                        value = _currentCard.SellingDetails.CreditTerms.NumberOfDaysForBalanceDue.ToString();
                    }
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
        /// An unparsable value becomes -1 and so fails the range test. Valid values are rounded to
        /// 2 places, must satisfy 0 &lt;= x &lt; 100, and are stored with 4 decimals. Math.Round
        /// rounds half to even, so "12.345" becomes 12.34 and then "12.3400". On failure the
        /// customer's early payment discount is used when credit terms exist.
        /// </summary>
        protected bool ValidateDiscount(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex > 0)
            {
                value = "";
                return true;
            }
            var paymentTerms = GetRecordValue(PROPERTY_PAYMENT_TERMS, "");
            if (paymentTerms.IsInRange(0, 5))
            {
                var result = Math.Round(value.ToDecimal(-1), 2);
                if (result < 0m || result >= 100)
                {
                    e.Result.Code = ValidationCodes.ImportValueMustBeBetween0And99P99;
                    value = "";
                    if (_currentCard != null && _currentCard.SellingDetails != null
                        && _currentCard.SellingDetails.CreditTerms != null)
                    {
                        value = _currentCard.SellingDetails.CreditTerms.DiscountForEarlyPayment.ToString();
                    }
                    return false;
                }
                else
                {
                    value = RoundCurrency(result);
                }
            }
            else
            {
                value = "";
            }
            return true;
        }

        /// <summary>
        /// Same parsing, range and rounding as ValidateDiscount, with the customer's late payment
        /// charge as the fallback. For example, "150" fails and the customer's charge is used
        /// instead.
        /// </summary>
        protected bool ValidateMonthlyCharges(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex > 0)
            {
                value = "";
                return true;
            }
            var paymentTerms = GetRecordValue(PROPERTY_PAYMENT_TERMS, "");
            if (paymentTerms.IsInRange(0, 5))
            {
                var result = Math.Round(value.ToDecimal(-1), 2);
                if (result < 0m || result >= 100)
                {
                    e.Result.Code = ValidationCodes.ImportMonthlyChargesMustBeBetween0And99P99;
                    value = "";
                    if (_currentCard != null && _currentCard.SellingDetails != null
                        && _currentCard.SellingDetails.CreditTerms != null)
                    {
                        value = _currentCard.SellingDetails.CreditTerms.ChargeForLatePayment.ToString();
                    }
                    return false;
                }
                else
                {
                    value = RoundCurrency(result);
                }
            }
            else
            {
                value = "";
            }
            return true;
        }

        /// <summary>
        /// Only the first record carries the amount paid, and empty means "0". A nonzero payment is
        /// refused, with payment fields cleared, for a quote (the raw status is exactly "Q"), for a
        /// negative value, and for a sale whose totals make it a credit memo. Out-of-range or
        /// unparsable values are errors. Accepted values are stored with 4 decimals.
        /// </summary>
        protected bool ValidateAmountPaid(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex > 0)
            {
                value = "";
                return true;
            }
            if (string.IsNullOrEmpty(value))
            {
                value = "0";
                return true;
            }
            var amountPaid = value.ToDecimal();
            if (!amountPaid.HasValue || amountPaid.Value > MAX_DECIMAL_13_2)
            {
                value = "";
                e.SetErrorCode(ValidationCodes.AmountPaidMustBeBetweenMinus9999999999999AndPlus9999999999999);
                return false;
            }
            if (!string.IsNullOrEmpty(value) && value.ToDecimal(0) != 0)
            {
                var currentSale = GetRecordValue(PROPERTY_SALE_STATUS, "");
                if (currentSale == "Q")
                {
                    value = "";
                    ClearPaymentRelatedFields();
                    e.SetWarningCode(ValidationCodes.ImportPaymentOfAQuoteNotAllowed);
                    return false;
                }
                else
                {
                    amountPaid = value.ToDecimal();
                    if ((!amountPaid.HasValue) || amountPaid.Value > MAX_DECIMAL_13_2
                        || amountPaid.Value < MIN_DECIMAL_13_2)
                    {
                        value = "0";
                        ClearPaymentRelatedFields();
                        e.SetErrorCode(
                            ValidationCodes.AmountPaidMustBeBetweenMinus9999999999999AndPlus9999999999999
                            );
                        return false;
                    }
                    if (amountPaid.Value < 0)
                    {
                        value = "0";
                        ClearPaymentRelatedFields();
                        e.SetWarningCode(ValidationCodes.ImportAmountPaidCannotBeLessThan0);
                        return false;
                    }
                    else if (IsCreditMemo)
                    {
                        value = "0";
                        ClearPaymentRelatedFields();
                        e.SetWarningCode(ValidationCodes.ImportNoPaymentForCreditMemo);
                        return false;
                    }
                    value = RoundCurrency(amountPaid.Value);
                }
            }
            return true;
        }

        /// <summary>
        /// Sums the amount columns over every record of the sale, counting empty or unparsable
        /// entries as 0, and reports a credit memo when the total is negative. The columns added
        /// depend on the file format. Example in the single-tax format: Amount -100 and 20 with
        /// TaxAmount -10 totals -90, so it is a credit memo.
        /// </summary>
        protected bool IsCreditMemo
        {
            get
            {
				decimal amountOrLineTotal;
				if (!IsPremierFileFormat)
				{
					amountOrLineTotal = GetAllRecordValues(PROPERTY_AMOUNT).Sum(x => x.ToDecimal(0))
										+ GetAllRecordValues(PROPERTY_TAX_AMOUNT).Sum(x => x.ToDecimal(0))
										+ GetAllRecordValues(PROPERTY_FREIGHT_AMOUNT).Sum(x => x.ToDecimal(0))
										+ GetAllRecordValues(PROPERTY_FREIGHT_TAX_AMOUNT).Sum(x => x.ToDecimal(0));
				}
				else
				{
					amountOrLineTotal =
						GetAllRecordValues(PROPERTY_AMOUNT).Sum(x => x.ToDecimal(0))
						+ GetAllRecordValues(PROPERTY_NON_GST_AMOUNT).Sum(x => x.ToDecimal(0))
						+ GetAllRecordValues(PROPERTY_GST_AMOUNT).Sum(x => x.ToDecimal(0))
						+ GetAllRecordValues(PROPERTY_LCT_AMOUNT).Sum(x => x.ToDecimal(0))
						+ GetAllRecordValues(PROPERTY_FREIGHT_AMOUNT).Sum(x => x.ToDecimal(0))
						+ GetAllRecordValues(PROPERTY_FREIGHT_NON_GST_AMOUNT).Sum(x => x.ToDecimal(0))
						+ GetAllRecordValues(PROPERTY_FREIGHT_GST_AMOUNT).Sum(x => x.ToDecimal(0))
						+ GetAllRecordValues(PROPERTY_FREIGHT_LCT_AMOUNT).Sum(x => x.ToDecimal(0));
				}
				return amountOrLineTotal < 0;
			}
        }

        /// <summary>
        /// Blanks the payment detail columns on the current line only, skipping any names passed
        /// in. The amount paid column is not touched here.
        /// </summary>
        private void ClearPaymentRelatedFields(params string[] exceptFields)
        {
            Action<string> clearField =
                property =>
                {
                    if (exceptFields == null || !exceptFields.Contains(property))
                    {
                        SetRecordValue(property, "");
                    }
                };
            clearField(PROPERTY_PAYMENT_METHOD);
            clearField(PROPERTY_PAYMENT_NOTES);
            clearField(PROPERTY_BSB);
            clearField(PROPERTY_ACCOUNT_NAME);
            clearField(PROPERTY_ACCOUNT_NUMBER);
            clearField(PROPERTY_CHEQUE_NUMBER);
            clearField(PROPERTY_NAME_ON_CARD);
            clearField(PROPERTY_CARD_NUMBER);
            clearField(PROPERTY_AUTHORIZATION_CODE);
        }

        /// <summary>
        /// Only the first record is checked. The value is truncated to the Length parameter (20 by
        /// default) and then matched exactly against payment method descriptions. An unknown method
        /// becomes "0" and blanks the other payment fields. A known method blanks, on every record,
        /// the bank fields unless its type is Giro and the card fields unless it is Visa or Master,
        /// then replaces the value with its Id.
        /// </summary>
        protected bool ValidatePaymentMethod(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex > 0)
            {
                value = "";
                return true;
            }
            _currentPaymentMethod = null;
            if (!string.IsNullOrEmpty(value))
            {
                var maxLength = e.Rule.Parameters.GetFirstValueByName("Length", 20);
                if (value.Length > maxLength)
                {
                    value = value.Remove(maxLength);
                    e.Result.Code = ValidationCodes.PaymentMethodMoreThan20Characters;
                }

                _currentPaymentMethod = GetPaymentMethodByDesc(value);
                if (_currentPaymentMethod == null)
                {
                    value = "0";
                    ClearPaymentRelatedFields(PROPERTY_PAYMENT_METHOD);
                    e.Result.Code = ValidationCodes.PaymentMethodDoesNotExist;
                    return false;
                }
                if (_currentPaymentMethod.Type != PaymentType.Giro)
                {
                    SetRecordValues(PROPERTY_BSB, "");
                    SetRecordValues(PROPERTY_ACCOUNT_NAME, "");
                    SetRecordValues(PROPERTY_ACCOUNT_NUMBER, "");
                    SetRecordValues(PROPERTY_CHEQUE_NUMBER, "");
                }
                if (_currentPaymentMethod.Type != PaymentType.Visa && _currentPaymentMethod.Type != PaymentType.Master)
                {
                    SetRecordValues(PROPERTY_NAME_ON_CARD, "");
                    SetRecordValues(PROPERTY_CARD_NUMBER, "");
                    SetRecordValues(PROPERTY_AUTHORIZATION_CODE, "");
                }
                value = _currentPaymentMethod.Id.ToString();
            }
            return e.Result.Code == ValidationCodes.Valid;
        }

        /// <summary>
        /// Notes are dropped without failing when nothing was paid or the payment method column is
        /// empty. Only text longer than the Length parameter (255 by default) is truncated and
        /// fails.
        /// </summary>
        protected bool ValidatePaymentNotes(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex > 0)
            {
                value = "";
                return true;
            }
            if (!string.IsNullOrEmpty(value))
            {
                if (GetRecordValue(PROPERTY_AMOUNT_PAID, "").ToDecimal(0) == 0
                    || string.IsNullOrEmpty(GetRecordValue(PROPERTY_PAYMENT_METHOD, "")))
                {
                    value = "";
                    return true;
                }
                var maxLength = e.Rule.Parameters.GetFirstValueByName("Length", 255);
                if (value.Length > maxLength)
                {
                    value = value.Remove(maxLength);
                    e.Result.Code = ValidationCodes.OverMaximumLength;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Card fields are kept only when an amount was paid and the method resolved by
        /// ValidatePaymentMethod for this sale is Visa or Master. Otherwise they are cleared and
        /// the rule passes.
        /// </summary>
        protected bool ValidateNameOnCard(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex > 0)
            {
                value = "";
                return true;
            }
            if (!string.IsNullOrEmpty(value))
            {
                if (GetRecordValue(PROPERTY_AMOUNT_PAID, "").ToDecimal(0) == 0
                    || !IsCurrentPaymentMethodTypeMatches(PaymentType.Visa, PaymentType.Master))
                {
                    value = "";
                    return true;
                }
                var maxLength = e.Rule.Parameters.GetFirstValueByName("Length", 50);
                if (value.Length > maxLength)
                {
                    value = value.Remove(maxLength);
                    e.Result.Code = ValidationCodes.NameOnCardMoreThan50Characters;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Keeps at most the last four characters. "4111111111111111" becomes "1111". Longer input
        /// is first cut to 16 characters, so a 20-character value keeps characters 13 to 16. Any
        /// shortening is reported and fails.
        /// </summary>
        protected bool ValidationCardNumber(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex > 0)
            {
                value = "";
                return true;
            }
            if (!string.IsNullOrEmpty(value))
            {
                if (GetRecordValue(PROPERTY_AMOUNT_PAID, "").ToDecimal(0) == 0
                    || !IsCurrentPaymentMethodTypeMatches(PaymentType.Visa, PaymentType.Master))
                {
                    value = "";
                    return true;
                }
                // If value is more than 4 characters, only 4 last digits 
                if (value.Length > 4)
                {
                    if(value.Length > 16)
                    { 
                        value = value.Remove(16);
                    }
                    value = value.GetLastNCharacters(4);
                    e.Result.Code = ValidationCodes.CardNumberMoreThan4Characters;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same paid-by-card gate as the other card fields. The limit comes from the Length
        /// parameter, 50 by default.
        /// </summary>
        protected bool ValidationOnAuthorizationCode(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex > 0)
            {
                value = "";
                return true;
            }
            if (!string.IsNullOrEmpty(value))
            {
                if (GetRecordValue(PROPERTY_AMOUNT_PAID, "").ToDecimal(0) == 0
                    || !IsCurrentPaymentMethodTypeMatches(PaymentType.Visa, PaymentType.Master))
                {
                    value = "";
                    return true;
                }
                var maxLength = e.Rule.Parameters.GetFirstValueByName("Length", 50);
                if (value.Length > maxLength)
                {
                    value = value.Remove(maxLength);
                    e.Result.Code = ValidationCodes.AuthorisationCodeMoreThan50Characters;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Bank fields are kept only when an amount was paid with a Giro method. The BSB must be
        /// exactly three digits, a hyphen and three digits: "123-456" passes, while "123456" is
        /// cleared and fails.
        /// </summary>
        protected bool ValidationBSB(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex > 0)
            {
                value = "";
                return true;
            }
            if (!string.IsNullOrEmpty(value))
            {
                if (GetRecordValue(PROPERTY_AMOUNT_PAID, "").ToDecimal(0) == 0
                    || !IsCurrentPaymentMethodTypeMatches(PaymentType.Giro))
                {
                    value = "";
                    return true;
                }
                if (!Regex.IsMatch(value, "^[0-9]{3}-[0-9]{3}$"))
                {
                    value = "";
                    e.Result.Code = ValidationCodes.BsbMustBeInTheSixDigitNumberFormat;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// After the Giro gate the account number must be all digits and at most 9 long. Non-digits
        /// clear it, and longer input is cut to 9 characters and fails.
        /// </summary>
        protected bool ValidationAccountNumber(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex > 0)
            {
                value = "";
                return true;
            }
            if (!string.IsNullOrEmpty(value))
            {
                if (GetRecordValue(PROPERTY_AMOUNT_PAID, "").ToDecimal(0) == 0
                    || !IsCurrentPaymentMethodTypeMatches(PaymentType.Giro))
                {
                    value = "";
                    return true;
                }
                if (!Regex.IsMatch(value, "^[0-9]*$"))
                {
                    value = "";
                    e.Result.Code = ValidationCodes.AccountNumberMustOnlyBeNumeric;
                    return false;
                }
                if (value.Length > 9)
                {
                    value = value.Remove(9);
                    e.Result.Code = ValidationCodes.AccountNumberMoreThan9Characters;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Characters outside the SWIFT set clear the name. A name longer than 32 characters is cut
        /// and fails.
        /// </summary>
        protected bool ValidationAccountName(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex > 0)
            {
                value = "";
                return true;
            }
            if (!string.IsNullOrEmpty(value))
            {
                if (GetRecordValue(PROPERTY_AMOUNT_PAID, "").ToDecimal(0) == 0
                    || !IsCurrentPaymentMethodTypeMatches(PaymentType.Giro))
                {
                    value = "";
                    return true;
                }
                if (value.ContainsNonSwiftCharacters())
                {
                    value = "";
                    e.Result.Code = ValidationCodes.AccountNameOnlyAllowsSwiftCodes;
                    return false;
                }
                if (value.Length > 32)
                {
                    value = value.Remove(32);
                    e.Result.Code = ValidationCodes.AccountNameMoreThan32Characters;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// After the Giro gate, only length is checked: more than 25 characters are cut off and the
        /// rule fails.
        /// </summary>
        protected bool ValidationOnCheque(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex > 0)
            {
                value = "";
                return true;
            }
            if (!string.IsNullOrEmpty(value))
            {
                if (GetRecordValue(PROPERTY_AMOUNT_PAID, "").ToDecimal(0) == 0
                    || !IsCurrentPaymentMethodTypeMatches(PaymentType.Giro))
                {
                    value = "";
                    return true;
                }
                if (value.Length > 25)
                {
                    value = value.Remove(25);
                    e.Result.Code = ValidationCodes.ChequeNumberMoreThan25Characters;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Looks at the category of every record, not only the first, but writes the result only on
        /// the first. With no category supplied, the rule fails only when categories are tracked
        /// and required. When tracking is off, a supplied category is cleared with a warning. If no
        /// supplied category exists, required tracking gives an error. Otherwise the warning
        /// depends on length: more than 15 characters gives DoesNotExist, and shorter values give
        /// CouldNotBeFound.
        /// </summary>
        protected bool ValidateCategory(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex > 0)
            {
                value = "";
                return true;
            }

            var trackCategories = CompanyPreferences.TrackCategories;
            var requiredCategory = CompanyPreferences.RequireCategory == PreferencesUseCategoryTrackingAction.Enabled;

            var categories = GetAllRecordValues(PROPERTY_CATEGORY)
                .Where(x => !string.IsNullOrEmpty(x))
                .Distinct();

            if (!categories.Any())
            {
                if (trackCategories && requiredCategory)
                {
                    e.SetErrorCode(ValidationCodes.ImportCategoryCannotBeEmpty);
                    return false;
                }
                return true;
            }
            
            if (!trackCategories)
            {
                value = "";
                e.SetWarningCode(ValidationCodes.ImportCategoriesAreOff);
                return false;
            }
            
            // Deferred and enumerated several times below. The category cache keeps this from
            // calling the service again.
            var categoryId = categories
                .Select(x => GetCategoryByIdentifier(x))
                .Where(x => x != null).Select(x => x.Id);

            if (!categoryId.Any())
            {
                value = "";
                if (trackCategories && requiredCategory)
                {
                    e.SetErrorCode(ValidationCodes.ImportCategoryCannotBeEmpty);
                    return false;
                }
                if (trackCategories && !requiredCategory)
                {
                    if (categories.Any(x => !string.IsNullOrEmpty(x) && x.Length > 15))
                    {
                        e.SetWarningCode(ValidationCodes.ImportCategoryDoesNotExist);
                    }
                    else
                    {
                        e.SetWarningCode(ValidationCodes.ImportCategoryCouldNotBeFound);
                    }
                    return false;
                }
            }
            else
            {
                // The first category that resolves wins. Supplying more than one distinct category
                // also raises a warning.
                value = categoryId.First().ToString();

                if (categories.Where(x => !string.IsNullOrEmpty(x)).Distinct().HasMoreThanOneItem())
                {
                    e.SetWarningCode(ValidationCodes.ImportCategoryHasMoreThanOneItems);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only the first record is checked. The value is truncated to 20 characters with a code,
        /// then matched exactly by description. The matched source's Id replaces the text, and an
        /// unknown source is cleared and fails.
        /// </summary>
        protected bool ValidateReferralSource(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex > 0)
            {
                value = "";
                return true;
            }
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length > 20)
                {
                    value = value.Remove(20);
                    e.Result.Code = ValidationCodes.ImportReferralSourceMoreThan20Characters;
                }
                var source = GetReferralSourceByDesc(value);
                if (source == null)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ImportReferralSourceDoesNotExist;
                    return false;
                }
                value = source.Id.ToString();
            }
            return e.Result.Code == ValidationCodes.Valid;
        }

        /// <summary>
        /// Runs on every record. The value is cut to 30 characters without a code before the
        /// lookup. An unknown job is cleared and fails. An empty job fails only when the company
        /// warns about transactions with no job.
        /// </summary>
        protected bool ValidateJob(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length > 30)
                {
                    value = value.Remove(30);
                }
                var job = GetJobByIdentifier(value);
                if (job == null)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.JobDoesNotExist;
                    return false;
                }
                value = job.Id.ToString();
            }
            else
            {
                if (CompanyPreferences.WarnTransactionNoJobAssigned)
                {
                    e.Result.Code = ValidationCodes.ImportJobCannotBeEmpty;
                    return false;
                }
            }
            return e.Result.Code == ValidationCodes.Valid;
        }

        /// <summary>
        /// The salesperson found for a record index is reused while calls keep the same index,
        /// because the name columns are rewritten to the Id after the first lookup. The last name
        /// limit is 50 without a first name and 30 with one, and the first name limit is 20.
        /// Truncation sets a code but the lookup still runs. A match writes the card Id into both
        /// name columns of the line at _lineCounter.
        /// </summary>
        protected virtual bool ValidateSalesMan(ref string value, ImportRuleArgs e)
        {
            if (_currentRecordIndexSalesMan != e.RecordIndex)
            {
                _currentSalesperson = null;
            }
            _currentRecordIndexSalesMan = e.RecordIndex;
            
            if (_currentSalesperson != null)
            {
                return true;
            }

            var lastname = GetRecordValue(PROPERTY_SALES_PERSON_LAST_NAME, "") ?? "";
            var firstname = GetRecordValue(PROPERTY_SALES_PERSON_FIRST_NAME, "") ?? "";
            // With no last name the salesperson is treated as absent, and a stray first name is
            // blanked so it is not validated alone.
            if (string.IsNullOrEmpty(lastname))
            {
                value = "";
                //this is to avoid form validaton error when first name has data but last name is blank
                SetRecordValue(PROPERTY_SALES_PERSON_FIRST_NAME, "");
                return true;
            }
            var lastNameMaxLength = string.IsNullOrEmpty(firstname) ? 50 : 30;
            if (lastname.Length > lastNameMaxLength)
            {
                lastname = lastname.Remove(lastNameMaxLength);
                e.Result.Code = ValidationCodes.ImportSalespersonCardIDMoreThan20Characters;
            }
            if (!string.IsNullOrEmpty(firstname) && firstname.Length > 20)
            {
                firstname = firstname.Remove(20);
                e.Result.Code = ValidationCodes.ImportSalespersonCardIDMoreThan20Characters;
            }
            _currentSalesperson = GetEmployeeByName(lastname, firstname);
            if (_currentSalesperson == null)
            {
                value = "";
                //this is to avoid form validaton error
                SetRecordValue(PROPERTY_SALES_PERSON_FIRST_NAME, "");
                SetRecordValue(PROPERTY_SALES_PERSON_LAST_NAME, "");
                e.Result.Code = ValidationCodes.ImportSalesManDoesNotExist;
                return false;
            }
            value = _currentSalesperson.Id.ToString();
            SetRecordValue(PROPERTY_SALES_PERSON_FIRST_NAME, value);
            SetRecordValue(PROPERTY_SALES_PERSON_LAST_NAME, value);
            return e.Result.Code == ValidationCodes.Valid;
        }

        /// <summary>
        /// Only the first record is checked. The status must be exactly one of P, E, B or A, so an
        /// empty value also fails.
        /// </summary>
        protected bool ValidationDeliveryStatus(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex > 0)
            {
                value = "";
                return true;
            }
            if (!VALID_DELIVERYSTATUS.Contains(value))
            {
                value = "";
                e.Result.Code = ValidationCodes.ImportValueMustBeOneOfPEBA;
                return false;
            }
            return true;
        }

        protected bool ValidationDescription(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value) && value.Length > 1000)
            {
                value = value.Remove(1000);
                e.Result.Code = ValidationCodes.ImportDescReceivedMoreThan1000Characters;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks a line's tax code against its own amounts. A code whose type does not fit is
        /// cleared; in the single-tax format the line's tax is then folded into Amount, for example
        /// 100 plus 10 becomes "110", and the rule warns. A missing code with tax present takes the
        /// customer's default tax code Id and warns. Otherwise a code found by its text is replaced
        /// by its Id, and a code not found stays as written.
        /// </summary>
        protected bool ValidateTax(ref string value, ImportRuleArgs e)
        {
            var defaultTaxCode = _currentCard != null && _currentCard.SellingDetails != null
                ? _currentCard.SellingDetails.TaxCodeId.ToString()
                : "";
           
            // Each tuple pairs a tax category with whether this record has a nonzero amount in
            // that category's Premier column, plus the code to report when the file's tax code
            // does not allow it.
            var setupTaxCodes = new List<Tuple<TaxCodeHelper.TaxCodeCategory?, bool?, ValidationCodes?>>();
            var taxCodeHelper = new TaxCodeHelper(Cache.GetItemMap<ITaxCode>());
            var hasGstAmount = GetRecordValue(PROPERTY_GST_AMOUNT, e.RecordIndex, "").ToDecimal(0) != 0;
            var hasNonGstAmount = GetRecordValue(PROPERTY_NON_GST_AMOUNT, e.RecordIndex, "").ToDecimal(0) != 0;
            var hasLctAmount = GetRecordValue(PROPERTY_LCT_AMOUNT, e.RecordIndex, "").ToDecimal(0) != 0;
            setupTaxCodes.Add(new Tuple<TaxCodeHelper.TaxCodeCategory?, bool?, ValidationCodes?>(
                TaxCodeHelper.TaxCodeCategory.Gst,
                hasGstAmount,
                ValidationCodes.GstAmountNotAllowedIfNoGtsTaxCodesInFile));

            setupTaxCodes.Add(new Tuple<TaxCodeHelper.TaxCodeCategory?, bool?, ValidationCodes?>(
                TaxCodeHelper.TaxCodeCategory.NonGst,
                hasNonGstAmount,
                ValidationCodes.NonGstAmountNotAllowedIfNoNonGstTaxCodesInFile));

            setupTaxCodes.Add(new Tuple<TaxCodeHelper.TaxCodeCategory?, bool?, ValidationCodes?>(
                TaxCodeHelper.TaxCodeCategory.Lct,
                hasLctAmount,
                ValidationCodes.LctAmountNotAllowedIfNoLctTaxCodesInFile));

            if (!string.IsNullOrEmpty(value))
            {
                var validTaxCodeType = taxCodeHelper.ValidateTaxCodeType(
                        setupTaxCodes,
                        value,
                        TaxCodeHelper.ImportType.Sales,
                        !IsPremierFileFormat);

                if (validTaxCodeType != ValidationCodes.Valid)
                {
                    value = "";
                    if (!IsPremierFileFormat)
                    {
                        var taxAmount = GetRecordValue(PROPERTY_TAX_AMOUNT, e.RecordIndex, "").ToDecimal(0);
                        var amount = GetRecordValue(PROPERTY_AMOUNT, e.RecordIndex, "").ToDecimal(0);
                        // Amounts are read from e.RecordIndex but written through SetRecordValue,
                        // which targets the line at _lineCounter.
                        SetRecordValue(PROPERTY_AMOUNT, (amount + taxAmount).ToString());
                    }
                    e.SetWarningCode(validTaxCodeType);
                    return false;
                }
            }
            else
            {
                if (!IsPremierFileFormat)
                {
                    if (GetRecordValue(PROPERTY_TAX_AMOUNT, e.RecordIndex, "").ToDecimal(0) != 0)
                    {
                        value = defaultTaxCode;
                        e.SetWarningCode(ValidationCodes.ImportTaxCodeCannotBeEmpty);
                        return false;
                    }
                }
                else if (hasGstAmount || hasNonGstAmount || hasLctAmount)
                {
                    value = defaultTaxCode;
                    e.SetWarningCode(ValidationCodes.ImportTaxCodeCannotBeEmpty);
                    return false;
                }
            }

            var taxCode = _taxCodeHelper.GetTaxCodeByCode(value);

            if (taxCode != null)
            {
                value = taxCode.Id.ToString();
            }
            taxCodeHelper = null;
            return true;
        }

        /// <summary>
        /// Runs three checks in order. Any code whose category is Invalid (VAT or SST) fails first.
        /// Then each nonzero amount needs at least one code of the matching category. Example: a
        /// group with GST and LCT children passes a nonzero LCT amount, but a GST-only code fails a
        /// nonzero non-GST amount with codeWhenNotAllowNonGstAmount.
        /// </summary>
        private ValidationCodes ValidateTaxCodeType(
            bool hasGstAmount,
            bool hasNonGstAmount,
            bool hasLctAmount,
            IEnumerable<ITaxCode> taxCodes,
            ValidationCodes codeWhenInvalidTaxCodeType,
            ValidationCodes codeWhenNotAllowGstAmount,
            ValidationCodes codeWhenNotAllowNonGstAmount,
            ValidationCodes codeWhenNotAllowLctAmount)
        {
            if (taxCodes.Any(x => GetTaxCodeCategory(x.CodeType) == TaxCodeCategory.Invalid))
            {
                return codeWhenInvalidTaxCodeType;
            }

            if (hasGstAmount)
            {
                if (!taxCodes.Any(x => GetTaxCodeCategory(x.CodeType) == TaxCodeCategory.Gst))
                {
                    return codeWhenNotAllowGstAmount;
                }
            }

            if (hasNonGstAmount)
            {
                if (!taxCodes.Any(x => GetTaxCodeCategory(x.CodeType) == TaxCodeCategory.NonGst))
                {
                    return codeWhenNotAllowNonGstAmount;
                }
            }

            if (hasLctAmount)
            {
                if (!taxCodes.Any(x => GetTaxCodeCategory(x.CodeType) == TaxCodeCategory.Lct))
                {
                    return codeWhenNotAllowLctAmount;
                }
            }

            return ValidationCodes.Valid;
        }

        /// <summary>
        /// Unknown covers every type not listed in GetTaxCodeCategory, groups included. Such codes
        /// neither fail the Invalid check nor satisfy an amount category.
        /// </summary>
        internal enum TaxCodeCategory
        {
            // ReSharper disable UnusedMember.Global
            Unknown,
            NonGst,
            Gst,
            Lct,
            Invalid
        }

        /// <summary>
        /// Sorts tax code types into the amount categories used by the freight check. FPT, NOT and
        /// Canadian PST count as non-GST, and VAT and SST are invalid for these imports.
        /// </summary>
        internal static TaxCodeCategory GetTaxCodeCategory(TaxCodeType codeType)
        {
            switch (codeType)
            {
                case TaxCodeType.FPTTax:
                case TaxCodeType.NOTTax:
                case TaxCodeType.CanadianPSTTax:
                    return TaxCodeCategory.NonGst;
                case TaxCodeType.GSTTax:
                    return TaxCodeCategory.Gst;
                case TaxCodeType.LCTTax:
                    return TaxCodeCategory.Lct;
                case TaxCodeType.VATTax:
                case TaxCodeType.SSTTax:
                    return TaxCodeCategory.Invalid;
                default:
                    return TaxCodeCategory.Unknown;
            }
        }

        /// <summary>
        /// Writes the same value into the GST, non-GST and LCT amount columns of one record. A
        /// column that is not mapped, or a row that is too short, is skipped.
        /// </summary>
        private void SetTaxAmountFields(int recordIndex, string value)
        {
            SetRecordValue(PROPERTY_GST_AMOUNT, recordIndex, value);
            SetRecordValue(PROPERTY_NON_GST_AMOUNT, recordIndex, value);
            SetRecordValue(PROPERTY_LCT_AMOUNT, recordIndex, value);
        }

        /// <summary>
        /// A tax code that is not a group with children comes back as a one-element sequence, which
        /// is null when the code is null. A group comes back as its children, looked up by Id in
        /// the tax code helper.
        /// </summary>
        private IEnumerable<ITaxCode> GetChildTaxCodes(ITaxCode taxCode)
        {
            if (taxCode == null || taxCode.CodeType != TaxCodeType.Group || taxCode.Children == null
                || taxCode.Children.Count == 0)
            {
                return new[] { taxCode };
            }
            return taxCode.Children.Select(x => _taxCodeHelper.GetTaxCodeById(x));
        }

        /// <summary>
        /// An empty tax amount becomes "0" and passes. An unparsable or out-of-range amount is
        /// cleared and is an error. Any other amount is stored with 4 decimals, for example "7.5"
        /// becomes "7.5000".
        /// </summary>
        protected bool ValidateTaxAmount(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                var amount = value.ToDecimal();
                if (!amount.HasValue || amount.Value > MAX_DECIMAL_13_2 || amount.Value < MIN_DECIMAL_13_2)
                {
                    value = "";
                    e.SetErrorCode(ValidationCodes.TheTaxAmountMustBeBetweenMinus9999999999999AndPlus9999999999999);
                    return false;
                }
                value = RoundCurrency(amount.Value);
            }
            else
            {
                value = "0";
            }
            return true;
        }

        /// <summary>
        /// Only the first record is checked. The value is cut to 20 characters with a code, matched
        /// exactly by description, and replaced by the shipping method's Id. An unknown method is
        /// cleared and fails.
        /// </summary>
        protected bool ValidationShipment(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex > 0)
            {
                value = "";
                return true;
            }
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length > 20)
                {
                    value = value.Remove(20);
                    e.Result.Code = ValidationCodes.ImportShippingCodeMoreThan20Characters;
                }
                var ship = GetShippingMethodByDesc(value);
                if (ship == null)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ImportShippingCodeDoesNotExist;
                    return false;
                }
                value = ship.Id.ToString();
            }
            return e.Result.Code == ValidationCodes.Valid;
        }

        /// <summary>
        /// Only the first record keeps a shipping date. A value that does not parse as a date is
        /// cleared and fails, and an empty value passes.
        /// </summary>
        protected bool ValidateShippingDate(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex > 0)
            {
                value = "";
                return true;
            }
            if (!string.IsNullOrEmpty(value))
            {
                if (!value.ToDateTime().HasValue)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.ImportShippingDateInvalid;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only the first record keeps a comment. Text longer than 2000 characters is cut off and
        /// fails.
        /// </summary>
        protected bool ValidateComment(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex > 0)
            {
                value = "";
                return true;
            }
            if (!string.IsNullOrEmpty(value) && value.Length > 2000)
            {
                value = value.Remove(2000);
                e.Result.Code = ValidationCodes.ImportCommentReceivedMoreThan2000Characters;
                return false;
            }
            return true;
        }
		/// <summary>
		/// Only the first record is checked. A code must be up to three letters, digits or hyphens:
		/// "GST" passes and "GST1" is cleared with a warning. The code must exist, and its children
		/// must cover each nonzero freight split amount. The LCT count across the code and its
		/// children must stay at 1 or less. A code with no freight amount blanks the freight tax
		/// columns on the current line.
		/// </summary>
		protected virtual bool ValidateFreightTaxCode(ref string value, ImportRuleArgs e)
		{
			if (e.RecordIndex > 0)
			{
				value = "";
				return true;
			}
			_currentFreightTaxCode = null;
			// Any non-empty text counts as a freight amount here, even "0".
			var hasFreightAmount = !string.IsNullOrEmpty(GetRecordValue(PROPERTY_FREIGHT_AMOUNT, e.RecordIndex, ""));
			if (!string.IsNullOrEmpty(value))
			{
				if (!Regex.IsMatch(value, "^[a-zA-Z0-9\\-]{0,3}$"))
				{
					value = "";
					e.SetWarningCode(ValidationCodes.ImportShipTaxCodeInvalid);
					return false;
				}
				_currentFreightTaxCode = _taxCodeHelper.GetTaxCodeByCode(value);
				if (_currentFreightTaxCode == null)
				{
					value = "";
					e.SetWarningCode(ValidationCodes.ImportShipTaxCodeDoesNotMatchAnyExistingTaxCode);
					return false;
				}

				if (!hasFreightAmount)
				{
					SetRecordValue(PROPERTY_FREIGHT_TAX_AMOUNT, "");
					SetRecordValue(PROPERTY_FREIGHT_GST_AMOUNT, "");
					SetRecordValue(PROPERTY_FREIGHT_NON_GST_AMOUNT, "");
					SetRecordValue(PROPERTY_FREIGHT_LCT_AMOUNT, "");
				}

				var hasGstAmount = GetRecordValue(PROPERTY_FREIGHT_GST_AMOUNT, e.RecordIndex, "").ToDecimal(0) != 0;
				var hasNonGstAmount = GetRecordValue(PROPERTY_FREIGHT_NON_GST_AMOUNT, e.RecordIndex, "").ToDecimal(0) != 0;
				var hasLctAmount = GetRecordValue(PROPERTY_FREIGHT_LCT_AMOUNT, e.RecordIndex, "").ToDecimal(0) != 0;

				var taxCodes = GetChildTaxCodes(_currentFreightTaxCode);
				var validTaxCodeType = this.ValidateTaxCodeType(
					hasGstAmount,
					hasNonGstAmount,
					hasLctAmount,
					taxCodes,
					ValidationCodes.InvalidTaxCodeForFreightAmountInTotal,
					ValidationCodes.ImportFreightTaxCodeHasNoGstAndGstAmountNotEmpty,
					ValidationCodes.ImportFreightTaxCodeHasNoNonGstAndNonGstAmountNotEmpty,
					ValidationCodes.ImportFreightTaxCodeHasNoLctAndLctAmountNotEmpty);

				if (validTaxCodeType != ValidationCodes.Valid)
				{
					value = "";
					e.SetErrorCode(validTaxCodeType);
					return false;
				}

				_currentLctTaxCount += taxCodes.Count(x => x.CodeType == TaxCodeType.LCTTax);
				if (_currentLctTaxCount > 1)
				{
					value = "";
					e.SetErrorCode(ValidationCodes.ImportSeveralFreightTaxToLctCodeNotAllowed);
					return false;
				}
				value = _currentFreightTaxCode.Id.ToString();
			}
			else
			{
				// With freight present but no code, the customer's selling tax code is used when a
				// customer is resolved, and the rule warns either way.
				if (hasFreightAmount)
				{
					if (_currentCard != null)
					{
						_currentFreightTaxCode = _taxCodeHelper.GetTaxCodeById(_currentCard.SellingDetails.TaxCodeId.GetValueOrDefault());
						value = _currentFreightTaxCode != null ? _currentFreightTaxCode.Id.ToString() : "";
					}
					e.SetWarningCode(ValidationCodes.ImportShipTaxCodeCannotBeEmpty);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Only the first record keeps a journal memo. A memo longer than 255 characters is cut off
		/// and fails.
		/// </summary>
		protected bool ValidateJournalMemo(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex > 0)
            {
                value = "";
                return true;
            }
            if (!string.IsNullOrEmpty(value) && value.Length > 255)
            {
                value = value.Remove(255);
                e.Result.Code = ValidationCodes.ImportJrnlMemoMoreThan255Characters;
                return false;
            }
            return true;
        }

        /// <summary>
        /// For alpha account identifiers only the length is checked. Otherwise a hyphen, if any,
        /// must be the second character, the raw value may be at most 6 characters, and the
        /// formatted number must not be null. For example, "4-1000" passes these checks while
        /// "41-000" fails. The account must then exist and must not be a header. An empty account
        /// fails only when the line's Amount is nonzero.
        /// </summary>
        protected bool ValidateAccount(ref string value, ImportRuleArgs e)
        {
            _currentAccount = null;
            var key = value;
            if (!string.IsNullOrEmpty(value))
            {
                if (UseAlphaAccountidentifier(CompanyFile))
                {
                    if (!AccountUtility.VerifyAlphaAccountIdentifierLength(key))
                    {
                        value = "";
                        e.Result.Code = ValidationCodes.ImportGLAccountDoesNotExist;
                        return false;
                    }
                }
                else
                {
                    bool hasIncorrectFormat = false;
                    if (value.Contains("-") && value.IndexOf("-") != 1)
                    {
                        hasIncorrectFormat = true;
                    }

                    key = AccountUtility.GetFormattedAccountNumber(value);
                    
                    if (key == null || value.Length > 6 || hasIncorrectFormat)
                    {
                        value = "";
                        e.Result.Code = ValidationCodes.ImportGLAccountDoesNotExist;
                        return false;
                    }
                }
                _currentAccount = AccountService.GetAccountByIdentifier(key);
                if (_currentAccount == null || _currentAccount.IsHeader)
                {
                    _currentAccount = null;
                    value = "";
                    e.Result.Code = ValidationCodes.AccountDoesNotExist;
                    return false;
                }
                value = _currentAccount.Id.ToString();
            }
            else
            {
                if (GetRecordValue(PROPERTY_AMOUNT, e.RecordIndex, "").ToDecimal(0) != 0)
                {
                    e.Result.Code = ValidationCodes.ImportGLAcctCannotBeEmpty;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Unlike tax amounts, an empty amount fails. Valid values are stored with 4 decimals, for
        /// example "-12.5" becomes "-12.5000".
        /// </summary>
        protected virtual bool ValidateAmount(ref string value, ImportRuleArgs e)
        {
            var amount = value.ToDecimal();
            if (string.IsNullOrEmpty(value) || !amount.HasValue || amount.Value > MAX_DECIMAL_13_2
                || amount.Value < MIN_DECIMAL_13_2)
            {
                value = "";
                e.Result.Code = ValidationCodes.ImportAmountMustBeBetweenMinus9999999999999AndPlus9999999999999;
                return false;
            }
            value = RoundCurrency(amount.Value);
            return true;
        }

        /// <summary>
        /// Only the first record is checked. An out-of-range freight amount fails. Without a
        /// default freight revenue account, the amount and every freight column on the current line
        /// are blanked and the rule fails. An empty freight amount fails only when the
        /// tax-inclusive freight column has a value.
        /// </summary>
        protected bool ValidateFreightAmount(ref string value, ImportRuleArgs e)
        {
            if (e.RecordIndex > 0)
            {
                value = "";
                return true;
            }
            if (!string.IsNullOrEmpty(value))
            {
                var amount = value.ToDecimal();
                if (!amount.HasValue || amount.Value > MAX_DECIMAL_13_2 || amount.Value < MIN_DECIMAL_13_2)
                {
                    value = "";
                    e.Result.Code =
                        ValidationCodes.ImportFreightAmountMustBeBetweenMinus9999999999999AndPlus9999999999999;
                    return false;
                }
                if (!CompanyFile.GetDefaultAccountId(DefaultAccountSettingType.FreightRevenue).HasValue)
                {
                    value = "";
                    SetRecordValue(PROPERTY_INC_FREIGHT_AMOUNT, "");
                    SetRecordValue(PROPERTY_FREIGHT_TAX_CODE, "");
                    SetRecordValue(PROPERTY_FREIGHT_TAX_AMOUNT, "");
                    SetRecordValue(PROPERTY_FREIGHT_NON_GST_AMOUNT, "");
                    SetRecordValue(PROPERTY_FREIGHT_GST_AMOUNT, "");
                    SetRecordValue(PROPERTY_FREIGHT_LCT_AMOUNT, "");
                    e.Result.Code = ValidationCodes.ImportFreightRevenueAccountNotFound;
                    return false;
                }
                value = RoundCurrency(amount.Value);
            }
            else
            {
                if (!string.IsNullOrEmpty(GetRecordValue(PROPERTY_INC_FREIGHT_AMOUNT, "")))
                {
                    e.Result.Code = ValidationCodes.ImportFreightAmountMustBeBetweenMinus9999999999999AndPlus9999999999999;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts every currency code and exchange rate unchanged. Both methods are registered for
        /// their columns in AddCommonFieldsValidations.
        /// </summary>
        protected bool ValidateCurrency(ref string value, ImportRuleArgs e)
        {
            return true;
        }

        protected bool ValidateExchangeRate(ref string value, ImportRuleArgs e)
        {
            return true;
        }

        /// <summary>
        /// Runs on every record. A detail date that does not parse is cleared and fails, and an
        /// empty date passes.
        /// </summary>
        protected bool ValidateDetailDate(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (!value.ToDateTime().HasValue)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.DetailDateInvalid;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Queries cards by name, then for individuals requires the last name and first name to
        /// match exactly, with null treated as empty. For companies the last name is compared with
        /// the company name. The first employee-type card is cached under "last|first", null misses
        /// included, and a hit also seeds the card-ID cache.
        /// </summary>
        protected ICard GetEmployeeByName(string lastName, string firstName)
        {
            if (string.IsNullOrEmpty(lastName))
            {
                return null;
            }
            var key = $"{lastName}|{firstName}";
            if (!_employeeCache.ContainsKey(key))
            {
                var card = CompanyFile.Application.CreateService<IIntCardService>(CompanyFile)
                    .GetCardsByName(firstName ?? "", lastName)
                    .Where(
                        x =>
                        x.IsIndividual ? x.Name == lastName && (x.Name2 ?? "") == (firstName ?? "") : x.CompanyName == lastName)
                    .FirstOrDefault(x => x.Type == CardType.Employee);
                _employeeCache.Add(key, card);
                if (card != null && !_employeeByCardIdCache.ContainsKey(card.Identifier))
                {
                    _employeeByCardIdCache.Add(card.Identifier, card);
                }
            }
            return _employeeCache[key];
        }

        /// <summary>
        /// "*None" and empty identifiers mean no employee. A card that is not an employee is cached
        /// as null. A hit is also stored in the name cache under the card's name and Name2.
        /// </summary>
        protected ICard GetEmployeeByCardId(string cardId)
        {
            if (string.IsNullOrEmpty(cardId) || cardId == "*None")
            {
                return null;
            }
            if (!_employeeByCardIdCache.ContainsKey(cardId))
            {
                var card = CompanyFile.Application.CreateService<ICardService>(CompanyFile).GetCardByIdentifier(cardId);
                if (card != null && card.Type == CardType.Employee)
                {
                    _employeeByCardIdCache.Add(
                        cardId,
                        CompanyFile.Application.CreateService<ICardService>(CompanyFile).GetCardByIdentifier(cardId));
                    var key = $"{(card.IsIndividual ? card.Name : card.CompanyName)}|{card.Name2}";
                    if (!_employeeCache.ContainsKey(key))
                    {
                        _employeeCache.Add(key, card);
                    }
                }
                else
                {
                    _employeeByCardIdCache.Add(cardId, null);
                }
            }
            return _employeeByCardIdCache[cardId];
        }

        /// <summary>
        /// Loads every payment method on first use in an import. Descriptions are compared with ==,
        /// so the match is exact and case-sensitive, and the first one found wins.
        /// </summary>
        protected IPaymentMethod GetPaymentMethodByDesc(string description)
        {
            if (string.IsNullOrEmpty(description))
            {
                return null;
            }
            if (_allPaymentMethods == null)
            {
                _allPaymentMethods = CompanyFile.Application.CreateService<IPaymentMethodService>(CompanyFile).GetAllItems();
            }
            return _allPaymentMethods.FirstOrDefault(x => x.Description == description);
        }
    
        /// <summary>
        /// Caches each identifier's result, null included, for the rest of the import.
        /// </summary>
        protected ICategory GetCategoryByIdentifier(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }
            if (!_categoryCache.ContainsKey(identifier))
            {
                _categoryCache.Add(
                    identifier,
                    CompanyFile.Application.CreateService<ICategoryService>(CompanyFile)
                        .GetCategoryByIdentifier(identifier));
            }
            return _categoryCache[identifier];
        }

        /// <summary>
        /// Same load-once and exact description match as payment methods, applied to referral
        /// sources.
        /// </summary>
        protected IReferralSource GetReferralSourceByDesc(string description)
        {
            if (string.IsNullOrEmpty(description))
            {
                return null;
            }
            if (_allReferralSources == null)
            {
                _allReferralSources =
                    CompanyFile.Application.CreateService<IReferralSourceService>(CompanyFile).GetAllItems();
            }
            return _allReferralSources.FirstOrDefault(x => x.Description == description);
        }

        /// <summary>
        /// Caches each job identifier's result, null included, for the rest of the import.
        /// </summary>
        protected IJob GetJobByIdentifier(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }
            if (!_jobCache.ContainsKey(identifier))
            {
                _jobCache.Add(
                    identifier,
                    CompanyFile.Application.CreateService<IIntJobService>(CompanyFile)
                        .GetJobByIdentifier(identifier));
            }
            return _jobCache[identifier];
        }

        /// <summary>
        /// Same load-once and exact description match as payment methods, applied to shipping
        /// methods.
        /// </summary>
        protected IShippingMethod GetShippingMethodByDesc(string description)
        {
            if (string.IsNullOrEmpty(description))
            {
                return null;
            }
            if (_allShippingMethods == null)
            {
                _allShippingMethods =
                    CompanyFile.Application.CreateService<IShippingMethodService>(CompanyFile).GetAllItems();
            }
            return _allShippingMethods.FirstOrDefault(x => x.Description == description);
        }

        /// <summary>
        /// Caches each item number's result, null included, for the rest of the import.
        /// </summary>
        protected IItem GetItemByNumber(string number)
        {
            if (string.IsNullOrEmpty(number))
            {
                return null;
            }
            if (!_itemCache.ContainsKey(number))
            {
                _itemCache.Add(
                    number,
                    CompanyFile.Application.CreateService<IItemService>(CompanyFile).GetItemByNumber(number));
            }
            return _itemCache[number];
        }

        /// <summary>
        /// Removes duplicate numbers before one batch lookup. Results go straight back from the
        /// service and are not added to _itemCache.
        /// </summary>
        protected IEnumerable<IItem> GetItemByNumbers(IEnumerable<string> itemNumbers)
        {
            var uniqueItemNumbers = itemNumbers.Distinct();

            if (_itemService == null)
            {
                _itemService = CompanyFile.Application.CreateService<IItemService>(CompanyFile);
                return _itemService.GetItemByNumbers(uniqueItemNumbers);
            }

            return _itemService.GetItemByNumbers(uniqueItemNumbers);
        }

        /// <summary>
        /// A null location uses the item's total quantity on hand, with a key such as "12::". A
        /// location uses that location's quantity, with a key such as "12::3". Because
        /// OnAfterFetchRecord clears the cache, each sale reads fresh quantities.
        /// </summary>
        protected decimal GetItemQuantityOnHand(int itemId, int? locationId)
        {
            var key = $"{itemId}::{locationId}";
            if (!_itemQuantityCache.ContainsKey(key))
            {
                if (locationId.HasValue)
                {
                    _itemQuantityCache.Add(
                        key,
                        CompanyFile.Application.CreateService<IIntInventoryPoolService>(CompanyFile)
                            .GetQuantityOnHandByItemAndLocation(itemId, locationId.Value));
                }
                else
                {
                    _itemQuantityCache.Add(
                        key,
                        CompanyFile.Application.CreateService<IIntInventoryPoolService>(CompanyFile)
                            .GetQuantityOnHandByItem(itemId));
                }
            }
            return _itemQuantityCache[key];
        }

        /// <summary>
        /// Gets the location given the identifier.
        /// </summary>
        /// <param name="identifier">Identifier.</param>
        /// <returns>The location by identifier.</returns>
        protected ILocation GetLocationByIdentifier(string identifier)
        {
            // Misses are cached as null. The default location may already be here, because
            // GetDefaultLocation adds it under its identifier.
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }
            if (!_locationCache.ContainsKey(identifier))
            {
                _locationCache.Add(identifier, CompanyFile.Application.CreateService<ILocationService>(CompanyFile).GetLocationByIdentifier(identifier));
            }
            return _locationCache[identifier];
        }

        /// <summary>
        /// Fetched once per import. A null result is not remembered, so the service is asked again
        /// on the next call.
        /// </summary>
        protected ILocation GetDefaultLocation()
        {
            if (_defaultLocation == null)
            {
                _defaultLocation = CompanyFile.Application.CreateService<ILocationService>(CompanyFile).GetDefaultLocation();
                if (_defaultLocation != null && !_locationCache.ContainsKey(_defaultLocation.Identifier))
                {
                    _locationCache.Add(_defaultLocation.Identifier, _defaultLocation);
                }
            }
            return _defaultLocation;
        }

        protected IActivity GetActivityByIdentifier(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }
            if (!_activityCache.ContainsKey(identifier))
            {
                _activityCache.Add(
                    identifier,
                    CompanyFile.Application.CreateService<IActivityService>(CompanyFile)
                        .GetActivityByIdentifier(identifier));
            }
            return _activityCache[identifier];
        }

        /// <summary>
        /// Asks the service on every call; no result is cached.
        /// </summary>
        protected bool IsDuplicatedInvoiceNumber(string invoiceNumber)
        {
            return
                CompanyFile.Application.CreateService<IIntSaleEventService>(CompanyFile)
                    .IsDuplicateSaleEvent(invoiceNumber);
        }

        /// <summary>
        /// Only numeric text is padded: "42" becomes "00000042", while "INV42" and numbers already
        /// 8 or more digits long are unchanged.
        /// </summary>
        private string FormatInvoiceNumber(string invoiceNumber, bool isInteger)
        {
            return
                isInteger
                    ? invoiceNumber.PadLeft(InvoiceMaxLength, '0')
                    : invoiceNumber;
        }

        protected bool IsDuplicateCustomerPO(string customerPO, int cardId)
        {
            return
                CompanyFile.Application.CreateService<IIntSaleEventService>(CompanyFile)
                    .IsDuplicateCustomerPo(cardId, customerPO, 0);
        }

        /// <summary>
        /// Returns false when no payment method has been resolved for this sale. A null type array
        /// matches any method.
        /// </summary>
        protected bool IsCurrentPaymentMethodTypeMatches(params PaymentType[] types)
        {
            if (_currentPaymentMethod == null)
            {
                return false;
            }
            return types == null || types.Contains(_currentPaymentMethod.Type);
        }

        /// <summary>
        /// Formats with exactly four decimal places, for example 12.5 becomes "12.5000". The
        /// current culture's decimal separator applies.
        /// </summary>
        protected string RoundCurrency(decimal value)
        {
            return $"{value:0.0000}";
        }

        /// <summary>
        /// Compares after rounding both values to two places, so 1.001 and 1.004 count as equal.
        /// </summary>
        protected bool CurrencyEquals(decimal value1, decimal value2)
        {
            return RoundingUtility.Round(value1, 2) == RoundingUtility.Round(value2, 2);
        }

        /// <summary>
        /// Sets up the same per-sale state as ImportData but always uses UpdateDuplicates mode. It
        /// does not clear the caches, reset _lineCounter, call OnAfterFetchRecord or create
        /// _taxCodeHelper, so those keep whatever earlier calls left.
        /// </summary>
        private void SetupOdbcBeforeInsertItem(IEnumerable<IRecord> records, IEnumerable<PropertyMapping> mappings)
        {
            InitObject();
            _validationResults = new List<IValidationResult>();
            _formatter = GetFormatter();

            _records = records;
            _mappings = mappings;
            this.Mode = DuplicateCheckMode.UpdateDuplicates;
            _salesType = this.InitSalesType(GetRecordValue(PROPERTY_SALE_STATUS));
        }
    }
}
