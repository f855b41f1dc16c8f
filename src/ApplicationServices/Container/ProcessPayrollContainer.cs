/*
 * Bundles the inputs and working state of a payroll processing step into one serializable object:
 * payroll settings, the pay run, employee payroll details, a filter, frequency options, timesheet
 * and template summaries, classification lookups, selected ids and per-template validation
 * results. It holds no logic; every member is a plain auto-property that stays null, false or zero
 * until a caller sets it.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// All property types are interfaces, so runtime serialization of an instance succeeds only if
    /// the objects actually assigned to them are serializable as well.
    /// </summary>
    [Serializable]
    public class ProcessPayrollContainer : IProcessPayrollContainer
    {
        #region Properties
        public IPayrollSettings PayrollSettings { get; set; }
        public bool IsActivePayRun { get; set; }
        public IPayRun PayrollRun { get; set; }
        public IList<IEmployeePayrollDetails> AllEmployeePayrollDetails { get; set; }
        public IProcessPayrollFilter ProcessPayrollFilter { get; set; }
        public bool IsSavePayRunTemplates { get; set; }
        public int IsIndividualEmployeeSelection { get; set; }
        public EmployeePaymentFrequency FrequencyOptions { get; set; }
        public IList<IPayrollTimesheetSummary> PayrollTimesheetSummaryList { get; set; }
        public IList<IEmployeePaymentTemplateSummary> EmployeePaymentTemplateSummary { get; set; }
        public IList<IEmploymentClassificationLookup> AllEmploymentClassificationLookup { get; set; }
        public IList<int> EmploymentClassificationsIds { get; set; }
        public IList<int> CustomListValuesIds { get; set; }
        /// <summary>
        /// Keys are timesheet summary objects, so lookups depend on whatever equality the summary
        /// implementation provides, reference equality by default.
        /// </summary>
        public Dictionary<IPayrollTimesheetSummary, bool> PayrollTimesheetCheckList { get; set; }

        /// <summary>
        /// Contains all templates with validation results of that template
        /// </summary>
        public Dictionary<IEmployeePaymentTemplate, IEnumerable<IValidationResult>> AllPaymentTemplatesValiationResults { get; set; }

        public Dictionary<int, IEmployeePaymentTemplate> AllValidatedTemplates { get; set; }
        #endregion
    }
}
