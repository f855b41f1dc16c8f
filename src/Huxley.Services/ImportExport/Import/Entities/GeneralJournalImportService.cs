/*
 * Imports general journal entries from mapped file records, accepting them as new entries or as
 * updates, with records identified by account name or by Id. OnBeforeImportData reads the settings
 * that decide whether each new journal is tagged to skip consolidation. The formatter built in
 * GetFormatter then fills the journal from the current records through SetEntity. Before insert,
 * ValidateRecords passes every mapped cell of every record to one of three rule sets held by a
 * nested manager: Premier-format rules, foreign-currency rules or local rules. The rule sets are
 * built with this service, whose internal wrapper methods expose the base class's record
 * accessors, and all three are reset after each record fetch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.ApplicationServices.Helpers;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.PresentationDomain.Commands.Helpers.GeneralJournals;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities.GeneralJournal;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    [RegisterProfiledType(typeof(IGeneralJournalImportService), ProductCode.Misc, ComplianceRegion.None)]
    public class GeneralJournalImportService : ImportService<IGeneralAccountingEvent, IGeneralAccountingService>,
        IGeneralJournalImportService
    {
        /// <summary>
        /// Keyed by attribute label. Single Amount and IsCredit columns and their foreign-currency
        /// amounts are accepted only for the Huxley file version. Split debit and credit amounts,
        /// exclusive or inclusive of tax, and the import duty, LCT and non-GST tax amounts are
        /// accepted only for Premier. Labels not listed fall back to the base class restriction in
        /// GetPropetyRestrictionToVersion.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, IEnumerable<ImportFileVersion>> PropetyRestrictToVersion =
            new Dictionary<string, IEnumerable<ImportFileVersion>>()
            {
                {
                    PROPERTY_AMOUNT, new ImportFileVersion[]
                    {
                        ImportFileVersion.Huxley
                    }
                },
                {
                    PROPERTY_ISCREDIT, new ImportFileVersion[]
                    {
                        ImportFileVersion.Huxley
                    }
                },
                {
                    PROPERTY_AMOUNT_FOREIGN, new ImportFileVersion[]
                    {
                        ImportFileVersion.Huxley
                    }
                },
                {
                    PROPERTY_TAX_AMOUNT_FOREIGN, new ImportFileVersion[]
                    {
                        ImportFileVersion.Huxley
                    }
                },
                {
                    PROPERTY_DEBIT_EXCLTAX_AMOUNT, new[] { ImportFileVersion.Premier}
                },
                {
                    PROPERTY_DEBIT_INCLTAX_AMOUNT, new[] { ImportFileVersion.Premier}
                },
                {
                    PROPERTY_CREDIT_EXCLTAX_AMOUNT, new[] { ImportFileVersion.Premier}
                },
                {
                    PROPERTY_CREDIT_INCLTAX_AMOUNT, new[] { ImportFileVersion.Premier}
                },
                {
                    PROPERTY_TAX_AMOUNT_IMPDUTY, new[] { ImportFileVersion.Premier}
                },
                {
                    PROPERTY_TAX_AMOUNT_LCT, new[] { ImportFileVersion.Premier}
                },
                {
                    PROPERTY_TAX_AMOUNT_NONGST, new[] { ImportFileVersion.Premier}
                },
            };
        /// <summary>
        /// Set per import in OnBeforeImportData and read by GetNewItem; when settings are null it
        /// keeps its earlier value, which is false on a new instance.
        /// </summary>
        private bool SkipConsolidateLine = false;
        internal JournalValidationManager<IGeneralAccountingEvent> ImportRuleManager { get => _importRuleManager; }
        /// <summary>
        /// Created once in the constructor and reused across all records, with Reset called on it
        /// after each fetch.
        /// </summary>
        private JournalValidationManager<IGeneralAccountingEvent> _importRuleManager;

        /// <summary>
        /// GetProperties keeps only attributes starting with this prefix; the two foreign-amount
        /// names it hides without multi-currency also start with it.
        /// </summary>
        internal const string ATTRIBUTEPREFIX = "GeneralJournal_";

        /// <summary>
        /// Passed to each formatter that GetFormatter builds and exposed through IsHuxleyFormat; it
        /// starts as true.
        /// </summary>
        private bool _isHuxleyFormat = true;
        /// <summary>
        /// The amount and tax names below also key PropetyRestrictToVersion, where they are
        /// compared with an attribute's Label.
        /// </summary>
        internal const string PROPERTY_JOURNAL_NUMBER = "EventId";
        internal const string PROPERTY_JOURNAL_DATE = "DateOccurred";
        internal const string PROPERTY_MEMO = "Memo";
        internal const string PROPERTY_GST_REPORTING = "BasReportType";
        internal const string PROPERTY_INCLUSIVE = "Inclusive";
        internal const string PROPERTY_CATEGORY = "CategoryId";
        internal const string PROPERTY_ACCOUNT_NUMBER = "AccountId";
        internal const string PROPERTY_AMOUNT = "Amount";
        internal const string PROPERTY_AMOUNT_FOREIGN = "AmountForeign";
        internal const string PROPERTY_ISCREDIT = "IsCredit";
        internal const string PROPERTY_JOBID = "JobId";
        internal const string PROPERTY_TAXCODE_ID = "TaxCodeId";
        internal const string PROPERTY_ALLOCATION_MEMO = "Description";
        internal const string PROPERTY_TAX_AMOUNT = "EffectiveTaxAmount";
        internal const string PROPERTY_TAX_AMOUNT_FOREIGN = "EffectiveTaxAmountForeign";
        internal const string PROPERTY_TAX_AMOUNT_NONGST = "NonGSTAmount";
        internal const string PROPERTY_TAX_AMOUNT_IMPDUTY = "ImportDutyAmount";
        internal const string PROPERTY_TAX_AMOUNT_LCT = "LCTAmount";
        internal const string PROPERTY_DEBIT_EXCLTAX_AMOUNT = "ExDebitAmount";
        internal const string PROPERTY_DEBIT_INCLTAX_AMOUNT = "InDebitAmount";
        internal const string PROPERTY_CREDIT_EXCLTAX_AMOUNT = "ExCreditAmount";
        internal const string PROPERTY_CREDIT_INCLTAX_AMOUNT = "InCreditAmount";

        public GeneralJournalImportService(ICompanyFile cf) : base(cf)
        {
            // Only the allow-duplicate and update modes are accepted, and records may be
            // identified by account name or by Id.
            this.AcceptableMode = DuplicateCheckMode.AllowDuplicate | DuplicateCheckMode.Update;
            this.AcceptableIdentifyBy = IdentifyBy.AccountName | IdentifyBy.Id;
            // Passing this service lets the rule sets work on the same record data; the manager
            // must exist before ValidateRecords or OnAfterFetchRecord runs.
            this._importRuleManager = new JournalValidationManager<IGeneralAccountingEvent>(cf, this);
        }

        /// <summary>
        /// Ignores validateItem and always asks the base insert to validate, whereas the
        /// three-argument overload below always passes false.
        /// </summary>
        protected override void InsertItem(IGeneralAccountingEvent entity, out IEnumerable<IValidationResult> validationResults, bool suppressChanges, bool validateItem)
        {
            base.InsertItem(entity, out validationResults, suppressChanges, true);
        }

        protected override IGeneralAccountingEvent GetItem(ImportSettings settings)
        {
            return null;
        }

        protected override IEntityFormatter<IGeneralAccountingEvent> GetFormatter()
        {
            return new GeneralJournalFormatter(CompanyFile, Cache, this._isHuxleyFormat);
        }

        protected override void InsertItem(IGeneralAccountingEvent entity, out IEnumerable<IValidationResult> validationResults, bool suppressChanges)
        {
            base.InsertItem(entity, out validationResults, suppressChanges, false);
        }

        internal bool IsHuxleyFormat
        {
            get
            {
                return this._isHuxleyFormat;
            }
        }

        /// <summary>
        /// Alias of IsPremierFileFormat; setting it to true makes GetValidateResult use the V19
        /// Premier rules for every cell.
        /// </summary>
        public bool isODBCImport
        {
            get
            {
                return IsPremierFileFormat;
            }
            set
            {
                IsPremierFileFormat = value;
            }
        }

        protected override void OnBeforeImportData(ImportSettings settings, IEnumerable<PropertyMapping> mappings)
        {
            // Only an explicit SkipConsolidate.Yes turns the flag on; any other setting turns it
            // off, and null settings leave it unchanged.
            if (settings != null)
            {
                SkipConsolidateLine = settings.SkipConsolidate == SkipConsolidate.Yes;
            }
            base.OnBeforeImportData(settings, mappings);
        }

        protected override IGeneralAccountingEvent GetNewItem()
        {
            var entity = base.GetNewItem();
            // Marks each new journal with a SkipConsolidate property when the import asked for it,
            // so OnBeforeImportData must run before items are created.
            if (SkipConsolidateLine)
            {
                entity.Properties.Add("SkipConsolidate", new PropertyObject(true));
            }
            return entity;
        }


        protected override IGeneralAccountingEvent SetEntity(IGeneralAccountingEvent entity)
        {
            // Hands the whole current record set, the mappings, the duplicate mode and the
            // identification choice to the formatter, which fills the entity in one call.
            return Formatter.SetEntity(entity, Records, Mappings, Mode, IdentifyBy);
        }


        protected override IEnumerable<ImportFileVersion> GetPropetyRestrictionToVersion(ImportExportAttribute attribute)
        {
            // Looks the attribute up by its Label. For example, the Amount label yields only the
            // Huxley version, while an unlisted label such as Memo gets the base answer.
            return PropetyRestrictToVersion.TryGetValue(attribute.Label, out var restrictToVersion)
                ? restrictToVersion
                : base.GetPropetyRestrictionToVersion(attribute);
        }

        public override IEnumerable<IImportExportPropertyInfo> GetProperties()
        {
            // Without multi-currency, the foreign amount and foreign tax amount attributes are
            // dropped by a case-insensitive suffix match; with it, every attribute carrying the
            // prefix is returned.
            if (!CompanyPreferences.UseMultiCurrency)
            {
                var ignoreFields = new List<string>() { "GeneralJournal_AmountForeign", "GeneralJournal_EffectiveTaxAmountForeign" };
                return base.GetProperties().Where(x => x.Attribute.StartsWith(ATTRIBUTEPREFIX) && !x.Attribute.ToString().EndsWithAny(ignoreFields, StringComparison.OrdinalIgnoreCase));
            }
            return base.GetProperties().Where(x => x.Attribute.StartsWith(ATTRIBUTEPREFIX));
        }

        protected override void OnAfterFetchRecord()
        {
            // Calls Reset on the Local, Foreign and V19 rule sets after each fetched record.
            _importRuleManager.Reset();
        }

        protected override IEnumerable<IValidationResult> PerformInsertDataValidation()
        {
            // Validation before insert runs with no entity to compare against.
            return ValidateRecords(VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation.ImportAction.Insert, Records, Mappings, null);
        }

        /// <summary>
        /// Validates the specified action, records and mapping based on import data type
        /// </summary>
        /// <param name="action">The specified action</param>
        /// <param name="records">The records.</param>
        /// <param name="mappings">The mappings.</param>
        /// <param name="entity">The entity to be validated against</param>
        /// <returns>Validation results</returns>
        public IEnumerable<IValidationResult> ValidateRecords(ImportAction action, IEnumerable<IRecord> records, IEnumerable<PropertyMapping> mappings, IGeneralAccountingEvent entity)
        {
            // Fails before any record is touched when no cache is assigned.
            if(Cache == null)
            {
                throw new InvalidOperationException("Cache needs to be assigned before validating the record.");
            }

            var results = new List<IValidationResult>();

            var recordIndex = 0;

            foreach (var record in records.Cast<IRecord>()
                .Select(record => new { record, all = string.Join("|", new List<string>(record.Fields).ToArray()) })
                .Select(a => a.record))
            {
                foreach (var mapping in mappings)
                {
                    var fieldValue = record.Fields[mapping.ColumnNumber];

                    // Only the first record, at index 0, is validated as the header; every later
                    // record is validated as a detail line.
                    var isHeader = recordIndex == 0;

                    // The rule set may rewrite the value through the ref parameter, and the value
                    // is then stored back into the record, so later mappings and later reads of
                    // Records see the adjusted text.
                    var validationResult = GetValidateResult(action, ref fieldValue, mapping.Property, entity, isHeader, recordIndex);

                    // Results are collected across all records and mappings. For example, 3
                    // records with 4 mappings make 12 Validate calls, and an empty record set
                    // returns an empty list.
                    results.AddRange(validationResult);

                    record.Fields[mapping.ColumnNumber] = fieldValue;
                }

                recordIndex++;
            }

            return results;
        }

        private IEnumerable<IValidationResult> GetValidateResult(ImportAction action, ref string fieldValue, string fieldName, IGeneralAccountingEvent entity, bool header, int recordIndex)
        {

            // Premier format takes priority over currency, so a Premier file uses V19 rules even
            // for foreign-currency lines. Otherwise the record at recordIndex decides between the
            // Foreign and Local rules.
            if (IsPremierFileFormat)
            {
                return _importRuleManager.V19.ValidationManager.Validate(action, ref fieldValue, fieldName, entity, header, recordIndex);
            }

            else if (IsForeignCurrencyTransaction(recordIndex))
            {
                return _importRuleManager.Foreign.ValidationManager.Validate(action, ref fieldValue, fieldName, entity, header, recordIndex);
            }
            else
            {
                return _importRuleManager.Local.ValidationManager.Validate(action, ref fieldValue, fieldName, entity, header, recordIndex);

            }
        }

        /// <summary>
        /// Groups the three rule sets, each built from the same company file and service, so that
        /// clearing or resetting reaches all three together.
        /// </summary>
        internal class JournalValidationManager<T> where T : class, IAggregateRoot
        {
            public JournalValidationManager(ICompanyFile cf, GeneralJournalImportService service)
            {
                this.Local = new LocalGeneralJournalRules<T>(cf, service);
                this.Foreign = new ForeignGeneralJournalRules<T>(cf, service);
                this.V19 = new V19PremierGeneralJournalRules<T>(cf, service);
            }

            internal LocalGeneralJournalRules<T> Local { get; set; }
            internal ForeignGeneralJournalRules<T> Foreign { get; set; }
            internal V19PremierGeneralJournalRules<T> V19 { get; set; }

            public void ClearImportRules()
            {
                this.Local.ValidationManager.ClearImportRules();
                this.Foreign.ValidationManager.ClearImportRules();
                this.V19.ValidationManager.ClearImportRules();
            }

            public void Reset()
            {
                Local.Reset();
                Foreign.Reset();
                V19.Reset();
            }
        }

        /// <summary>
        /// These internal wrappers forward to protected base members. Code holding this service, as
        /// the rule sets do from their constructors, can use them to read company data and to read
        /// or write record and detail-line cells.
        /// </summary>
        internal ICompanyFile GetCompanyFile()
        {
            return CompanyFile;
        }

        internal IIntCompanyPreferences GetCompanyPreferences()
        {
            return CompanyPreferences;
        }

        internal bool UseAlphaAccountIdentifier(ICompanyFile cf)
        {
            return UseAlphaAccountidentifier(cf);
        }

        internal IEnumerable<string> GetAllLineValues(string propertyName)
        {
            return GetAllRecordValues(propertyName);
        }

        internal bool SetCellValues(string propertyName, string value)
        {
            return SetDetailRecordValues(propertyName, value);
        }

        internal bool SetDetailLineValue(string propertyName, int detailRecordIndex, string value)
        {
            return SetDetailRecordValue(propertyName, detailRecordIndex, value);
        }

        internal string GetCellValue(string propertyName)
        {
            return GetRecordValue(propertyName);
        }
        internal string GetCellValue(string propertyName, string defaultVal)
        {
            return GetRecordValue(propertyName, defaultVal);
        }
        internal string GetCellValue(string propertyName, int recordIndex, string defaultValue)
        {
            return GetRecordValue(propertyName, recordIndex, defaultValue);
        }

        internal int GetCount()
        {
            return GetRecordCount();
        }

        internal bool SetCellValue(string propertyName, int recordIndex, string value)
        {
            return SetRecordValue(propertyName, recordIndex, value);

        }

        internal IEnumerable<string> GetDetailLineValues(string propertyName)
        {
            return GetDetailRecordValues(propertyName);
        }

        /// <summary>
        /// This is the same test GetValidateResult uses to choose the Foreign rules for a record.
        /// </summary>
        internal bool IsForeignTransaction(int index)
        {
            return IsForeignCurrencyTransaction(index);
        }
    }
}
