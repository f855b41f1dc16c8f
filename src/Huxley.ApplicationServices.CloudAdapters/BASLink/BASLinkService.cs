/*
 * Builds a BASLink export: a text file of tab-separated, CRLF-terminated records, each starting
 * with a heading code (H sections for settings, D sections for figures), written to a stream the
 * caller owns. GetFormSelectionChoices validates the options, rejects a month with no reporting
 * obligation and returns the form ids the user may pick from; IsFormAnnual reads the annual bit of
 * the chosen id. CreateBASLinkFile then works out the start date of each reporting window from the
 * options and the form id and stores them in instance fields. It checks every active window
 * against the conversion and purge dates, then writes the sections in a fixed order, raising a
 * progress event before each one. The section writers read those shared date fields and
 * _reportDate, so they only give meaningful output after CreateBASLinkFile has set them; services,
 * settings, tax codes and accounts are fetched lazily and cached on the instance.
 */
#region "Using"

using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.Reporting;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.ValidationFramework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

#endregion

namespace VALNEVIK.Huxley.ApplicationServices.BASLink
{
    /// <summary>
    /// Application Service for BASLink functions within the VALNEVIK Accounting Web Services API
    /// </summary>
    [RegisterProfiledType(typeof(IBASLinkService), ProductCode.Full, ComplianceRegion.Australia)]
    public partial class BASLinkService : ApplicationServiceBase, IBASLinkService
    {
        #region Constants

        /// <summary>
        /// Form ids returned by GetFormSelectionChoices come in pairs: each _ANNUAL id is odd and
        /// its _NOT_ANNUAL partner is the next even number, so IsFormAnnual tells them apart by the
        /// lowest bit alone (1, 3, 5 and 7 are annual; 2, 4, 6 and 8 are not).
        /// </summary>
        private const int KD0_14200_ANNUAL = 0x0001;
        private const int KD0_14200_NOT_ANNUAL = 0x0002;
        private const int KD0_14201_ANNUAL = 0x0003;
        private const int KD0_14201_NOT_ANNUAL = 0x0004;
        private const int KD3_14202_ANNUAL = 0x0005;
        private const int KD3_14202_NOT_ANNUAL = 0x0006;
        private const int KD0_14203_ANNUAL = 0x0007;
        private const int KD0_14203_NOT_ANNUAL = 0x0008;
        /// <summary>
        /// Returned when the options leave no choice of form. Callers test for it before calling
        /// IsFormAnnual, because -1 has its lowest bit set and would otherwise read as annual.
        /// </summary>
        private const int ONLY_OPTION = -1;
        /// <summary>
        /// Calendar month numbers compared with ReportingMonth. IsEndOfFYQuarterAto treats March,
        /// September and December as quarter ends, and June as either a quarter end or the year end
        /// depending on the annual flag.
        /// </summary>
        private const int MONTH_MARCH = 3;
        private const int MONTH_JUNE = 6;
        private const int MONTH_SEPTEMBER = 9;
        private const int MONTH_DECEMBER = 12;
        /// <summary>
        /// Every record is written as fields separated by this tab and ended by EOL; the H1 address
        /// also has its line breaks turned into this same tab.
        /// </summary>
        private const string JOINER = "\t";
        private const string EOL = "\r\n";

        /// <summary>
        /// First field of each record, naming its section. The H records carry settings and are
        /// written first; the D records carry figures and follow in the order of the export loop.
        /// </summary>
        private const string HEADING_H0 = "H0";
        private const string HEADING_H1 = "H1";
        private const string HEADING_H2 = "H2";
        private const string HEADING_H3 = "H3";
        private const string HEADING_H4 = "H4";
        private const string HEADING_H7 = "H7";
        private const string HEADING_D0 = "D0";
        private const string HEADING_D1 = "D1";
        private const string HEADING_D2 = "D2";
        private const string HEADING_D3 = "D3";
        private const string HEADING_D4 = "D4";
        private const string HEADING_D5 = "D5";
        private const string HEADING_D6 = "D6";

        /// <summary>
        /// Written as the second field of the H0 record.
        /// </summary>
        private const string FIELD_BASLINK_VER = "VALNEVIK BASLink V5.0.0";
        private const string FIELD_POST = "POST";
        private const string FIELD_CASH = "CASH";
        private const string VALUE_BLANK = "";
        /// <summary>
        /// Flag texts as written: Y or N for the annual form in H0, TRUE or FALSE for the
        /// simplified method and fuel tax credit flags in H2.
        /// </summary>
        private const string VALUE_YES = "Y";
        private const string VALUE_NO = "N";
        private const string VALUE_TRUE = "TRUE";
        private const string VALUE_FALSE = "FALSE";
        /// <summary>
        /// H1 writes IAS when GST reporting is Never and BAS for every other GST frequency.
        /// </summary>
        private const string VALUE_IAS = "IAS";
        private const string VALUE_BAS = "BAS";
        private const string VALUE_NEVER = "NEVER";
        private const string VALUE_MONTHLY = "MONTHLY";
        private const string VALUE_QUARTERLY = "QUARTERLY";
        private const string VALUE_YEARLY = "YEARLY";
        private const string VALUE_CASH = "CASH";
        private const string VALUE_ACCRUAL = "ACCRUAL";
        private const string VALUE_DERIVED = "DERIVED FROM ACCOUNTS";
        private const string VALUE_CALCSHEET = "CALCULATION SHEET";
        /// <summary>
        /// Texts written in the tax type column by GetTaxType. There is no text for Exempt, so
        /// every caller filters Exempt codes out first.
        /// </summary>
        private const string VALUE_TAX_IMPORT_DUTY = "Import Duty";
        private const string VALUE_TAX_SALES_TAX = "Sales Tax";
        private const string VALUE_TAX_GST_VAT = "Goods & Services Tax";
        private const string VALUE_TAX_INPUT_TAXED = "Input Taxed";
        private const string VALUE_TAX_LUXURY_CAR = "Luxury Car Tax";
        private const string VALUE_TAX_WITHHOLDINGS = "Voluntary Withholdings";
        private const string VALUE_TAX_NO_ABN_TFN = "No ABN/TFN";
        /// <summary>
        /// Fixed amount written in each of the four value columns of every D5 line.
        /// </summary>
        private const string VALUE_ZERO_2_DP = "0.00";

        #endregion

        #region Instance Variables

        /// <summary>
        /// Counts UpdateProgress calls, starting at 1. It picks both the reported percentage and
        /// the label in BaslinkSteps, and it is incremented on each call whether or not a progress
        /// callback is attached.
        /// </summary>
        private int _basLinkCount = 1;
        /// <summary>
        /// Decimal one with a scale of 28. Dividing a decimal by it before G formatting drops
        /// trailing zeros from the scale, so an amount held as 1250.00 is written as 1250.
        /// </summary>
        private static readonly Decimal PRECISE_ONE = 1.0000000000000000000000000000m;

        /// <summary>
        /// Last day of the reporting month, set at the start of CreateBASLinkFile and used as the
        /// closing date of every report window.
        /// </summary>
        private DateTime _reportDate;
        /// <summary>
        /// Start of the GST window, or null when there is none. CreateBASLinkFile fills this and
        /// the other window fields before any section is written; the purge-date checks and the D0,
        /// D1, D3, D4 and D6 writers read them.
        /// </summary>
        private DateTime? _gstFromDate;
        /// <summary>
        /// Start of the WET and LCT window used by the D4 writer.
        /// </summary>
        private DateTime? _wetlctFromDate;
        /// <summary>
        /// Start of the PAYG withholding window used by the D1 writer.
        /// </summary>
        private DateTime? _withholdingFromDate;
        /// <summary>
        /// Start of the PAYG instalment window; when it is null the D3 writer still lists every
        /// postable account, each with 0.00 activity.
        /// </summary>
        private DateTime? _accountActivityFromDate;
        /// <summary>
        /// Start of the fuel tax credit window; the D6 writer writes nothing when it is null.
        /// </summary>
        private DateTime? _ftcFromDate;
        /// <summary>
        /// Read by IsEndOfFYAto and IsEndOfFYQuarterAto. CreateBASLinkFile first stores the GST
        /// view of the form here and later overwrites it with the PAYG instalment view, so those
        /// helpers answer differently depending on when they are called.
        /// </summary>
        private bool _isAnnualForm;
        /// <summary>
        /// Set true when PAYG withholding has no window this month (Never, or Quarterly outside a
        /// quarter-end month), and false otherwise.
        /// </summary>
        private bool _allPayrollCategoriesProducedWithZeroActivity;
        /// <summary>
        /// Optional callback passed to CreateBASLinkFile; UpdateProgress reports through it only
        /// when it is not null.
        /// </summary>
        private SendToAccountantProgress _sendToAccountantProgress;

        /// <summary>
        /// Labels sent with the SendToAccountant progress. They are chosen by _basLinkCount rather
        /// than by the step being run, so label n goes with the nth call to UpdateProgress.
        /// </summary>
        private static readonly string[] BaslinkSteps =
            {
                "Product Information             Step 1 of 13",
                "Company Information              Step 2 of 13",
                "GST Reporting             Step 3 of 13",
                "PAYG Withholding Reporting              Step 4 of 13",
                "PAYG Installment Reporting              Step 5 of 13",
                "Generating GST Information               Step 6 of 13",
                "Generating PAYG Withholding Information             Step 7 of 13",
                "Generating Payroll Withholding Information              Step 8 of 13",
                "Generating PAYG Installment Information              Step 9 of 13",
                "Tax Code Information            Step 10 of 13",
                "FBT Reporting              Step 11 of 13",
                "Generating WET & LCT Information            Step 12 of 13",
                "Generating FTC Information             Step 13 of 13"
            };

        /// <summary>
        /// Divisor for the percentage in UpdateProgress; the thirteenth call reports 13 * 100 / 13
        /// = 100.
        /// </summary>
        private const int NUMBER_OF_STEPS_BASLINK = 13; // Total number of BASLink steps

        #endregion

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="BASLinkService" /> class</summary>
        /// <param name="companyFile">companyFile</param>
        public BASLinkService(ICompanyFile companyFile)
            : base(companyFile)
        {
        }

        #endregion

        #region Interface Implementation

        #region IBASLinkService Members

        /// <summary>
        /// True when GST figures are due this month: every month for Monthly, months divisible by 3
        /// for Regular (9 yes, 8 no), and June only for Yearly. Never always gives false. It gates
        /// the D0 writer and its purge-date checks, and through CheckActivityD6 the fuel tax credit
        /// section too.
        /// </summary>
        private static bool CheckActivityD0(IBASLinkOptions options)
        {
            return options.GSTReportingFreq == BASGSTReportinFreq.Monthly || (options.GSTReportingFreq == BASGSTReportinFreq.Regular && options.ReportingMonth % 3 == 0) || ((options.GSTReportingFreq == BASGSTReportinFreq.Yearly) && options.ReportingMonth == MONTH_JUNE);
        }

        /// <summary>
        /// True when PAYG withholding figures are due: every month for Monthly, and months
        /// divisible by 3 for Quarterly, so it follows calendar quarters rather than the company's
        /// fiscal quarters. Never always gives false.
        /// </summary>
        private static bool CheckActivityD1D2(IBASLinkOptions options)
        {
            return (options.PAYGWithholdingFreq == BASPAYGWithholdingFreq.Monthly || (options.PAYGWithholdingFreq == BASPAYGWithholdingFreq.Quarterly && options.ReportingMonth % 3 == 0));
        }

