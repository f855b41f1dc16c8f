using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.ApplicationServices.CloudQueue;
using VALNEVIK.Huxley.API.AuditHistory;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Utilities.AuditHistory;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.ValidationFramework;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import
{
    [RegisterProfiledType(typeof(IImportHelperService), ProductCode.Default, ComplianceRegion.Default)]
    [EndpointContract(typeof(IImportHelperService))]
    public class ImportHelperService : Service, IImportHelperService
    {
        #region Base

        public ImportHelperService(
            ICompanyFile cf)
            : base(cf)
        {
            MasterImportService =
                CompanyFile.Application.CreateService<IMasterImportService>(CompanyFile);
            ImportMetadataService =
                CompanyFile.Application.CreateService<IImportMetadataService>(CompanyFile);
            // Built once per instance, so its changes cache persists between calls and must be
            // cleared at the start of each import.
            AuditHistoryNotifier =
                new CachedAuditHistoryNotifier(CompanyFile,
                    CompanyFile.Application.CreateService<IAuditNotificationQueueService>(CompanyFile));
        }

        #endregion

        #region Dependencies

        private IMasterImportService MasterImportService { get; }

        private IImportMetadataService ImportMetadataService { get; }

        private ICachedAuditHistoryNotifier AuditHistoryNotifier { get; }

        #endregion

        private ImportMetadata _importMetadata;

        /// <summary>
        /// Metadata is fetched on first access and reused afterwards; if GetMetadata returns null,
        /// the next access fetches it again.
        /// </summary>
        public ImportMetadata ImportMetadata => _importMetadata ??
                                                (_importMetadata = ImportMetadataService.GetMetadata());

        public ImportFileHeaders GetFileHeaders(string filename, ImportExportFormat format, ImportExportFirstLine firstLine)
        {
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                return GetFileHeaders(stream, format, firstLine);
            }
        }

        public ImportFileHeaders GetFileHeaders(Stream stream, ImportExportFormat format,
            ImportExportFirstLine firstLine)
        {
            // Uses the Unknown record format because only the header, version and line count are
            // needed. The loop consumes every record, so CurrentLine reflects the whole file when
            // it is read afterwards.
            using (var data = new ImportData(stream, format, firstLine, ImportExportRecordFormat.Unknown))
            {
                while (!data.EndOfData)
                {
                    data.GetNextRecords();
                }

                return new ImportFileHeaders
                {
                    Version = data.FileVersion,
                    LinesCount = data.CurrentLine,
                    Headers = data.GetHeader().Fields
                };
            }
        }

        private IEnumerable<RecordGroup> GetRecords(Stream stream, ImportExportFormat format,
            ImportExportFirstLine firstLine, ImportExportRecordFormat recordFormat)
        {
            using (var data = new ImportData(stream, format, firstLine, recordFormat))
            {
                while (!data.EndOfData)
                {
                    // The object initializer assigns StartLine before GetNextRecords advances the
                    // reader, so StartLine is the first line of the group rather than the line
                    // after it.
                    yield return new RecordGroup
                    {
                        StartLine = data.CurrentLine,
                        Rows = data.GetNextRecords().Select(a => a.Fields.ToList()).ToList()
                    };
                }
            }
        }

        private IEnumerable<RecordGroup> GetRecords(string filename, ImportExportFormat format,
            ImportExportFirstLine firstLine, ImportExportRecordFormat recordFormat)
        {
            // The using wraps the yielding loop so the file stays open until the records have been
            // consumed. Returning the inner sequence directly would close the stream before the
            // first read.
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                foreach (var records in GetRecords(stream, format, firstLine, recordFormat))
                {
                    yield return records;
                }
            }
        }

        public IEnumerable<IValidationResult> ValidateHeaders(ImportSettings settings, IEnumerable<string> headers)
        {
            return MasterImportService.ValidateHeaders(settings, headers);
        }

        public IEnumerable<RecordResult> Import(string filename, ImportExportFormat format, ImportExportFirstLine firstLine,
            ImportSettings settings, IEnumerable<string> headers, IDataCache dataCache = null, CultureInfo cultureInfo = null)
        {
            // When no metadata entry has the same Type and SubType as the settings, FirstOrDefault
            // returns null and the null-conditional leaves recordFormat without a value.
            var recordFormat =
                ImportMetadata.TypeMetadata.FirstOrDefault(a => a.Type == settings.Type && a.SubType == settings.SubType)
                    ?.RecordFormat;
            
            if (!recordFormat.HasValue)
            {
                yield return new RecordResult
                {
                    StartLine = 0,
                    Result = new[]
                    {
                        new ImportResult(new[]
                            {new ValidationResult(ValidationCodes.IMP_SupportFileTypes, Severity.Error)})
                    }
                };
                yield break;
            }

            // Cache and culture are applied only when supplied; otherwise the master service keeps
            // whatever it was given by earlier calls.
            if (dataCache != null)
            {
                MasterImportService.SetCache(dataCache);                
            }

            if (cultureInfo != null)
            {
                MasterImportService.SetCulture(cultureInfo);
            }

            // Materialised once so every group is imported against the same header list, instead
            // of re-enumerating the caller's sequence for each group.
            var headerList = headers.ToList();

            // Cleared before the first group so that changes left from an earlier import on this
            // instance are not sent again.
            AuditHistoryNotifier.AuditHistoryChangesCache.Clear();

            foreach (var records in GetRecords(filename, format, firstLine, recordFormat.Value))
            {                
                // The group is imported only when the caller requests this result, and it is
                // yielded before its changes are cached.
                yield return new RecordResult
                {
                    StartLine = records.StartLine,
                    Result = MasterImportService.Import(settings, headerList, records.Rows, out var changes)
                };

                // Runs only when the caller asks for the next item. Changes from a group whose
                // result was the last one taken are therefore not added.
                AuditHistoryNotifier.AuditHistoryChangesCache.AddRange(changes);
            }

            // Sends one notification covering every group, reached only after all groups have been
            // enumerated.
            AuditHistoryNotifier.SendCachedAuditHistoryNotification();            
        }

        public IEnumerable<RecordResult> Import(Stream stream, ImportExportFormat format, ImportExportFirstLine firstLine,
            ImportSettings settings, IEnumerable<string> headers = null, IDataCache dataCache = null, CultureInfo cultureInfo = null)
        {
            var recordFormat =
                ImportMetadata.TypeMetadata.FirstOrDefault(a => a.Type == settings.Type && a.SubType == settings.SubType)
                    ?.RecordFormat;

            // Same lookup and early exit as the file overload. An unsupported type stops the
            // import before the stream is read.
            if (!recordFormat.HasValue)
            {
                yield return new RecordResult
                {
                    StartLine = 0,
                    Result = new[]
                    {
                        new ImportResult(new[]
                            {new ValidationResult(ValidationCodes.IMP_SupportFileTypes, Severity.Error)})
                    }
                };
                yield break;
            }

            if (dataCache != null)
            {
                MasterImportService.SetCache(dataCache);
            }

            if (cultureInfo != null)
            {
                MasterImportService.SetCulture(cultureInfo);
            }

            using (var data = new ImportData(stream, format, firstLine, recordFormat.Value))
            {
                AuditHistoryNotifier.AuditHistoryChangesCache.Clear();

                // When headers are null, the file's own header row is used as the column list for
                // every group.
                var headerList = headers?.ToList() ?? data.GetHeader().Fields;

                while (!data.EndOfData)
                {
                    // StartLine is captured before GetNextRecords advances CurrentLine, as in
                    // GetRecords.
                    var records = new RecordGroup
                    {
                        StartLine = data.CurrentLine,
                        Rows = data.GetNextRecords().Select(a => a.Fields.ToList()).ToList()
                    };

                    yield return new RecordResult
                    {
                        StartLine = records.StartLine,
                        Result = MasterImportService.Import(settings, headerList, records.Rows, out var changes)
                    };

                    AuditHistoryNotifier.AuditHistoryChangesCache.AddRange(changes);
                }

                // Sent inside the using block, while the reader is still open, and only after the
                // last group has been enumerated.
                AuditHistoryNotifier.SendCachedAuditHistoryNotification();
            }
        }
    }
}
