/*
 * Exports purchase detail lines as text, rewriting selected fields in the first record it is given
 * and writing one header line per purchase group. FormatProperties maps currency ids to codes and
 * splits a multi-line address into separate address columns. It also turns delivery codes into
 * letters and formats dates, dollar amounts and discount percentages. A group is keyed by
 * EventRecordId together with PurchaseStatus, so the same record with a changed status starts a
 * new group. OnBeforeEntityExported records where each group starts in the stream, and
 * OnAfterEntityExported writes the finished group's header at that offset, with a final header at
 * end of file.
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
    [RegisterProfiledType(typeof(IPurchaseExportService))]
    [EndpointContract(typeof(IPurchaseExportService))]
    public class PurchaseExportService : ExportService<IPurchaseDetail, IPurchasePresentationExportService>, IPurchaseExportService
    {
        /// <summary>
        /// Stream offset at which the group now being written began; stays 0 until the key first
        /// changes.
        /// </summary>
        private long _currentRecHeaderPos;
        private long _prevRecHeaderPos;
        private string _id = string.Empty;
        /// <summary>
        /// Status of the current group; it is compared along with _id, so a status change alone
        /// also starts a new header.
        /// </summary>
        private string _type = string.Empty;

        public PurchaseExportService(ICompanyFile cf)
            : base(cf)
        { 
        }

        protected override IExportFormatter<IPurchaseDetail> GetFormatter(object[] parameters)
        {
            return new PurchaseExportFormatter(CompanyFile);
        }

        protected override void FormatProperties(IEnumerable<IRecord> records, IEnumerable<PropertyMapping> mappings, bool isHeader)
        {
            // Only the first record is rewritten, in place; a field skipped with continue keeps
            // its original text.
            var record = records.FirstOrDefault();
            // Address text is split on CRLF with empty entries removed, so blank lines do not use
            // up an address column.
            string[] delimiters = new string[] { "\r\n" };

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
                        // and Address4. Text made only of CRLFs is kept unchanged in Address1.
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
                        // Codes 0 to 3 become single letters; any other value is left as it is.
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
                        // DateTime.Parse reads the text under the current culture before it is
                        // reduced to a short date.
                        record.Fields[m.ColumnNumber] = GetShortDateString(DateTime.Parse(val));
                        break;

                    case "UnitAmount":
                        if (string.IsNullOrEmpty(val))
                        {
                            record.Fields[m.ColumnNumber] = "$0.00";
                            continue;
                        }

                        // Up to six decimals with no padding, so 12.5 becomes $12.5. Zero formats
                        // to a bare $ with these # placeholders, which the next check turns into
                        // $0.00.
                        record.Fields[m.ColumnNumber] = decimal.Parse(val, NumberStyles.Any).ToString("$####,###,###.######");
                        if (record.Fields[m.ColumnNumber] == String.Empty || record.Fields[m.ColumnNumber] == "$")
                        {
                            record.Fields[m.ColumnNumber] = "$0.00";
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
                        // Same rule with at most two decimals: 1234.5 gives $1,234.5, 1234.567
                        // gives $1,234.57, and 0 gives $ before being replaced with $0.00.
                        record.Fields[m.ColumnNumber] = decimal.Parse(val, NumberStyles.Any).ToString("$####,###,###.##");
                        if (record.Fields[m.ColumnNumber] == String.Empty || record.Fields[m.ColumnNumber] == "$")
                        {
                            record.Fields[m.ColumnNumber] = "$0.00";
                        }
                        break;
                    case "PercentDiscount":
                        if (string.IsNullOrEmpty(val))
                        {
                            record.Fields[m.ColumnNumber] = "0%";
                        }
                        else
                        {
                            // There are no 0 placeholders, so 0 formats to an empty string and is
                            // written as 0%, while 12.5 becomes 12.5%.
                            record.Fields[m.ColumnNumber] = decimal.Parse(val, NumberStyles.Any).ToString("###.##");
                            if (record.Fields[m.ColumnNumber] == String.Empty)
                            {
                                record.Fields[m.ColumnNumber] = "0%";
                            }
                            else
                            {
                                record.Fields[m.ColumnNumber] = record.Fields[m.ColumnNumber] + "%";
                            }
                        }

                        break;
                }
            }
        }

        protected override void OnBeforeEntityExported(System.IO.MemoryStream stream, IPurchaseDetail entity)
        {
            if (string.IsNullOrEmpty(_id))
            {
                _id = entity.EventRecordId.ToString();
            }

            if (string.IsNullOrEmpty(_type))
            {
                _type = entity.PurchaseStatus;
            }

            // With entities keyed (7, S1) then (7, S2), the status change alone makes this true,
            // so the stream position is captured as a new group start and the old start moves to
            // _prevRecHeaderPos.
            if (_id != entity.EventRecordId.ToString() || (_id == entity.EventRecordId.ToString() && _type != entity.PurchaseStatus))
            {
                _prevRecHeaderPos = _currentRecHeaderPos;
                _currentRecHeaderPos = stream.Position;
            }
        }

        protected override void OnAfterEntityExported(System.IO.MemoryStream stream, IPurchaseDetail entity, bool eof, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, IDataFormatProvider provider)
        {
            string newLine = Environment.NewLine;

            // While the previous group started at offset 0, meaning the header being written is
            // the first group's, no newline is passed.
            if (_prevRecHeaderPos == 0)
            {
                newLine = string.Empty;
            }

            string finalNewLine = string.Format("{0}", newLine);
            if (_id != entity.EventRecordId.ToString() || (_id == entity.EventRecordId.ToString() && _type != entity.PurchaseStatus))
            {
                ExportHeaderLine(stream, _prevRecHeaderPos, finalNewLine);
                // Keeps the current group's offset in step with the newline handed to
                // ExportHeaderLine at the earlier offset.
                _currentRecHeaderPos += finalNewLine.Length;

                _id = entity.EventRecordId.ToString();
                // _id and _type are updated only here, after the header call, so both hooks
                // compare against the group that just ended.
                _type = entity.PurchaseStatus;
            }

            if (eof)
            {
               
                // With a single group both offsets are 0, and the last header goes at 0 with no
                // newline; in every other case a newline is passed.
                if (_currentRecHeaderPos != 0 &&_prevRecHeaderPos == 0)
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
                // Convert.ToInt32 throws on non-numeric text; a currency service is created per
                // call, and an unknown id gives an empty string.
                var c = CompanyFile.Application.CreateService<ICurrencyService>(CompanyFile).GetItemById(Convert.ToInt32(currencyId));
                if (c != null)
                    return c.Code;
            }
            return string.Empty;
        }
    }
}
