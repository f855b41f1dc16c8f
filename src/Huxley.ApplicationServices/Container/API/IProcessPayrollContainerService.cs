/*
 * Declares the payroll service. It loads the container through a filter, processes it into a pay
 * run and a result container, and deletes or runs templates and pay runs by id.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IProcessPayrollContainerService : IObjectContainerBusinessService<IProcessPayrollContainer>
    {
        ICompositeObject<IProcessPayrollContainer> GetContainerObjectByFilter(IEnumerable<IObjectSetVersion> objectSetVersions, IProcessPayrollFilter filter);
        void ProcessContainer(IProcessPayrollContainer container, out IPayRun payRun, out IProcessPayrollResultContainer resultContainer);
        /// <summary>
        /// Same as the void overload, but it also hands back validation results and returns a bool.
        /// </summary>
        bool ProcessContainer(IProcessPayrollContainer container, out IEnumerable<IValidationResult> results, out IPayRun payRun, out IProcessPayrollResultContainer resultContainer);
        void ClearActivePayRunFlagInPayrollSettings();
        void DeleteEmployeePaymentTemplates(IEnumerable<int> employeePaymentTemplateIds);
        void DeletePayRun(int payRunId);
        /// <summary>
        /// Returns the employee payment events for the pay run, takes the ids of the templates to
        /// delete alongside it, and hands back validation results; the ignoreWarning flag comes
        /// from the caller.
        /// </summary>
        IEnumerable<IEmployeePaymentEvent> ExecutePayRunFromTemplates(int payRunId, IEnumerable<int> templateIdsToDelete, out IEnumerable<IValidationResult> validationResults, bool ignoreWarning);
        void MarkSelectedTemplatesActive(int payRunId, IEnumerable<int> selectedTemplateIds);
        /// <summary>
        /// Returns nothing directly; a card, a wages payroll category and a template id come back
        /// through out parameters.
        /// </summary>
        void ValidateHourlyWagesLinesForEntitlements(IEnumerable<int> selectedEmployeeTemplatesList, out ICard employees, out IWagesPayrollCategory wagesPayrollCategories, out int templateId);
        bool GetIsStpPreviousBmsIdReady(string authToken);
    }
}
