using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation
{
    public abstract class ValidatingImportService<T> : ImportBaseService where T : class, IAggregateRoot
    {
        readonly ImportValidationManager<T> _validationManager;

        public ImportValidationManager<T> ImportValidationManager
        {
            get { return _validationManager; }
        }

        /// <summary>
        /// The manager starts with no rules, and they are added only in OnCacheAssigned.
        /// </summary>
        protected ValidatingImportService(ICompanyFile cf) : base(cf)
        {
            _validationManager = new ImportValidationManager<T>(cf);
        }

        /// <summary>
        /// Import rules should be defined within a virtual method to be overriden by
        /// derived types, should contain all rules and should be conditionally
        /// loaded based on product class - all rules should be added to
        /// ImportValidationManager by this method
        ///
        /// For a list of what rules can be added refer to the validation manager
        /// class itself
        /// </summary>
        protected virtual void AddImportRules()
        {
            //Each Import service need to define their AddImportRule
        }

        /// <summary>
        /// All rules defined by virtual method which relies on components accessible
        /// through Cache - rules should only be added post cache assignment
        /// </summary>
        protected override void OnCacheAssigned()
        {
            // Cleared first so that assigning the cache again rebuilds the rules instead of
            // duplicating them.
            ImportValidationManager.ClearImportRules();
            AddImportRules();
        }

        /// <summary>
        /// Completes required field checks across an entire record leaving it to type specific
        /// import managers to handle individual file fields. Additional validation to test
        /// required is only executed once and only on the first (header) record.
        /// </summary>
        public IEnumerable<IValidationResult> ValidateRawRecord(ImportAction action, IEnumerable<IRecord> records,
                                                                     IEnumerable<PropertyMapping> mappings, T entity = null)
        {
            // Rules are only added in OnCacheAssigned, so validation is refused before the cache
            // exists.
            if (Cache == null)
            {
                throw new InvalidOperationException("Cache needs to be assigned before validating the record.");
            }

            var results = new List<IValidationResult>();

            bool header = true;
            int recordIndex = 0;

            foreach (IRecord r in records)
            {
                var originalValues = string.Join("|", new List<string>(r.Fields).ToArray());

                foreach (PropertyMapping mapping in mappings)
                {
                    // Cannot pass the field itself by reference, it will throw
                    // exception on Key not found, so a string variable is
                    // passed by reference instead.
                    var fieldValue = r.Fields[mapping.ColumnNumber];
                    // entity defaults to null and reaches each import rule as its existing entity.
                    IEnumerable<IValidationResult> vr = _validationManager.Validate(action, ref fieldValue, mapping.Property, entity,
                                                                            header, recordIndex);

                    results.AddRange(vr);

                    if (originalValues != fieldValue)
                    {
                        r.Fields[mapping.ColumnNumber] = fieldValue;
                    }
                }

                recordIndex++;
                // Only the first record is flagged as the header, which limits the once-only
                // required checks to that record.
                header = false;
            }

            return results;
        }

        /// <summary>
        /// Validates the business object against the business rules of the
        /// validation manager.
        /// </summary>
        public IEnumerable<IValidationResult> ValidateBusinessObject(ImportAction action, T entity)
        {
            return _validationManager.Validate(action, entity);
        }
    }
}
