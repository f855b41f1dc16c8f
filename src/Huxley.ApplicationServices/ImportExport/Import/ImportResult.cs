using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import
{
    /// <summary>
    /// Represents the validation results of a record that being imported from a file into the database.
    /// </summary>
    /// <remarks>
    /// This class will only be returned by the APIs when required, it will not be persisted in any BOs
    /// or returned by any of the API methods otherwise.
    /// </remarks>
    [Serializable]
    [SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable", Justification = "Approved Design Requirement.")]
    internal class ImportResult : IImportResult
    {
        public IEnumerable<IValidationResult> ValidationResults { get; private set; }

        public ImportResultType Type { get; set; }

        public IEnumerable<IEnumerable<string>> RecordLines { get; private set; }

        public ImportResult(IEnumerable<IValidationResult> validationResults, IRecord record)
            : this(validationResults, new[] { record })
        {
        }

        /// <summary>
        /// ValidationResults must not be null. Type reflects the worst severity: any error gives
        /// HasErrors, otherwise any warning gives HasWarnings, otherwise Success.
        /// </summary>
        public ImportResult(IEnumerable<IValidationResult> validationResults, IEnumerable<IRecord> records = null)
        {
            ValidationResults = validationResults;

            if (ValidationResults.Any(x => x.Severity == Severity.Error))
            {
                Type = ImportResultType.HasErrors;
            }
            else if (ValidationResults.Any(x => x.Severity == Severity.Warning))
            {
                Type = ImportResultType.HasWarnings;
            }
            else
            {
                Type = ImportResultType.Success;
            }

            // Only results that are not Success keep the records' fields. On Success, RecordLines
            // stays null.
            if (Type != ImportResultType.Success)
            {
                // Null records are dropped, and each record's fields are copied into a list. A
                // null records argument gives an empty sequence.
                IEnumerable<IEnumerable<string>> enumerables = records?.Where(r => r != null)
                                                                      .Select(r => r.Fields.ToList())
                                                                      .ToList();

                RecordLines = enumerables
                              ?? Enumerable.Empty<IEnumerable<String>>();
            }
        }
    }
}
