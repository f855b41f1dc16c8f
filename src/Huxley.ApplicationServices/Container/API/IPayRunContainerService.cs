/*
 * Declares the pay run service: three ways to build a pay run composite object from a start
 * container, timesheet loading, a load, save and delete cycle for the pay run document, status,
 * payroll category assignment and Stp declaration.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Projections;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPayRunContainerService : IObjectContainerBusinessService<IPayRunContainer>
    {
        ICompositeObject<IPayRunContainer> InitiatePayRun(IEnumerable<IObjectSetVersion> objectSetVersions, IStartPayRunContainer startPayRunContainer);
        /// <summary>
        /// Load, save and delete take no document id, so the service, not the caller, decides which
        /// document they act on.
        /// </summary>
        IPayRunDocument LoadPayRunDocument();
        IList<IPayrollTimesheetSummaryProjection> LoadTimeSheets(IStartPayRunContainer startPayRunContainer);
        ICompositeObject<IPayRunContainer> StartPayRun(IEnumerable<IObjectSetVersion> objectSetVersions, IStartPayRunContainer payRunParameters);
        ICompositeObject<IPayRunContainer> EnhancePayrunCalculateStartPayrun(IEnumerable<IObjectSetVersion> objectSetVersions, IStartPayRunContainer payRunParameters);
        void SavePayRunDocument(IPayRunContainer container);
        void DeletePayRunDocument();
        IPayRunStatus GetPayRunStatus();
        void AddPayrollCategories(int employeeId, int[] payrollCategories);
        /// <summary>
        /// Returns validation results directly rather than a bool with an out parameter.
        /// </summary>
        IEnumerable<IValidationResult> DeclareStpPayRun(IDeclareStpPayRunContainer container);
    }
}