        /// <summary>
        /// Decides whether PAYG instalment figures are due this month. GST and instalments may not
        /// both be Never, and Yearly instalments pass only when GST is Never. Quarterly instalments
        /// pass only when the month is a multiple of three months from LastFiscalMonth. Yearly
        /// instalments fail when that distance is a multiple of three and isAnnual is true. For
        /// example, with LastFiscalMonth 6, Regular GST and Quarterly instalments, month 9 gives |9
        /// - 6| = 3 and passes, while month 8 gives 2 and fails.
        /// </summary>
        private bool CheckActivityD3(IBASLinkOptions options, bool isAnnual)
        {
            return (options.GSTReportingFreq == BASGSTReportinFreq.Never || options.PAYGInstallmentRepFreq != BASPAYGInstallmentRepFreq.Yearly) //not Matching all these clauses
                   && !(options.GSTReportingFreq == BASGSTReportinFreq.Never && options.PAYGInstallmentRepFreq == BASPAYGInstallmentRepFreq.Never)
                   && !(options.PAYGInstallmentRepFreq == BASPAYGInstallmentRepFreq.Quarterly && Math.Abs(options.ReportingMonth - AccountingProperties.LastFiscalMonth) % 3 != 0)
                   && !(options.PAYGInstallmentRepFreq == BASPAYGInstallmentRepFreq.Yearly && Math.Abs(options.ReportingMonth - AccountingProperties.LastFiscalMonth) % 3 == 0 && isAnnual)
                   && !(options.GSTReportingFreq == BASGSTReportinFreq.Never && options.PAYGInstallmentRepFreq == BASPAYGInstallmentRepFreq.Never && options.ReportingMonth != AccountingProperties.LastFiscalMonth);
        }

        /// <summary>
        /// True when the company has FBT obligations and reports GST in some form; it gates the D4
        /// (WET and LCT) writer and that section's purge-date checks.
        /// </summary>
        private static bool CheckActivityD4(IBASLinkOptions options)
        {
            return options.HasFBTObligations && options.GSTReportingFreq != BASGSTReportinFreq.Never;
        }

        /// <summary>
        /// Fuel tax credit figures follow the GST timetable, so they are written only when credits
        /// are claimed and CheckActivityD0 also holds.
        /// </summary>
        private static bool CheckActivityD6(IBASLinkOptions options)
        {
            return options.IsClaimFuelTaxCredits && CheckActivityD0(options);
        }

        /// <summary>
        /// Adds a BusinessNumberIsRequired error when the ABN is null, empty or whitespace, then
        /// appends whatever CompanyService.Validate reports for the ABN property. All the results
        /// are thrown together only if at least one of them is an error, so warnings alone do not
        /// stop the export.
        /// </summary>
        private void ValidateCompanyABN()
        {
            var results = new List<IValidationResult>();

            if (string.IsNullOrWhiteSpace(this.CompanyFileCompany.ABN))
            {
                results.Add(new ValidationResult
                {
                    BusinessObject = this.CompanyFileCompany,
                    Code = ValidationCodes.BusinessNumberIsRequired,
                    Severity = Severity.Error,
                    Parameters =
                        new object[]
                        {
                            this.CompanyFileCompany.ABN
                        }
                });
            }

            results.AddRange((this.CompanyService.Validate(this.CompanyFileCompany, "ABN")).ToList());

            //which of the validation results belong to this object?
            if (results.Count(r => r.Severity == Severity.Error) > 0)
            {
                throw new HuxleyValidationException(results);
            }
        }

        /// <summary>
        /// Unlike the ABN check, any result from the options service stops the export, whatever its
        /// severity, and the single exception carries every result.
        /// </summary>
        private void ValidateBASLinkOptions(IBASLinkOptions options)
        {
            var results = BasLinkOptionsService.Validate(options).ToList();

            if (results.Any())
            {
                throw new HuxleyValidationException(results, "BASLink options validation failed.");
            }
        }

        /// <summary>
        /// Determine the eligible form selections
        /// </summary>
        /// <param name="options">BASLink options</param>
        /// <returns>An array of valid GST Form selections</returns>
        public int[] GetFormSelectionChoices(IBASLinkOptions options)
        {
            // The options are validated before anything else, so the steps below can rely on
            // frequencies and a month that the options service accepts.
            ValidateBASLinkOptions(options);

            int lastMonthOfFiscalYear = AccountingProperties.LastFiscalMonth;
            // Each of the four flags below is true when that obligation has nothing to report this
            // month. GST has nothing when Regular falls outside a month divisible by 3, when GST
            // is Never, or when Yearly falls outside June.
            bool gstForm = (options.GSTReportingFreq == BASGSTReportinFreq.Regular &&
                            options.ReportingMonth % 3 != 0) ||
                           (options.GSTReportingFreq == BASGSTReportinFreq.Never) ||
                           (options.GSTReportingFreq == BASGSTReportinFreq.Yearly && options.ReportingMonth != MONTH_JUNE);
            // Withholding has nothing when Quarterly falls outside a calendar quarter end or when
            // it is Never; Monthly always has something to report.
            bool withholdingsForm = (options.PAYGWithholdingFreq == BASPAYGWithholdingFreq.Quarterly &&
                                     options.ReportingMonth % 3 != 0) || (options.PAYGWithholdingFreq == BASPAYGWithholdingFreq.Never);
            // Instalments use the company's fiscal quarters: Quarterly has nothing unless
            // IsEndOfFYQuarterCompanyFile accepts the month, and Yearly has nothing outside
            // LastFiscalMonth.
            bool paygInstallmentForm = (options.PAYGInstallmentRepFreq == BASPAYGInstallmentRepFreq.Quarterly && !(IsEndOfFYQuarterCompanyFile(options.ReportingMonth))) ||
                                       (options.PAYGInstallmentRepFreq == BASPAYGInstallmentRepFreq.Yearly && options.ReportingMonth != lastMonthOfFiscalYear) ||
                                       (options.PAYGInstallmentRepFreq == BASPAYGInstallmentRepFreq.Never);
            // FBT has nothing when the company has no FBT obligations, or when the month is not
            // divisible by 3.
            bool fbtForm = !options.HasFBTObligations || (options.HasFBTObligations && options.ReportingMonth % 3 != 0);

            // The month is rejected with BASLinkNoActivity only when all four obligations are
            // idle; one active obligation is enough to continue. The ABN is checked after this, so
            // a month with no activity reports that error even when the ABN is also missing.
            if (gstForm && withholdingsForm && paygInstallmentForm && fbtForm)
            {
                throw new HuxleyValidationException(
                    new ValidationResult
                    {
                        Code = ValidationCodes.BASLinkNoActivity,
                        Severity = Severity.Error
                    });
            }

            this.ValidateCompanyABN();

            // A pair of form ids is returned only for the year-end cases below. Regular GST that
            // does not round amounts gives a pair only in June, and only for DefaultOption or
            // ChangingOnlyGSTAccounts. In any other case this branch is still the one taken, so it
            // falls through to ONLY_OPTION without trying the later branches.
            if ((options.GSTReportingFreq == BASGSTReportinFreq.Regular) && (options.GSTOption != BASGSTOption.RoundingAmounts))
            {
                if (options.ReportingMonth == MONTH_JUNE)
                {
                    if (options.GSTOption == BASGSTOption.DefaultOption)
                    {
                        return new[] { KD0_14200_ANNUAL, KD0_14200_NOT_ANNUAL };
                    }

                    if (options.GSTOption == BASGSTOption.ChangingOnlyGSTAccounts)
                    {
                        return new[] { KD0_14201_ANNUAL, KD0_14201_NOT_ANNUAL };
                    }
                }
            }
            else if (options.GSTReportingFreq == BASGSTReportinFreq.Yearly && options.ReportingMonth == MONTH_JUNE)
            {
                // Yearly GST in June offers the KD0_14203 pair only if another obligation also
                // falls due: monthly or quarterly withholding, FBT, or quarterly instalments when
                // LastFiscalMonth is divisible by 3. Otherwise ONLY_OPTION is returned.
                if (options.PAYGWithholdingFreq == BASPAYGWithholdingFreq.Quarterly ||
                    options.PAYGWithholdingFreq == BASPAYGWithholdingFreq.Monthly ||
                    options.HasFBTObligations ||
                    (options.PAYGInstallmentRepFreq == BASPAYGInstallmentRepFreq.Quarterly && lastMonthOfFiscalYear % 3 == 0))
                {
                    return new[] { KD0_14203_ANNUAL, KD0_14203_NOT_ANNUAL };
                }
            }
            else if (options.ReportingMonth == lastMonthOfFiscalYear && options.PAYGInstallmentRepFreq == BASPAYGInstallmentRepFreq.Yearly &&
                ((options.PAYGWithholdingFreq == BASPAYGWithholdingFreq.Quarterly && lastMonthOfFiscalYear % 3 == 0) ||
                 (options.PAYGWithholdingFreq == BASPAYGWithholdingFreq.Monthly) ||
                 (options.HasFBTObligations && lastMonthOfFiscalYear % 3 == 0)))
            {
                // Reached when GST is neither non-rounding Regular nor Yearly in June. At the
                // fiscal year end with Yearly instalments the KD3_14202 pair is offered when
                // withholding is monthly, or when quarterly withholding or FBT applies and
                // LastFiscalMonth is divisible by 3. For example LastFiscalMonth 6, month 6, GST
                // Never, Yearly instalments and Monthly withholding return {5, 6}.
                return new[] { KD3_14202_ANNUAL, KD3_14202_NOT_ANNUAL };
            }
            // Returned when no branch offers a pair. CreateBASLinkFile and CreateH0Section then
            // derive each annual flag from the options instead of from the id.
            return new[] { ONLY_OPTION };
        }

        /// <summary>
        /// Is the GST Form annual
        /// </summary>
        /// <param name="formId">The id of the form selected</param>
        /// <returns>true or false</returns>
        public bool IsFormAnnual(int formId)
        {
            // Odd ids are the annual members of each pair, so 5 & 1 = 1 gives true and 6 & 1 = 0
            // gives false.
            const int flag = 0x0001;

            return (formId & flag) != 0;
        }

