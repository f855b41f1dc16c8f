/*
 * Exports activity slip details, adding per-column formatting on top of the shared export
 * pipeline. The service supplies an ActivitySlipExportFormatter for the records and overrides
 * FormatProperties, which rewrites only the first record it is given. Unit and dollar columns
 * become grouped two-decimal numbers and the rate gets four decimals. Dates and times go through
 * the inherited date and time helpers, and payroll category text is matched against the company's
 * wages payroll categories. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.PayrollAU;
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
    /// Exports data for Activity Slips
    /// </summary>
    [RegisterProfiledType(typeof(IActivitySlipExportService), ProductCode.All, ComplianceRegion.All)]
    [EndpointContract(typeof(IActivitySlipExportService))]
    public class ActivitySlipExportService : ExportService<IActivitySlipDetail, IActivitySlipPresentationExportService>, IActivitySlipExportService
    {
        /// <summary>
        /// Property names that FormatProperties compares with PropertyMapping.Property; a mapping
        /// whose name matches none of these constants passes through unchanged.
        /// </summary>
        private const string PROPERTY_JOB = "Job";
        private const string PROPERTY_PAYROLL_CATEGORY = "PayrollCategory";

        /// <summary>
        /// Numeric columns: an empty value is written as 0.00, and any other value is parsed and
        /// regrouped, so text that decimal.Parse cannot read makes the export throw.
        /// </summary>
        private const string PROPERTY_ADJUSTMENT_UNITS = "AdjustmentUnits";
        private const string PROPERTY_ALREADYBILLED_UNITS = "AlreadyBilledUnits";
        private const string PROPERTY_UNITS = "Units";
        private const string PROPERTY_RATE = "Rate";
        private const string PROPERTY_DATE = "Date";
        private const string PROPERTY_STARTTIME = "StartTime";
        private const string PROPERTY_STOPTIME = "StopTime";
        private const string PROPERTY_ADJUSTMENT_DOLLARS = "AdjustmentDollars";
        private const string PROPERTY_ALREADYBILLED_DOLLARS = "AlreadyBilledDollars";

        private const string PROPERTY_CUSTNAME = "CustName";
        private const string PROPERTY_CUSTNAME2 = "CustName2";

        public ActivitySlipExportService(ICompanyFile cf) : base(cf)
        {

        }

        protected override IExportFormatter<IActivitySlipDetail> GetFormatter(object[] parameters)
        {
            return new ActivitySlipExportFormatter(CompanyFile);
        }

        // Special Formatting Output for Activity Slip Export
        protected override void FormatProperties(IEnumerable<IRecord> records, IEnumerable<PropertyMapping> mappings, bool isHeader)
        {
            // Only the first record is reformatted; with no records there is nothing to format,
            // and the method returns.
            IRecord firstRow = records.FirstOrDefault();
            if (firstRow == null)
            {
                return;
            }

            foreach (PropertyMapping pm in mappings)
            {
                string fld = firstRow.Fields[pm.ColumnNumber];
                switch (pm.Property)
                {
                    // NumberStyles.Any accepts signs, group separators, currency symbols and
                    // parentheses in the current culture, so "(1,234.5)" parses to -1234.5 and is
                    // written as "-1,234.50" where comma and dot are the separators. The leading #
                    // placeholders drop unused digits, so 7 becomes "7.00".
                    case PROPERTY_ADJUSTMENT_UNITS:
                    case PROPERTY_ALREADYBILLED_UNITS:
                    case PROPERTY_UNITS:
                    case PROPERTY_ADJUSTMENT_DOLLARS:
                    case PROPERTY_ALREADYBILLED_DOLLARS:
                        if (string.IsNullOrEmpty(fld))
                        {
                            firstRow.Fields[pm.ColumnNumber] = "0.00";
                        }
                        else
                        {
                            firstRow.Fields[pm.ColumnNumber] = decimal.Parse(fld, NumberStyles.Any).ToString("##,###,###,##0.00");
                            if (firstRow.Fields[pm.ColumnNumber] == string.Empty)
                            {
                                firstRow.Fields[pm.ColumnNumber] = "0.00";
                            }
                        }
                        break;
                    // Rate keeps four decimal places, so "12.5" becomes "12.5000", while an empty
                    // rate is written with only two, as "0.00".
                    case PROPERTY_RATE:
                        if (string.IsNullOrEmpty(fld))
                        {
                            firstRow.Fields[pm.ColumnNumber] = "0.00";
                        }
                        else
                        {
                            firstRow.Fields[pm.ColumnNumber] = decimal.Parse(fld, NumberStyles.Any).ToString("##,###,###,##0.0000");
                            if (firstRow.Fields[pm.ColumnNumber] == string.Empty)
                            {
                                firstRow.Fields[pm.ColumnNumber] = "0.00";
                            }
                        }
                        break;
                    // Non-empty job and customer-name values are written back as they are, and
                    // empty ones are left untouched.
                    case PROPERTY_JOB:
                        if (!string.IsNullOrEmpty(fld))
                        {
                            firstRow.Fields[pm.ColumnNumber] = fld;
                        }
                        break;
                    case PROPERTY_CUSTNAME:
                    case PROPERTY_CUSTNAME2:
                        if (!string.IsNullOrEmpty(fld))
                        {
                            firstRow.Fields[pm.ColumnNumber] = fld;
                        }
                        break;
                    // DateTime.Parse uses the current culture, so the stored text must be in a
                    // form it accepts or the export throws; the parsed value goes to the inherited
                    // short-date helper.
                    case PROPERTY_DATE:
                        if (!string.IsNullOrEmpty(fld))
                        {
                            firstRow.Fields[pm.ColumnNumber] = this.GetShortDateString(DateTime.Parse(fld));
                        }
                        break;
                    // Start and stop times take the same culture-dependent parse, then go through
                    // the inherited long-time helper.
                    case PROPERTY_STOPTIME:
                    case PROPERTY_STARTTIME:
                        if (!string.IsNullOrEmpty(fld))
                        {
                            firstRow.Fields[pm.ColumnNumber] = this.GetLongTimeString(DateTime.Parse(fld));
                        }
                        break;
                    case PROPERTY_PAYROLL_CATEGORY:
                        if (!string.IsNullOrEmpty(fld))
                        {
                            firstRow.Fields[pm.ColumnNumber] = GetPayrollCategoryById(fld);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Creates a wages payroll category service on each call and loads all items. It returns
        /// the Description of the first item whose Description equals the value exactly, or an
        /// empty string when none matches; null or empty input gives null. For example, "Overtime"
        /// stays "Overtime" if such a category exists and becomes "" otherwise.
        /// </summary>
        private string GetPayrollCategoryById(string value)
        {
            if (string.IsNullOrEmpty(value)) return null;
            var service = CompanyFile.Application.CreateService<IWagesPayrollCategoryService>(CompanyFile);
            var itmId = service.GetAllItems().FirstOrDefault(x => x.Description == value);
            if (itmId == null) return string.Empty;
            return itmId.Description;
        }
    }
}
