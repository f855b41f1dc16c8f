/*
 * Imports single-line data, where rows are grouped by Record.SingleLineRowsToRecords, onto an
 * entity of type T. Every SetEntity overload funnels into the one taking IdentifyBy. That overload
 * copies each mapped column of the first record into the entity through the base class
 * SetProperty.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import
{
    public class LineImportFormatter<T> : EntityFormatterBase<T>
        where T : class, IBusinessObject
    {
        public LineImportFormatter(IDataCache dataCache) : base(dataCache)
        {
        }

        /// <summary>
        /// Sealed, so subclasses cannot change the format that pairs with the row grouping below.
        /// </summary>
        public sealed override ImportExportRecordFormat RecordFormat => ImportExportRecordFormat.SingleLine;

        public sealed override IEnumerable<IEnumerable<IRecord>> GetRowsToRecords(IEnumerable<IEnumerable<string>> rows)
            => Record.SingleLineRowsToRecords(rows);

        public override T SetEntity(T entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode)
            => SetEntity(entity, data, mappings, mode, IdentifyBy.NameId);

        /// <summary>
        /// Forwards to the four-argument overload, which then picks NameId.
        /// </summary>
        public override T SetEntity(T entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, ICompanyFile companyFile)
            => SetEntity(entity, data, mappings, mode);

        public override T SetEntity(T entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, IdentifyBy identifyBy)
        {
            // Only the first record is read, so data must hold at least one record, or record is
            // null at the field lookup below.
            var record = data.FirstOrDefault();
            foreach (var mapping in mappings)
            {
                // ColumnNumber must be a valid index into this record's Fields.
                SetProperty(entity, mapping.Property, record.Fields[mapping.ColumnNumber]);
            }
            return entity;
        }
    }
}
