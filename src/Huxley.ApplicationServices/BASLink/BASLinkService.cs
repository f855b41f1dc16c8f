using System.Collections.Generic;
using System.IO;
using System.Linq;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.Presentation.API.Reporting;

namespace VALNEVIK.Huxley.ApplicationServices.BASLink
{
    public partial class BASLinkService
    {
        /// <summary>
        /// Creates the D2 (payroll withholding) section: what was paid under each wages, deduction, superannuation and tax payroll category
        /// over the withholding period. Nothing is written when the period has no payroll activity.
        /// </summary>
        /// <param name="file">stream to the file</param>
        private void CreateD2Section(TextWriter file)
        {
            if (_allPayrollCategoriesProducedWithZeroActivity || !_withholdingFromDate.HasValue)
            {
                return;
            }

            IPayrollCategoriesReport report = ReportRunnerService.GetPayrollCategoriesReport(_withholdingFromDate.Value, _reportDate);

            WriteD2WagesLinesToFile(file, report.GetActivity);
            WriteD2LinesToFile<IDeductionPayrollCategory, IDeductionPayrollCategoryService>(file, "Deductions", report.GetActivity, GetFormattedAccountNumber);
            WriteD2LinesToFile<ISuperannuationDeductionBeforeTaxPayrollCategory, ISuperannuationDeductionBeforeTaxPayrollCategoryService>(file, "Superannuation", report.GetActivity, GetFormattedAccountNumber);
            WriteD2LinesToFile<ITaxPayrollCategory, ITaxPayrollCategoryService>(file, "Taxes", report.GetActivity, GetFormattedAccountNumber);

            this.UpdateProgress();
        }
    }
}
