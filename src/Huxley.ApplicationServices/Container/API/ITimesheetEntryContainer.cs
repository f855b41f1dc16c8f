/*
 * Container for one employee's timesheet, starting from StartDate. It holds the timesheet
 * summaries, the rows being entered, and lookup lists of activities, customers and jobs. The
 * lookups are mutable ILists, while the summaries and rows are plain enumerables.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ITimesheetEntryContainer : IObjectContainer
    {
        IEnumerable<ITimesheetSummary> TimesheetList { get; set; }
        IList<IActivity> LineActivities { get; set; }
        IList<ICard> LineCustomers { get; set; }
        IList<IJob> LineJobs { get; set; }
        int SelectedEmployeeId { get; set; }
        DateTime StartDate { get; set; }
        IEnumerable<TimesheetContainerRow> TimesheetRows { get; set; }
    }
}
