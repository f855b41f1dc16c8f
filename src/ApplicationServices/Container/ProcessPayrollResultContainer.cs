/*
 * Carries the outcome of payroll processing as a serializable bag of settable properties with no
 * logic. Several members share names and types with ProcessPayrollContainer, so those values can
 * be passed across directly.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class ProcessPayrollResultContainer : IProcessPayrollResultContainer
    {
        #region Properties
        public IList<IEmployeePayrollDetails> AllEmployeePayrollDetails { get; set; }
        public IList<IEmployeePaymentTemplateSummary> EmployeePaymentSummary { get; set; }
        public VALNEVIK.Huxley.API.ValidationCodes ValidationCodes { get; set; }
        /// <summary>
        /// Keyed by template objects, so finding an entry needs the same template instance unless
        /// the template type overrides equality.
        /// </summary>
        public Dictionary<IEmployeePaymentTemplate, IEnumerable<IValidationResult>> AllPaymentTemplatesValiationResults { get; set; }
        public Dictionary<int, IEmployeePaymentTemplate> AllValidatedTemplates { get; set; }
        #endregion 
    }
}