        /// <summary>
        /// Creates the BASLink file using the GST and the selected form id
        /// </summary>
        /// <param name="options">BASLink options of the form</param>
        /// <param name="formId">The id of the form selected</param>
        /// <param name="progress">SendToAccountant progress passed in</param>
        /// <param name="warningCallback">array of messages to warn about</param>
        /// <param name="file">stream for the new file</param>
        public void CreateBASLinkFile(IBASLinkOptions options, int formId, WarningsConfirmationDelegate warningCallback, Stream file, SendToAccountantProgress progress = null)
        {
            // Stored so that UpdateProgress can report through it from every section writer; null
            // turns progress reporting off.
            _sendToAccountantProgress = progress;
            // Months after LastFiscalMonth are placed in the calendar year before ReportingYear.
            // With LastFiscalMonth 6 and ReportingYear Y, month 9 gives a report date in September
            // of Y - 1, while month 3 gives March of Y.
            int baslinkReportingYear = options.ReportingMonth > AccountingProperties.LastFiscalMonth ? options.ReportingYear - 1 : options.ReportingYear;
            // The last day of that month closes every report window computed below.
            _reportDate = DateUtility.GetMonthEndDay(baslinkReportingYear, options.ReportingMonth);
            // The writer wraps the caller's stream and is only flushed at the end, not disposed,
            // because disposing a StreamWriter also closes the stream it wraps.
            TextWriter baslinkFile = new StreamWriter(file);

            // The GST view of the annual flag has to be stored before the GST switch, because
            // IsEndOfFYAto and IsEndOfFYQuarterAto read _isAnnualForm. With ONLY_OPTION it is true
            // exactly when GST is Yearly.
            _isAnnualForm = IsGSTReportingAnnualForm(options, formId);

            // Sets the GST, WET/LCT and fuel tax credit window starts according to the GST
            // frequency.
            switch (options.GSTReportingFreq)
            {
                case BASGSTReportinFreq.Monthly:
                    // Monthly GST covers only the reporting month.
                    _gstFromDate = DateUtility.GetFirstDayOfThisMonth(_reportDate);
                    //should be always quarterly
                    if (IsEndOfFYQuarterAto(options.ReportingMonth))
                    {
                        // WET/LCT gets a three-month window only when IsEndOfFYQuarterAto accepts
                        // the month: 3, 9, 12, or 6 on a non-annual form.
                        _wetlctFromDate = BeginningOfQuarter(_reportDate);
                    }

                    if (options.IsClaimFuelTaxCredits)
                    {
                        // Fuel tax credits cover the twelve months to the report date on an annual
                        // June form, and just the reporting month otherwise.
                        _ftcFromDate = IsEndOfFYAto(options.ReportingMonth) ? BeginningOfYear(_reportDate) : DateUtility.GetFirstDayOfThisMonth(_reportDate);
                    }

                    break;
                case BASGSTReportinFreq.Regular:
                    switch (options.GSTOption)
                    {
                        // Rounding and default options share the same windows: a full year on an
                        // annual June form and a quarter in the other quarter-end months.
                        case BASGSTOption.RoundingAmounts:
                        case BASGSTOption.DefaultOption:
                            if (IsEndOfFYAto(options.ReportingMonth))
                            {
                                _gstFromDate = BeginningOfYear(_reportDate);
                            }
                            else if (IsEndOfFYQuarterAto(options.ReportingMonth))
                            {
                                _gstFromDate = BeginningOfQuarter(_reportDate);
                            }

                            //For some reason, wetlct is the same as gst all the time
                            _wetlctFromDate = _gstFromDate;
                            break;
                            
                        case BASGSTOption.ChangingOnlyGSTAccounts:
                            // Both windows are cleared first, so in a month that is not a quarter
                            // end D0 and D4 find no window and write nothing.
                            _gstFromDate = null;
                            _wetlctFromDate = null;
                            
                            //D0: Financial data - These will not be displayed if there is no activity in the corresponding accounts
                            if (IsEndOfFYAto(options.ReportingMonth))
                            {
                                _gstFromDate = BeginningOfYear(_reportDate);
                                _wetlctFromDate = _gstFromDate;
                            }
                            else if (IsEndOfFYQuarterAto(options.ReportingMonth))
                            {
                                // Under this option a quarter end gives GST a three-month window
                                // but leaves WET/LCT null; only the annual June form gives WET/LCT
                                // a window.
                                _gstFromDate = BeginningOfQuarter(_reportDate);
                            }
                            break;
                    }

                    // Fuel tax credits under Regular GST use the same year-or-quarter rule as GST
                    // itself.
                    if (options.IsClaimFuelTaxCredits)
                    {
                        //D6 Financial data - These will not be displayed if there is no activity in the corresponding accounts
                        if (IsEndOfFYAto(options.ReportingMonth))
                        {
                            _ftcFromDate = BeginningOfYear(_reportDate);
                        }
                        else if (IsEndOfFYQuarterAto(options.ReportingMonth))
                        {
                            _ftcFromDate = BeginningOfQuarter(_reportDate);
                        }
                    }
                    break;
                // Yearly and Never share one branch. Only Yearly gives fuel tax credits a window,
                // and only on an annual June form.
                case BASGSTReportinFreq.Yearly:
                case BASGSTReportinFreq.Never:
                    if (options.GSTReportingFreq == BASGSTReportinFreq.Yearly && IsEndOfFYAto(options.ReportingMonth))
                    {
                        _ftcFromDate = BeginningOfYear(_reportDate);
                    }

                    // For both frequencies, GST and WET/LCT get a twelve-month window on an annual
                    // June form. With Never, _isAnnualForm is false under ONLY_OPTION, so for
                    // Never this only happens when the user picked an annual form id.
                    if (IsEndOfFYAto(options.ReportingMonth))
                    {
                        _gstFromDate = BeginningOfYear(_reportDate);
                        _wetlctFromDate = _gstFromDate;
                    }
                    else
                    {
                        // In any other month GST has no window; this branch does not assign
                        // _wetlctFromDate.
                        _gstFromDate = null;
                    }

                    break;
            }

            // Reset before the withholding switch so that only the branches below can set it to
            // true for this export.
            _allPayrollCategoriesProducedWithZeroActivity = false;

            //Here we are calculating the _withholdingFromDate for the report.
            switch (options.PAYGWithholdingFreq)
            {
                // Monthly withholding covers the reporting month, Quarterly the three months up to
                // a quarter end, and every other case has no window.
                case BASPAYGWithholdingFreq.Monthly:
                    _withholdingFromDate = DateUtility.GetFirstDayOfThisMonth(_reportDate);
                    break;
                case BASPAYGWithholdingFreq.Quarterly:
                    // IsEndOfFYQuarterAto still sees the GST annual flag here, so on an annual
                    // June form a quarterly withholding month gets no window.
                    if (IsEndOfFYQuarterAto(options.ReportingMonth))
                    {
                        _withholdingFromDate = BeginningOfQuarter(_reportDate);
                    }
                    else
                    {
                        _withholdingFromDate = null;
                        _allPayrollCategoriesProducedWithZeroActivity = true;
                    }
                    break;
                case BASPAYGWithholdingFreq.Never:
                    _withholdingFromDate = null;
                    _allPayrollCategoriesProducedWithZeroActivity = true;
                    break;
            }

            // From here on _isAnnualForm holds the PAYG instalment view. With ONLY_OPTION it is
            // true only in LastFiscalMonth with Yearly instalments; with a chosen form id it is
            // the same as the GST view.
            _isAnnualForm = IsPAYGInstallmentAnnualForm(options, formId);

            //Here we are calculating the _accountActivityFromDate for the report.
            switch (options.PAYGInstallmentRepFreq)
            {
                case BASPAYGInstallmentRepFreq.Yearly:
                    // Yearly instalments get a twelve-month window only on the annual form.
                    _accountActivityFromDate = _isAnnualForm ? BeginningOfYear(_reportDate) : (DateTime?)null;
                    break;
                case BASPAYGInstallmentRepFreq.Quarterly:
                    // Quarterly instalments follow the company's fiscal quarters, not the calendar
                    // ones used for GST. With LastFiscalMonth 6, a September report gives (12 - 6
                    // + 9) % 3 = 0 and so a three-month window.
                    _accountActivityFromDate = IsEndOfFYQuarterCompanyFile(_reportDate.Month) ? BeginningOfQuarter(_reportDate) : (DateTime?)null;
                    break;
                case BASPAYGInstallmentRepFreq.Never:
                    _accountActivityFromDate = null;
                    break;
            }

            //BASLink Export Data Validation
            if (CheckActivityD0(options))
            {
                // Each active section's window must start on or after the conversion date and on
                // or after every purge date that section depends on; otherwise the export stops
                // before anything is written. A null window passes every check. D0 checks the
                // whole-invoice and whole-bill purge dates but not the line-detail ones.
                if (!ValidateConversionDate(_gstFromDate) || !ValidateEntireSaleInvoicePurgeDate(_gstFromDate) ||
                    !ValidateEntirePayBillPurgeDate(_gstFromDate) || !this.ValidateJournalEntryPurgeDate(_gstFromDate))
                {
                    this.ThrowPurgeDateValidationException();
                }
            }

            if (CheckActivityD1D2(options))
            {
                // Withholding is checked against bills and journals only, so the sales invoice
                // purge dates are not consulted.
                if (!ValidateConversionDate(_withholdingFromDate) || !ValidateEntirePayBillPurgeDate(_withholdingFromDate) ||
                    !this.ValidateJournalEntryPurgeDate(_withholdingFromDate))
                {
                    this.ThrowPurgeDateValidationException();
                }
            }

            // The annual flag for D3 is worked out again from the options and form id rather than
            // read from _isAnnualForm, though both come from IsPAYGInstallmentAnnualForm.
            if (CheckActivityD3(options, IsPAYGInstallmentAnnualForm(options, formId)))
            {
                // An accrual basis only checks the conversion and journal dates. A cash basis also
                // checks the whole and line-detail purge dates for both sales and purchases.
                if (options.PAYGInstalmentAccountingBasis == BASAccountingBasis.Accrual)
                {
                    if (!ValidateConversionDate(_accountActivityFromDate) || !this.ValidateJournalEntryPurgeDate(_accountActivityFromDate))
                    {
                        this.ThrowPurgeDateValidationException();
                    }
                }
                else if (options.PAYGInstalmentAccountingBasis == BASAccountingBasis.Cash)
                {
                    if (!ValidateConversionDate(_accountActivityFromDate) || !ValidateEntireSaleInvoicePurgeDate(_accountActivityFromDate) ||
                        !ValidateSaleInvoiceLinesPurgeDate(_accountActivityFromDate) || !ValidateEntirePayBillPurgeDate(_accountActivityFromDate) ||
                        !ValidatePayBillLinesPurgeDate(_accountActivityFromDate) || !this.ValidateJournalEntryPurgeDate(_accountActivityFromDate))
                    {
                        this.ThrowPurgeDateValidationException();
                    }
                }
            }

            if (CheckActivityD4(options))
            {
                // WET/LCT is checked against sales invoices and journals only.
                if (!ValidateConversionDate(_wetlctFromDate) || !ValidateEntireSaleInvoicePurgeDate(_wetlctFromDate) ||
                    !this.ValidateJournalEntryPurgeDate(_wetlctFromDate))
                {
                    this.ThrowPurgeDateValidationException();
                }
            }

            if (CheckActivityD6(options))
            {
                // If the GST Accounting Basis is Accrual then there needs to be falls within the conversion date, 
                // PurgeDate and there is no bill or invoice that'll be purged which the logic for this validation is the same as D0 Account activity : GST Adjustments
                if (options.GSTAccountingBasis == BASAccountingBasis.Accrual)
                {
                    if (!ValidateConversionDate(_gstFromDate) || !this.ValidateJournalEntryPurgeDate(_gstFromDate))
                    {
                        this.ThrowPurgeDateValidationException();
                    }
                }

                // If the GST Accounting Basis is Cash then there needs to be falls within the conversion date, 
                // PurgeDate and there is no bill or invoice that'll be purged.  The logic for this validation is the same as in the D0 Account activity : GST Adjustments
                if (options.GSTAccountingBasis == BASAccountingBasis.Cash)
                {
                    if (!ValidateConversionDate(_gstFromDate) || !ValidateEntireSaleInvoicePurgeDate(_gstFromDate) ||
                        !ValidateSaleInvoiceLinesPurgeDate(_gstFromDate) || !ValidateEntirePayBillPurgeDate(_gstFromDate)
                        || !ValidatePayBillLinesPurgeDate(_gstFromDate) || !this.ValidateJournalEntryPurgeDate(_gstFromDate))
                    {
                        this.ThrowPurgeDateValidationException();
                    }
                }
            }

            // Update SendToAccountant Progress on UI
            for (int step = 1; step <= BASLinkExportProgressEventArgs.MaxStep; step++)
            {
                // A new args object is made for each step so any handler can set Cancel. On cancel
                // the loop stops, and the sections already written are still flushed to the
                // stream.
                var baslinkEventArgs = new BASLinkExportProgressEventArgs(step);
                this.InvokeBasLinkExportProgress(baslinkEventArgs);

                if (baslinkEventArgs.Cancel)
                {
                    break;
                }

                // The step number, not the BaslinkSteps label, fixes the section order: H0, H1,
                // H2, H3, H4, H7, then D0 to D6. Some D sections write nothing when their window
                // is absent, so the file can lack those codes.
                switch (step)
                {
                    case BASLinkExportProgressEventArgs.Step1:
                        this.CreateH0Section(options, formId, baslinkFile); // Product Information
                        break;
                    case BASLinkExportProgressEventArgs.Step2:
                        this.CreateH1Section(options, _reportDate, baslinkFile); // Company Information
                        break;
                    case BASLinkExportProgressEventArgs.Step3:
                        this.CreateH2Section(options, baslinkFile); // GST Reporting Information
                        break;
                    case BASLinkExportProgressEventArgs.Step4:
                        this.CreateH3Section(options, baslinkFile); // PAYG Reporting Information
                        break;
                    case BASLinkExportProgressEventArgs.Step5:
                        this.CreateH4Section(options, baslinkFile); // PAYG Installation Reporting Information
                        break;
                    case BASLinkExportProgressEventArgs.Step6:
                        this.CreateH7Section(options, baslinkFile); // FBT Reporting Information
                        break;
                    case BASLinkExportProgressEventArgs.Step7:
                        this.CreateD0Section(options, baslinkFile); // Generating GST Information
                        break;
                    case BASLinkExportProgressEventArgs.Step8:
                        this.CreateD1Section(options, baslinkFile, formId); // Generating PAYG Withholding Information
                        break;
                    case BASLinkExportProgressEventArgs.Step9:
                        this.CreateD2Section(baslinkFile); // Generating PAYG Payroll Withholding Information
                        break;
                    case BASLinkExportProgressEventArgs.Step10:
                        this.CreateD3Section(options, baslinkFile); // Generating PAYG Installation Information
                        break;
                    case BASLinkExportProgressEventArgs.Step11:
                        this.CreateD4Section(options, baslinkFile); // Generating WET & LCT Information
                        break;
                    case BASLinkExportProgressEventArgs.Step12:
                        this.CreateD5Section(baslinkFile); // FBT Reporting Section
                        break;
                    case BASLinkExportProgressEventArgs.Step13:
                        this.CreateD6Section(options, baslinkFile); // Generating FTC Information
                        break;
                }
            }

            baslinkFile.Flush();
        }

