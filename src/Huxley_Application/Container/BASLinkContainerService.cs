/*
 * Gathers what a BAS link needs for one company file into a new BASLinkContainer: settings,
 * preferences, the full account, tax code and payroll category lists, and then reporting periods
 * with the reports run over them. GetRequiredData runs these steps in a fixed order. SetupDate
 * fills ReportDate, the from-dates and the zero-activity flag that every report step reads, and
 * the transaction reports read Preferences loaded by SetupSettings. Each report runs only when its
 * activity check passes and its from-date is set, and is otherwise left null. Services are created
 * on first use and cached in fields.
 */
using System;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.Reporting;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IBASLinkContainerService))]
    [EndpointContract(typeof(IBASLinkContainerService))]
    public class BASLinkContainerService : ObjectContainerServiceBase<BASLinkContainer, IBASLinkContainer>,
                                                 IBASLinkContainerService
    {
        /// <summary>
        /// Sentinel formId meaning no specific form was chosen, so the annual-form checks decide
        /// from the options instead. It must be tested before IsFormAnnual, because -1 has its low
        /// bit set and would otherwise count as annual.
        /// </summary>
        private const int ONLY_OPTION = -1;

        /// <summary>
        /// Lazily created services; each is filled by its Get...Service method on the first call
        /// and reused after that.
        /// </summary>
        private ISAPIAccountService _accountService;
        private ISAPICompanySettingsService _companySettingsService;
        private ICompanyPreferencesService _preferencesService;
        private ISAPITaxCodeService _taxCodeService;
        private IReportRunnerService _reportRunnerService;
        private IWagesPayrollCategoryService _payrollCategoriesService;
        private IDeductionPayrollCategoryService _deductionPayrollCategoriesService;
        private ISuperannuationDeductionBeforeTaxPayrollCategoryService _superPayrollCategoriesService;
        private ITaxPayrollCategoryService _taxPayrollCategoriesService;

        /// <summary>
        /// Calendar month numbers; MONTH_MARCH also serves as the quarter length in the modulo-3
        /// tests.
        /// </summary>
        private const int MONTH_MARCH = 3;
        private const int MONTH_JUNE = 6;
        private const int MONTH_SEPTEMBER = 9;
        private const int MONTH_DECEMBER = 12;

        public BASLinkContainerService(ICompanyFile cf)
            : base(cf)
        { }


        /// <summary>
        /// With null options only the settings and the account, tax and payroll lists are filled,
        /// and the dates and reports stay unset. With options, SetupDate must run first because
        /// every later step reads the dates and flags it writes.
        /// </summary>
        public IBASLinkContainer GetRequiredData(IBASLinkOptions options, int formId)
        {
            var container = new BASLinkContainer();
            SetupSettings(container);
            SetupAccountAndTax(container);
            if (options != null)
            {
                SetupDate(container, options, formId);
                SetupD0GSTReport(container, options);
                SetupD1GSTReport(container, options, formId);
                SetupD2PayrollCategoriesReport(container);
                SetupD3AcctTransactionsReport(container, options);
                SetupD4GSTReport(container, options);
                SetupD6AcctTransactionsReport(container, options);
            }
            return container;
        }

        private void SetupSettings(BASLinkContainer container)
        {
            container.AccountingProperties = CompanyFile.AccountingProperties;
            // Both casts use as, so a settings or preferences object of another type leaves the
            // property null.
            container.CompanySettings = GetCompanySettingsService().GetSettings() as IIntCompanySettings;
            container.Preferences = GetPreferencesService().GetPreferences() as IIntCompanyPreferences;
            container.Company = this.CompanyFile.Company;
        }
        private void SetupAccountAndTax(BASLinkContainer container)
        {
            // Each list is materialized with ToList, so the container holds the items rather than
            // a deferred query.
            container.AccountList = GetAccountService().GetAllItems().ToList();
            container.TaxCodeList = GetTaxCodeService().GetAllItems().ToList();
            container.WagesPayrollCategoryList = GetWagesPayrollCategoriesService().GetAllItems().ToList();
            container.DeductionPayrollCategoryList = GetDeductionPayrollCategoriesService().GetAllItems().ToList();
            container.SuperannuationDeductionBeforeTaxPayrollCategoryList = GetSuperPayrollCategoriesService().GetAllItems().ToList();
            container.TaxPayrollCategoryList = GetTaxPayrollCategoriesService().GetAllItems().ToList();
        }
        private void SetupD0GSTReport(BASLinkContainer container, IBASLinkOptions options)
        {
            // ReportDate.Value is safe here because SetupDate assigns ReportDate whenever it sets
            // any from-date.
            if (CheckActivityD0(options) && container.GSTFromDate.HasValue)
            {
                var isCashBasis = options.GSTAccountingBasis == BASAccountingBasis.Cash;
                container.D0GSTReport = GetReportRunnerService().GetGSTReport(container.GSTFromDate.Value, container.ReportDate.Value,
                    options.Is13PeriodUsed, isCashBasis);
            }
            else
                container.D0GSTReport = null;
        }
        private void SetupD1GSTReport(BASLinkContainer container, IBASLinkOptions options, int formId)
        {
            // Passes false for the cash-basis argument whatever the options say, and skips the
            // report entirely when the chosen form is annual for PAYG withholding.
            container.D1GSTReport = CheckActivityD1D2(options) && container.WithholdingFromDate.HasValue && !IsPAYGWitholdingsAnnualForm(options, formId)
                ? GetReportRunnerService().GetGSTReport(container.WithholdingFromDate.Value, container.ReportDate.Value,
                options.Is13PeriodUsed, false) : null;
        }
        private void SetupD2PayrollCategoriesReport(BASLinkContainer container)
        {
            // SetupDate raises the zero-activity flag exactly in the cases where it also clears
            // WithholdingFromDate, so both tests agree.
            container.D2PayrollCategoriesReport =
                !container.AllPayrollCategoriesProducedWithZeroActivity && container.WithholdingFromDate.HasValue
                    ? GetReportRunnerService()
                        .GetPayrollCategoriesReport(container.WithholdingFromDate.Value, container.ReportDate.Value)
                    : null;
        }
        private void SetupD3AcctTransactionsReport(BASLinkContainer container, IBASLinkOptions options)
        {
            // Gated only on AccountActivityFromDate. The cash flag comes from the PAYG instalment
            // basis rather than the GST basis, and Preferences must already be loaded by
            // SetupSettings.
            container.D3AcctTransactionsReport = container.AccountActivityFromDate.HasValue
                                                     ? GetReportRunnerService()
                                                           .GetAccountTransactionsReport(container.AccountActivityFromDate.Value,
                                                                                         container.ReportDate.Value,
                                                                                         options.Is13PeriodUsed,
                                                                                         options.PAYGInstalmentAccountingBasis == BASAccountingBasis.Cash,
                                                                                         container.Preferences.UseSmallBusinessEntityConcessions,
                                                                                         container.Preferences.SmallBusinessEntityConcessionDate)
                                                     : null;
        }
        private void SetupD4GSTReport(BASLinkContainer container, IBASLinkOptions options)
        {
            // Needs FBT obligations, a GST frequency other than EveryQuarterQtrBas, and a
            // WetLctFromDate from SetupDate.
            container.D4GSTReport = CheckActivityD4(options) &&
                 container.WetLctFromDate.HasValue
                    ? GetReportRunnerService().GetGSTReport(container.WetLctFromDate.Value, container.ReportDate.Value,
                    options.Is13PeriodUsed, options.GSTAccountingBasis == BASAccountingBasis.Cash) : null;
        }
        private void SetupD6AcctTransactionsReport(BASLinkContainer container, IBASLinkOptions options)
        {
            // Uses the same report call as D3, but over the FTCFromDate period and with the GST
            // accounting basis.
            container.D6AcctTransactionsReport = CheckActivityD6(options) &&
                 container.FTCFromDate.HasValue
                    ? GetReportRunnerService().GetAccountTransactionsReport(container.FTCFromDate.Value, container.ReportDate.Value,
                        options.Is13PeriodUsed, options.GSTAccountingBasis == BASAccountingBasis.Cash, 
                        container.Preferences.UseSmallBusinessEntityConcessions,
                        container.Preferences.SmallBusinessEntityConcessionDate) : null;
        }

        private ISAPIAccountService GetAccountService()
        {
            // Assigning inside the null-coalescing expression means CreateService runs only on the
            // first call while the field is null.
            return _accountService ?? (_accountService = CreateService<ISAPIAccountService>());
        }
        private ISAPICompanySettingsService GetCompanySettingsService()
        {
            return _companySettingsService ?? (_companySettingsService = CreateService<ISAPICompanySettingsService>());
        }
        private ICompanyPreferencesService GetPreferencesService()
        {
            return _preferencesService ?? ( _preferencesService = CreateService<ICompanyPreferencesService>());
        }
        private ISAPITaxCodeService GetTaxCodeService()
        {
            return _taxCodeService ?? ( _taxCodeService = CreateService<ISAPITaxCodeService>());
        }
        private IReportRunnerService GetReportRunnerService()
        {
            return _reportRunnerService ?? ( _reportRunnerService = CreateService<IReportRunnerService>());
        }
        private IWagesPayrollCategoryService GetWagesPayrollCategoriesService()
        {
            return _payrollCategoriesService ?? ( _payrollCategoriesService = CreateService<IWagesPayrollCategoryService>());
        }
        private IDeductionPayrollCategoryService GetDeductionPayrollCategoriesService()
        {
            return _deductionPayrollCategoriesService ?? (_deductionPayrollCategoriesService = CreateService<IDeductionPayrollCategoryService>());
        }
        private ISuperannuationDeductionBeforeTaxPayrollCategoryService GetSuperPayrollCategoriesService()
        {
            return _superPayrollCategoriesService ?? ( _superPayrollCategoriesService = CreateService<ISuperannuationDeductionBeforeTaxPayrollCategoryService>());
        }
        private ITaxPayrollCategoryService GetTaxPayrollCategoriesService()
        {
            return _taxPayrollCategoriesService ?? ( _taxPayrollCategoriesService = CreateService<ITaxPayrollCategoryService>());
        }

        private void SetupDate(BASLinkContainer container, IBASLinkOptions options, int formId)
        {
            // The report date is the last day of ReportingMonth, moved back one year when the
            // month falls after the fiscal year end. Example: LastFiscalMonth 6, ReportingMonth 9
            // and ReportingYear Y give the end of September in Y-1, while ReportingMonth 4 stays
            // in Y.
            var reportdate = DateUtility.GetMonthEndDay(options.ReportingMonth > container.AccountingProperties.LastFiscalMonth ?
                options.ReportingYear - 1 : options.ReportingYear, options.ReportingMonth);

            container.ReportDate = reportdate;

            // For GST, a formId of ONLY_OPTION makes only EveryYearQtrBas annual; any other formId
            // is decided by its low bit.
            var isAnnualForm = IsGSTReportingAnnualForm(options, formId);

            switch (options.GSTReportingFreq)
            {
                case BASGSTReportinFreq.Every1Month:
                    // Monthly GST always covers the single reporting month.
                    container.GSTFromDate = reportdate.GetFirstDayOfThisMonth();
                    // WetLct gets a quarter span in March, September and December, and in June
                    // unless the form is annual, in which case it stays unset.
                    if (IsEndOfFYQuarterAto(options.ReportingMonth, isAnnualForm))
                        container.WetLctFromDate = BeginningOfQuarter(reportdate);
                    if (options.IsClaimFuelTaxCredits)
                        container.FTCFromDate = IsEndOfFYAto(options.ReportingMonth, isAnnualForm) 
                            ? BeginningOfYear(reportdate) 
                            : reportdate.GetFirstDayOfThisMonth();
                    break;

                case BASGSTReportinFreq.Every3Months:
                    switch (options.GSTOption)
                    {
                        // Under the adjustment and prior options, an annual June covers the year
                        // and other quarter-end months cover the quarter. Any other month leaves
                        // GSTFromDate at its initial null, and WetLct copies GST.
                        case BASGSTOption.AdjustmentOption:
                        case BASGSTOption.PriorOption:
                            if (IsEndOfFYAto(options.ReportingMonth, isAnnualForm))
                                container.GSTFromDate = BeginningOfYear(reportdate);
                            else if (IsEndOfFYQuarterAto(options.ReportingMonth, isAnnualForm))
                                container.GSTFromDate = BeginningOfQuarter(reportdate);
                            container.WetLctFromDate = container.GSTFromDate;
                            break;
                        case BASGSTOption.StandardOption:
                            // The standard option clears both dates first and gives WetLct a
                            // period only in the annual June case.
                            container.GSTFromDate = default(DateTime?);
                            container.WetLctFromDate = default(DateTime?);
                            if (IsEndOfFYAto(options.ReportingMonth, isAnnualForm))
                            {
                                container.GSTFromDate = BeginningOfYear(reportdate);
                                container.WetLctFromDate = container.GSTFromDate;
                            }
                            else if (IsEndOfFYQuarterAto(options.ReportingMonth, isAnnualForm))
                                container.GSTFromDate = BeginningOfQuarter(reportdate);
                            break;
                    }
                    // Fuel credits follow the same year-or-quarter choice; in months that are
                    // neither, FTCFromDate stays unset.
                    if (options.IsClaimFuelTaxCredits)
                    {
                        if (IsEndOfFYAto(options.ReportingMonth, isAnnualForm))
                            container.FTCFromDate = BeginningOfYear(reportdate);
                        else if (IsEndOfFYQuarterAto(options.ReportingMonth, isAnnualForm))
                            container.FTCFromDate = BeginningOfQuarter(reportdate);
                    }
                    break;

                case BASGSTReportinFreq.EveryYearQtrBas:
                    // Only the year-level variant sets a fuel credit period; it then falls through
                    // to share the GST logic of EveryQuarterQtrBas.
                    if (IsEndOfFYAto(options.ReportingMonth, isAnnualForm))
                        container.FTCFromDate = BeginningOfYear(reportdate);
                    goto case BASGSTReportinFreq.EveryQuarterQtrBas;
                case BASGSTReportinFreq.EveryQuarterQtrBas:
                    // These frequencies get a GST period only in the annual June case, and it
                    // spans the whole year.
                    if (IsEndOfFYAto(options.ReportingMonth, isAnnualForm))
                    {
                        container.GSTFromDate = BeginningOfYear(reportdate);
                        container.WetLctFromDate = container.GSTFromDate;
                    }
                    else
                        container.GSTFromDate = default(DateTime?);
                    break;
            }

            // Reset here because only the quarterly off-month and no-payment cases raise the flag;
            // SetupD2PayrollCategoriesReport reads it to skip the payroll report.
            container.AllPayrollCategoriesProducedWithZeroActivity = false;
            switch (options.PAYGWithholdingFreq)
            {
                case BASPAYGWithholdingFreq.EveryMonthly:
                    container.WithholdingFromDate = reportdate.GetFirstDayOfThisMonth();
                    break;
                case BASPAYGWithholdingFreq.EveryQuarterly:
                    // Outside ATO quarter-end months, quarterly withholding has no period and all
                    // payroll categories count as having zero activity.
                    if (IsEndOfFYQuarterAto(options.ReportingMonth, isAnnualForm))
                        container.WithholdingFromDate = BeginningOfQuarter(reportdate);
                    else
                    {
                        container.WithholdingFromDate = default(DateTime?);
                        container.AllPayrollCategoriesProducedWithZeroActivity = true;
                    }
                    break;
                case BASPAYGWithholdingFreq.EveryNoWHTPayments:
                    container.WithholdingFromDate = default(DateTime?);
                    container.AllPayrollCategoriesProducedWithZeroActivity = true;
                    break;
            }
            
            // Re-evaluated with the PAYG instalment rule. Under ONLY_OPTION it needs the reporting
            // month to equal the last fiscal month and instalments to be annual.
            isAnnualForm = IsPAYGInstallmentAnnualForm(container, options, formId);
            switch (options.PAYGInstallmentRepFreq)
            {
                case BASPAYGInstallmentRepFreq.Quarterly:
                    // Quarterly instalments use the company file's fiscal quarters on the report
                    // date's month, not the ATO calendar quarters used above.
                    if(IsEndOfFYQuarterCompanyFile(container, reportdate.Month))
                        container.AccountActivityFromDate = BeginningOfQuarter(reportdate);
                    else
                        container.AccountActivityFromDate = default(DateTime?);
                    break;
                case BASPAYGInstallmentRepFreq.Annually:
                    // An annual instalment gets a twelve-month span only on an annual form;
                    // otherwise AccountActivityFromDate stays null and D3 is skipped.
                    container.AccountActivityFromDate = isAnnualForm
                                                            ? BeginningOfYear(reportdate)
                                                            : default(DateTime?);
                    break;
                case BASPAYGInstallmentRepFreq.NoInstallment:
                    container.AccountActivityFromDate = default(DateTime?);
                    break;
            }

        }
        private static bool CheckActivityD0(IBASLinkOptions options)
        {
            // Monthly GST always has activity, quarterly GST only in months 3, 6, 9 and 12, and
            // EveryYearQtrBas only in June.
            return options.GSTReportingFreq == BASGSTReportinFreq.Every1Month ||
                   (options.GSTReportingFreq == BASGSTReportinFreq.Every3Months && options.ReportingMonth % MONTH_MARCH == 0) ||
                   (options.GSTReportingFreq == BASGSTReportinFreq.EveryYearQtrBas && options.ReportingMonth == MONTH_JUNE);
        }
        private static bool CheckActivityD1D2(IBASLinkOptions options)
        {
            // Same shape for PAYG withholding: monthly always, quarterly only when the month
            // divides by 3.
            return options.PAYGWithholdingFreq == BASPAYGWithholdingFreq.EveryMonthly ||
                   (options.PAYGWithholdingFreq == BASPAYGWithholdingFreq.EveryQuarterly &&
                    options.ReportingMonth % MONTH_MARCH == 0);
        }
        private static bool CheckActivityD4(IBASLinkOptions options)
        {
            return (options.HasFBTObligations &&
                    options.GSTReportingFreq != BASGSTReportinFreq.EveryQuarterQtrBas);
        }
        private static bool CheckActivityD6(IBASLinkOptions options)
        {
            // Fuel credits report only in months where GST itself has activity.
            return options.IsClaimFuelTaxCredits && CheckActivityD0(options);
        }

        private bool IsEndOfFYQuarterCompanyFile(IBASLinkContainer container, int month)
        {
            // Shifts the month so that fiscal quarter ends land on multiples of 3. Example:
            // LastFiscalMonth 6 and month 9 give 12-6+9=15, a quarter end, while month 8 gives 14,
            // which is not. With LastFiscalMonth 12 the test reduces to month % 3 == 0.
            var fiscalMonth = container.AccountingProperties.LastFiscalMonth;
            return (MONTH_DECEMBER - fiscalMonth + month) % MONTH_MARCH == 0;
        }
        private bool IsEndOfFYQuarterAto(short month, bool isAnnualForm)
        {
            // June counts as a quarter end only for non-annual forms, because IsEndOfFYAto treats
            // an annual June as the year end. Months other than 3, 6, 9 and 12 return false.
            switch (month)
            {
                case MONTH_MARCH:
                case MONTH_SEPTEMBER:
                case MONTH_DECEMBER:
                    return true;
                case MONTH_JUNE:
                    return !isAnnualForm;
            }

            return false;
        }
        private bool IsEndOfFYAto(short month, bool isAnnualForm)
        {
            // Only June on an annual form marks the ATO year end; June is fixed here regardless of
            // LastFiscalMonth.
            return month == MONTH_JUNE && isAnnualForm;
        }
        private static DateTime BeginningOfYear(DateTime dt)
        {
            // Steps back a year, forward a month, then to that month's start via
            // GetFirstDayOfThisMonth, giving twelve months ending at dt. Example: June 30 of Y
            // becomes June 30 of Y-1, then July 30, then July 1 of Y-1.
            return dt.AddYears(-1).AddMonths(1).GetFirstDayOfThisMonth();
        }
        private static DateTime BeginningOfQuarter(DateTime dt)
        {
            // Two months back, then to that month's start, gives three months ending at dt.
            // Example: June 30 becomes April 30, then April 1.
            return dt.AddMonths(-2).GetFirstDayOfThisMonth();
        }
        private bool IsPAYGWitholdingsAnnualForm(IBASLinkOptions options, int formId)
        {
            // With no specific form chosen, PAYG withholding is never treated as annual.
            if (formId == ONLY_OPTION)
            {
                return false;
            }

            return IsFormAnnual(formId);
        }
        private bool IsPAYGInstallmentAnnualForm(IBASLinkContainer container, IBASLinkOptions options, int formId)
        {
            if (formId == ONLY_OPTION)
            {
                var fiscalMonth = container.AccountingProperties.LastFiscalMonth;
                return options.ReportingMonth == fiscalMonth &&
                       options.PAYGInstallmentRepFreq == BASPAYGInstallmentRepFreq.Annually;
            }

            return IsFormAnnual(formId);
        }
        private bool IsGSTReportingAnnualForm(IBASLinkOptions options, int formId)
        {
            if(formId == ONLY_OPTION)
                return options.GSTReportingFreq == BASGSTReportinFreq.EveryYearQtrBas;

            return IsFormAnnual(formId);
        }
        private bool IsFormAnnual(int formId)
        {
            // Example: formId 3 (binary 011) is annual, while 6 (binary 110) is not.
            return (formId & 1) != 0; // any formid that contains the 1 bit(binary 001) is an Annual form
        }
    }
}
