/*
 * Exports job details through the shared ExportService base with a plain line formatter. It
 * appends a percent sign to the completion column and reformats start and end dates.
 * FormatProperties is the only step added to the base flow, and the service holds no fields of its
 * own.
 */
using VALNEVIK.Huxley.ApplicationServices.BusinessServices;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export;
using VALNEVIK.Huxley.Presentation.API.Export;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.ValidationFramework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export.Entities
{
    internal class JobExportFormatter : LineExportFormatter<IJobDetail>
    {
        public JobExportFormatter(ISAPICompanyFile companyFile) : base(companyFile) { }
    }

    [RegisterProfiledType(typeof(IJobExportService))]
    [EndpointContract(typeof(IJobExportService))]
    public class JobExportService : ExportService<IJobDetail, IJobPresentationExportService>, IJobExportService
    {
        public JobExportService(ICompanyFile cf)
            : base(cf)
        { }

        protected override IExportFormatter<IJobDetail> GetFormatter(object[] parameters)
        {
            return new JobExportFormatter(CompanyFile);
        }

        /// <summary>
        /// The percent suffix goes on every record, while dates are rewritten on the first record
        /// only.
        /// </summary>
        protected override void FormatProperties(IEnumerable<IRecord> records, IEnumerable<PropertyMapping> mappings, bool isHeader)
        {
            // do % formatting
            var percentageMapping = mappings.SingleOrDefault(m => m.Property == "PercentCompleted");

            // add percentage formatting 
            foreach (var record in records)
            {
                // The SingleOrDefault call above throws if two mappings name PercentCompleted.
                // Records with no fields are skipped; a value of 45 becomes 45%, and an empty
                // value becomes just %.
                if (record.Count > 0 && percentageMapping.Property != null)
                    record.Fields[percentageMapping.ColumnNumber] = record.Fields[percentageMapping.ColumnNumber] + "%";
            }

            // do date formatting
            IRecord dateRecord = records.FirstOrDefault();

            foreach (var mapping in mappings)
            {
                // Dates are read from the first record's fields. Blank start or end dates stay
                // blank; others are parsed under the current culture and passed to
                // GetShortDateString.
                string fieldValue = dateRecord.Fields[mapping.ColumnNumber];
                switch (mapping.Property)
                {
                    case "StartDate":
                    case "EndDate":
                        if (!string.IsNullOrEmpty(fieldValue))
                        {
                            dateRecord.Fields[mapping.ColumnNumber] = GetShortDateString(DateTime.Parse(fieldValue));
                        }
                        break;
                };
            }
        }
    }
}
