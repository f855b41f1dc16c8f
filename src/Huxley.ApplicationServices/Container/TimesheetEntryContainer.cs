using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// An employee's timesheet for a week from StartDate: what is recorded (with the activities, customers and jobs its lines name)
    /// and the rows the user entered, one per activity or payroll category, a value for each of the seven days.
    /// </summary>
    [Serializable]
    public class TimesheetEntryContainer : ITimesheetEntryContainer
    {
        public IEnumerable<ITimesheetSummary> TimesheetList { get; set; }
        public IList<IActivity> LineActivities { get; set; }
        public IList<ICard> LineCustomers { get; set; }
        public IList<IJob> LineJobs { get; set; }
        public int SelectedEmployeeId { get; set; }
        public DateTime StartDate { get; set; }
        public IEnumerable<TimesheetContainerRow> TimesheetRows { get; set; }
    }
}