        #endregion IBASLinkService Members

        #region BASLink Export Progress

        /// <summary>
        /// BASLink export progress event.
        /// </summary>
        public event BASLinkExportProgress BASLinkExportProgress;

        /// <summary>
        /// Raises BASLinkExportProgress synchronously; with no subscribers nothing happens and the
        /// export cannot be cancelled.
        /// </summary>
        protected virtual void InvokeBasLinkExportProgress(BASLinkExportProgressEventArgs eventArgs)
        {
            if (this.BASLinkExportProgress != null)
            {
                this.BASLinkExportProgress(this, eventArgs);
            }
        }

        #endregion

        /// <summary>
        /// Passes when there is no window or when the window starts on or after ConvertDate; a
        /// window starting one day earlier fails.
        /// </summary>
        private bool ValidateConversionDate(DateTime? sectionDate)
        {
            return !sectionDate.HasValue || sectionDate.Value >= AccountingProperties.ConvertDate;
        }

        /// <summary>
        /// All the purge checks share one rule: true when the company has no such purge date, when
        /// the section has no window, or when the window starts on or after the purge date. This
        /// one uses PurgeDate, checked for journal entries.
        /// </summary>
        private bool ValidateJournalEntryPurgeDate(DateTime? sectionDate)
        {
            return !CompanySettings.PurgeDate.HasValue || !sectionDate.HasValue || sectionDate.Value >= CompanySettings.PurgeDate.Value;
        }

        /// <summary>
        /// Same rule against PurgeSaleDetailsDate.
        /// </summary>
        private bool ValidateSaleInvoiceLinesPurgeDate(DateTime? sectionDate)
        {
            return !CompanySettings.PurgeSaleDetailsDate.HasValue || !sectionDate.HasValue ||
                   sectionDate.Value >= CompanySettings.PurgeSaleDetailsDate.Value;
        }

        /// <summary>
        /// Same rule against PurgeSalesDate.
        /// </summary>
        private bool ValidateEntireSaleInvoicePurgeDate(DateTime? sectionDate)
        {
            return !CompanySettings.PurgeSalesDate.HasValue || !sectionDate.HasValue || sectionDate.Value >= CompanySettings.PurgeSalesDate.Value;
        }

        /// <summary>
        /// Same rule against PurgePurchaseDetailsDate.
        /// </summary>
        private bool ValidatePayBillLinesPurgeDate(DateTime? sectionDate)
        {
            return !CompanySettings.PurgePurchaseDetailsDate.HasValue || !sectionDate.HasValue ||
                   sectionDate.Value >= CompanySettings.PurgePurchaseDetailsDate.Value;
        }

        /// <summary>
        /// Same rule against PurgePurchasesDate.
        /// </summary>
        private bool ValidateEntirePayBillPurgeDate(DateTime? sectionDate)
        {
            return !CompanySettings.PurgePurchasesDate.HasValue || !sectionDate.HasValue || sectionDate.Value >= CompanySettings.PurgePurchasesDate.Value;
        }

        /// <summary>
        /// Every failed date check raises this same BASLinkDatesOutOfRange error on the company,
        /// without naming which section or which date failed.
        /// </summary>
        private void ThrowPurgeDateValidationException()
        {
            //throw the validation exception, date should be inside purge date
            throw new HuxleyValidationException(new List<IValidationResult>
                                                {
                                                    new ValidationResult
                                                    {
                                                        BusinessObject = this.CompanyFileCompany,
                                                        Code = ValidationCodes.BASLinkDatesOutOfRange,
                                                        Severity = Severity.Error,
                                                    }
                                                }, "BASLink Date validation failed.");
        }

        #region Create BASLink Sections

        /// <summary>
        /// Create the H0 section of the BASLink file and adds it to the file
        /// </summary>
        /// <param name="options">BASLink export options</param>
        /// <param name="formId">form ID</param>
        /// <param name="file">stream to the file</param>
        void CreateH0Section(IBASLinkOptions options, int formId, TextWriter file)
        {
            // The last field of H0 is the annual flag. It comes from the chosen form id when there
            // is one, and from the option rules below when the id is ONLY_OPTION.
            bool isAnnualForm;
            int lastMonthOfFiscalYear = AccountingProperties.LastFiscalMonth;

            //Product Section
            file.Write(HEADING_H0 + JOINER);

            // Insert BASLink version
            file.Write(FIELD_BASLINK_VER + JOINER);
            string product;
            // Basics and Standard are written under the same product name; any other product code
            // aborts the export.
            switch (CompanyFile.Licence.ProductProfile.ProductCode)
            {
                case ProductCode.Basics:
                case ProductCode.Standard:
                    product = "VALNEVIK";
                    break;
                case ProductCode.Plus:
                    product = "PLUS";
                    break;
                case ProductCode.Premier:
                    product = "PREMIER";
                    break;
                default:
                    throw new HuxleyServiceException(ExceptionCodes.Exception, "Unknown Product code", CompanyFile.Licence.ProductProfile.ProductCode);
            }
            file.Write(product + JOINER);
            // Version written with three components: major, minor and build.
            file.Write(CompanyFile.Application.Version.ToString(3) + JOINER);

            // IAS/BAS Entity
            if (formId != ONLY_OPTION)
            {
                isAnnualForm = IsFormAnnual(formId);
            }
            else
            {
                // With ONLY_OPTION the form is annual in five cases. The first four have no FBT:
                // Yearly GST in June with no withholding and non-quarterly instalments; the same
                // with quarterly instalments when LastFiscalMonth is not divisible by 3; Never GST
                // at the fiscal year end with no withholding; and Never GST at a fiscal year end
                // not divisible by 3 with quarterly withholding. The fifth is that last case with
                // FBT and either Never or quarterly withholding.
                if ((options.ReportingMonth == MONTH_JUNE && options.GSTReportingFreq == BASGSTReportinFreq.Yearly
                     &&
                     options.PAYGInstallmentRepFreq != BASPAYGInstallmentRepFreq.Quarterly && options.PAYGWithholdingFreq == BASPAYGWithholdingFreq.Never && !options.HasFBTObligations) ||
                    (options.ReportingMonth == MONTH_JUNE && lastMonthOfFiscalYear % 3 != 0 && options.GSTReportingFreq == BASGSTReportinFreq.Yearly &&
                     options.PAYGInstallmentRepFreq == BASPAYGInstallmentRepFreq.Quarterly && options.PAYGWithholdingFreq == BASPAYGWithholdingFreq.Never && !options.HasFBTObligations) ||
                    (options.ReportingMonth == lastMonthOfFiscalYear && options.GSTReportingFreq == BASGSTReportinFreq.Never &&
                     options.PAYGInstallmentRepFreq != BASPAYGInstallmentRepFreq.Quarterly && options.PAYGWithholdingFreq == BASPAYGWithholdingFreq.Never && !options.HasFBTObligations) ||
                    (options.ReportingMonth == lastMonthOfFiscalYear && lastMonthOfFiscalYear % 3 != 0 && options.GSTReportingFreq == BASGSTReportinFreq.Never &&
                     options.PAYGInstallmentRepFreq != BASPAYGInstallmentRepFreq.Quarterly && options.PAYGWithholdingFreq == BASPAYGWithholdingFreq.Quarterly && !options.HasFBTObligations) ||
                    (options.ReportingMonth == lastMonthOfFiscalYear && lastMonthOfFiscalYear % 3 != 0 && options.GSTReportingFreq == BASGSTReportinFreq.Never &&
                     options.PAYGInstallmentRepFreq != BASPAYGInstallmentRepFreq.Quarterly && (options.PAYGWithholdingFreq == BASPAYGWithholdingFreq.Never || options.PAYGWithholdingFreq == BASPAYGWithholdingFreq.Quarterly) && options.HasFBTObligations))
                {
                    isAnnualForm = true;
                }
                else
                {
                    isAnnualForm = false;
                }
            }
            file.Write((isAnnualForm ? VALUE_YES : VALUE_NO) + EOL);

            // Called at the end of every section writer that produces output; the counter it
            // advances is shared by all sections.
            this.UpdateProgress();
        }

