/*
 * Holds the state of one pay run as it passes between services: the pay run and its parameters,
 * reference data, employee payment templates, timesheet summaries and unprocessed timesheet
 * selections, validation results, setup status, UI-only data and several boolean flags. It has no
 * constructor, so every reference property, the lists included, is null until assigned, and every
 * flag starts false.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class PayRunContainer : IPayRunContainer
    {
        public bool HasActivePayrun { get; set; }
        public int? ActivePayRunOldStack { get; set; }
        public ActivePayRunOldStackParams ActivePayRunOldStackParameters { get; set; }
        public IPayRun PayRun { get; set; }
        public IPayRunParameters PayRunParameters { get; set; }
        public IPayRunReferenceDataContainer ReferenceDataContainer { get; set; }
        public IList<IEmployeePaymentTemplate> EmployeePaymentTemplates { get; set; }
        public IEnumerable<IValidationResult> ValidationResults { get; set; }
        public PayrollSetupStatus PayrollSetupStatus { get; set; }
        public bool IsLaunchSuperRateChangeAssistant { get; set; }
        public IList<IPayrollTimesheetSummaryProjection> PayrollTimesheetSummaries { get; set; }
        public IList<ITimesheetEntryCalculationProjection> UnprocessedTimesheetSelections { get; set; }
        public IPayRunUIOnlyData PayRunUIOnlyData { get; set; }
        /// <summary>
        /// Kept separate from PayRunParameters, although both have the same type, so saved document
        /// parameters can sit alongside the current ones.
        /// </summary>
        public IPayRunParameters SavedPayRunDocumentParameters { get; set; }

        public bool MigratingSuperannuationGuaranteeInPayrun { get; set; }

        public bool NeedCheckSGAmountForUnderEighteenEmployee { get; set; }
    }
}
