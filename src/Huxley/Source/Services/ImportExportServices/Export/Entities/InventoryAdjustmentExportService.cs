/*
 * Exports inventory adjustment details through the shared ExportService base, reformats dates and
 * amounts, and marks where each adjustment's lines begin in the output stream. Lines are grouped
 * by EventRecordId. The before-entity hook records stream offsets when the id changes. The
 * after-entity hook then calls ExportHeaderLine for the group that has just closed, and at end of
 * file for the last group. The three fields are never reset, so they carry over between calls on
 * the same instance.
 */
using VALNEVIK.Huxley.ApplicationServices.BusinessServices;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export;
using VALNEVIK.Huxley.Presentation.API.Export;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.ValidationFramework;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export.Entities
{
    [RegisterProfiledType(typeof(IInventoryAdjustmentExportService))]
    [EndpointContract(typeof(IInventoryAdjustmentExportService))]
    public class InventoryAdjustmentExportService : ExportService<IInventoryAdjustmentDetail, IInventoryAdjustmentPresentationExportService>, IInventoryAdjustmentExportService
    {
        /// <summary>
        /// Stream offset where the group now being written began; it stays 0 until the first
        /// EventRecordId change.
        /// </summary>
        private long _currentRecHeaderPos;
        /// <summary>
        /// Start offset of the group before the current one; while it is 0, the text passed with
        /// that group's header is empty.
        /// </summary>
        private long _prevRecHeaderPos;
        /// <summary>
        /// EventRecordId text of the group in progress; it stays empty until the first entity sets
        /// it.
        /// </summary>
        private string _id = string.Empty;

        public InventoryAdjustmentExportService(ICompanyFile cf)
            : base(cf)
        {
        }

        protected override IExportFormatter<IInventoryAdjustmentDetail> GetFormatter(object[] parameters)
        {
            return new InventoryAdjustmentExportFormatter(CompanyFile);
        }

        /// <summary>
        /// Rewrites only the first record, in place, choosing each column by the mapping's
        /// ColumnNumber; properties not named below keep the formatter's text.
        /// </summary>
        protected override void FormatProperties(IEnumerable<IRecord> records, IEnumerable<PropertyMapping> mappings, bool isHeader)
        {
            IRecord record = records.FirstOrDefault();
            foreach (var mapping in mappings)
            {
                string fieldValue = record.Fields[mapping.ColumnNumber];

                switch (mapping.Property)
                {
                    case "DateOccurred":
                        if (string.IsNullOrEmpty(fieldValue))
                            continue;

                        // Blank dates are left blank by the continue above; other values are
                        // parsed under the current culture.
                        record.Fields[mapping.ColumnNumber] = GetShortDateString(DateTime.Parse(fieldValue));

                        break;
                    case "Amount":
                        if (string.IsNullOrEmpty(fieldValue))
                            record.Fields[mapping.ColumnNumber] = "$0.00";
                        else
                        {
                            // Any number style accepts a currency symbol, grouping and a sign in
                            // the input. The custom pattern adds a literal dollar sign and culture
                            // group separators, so 1234.5 becomes $1,234.50 under en-US.
                            record.Fields[mapping.ColumnNumber] = Decimal.Parse(fieldValue, NumberStyles.Any).ToString("$####,###,##0.00");
                            if (record.Fields[mapping.ColumnNumber] == string.Empty)
                                record.Fields[mapping.ColumnNumber] = "$0.00";
                        }
                        break;
                };
            }
        }

        protected override void OnBeforeEntityExported(MemoryStream stream, IInventoryAdjustmentDetail entity)
        {
            // The first entity seen sets the group id, so no boundary is recorded for it.
            if (String.IsNullOrEmpty(_id))
                _id = entity.EventRecordId.ToString();

            if (_id != entity.EventRecordId.ToString())
            {
                // A new EventRecordId closes the previous group: the old current start becomes the
                // previous start, and this call's stream position becomes the start of the new
                // group.
                _prevRecHeaderPos = _currentRecHeaderPos;
                _currentRecHeaderPos = stream.Position;

            }
        }
        protected override void OnAfterEntityExported(MemoryStream stream, IInventoryAdjustmentDetail entity, bool eof, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, IDataFormatProvider provider)
        {
            string sEOL = Environment.NewLine;
            // Example: groups start at 0, 120 and 300. At the change to the second group the
            // previous start is 0, so the first group's header goes at 0 with no newline. At the
            // change to the third group the previous start is 120, and a newline goes with it.
            if (_prevRecHeaderPos == 0)
                sEOL = string.Empty;

            string section = string.Format("{0}", sEOL);

            if (_id != entity.EventRecordId.ToString())
            {
                ExportHeaderLine(stream, _prevRecHeaderPos, section);
                // Moves the saved start of the new group on by the length of the text just passed
                // to ExportHeaderLine at the earlier offset.
                _currentRecHeaderPos += section.Length;
                _id = entity.EventRecordId.ToString();
            }

            // At end of file the open group gets its header at its own start, with a newline
            // unless that start is 0, as when the whole export is one adjustment.
            if (eof)
            {
                section = _currentRecHeaderPos == 0 ? string.Empty : Environment.NewLine;
                ExportHeaderLine(stream, _currentRecHeaderPos, section);
            }
        }
    }
}