        /// <summary>
        /// Create the H1 section of the BASLink file and adds it to the file
        /// </summary>
        /// <param name="options">BASLink export options</param>
        /// <param name="reportDate"></param>
        /// <param name="file">stream to the file</param>
        void CreateH1Section(IBASLinkOptions options, DateTime reportDate, TextWriter file)
        {
            // Matches any single non-digit character; it strips the ABN branch down to its digits,
            // so 0-01 becomes 001.
            var regexDigits = new Regex(@"([^\d])");
            string heading;
            IAccountingProperties accountingProperties = AccountingProperties;

            //Company Information
            file.Write(HEADING_H1 + JOINER);
            // A null name is written as an empty field, and names over 40 characters are cut with
            // Left(40).
            heading = CompanyFileCompany.CompanyName ?? string.Empty;
            file.Write((heading.Length <= 40 ? heading : heading.Left(40)) + JOINER);
            heading = CompanyFileCompany.ABN ?? string.Empty;
            // The ABN is written as stored, without the digit filtering applied to the branch.
            file.Write(heading + JOINER);
            heading = CompanyFileCompany.ABNBranch ?? string.Empty;
            //The ABN Branch should only contain numbers, so any other characters are removed.
            heading = regexDigits.Replace(heading, string.Empty);

            //It should also be validated to a max of 11 characters, prior to export.
            if (heading.Length > 11)
            {
                // The length is checked after the non-digits are removed, so only a branch with
                // more than 11 digits fails, and the failure is wrapped as CannotExportToBASLink.
                throw new HuxleyServiceException(
                    ExceptionCodes.CannotExportToBASLink,
                    new HuxleyValidationException(
                        new ValidationResult(ValidationCodes.StringExceedsMaximumCharacterCount, Severity.Error),
                        "Company ABN Branch field longer than 11", heading));
            }

            file.Write(heading + JOINER);
            // The quoted slashes keep the separator a slash whatever the current culture's date
            // separator is.
            file.Write(reportDate.ToString("dd'/'MM'/'yyyy") + JOINER);
            // Year 1 only carries the month number, so LastFiscalMonth 6 writes the full name of
            // June in the current culture.
            file.Write(new DateTime(1, accountingProperties.LastFiscalMonth, 1).ToString("MMMM") + JOINER);
            file.Write((options.GSTReportingFreq == BASGSTReportinFreq.Never ? VALUE_IAS : VALUE_BAS) + JOINER);
            file.Write(FIELD_POST + JOINER);
            heading = CompanyFileCompany.PhoneNumber ?? string.Empty;

            //the phone number should only have a max of 20 chars
            if (heading.Length > 20)
            {
                // Phone numbers are not trimmed; more than 20 characters stops the export.
                throw new HuxleyServiceException(
                    ExceptionCodes.CannotExportToBASLink,
                    new HuxleyValidationException(
                        new ValidationResult(ValidationCodes.StringExceedsMaximumCharacterCount, Severity.Error),
                        "Company Phone Number field longer than 20", heading));
            }

            file.Write(heading + JOINER);

            // Validate address to a maximum of 255 characters prior to export
            heading = CompanyFileCompany.Address ?? string.Empty;
            // The atomic group takes a CRLF pair as one break, so each address line becomes its
            // own tab-separated field instead of being followed by an empty one.
            var crlf = new Regex(@"(?>\r\n|\r|\n)");
            heading = crlf.Replace(heading, "\t");
            
            // The 255 limit is measured after the breaks have become tabs, so each CRLF counts as
            // one character.
            if (heading.Length > 255)
            {
                throw new HuxleyServiceException(
                    ExceptionCodes.CannotExportToBASLink,
                    new HuxleyValidationException(
                        new ValidationResult(ValidationCodes.StringExceedsMaximumCharacterCount, Severity.Error),
                        "Company Address field longer than 255", heading));
            }

            file.Write(heading + EOL);

            this.UpdateProgress();
        }

        /// <summary>
        /// Create the H2 section of the BASLink file and adds it to the file
        /// </summary>
        /// <param name="options">BASLink export options</param>
        /// <param name="file">stream to the file</param>
        void CreateH2Section(IBASLinkOptions options, TextWriter file)
        {
            //GST Reporting Information
            file.Write(HEADING_H2 + JOINER);
            string heading;
            // Regular GST is written as QUARTERLY; any frequency not listed aborts the export.
            switch (options.GSTReportingFreq)
            {
                case BASGSTReportinFreq.Never:
                    heading = VALUE_NEVER;
                    break;
                case BASGSTReportinFreq.Monthly:
                    heading = VALUE_MONTHLY;
                    break;
                case BASGSTReportinFreq.Regular:
                    heading = VALUE_QUARTERLY;
                    break;
                case BASGSTReportinFreq.Yearly:
                    heading = VALUE_YEARLY;
                    break;
                default:
                    throw new HuxleyServiceException(ExceptionCodes.Exception, "Unknown/unhandled BASGSTReportinFreq value", options.GSTReportingFreq);
            }
            file.Write(heading + JOINER);
            file.Write((options.GSTAccountingBasis == BASAccountingBasis.Cash ? VALUE_CASH : VALUE_ACCRUAL) + JOINER);
            file.Write((options.GSTCalcMethod == BASCalcMethod.DerivedFromAccounts ? VALUE_DERIVED : VALUE_CALCSHEET) + JOINER);
            file.Write((options.IsSimplifiedAccountingMethod ? VALUE_TRUE : VALUE_FALSE) + JOINER);
            // Rates are written with three decimals, so 12.5 becomes 12.500.
            file.Write(String.Format("{0:F3}", options.GSTFreeSalesRate) + JOINER);
            file.Write(String.Format("{0:F3}", options.GSTFreePurchasesRate) + JOINER);
            // The D format writes an enum as its integer value, so the option is written as its
            // own value plus one; an option with value 0 is written as 1.
            file.Write(String.Format("{0:D}", (BASGSTOption)(options.GSTOption + 1)) + JOINER);
            // Dividing by PRECISE_ONE strips trailing zeros before G formatting, so the amount has
            // no fixed number of decimals.
            file.Write(String.Format("{0:G}", options.GSTInstalmentAmount / PRECISE_ONE) + JOINER);
            file.Write((options.IsClaimFuelTaxCredits ? VALUE_TRUE : VALUE_FALSE) + EOL);

            this.UpdateProgress();
        }

        /// <summary>
        /// Create the H3 section of the BASLink file and adds it to the file
        /// </summary>
        /// <param name="options">BASLink export options</param>
        /// <param name="file">stream to the file</param>
        void CreateH3Section(IBASLinkOptions options, TextWriter file)
        {
            //PAYG Reporting Information
            file.Write(HEADING_H3 + JOINER);
            string heading;
            // Withholding has no Yearly value here; any frequency outside these three aborts the
            // export.
            switch (options.PAYGWithholdingFreq)
            {
                case BASPAYGWithholdingFreq.Never:
                    heading = VALUE_NEVER;
                    break;
                case BASPAYGWithholdingFreq.Monthly:
                    heading = VALUE_MONTHLY;
                    break;
                case BASPAYGWithholdingFreq.Quarterly:
                    heading = VALUE_QUARTERLY;
                    break;
                default:
                    throw new HuxleyServiceException(ExceptionCodes.Exception, "Unknown/unhandled BASPAYGWithholdingFreq value", options.PAYGWithholdingFreq);
            }
            file.Write(heading + JOINER);
            // The withholding basis is always written as CASH, whatever the options hold.
            file.Write(VALUE_CASH + EOL);

            this.UpdateProgress();
        }

        /// <summary>
        /// Create the H4 section of the BASLink file and adds it to the file
        /// </summary>
        /// <param name="options">BASLink export options</param>
        /// <param name="file">stream to the file</param>
        void CreateH4Section(IBASLinkOptions options, TextWriter file)
        {
            //PAYG Installment reporting information
            file.Write(HEADING_H4 + JOINER);
            string heading;
            // Any instalment frequency outside these three aborts the export.
            switch (options.PAYGInstallmentRepFreq)
            {
                case BASPAYGInstallmentRepFreq.Quarterly:
                    heading = VALUE_QUARTERLY;
                    break;
                case BASPAYGInstallmentRepFreq.Yearly:
                    heading = VALUE_YEARLY;
                    break;
                case BASPAYGInstallmentRepFreq.Never:
                    heading = VALUE_NEVER;
                    break;
                default:
                    throw new HuxleyServiceException(ExceptionCodes.Exception, "Unknown/unhandled BASPAYGInstallmentRepFreq value", options.PAYGInstallmentRepFreq);
            }
            file.Write(heading + JOINER);
            file.Write((options.PAYGInstalmentAccountingBasis == BASAccountingBasis.Cash ? VALUE_CASH : VALUE_ACCRUAL) + JOINER);
            // Same value-plus-one encoding as the GST option in H2.
            file.Write(String.Format("{0:D}", (BASPAYGInstalmentOption)(options.PAYGInstalmentOption + 1)) + JOINER);
            // Instalment rate with two decimals.
            file.Write(String.Format("{0:F2}", options.PAYGInstalmentRate) + JOINER);
            file.Write(String.Format("{0:G}", options.PAYGInstalmentAmount / PRECISE_ONE) + EOL);

            this.UpdateProgress();
        }

        /// <summary>
        /// Create the H7 section of the BASLink file and adds it to the file
        /// </summary>
        /// <param name="options">BASLink export options</param>
        /// <param name="file">stream to the file</param>
        void CreateH7Section(IBASLinkOptions options, TextWriter file)
        {
            //FBT Reporting Information
            file.Write(HEADING_H7 + JOINER);
            // FBT is written as QUARTERLY whenever the company has FBT obligations, and as NEVER
            // otherwise.
            file.Write((options.HasFBTObligations ? VALUE_QUARTERLY : VALUE_NEVER) + JOINER);
            file.Write(String.Format("{0:G}", options.FBTInstalmentAmount / PRECISE_ONE) + EOL);

            this.UpdateProgress();
        }

        /// <summary>
        /// Create the D0 section of the BASLink file and adds it to the file
        /// </summary>
        /// <param name="options">BASLink export options</param>
        /// <param name="file">stream to the file</param>
        void CreateD0Section(IBASLinkOptions options, TextWriter file)
        {
            // Writes nothing, and skips UpdateProgress, unless GST is due this month and a GST
            // window was set; the sections after it then report against a lower count.
            if (CheckActivityD0(options) && _gstFromDate.HasValue)
            {
                // The last argument asks for accrual figures; a cash basis passes false.
                IGSTReport report = ReportRunnerService.GetGSTReport(_gstFromDate.Value, _reportDate, options.Is13PeriodUsed, options.GSTAccountingBasis == BASAccountingBasis.Accrual);

                IEnumerable<ITaxCode> taxCodes;
                // A cash basis lists tax codes in code order, while accrual keeps the order in
                // which TaxCodes returns them.
                if (options.GSTAccountingBasis != BASAccountingBasis.Accrual)
                {
                    IEnumerable<ITaxCode> sortedTaxCodes = TaxCodes.OrderBy(l => l.Code);
                    taxCodes = sortedTaxCodes;
                }
                else
                {
                    taxCodes = TaxCodes;
                }

                foreach (ITaxCode taxCode in taxCodes)
                {
                    // Exempt codes are skipped before GetTaxType can reject them, and a code
                    // appears only if the report holds a sale, purchase, collected or paid figure
                    // for it.
                    if (taxCode.CodeType != TaxCodeType.Exempt && (report.HasSaleValue(taxCode.Id) || report.HasPurchaseValue(taxCode.Id) || report.HasTaxCollected(taxCode.Id) || report.HasTaxPaid(taxCode.Id)))
                    {
                        IDictionary<Double, Decimal> saleValues = report.GetSaleValueGroupedByTaxRate(taxCode.Id);
                        IDictionary<Double, Decimal> purchaseValues = report.GetPurchaseValueGroupedByTaxRate(taxCode.Id);
                        IDictionary<Double, Decimal> taxCollected = report.GetTaxCollectedGroupedByTaxRate(taxCode.Id);
                        IDictionary<Double, Decimal> taxPaid = report.GetTaxPaidGroupedByTaxRate(taxCode.Id);

                        // Each rate used by any of the four figure sets gives one line, in order
                        // of first appearance across sales, purchases, collected and paid. A code
                        // with sales at 10 and purchases at 10 and 0 gives two lines. The keys are
                        // doubles, so rates must be exactly equal to share a line.
                        IEnumerable<Double> rates =
                            saleValues.Keys.Concat(purchaseValues.Keys)
                                      .Concat(taxCollected.Keys)
                                      .Concat(taxPaid.Keys)
                                      .Distinct();

                        foreach (Double rate in rates)
                        {
                            file.Write(HEADING_D0 + JOINER);
                            file.Write(taxCode.Code + JOINER);
                            file.Write(taxCode.Description + JOINER);
                            file.Write(GetTaxType(taxCode) + JOINER);
                            file.Write(GetFormattedTaxCollectedAccount(taxCode) + JOINER);
                            file.Write(GetFormattedTaxPaidAccount(taxCode) + JOINER);
                            // Withholding codes have their rate negated, and every rate is written
                            // with four decimals, so a withholding rate of 20 is written as
                            // -20.0000.
                            file.Write(String.Format("{0:F4}", taxCode.IsWithholding ? -rate : rate) + JOINER);
                            // A figure missing for this rate is written as 0.00 through
                            // GetValueOrZeroByKey.
                            file.Write(RoundAndFormatDecimalValue(GetValueOrZeroByKey(saleValues, rate)) + JOINER);
                            file.Write(RoundAndFormatDecimalValue(GetValueOrZeroByKey(purchaseValues, rate)) + JOINER);
                            file.Write(RoundAndFormatDecimalValue(GetValueOrZeroByKey(taxCollected, rate)) + JOINER);
                            file.Write(RoundAndFormatDecimalValue(GetValueOrZeroByKey(taxPaid, rate)) + EOL);
                        }
                    }
                }

                this.UpdateProgress();
            }
        }

