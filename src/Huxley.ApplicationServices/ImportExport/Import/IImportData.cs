/*
 * Reads an import source record by record. The first line and file version describe it, and
 * GetHeader gives the header record. GetNextRecords yields further records while EndOfData is
 * false, with CurrentLine giving the position. Instances are disposable.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Helpers;
using ImportExportService = VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import
{
	public interface IImportData : IImportExportContext, IDisposable
	{
		ImportExportService.ImportExportFirstLine FirstLine { get; }
		ImportFileVersion FileVersion { get; }
		int CurrentLine { get; }
		
		IRecord GetHeader();
		IEnumerable<IRecord> GetNextRecords();
		bool EndOfData { get; }
	}
}
