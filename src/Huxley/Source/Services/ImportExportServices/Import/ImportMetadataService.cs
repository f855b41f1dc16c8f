/*
 * Supplies the options an import can use: every file version, every file format, and metadata for
 * each import service the company file offers. The enum lists are built once for the type and
 * shared by all instances. The type metadata is rebuilt through ImportUtilities on each
 * GetMetadata call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.ApplicationServices.BusinessServices;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import
{
	[RegisterProfiledType(typeof(IImportMetadataService))]
	[EndpointContract(typeof(IImportMetadataService))]
	public class ImportMetadataService : VALNEVIK.Huxley.Services.Core.Service, IImportMetadataService
    {
		/// <summary>
		/// ToList materialises the enum values once, so later enumerations reuse the same list.
		/// </summary>
		private static readonly IEnumerable<ImportFileVersion> ImportFileVersions = Enum.GetValues(typeof(ImportFileVersion)).Cast<ImportFileVersion>().ToList();
		private static readonly IEnumerable<ImportExportFormat> ImportExportFormats = Enum.GetValues(typeof(ImportExportFormat)).Cast<ImportExportFormat>().ToList();

		public ImportMetadataService(ICompanyFile companyFile)
			: base(companyFile)
		{
		}

		/// <summary>
		/// Each call creates the import services for CompanyFile and returns one metadata entry per
		/// service, in the order CreateImportServices yields them.
		/// </summary>
		public ImportMetadata GetMetadata()
		{
            return new ImportMetadata()
		   {
		       FileVersions = ImportFileVersions,
		       FileFormats = ImportExportFormats,
		       TypeMetadata = ImportUtilities.CreateImportServices(CompanyFile).Select(a => 
		           ImportUtilities.GetTypeMetadata(a)).ToList()
		   };
		}
	}
}