        /// <summary>PAYG Withholding Reporting Section</summary>
        /// <param name="options">BASLink export options</param>
        /// <param name="file">BASLink file.</param>
        /// <param name="formId">id of the form</param>
        private void CreateD1Section(IBASLinkOptions options, TextWriter file, int formId)
        {
            // Needs withholding due this month and a withholding window; otherwise nothing is
            // written and progress is not advanced.
            if (CheckActivityD1D2(options) && _withholdingFromDate.HasValue)
            {
                // When the chosen form id is annual, this section writes nothing and skips
                // UpdateProgress; with ONLY_OPTION it always continues.
                if (IsPAYGWitholdingsAnnualForm(formId))
                {
                    return;
                }
                // Withholding figures are always taken on a cash basis here, the same basis that
                // H3 writes.
                IGSTReport report = ReportRunnerService.GetGSTReport(_withholdingFromDate.Value, _reportDate, options.Is13PeriodUsed, false);

                IEnumerable<ITaxCode> sortedTaxCodes = TaxCodes.OrderBy(l => l.Code);

                foreach (ITaxCode tc in sortedTaxCodes)
                {
                    // Only non-exempt withholding codes that have a purchase or paid figure are
                    // listed, in code order.
                    if (tc.CodeType != TaxCodeType.Exempt && tc.IsWithholding)
                    {
                        if (report.HasPurchaseValue(tc.Id) ||
                            report.HasTaxPaid(tc.Id))
                        {
                            IDictionary<Double, Decimal> taxPaid = report.GetTaxPaidGroupedByTaxRate(tc.Id);
                            IDictionary<Double, Decimal> purchaseValues = report.GetPurchaseValueGroupedByTaxRate(tc.Id);

                            // Unlike D0, the rates here are sorted ascending.
                            IEnumerable<Double> rates =
                                taxPaid.Keys.Concat(purchaseValues.Keys).Distinct().OrderBy(t => t);

                            foreach (Double rate in rates)
                            {
                                file.Write(HEADING_D1 + JOINER);
                                file.Write(tc.Code + JOINER);
                                file.Write(tc.Description + JOINER);
                                file.Write(GetTaxType(tc) + JOINER);
                                file.Write(GetFormattedTaxCollectedAccount(tc) + JOINER);
                                file.Write(GetFormattedTaxPaidAccount(tc) + JOINER);
                                file.Write(String.Format("{0:F4}", tc.IsWithholding ? -rate : rate) + JOINER);

                                Decimal taxPaidVal = GetValueOrZeroByKey(taxPaid, rate);
                                // The first amount is the purchase value less the tax paid at that
                                // rate, so purchases of 1000 with 200 paid are written as 800.00
                                // and then 200.00.
                                Decimal withholdingsVal = GetValueOrZeroByKey(purchaseValues, rate) - taxPaidVal;

                                file.Write(RoundAndFormatDecimalValue(withholdingsVal) + JOINER);
                                file.Write(RoundAndFormatDecimalValue(taxPaidVal) + EOL);
                            }
                        }
                    }
                }

                this.UpdateProgress();
            }
        }

        /// <summary>
        /// Keys run from 10 to 80 for the eight types handled here, in the order listed below. Any
        /// other type gets its enum value plus 100, which puts it after them for any non-negative
        /// enum value. Multiplying by 10000 keeps the relative order, and accounts of one type are
        /// then ordered by identifier in SortPostableAccounts.
        /// </summary>
        private static int GetD3AccountOrder(IAccount account)
        {
            // API Accounts have a Huxley account Type enum.  This enum
            // does not sort Accounts in the order of:
            //      - byTaxReturnLine
            //            - Income
            //            - COS
            //            - Expense
            //            - OtherIncome
            //            - OtherExpense
            //            - Asset
            //            - Liability
            //            - Equity
            //            - StatisticalAccount
            // This is important as D3 / Account Activity expects postable Accounts
            // to be output in byTaxReturnLine order.
            int accountOrderNumber;
            switch (account.AccountType)
            {
                case AccountType.Income:
                    accountOrderNumber = 10;
                    break;
                case AccountType.COS:
                    accountOrderNumber = 20;
                    break;
                case AccountType.Asset:
                    accountOrderNumber = 60;
                    break;
                case AccountType.Liability:
                    accountOrderNumber = 70;
                    break;
                case AccountType.Equity:
                    accountOrderNumber = 80;
                    break;
                case AccountType.Expense:
                    accountOrderNumber = 30;
                    break;
                case AccountType.OtherIncome:
                    accountOrderNumber = 40;
                    break;
                case AccountType.OtherExpense:
                    accountOrderNumber = 50;
                    break;
                default:
                    accountOrderNumber = (int)account.AccountType + 100;
                    break;
            }

            return accountOrderNumber * 10000;
        }

        /// <summary>Account Activity Legacy Reporting Section</summary>
        /// <param name="options">BASLink export options</param>
        private void CreateD3Section(IBASLinkOptions options, TextWriter file)
        {
            // Without an instalment window no report is run, yet every postable account is still
            // listed, each with 0.00 activity.
            IAccountTransactionsReport transactionsReport = null;
            if (_accountActivityFromDate.HasValue)
            {
                // The basis follows the PAYG instalment setting, and the small business entity
                // concession preferences are passed through to the report.
                transactionsReport = ReportRunnerService.GetAccountTransactionsReport(
                    _accountActivityFromDate.Value,
                    _reportDate,
                    options.Is13PeriodUsed,
                    options.PAYGInstalmentAccountingBasis == BASAccountingBasis.Accrual,
                    CompanyPreferences.UseSmallBusinessEntityConcessions,
                    CompanyPreferences.SmallBusinessEntityConcessionDate);
            }

            // BASLINK is expecting data in BAS account order (and not Account Number order)
            // so we need to sort the postableAccounts went producing the D3 are of the report.
            foreach (IAccount account in SortPostableAccounts(transactionsReport))
            {
                file.Write(HEADING_D3 + JOINER);
                file.Write(GetFormattedAccountNumber(account) + JOINER);
                // Account names longer than 30 characters are cut with Left(30).
                file.Write(account.AccountName.Left(30) + JOINER);

                decimal activity = Decimal.Zero;
                // Only income and cost of sales accounts carry an amount; every other account is
                // written with 0.00.
                if (account.AccountType == AccountType.Income || account.AccountType == AccountType.COS)
                {
                    if (transactionsReport != null)
                    {
                        activity = transactionsReport.GetAccountActivity(account.Id);
                    }
                }

                file.Write(RoundAndFormatDecimalValue(activity));
                file.Write(EOL);
            }

            this.UpdateProgress();
        }

        /// <summary>
        /// Sorts postableAccounts by their accountType then their account identifier, will sort by BAS Account order if transactionsReport is provided
        /// D3 BASLink logic is expecting data in BAS account order
        /// </summary>
        /// <param name="transactionsReport"></param>
        /// <returns></returns>
        internal IOrderedEnumerable<IAccount> SortPostableAccounts(IAccountTransactionsReport transactionsReport)
        {
            // With no report the raw AccountType value orders the accounts; with a report
            // GetD3AccountOrder does. In both cases identifiers break ties.
            return (transactionsReport == null ? this.PostableAccounts.OrderBy(a => a.AccountType) : this.PostableAccounts.OrderBy(GetD3AccountOrder)).ThenBy(a => a.Identifier);
        }

        /// <summary>Create the D4 (WET & LCT) section of the BASLink file and adds it to the file</summary>
        /// <param name="options">BASLink export options</param>
        /// <param name="file">BASLink file.</param>
        private void CreateD4Section(IBASLinkOptions options, TextWriter file)
        {
            // Skipped, together with its progress step, unless the company has FBT obligations,
            // reports GST and has a WET/LCT window.
            if (CheckActivityD4(options) && _wetlctFromDate.HasValue)
            {
                IGSTReport report = ReportRunnerService.GetGSTReport(_wetlctFromDate.Value, _reportDate, options.Is13PeriodUsed, options.GSTAccountingBasis == BASAccountingBasis.Accrual);

                IEnumerable<ITaxCode> taxCodes;
                if (options.GSTAccountingBasis != BASAccountingBasis.Accrual)
                {
                    IEnumerable<ITaxCode> sortedTaxCodes = TaxCodes.OrderBy(l => l.Code);
                    taxCodes = sortedTaxCodes;
                }
                else
                {
                    taxCodes = TaxCodes;
                }

                foreach (ITaxCode taxCode in taxCodes)
                {
                    // Only sales tax and luxury car tax codes with a sale or collected figure are
                    // written. Each gets one line at the code's own rate, rather than one line per
                    // rate found in the report.
                    if (taxCode.CodeType != TaxCodeType.Exempt && (taxCode.CodeType == TaxCodeType.SalesTax || taxCode.CodeType == TaxCodeType.LuxuryCarTax) && (report.HasSaleValue(taxCode.Id) || report.HasTaxCollected(taxCode.Id)))
                    {
                        Decimal saleValue = report.GetSaleValue(taxCode.Id);
                        Decimal taxCollected = report.GetTaxCollected(taxCode.Id);

                        file.Write(HEADING_D4 + JOINER);
                        file.Write(taxCode.Code + JOINER);
                        file.Write(taxCode.Description + JOINER);
                        file.Write(GetTaxType(taxCode) + JOINER);
                        file.Write(GetFormattedTaxCollectedAccount(taxCode) + JOINER);
                        file.Write(GetFormattedTaxPaidAccount(taxCode) + JOINER);
                        file.Write(String.Format("{0:F4}", taxCode.IsWithholding ? -taxCode.Rate : taxCode.Rate) + JOINER);
                        file.Write(RoundAndFormatDecimalValue(saleValue) + JOINER);
                        // The purchase and paid columns are always zero in this section.
                        file.Write(RoundAndFormatDecimalValue(Decimal.Zero) + JOINER);
                        file.Write(RoundAndFormatDecimalValue(taxCollected) + JOINER);
                        file.Write(RoundAndFormatDecimalValue(Decimal.Zero) + EOL);
                    }
                }

                this.UpdateProgress();
            }
        }

        /// <summary>
        /// Create the D5 section of the BASLink file and adds it to the file
        /// </summary>
        /// <param name="file">stream to the file</param>
        void CreateD5Section(TextWriter file)
        {
            //FBT Reporting Section
            foreach (ITaxCode taxCode in TaxCodes.OrderBy(a => a.Code))
            {
                // Every non-exempt code gets a line in code order with four zero amounts, whatever
                // the options. This section is always written and always advances progress.
                if (taxCode.CodeType != TaxCodeType.Exempt)
                {
                    file.Write(HEADING_D5 + JOINER);
                    file.Write(taxCode.Code + JOINER);
                    file.Write(taxCode.Description + JOINER);
                    file.Write(GetTaxType(taxCode) + JOINER);
                    file.Write(GetFormattedTaxCollectedAccount(taxCode) + JOINER);
                    file.Write(GetFormattedTaxPaidAccount(taxCode) + JOINER);
                    file.Write(String.Format("{0:F4}", taxCode.IsWithholding ? -taxCode.Rate : taxCode.Rate) + JOINER);
                    file.Write(VALUE_ZERO_2_DP + JOINER);
                    file.Write(VALUE_ZERO_2_DP + JOINER);
                    file.Write(VALUE_ZERO_2_DP + JOINER);
                    file.Write(VALUE_ZERO_2_DP + EOL);
                }
            }
            this.UpdateProgress();
        }

