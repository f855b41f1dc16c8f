/*
 * Imports rows of text fields into the company file, with the whole batch running inside one
 * transaction scope. ImportData turns each row into a record, skips blank or marked rows, and
 * dispatches on the first field: 0 checks a tax code, 1 imports a supplier card, 2 gathers a
 * purchase header with the lines that follow it, and 3 gathers a general journal entry with its
 * following lines. GetPropertyMappings gives the column layout for each type. Before rows reach
 * the matching import service, MapRecords and CreateRecord pad short rows to that layout,
 * computing tax splits through CalculateTaxAmount. All services share one data cache, and the
 * transaction completes only when no result holds an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.ImportExport;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// The only state this class keeps itself is Cache, which every later ImportData call on the
    /// same instance reuses once it is set.
    /// </summary>
    [RegisterProfiledType(typeof(IRetailImportManagerContainerService), ProductCode.Unknown, ComplianceRegion.Global)]
    [EndpointContract(typeof(IRetailImportManagerContainerService))]
    public class RetailImportManagerContainerService : Huxley.Services.Core.Service, IRetailImportManagerContainerService
    {
        /// <summary>
        /// The data cache given to every import service and used for the tax code lookups, so all
        /// records of one import read through the same cache.
        /// </summary>
        private IDataCache Cache { get; set; }

        /// <summary>
        /// Leaves Cache unset; ImportData creates an OnlineDataCache on first use unless SetCache
        /// supplied one earlier.
        /// </summary>
        public RetailImportManagerContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        /// <summary>
        /// Isolated this method for testing purpose.
        /// </summary>
        /// <param name="dataCache"></param>
        public void SetCache(IDataCache dataCache)
        {
            // Replaces any cache already held, including one that an earlier ImportData call
            // created.
            Cache = dataCache;
        }

        /// <summary>
        /// Results follow file order. A record may add none, such as a skipped row or a type 0 row
        /// whose tax code exists. It may also add several, for example one from the amount checks
        /// and one from its import.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IImportResult> ImportData(IEnumerable<IEnumerable<string>> rows, bool suppressChanges, ImportFileVersion fileVersion)
        {
            // Holds the rows sent to an import service as one unit: the current record plus, for
            // types 2 and 3, the lines that follow it. It is cleared for each new typed record, so
            // no group carries over into the next.
            IList<IRecord> controlGroup = new List<IRecord>();
            IList<IImportResult> results = new List<IImportResult>();
            // The cache is created once and kept in the property, so later calls reuse it.
            if (Cache == null)
            {
                Cache = new OnlineDataCache(CompanyFile);
            }
            // Every import service writes inside this scope. Complete is called at the end only
            // when no result has an error, so one bad record leaves the whole batch uncompleted.
            using (var tScope = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
            {
                // Null rows are kept in the queue as null so they can be skipped below. A queue is
                // used because types 2 and 3 take the lines after their header straight from it.
                var records = new Queue<IRecord>(rows.Select(a => a != null ? new Record(a) : null).ToList());
                while (records.Count > 0)
                {
                    // validationResults collects what the import services return for this record,
                    // while preValidation collects checks made here before or instead of an
                    // import. Both lists are new for each row.
                    var validationResults = new List<IValidationResult>();
                    var preValidation = new List<IValidationResult>();
                    // Declared outside the try so the catch blocks can attach errors to the row
                    // being handled. For types 2 and 3 that may be a line after the header.
                    IRecord record = null;
                    try
                    {
                        record = records.Dequeue();
                        // Rows that are null, whose fields are all blank, or that have any field
                        // containing the [Exported] marker produce no result at all.
                        if (record == null || record.Fields.All(string.IsNullOrWhiteSpace) || record.Fields.Any(a => a.Contains("[Exported]")))
                        {
                            continue;
                        }
                        // Only type 2 rows with more than 30 fields are checked here. Any errors
                        // found are reported, but the record still goes on to its import below.
                        var validateResults = ValidateTaxFreightImportDutyAmount(record);
                        if (validateResults.Count > 0)
                        {
                            preValidation.AddRange(validateResults);
                            results.Add(new ImportResult(preValidation, record));
                        }
                        if (record.Fields.Count > 0)
                        {
                            // The first field selects the record type. Types other than 0 to 3
                            // fall through the switch with no import result.
                            var type = record.Fields[0];
                            // Mapping columns line up with field indexes, because field 0 holds
                            // the type and column numbers start at 1.
                            var mapping = GetPropertyMappings(type);

                            controlGroup.Clear();
                            // A type 2 header whose Fields[3], the AddrLine1 column, is empty gets
                            // a fixed text there.
                            if (type == "2" && string.IsNullOrEmpty(record.Fields[3]))
                            {
                                record.Fields[3] = "Import Retail Manager";
                            }
                            controlGroup.Add(record);

                            switch (type)
                            {
                                case "0":
                                    {
                                        // Type 0 only checks that the tax code in field 1 exists
                                        // in the cached tax codes. Nothing is imported, and a
                                        // known code yields no result.
                                        TaxCodeHelper codeHelper = new TaxCodeHelper(Cache.GetItemMap<ITaxCode>());
                                        if (codeHelper.GetTaxCodeByCode(record.Fields[1]) == null)
                                        {
                                            var invalidCodeResult = new ValidationResult(ValidationCodes.TaxCodeInvalid) { Severity = Severity.Error };
                                            preValidation.Add(invalidCodeResult);
                                            results.Add(new ImportResult(preValidation, record));
                                        }
                                    }
                                    break;
                                case "1":
                                    {
                                        // Suppliers are identified by name with
                                        // DuplicateCheckMode.Error, unlike the Update mode used
                                        // for types 2 and 3.
                                        var settings = new ImportSettings
                                        {
                                            IdentifyBy = IdentifyBy.Name,
                                            DuplicateCheckMode = DuplicateCheckMode.Error,
                                            SuppressChanges = suppressChanges,
                                            FileVersion = fileVersion
                                        };
                                        IImportService supplierSrv = CompanyFile.Application.CreateService<ICardSupplierImportServices>(CompanyFile);
                                        // The service reads through the shared cache, as the
                                        // purchase and journal services do below.
                                        supplierSrv.Cache = Cache;
                                        // The group holds only this one record, so only the first
                                        // output entry is read.
                                        var output = supplierSrv.ImportData(settings, mapping, MapRecords(controlGroup)).ToList().FirstOrDefault();
                                        if (output != null)
                                        {
                                            foreach (var result in output.ValidationResults)
                                            {
                                                // Results for the tax code, freight tax code and
                                                // payment method properties are dropped, so these
                                                // three columns never add errors to a supplier
                                                // import.
                                                if (result.PropertyName != "TaxCodeId" && result.PropertyName != "FreightTaxCodeId" && result.PropertyName != "PaymentMethodId")
                                                {
                                                    validationResults.Add(result);
                                                }
                                            }
                                        }

                                        if (validationResults != null)
                                        {
                                            // An ImportResult is added even when the list is
                                            // empty, so every supplier record that reaches the
                                            // import adds one.
                                            var importResult = new ImportResult(validationResults, record);
                                            results.Add(importResult);
                                        }
                                    }
                                    break;
                                case "2":
                                    {
                                        Dictionary<string, string> propertyMapping = new Dictionary<string, string>();
                                        // Fields 21 and 27 are the TaxCode and FreightTaxCode
                                        // columns of the type 2 mapping.
                                        propertyMapping.Add("TaxCodeId", record.Fields[21]);
                                        propertyMapping.Add("FreightTaxCodeId", record.Fields[27]);
                                        var blankTax = false;
                                        foreach (var prop in propertyMapping)
                                        {
                                            // Each blank code adds an error and its own
                                            // ImportResult. A row with both codes blank therefore
                                            // adds two results that share the same preValidation
                                            // list.
                                            if (string.IsNullOrEmpty(prop.Value))
                                            {
                                                blankTax = true;
                                                preValidation.Add(new ValidationResult(ValidationCodes.TaxCodeInvalid) { PropertyName = prop.Key, Severity = Severity.Error });
                                                results.Add(new ImportResult(preValidation, record));
                                            }
                                        }

                                        // With a blank code the purchase is not imported. The
                                        // lines after it stay in the queue and are dequeued one by
                                        // one by the outer loop.
                                        if (!blankTax)
                                        {
                                            // Purchases are identified by name and use
                                            // DuplicateCheckMode.Update.
                                            var settings = new ImportSettings
                                            {
                                                IdentifyBy = IdentifyBy.Name,
                                                DuplicateCheckMode = DuplicateCheckMode.Update,
                                                SuppressChanges = suppressChanges,
                                                FileVersion = fileVersion
                                            };
                                            var purchaseOrderSrv = CompanyFile.Application.CreateService<IPurchaseServiceImportService>(CompanyFile);
                                            purchaseOrderSrv.Cache = Cache;
                                            IRecord previousRecord;
                                            // A following row joins this purchase while its first
                                            // field starts with a non-whitespace character and
                                            // equals Fields[1] of the row before it. The header's
                                            // Fields[1] is the name column, and each joined row
                                            // gets "2" inserted in front, so its own Fields[1]
                                            // then holds the same value. For example, a header
                                            // 2,S1,... followed by S1,... and S1,... forms a group
                                            // of three rows.
                                            while (records.Count > 0)
                                            {
                                                // For an empty first field, FirstOrDefault returns
                                                // '\0', which is not white space. Such a row passes
                                                // this check and is then compared below.
                                                char? recordNumber = records.Peek().Fields[0]?.FirstOrDefault();
                                                if (!recordNumber.HasValue || Char.IsWhiteSpace(recordNumber.Value)) break;//CT3749
                                                previousRecord = record;
                                                record = records.Dequeue();
                                                if (record.Fields.Count <= 0 || record.Fields[0] != previousRecord.Fields[1])
                                                {
                                                    //CT7713
                                                    break;
                                                }
                                                // Inserting "2" shifts the row into the header's
                                                // column layout, so one mapping serves every row of
                                                // the group.
                                                record.Fields.Insert(0, "2");
                                                controlGroup.Add(record);
                                            }
                                            // The whole group goes to the service in one call, and
                                            // only its first output entry is read.
                                            var output = purchaseOrderSrv.ImportData(settings, mapping, MapRecords(controlGroup)).ToList().FirstOrDefault();
                                            if (output != null)
                                            {
                                                foreach (var result in output.ValidationResults)
                                                {
                                                    // A PaymentMethodRequired result is rewritten in
                                                    // place as an error with the UseInvalidJob code. It
                                                    // replaces the first Unknown-code entry collected so
                                                    // far, and Remove changes nothing when there is
                                                    // none.
                                                    if (result.Code == ValidationCodes.PaymentMethodRequired)
                                                    {
                                                        result.Severity = Severity.Error;
                                                        result.Code = ValidationCodes.UseInvalidJob;
                                                        validationResults.Remove(validationResults.FirstOrDefault(x => x.Code == ValidationCodes.Unknown));
                                                        validationResults.Add(result);

                                                    }
                                                    else if (result.PropertyName != "DeliveryStatus")
                                                    {
                                                        // DeliveryStatus results are dropped; everything
                                                        // else is kept unchanged.
                                                        validationResults.Add(result);
                                                    }
                                                }
                                            }
                                            // record is now the last row dequeued by the loop
                                            // above, or the header when none was. Its Fields[1]
                                            // and Fields[2] are matched against a supplier's
                                            // company name, or against both name parts together.
                                            var supplier = CompanyFile.Application.CreateService<ICardService>(CompanyFile).GetAllSuppliers().FirstOrDefault(x => x.CompanyName == record.Fields[1] || (x.Name == record.Fields[1] && x.Name2 == record.Fields[2]));
                                            // A supplier that is not found, or has no assigned
                                            // currency, skips the currency check.
                                            if (supplier != null && supplier.AssignedCurrencyId != null)
                                            {
                                                ICurrency currency = CompanyFile.Application.CreateService<ICurrencyService>(CompanyFile).GetItemById(supplier.AssignedCurrencyId.Value);
                                                if (currency != null)
                                                {
                                                    var settingSrv = CompanyFile.Application.CreateService<ICompanySettingsService>(CompanyFile);
                                                    var companySettings = (IIntCompanySettings)settingSrv.GetSettings();
                                                    // A supplier whose currency code differs from the
                                                    // company's local currency code makes the purchase
                                                    // an error. As above, this replaces the first
                                                    // Unknown-code entry.
                                                    if (currency.Code != companySettings.LocalCurrencyFormat.CurrencyCode)
                                                    {
                                                        var result = new ValidationResult(ValidationCodes.UseInvalidSupplierCurrency) { Severity = Severity.Error };
                                                        validationResults.Remove(validationResults.FirstOrDefault(x => x.Code == ValidationCodes.Unknown));
                                                        validationResults.Add(result);
                                                    }
                                                }
                                            }

                                            if (validationResults != null)
                                            {
                                                // The result is tied to the last dequeued row rather
                                                // than the header.
                                                var importResult = new ImportResult(validationResults, record);
                                                results.Add(importResult);
                                            }
                                        }
                                    }
                                    break;
                                case "3":
                                    {
                                        // Journal entries are identified by Id with
                                        // DuplicateCheckMode.Update and SkipConsolidate.Error.
                                        var settings = new ImportSettings
                                        {
                                            DuplicateCheckMode = DuplicateCheckMode.Update,
                                            IdentifyBy = IdentifyBy.Id,
                                            SkipConsolidate = SkipConsolidate.Error,
                                            SuppressChanges = suppressChanges,
                                            FileVersion = fileVersion
                                        };
                                        IGeneralJournalImportService generalJournalSrv = CompanyFile.Application.CreateService<IGeneralJournalImportService>(CompanyFile);
                                        generalJournalSrv.Cache = Cache;
                                        // Following rows whose first field is empty are this
                                        // entry's further lines, and they get "3" inserted so
                                        // their columns match the header's. Peek is used, so the
                                        // first row with a non-empty first field stays in the
                                        // queue for the outer loop.
                                        while (records.Count > 0)
                                        {
                                            record = records.Peek();
                                            if (record.Fields.Count <= 0 || record.Fields[0] != "")
                                            {
                                                break;
                                            }
                                            records.Dequeue();
                                            record.Fields.Insert(0, "3");
                                            controlGroup.Add(record);
                                        }
                                        // As with purchases, the whole entry goes to the service
                                        // in one call, and only the first output entry is read.
                                        var output = generalJournalSrv.ImportData(settings, mapping, MapRecords(controlGroup)).ToList().FirstOrDefault();
                                        if (output != null)
                                        {
                                            foreach (var result in output.ValidationResults)
                                            {
                                                // JobId results from the service are dropped; the
                                                // job column is checked line by line below instead.
                                                if (result.PropertyName != "JobId")
                                                {
                                                    validationResults.Add(result);
                                                }
                                            }
                                        }
                                        IRecord invalidJobRecord = null;
                                        // Fields[7] is the JobId column. Each line with a
                                        // non-empty job that GetJobByIdentifier cannot find adds
                                        // its own UseInvalidJob error and removes one Unknown-code
                                        // entry, so three bad lines add three errors.
                                        foreach (var r in controlGroup)
                                        {
                                            IJobService jobService =
                                                CompanyFile.Application.CreateService<IJobService>(CompanyFile);
                                            if (!string.IsNullOrEmpty(r.Fields[7]))
                                            {
                                                if (jobService.GetJobByIdentifier(r.Fields[7]) == null)
                                                {
                                                    var result = new ValidationResult(ValidationCodes.UseInvalidJob) { Severity = Severity.Error };
                                                    validationResults.Remove(validationResults.FirstOrDefault(x => x.Code == ValidationCodes.Unknown));
                                                    validationResults.Add(result);
                                                    // Only the last line with an unknown job is kept.
                                                    invalidJobRecord = r;
                                                }
                                            }
                                        }
                                        if (validationResults != null)
                                        {
                                            // The single result for the entry is tied to that
                                            // line, or to the header when every job was found.
                                            var importResult = new ImportResult(validationResults, invalidJobRecord ?? controlGroup.FirstOrDefault());
                                            results.Add(importResult);
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                    catch (HuxleyImportException hiex)
                    {
                        // The exception's results replace the amount check results collected so
                        // far instead of being added to them.
                        preValidation = (List<IValidationResult>)(object)hiex.ValidationResults;
                        results.Add(new ImportResult(preValidation, record));
                    }
                    catch (HuxleyValidationException hvex)
                    {
                        // Validation failures are appended to any amount check results already
                        // gathered for this record.
                        preValidation.AddRange(hvex.ValidationResults);
                        results.Add(new ImportResult(preValidation, record));
                    }
                    catch (Exception ex)
                    {
                        //this is a hack to prevent bad csv/excel file causing storms to hit the raygun servers
                        var result = new ValidationResult(ValidationCodes.HuxleyImportOutOfBoundException) { Parameters = new object[] { ex.Message, ExceptionCodes.Unknown, ex.StackTrace,ex.InnerException }, Severity = Severity.Error };
                        // Any other exception becomes one error result carrying the message, stack
                        // trace and inner exception. The loop then moves on to the next queued row
                        // instead of ending the import.
                        preValidation.Add(result);
                        results.Add(new ImportResult(preValidation, record));
                    }
                }

                // If any result is HasNonImportedRecords, every result in the batch is given that
                // type.
                if (results.Any(r => r.Type == ImportResultType.HasNonImportedRecords))
                {
                    results.ForEach(r => r.Type = ImportResultType.HasNonImportedRecords);
                }

                // Complete runs only when no result anywhere in the batch carries Error severity;
                // otherwise the scope is disposed without it.
                if (results.Any(r => r.ValidationResults.Any(v => v.Severity == Severity.Error)) == false)
                {
                    tScope.Complete();
                }
            }
            // The results are returned whether or not the scope was completed.
            return results;
        }

        /// <summary>
        /// Builds the column-to-property map for one record type. Array entry i becomes column i +
        /// 1, and empty entries keep their column number but get no mapping. For type 1, Name is
        /// column 1, the empty surname slot is column 2, and Address1Line1 is column 3.
        /// </summary>
        private IList<PropertyMapping> GetPropertyMappings(string type)
        {
            IList<PropertyMapping> mapping = new List<PropertyMapping>();
            // Stays empty for unknown types, so the loop below then returns an empty map.
            string[] properties = new string[0];

            switch (type)
            {
                case "0":
                    properties = new string[]
                    {
                    "Code"
                    };
                    break;
                case "1":
                    // There are 36 entries, so a full supplier row has 37 fields counting the
                    // type, which is the length CreateRecord pads type 1 rows to.
                    properties = new string[] 
                    { 
                        "Name",
                        string.Empty,//surname
                        "Address1Line1",
                        "Address1Line2",
                        "Address1Line3",
                        "Address1Line4",
                        "Address1City",
                        "Address1State",
                        "Address1Postcode",
                        "Address2Line1",
                        "Address2Line2",
                        "Address2Line3",
                        "Address2Line4",
                        "Address2City",
                        "Address2State",
                        "Address2Postcode",
                        "Address1Phone01",
                        "Address2Phone01",
                        "Address1Fax",
                        "Address1Email",
                        "Address1WebAddress",
                        "Address1ContactName",
                        string.Empty,//spouse
                        string.Empty,//salutation
                        string.Empty,//address1PhoneTypeCode
                        string.Empty,//Address2PhoneTypeCode
                        "CustomList1",//CustomList1ItemName
                        "CustomList2",//CustomList2ItemName
                        "CustomList3",//CustomList3ItemName
                        "CustomField1",//CustomField1Data
                        "CustomField2",//CustomField2Data
                        "CustomField3",//CustomField3Data
                        "ABNNumber",
                        "TaxCodeId",//"DefaultPurchaseTaxCodeIdentifier", We don't support use this property transform instead
                        "FreightTaxCodeId",//"FreightPurchaseTaxCodeIdentifier" We don't support use this property transform instead
                        "PaymentMethodId",
                    };
                    break;
                case "2":
                    // There are 41 entries, so a full row has 42 fields. With the type in field 0,
                    // IncTaxAmount is Fields[16], TaxCode Fields[21], IncTaxFreightAmount
                    // Fields[26] and FreightTaxCode Fields[27], the indexes that ImportData and
                    // CreateRecord read.
                    properties = new string[] 
                    { 
                        "Name",
                        "Name2",
                        "AddrLine1",
                        "AddrLine2",
                        "AddrLine3",
                        "AddrLine4",
                        "Inclusive",
                        "PoNumber",
                        "DateInvoices",
                        "SupplierInvoiceNo",
                        "ShipVia",
                        "DeliveryStatus",
                        "Description",
                        "AccountNo",
                        string.Empty,//TaxAmount, Will be calculated on import - CT9045
                        "IncTaxAmount",
                        "Job",
                        "Comment",
                        "JournalMemo",
                        "ShippingDate",
                        "TaxCode",
                        string.Empty,//Exchange rate
                        string.Empty,//ActualAmount
                        string.Empty,//DispositionAccount
                        string.Empty,//TransactionClassification
                        "IncTaxFreightAmount",
                        "FreightTaxCode",
                        string.Empty,//freighttaxAmount, Will be calculated on import - CT9045
                        string.Empty,//TransactionType
                        string.Empty,//LastPrice
                        "PurchaseStatus",
                        "FreightImportDutyAmount",
                        "FreightNonGSTAmount",
                        "FreightGSTAmount",
                        "EffectiveFreightTaxAmount",
                        "FreightAmount",
                        "ImportDutyAmount",
                        "NonGSTAmount",
                        "GSTAmount",
                        "EffectiveTaxAmount",
                        "Amount"
                    };
                    break;
                case "3":
                    // There are 13 entries, so a full row has 14 fields. DateOccurred is column 2,
                    // the two inclusive amounts are 5 and 6, JobId is 7 and TaxCodeId is 8,
                    // matching the fields CreateRecord and ImportData read.
                    properties = new string[]
                    {
                        "EventId",
                        "DateOccurred",
                        "Memo",
                        "AccountId",
                        "InDebitAmount",
                        "InCreditAmount",
                        "JobId",
                        "TaxCodeId",
                        "ExDebitAmount",
                        "ExCreditAmount",
                        "BasReportType",
                        "EffectiveTaxAmount",
                        "Inclusive"
                    };
                    break;
            }
            if (properties != null)
            {
                // ColumnNumber is 1-based while the array is 0-based, hence the i - 1 index.
                for (int i = 1; i <= properties.Length; i++)
                {
                    if (properties[i - 1] != string.Empty)
                    {
                        PropertyMapping propertyMap = default(PropertyMapping);
                        propertyMap.ColumnNumber = i;
                        propertyMap.Property = properties[i - 1];
                        mapping.Add(propertyMap);
                    }
                }
            }
            return mapping;
        }


        private ValidationResult InvalidTaxAmountResult()
        {
            // Each amount field that fails to convert gets its own TotalsDoNotAdd error from here.
            return new ValidationResult(ValidationCodes.TotalsDoNotAdd) { Severity = Severity.Error };
        }

        /// <summary>
        /// Handles importing records when TaxAmount/FreightTaxAmount is actually ImportDutyAmount  - CT9045
        /// These TaxAmounts are no longer needed, and are calculated the same way as PO2
        /// </summary>
        /// <param name="r">The record to validate.</param>
        /// <returns>A list of Validating Results.</returns>
        private List<IValidationResult> ValidateTaxFreightImportDutyAmount(IRecord r)
        {
            // Fields 22 to 24 and 28 to 30 have no mapped property in the type 2 layout, so they
            // are only checked here. A blank field counts as zero, and a non-blank one must
            // convert with ToDecimal, or else one error is added for it. A row with two unreadable
            // fields yields two errors.
            var list = new List<IValidationResult>();
            // Rows of type 2 with 30 or fewer fields are not checked, since index 30 would be out
            // of range for them.
            if (r.Fields.Count() > 30 && r.Fields[0] == "2")
            {
                var taxAmt = !string.IsNullOrEmpty(r.Fields[22]) ? r.Fields[22].ToDecimal() : 0m;
                if (!taxAmt.HasValue)
                {
                    list.Add(InvalidTaxAmountResult());
                }

                var nonTaxAmt = !string.IsNullOrEmpty(r.Fields[23]) ? r.Fields[23].ToDecimal() : 0m;
                if (!nonTaxAmt.HasValue)
                {
                    list.Add(InvalidTaxAmountResult());
                }

                var gstAmt = !string.IsNullOrEmpty(r.Fields[24]) ? r.Fields[24].ToDecimal() : 0m;
                if (!gstAmt.HasValue)
                {
                    list.Add(InvalidTaxAmountResult());
                }

                var freightTaxAmt = !string.IsNullOrEmpty(r.Fields[28]) ? r.Fields[28].ToDecimal() : 0m;
                if (!freightTaxAmt.HasValue)
                {
                    list.Add(InvalidTaxAmountResult());
                }

                var freightNonTaxAmt = !string.IsNullOrEmpty(r.Fields[29]) ? r.Fields[29].ToDecimal() : 0m;
                if (!freightNonTaxAmt.HasValue)
                {
                    list.Add(InvalidTaxAmountResult());
                }

                var freightGstAmt = !string.IsNullOrEmpty(r.Fields[30]) ? r.Fields[30].ToDecimal() : 0m;
                if (!freightGstAmt.HasValue)
                {
                    list.Add(InvalidTaxAmountResult());
                }
            }

            return list;
        }

        private IEnumerable<IEnumerable<string>> MapRecords(IEnumerable<IRecord> records)
        {
            // Each record is passed through CreateRecord, those it returns null for are dropped,
            // and only the field lists the import services take are yielded. The query is
            // deferred, so CreateRecord runs when the service enumerates it.
            var map = from r in records
                      let a = this.CreateRecord(r)
                      where a != null
                      select a.Fields;

            return map;
        }

        private IRecord CreateRecord(IRecord r)
        {
            // ToList makes a new field list, so padding here does not change the record held in
            // controlGroup.
            var record = new Record(r.Fields.ToList());
            if (record.Fields.Count > 0)
            {
                // Short supplier rows are padded with empty strings up to 37 fields, so a 30-field
                // row gets 7 of them.
                if (record.Fields[0] == "1" && record.Fields.Count < 37)
                {
                    for (int i = 37 - record.Fields.Count; i > 0; i--)
                    {
                        record.Fields.Add("");
                    }
                }
                // Short purchase rows are padded to 42 fields, with i counting down. i = 1 is
                // appended last at index 41, i = 2 at index 40, and so on up to i = 10 at index
                // 32, while positions before that get empty strings. A 31-field row runs i from 11
                // to 1, putting "" at index 31.
                if (record.Fields[0] == "2" && record.Fields.Count < 42)
                {
                    // The ex-tax and tax parts are derived from each tax-inclusive amount and its
                    // tax code: first for the item columns 16 and 21, then for freight columns 26
                    // and 27.
                    var taxCodeCode = record.Fields[21];
                    decimal? incTaxAmt = record.Fields[16].ToDecimal();
                    decimal excTaxAmt, taxAmt;
                    var taxcodeType = CalculateTaxAmount(taxCodeCode, incTaxAmt, out excTaxAmt, out taxAmt);
                    var taxCodeCodeFr = record.Fields[27];
                    decimal? incTaxAmtFr = record.Fields[26].ToDecimal();
                    decimal excTaxAmtFr, taxAmtFr;
                    var taxcodeTypeFr = CalculateTaxAmount(taxCodeCodeFr, incTaxAmtFr, out excTaxAmtFr, out taxAmtFr);
                    for (int i = 42 - record.Fields.Count; i > 0; i--)
                    {
                        switch (i)
                        {
                            case 1:
                                // This format always prints two decimals and at least one integer
                                // digit, so zero prints as "0.00".
                                record.Fields.Add(excTaxAmt.ToString("############0.00"));
                                break;
                            case 2:
                                record.Fields.Add(taxAmt.ToString("############0.00"));
                                break;
                            case 3:
                                // Cases 3 to 5 place the tax amount in exactly one of three
                                // fields, chosen by whether the code type is ImportDuty, Gst or
                                // any other type; the other two fields stay empty. When no tax
                                // code was found the amount is zero, so the other-type field gets
                                // "0.00".
                                record.Fields.Add(
                                    taxcodeType == TaxCodeType.ImportDuty
                                        ? taxAmt.ToString("############0.00")
                                        : string.Empty);
                                break;
                            case 4:
                                record.Fields.Add((taxcodeType != TaxCodeType.ImportDuty &&
                                                   taxcodeType != TaxCodeType.Gst)
                                                      ? taxAmt.ToString("############0.00")
                                                      : string.Empty);
                                break;
                            case 5:
                                record.Fields.Add(taxcodeType == TaxCodeType.Gst
                                                      ? taxAmt.ToString("############0.00")
                                                      : string.Empty);
                                break;
                            case 6:
                                // Cases 6 to 10 repeat the same split for the freight amount and
                                // freight tax code.
                                record.Fields.Add(excTaxAmtFr.ToString("############0.00"));
                                break;
                            case 7:
                                record.Fields.Add(taxAmtFr.ToString("############0.00"));
                                break;
                            case 8:
                                record.Fields.Add(taxcodeTypeFr == TaxCodeType.ImportDuty
                                                      ? taxAmtFr.ToString("############0.00")
                                                      : string.Empty);
                                break;
                            case 9:
                                record.Fields.Add((taxcodeTypeFr != TaxCodeType.ImportDuty &&
                                                   taxcodeTypeFr != TaxCodeType.Gst)
                                                      ? taxAmtFr.ToString("############0.00")
                                                      : string.Empty);
                                break;
                            case 10:
                                record.Fields.Add(taxcodeTypeFr == TaxCodeType.Gst
                                                      ? taxAmtFr.ToString("############0.00")
                                                      : string.Empty);
                                break;
                            default:
                                record.Fields.Add("");
                                break;
                        }
                    }
                }
                //General Journal
                if (record.Fields[0] == "3" && record.Fields.Count < 13)
                {
                    // Journal rows with fewer than 13 fields get their remaining columns filled
                    // from a tax calculation on the inclusive amount. Rows with 13 or more fields
                    // pass through unchanged.
                    var taxSrv = CompanyFile.Application.CreateService<ITaxService>(CompanyFile);
                    ITaxCode tc;
                    // This default is replaced by the converted Fields[2] below. If that
                    // conversion gives null, the tax transaction falls back to the current date.
                    DateTime? date = DateUtility.NowForServices();
                    ITaxTransaction taxTrans;
                    decimal? amt = 0, amt2 = 0, effTaxAmt = 0;
                    string effTaxAmount = "0", debit = string.Empty, credit = string.Empty;
                    // depth records which inclusive column held the amount: true for Fields[5],
                    // false for Fields[6]. Fields[5] wins when both are filled.
                    var depth = false;
                    // Without a tax code in Fields[8], all amounts stay zero and the row is
                    // dropped below.
                    if (record.Fields[8] != string.Empty)
                    {
                        var tax = record.Fields[8];
                        date = record.Fields[2].ToDateTime(CompanyFile.Culture.CultureInfo);
                        if (!string.IsNullOrEmpty(record.Fields[5]))
                        {
                            amt = record.Fields[5].ToDecimal(0);
                            depth = true;
                        }
                        else if (!string.IsNullOrEmpty(record.Fields[6]))
                        {
                            amt = record.Fields[6].ToDecimal(0);
                            depth = false;
                        }

                        if (amt.HasValue)
                        {
                            // Tax codes come from the shared cache here, while CalculateTaxAmount
                            // looks them up through ITaxCodeService.
                            var codeHelper = new TaxCodeHelper(Cache.GetItemMap<ITaxCode>());
                            tc = codeHelper.GetTaxCodeByCode(tax);
                            if (tc != null)
                            {
                                // The tax transaction is built on the inclusive amount at the
                                // row's date, and its EffectiveTaxAmount is the tax part used
                                // below.
                                taxTrans = taxSrv.CreateTaxTransaction(tc, date ?? DateUtility.NowForServices(), amt.Value,
                                                                       false);
                                effTaxAmt = taxTrans.EffectiveTaxAmount.Value;
                                // This format forces no digits, so zero would print as an empty
                                // string; hence the "0" fallback.
                                effTaxAmount = effTaxAmt.Value != 0 ? effTaxAmt.Value.ToString("#############.##") : "0";
                                if (string.IsNullOrWhiteSpace(effTaxAmount))
                                {
                                    effTaxAmount = "0";
                                }
                                // The ex-tax amount is the inclusive amount less the effective
                                // tax, rounded to two places away from zero. For example, 110 with
                                // a tax of 10 gives 100.
                                amt2 = amt - effTaxAmt;
                                amt2 = Math.Round(amt2.Value, 2, MidpointRounding.AwayFromZero);
                                // An amount from Fields[5] puts the ex-tax figure in credit. One
                                // from Fields[6] puts it in debit and negates the tax text, so
                                // "10" becomes "-10".
                                if (depth)
                                {
                                    credit = amt2.Value.ToString();
                                }
                                else
                                {
                                    debit = amt2.Value.ToString();
                                    if (effTaxAmt.Value != 0)
                                    {
                                        effTaxAmount = "-" + effTaxAmount;
                                    }
                                }
                            }
                        }
                    }
                    // Returning null removes the row from MapRecords' output. A short journal line
                    // with no tax code, or whose amount, ex-tax amount and tax are all zero, is
                    // therefore never sent to the import service.
                    if (amt == 0 && amt2 == 0 && effTaxAmt == 0)
                    {
                        return null;
                    }
                    // Pads to 14 fields, counting i down as in the purchase case. i = 1 ("Y")
                    // lands at index 13, the tax at 12, "S" at 11, debit at 10 and credit at 9,
                    // while values of i above 5 add nothing. A 9-field row gets all five values,
                    // and a 10-field row gets no credit.
                    for (int i = 14 - record.Fields.Count; i > 0; i--)
                    {
                        if (i == 1)
                        {
                            record.Fields.Add("Y");
                        }
                        else if (i == 2)
                        {
                            record.Fields.Add(effTaxAmount);
                        }
                        else if (i == 3)
                        {
                            record.Fields.Add("S");
                        }
                        else if (i == 4)
                        {
                            record.Fields.Add(debit);
                        }
                        else if (i == 5)
                        {
                            record.Fields.Add(credit);
                        }
                    }
                }
            }
            return record;
        }

        private TaxCodeType CalculateTaxAmount(string taxCode, decimal? incTaxAmt, out decimal excTaxAmt, out decimal taxAmt)
        {
            // Splits a tax-inclusive amount: the ex-tax part is inclusive / (1 + rate / 100),
            // rounded to two places away from zero, and the tax is the remainder, so the two add
            // back to the inclusive amount. For example, 100 at a rate of 10 gives 90.91 and 9.09.
            excTaxAmt = default(decimal);
            taxAmt = default(decimal);
            // An empty code, a null amount or an unknown code leaves both outputs at zero and
            // returns -1 cast to TaxCodeType.
            if (!string.IsNullOrEmpty(taxCode) && incTaxAmt.HasValue)
            {
                ITaxCode taxCode2 = CompanyFile.Application.CreateService<ITaxCodeService>(CompanyFile).GetTaxCodeByCode(taxCode);
                if (taxCode2 != null)
                {
                    excTaxAmt = Math.Round(incTaxAmt.Value / (decimal.One + (decimal)taxCode2.Rate / 100), 2, MidpointRounding.AwayFromZero);
                    taxAmt = incTaxAmt.Value - excTaxAmt;
                    return taxCode2.CodeType;
                }
            }
            return (TaxCodeType)(-1);
        }
    }
}
