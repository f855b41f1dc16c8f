/*
 * Converts rows of strings into groups of records, then applies one group to an entity through
 * property mappings under a duplicate-check mode. A data cache and the record format are exposed
 * alongside.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Helpers;
using ImportExportService = VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport
{
	public interface IEntityFormatter<T> where T : class, IBusinessObject
	{
		IDataCache Cache { get; }
		ImportExportService.ImportExportRecordFormat RecordFormat { get; }
		/// <summary>
		/// Input and output are both nested sequences: each inner string sequence becomes one inner
		/// record sequence.
		/// </summary>
		IEnumerable<IEnumerable<IRecord>> GetRowsToRecords(IEnumerable<IEnumerable<string>> rows);
		/// <summary>
		/// The three overloads differ only in their last argument: none, an IdentifyBy choice, or
		/// the company file. Each returns a T.
		/// </summary>
		T SetEntity(T entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode);
		T SetEntity(T entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, IdentifyBy identifyBy);
		T SetEntity(T entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, ICompanyFile companyFile);
	}
}
