/*
 * Exports timesheet detail lines, rewriting the units, date and payroll category fields of the
 * first record it is given before they are written. It keeps no state between entities and
 * overrides no per-entity export hooks. GetFormatter supplies a line formatter bound to the
 * company file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.Export;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Core;
using System.Globalization;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export.Entities
{
    class TimeSheetExportFormatter : LineExportFormatter<ITimeSheetDetail>
    {
        public TimeSheetExportFormatter(ISAPICompanyFile companyFile)
            : base(companyFile)
        {
        }
    }

    [RegisterProfiledType(typeof(ITimeSheetExportService))]
    [EndpointContract(typeof(ITimeSheetExportService))]
    public class TimeSheetExportService : ExportService<ITimeSheetDetail, ITimeSheetPresentationExportService>, ITimeSheetExportService
    {
        /// <summary>
        /// Property names matched against each mapping's Property in FormatProperties.
        /// </summary>
        private const string PROPERTY_PAYROLL_CATEGORY = "PayrollCategory";
        private const string PROPERTY_UNITS = "Units";
        private const string PROPERTY_DATE = "Date";

        public TimeSheetExportService(ICompanyFile cf)
            : base(cf)
        {
        }

        protected override IExportFormatter<ITimeSheetDetail> GetFormatter(object[] parameters)
        {
            return new TimeSheetExportFormatter(CompanyFile);
        }

        protected override void FormatProperties(IEnumerable<IRecord> records, IEnumerable<PropertyMapping> mappings, bool isHeader)
        {
            // Only the first record is rewritten, in place; the loop needs at least one record.
            var record = records.FirstOrDefault();
            foreach (var m in mappings)
            {
                var val = record.Fields[m.ColumnNumber];

                switch (m.Property)
                {
                    case PROPERTY_UNITS:
                        if (string.IsNullOrEmpty(val))
                        {
                            record.Fields[m.ColumnNumber] = "0.00";
                            continue;
                        }
                        // Thousands separators and two fixed decimals: 1234.5 gives 1,234.50 and 0
                        // gives 0.00, and blank input is also written as 0.00.
                        record.Fields[m.ColumnNumber] = decimal.Parse(val, NumberStyles.Any).ToString("##,###,###,##0.00");
                        if (record.Fields[m.ColumnNumber] == String.Empty)
                        {
                            record.Fields[m.ColumnNumber] = "0.00";
                        }
                        break;
                    case PROPERTY_DATE:
                        if (string.IsNullOrEmpty(val)) continue;
                        // DateTime.Parse reads the text under the current culture before it is
                        // shortened to a date string.
                        record.Fields[m.ColumnNumber] = GetShortDateString(DateTime.Parse(val));
                        break;
                    case PROPERTY_PAYROLL_CATEGORY:
                        // A non-blank value is replaced by the lookup result, so a value matching
                        // no category becomes empty.
                        if (!string.IsNullOrEmpty(val))
                        {
                            record.Fields[m.ColumnNumber] = this.GetPayrollCategoryById(val);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Searches every wages payroll category by Description, loading all of them on each call;
        /// a match returns that Description, otherwise an empty string. Null comes back only for
        /// blank input, which the caller never passes.
        /// </summary>
        private string GetPayrollCategoryById(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            var item = CompanyFile.Application.CreateService<IWagesPayrollCategoryService>(CompanyFile).GetAllItems()
                .FirstOrDefault(x => x.Description == value);

            if (item != null)
                return item.Description;

            return string.Empty;
        }
    }
}
