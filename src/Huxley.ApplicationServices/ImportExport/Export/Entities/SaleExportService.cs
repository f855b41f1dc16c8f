/*
 * Exports sale detail lines as text, rewriting selected fields in the first record it is given and
 * writing one header line per sale. FormatProperties maps currency ids to codes, splits a
 * multi-line address into four columns and turns delivery codes into letters. It also formats
 * dates, dollar amounts and discount percentages and upper-cases account names. Sales are grouped
 * by EventRecordId alone. OnBeforeEntityExported records the stream position where each new sale
 * starts, and OnAfterEntityExported writes the finished sale's header at its recorded offset, then
 * the last sale's header at end of file.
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
    class SaleExportFormatter : LineExportFormatter<ISaleDetail>
    {
        public SaleExportFormatter(ISAPICompanyFile companyFile)
            : base(companyFile)
        { }
    }

    [RegisterProfiledType(typeof(ISaleExportService))]
    [EndpointContract(typeof(ISaleExportService))]
    public class SaleExportService : ExportService<ISaleDetail, ISalePresentationExportService>, ISaleExportService
    {
        /// <summary>
        /// Stream offset at which the sale now being written began; 0 until the first change of
        /// EventRecordId.
        /// </summary>
        private long _currentRecHeaderPos;
        /// <summary>
        /// Offset of the sale before the current one; 0 marks the first sale, whose header is
        /// written without a leading newline.
        /// </summary>
        private long _prevRecHeaderPos;
        /// <summary>
        /// EventRecordId of the sale being written, as text; empty until the first entity, which is
        /// adopted without counting as a change.
        /// </summary>
        private string _id = string.Empty;

        public SaleExportService(ICompanyFile cf)
            : base(cf)
        {
        }

        protected override IExportFormatter<ISaleDetail> GetFormatter(object[] parameters)
        {
            return new SaleExportFormatter(CompanyFile);
        }

        protected override void FormatProperties(IEnumerable<IRecord> records, IEnumerable<PropertyMapping> mappings, bool isHeader)
        {
            // Only the first record is rewritten, in place, and at least one record must be
            // present.
            var record = records.FirstOrDefault();
            // Address text is split on CRLF with empty entries dropped, so blank lines do not
            // shift the columns.
            string[] delimiters = new string[]{"\r\n"};

            foreach (var m in mappings)
            {
                var val = record.Fields[m.ColumnNumber];

                switch (m.Property)
                {
                    case "CurrencyId":
                        if (string.IsNullOrEmpty(val)) continue;
                        record.Fields[m.ColumnNumber] = GetCurrencyById(val);
                        break;
                    case "Address1":
                        if (string.IsNullOrEmpty(val)) continue;
                        // AddressN takes the Nth non-empty line: "1 Main St\r\n\r\nSpringfield"
                        // gives Address1 "1 Main St", Address2 "Springfield" and empty Address3
                        // and Address4.
                        if (val.Split(delimiters, StringSplitOptions.RemoveEmptyEntries).Count() >= 1)
                            record.Fields[m.ColumnNumber] = val.Split(delimiters, StringSplitOptions.RemoveEmptyEntries).ElementAtOrDefault(0);
                        else
                            record.Fields[m.ColumnNumber] = val;
                        break;
                    case "Address2":
                        if (string.IsNullOrEmpty(val)) continue;
                        if (val.Split(delimiters, StringSplitOptions.RemoveEmptyEntries).Count() >= 2)
                            record.Fields[m.ColumnNumber] = val.Split(delimiters, StringSplitOptions.RemoveEmptyEntries).ElementAtOrDefault(1);
                        else
                            record.Fields[m.ColumnNumber] = string.Empty;
                        break;
                    case "Address3":
                        if (string.IsNullOrEmpty(val)) continue;
                        if (val.Split(delimiters, StringSplitOptions.RemoveEmptyEntries).Count() >= 3)
                            record.Fields[m.ColumnNumber] = val.Split(delimiters, StringSplitOptions.RemoveEmptyEntries).ElementAtOrDefault(2);
                        else
                            record.Fields[m.ColumnNumber] = string.Empty;
                        break;
                    case "Address4":
                        if (string.IsNullOrEmpty(val)) continue;
                        if (val.Split(delimiters, StringSplitOptions.RemoveEmptyEntries).Count() >= 4)
                            record.Fields[m.ColumnNumber] = val.Split(delimiters, StringSplitOptions.RemoveEmptyEntries).ElementAtOrDefault(3);
                        else
                            record.Fields[m.ColumnNumber] = string.Empty;
                        break;
                    case "DeliveryIntention":
                        if (string.IsNullOrEmpty(val)) continue;
                        // Codes 0 to 3 become single letters; any other value stays unchanged.
                        switch (val)
                        {
                            case "0":
                                record.Fields[m.ColumnNumber] = "A";
                                break;
                            case "1":
                                record.Fields[m.ColumnNumber] = "P";
                                break;
                            case "2":
                                record.Fields[m.ColumnNumber] = "E";
                                break;
                            case "3":
                                record.Fields[m.ColumnNumber] = "B";
                                break;
                        }
                        break;
                    case "DetailDate":
                    case "DateOccurred":
                    case "PromisedDate":
                        if (string.IsNullOrEmpty(val)) continue;
                        // DateTime.Parse uses the current culture before the value is reduced to a
                        // short date.
                        record.Fields[m.ColumnNumber] = GetShortDateString(DateTime.Parse(val));
                        break;

                    case "UnitAmount":
                        if (string.IsNullOrEmpty(val))
                        {
                            record.Fields[m.ColumnNumber] = "$0.0000";
                            continue;
                        }

                        // Four fixed decimals: 12.5 gives $12.5000 and 1234 gives $1,234.0000,
                        // while blank input is written as $0.0000.
                        record.Fields[m.ColumnNumber] = decimal.Parse(val, NumberStyles.Any).ToString("$####,###,###.0000");
                        if (record.Fields[m.ColumnNumber] == String.Empty || record.Fields[m.ColumnNumber] == "$")
                        {
                            record.Fields[m.ColumnNumber] = "$0.0000";
                        }
                        break;

                    case "PaidToDate":
                    case "Amount":
                    case "EffectiveTaxAmount":
                    case "FreightAmount":
                    case "FreightTaxAmount":

                        if (string.IsNullOrEmpty(val))
                        {
                            record.Fields[m.ColumnNumber] = "$0.00";
                            continue;
                        }
                        
                        // Two fixed decimals: 1234.5 gives $1,234.50, and blank input is written
                        // as $0.00.
                        record.Fields[m.ColumnNumber] = decimal.Parse(val, NumberStyles.Any).ToString("$####,###,###.00");
                        if (record.Fields[m.ColumnNumber] == String.Empty || record.Fields[m.ColumnNumber] == "$")
                        {
                            record.Fields[m.ColumnNumber] = "$0.00";
                        }
                        break;
                    case "PercentDiscount":
                        if (string.IsNullOrEmpty(val))
                        {
                            record.Fields[m.ColumnNumber] = "0%";
                            continue;
                        }

                        // The 0 placeholder makes zero format as 0, so 0 gives 0% and 12.5 gives
                        // 12.5%.
                        record.Fields[m.ColumnNumber] = decimal.Parse(val, NumberStyles.Any).ToString("##0.##");
                        if (record.Fields[m.ColumnNumber] == String.Empty)
                        {
                            record.Fields[m.ColumnNumber] = "0%";
                        }
                        else
                        {
                            record.Fields[m.ColumnNumber] = record.Fields[m.ColumnNumber] + "%";
                        }
                        break;

                    // Export in upper case when there is a value.
                    case "AccountName":
                        if (!string.IsNullOrEmpty(val))
                        {
                            record.Fields[m.ColumnNumber] = val.ToUpper();
                        }
                        break;
                }
            }
        }

        protected override void OnBeforeEntityExported(System.IO.MemoryStream stream, ISaleDetail entity)
        {
            if (string.IsNullOrEmpty(_id))
            {
                _id = entity.EventRecordId.ToString();
            }

            // _id still holds the old value here and changes only in OnAfterEntityExported, so
            // both hooks detect the same new sale.
            if (_id != entity.EventRecordId.ToString())
            {
                _prevRecHeaderPos = _currentRecHeaderPos;
                _currentRecHeaderPos = stream.Position;
            }
        }

        protected override void OnAfterEntityExported(System.IO.MemoryStream stream, ISaleDetail entity, bool eof, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, IDataFormatProvider provider)
        {
            string newLine = Environment.NewLine;

            // Trace with sales A, B and C starting at offsets 0, 120 and 300: when B starts, A's
            // header goes at 0 with no newline; when C starts, B's header goes at 120 with
            // Environment.NewLine.
            if (_prevRecHeaderPos == 0)
            {
                newLine = string.Empty;
            }

            string finalNewLine = string.Format("{0}", newLine);
            if (_id != entity.EventRecordId.ToString())
            {
                ExportHeaderLine(stream, _prevRecHeaderPos, finalNewLine);
                // Shifts the current offset by the newline's length to match the text handed over
                // at the earlier offset; in the trace 300 becomes 302.
                _currentRecHeaderPos += finalNewLine.Length;

                _id = entity.EventRecordId.ToString();
            }

            if (eof)
            {
               
                // With a single sale both offsets are 0, and the last header goes at 0 without a
                // newline; otherwise a newline is passed.
                if (_currentRecHeaderPos != 0 && _prevRecHeaderPos == 0)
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
                // Convert.ToInt32 throws on non-numeric text; a currency service is created on
                // each call, and an unknown id yields an empty string.
                var c = CompanyFile.Application.CreateService<ICurrencyService>(CompanyFile).GetItemById(Convert.ToInt32(currencyId));
                if (c != null)
                    return c.Code;
            }
            return string.Empty;

        }
    }
}
