/*
 * Exports cash receipts as groups of detail lines sharing an EventRecordId, each group given a
 * header line whose Amount is the group's amount plus tax. OnBeforeEntityExported records where
 * each group starts in the stream and keeps running totals. OnAfterEntityExported passes the
 * finished previous group's header to ExportHeaderLine at that group's start, and at end of file
 * passes the last group's header at its start. FormatProperties formats detail lines and builds
 * header lines from the same record data. The private fields carry this state between calls, so
 * totals are right only when a record's lines arrive one after another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export;
using VALNEVIK.Huxley.Presentation.API.Export;
using VALNEVIK.Huxley.Extensions.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;

using System.Globalization;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export.Entities
{
    /// <summary>
    /// Exports data for Cash Receipts
    /// </summary>
    [RegisterProfiledType(typeof(ICashReceiptExportService), ProductCode.All, ComplianceRegion.All)]
    [EndpointContract(typeof(ICashReceiptExportService))]
    public class CashReceiptExportService : ExportService<ICashReceiptDetail, ICashReceiptPresentationExportService>, ICashReceiptExportService
    {
        /// <summary>
        /// Start of the current group's lines in the stream, shifted by each header length written
        /// before it; 0 while still in the first group.
        /// </summary>
        private long _currentRecHeaderPos = 0;
        /// <summary>
        /// Start of the previous group, where its pending header is written; while 0, headers get
        /// no leading newline.
        /// </summary>
        private long _prevRecHeaderPos = 0;
        private string _id = string.Empty;
        /// <summary>
        /// Running amount and tax sums for the current group, with null counted as 0.
        /// </summary>
        private decimal _currentRecTotal = 0;
        private decimal _currentTaxTotal = 0;
        private string _currentRecLine = string.Empty;
        /// <summary>
        /// AccountId saved from a detail line for use on the header line.
        /// </summary>
        private string _acctId = string.Empty;

        public CashReceiptExportService(ICompanyFile cf) : base(cf) { }

        protected override IExportFormatter<ICashReceiptDetail> GetFormatter(object[] parameters)
        {
            return new CashReceiptExportFormatter(CompanyFile);
        }

        // Special Formatting Output for Cash Receipt Record Line
        protected override void FormatProperties(IEnumerable<IRecord> records, IEnumerable<PropertyMapping> mappings, bool isHeader)
        {
            // Only the first record is formatted, and records must contain at least one.
            IRecord firstRow = records.FirstOrDefault();

            foreach (PropertyMapping pm in mappings)
            {
                string fld = firstRow.Fields[pm.ColumnNumber];

                if (isHeader == false)
                {
                    switch (pm.Property)
                    {
                        // The account moves from the detail line to the header: it is saved in
                        // _acctId and blanked here, then written back on the header path, which
                        // uses the account of the last detail line formatted.
                        case "AccountId":
                            _acctId = fld;
                            firstRow.Fields[pm.ColumnNumber] = string.Empty;
                            break;
                        case "CurrencyId":
                            if (!string.IsNullOrEmpty(fld))
                            {
                                firstRow.Fields[pm.ColumnNumber] = this.GetCurrencyById(fld);
                            }
                            break;
                        case "DateOccurred":
                            if (!string.IsNullOrEmpty(fld))
                            {
                                firstRow.Fields[pm.ColumnNumber] = this.GetShortDateString(DateTime.Parse(fld));
                            }
                            break;
                        case "Amount":
                        case "EffectiveTaxAmount":
                            if (string.IsNullOrEmpty(fld))
                            {
                                // Amounts carry a literal dollar sign: empty gives "$0.00", and
                                // "1234.5" gives "$1,234.50" where comma and dot are the
                                // separators.
                                firstRow.Fields[pm.ColumnNumber] = "$0.00";
                            }
                            else
                            {
                                firstRow.Fields[pm.ColumnNumber] = decimal.Parse(fld, NumberStyles.Any).ToString("$####,###,##0.00");
                                if (firstRow.Fields[pm.ColumnNumber] == string.Empty)
                                {
                                    firstRow.Fields[pm.ColumnNumber] = "$0.00";
                                }
                            }
                            break;
                        // Upper-casing follows the current culture's casing rules.
                        case "AccountName":
                            if (!string.IsNullOrEmpty(fld))
                            {
                                // cap it when exporting data if contains any mix case
                                firstRow.Fields[pm.ColumnNumber] = fld.ToUpper();
                            }
                            break;
                        case "CardNumber":
                            // to export card number without surrounding spaces
                            firstRow.Fields[pm.ColumnNumber] = fld.Trim();
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // Header path: restores the saved account, clears the tax code, tax amount,
                    // allocation account and job, sets Amount to the running total with tax, and
                    // blanks a non-empty Description.
                    switch (pm.Property)
                    {
                        case "AccountId":
                            firstRow.Fields[pm.ColumnNumber] = _acctId;
                            break;
                        case "TaxCodeId":
                        case "EffectiveTaxAmount":
                        case "AllocationAccountId":
                        case "JobId":
                            firstRow.Fields[pm.ColumnNumber] = string.Empty;
                            break;
                        case "DateOccurred":
                            if (!string.IsNullOrEmpty(fld))
                            {
                                firstRow.Fields[pm.ColumnNumber] = this.GetShortDateString(DateTime.Parse(fld));
                            }
                            break;
                        // For example, lines of 200.00 with 20.00 tax and 30.00 with 3.00 tax give
                        // "$253.00".
                        case "Amount":
                            decimal dtlrecamt = _currentRecTotal + _currentTaxTotal;
                            firstRow.Fields[pm.ColumnNumber] = dtlrecamt.ToString("$####,###,##0.00");
                            break;
                        case "Description":
                            if (!string.IsNullOrEmpty(fld))
                            {
                                firstRow.Fields[pm.ColumnNumber] = "";
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs before each entity is written. The first entity seeds _id. A different id starts a
        /// new group: the old start is saved as the previous start, the current stream position
        /// becomes the new start, and the totals restart from this entity. Otherwise the entity's
        /// amount and tax, null as 0, are added. _id stays on the old group for
        /// OnAfterEntityExported.
        /// </summary>
        protected override void OnBeforeEntityExported(MemoryStream stream, ICashReceiptDetail entity)
        {
            if (string.IsNullOrEmpty(_id))
            {
                _id = entity.EventRecordId.ToString();
            }

            if (_id != entity.EventRecordId.ToString())
            {
                _prevRecHeaderPos = _currentRecHeaderPos;

                _currentRecHeaderPos = stream.Position;

                _currentRecTotal = entity.Amount.HasValue ? entity.Amount.Value : 0;
                _currentTaxTotal = entity.EffectiveTaxAmount.HasValue ? entity.EffectiveTaxAmount.Value : 0;
            }
            else
            {
                _currentRecTotal += entity.Amount.HasValue ? entity.Amount.Value : 0;
                _currentTaxTotal += entity.EffectiveTaxAmount.HasValue ? entity.EffectiveTaxAmount.Value : 0;
            }
        }

        protected override void OnAfterEntityExported(MemoryStream stream, ICashReceiptDetail entity,
              bool eof, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings,
              IDataFormatProvider provider)
        {
            string recDelimiter = Environment.NewLine;
            if (_prevRecHeaderPos == 0) //last header is not yet exported, since nothing preceded
            {
                recDelimiter = string.Empty;
            }

            if (_currentRecHeaderPos == 0) //First record export - when the stream position is currently 0.
            {
                this.FormatProperties(data, mappings, true);
                foreach (IRecord record in data)
                {
                    _currentRecLine = provider.EncodeLine(record.Fields);
                }
            }
            string currentRecLine = string.Format("{0}{1}", recDelimiter, _currentRecLine);

            // The group change is seen here because _id still names the old group. Its header,
            // built at the end of the previous call from its last line, is written at its start.
            // The new group's start then moves on by the header's length in characters, e.g. from
            // 500 to 540 for a 40-character header.
            if (_id != entity.EventRecordId.ToString())
            {
                ExportHeaderLine(stream, _prevRecHeaderPos, currentRecLine);
                _currentRecHeaderPos += currentRecLine.Length;
                _id = entity.EventRecordId.ToString();
            }

            // At end of file, the last group's header is rebuilt from the current entity with the
            // running totals and written at the last group's start, with a leading newline unless
            // the export was a single group.
            if (eof)
            {
                if (_currentRecHeaderPos != 0)
                {
                    recDelimiter = Environment.NewLine;
                }

                this.FormatProperties(data, mappings, true);
                foreach (IRecord record in data)
                {
                    _currentRecLine = provider.EncodeLine(record.Fields);
                }

                string lastCurrentRecLine = string.Format("{0}{1}", recDelimiter, _currentRecLine);
                ExportHeaderLine(stream, _currentRecHeaderPos, lastCurrentRecLine);
            }

            // assign the field/mapped value
            this.FormatProperties(data, mappings, true);
            // then encode it to record line
            foreach (IRecord record in data) 
            {
                // Re-encoding after every entity leaves _currentRecLine holding the header for the
                // group so far, ready for the next call if a new group begins.
                _currentRecLine = provider.EncodeLine(record.Fields);
            }
        }
                
        /// <summary>
        /// Returns the Code of the currency with this numeric id from a newly created currency
        /// service. Empty input or no match gives an empty string, and a non-numeric id makes
        /// Convert.ToInt32 throw.
        /// </summary>
        private string GetCurrencyById(string currencyId)
        {
            if (!string.IsNullOrEmpty(currencyId))
            {
                var svc = this.CompanyFile.Application.CreateService<ICurrencyService>(CompanyFile);
                var itm = svc.GetItemById(Convert.ToInt32(currencyId));
                if (itm != null) return itm.Code;
            }
            return string.Empty;
        }
    }
}