        /// <summary>
        /// Reports _basLinkCount * 100 / 13 with integer division, so the first call reports 7 and
        /// the thirteenth 100, each with the matching BaslinkSteps label.
        /// </summary>
        private void UpdateProgress()
        {
            // Invoke Progress Event for SendToAccountant
            if (this._sendToAccountantProgress != null)
            {
                // Anything thrown while reporting, including by the handler, is swallowed so
                // progress reporting cannot stop the export; the counter still advances
                // afterwards.
                try
                {
                    this._sendToAccountantProgress(this, new SendToAccountantProgressEventArgs(_basLinkCount * 100 / NUMBER_OF_STEPS_BASLINK, BaslinkSteps[_basLinkCount - 1]));
                }
                catch
                {
                    // Ignore any exception thrown
                }
            }

            _basLinkCount++;
        }

        /// <summary>
        /// Creates the D6 Section of the BASLink file with the given <paramref name="options"/> and adds it to the <paramref name="file"/>.
        /// </summary>
        /// <param name="options">The options for BASLink.</param>
        /// <param name="file">The file to add the D6 section to.</param>
        private void CreateD6Section(IBASLinkOptions options, TextWriter file)
        {
            // Two separate early returns skip both the section and its progress step: no fuel tax
            // credits due this month, or no window set.
            if (!CheckActivityD6(options))
            {
                return;
            }

            if (!_ftcFromDate.HasValue)
            {
                return;
            }

            // Activity here follows the GST basis, unlike D3, which follows the instalment basis.
            IAccountTransactionsReport transactionsReport = ReportRunnerService.GetAccountTransactionsReport(
                _ftcFromDate.Value,
                _reportDate,
                options.Is13PeriodUsed,
                options.GSTAccountingBasis == BASAccountingBasis.Accrual,
                CompanyPreferences.UseSmallBusinessEntityConcessions,
                CompanyPreferences.SmallBusinessEntityConcessionDate);

            // Accounts are taken in the order PostableAccounts returns them, without the sorting
            // used for D3, and only income and cost of sales accounts are written.
            foreach (IAccount account in this.PostableAccounts)
            {
                if (account.AccountType == AccountType.Income || account.AccountType == AccountType.COS)
                {
                    file.Write(HEADING_D6 + JOINER);
                    file.Write(GetFormattedAccountNumber(account) + JOINER);
                    file.Write(account.AccountName.Left(30) + JOINER);
                    file.Write(RoundAndFormatDecimalValue(transactionsReport.GetAccountActivity(account.Id)));
                    file.Write(EOL);
                }
            }

            this.UpdateProgress();
        }

        #endregion Create BASLink Sections

        #region Support Methods - shared

        /// <summary>
        /// Gets the tax type string based upon the type of TaxCode
        /// </summary>
        /// <param name="taxCode">taxCode</param>
        /// <returns>tax type as a string</returns>
        static string GetTaxType(ITaxCode taxCode)
        {
            // Maps a code type to the text for the tax type column. Exempt and any other type not
            // listed throw, which is why every caller filters Exempt codes first.
            string value;
            switch (taxCode.CodeType)
            {
                case TaxCodeType.ImportDuty:
                    value = VALUE_TAX_IMPORT_DUTY;
                    break;
                case TaxCodeType.SalesTax:
                    value = VALUE_TAX_SALES_TAX;
                    break;
                case TaxCodeType.GSTVAT:
                    value = VALUE_TAX_GST_VAT;
                    break;
                case TaxCodeType.InputTaxed:
                    value = VALUE_TAX_INPUT_TAXED;
                    break;
                case TaxCodeType.LuxuryCarTax:
                    value = VALUE_TAX_LUXURY_CAR;
                    break;
                case TaxCodeType.VoluntaryWithholdings:
                    value = VALUE_TAX_WITHHOLDINGS;
                    break;
                case TaxCodeType.NoABNTFN:
                    value = VALUE_TAX_NO_ABN_TFN;
                    break;
                default:
                    throw new HuxleyServiceException(ExceptionCodes.Exception, "Unknown/unhandled TaxCodeType value", taxCode.CodeType);
            }

            return value;
        }

        #endregion

        #region Support Methods & related items

        /// <summary>
        /// Created on first use and then cached for the life of this service instance, like the
        /// other lazily loaded properties below.
        /// </summary>
        private ITaxCodeService TaxCodeService
        {
            get
            {
                return this._taxCodeService ??
                       (this._taxCodeService = this.CompanyFile.Application.CreateService<ITaxCodeService>(this.CompanyFile));
            }
        }
        ITaxCodeService _taxCodeService;

        private IAccountService AccountService
        {
            get
            {
                return this._accountService ??
                       (this._accountService = this.CompanyFile.Application.CreateService<IAccountService>(this.CompanyFile));
            }
        }
        IAccountService _accountService;

        /// <summary>
        /// Map from account id to account identifier, built once on the first lookup from all
        /// accounts and never refreshed afterwards.
        /// </summary>
        IDictionary<int, string> _formattedAccountNumberByAccount;

        /// <summary>
        /// A null id gives an empty string. The first non-null id loads all accounts through the
        /// IAccount overload; an id not in that set throws KeyNotFoundException, and duplicate ids
        /// would make ToDictionary throw.
        /// </summary>
        string GetFormattedAccountNumber(int? accountId)
        {
            if (accountId.HasValue)
            {
                if (_formattedAccountNumberByAccount == null)
                {
                    _formattedAccountNumberByAccount = this.AccountService.GetAllItems().ToDictionary(a => a.Id, GetFormattedAccountNumber);
                }
                return _formattedAccountNumberByAccount[accountId.Value];
            }
            return string.Empty;
        }

        /// <summary>
        /// The cast throws InvalidCastException for a category that is not an IPayrollCategory.
        /// </summary>
        string GetFormattedAccountNumber(IPayrollCategoryBase payrollCategoryBase)
        {
            return GetFormattedAccountNumber(((IPayrollCategory)payrollCategoryBase).AccountId);
        }

        /// <summary>
        /// Import duty and input taxed codes leave the collected account column blank. The other
        /// handled types write their collected account identifier, or blank when none is set.
        /// </summary>
        string GetFormattedTaxCollectedAccount(ITaxCode taxCode)
        {
            switch (taxCode.CodeType)
            {
                case TaxCodeType.ImportDuty:
                case TaxCodeType.InputTaxed:
                    return VALUE_BLANK;
                case TaxCodeType.SalesTax:
                case TaxCodeType.GSTVAT:
                case TaxCodeType.LuxuryCarTax:
                case TaxCodeType.VoluntaryWithholdings:
                case TaxCodeType.NoABNTFN:
                    return taxCode.CollectedAccountId.HasValue ? GetFormattedAccountNumber(taxCode.CollectedAccountId.Value) : VALUE_BLANK;
                default:
                    throw new HuxleyServiceException(ExceptionCodes.Exception, "Unknown/unhandled TaxCodeType value", taxCode.CodeType);
            }
        }

        /// <summary>
        /// Sales tax, input taxed and luxury car tax codes leave the paid account column blank. The
        /// other handled types write their paid account identifier, or blank when none is set.
        /// </summary>
        string GetFormattedTaxPaidAccount(ITaxCode taxCode)
        {
            switch (taxCode.CodeType)
            {
                case TaxCodeType.SalesTax:
                case TaxCodeType.InputTaxed:
                case TaxCodeType.LuxuryCarTax:
                    return VALUE_BLANK;
                case TaxCodeType.ImportDuty:
                case TaxCodeType.GSTVAT:
                case TaxCodeType.VoluntaryWithholdings:
                case TaxCodeType.NoABNTFN:
                    return taxCode.PaidAccountId.HasValue ? GetFormattedAccountNumber(taxCode.PaidAccountId.Value) : VALUE_BLANK;
                default:
                    throw new HuxleyServiceException(ExceptionCodes.Exception, "Unknown/unhandled TaxCodeType value", taxCode.CodeType);
            }
        }

        /// <summary>
        /// Has the company file got activity in the quarter the month falls in
        /// </summary>
        /// <param name="month"></param>
        /// <returns></returns>
        bool IsEndOfFYQuarterCompanyFile(int month)
        {
            int lastMonthOfFiscalYear = AccountingProperties.LastFiscalMonth;

            // A month ends a fiscal quarter when its distance from LastFiscalMonth is a multiple
            // of three; adding 12 keeps the sum positive. With LastFiscalMonth 6, month 9 gives 15
            // (true) and month 8 gives 14 (false); with LastFiscalMonth 5, month 8 gives 15
            // (true).
            return ((MONTH_DECEMBER - lastMonthOfFiscalYear + month) % 3 == 0);
        }

        /// <summary>
        /// Has the company file end of fiscal year quarter
        /// </summary>
        /// <param name="month"></param>
        /// <returns></returns>
        bool IsEndOfFYQuarterAto(short month)
        {
            // March, September and December are always quarter ends. June counts as one only when
            // _isAnnualForm is false, because on the annual form June ends the year instead.
            switch (month)
            {
                case MONTH_MARCH:
                case MONTH_SEPTEMBER:
                case MONTH_DECEMBER:
                    return true;
                default:
                    return (month == MONTH_JUNE && !_isAnnualForm);
            }
        }

        /// <summary>
        /// Has company file ended fiscal year
        /// </summary>
        /// <param name="month"></param>
        /// <returns></returns>
        bool IsEndOfFYAto(short month)
        {
            // The answer depends on whichever annual flag CreateBASLinkFile stored most recently.
            return (month == MONTH_JUNE && _isAnnualForm);
        }

        /// <summary>
        /// Gets the beginning of the year from the given <see cref="DateTime" /> <paramref name="dt" />.
        /// </summary>
        /// <param name="dt">The given date.</param>
        /// <returns>The first day of the year of the given date.</returns>
        private static DateTime BeginningOfYear(DateTime dt)
        {
            // Moves back one year and forward one month before GetFirstDayOfThisMonth is applied,
            // so a report date of 30 June becomes 30 July of the previous year. The window then
            // starts in that July and runs twelve months to the report date.
            return DateUtility.GetFirstDayOfThisMonth(dt.AddYears(-1).AddMonths(1));
        }

        /// <summary>
        /// Gets the beginning of the quarter from the given <see cref="DateTime" /> <paramref name="dt" />.
        /// </summary>
        /// <param name="dt">The given date.</param>
        /// <returns>The first date of the quarter of the given date.</returns>
        private static DateTime BeginningOfQuarter(DateTime dt)
        {
            // Going back two months from the last day of a quarter lands in its first month, so a
            // 30 September report date gives a window starting in July.
            return DateUtility.GetFirstDayOfThisMonth(dt.AddMonths(-2));
        }

        /// <summary>
        /// is the form the PAYG installment annual form
        /// </summary>
        /// <param name="options"></param>
        /// <param name="formId"></param>
        /// <returns></returns>
        bool IsPAYGInstallmentAnnualForm(IBASLinkOptions options, int formId)
        {
            // With ONLY_OPTION the instalment form is annual only in LastFiscalMonth with Yearly
            // instalments.
            if (formId == ONLY_OPTION)
            {
                int lastMonthOfFiscalYear = AccountingProperties.LastFiscalMonth;
                return (options.ReportingMonth == lastMonthOfFiscalYear &&
                        options.PAYGInstallmentRepFreq == BASPAYGInstallmentRepFreq.Yearly);
            }


            return IsFormAnnual(formId);
        }

