/*
 * Exports transaction journal details through the shared ExportService base. It turns currency ids
 * into currency codes, reformats dates and amounts, and marks where each journal entry begins in
 * the output stream. Entries are grouped by EventRecordId. The before hook records stream offsets
 * when the id changes. The after hook calls ExportHeaderLine for the entry that has just closed
 * and, at end of file, for the last one. The three state fields are never reset, so they carry
 * over across calls on the same instance.
 */
using VALNEVIK.Huxley.ApplicationServices.BusinessServices;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.ImportExport;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export;
using VALNEVIK.Huxley.Presentation.API.Export;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.ValidationFramework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export.Entities
{
    internal class TransactionJournalExportFormatter : LineExportFormatter<ITransactionJournalDetail>
    {
        public TransactionJournalExportFormatter(ISAPICompanyFile companyFile)
            : base(companyFile)
        {
        }
    }

    [RegisterProfiledType(typeof(ITransactionJournalExportService))]
    [EndpointContract(typeof(ITransactionJournalExportService))]
    public class TransactionJournalExportService : ExportService<ITransactionJournalDetail, ITransactionJournalPresentationExportService>, ITransactionJournalExportService
    {
        /// <summary>
        /// Stream offset where the entry now being written began; it stays 0 until the first
        /// EventRecordId change.
        /// </summary>
        private long _currentRecHeaderPos;
        /// <summary>
        /// Offset of the entry before the current one; while it is 0, the header text passed with
        /// that entry is empty.
        /// </summary>
        private long _prevRecHeaderPos;
        /// <summary>
        /// EventRecordId text of the entry in progress; it stays empty until the first entity sets
        /// it.
        /// </summary>
        private string _id = string.Empty;

        public TransactionJournalExportService(ICompanyFile cf)
            : base(cf)
        {
        }

        protected override IExportFormatter<ITransactionJournalDetail> GetFormatter(object[] parameters)
        {
            return new TransactionJournalExportFormatter(CompanyFile);
        }

        /// <summary>
        /// Rewrites only the first record, in place, choosing each column by the mapping's
        /// ColumnNumber; other properties pass through unchanged.
        /// </summary>
        protected override void FormatProperties(IEnumerable<IRecord> records, IEnumerable<PropertyMapping> mappings, bool isHeader)
        {
            IRecord record = records.FirstOrDefault();

            foreach (var mapping in mappings)
                {
                string fieldValue = record.Fields[mapping.ColumnNumber];

                switch (mapping.Property)
                {
                    case "CurrencyId":
                        if (string.IsNullOrEmpty(fieldValue))
                            continue;

                        // Each mapped currency column costs one service lookup. An id with no
                        // matching currency gives an empty field.
                        record.Fields[mapping.ColumnNumber] = GetCurrencyById(fieldValue);
                        break;

                    case "DateOccurred":
                        if (string.IsNullOrEmpty(fieldValue))
                            continue;

                        // Blank dates are skipped by the continue above; other values are parsed
                        // under the current culture.
                        record.Fields[mapping.ColumnNumber] = GetShortDateString(DateTime.Parse(fieldValue));
                        break;
                    case "Amount":
                        if (string.IsNullOrEmpty(fieldValue))
                            record.Fields[mapping.ColumnNumber] = "$0.00";
                        else
                        {
                            // Any number style accepts symbols, grouping and a sign in the input.
                            // The pattern adds a literal dollar sign and two decimals, so -1234.5
                            // becomes -$1,234.50 under en-US.
                            record.Fields[mapping.ColumnNumber] = Decimal.Parse(fieldValue, NumberStyles.Any).ToString("$####,###,##0.00");
                            if (record.Fields[mapping.ColumnNumber] == string.Empty)
                                record.Fields[mapping.ColumnNumber] = "$0.00";
                        }
                        break;
                };
            }
        }

        protected override void OnBeforeEntityExported(MemoryStream stream, ITransactionJournalDetail entity)
        {
            if (String.IsNullOrEmpty(_id))
                _id = entity.EventRecordId.ToString();

            // When the id changes, the old current offset becomes the previous one, and this
            // call's stream position becomes the start of the new entry.
            if (_id != entity.EventRecordId.ToString())
            {
                _prevRecHeaderPos = _currentRecHeaderPos;
                _currentRecHeaderPos = stream.Position;

            }
        }

        protected override void OnAfterEntityExported(MemoryStream stream, ITransactionJournalDetail entity, bool eof, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, IDataFormatProvider provider)
        {
            string sEOL = Environment.NewLine;
            // Example: entries start at 0, 200 and 350. The change to the second entry passes
            // offset 0 and an empty string to ExportHeaderLine. The change to the third passes 200
            // with a newline, and 350 is then moved on by the newline's length.
            if (_prevRecHeaderPos == 0)
                sEOL = string.Empty;

            string section = string.Format("{0}", sEOL);

            if (_id != entity.EventRecordId.ToString())
            {
                ExportHeaderLine(stream, _prevRecHeaderPos, section);
                _currentRecHeaderPos += section.Length;
                _id = entity.EventRecordId.ToString();
            }

            if (eof)
            {
                // sEOL is empty at this point only when _prevRecHeaderPos is 0. A nonzero current
                // offset forces a newline, so a single-entry export gets its header at 0 with no
                // newline.
                if (_currentRecHeaderPos != 0)
                    sEOL = Environment.NewLine;

                section = string.Format("{0}", sEOL);
                ExportHeaderLine(stream, _currentRecHeaderPos, section);
            }
        }

        /// <summary>
        /// Returns the code of the currency with the given id, or an empty string for a blank id or
        /// no match. Convert.ToInt32 throws on text that is not an integer.
        /// </summary>
        private string GetCurrencyById(string currencyId)
        {
            if (!string.IsNullOrEmpty(currencyId))
            {
                var currencyService = CompanyFile.Application.CreateService<ICurrencyService>(CompanyFile);
                var currency = currencyService.GetItemById(Convert.ToInt32(currencyId));
                if (currency != null)
                    return currency.Code;
            }
            return string.Empty;
        }
    }
}
