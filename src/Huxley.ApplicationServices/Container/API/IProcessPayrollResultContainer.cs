/*
 * Declares what processing payroll hands back. It holds employee payroll details, payment template
 * summaries, validation codes, the validation results for each template, and the validated
 * templates keyed by int.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IProcessPayrollResultContainer
    {
        IList<IEmployeePayrollDetails> AllEmployeePayrollDetails { get; set; }
        IList<IEmployeePaymentTemplateSummary> EmployeePaymentSummary { get; set; }
        ValidationCodes ValidationCodes { get; set; }
        /// <summary>
        /// These two maps have the same types as the two maps on the process payroll container.
        /// </summary>
        Dictionary<IEmployeePaymentTemplate, IEnumerable<IValidationResult>> AllPaymentTemplatesValiationResults { get; set; }
        Dictionary<int, IEmployeePaymentTemplate> AllValidatedTemplates { get; set; }
    }
}
