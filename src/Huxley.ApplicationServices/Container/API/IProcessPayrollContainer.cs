/*
 * Declares the state of the process payroll screen. It holds the settings, the pay run and whether
 * one is active, each employee's payroll details, the filter, and timesheet summaries with their
 * checked state. It also holds payment template summaries, classification lookups and the
 * validation outcome for each template.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IProcessPayrollContainer : IObjectContainer
    {
        IPayrollSettings PayrollSettings { get; set; }
        bool IsActivePayRun { get; set; }
        IPayRun PayrollRun { get; set; }
        IList<IEmployeePayrollDetails> AllEmployeePayrollDetails { get; set; }
        IProcessPayrollFilter ProcessPayrollFilter { get; set; }
        bool IsSavePayRunTemplates { get; set; }
        int IsIndividualEmployeeSelection { get; set; }
        EmployeePaymentFrequency FrequencyOptions { get; set; }
        IList<IPayrollTimesheetSummary> PayrollTimesheetSummaryList { get; set; }
        IList<IEmployeePaymentTemplateSummary> EmployeePaymentTemplateSummary { get; set; }
        IList<IEmploymentClassificationLookup> AllEmploymentClassificationLookup { get; set; }
        IList<int> EmploymentClassificationsIds { get; set; }
        IList<int> CustomListValuesIds { get; set; }
        /// <summary>
        /// Maps each timesheet summary to a bool, so the summary objects themselves are the keys.
        /// </summary>
        Dictionary<IPayrollTimesheetSummary, bool> PayrollTimesheetCheckList { get; set; }
        /// <summary>
        /// Pairs each payment template with its validation results; the same two maps appear on the
        /// payroll result container.
        /// </summary>
        Dictionary<IEmployeePaymentTemplate, IEnumerable<IValidationResult>> AllPaymentTemplatesValiationResults { get; set; }
        Dictionary<int, IEmployeePaymentTemplate> AllValidatedTemplates { get; set; }
    }
}