        bool IsGSTReportingAnnualForm(IBASLinkOptions options, int formId)
        {
            // With ONLY_OPTION the GST form is annual whenever GST is Yearly, whatever the month.
            // The value only matters in June, because IsEndOfFYAto and IsEndOfFYQuarterAto consult
            // it only for that month.
            if (formId == ONLY_OPTION)
            {
                return options.GSTReportingFreq == BASGSTReportinFreq.Yearly;
            }

            return IsFormAnnual(formId);
        }
        
        /// <summary>
        /// is the form the PAYG Withholding annual form
        /// </summary>
        /// <param name="formId"></param>
        /// <returns></returns>
        bool IsPAYGWitholdingsAnnualForm(int formId)
        {
            // With ONLY_OPTION withholding is never treated as annual, so D1 is not skipped on
            // that account.
            if (formId == ONLY_OPTION)
            {
                return false;
            }

            return IsFormAnnual(formId);

        }

        #region Checkers

        /// <summary>
        /// Loaded once on first use; D3 and D6 both iterate this same cached list.
        /// </summary>
        IEnumerable<IAccount> PostableAccounts
        {
            get
            {
                return _postableAccounts ??
                       (_postableAccounts = AccountService.GetPostableAccounts());
            }
        }
        IList<IAccount> _postableAccounts;

        /// <summary>
        /// The preferences are cast to IIntCompanyPreferences, so a different type returned by the
        /// service throws InvalidCastException.
        /// </summary>
        IIntCompanyPreferences CompanyPreferences
        {
            get
            {
                return this._companyPreferences ??
                       (this._companyPreferences =
                        (IIntCompanyPreferences)
                        this.CompanyFile.Application.CreateService<ICompanyPreferencesService>(this.CompanyFile)
                            .GetPreferences());
            }
        }
        IIntCompanyPreferences _companyPreferences;

        IReportRunnerService ReportRunnerService
        {
            get
            {
                return this._reportRunnerService ??
                       (this._reportRunnerService = this.CompanyFile.Application.CreateService<IReportRunnerService>(this.CompanyFile));
            }
        }
        IReportRunnerService _reportRunnerService;

        ICompanyService CompanyService
        {
            get
            {
                return this._companyService ??
                       (this._companyService = this.CompanyFile.Application.CreateService<ICompanyService>(this.CompanyFile));
            }
        }
        ICompanyService _companyService;
        
        IBASLinkOptionsService BasLinkOptionsService
        {
            get
            {
                return this._basLinkOptionsService ??
                       (this._basLinkOptionsService = this.CompanyFile.Application.CreateService<IBASLinkOptionsService>(this.CompanyFile));
            }
        }
        IBASLinkOptionsService _basLinkOptionsService;
        
        /// <summary>
        /// Cached from the company file on first access; LastFiscalMonth and ConvertDate are read
        /// from it throughout this class.
        /// </summary>
        IAccountingProperties AccountingProperties
        {
            get
            {
                return this._accountingProperties ?? (this._accountingProperties = this.CompanyFile.AccountingProperties);
            }
        }
        IAccountingProperties _accountingProperties;

        /// <summary>
        /// Supplies the purge dates read by the date checks; the cast to IIntCompanySettings throws
        /// if the service returns another type.
        /// </summary>
        IIntCompanySettings CompanySettings
        {
            get
            {
                return this._companySettings ??
                       (this._companySettings =
                        (IIntCompanySettings)
                        this.CompanyFile.Application.CreateService<ICompanySettingsService>(this.CompanyFile).GetSettings());
            }
        }
        IIntCompanySettings _companySettings;

        /// <summary>
        /// The company whose name, ABN, branch, phone and address go into H1, and which the
        /// validation errors point at.
        /// </summary>
        ICompany CompanyFileCompany
        {
            get
            {
                return this._companyFileCompany ??
                       (this._companyFileCompany = this.CompanyFile.Company);
            }
        }
        ICompany _companyFileCompany;

        /// <summary>
        /// Tax codes in service order, fetched once; D0 and D4 keep this order on an accrual basis.
        /// </summary>
        IEnumerable<ITaxCode> TaxCodes
        {
            get
            {
                return this._taxCodes ??
                       (this._taxCodes = this.TaxCodeService.GetAllItems());
            }
        }
        IEnumerable<ITaxCode> _taxCodes;

        /// <summary>
        /// Writes one D2 line per category of the given type, in description order. Each line holds
        /// the description, the group text given by the caller, the account number from
        /// getAccountNumberByCategory, and the sum of the activity amounts for that category id. A
        /// category with no activity is written as 0.00, and a new service is created on each call.
        /// </summary>
        void WriteD2LinesToFile<TAggregate, TServ>(TextWriter file, 
            string categoryGroupDescription, 
            Func<int, IEnumerable<IPayrollCategoryReportActivity>> getCategoryActivityByCategoryId,
            Func<IPayrollCategoryBase, string> getAccountNumberByCategory)
            where TAggregate : class, IPayrollCategoryBase
            where TServ : IBusinessObjectService<TAggregate>
        {
            TServ service = this.CompanyFile.Application.CreateService<TServ>(this.CompanyFile);

            foreach (TAggregate category in service.GetAllItems().OrderBy(t=>t.Description))
            {
                IEnumerable<IPayrollCategoryReportActivity> activities = getCategoryActivityByCategoryId(category.Id);

                file.Write(HEADING_D2 + JOINER);
                file.Write(category.Description + JOINER);
                file.Write(categoryGroupDescription + JOINER);
                file.Write(getAccountNumberByCategory(category) + JOINER);
                file.Write(RoundAndFormatDecimalValue(activities.Sum(t => t.Amount)) + EOL);
            }
        }

        /// <summary>
        /// Write wages lines to D2 section, handling additional checks about unused leave balances
        /// </summary>
        /// <param name="file">stream to the file</param>
        /// <param name="getCategoryActivityByCategoryId">A function that returns an enumerable set of <see cref="IPayrollCategoryReportActivity"/> for the specified category</param>
        void WriteD2WagesLinesToFile(TextWriter file, Func<int, IEnumerable<IPayrollCategoryReportActivity>> getCategoryActivityByCategoryId)
        {
            // Both settings are read once per call, before the categories are filtered.
            var isArlPayrollFinalPayLSLEnabled = this.IsArlPayrollFinalPayToggleEnabled("arl-payroll-final-pay-lsl-enabled");
            var isStpPhase2 = this.IsStpPhase2();

            // The categories are sorted by description before filtering, so the lines written keep
            // description order.
            IEnumerable<IWagesPayrollCategory> categories = this.CompanyFile.Application.CreateService<IWagesPayrollCategoryService>(this.CompanyFile).GetAllItems()
                .OrderBy(t => t.Description)
                .Where(category => this.IsEnabledWagesPayrollCategory(category, isArlPayrollFinalPayLSLEnabled, isStpPhase2));

            foreach (IWagesPayrollCategory category in categories)
            {
                IEnumerable<IPayrollCategoryReportActivity> activities = getCategoryActivityByCategoryId(category.Id);

                file.Write(HEADING_D2 + JOINER);
                file.Write(category.Description + JOINER);
                // Wages lines have a fixed group text and an empty account column.
                file.Write("Wages" + JOINER);
                file.Write(string.Empty + JOINER);
                file.Write(RoundAndFormatDecimalValue(activities.Sum(t => t.Amount)) + EOL);
            }
        }

        /// <summary>
        /// Hides the listed final pay leave categories by exact, case-sensitive description match.
        /// When IsStpPhase2 does not hold or the file is not online, all eight listed descriptions
        /// are hidden. Otherwise the two ULT annual leave categories are shown, the ULT long
        /// service leave category is shown only when the toggle is on, and the other five stay
        /// hidden.
        /// </summary>
        bool IsEnabledWagesPayrollCategory(IWagesPayrollCategory category, bool isArlPayrollFinalPayLSLEnabled, bool isStpPhase2)
        {
            var lslEntitlementCategories = new[]
            {
                "FP: Unused AL - A (R)",
                "FP: AL Loading Lump Sum A (R)",
                "FP: Unused AL - ULT",
                "FP: AL Loading - ULT",
                "FP: Unused LSL - Lump Sum B",
                "FP: Unused LSL - Lump Sum A (R)",
                "FP: Unused LSL - Lump Sum A (T)",
                "FP: Unused LSL - ULT"
            };

            var ultCategories = new[]
            {
                "FP: Unused AL - ULT",
                "FP: AL Loading - ULT"
            };

            var nonUltLslCategories = new[]
            {
                "FP: Unused LSL - ULT"
            };

            if (isStpPhase2 && this.CompanyFile.IsOnlineFile)
            {
                return !lslEntitlementCategories.Contains(category.Description) || ultCategories.Contains(category.Description) || (nonUltLslCategories.Contains(category.Description) && isArlPayrollFinalPayLSLEnabled);
            }

            return !lslEntitlementCategories.Contains(category.Description);
        }

        /// <summary>
        /// Returns false when there are no settings, when IsEnabled is missing, or when its text
        /// does not parse as a boolean. bool.TryParse accepts true or false in any letter case.
        /// </summary>
        private bool IsArlPayrollFinalPayToggleEnabled(string toggleName)
        {
            var toggleService = this.CompanyFile.Application.CreateService<IFeatureToggleContainerService>(this.CompanyFile);

            var arlPayrollFinalPayToggle = toggleService.GetFeatureSettings(new FeatureToggleContainer { Feature = toggleName });

            if (arlPayrollFinalPayToggle == null || !arlPayrollFinalPayToggle.ContainsKey("IsEnabled"))
            {
                return false;
            }

            bool isEnabled;
            bool.TryParse(arlPayrollFinalPayToggle["IsEnabled"].ToString(), out isEnabled);

            return isEnabled;
        }

        /// <summary>
        /// The property has to be an ICompanyPropertyBool; when it is missing or of another type,
        /// the answer is false.
        /// </summary>
        private bool IsStpPhase2()
        {
            var companyProperties =
                this.CompanyFile.Application.CreateService<ICompanyPropertyService>(this.CompanyFile).GetProperty(KnownCompanyProperty.RequiresStpAlignment)
                as ICompanyPropertyBool;

            return companyProperties?.Value ?? false;
        }
        #endregion

        #region Formatting Helpers

        /// <summary>
        /// Gets the Account Number formatted
        /// </summary>
        /// <param name="account">account to format Account Number for</param>
        /// <returns>Account Number formatted</returns>
        static string GetFormattedAccountNumber(IAccount account)
        {
            // The identifier is written as stored, with no extra formatting.
            return account.Identifier;
        }

        /// <summary>
        /// Rounds the decimal to 2 places then formats
        /// to 2 places decimal
        /// </summary>
        /// <param name="value">value to format</param>
        /// <returns>formatted value</returns>
        static string RoundAndFormatDecimalValue(decimal value)
        {
            // RoundingUtility.Round brings the value to two places first, then the 0.00 format
            // forces exactly two decimals, so 12.3 becomes 12.30.
            return string.Format("{0:0.00}", RoundingUtility.Round(value, 2));
        }

        /// <summary>
        /// Gets the value from the given <paramref name="dic" /> using the given <paramref name="key" />, returning 0 if the key is not found.
        /// </summary>
        /// <param name="dic">The dictionary from which to find the key.</param>
        /// <param name="key">The key to use to get the value from the dictionary.</param>
        /// <returns>The value to the corresponding key if it is found, otherwise returns 0.</returns>
        static Decimal GetValueOrZeroByKey(IDictionary<double, Decimal> dic, double key)
        {
            // TryGetValue leaves the out value at decimal's default of zero when the key is
            // absent, and that zero is returned.
            Decimal value;
            dic.TryGetValue(key, out value);
            return value;
        }

        #endregion

        #endregion

        #endregion
    }
}
