/*
 * Loads an employee's timesheet container for a start and end date, and gets the previous
 * timesheet summary from a start date. It processes one container or a batch, and deletes activity
 * slips and timesheets by id.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ITimesheetEntryContainerService : IObjectContainerBusinessService<ITimesheetEntryContainer>
    {
        ICompositeObject<ITimesheetEntryContainer> GetTimesheetContainer(IEnumerable<IObjectSetVersion> objectSetVersions, int employeeId, DateTime startDate, DateTime endDate);
        ITimesheetEntryContainer GetPreviousTimesheetSummary(int employeeId, DateTime startDate);
        /// <summary>
        /// The single-container forms report isPaidToEmployee and isHoursPaid through out flags.
        /// The bool form also returns validation results, as does the batch form, which has no
        /// flags.
        /// </summary>
        void ProcessContainer(ITimesheetEntryContainer container, out bool isPaidToEmployee, out bool isHoursPaid);
        bool ProcessContainer(IEnumerable<ITimesheetEntryContainer> containers, out IEnumerable<IValidationResult> results);
        bool ProcessContainer(ITimesheetEntryContainer container, out IEnumerable<IValidationResult> results, out bool isPaidToEmployee, out bool isHoursPaid);
        void DeleteTimesheets(IEnumerable<int> activitySlipIdsToDelete, IEnumerable<int> timesheetIdsToDelete);
    }
}
