/*
 * Picks an import service for the file type and subtype in the settings, maps the incoming header
 * row onto that service's property labels, and then either checks the mapping or imports the rows.
 * The last service is kept and reused while the type and subtype match. During Import the thread
 * culture is switched to the configured or company culture and restored afterwards, and audit
 * changes made through the service are collected and handed back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using VALNEVIK.Huxley.API.AuditHistory;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.BusinessLayer.Utilities.AuditHistory;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import
{
    [EndpointContract(typeof(IMasterImportService))]
    [RegisterProfiledType(typeof(IMasterImportService), ProductCode.Null, ComplianceRegion.Null)]
    public class MasterImportService: Service, IMasterImportService
    {
        /// <summary>
        /// Applied only when GetService creates a new service, so setting it has no effect on a
        /// service that already exists.
        /// </summary>
        private IDataCache _dataCache;
        private CultureInfo _cultureInfo;
        /// <summary>
        /// Holds the most recently used service, which is replaced whenever a request asks for a
        /// different type or subtype.
        /// </summary>
        private IIntImportService _service;

        public MasterImportService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        public MasterImportService(ICompanyFile companyFile, IIntImportService service) : base(companyFile) 
        {
            this._service = service;
        }

        public void SetCache(IDataCache cache)
        {
            _dataCache = cache;
        }

        public void SetCulture(CultureInfo culture)
        {
            _cultureInfo = culture;
        }

        private IIntImportService GetService(ImportExportTypes type, ImportExportSubTypes subtype, IAuditHistoryNotifier auditHistoryNotifier = null)
        {
            if (_service == null || !_service.IsSameType(type, subtype))
            {
                _service = ImportUtilities.CreateImportService(CompanyFile, type, subtype);
                _service.Cache = _dataCache ?? new OnlineDataCache(CompanyFile);
            }

            // The notifier is injected on every call, so ValidateHeaders passes null and replaces
            // any notifier left over from an earlier Import.
            if (_service is IAuditableService)
            {
                ((IAuditableService)_service).InjectAuditHistoryNotifier(auditHistoryNotifier);
            }

            return _service;
        } 
        
        private static IEnumerable<PropertyMapping> MapHeaders(IEnumerable<IImportExportPropertyInfo> properties, IEnumerable<string> headers)
        {
            // ColumnNumber is the header's position before unmatched headers are filtered out. For
            // example, headers ["Name", "x", "NAME"] against label "Name" give columns 0 and 2.
            // Null headers give an empty list.
            return (headers ?? Enumerable.Empty<string>()).Select((header, index) => new PropertyMapping
						{
							ColumnNumber = index,
							Property = properties.FirstOrDefault(p => string.Equals(header, p.Label, StringComparison.OrdinalIgnoreCase))?.Label
						}).Where(a => !string.IsNullOrWhiteSpace(a.Property)).ToList();
        }

        public IEnumerable<IValidationResult> ValidateHeaders(ImportSettings settings, IEnumerable<string> headers)
        {
            var service = GetService(settings.Type, settings.SubType);

            if (service == null)
            {
                return new IValidationResult[] { new ValidationResult(ValidationCodes.InvalidFileSelected, Severity.Error) };
            }

            var mapped = MapHeaders(ImportUtilities.GetTypeMetadata(service).Properties, headers);

            try
            {
                // A failed check arrives as a HuxleyImportException, and its results are returned
                // to the caller. Returning an empty sequence means the headers were accepted.
                service.VerifyPropertyMappings(settings, mapped);
            }
            catch (HuxleyImportException e)
            {
                return e.ValidationResults;
            }
            
            return Enumerable.Empty<IValidationResult>();
        }

        public IEnumerable<IImportResult> Import(ImportSettings settings, IEnumerable<string> headers, IEnumerable<IEnumerable<string>> rows)
        {
	        List<IAuditHistoryDetails> changes;
			// The collected audit changes are discarded here.
			return Import(settings, headers, rows, out changes);
        }

        public IEnumerable<IImportResult> Import(ImportSettings settings, IEnumerable<string> headers, IEnumerable<IEnumerable<string>> rows, out List<IAuditHistoryDetails> changes)
        {
            // This is saved so the finally block can restore the caller's culture after the import
            // has run under the configured or company culture.
            var activeCulture = Thread.CurrentThread.CurrentCulture;
            // A fresh notifier is created for each call, so the returned changes come only from
            // this import.
            ICachedAuditHistoryNotifier cachedNotifier = new CachedAuditHistoryNotifier(CompanyFile, null);
            try
            {
                Thread.CurrentThread.CurrentCulture = _cultureInfo ?? CompanyFile.Culture.CultureInfo;

                var service = GetService(settings.Type, settings.SubType, cachedNotifier);

                if (service == null)
                {
                    return new[] { new ImportResult(new[] { new ValidationResult(ValidationCodes.InvalidFileSelected, Severity.Error) }, (IRecord)null) };
                }

                var mapped = MapHeaders(ImportUtilities.GetTypeMetadata(service).Properties, headers);

                // ToList makes a lazily produced result run inside the try block, while the
                // culture is still set and before the audit changes are read.
                return service.ImportData(settings, mapped, rows).ToList();
            }
            finally
            {
                // Assigned in finally so the out parameter is also filled on the early return
                // path.
                changes = cachedNotifier.AuditHistoryChangesCache;
                Thread.CurrentThread.CurrentCulture = activeCulture;
            }
        }
    }
}
