/*
 * Drives the export: it checks the requested column mappings against T's exportable properties,
 * loads entities from the TService presentation service and writes them as UTF-8 lines in CSV or
 * TAB form into a MemoryStream. For each entity, a formatter builds records and FormatProperties
 * lets a subclass rewrite their text. Virtual hooks run before and after the lines are written.
 * After the data, header lines are inserted at the top by shifting the existing bytes; the stream
 * is then rewound and optionally copied to a file.
 */
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.Presentation.API.Export;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export
{
    public abstract class ExportService<T, TService> : Services.Core.Service, API.Services.CompanyFile.ImportExport.IExportService
        where TService : class, IPresentationExportService<T>
        where T : class
    {
        /// <summary>
        /// This marker is written as the first line of each non-empty export, above the optional
        /// field header.
        /// </summary>
        public static readonly string HUXLEY_FILE_FLAG = "{}";

        protected ExportService(ICompanyFile cf) : base(cf)
        {
        }

        /// <summary>
        /// Reflects over T's public properties and keeps one entry per ImportExportAttribute that
        /// allows export and has a label. These labels are the only names a mapping may use.
        /// </summary>
        public IEnumerable<IImportExportPropertyInfo> GetProperties()
        {
            IList<IImportExportPropertyInfo> result = new List<IImportExportPropertyInfo>();

            foreach (PropertyInfo property in (typeof(T)).GetProperties())
            {
                var attributes = property.GetCustomAttributes(typeof(ImportExportAttribute), false);

                foreach (ImportExportAttribute attrib in attributes)
                {
                    if (!attrib.CanExport || string.IsNullOrEmpty(attrib.Label)) continue;

                    result.Add(new ImportExportPropertyInfo(attrib));
                }
            }

            return result;
        }

        private static IDataFormatProvider GetFormatProvider(string format)
        {
            // Format names are compared after upper-casing, so "csv" works too; any name other
            // than CSV or TAB throws InvalidArgument.
            switch (format.ToUpper())
            {
                case "CSV":
                    return new CSVFormatProvider();
                case "TAB":
                    return new TABFormatProvider();
                default:
                    throw new HuxleyApplicationException(ExceptionCodes.InvalidArgument, "GetFormatProvider: Invalid DataFormat.");
            }
        }

        public Stream ExportData(string dataFormat, IEnumerable<PropertyMapping> mappings, object[] parameters)
        {
            // Passes no criteria, file name or field header, so all items are exported and nothing
            // is written to disk.
            return this.ExportData(dataFormat, mappings, parameters, null, null, null);
        }

        public Stream ExportData(string dataFormat, IEnumerable<PropertyMapping> mappings, object[] parameters, object[] criterias, string filename, IList<string> fields)
        {
            // Mappings are checked before any data is loaded, so an invalid column fails before
            // any service call.
            VerifyPropertyMappings(mappings);
            IEnumerable<T> items;
            // A null or empty criteria array means every item is exported.
            if (criterias != null && criterias.Any())
                items = GetItems(criterias);
            else
                items = GetAllItems();

            return PerformExport(dataFormat, mappings, parameters, items, filename, fields);
        }

        private Stream PerformExport(string dataFormat, IEnumerable<PropertyMapping> mappings, object[] parameters, IEnumerable<T> entities, string filename, IList<string> fields)
        {
            var items = entities.ToList();

            // An empty item list returns null rather than an empty stream, so callers must check
            // the result.
            if (!items.Any())
            {
                return null;
            }

            MemoryStream stream = null;

            try
            {
                stream = new MemoryStream();
                IDataFormatProvider formatProvider = ExportService<T, TService>.GetFormatProvider(dataFormat);
                IExportFormatter<T> exportFormatter = GetFormatter(parameters);

                // The counter starts at 1 and is incremented before the event fires, so with three
                // items the progress events report 2, 3 and 4.
                int totalProgress = 1;
                foreach (T entity in items)
                {
                    var data = exportFormatter.GetEntity(entity, mappings);
                    // Subclasses rewrite the records in place before they are encoded; isHeader is
                    // false on this path.
                    FormatProperties(data, mappings, false);


                    OnBeforeEntityExported(stream, entity);

                    foreach (IRecord item in data)
                    {
                        // Each record is encoded as one line and appended as UTF-8 bytes, which
                        // GetBytes writes without a byte order mark.
                        string line = formatProvider.EncodeLine(item.Fields);
                        var buffer = Encoding.UTF8.GetBytes(line);

                        stream.Write(buffer, 0, buffer.Length);
                    }

                    // The eof flag is true only for the last entity, so an override can tell when
                    // the final entity has been written.
                    OnAfterEntityExported(stream, entity, totalProgress == items.Count(), data, mappings, formatProvider);

                    totalProgress++;

                    if (ExportProgress != null)
                    {
                        // Exceptions thrown by progress handlers are swallowed, so a handler error
                        // cannot stop the export.
                        try
                        {
                            ExportProgress(this, new ExportProgressEventArgs { TotalProcessed = totalProgress });
                        }
                        catch { }
                    }
                }

                stream.Seek(0, SeekOrigin.Begin);
                // Headers are inserted at offset 0 after the data is written. The field header
                // goes in first and the file flag is then inserted above it, giving the order:
                // flag, field names, data.
                if (fields != null)
                {
                    var fieldHeader = formatProvider.EncodeLine(fields);
                    ExportHeaderLine(stream, 0, fieldHeader);
                }

                ExportHeaderLine(stream, 0, HUXLEY_FILE_FLAG + Environment.NewLine);

                // The stream is rewound so the caller reads from the start.
                stream.Seek(0, SeekOrigin.Begin);

                if (!string.IsNullOrWhiteSpace(filename))
                {
                    // FileMode.Create overwrites an existing file, and the memory stream is still
                    // returned.
                    using (var fileStream = new FileStream(filename, FileMode.Create))
                    {
                        stream.WriteTo(fileStream);
                    }
                }
            }
            catch (Exception)
            {
                // The partly written stream is disposed before rethrowing, because the caller
                // never receives it.
                if (stream != null) stream.Dispose();
                throw;
            }

            return stream;
        }

        /// <summary>
        /// Inserts header bytes at the given position: it reads everything after that position,
        /// writes the header there and then writes the saved bytes back, so the content grows by
        /// the header's length. For example, stream "AB" with header "X" at 0 becomes "XAB". The
        /// position is left at the end, and Convert.ToInt32 throws if more than int.MaxValue bytes
        /// follow.
        /// </summary>
        protected virtual void ExportHeaderLine(MemoryStream stream, long position, string header)
        {
            int originLength = Convert.ToInt32(stream.Length - position);
            var buffer = new byte[originLength];

            stream.Seek(position, SeekOrigin.Begin);
            stream.Read(buffer, 0, originLength);

            var headerBytes = Encoding.UTF8.GetBytes(header);
            stream.Seek(position, SeekOrigin.Begin);
            stream.Write(headerBytes, 0, headerBytes.Length);
            stream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Runs after the entity's records are formatted but before they are written; the base
        /// version does nothing.
        /// </summary>
        protected virtual void OnBeforeEntityExported(MemoryStream stream, T entity)
        {
            
        }

        protected virtual void OnAfterEntityExported(MemoryStream stream, T entity, bool eof, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, IDataFormatProvider provider)
        {
        }

        public event ExportProgress ExportProgress;

        /// <summary>
        /// The default formatter produces one record per entity; the parameters are unused here.
        /// </summary>
        protected virtual IExportFormatter<T> GetFormatter(object[] parameters)
        {
            return new LineExportFormatter<T>(CompanyFile);
        }

        protected virtual void FormatProperties(IEnumerable<IRecord> records, IEnumerable<PropertyMapping> mappings, bool isHeader)
        {
            
        }

        /// <summary>
        /// Creates a new TService for each call and returns all of its items.
        /// </summary>
        protected virtual IEnumerable<T> GetAllItems()
        {
            var service = ((ICompanyFile) CompanyFile).Application.CreateService<TService>((ICompanyFile) CompanyFile);
            return service.GetAllItems();
        }

        /// <summary>
        /// The criteria are passed to the service without being interpreted here.
        /// </summary>
        protected virtual IEnumerable<T> GetItems(object[] criterias)
        {
            var service = ((ICompanyFile)CompanyFile).Application.CreateService<TService>((ICompanyFile)CompanyFile);
            return service.GetItems(criterias);
        }

        /// <summary>
        /// Formats with the company file's culture rather than the thread's culture.
        /// </summary>
        protected string GetShortDateString(DateTime dateTime)
            => LocalisationHelper.GetFormattedDateShort(dateTime, ((ICompanyFile)CompanyFile).Culture.CultureInfo);

        /// <summary>
        /// A null date exports as an empty field.
        /// </summary>
        protected string GetShortDateString(DateTime? dateTime)
        {
            if (dateTime == null) return string.Empty;

            return GetShortDateString(dateTime.Value);
        }

        protected string GetLongTimeString(DateTime dateTime)
            => LocalisationHelper.GetFormattedTimeLong(dateTime, ((ICompanyFile)CompanyFile).Culture.CultureInfo);

        protected string GetLongTimeString(DateTime? dateTime)
        {
            if (dateTime == null) return string.Empty;

            return GetLongTimeString(dateTime.Value);
        }

        private void VerifyPropertyMappings(IEnumerable<PropertyMapping> mappings)
        {
            // A null or empty mapping list throws ArgumentRequired. Any mapping whose Property is
            // not an exportable label throws InvalidArgument with that name.
            if (mappings == null || mappings.Count() == 0)
                throw new API.HuxleyApplicationException(ExceptionCodes.ArgumentRequired, "Invalid Property Mapping");

            var properties = GetProperties();
            using (IEnumerator<PropertyMapping> enumerator = mappings.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    PropertyMapping pm = enumerator.Current;
                    if (!properties.Any((IImportExportPropertyInfo p) => p.Label == pm.Property))
                        throw new API.HuxleyApplicationException(ExceptionCodes.InvalidArgument, "Invalid Property Mapping : " + pm.Property);
                }
            }
        }
    }
}
