/*
 * Turns one entity into the records to write, choosing and shaping values through the given
 * property mappings.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Services.CompanyFile;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export
{
	public interface IExportFormatter<T>
	{
		 IEnumerable<IRecord> GetEntity(T entity, IEnumerable<PropertyMapping> mappings);
	}
}
