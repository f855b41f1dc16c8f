/*
 * Exports contact log records, converting elapsed time and dates in FormatProperties. Elapsed
 * time, read as a whole number of minutes, is rewritten as hours and minutes in every non-empty
 * record. The contact and next-contact dates are reformatted only in the first record, through the
 * inherited short-date helper. The service creates a ContactLogExportFormatter for the records and
 * keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
using VALNEVIK.Huxley.Cache;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export.Entities
{
    /// <summary>
    /// Exports data for Contact Log
    /// </summary>
    [RegisterProfiledType(typeof(IContactLogExportService), ProductCode.All, ComplianceRegion.All)]
    [EndpointContract(typeof(IContactLogExportService))]
    public class ContactLogExportService : ExportService<IContactLogDetail, IContactLogPresentationExportService>, IContactLogExportService
    {
        public ContactLogExportService(ICompanyFile cf) : base(cf) { }

        protected override IExportFormatter<IContactLogDetail> GetFormatter(object[] parameters)
        {
            return new ContactLogExportFormatter(CompanyFile);
        }

        // Special Formatting Output for Contact Log Record Line
        protected override void FormatProperties(IEnumerable<IRecord> records, IEnumerable<PropertyMapping> mappings, bool isHeader)
        {
            // SingleOrDefault throws if more than one mapping is named ElapseTime, and the loop
            // reads mapp.Property, so the export expects exactly one such mapping.
            var mapp = mappings.SingleOrDefault(m => m.Property == "ElapseTime");

            foreach (IRecord record in records)
            {
                if (record.Count > 0)
                {
                    if (mapp.Property != null)
                    {
                        record.Fields[mapp.ColumnNumber] = GetElapseTimeInMinute(record.Fields[mapp.ColumnNumber]);
                    }
                }
            }

            // Dates are reformatted in the first record only, and records must contain at least
            // one here.
            IRecord firstRow = records.FirstOrDefault();

            foreach (PropertyMapping pm in mappings)
            {
                string fld = firstRow.Fields[pm.ColumnNumber];
                switch (pm.Property)
                {
                    case "ContactDate":
                    case "NextContactDate":
                        if (!string.IsNullOrEmpty(fld))
                        {
                            firstRow.Fields[pm.ColumnNumber] = this.GetShortDateString(DateTime.Parse(fld));

                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Splits a minute count into zero-padded hours and minutes: "135" gives "02:15", "59"
        /// gives "00:59", and "1500" gives "25:00" because hours are not wrapped at 24. Empty input
        /// stays empty, and non-numeric input makes int.Parse throw.
        /// </summary>
        private string GetElapseTimeInMinute(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;

            int hour = 0;
            int min = 0;

            hour = int.Parse(value) / 60;

            min = (int.Parse(value) % 60);

            return hour.ToString("D2") + ":" + min.ToString("D2");
        }
    }
}
