/*
 * Declares the pay run container: the pay run, its parameters and reference data, the employee
 * payment templates built for it, validation results, setup status and timesheet selections. It
 * also carries flags about an active pay run and about follow-up checks.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Projections;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPayRunContainer : IObjectContainer
    {
        bool HasActivePayrun { get; set; }
        /// <summary>
        /// The nullable id of an older active pay run, which has its own parameters object on the
        /// next line.
        /// </summary>
        int? ActivePayRunOldStack { get; set; }
        ActivePayRunOldStackParams ActivePayRunOldStackParameters { get; set; }
        IPayRun PayRun { get; set; }
        IPayRunParameters PayRunParameters { get; set; }
        IPayRunReferenceDataContainer ReferenceDataContainer { get; set; }
        IList<IEmployeePaymentTemplate> EmployeePaymentTemplates { get; set; }
        IEnumerable<IValidationResult> ValidationResults { get; set; }
        PayrollSetupStatus PayrollSetupStatus { get; set; }
        bool IsLaunchSuperRateChangeAssistant { get; set; }
        IList<IPayrollTimesheetSummaryProjection> PayrollTimesheetSummaries { get; set; }
        IList<ITimesheetEntryCalculationProjection> UnprocessedTimesheetSelections { get; set; }
        IPayRunUIOnlyData PayRunUIOnlyData { get; set; }
        /// <summary>
        /// A second parameters object, held apart from PayRunParameters, for the parameters saved
        /// in the pay run document.
        /// </summary>
        IPayRunParameters SavedPayRunDocumentParameters { get; set; }
        bool MigratingSuperannuationGuaranteeInPayrun { get; set; }
        /// <summary>
        /// The same flag as on IPayRunTemplateResultContainer, which template creation returns.
        /// </summary>
        bool NeedCheckSGAmountForUnderEighteenEmployee { get; set; }
    }
}
