/*
 * Reads a tab- or comma-delimited import file from a seekable stream, one line at a time, and
 * turns each line into a record of decoded fields plus the trimmed raw text. The constructor first
 * works out the file version from an optional leading flag line, then reads the header record. If
 * the first line is a data record, it rewinds so that the header line is returned again as data.
 * GetNextRecords then hands back either one record per call or a block of records separated by
 * blank lines. Once disposed, every public member throws ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using Severity = VALNEVIK.Huxley.API.Core.Validation.Severity;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import
{
    public sealed class ImportData : IImportData, IImportExportContext, IDisposable
    {
        /// <summary>
        /// A first line starting with this text marks the file as AtLeast12_1; any other first line
        /// is treated as data.
        /// </summary>
        private const string HuxleyFileFlag = "{}";

        private readonly StreamReader _reader;
        /// <summary>
        /// Read once in the constructor from the first line after any version flag line, and
        /// returned unchanged by GetHeader.
        /// </summary>
        private readonly IRecord _header;

        /// <summary>
        /// The first line of the file.
        /// </summary>
        public ImportExportFirstLine FirstLine { get; private set; }

        public IDataFormatProvider FormatProvider { get; private set; }

        /// <summary>
        /// The import file version.
        /// </summary>
        public ImportFileVersion FileVersion { get; private set; }

        /// <summary>
        /// The record format.
        /// </summary>
        public ImportExportRecordFormat RecordFormat { get; private set; }

        /// <summary>
        /// The current line number.
        /// </summary>
        public int CurrentLine { get; private set; }

        /// <summary>
        /// Only Tab and CSV have providers; any other format value throws with valInvalidParameter.
        /// </summary>
        private static IDataFormatProvider GetFormatProvider(ImportExportFormat format)
        {
            if (format == ImportExportFormat.Tab)
            {
                return new TABFormatProvider();
            }
            else if (format == ImportExportFormat.CSV)
            {
                return new CSVFormatProvider();
            }
            else
            {
                throw new HuxleyApplicationException(
                    ExceptionCodes.valInvalidParameter,
                    "GetFormatProvider: Invalid Format {0}",
                    format);
            }
        }

        /// <summary>
        /// The order of steps matters here: rewind, read the version, then read the header. With
        /// DataRecord, the version line is skipped again so the next read returns the header line
        /// as data. On any failure the reader is disposed, which also disposes the stream, and the
        /// exception is rethrown.
        /// </summary>
        public ImportData(Stream stream, ImportExportFormat format, ImportExportFirstLine firstLine, ImportExportRecordFormat recordFormat)
        {
            try
            {
                Disposed = false;
                _reader = new StreamReader(stream);
                FormatProvider = GetFormatProvider(format);
                FirstLine =firstLine;
                RecordFormat = recordFormat;
                CurrentLine = 0;

                ResetReader();
                FileVersion = ReadFileFormatVersion();

                _header = GetNextRecord();

                if (FirstLine == ImportExportFirstLine.DataRecord)
                {
                    ResetReader();
                    ReadFileFormatVersion();
                }
            }
            catch
            {
                Cleanup();
                throw;
            }
        }

        /// <summary>
        /// The stream must be seekable. Buffered characters are discarded first, or reads after the
        /// seek would return stale text. The line counter restarts at zero.
        /// </summary>
        private void ResetReader()
        {
            _reader.DiscardBufferedData();
            _reader.BaseStream.Seek(0, SeekOrigin.Begin);
            _reader.BaseStream.Position = 0;

            CurrentLine = 0;
        }

        public bool EndOfData
        {
            get
            {
                ThrowIfDisposed();
                return _reader.EndOfStream;
            }
        }

        public IRecord GetHeader()
        {
            ThrowIfDisposed();
            return _header;
        }

        /// <summary>
        /// Returns null at end of data. CurrentLine counts every line consumed, including the
        /// version line, so it can be used to report positions.
        /// </summary>
        private IRecord GetNextRecord()
        {
            ThrowIfDisposed();
            if (EndOfData)
            {
                return null;
            }

            var line = _reader.ReadLine();
            CurrentLine++;
            line = line?.TrimEnd(' ', '\t'); // remove any extraneous trailing whitespace outside of string fields

            return new Record(FormatProvider.DecodeLine(line), line);
        }

        public IEnumerable<IRecord> GetNextRecords()
        {
            ThrowIfDisposed();

            var records = new List<IRecord>();
            while (!EndOfData)
            {
                var record = GetNextRecord();
                switch (RecordFormat)
                {
                    case ImportExportRecordFormat.SingleRecord:
                    case ImportExportRecordFormat.Name:
                        // records of a kind named by their first field (the Retail Manager file's) come one at a time: their reader groups them
                        return new[]
                               {
                                   record
                               };
                    case ImportExportRecordFormat.MultipleRecordBlock:
                        // A line whose fields are all blank or whitespace closes a block. Leading
                        // or repeated blank lines are skipped, because this break only leaves the
                        // switch. For example, lines A, B, blank, C give [A, B] on the first call
                        // and [C] on the next.
                        if (record.Fields.All(string.IsNullOrWhiteSpace))
                        {
                            if (records.Any())
                            {
                                return records;
                            }
                            break;
                        }
                        records.Add(record);
                        break;
                }
            }

            // Reached at end of data, so it returns the last block, or an empty list if none
            // remained.
            return records;
        }

        #region IDisposable Pattern
        private bool Disposed { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Close()
        {
            Dispose();
        }

        void Cleanup()
        {
            if (_reader != null)
            {
                _reader.Dispose();
            }
        }

        /// <summary>
        /// Disposed is set even on the finalizer path, which leaves the reader alone.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    Cleanup();
                }
            }
            Disposed = true;
        }

        ~ImportData()
        {
            Dispose(false);
        }
        private void ThrowIfDisposed()
        {
            if (Disposed)
            {
                throw new ObjectDisposedException(GetType().ToString(), "Object already disposed");
            }
        }
        #endregion

        /// <summary>
        /// On an empty stream, or a first line without the flag, it returns LessThan12_1. In the
        /// no-flag case it rewinds, so that first line is read again as the header.
        /// </summary>
        private ImportFileVersion ReadFileFormatVersion()
        {
            if ((_reader == null) || (_reader.EndOfStream))
            {
                return ImportFileVersion.LessThan12_1;
            }

            var line = _reader.ReadLine();
            CurrentLine++;
            if (line?.StartsWith(HuxleyFileFlag) == true)
            {
                return ImportFileVersion.AtLeast12_1;
            }

            ResetReader();
            return ImportFileVersion.LessThan12_1;
        }
    }
}
