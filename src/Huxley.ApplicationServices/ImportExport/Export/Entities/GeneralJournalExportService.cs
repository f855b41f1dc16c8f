/*
 * Exports general journal detail lines as text, rewriting some field values and writing one header
 * line per journal. FormatProperties turns currency ids into codes, dates into short date text and
 * amounts into dollar text in the first record it is given. The two export hooks share _id and two
 * stream offsets. When an entity's Id differs from _id, the before hook records the stream
 * position as a new journal start, and the after hook writes the header for the journal that began
 * at the previous offset. At end of file the last journal's header is written at its own offset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.Export;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Core;
using System.Globalization;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export.Entities
{
    class GeneralJournalExportFormatter : LineExportFormatter<IGeneralJournalDetail>
    {
        public GeneralJournalExportFormatter(ISAPICompanyFile companyFile)
            : base(companyFile)
        {
        }
    }

    [RegisterProfiledType(typeof(IGeneralJournalExportService))]
    [EndpointContract(typeof(IGeneralJournalExportService))]
    public class GeneralJournalExportService : ExportService<IGeneralJournalDetail, IGeneralJournalPresentationExportService>, IGeneralJournalExportService
    {
        private long _currentRecHeaderPos;
        /// <summary>
        /// Offset at which the journal before the current one began; 0 means that journal was the
        /// first, and the after hook then passes an empty newline.
        /// </summary>
        private long _prevRecHeaderPos;
        private string _id = string.Empty;

        public GeneralJournalExportService(ICompanyFile cf)
            : base(cf)
        {
        }

        protected override IExportFormatter<IGeneralJournalDetail> GetFormatter(object[] parameters)
        {
            return new GeneralJournalExportFormatter(CompanyFile);
        }

        protected override void FormatProperties(IEnumerable<IRecord> records, IEnumerable<PropertyMapping> mappings, bool isHeader)
        {
            // Only the first record is rewritten, in place, and the loop needs at least one record
            // to be present.
            var record = records.FirstOrDefault();
            foreach (var m in mappings)
            {
                var val = record.Fields[m.ColumnNumber];

                switch (m.Property)
                {
                    case "CurrencyId":
                        if (string.IsNullOrEmpty(val)) continue;
                        record.Fields[m.ColumnNumber] = GetCurrencyById(val);
                        break;
                    case "DateOccurred":
                        if (string.IsNullOrEmpty(val)) continue;
                        record.Fields[m.ColumnNumber] = GetShortDateString(DateTime.Parse(val));
                        break;

                    case "Amount":
                    case "AmountForeign":
                    case "EffectiveTaxAmount":
                    case "EffectiveTaxAmountForeign":
                        if (string.IsNullOrEmpty(val))
                        {
                            record.Fields[m.ColumnNumber] = "$0.00";
                        }
                        else
                        {
                            // NumberStyles.Any accepts separators and a currency sign under the
                            // current culture; the 0 placeholders give 1234.5 as $1,234.50 and 0
                            // as $0.00.
                            record.Fields[m.ColumnNumber] = decimal.Parse(val, NumberStyles.Any).ToString("$####,###,##0.00");
                            if (record.Fields[m.ColumnNumber] == String.Empty)
                            {
                                record.Fields[m.ColumnNumber] = "$0.00";
                            }
                        }
                        break;
                }
            }
        }

        protected override void OnBeforeEntityExported(System.IO.MemoryStream stream, IGeneralJournalDetail entity)
        {
            if (string.IsNullOrEmpty(_id))
            {
                _id = entity.Id.ToString();
            }

            // _id still holds the old Id here and changes only in OnAfterEntityExported, so both
            // hooks see the change for the same entity.
            if (_id != entity.Id.ToString())
            {
                _prevRecHeaderPos = _currentRecHeaderPos;
                _currentRecHeaderPos = stream.Position;
            }
        }

        protected override void OnAfterEntityExported(System.IO.MemoryStream stream, IGeneralJournalDetail entity, bool eof, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, IDataFormatProvider provider)
        {
            string newLine = Environment.NewLine;

            // Trace with journals A, B and C starting at offsets 0, 120 and 300: when B starts,
            // prev is 0, and A's header goes at 0 with no newline; when C starts, prev is 120, and
            // B's header goes at 120 with Environment.NewLine.
            if (_prevRecHeaderPos == 0)
            {
                newLine = string.Empty;
            }

            string finalNewLine = string.Format("{0}", newLine);
            if (_id != entity.Id.ToString())
            {
                ExportHeaderLine(stream, _prevRecHeaderPos, finalNewLine);
                // Moves the current offset on by the newline's length to keep it in step with the
                // text handed over at the earlier offset; in the trace 300 becomes 302.
                _currentRecHeaderPos += finalNewLine.Length;

                _id = entity.Id.ToString();
            }

            if (eof)
            {
                // The newline is dropped only when both offsets are 0, as with a single journal.
                if (_currentRecHeaderPos != 0)
                {
                    newLine = Environment.NewLine;
                }

                finalNewLine = string.Format("{0}", newLine);
                ExportHeaderLine(stream, _currentRecHeaderPos, finalNewLine);
            }
        }

        private string GetCurrencyById(string currencyId)
        {
            if (!string.IsNullOrEmpty(currencyId))
            {
                // Convert.ToInt32 throws on non-numeric text, and a currency service is created on
                // each call.
                var c = CompanyFile.Application.CreateService<ICurrencyService>(CompanyFile).GetItemById(Convert.ToInt32(currencyId));
                if (c != null)
                    return c.Code;
            }
            return string.Empty;
        }
    }
}
