/*
 * Imports rows of text into a company file as business objects of type T, one record group at a
 * time, through a TService business-object service. ImportData creates the service and formatter
 * and checks the mappings and import options. For each group the formatter builds from the rows,
 * it sets the shared Records field. It then inserts a new item, or finds an existing one with
 * GetItem and updates, deletes or rejects it, depending on the duplicate-check mode. Validation
 * results pile up in ValidationResults during the record and are yielded with that record. The
 * protected GetRecordValue/SetRecordValue helpers read and write mapped columns of the current
 * Records for derived classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.HuxleyFramework;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.ApplicationServices.CompanyFile;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import
{
    /// <summary>
    /// A derived class must implement the following methods
    /// * GetItem
    /// * GetNewItem() if the business object's internal storage is not normal
    /// </summary>
    public abstract class ImportService<T, TService> : ValidatingImportService<T>
        where T : class, VALNEVIK.Huxley.API.Core.IAggregateRoot
        where TService : class, IBusinessObjectService<T>
    {
        #region Properties

        /// <summary>
        /// To make this code work with IClusterCode InsertItem<IClusterCode>
        /// * Specify Service as IClusterCodeService
        /// </summary>
        protected TService Service { get; private set; }
        /// <summary>
        /// Filters GetProperties by key group; zero means properties of every key group are
        /// offered.
        /// </summary>
        protected int KeyGroup { get; set; }
        /// <summary>
        /// Set from ImportSettings at the start of ImportData and reset to its default in the
        /// finally block; its ordering against DuplicateCheckMode.Standard decides whether an
        /// existing item is looked up.
        /// </summary>
        protected DuplicateCheckMode Mode { get; set; }
        protected IdentifyBy IdentifyBy { get; private set; }
        
        /// <summary>
        /// Holds the entity the service returned from the last real insert; it is not assigned when
        /// changes are suppressed.
        /// </summary>
        protected T InsertedEntity;

        // Record Accessors /////////////////////
        protected IEntityFormatter<T> Formatter;
        /// <summary>
        /// The record group being processed, replaced for every group the formatter yields. The
        /// Detail helpers treat index 0 as the main record and every later record as a detail line.
        /// </summary>
        protected IEnumerable<IRecord> Records;
        /// <summary>
        /// Column mappings for the current import; the record helpers look a property up here to
        /// find which field index to read or write.
        /// </summary>
        protected IEnumerable<PropertyMapping> Mappings;
        // End Record Accessors /////////////////
        
        protected List<IValidationResult> ValidationResults = new List<IValidationResult>();

        #endregion Properties
        

        #region Constructors

        protected ImportService(ICompanyFile cf)
            : base(cf)
        {
        }

        #endregion Constructors

        /// <summary>
        /// Called only when Mode is above Standard; returning null makes the record be inserted as
        /// a new item instead of updated, deleted or rejected.
        /// </summary>
        protected abstract T GetItem(ImportSettings settings);

        /// <summary>
        /// Returns no versions by default; overrides supply the file versions handed to each
        /// ImportExportPropertyInfo built in GetProperties.
        /// </summary>
        protected virtual IEnumerable<ImportFileVersion> GetPropetyRestrictionToVersion(ImportExportAttribute attribute)
        {
            return Enumerable.Empty<ImportFileVersion>();
        }


        #region Import Methods

        /// <summary>
        /// Offers only importable properties that have a label, match the key group, and match this
        /// file's product and compliance region or leave them Blank.
        /// </summary>
        public override IEnumerable<IImportExportPropertyInfo> GetProperties()
        {
            //Get Fields which have KeyGroup matching currenlty set filter (this.KeyGroup)
            //Anonymous Lambda expression will capture outer value of currently set Filter
            ProductCode productCode = CompanyFile.ProductProfile.ProductCode;
            // Product and region are read once here, but the query is lazy, so KeyGroup is read by
            // the lambda only when the result is enumerated.
            ComplianceRegion region = CompanyFile.ProductProfile.ComplianceRegion;
            // Sorted by the numeric value of each property's Attribute.
            var result = typeof(T).GetImportExportAttributes()
                                  .Where(ie => ie.CanImport &&
                                               // Removed the HasText check as not all import/export data maps to the UI
                                               !string.IsNullOrEmpty(ie.Label) &&
                                               (KeyGroup == 0 || ie.KeyGroup == KeyGroup) &&
                                               (ie.Product == ProductCode.Blank || ie.Product == productCode) &&
                                               (ie.Region == ComplianceRegion.Blank || ie.Region == region))
                                  .Select(ie => new ImportExportPropertyInfo(ie,GetPropetyRestrictionToVersion(ie)))
                                  .OrderBy(x => (int)x.Attribute);
            return result;
        }

        /// <summary>
        /// Being an iterator, none of this body runs until the caller enumerates the result, and
        /// each record is processed only as its result is pulled. Leaving the loop early disposes
        /// the enumerator, which still runs the finally block.
        /// </summary>
        public override IEnumerable<IImportResult> ImportData(ImportSettings settings
                                                                , IEnumerable<PropertyMapping> mappings
                                                                , IEnumerable<IEnumerable<string>> rows)
        {
            // Runs before the try, so by default company preferences and settings are reset even
            // if service creation later fails.
            OnBeforeImportData(settings, mappings);

            try
            {
                // The service and formatter must exist before the verification calls and the
                // record loop, which all use them.
                Service = CreateTService();

                Formatter = GetFormatter();

                // Records whether the settings name the PremierV3 file version; every other
                // version leaves it false.
                IsPremierFileFormat = (settings.FileVersion == ImportFileVersion.PremierV3);
                Mappings = mappings;
                IdentifyBy = settings.IdentifyBy;
                Mode = settings.DuplicateCheckMode;

                // Failures here and in VerifyImportOption are thrown outside the per-record catch
                // blocks, so they end the whole enumeration instead of producing a result.
                VerifyPropertyMappings(settings, mappings);
                VerifyImportOption();

                // Each group the formatter builds from the raw rows becomes exactly one yielded
                // ImportResult.
                foreach (IEnumerable<IRecord> enumerable in Formatter.GetRowsToRecords(rows))
                {
                    // Reset validation messages on each record
                    ValidationResults = new List<IValidationResult>();

                    // Any exception while handling one record is turned into validation results,
                    // so one bad record does not stop the rest of the import.
                    try
                    {
                        // Get recordset
                        Records = enumerable;

                        // Runs after Records is set and before lookup, so an override can read or
                        // rewrite field values with the record helpers.
                        OnAfterFetchRecord();

                        // Get item
                        T entity = default(T);
                        // Enum order matters: only modes ordered after Standard look for an
                        // existing item.
                        if (Mode > DuplicateCheckMode.Standard)
                        {
                            entity = GetItem(settings);
                        }

                        // Standard and lower modes always insert; higher modes insert only when
                        // GetItem found nothing.
                        if (Mode <= DuplicateCheckMode.Standard || entity == null)
                        {
                            // Insert Item
                            T newEntity = GetNewItem();

                            IEnumerable<IValidationResult> validationResults;
                            // Uses the overload that skips service-side validation, so
                            // validationResults comes back empty unless an override fills it.
                            InsertItem(newEntity, out validationResults, settings.SuppressChanges);

                            // Passes those results through OnWarningsRaised, which drops
                            // suppressed warnings before appending them to ValidationResults.
                            StoreImportErrorsAndWarnings(validationResults);
                        }
                        else
                        {
                            // A mode above Standard that is not listed here leaves the found
                            // entity untouched and yields the record without adding any results.
                            switch (Mode)
                            {
                                case DuplicateCheckMode.Update:
                                    UpdateItem(entity, OnWarningsRaised, settings.SuppressChanges);
                                    break;
                                case DuplicateCheckMode.Delete:
                                    DeleteItem(entity, OnWarningsRaised);
                                    break;
                                case DuplicateCheckMode.Reject:
                                    RejectItem(entity);
                                    break;
                            }
                        }
                    }
                    catch (HuxleyImportException ex) // Validation Error
                    {
                        // add validation result to importResult
                        if (ex.ValidationResults != null && ex.ValidationResults.Any())
                            ValidationResults = ex.ValidationResults.ToList();
                        else
                            ValidationResults.Add(WrapUnexpectedException(ex));
                    }
                    catch (HuxleyValidationException ex)
                    {
                        // add validation result to importResult
                        if (ex.ValidationResults != null && ex.ValidationResults.Any())
                            ValidationResults.AddRange(ex.ValidationResults);
                        else
                            ValidationResults.Add(WrapUnexpectedException(ex));
                    }
                    catch(Exception ex)
                    {
                        // Any other failure, including an invalid cast in DeleteItem, is recorded
                        // as one error that carries the exception's details.
                        ValidationResults.Add(WrapUnexpectedException(ex));
                    }

                    // Add Validation Results to importResult as well and yield
                    yield return new ImportResult(ValidationResults, Records);
                }
            }
            finally
            {
                // Unset
                Service = default(TService);
                // Service, Mode and IdentifyBy are cleared once enumeration ends or is abandoned,
                // so a later call must run ImportData again to set them.
                Mode = default(DuplicateCheckMode);
                IdentifyBy = default(IdentifyBy);
            }
        }

        #region Import methods - Default Implementations
        protected virtual TService CreateTService()
        {
            // Asks the application to create the service for this company file; overrides can
            // supply a differently built service.
            return CompanyFile.Application.CreateService<TService>(CompanyFile);
        }

        private void StoreImportErrorsAndWarnings(IEnumerable<IValidationResult> validationResults)
        {
            WarningsConfirmationEventArgs wcea = new WarningsConfirmationEventArgs(validationResults);
            this.OnWarningsRaised(wcea);
        }

        #endregion

        /// <summary>
        /// Gets the artificial file format.
        /// </summary>
        /// <value>
        /// The artificial file format.
        /// </value>
        public sealed override ImportExportRecordFormat RecordFormat => GetFormatter().RecordFormat;

        /// <summary>
        /// Called anew by ImportData and by every RecordFormat read; by default each call builds a
        /// new line formatter over the shared cache.
        /// </summary>
        protected virtual IEntityFormatter<T> GetFormatter()
        {
            return new LineImportFormatter<T>(this.Cache);
        }

        /// <summary>
        /// Compares the mapping against property labels, not member names: it passes when at least
        /// one offered property's Label equals mapping.Property.
        /// </summary>
        protected virtual bool VerifyMapping(IEnumerable<IImportExportPropertyInfo> propInfos, PropertyMapping mapping)
        {
            // Verify whether that property is valid
            int cnt = propInfos.Count(x => x.Label == mapping.Property);
            if (cnt == 0)
                return false;
            
            return true;
        }

        protected virtual void VerifyImportOption()
        {
            // Flag check: it passes only if every bit in IdentifyBy is also acceptable. With
            // acceptable bits 1 and 2 (3) and IdentifyBy 4, 3 & 4 = 0, which differs from 4, so it
            // throws; an IdentifyBy of 0 always passes.
            if ((this.AcceptableIdentifyBy&this.IdentifyBy) != this.IdentifyBy)
                throw new HuxleyApplicationException(ExceptionCodes.HuxleyImportException
                                                     , "Invalid Import Option: " + this.IdentifyBy.ToString());

            // The same bit test applied to Mode, against the modes this IdentifyBy allows.
            if ((GetAcceptableMode(this.IdentifyBy) & Mode) != Mode)
                throw new HuxleyApplicationException(ExceptionCodes.HuxleyImportException
                                                     , "Invalid Import Option: " + this.Mode.ToString());            
        }

        /// <summary>
        /// Create a new Item. In rare case you don't want multiple items.
        /// Such as Order Essential (one per Company File).
        /// </summary>
        protected virtual T GetNewItem()
        {
            // Overrides that skip the service, such as one item per company file, should still
            // call OnItemCreated if they rely on that hook.
            T item = Service.GetNewItem();
            this.OnItemCreated(item);
            return item;
        }

        protected virtual void OnItemCreated(T item)
        {
        }

        /// <summary>
        /// Checks the raw field text of the current record group before any entity is set.
        /// </summary>
        protected virtual IEnumerable<IValidationResult> PerformInsertDataValidation()
        {
            return ValidateRawRecord(ImportAction.Insert, this.Records, this.Mappings);
        }

        protected virtual IEnumerable<IValidationResult> PerformInsertObjectValidation(T entity)
        {
            // Errors are always kept; a warning is dropped only when SuppressValidationWarning
            // returns true, which the default never does.
            return ValidateBusinessObject(ImportAction.Insert, entity).Where(x => x.Severity == Severity.Error || !SuppressValidationWarning(x));
        }

        /// <summary>
        /// Method to insert the item (to CF)
        /// </summary>
        protected virtual void InsertItem(T entity, out IEnumerable<IValidationResult> validationResults, bool suppressChanges)
        {
            InsertItem(entity, out validationResults, suppressChanges, false);
        }


        /// <summary>
        /// Validates the raw text, fills the entity through the formatter, validates the result,
        /// and only then stores it. Each stage throws HuxleyImportException carrying the whole
        /// accumulated list, warnings included, as soon as any error is present.
        /// </summary>
        protected virtual void InsertItem(T entity, out IEnumerable<IValidationResult> validationResults, bool suppressChanges, bool validateItem)
        {
            // The out value stays empty unless validateItem asks the service for its own results.
            validationResults = Enumerable.Empty<IValidationResult>();

            // Validate Raw Data
            ValidationResults.AddRange(PerformInsertDataValidation());
            // Results already gathered for this record count here too, so an error added earlier
            // in the record also stops the insert.
            if (ValidationResults.Count(x => x.Severity == Severity.Error) > 0)
            {
                throw new HuxleyImportException(ValidationResults);
            }



            // Set Properties, may throw HuxleyImportException
            var entityOut = SetEntity(entity);


            // Perform Validation of the object created
            ValidationResults.AddRange(PerformInsertObjectValidation(entityOut));
            if (ValidationResults.Count(x => x.Severity == Severity.Error) > 0)
            {
                // note: warning is not thrown as exception
                throw new HuxleyImportException(ValidationResults);
            }

            // With changes suppressed, all validation still runs, so a dry run reports the same
            // errors without writing anything.
            if (!suppressChanges)
            {
                if (validateItem)
                {
                    // Add Item to CF
                    this.InsertedEntity = Service.InsertItem(entityOut, out validationResults);
                }
                else
                {
                    // Add Item to CF
                    this.InsertedEntity= Service.InsertItem(entityOut);
                }
            }
        }

        /// <summary>
        /// Copies the mapped field values from Records onto the entity; the Mode and company file
        /// are passed through so the formatter can take them into account.
        /// </summary>
        protected virtual T SetEntity(T entity)
        {
            return this.Formatter.SetEntity(entity, Records, Mappings, Mode, CompanyFile);
        }

        /// <summary>
        /// Unlike the insert check, this receives the existing entity so raw-data rules can compare
        /// against it.
        /// </summary>
        protected virtual IEnumerable<IValidationResult> PerformUpdateDataValidation(T entity)
        {
            return ValidateRawRecord(ImportAction.Update, this.Records, this.Mappings, entity);
        }

        protected virtual IEnumerable<IValidationResult> PerformUpdateObjectValidation(T entity)
        {
            return ValidateBusinessObject(ImportAction.Update, entity).Where(x => x.Severity == Severity.Error || !SuppressValidationWarning(x));
        }

        /// <summary>
        /// Update an existing item with new data
        /// Truely, this is doing re-save only (can use this.Service.SaveItem also)
        /// </summary>
        protected virtual void UpdateItem(T entity, WarningsConfirmationDelegate warningCallback, bool suppressChanges)
        {
            // Validate Raw Data
            ValidationResults.AddRange(PerformUpdateDataValidation(entity));
            // Same two-stage pattern as insert: raw data first, then the filled entity, each
            // throwing with the full result list on any error.
            if (ValidationResults.Count(x => x.Severity == Severity.Error) > 0)
            {
                throw new HuxleyImportException(ValidationResults);
            }

            // Set Properties
            var entityOut = this.Formatter.SetEntity(entity, Records, Mappings, Mode, CompanyFile);

            // Perform Validation of the object created
            ValidationResults.AddRange(PerformUpdateObjectValidation(entityOut));
            if (ValidationResults.Count(x => x.Severity == Severity.Error) > 0)
            {
                // note: warning is not thrown as exception
                throw new HuxleyImportException(ValidationResults);
            }

            // When changes are suppressed, the entity is still filled and validated but not saved.
            if (!suppressChanges)
            {
                // Update Item to CF
                //  - AR and MP specific code may be needed to resolve CustomList etc.
                Service.UpdateItem(entityOut);
            }
        }



        /// <summary>
        /// No delete rules by default; overrides return results, and any error among them blocks
        /// the delete.
        /// </summary>
        protected virtual IEnumerable<IValidationResult> PerformDeleteValidation(T entity)
        {
            return new List<IValidationResult>();
        }

        /// <summary>
        /// Delete an existing item NOT NECESSARILY from the Service (query the item from another service class)
        /// </summary>
        protected virtual void DeleteItem(T entity, WarningsConfirmationDelegate warningCallback)
        {
            // Only the new delete results are checked for errors, but the thrown exception carries
            // everything gathered for this record.
            var validationResult = PerformDeleteValidation(entity).ToList();
            ValidationResults.AddRange(validationResult);
            if (validationResult.Any(x => x.Severity == Severity.Error))
            {
                throw new HuxleyImportException(ValidationResults);
            }

            // The cast throws if the service does not implement IDeletingService; the per-record
            // catch turns that into an unhandled-import error.
            IDeletingService service = (IDeletingService)Service;
            service.DeleteItem(entity.Id);
        }

        /// <summary>
        /// Reject an existing item (as specified in the file)
        /// </summary>
        protected virtual void RejectItem(T entity)
        {
            // Always ends in a HuxleyImportException, so a rejected record is reported with error
            // results and is never changed.
            List<IValidationResult> resultContainer = new List<IValidationResult>();

            var codes = this.GetRejectItemCodes(entity);
            // A null or empty code list from an override falls back to the single
            // ImportRecordSkipped code.
            if (codes == null || !codes.Any())
                codes = new[] { ValidationCodes.ImportRecordSkipped };
            
            foreach (var code in codes)
            {
                var exception = new ValidationResult(code, Severity.Error);
                exception.BusinessObject = entity;
                exception.Severity = Severity.Error; // always Error
                resultContainer.Add(exception);    
            }            
            
            throw new HuxleyImportException(resultContainer);
        }

        protected virtual IEnumerable<ValidationCodes> GetRejectItemCodes(T entity)
        {
            return new[] { ValidationCodes.ImportRecordSkipped };
        }

        /// <summary>
        /// Reads the mapped column from the first record of the group, returning an empty string
        /// when none is found.
        /// </summary>
        protected string GetRecordValue(string propertyName)
        {
            if (Records == null || Mappings == null)
                return string.Empty;
            return GetRecordValue(propertyName, string.Empty);
        }

        protected string GetRecordValue(string propertyName, string defaultVal)
        {
            if (Records == null || Mappings == null)
                return defaultVal;

            // SingleOrDefault throws if two mappings name the same property, so every property
            // should be mapped at most once.
            var mapping = Mappings.SingleOrDefault(x => x.Property == propertyName);
            if (mapping.Property == propertyName)
            {
                var firstRecord = Records.FirstOrDefault();
                // A record with fewer fields than the mapped column number, or no record at all,
                // yields the default rather than throwing.
                if (firstRecord != null && firstRecord.Fields.Count > mapping.ColumnNumber)
                {
                    return firstRecord.Fields[mapping.ColumnNumber];
                }
            }

            return defaultVal;
        }

        protected TValue GetRecordValue<TValue>(string propertyName, int recordIndex, TValue defaultValue)
        {
            // A missing field gives defaultValue, but a present field whose text cannot convert to
            // TValue makes Convert.ChangeType throw.
            var value = GetRecordValue(propertyName, recordIndex, null);
            return value == null ? defaultValue : (TValue)Convert.ChangeType(value, typeof(TValue));
        }

        protected TValue GetValidRecordValue<TValue>(string propertyName, Predicate<TValue> validateValue, TValue defaultValue)
        {
            // Converts each record's value in order and returns the first that passes
            // validateValue; missing fields become default(TValue) before the test. Because the
            // sequence is lazy, conversion stops at the first match, and defaultValue is used only
            // when none pass.
            return GetAllRecordValues(propertyName)
                .Select(x => x == null ? default(TValue) : (TValue)Convert.ChangeType(x, typeof(TValue)))
                .Where(x => validateValue(x))
                .DefaultIfEmpty(defaultValue)
                .First();
        }

        protected int GetRecordCount()
        {
            if (Records == null)
                return 0;
            // Count enumerates Records, so every call walks the whole group.
            return Records.Count();
        }

        protected string GetRecordValue(string propertyName, int recordIndex, string defaultValue = null)
        {
            if (Records == null || Mappings == null)
                return defaultValue;

            var mapping = Mappings.SingleOrDefault(x => x.Property == propertyName);
            if (mapping.Property == propertyName)
            {
                // Skips to the requested record, so index 0 is the main record; an index past the
                // end finds no record and returns defaultValue.
                var firstRecord = Records.Skip(recordIndex).FirstOrDefault();
                if (firstRecord != null && firstRecord.Fields.Count > mapping.ColumnNumber)
                {
                    return firstRecord.Fields[mapping.ColumnNumber];
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Writes into the record's field list in place, returning false when the property is
        /// unmapped or the record is missing or too short.
        /// </summary>
        protected bool SetRecordValue(string propertyName, int recordIndex, string value)
        {
            if (Records == null || Mappings == null)
                return false;

            var mapping = Mappings.SingleOrDefault(x => x.Property == propertyName);
            if (mapping.Property == propertyName)
            {
                var firstRecord = Records.Skip(recordIndex).FirstOrDefault();
                if (firstRecord != null && firstRecord.Fields.Count > mapping.ColumnNumber)
                {
                    firstRecord.Fields[mapping.ColumnNumber] = value;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Needs Records and Mappings to be set, because neither is null-checked here. The lazy
        /// result gives one entry per record, null where a record is too short.
        /// </summary>
        protected virtual IEnumerable<string> GetAllRecordValues(string propertyName)
        {
            var mapping = Mappings.SingleOrDefault(x => x.Property == propertyName);
            if (mapping.Property == propertyName)
            {
                return Records.Select(r => r.Fields.Count <= mapping.ColumnNumber ? null : r.Fields[mapping.ColumnNumber]);
            }

            return new string[] { };
        }

        /// <summary>
        /// Returns null when no value passes, which the next overload replaces with defaultValue.
        /// </summary>
        protected string GetValidRecordValue(string propertyName, Predicate<string> validateValue)
        {
            return GetAllRecordValues(propertyName).FirstOrDefault(x => validateValue(x));
        }

        protected string GetValidRecordValue(string propertyName, Predicate<string> validateValue, string defaultValue)
        {
            return GetValidRecordValue(propertyName, validateValue) ?? defaultValue;
        }

        /// <summary>
        /// Same as GetAllRecordValues but skipping the main record, so only detail lines are read.
        /// </summary>
        protected IEnumerable<string> GetDetailRecordValues(string propertyName)
        {
            var mapping = Mappings.SingleOrDefault(x => x.Property == propertyName);
            if (mapping.Property == propertyName)
            {
                return Records.Skip(1).Select(r => r.Fields.Count <= mapping.ColumnNumber ? null : r.Fields[mapping.ColumnNumber]);
            }

            return new string[] { };
        }

        protected string GetDetailRecordValue(string propertyName, int detailRecordIndex, string defaultValue)
        {
            // Detail indexes are shifted by one past the main record: detail 0 is record 1, detail
            // 2 is record 3.
            return GetRecordValue(propertyName, detailRecordIndex + 1, defaultValue);
        }

        protected void SetRecordValue(string propertyName, string value)
        {
            // Writes to the main record and ignores whether the write succeeded.
            SetRecordValue(propertyName, 0, value);
        }

        /// <summary>
        /// Sets the column on every detail record long enough to have it. It returns true whenever
        /// the property is mapped, even if no record was changed.
        /// </summary>
        protected bool SetDetailRecordValues(string propertyName, string value)
        {
            var mapping = Mappings.SingleOrDefault(x => x.Property == propertyName);
            if (mapping.Property != propertyName)
                return false;
            foreach (IRecord record in Records.Skip(1))
            {
				if (record.Fields.Count > mapping.ColumnNumber)
				{
					record.Fields[mapping.ColumnNumber] = value;
				}
            }
            return true;
        }

        protected bool SetDetailRecordValue(string propertyName, int detailRecordIndex, string value)
        {
            return SetRecordValue(propertyName, detailRecordIndex + 1, value);
        }

        /// <summary>
        /// Lazy: nothing is read until enumerated, and it yields one value per name, null where a
        /// name has no value.
        /// </summary>
        protected IEnumerable<string> GetRecordValues(int recordIndex, params string[] propertyNames)
        {
            if (Records == null || Mappings == null || !Records.Any())
                yield break;
            
            foreach (var name in propertyNames)
                yield return GetRecordValue(name, recordIndex, null);
        }

        #region CommonFields

        /// <summary>
        /// Blank currency code means local; an exact, case-sensitive match with the local currency
        /// code also means local. Any other code counts as foreign only when the company uses
        /// multiple currencies.
        /// </summary>
        protected bool IsForeignCurrencyTransaction(int index)
        {
            var currencyCode = GetRecordValue(PROPERTY_CURRENCY_CODE, index, null);
            if (string.IsNullOrWhiteSpace(currencyCode))
                return false;

            if (currencyCode.Equals(CompanySettings.LocalCurrencyFormat.CurrencyCode))
                return false;
            
            return CompanyPreferences.UseMultiCurrency;
        }
        #endregion CommonFields

        /// <summary>
        /// Uses the first default account of the given setting type, or null when that type has
        /// none.
        /// </summary>
        protected int? GetDefaultAccountId(DefaultAccountSettingType type)
        {
            var acct = CompanyFile.DefaultAccountSettingsService.GetDefaultAccounts().FirstOrDefault(x => x.SettingType == type);
            if (acct != null) return acct.AccountId;
            return null;
        }

        #endregion


        #region Event Handlers
        //This is here because w/o it any communication with the caller is reamoved
        protected void OnWarningsRaised(WarningsConfirmationEventArgs wcea)
        {
            // Used both for insert results and as the callback passed to update and delete; it
            // keeps errors and any warnings not suppressed.
            ValidationResults.AddRange(wcea.Warnings.Where(x => x.Severity == Severity.Error || !SuppressValidationWarning(x)));
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Deferred like the rest of ImportData: it runs on the first pull from the enumeration,
        /// not when ImportData is called.
        /// </summary>
        protected virtual void OnBeforeImportData(ImportSettings settings, IEnumerable<PropertyMapping> mappings)
        {
            ResetCompanyPreferencesAndSettings();
        }

        protected virtual void OnAfterFetchRecord()
        {
        }

        #endregion Protected Methods

        #region Virtual Methods

        /// <summary>
        /// Applied to warnings only, since the filters that call it keep errors regardless of the
        /// result.
        /// </summary>
        protected virtual bool SuppressValidationWarning(IValidationResult validationResult)
        {
            return false;
        }

        #endregion Virtual Methods



        #region private methods
        /// <summary>
        /// The parameters carry, in order, the message, the unhandled-exception code, the stack
        /// trace and the inner exception, all under one Error result.
        /// </summary>
        private static ValidationResult WrapUnexpectedException(Exception ex)
        {
            ValidationResult newValidationResult = new ValidationResult(ValidationCodes.UnhandledImportException
                                                                        , Severity.Error)
                                               {
                                                   Parameters = new object[]
                                                   {
                                                       ex.Message,
                                                       ExceptionCodes.HuxleyUnhandledException,
                                                       ex.StackTrace,
                                                       ex.InnerException
                                                   },
                                                   Severity = Severity.Error
                                               };
            return newValidationResult;
        }

        #endregion private methods
    }
}
