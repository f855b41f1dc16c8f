/*
 * Reads a CSV export and hands its rows to a container import service. OpenData wraps the stream
 * as data with a header first line and name-based records, and GetHeader and ImportData then work
 * on that context. ImportData reads every remaining record into memory before making one call to
 * the container service.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Framework.Profiling;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import
{
    [RegisterProfiledType(typeof(IRetailManagerImportService))]
    public class RetailManagerImportService : Service, IRetailManagerImportService
    {
        public event ImportRetailManagerProgress ImportRetailManagerProgress;
        public IDataCache Cache { get; set; }

        public RetailManagerImportService(ICompanyFile cf) : base(cf)
        {
        }

        public IImportExportContext OpenData(Stream stream)
        {
            return new ImportData(stream, ImportExportFormat.Csv, ImportExportFirstLine.Header, ImportExportRecordFormat.Name);                   
        }

        /// <summary>
        /// Returns the header's first field, an empty string when the header has no fields, and
        /// null when the context is not import data or has no header.
        /// </summary>
        public string GetHeader(IImportExportContext data)
        {
            if (data is IImportData)
            {
                var headerRecord = ((IImportData)data).GetHeader();
                if (headerRecord != null)
                {
                    if (headerRecord.Fields.Count > 0)
                    {
                        return headerRecord.Fields[0];
                    }
                    return string.Empty;
                }
            }
            return null;
        }

        public IEnumerable<IImportResult> ImportData(IImportExportContext context, bool suppressChanges)
        {
            var importService = ((ICompanyFile)CompanyFile).Application.CreateService<IRetailImportManagerContainerService>((ICompanyFile)CompanyFile);

            // The cache is handed over only when the connection is in in-process mode; otherwise
            // SetCache is not called.
            if (((ICompanyFile)CompanyFile).Connection.IsForInProcMode)
            {
                importService.SetCache(Cache);
            }

            // Import the rest of the Rows and return all results
            var rows = new List<string[]>();
            // Expects import data such as OpenData returns; records are read in batches until
            // EndOfData and flattened into string arrays.
            var data = context as IImportData;
            while (!data.EndOfData)
            {
                rows.AddRange(data.GetNextRecords().Select(a => a.Fields.ToArray()));
            }

            // FileVersion is read only after the loop has consumed all records.
            return importService.ImportData(rows, suppressChanges, data.FileVersion);
        }
    }
}
