/*
 * Specialises the generic line import formatter for general accounting event lines, declaring no
 * members of its own beyond a constructor.
 */
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Library;
using VALNEVIK.Huxley.API.Services.CompanyFile;
using VALNEVIK.Huxley.API.Services.CompanyFile.Import;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
	// ReSharper disable once ClassNeverInstantiated.Global
	// ReSharper disable once UnusedType.Global
	internal class TransactionJournalLineFormatter : LineImportFormatter<VALNEVIK.Huxley.API.Entities.IGeneralAccountingEventLine> 
	{
		/// <summary>
		/// Hands the data cache straight to the base formatter, so every line-formatting behaviour
		/// of this type comes from LineImportFormatter.
		/// </summary>
		internal TransactionJournalLineFormatter(IDataCache dataCache) : base(dataCache)
		{
		}
	}
}
