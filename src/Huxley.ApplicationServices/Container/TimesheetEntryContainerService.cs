/*
 * Saves a week-grid timesheet for one employee, where each container row holds up to seven daily
 * hour values. Each day is stored as an activity slip when the row has an activity, or as a
 * timesheet entry when it does not. ConstructList compares each row's stored state
 * (IsActivityNull) with its current Activity and sorts every day cell into insert, update and
 * delete lists for slips and timesheet entries. PerformProcessing then applies those lists in a
 * fixed order within one session, clearing payment-template references before deleting, and
 * submits once at the end. The read side builds containers from timesheet summaries and attaches
 * the distinct activities, customers and jobs those summaries reference. Two instance fields carry
 * the paid flags from PerformProcessing to the ProcessContainer overloads, so the flags read after
 * a call reflect the latest completed processing on this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.ExpenseClaims;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Utilities.Context;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.TimeBilling.Services;
using VALNEVIK.Huxley.Services.API.PayrollAU.Services;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.API.Entities.Jobs;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.BusinessLayer.Core;
using VALNEVIK.Huxley.BusinessLayer.ExpenseClaims;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Data;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.BusinessLayer.Jobs;
using VALNEVIK.Huxley.BusinessLayer.PayrollAU;
using VALNEVIK.Huxley.BusinessLayer.TimeBilling;
using VALNEVIK.Huxley.BusinessLayer.TimeBilling.Services;
using VALNEVIK.Huxley.Core.Enums;
using VALNEVIK.Huxley.DataAccessLayer;
using VALNEVIK.Huxley.DataAccessLayer.Context;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Utilities.Abstractions;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Handles TimesheetEntryContainer objects through the generic container base class; the
    /// protected overrides below (SetupCompositeObject, PreValidateContainer, PerformProcessing)
    /// plug into that base.
    /// </summary>
    [RegisterProfiledType(typeof(ITimesheetEntryContainerService))]
    [EndpointContract(typeof(ITimesheetEntryContainerService))]
    public class TimesheetEntryContainerService : ObjectContainerBusinessServiceBase<TimesheetEntryContainer, ITimesheetEntryContainer>,
                                                  ITimesheetEntryContainerService
    {
        /// <summary>
        /// These service references start null and are filled on first use by the matching private
        /// properties, so each one is created at most once per instance.
        /// </summary>
        private ISAPIActivityService _activityService;
        private ISAPIActivitySlipService _activitySlipService;
        private ISAPITimesheetEntryService _timesheetEntryService;
        private IPresentationTimesheetService _presentationTimesheetService;
        private ISAPIJobService _jobService;
        private ISAPICardService _cardService;
        private ISAPIEmployeePaymentTemplateService _employeePaymentTemplateService;
        /// <summary>
        /// Set at the end of a PerformProcessing run that reaches SubmitChanges, and read back by
        /// the ProcessContainer overloads; a run that returns early on validation results leaves
        /// the previous values in place.
        /// </summary>
        private bool _isPaidToEmployee;
        /// <summary>
        /// True when any timesheet entry in the last completed run's update list had a non-zero
        /// HoursPaid value.
        /// </summary>
        private bool _isHoursPaid;

        /// <summary>
        /// Only passes the company file to the base class; the services are created lazily by the
        /// properties below rather than here.
        /// </summary>
        public TimesheetEntryContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        /// <summary>
        /// Each of these properties uses ?? to call CreateService only while the backing field is
        /// null and stores the result, so repeated calls inside loops such as
        /// GetPurchaseOrderLineObjectFieldsForContainer reuse one instance.
        /// </summary>
        private ISAPIActivityService ActivityService
        {
            get { return _activityService ?? (_activityService = this.CreateService<ISAPIActivityService>()); }
        }
		
        private ISAPIActivitySlipService ActivitySlipService
        {
            get { return _activitySlipService ?? (_activitySlipService = this.CreateService<ISAPIActivitySlipService>()); }
        }
		
        private ISAPITimesheetEntryService TimesheetEntryService
        {
            get { return _timesheetEntryService ?? (_timesheetEntryService = this.CreateService<ISAPITimesheetEntryService>()); }
        }

        /// <summary>
        /// Supplies the timesheet summaries used by both GetTimesheetContainer and
        /// GetPreviousTimesheetSummary.
        /// </summary>
        private IPresentationTimesheetService PresentationTimesheetService
        {
            get { return _presentationTimesheetService ?? (_presentationTimesheetService = this.CreateService<IPresentationTimesheetService>());}
        }

        private ISAPIJobService JobService
        {
            get { return _jobService ?? (_jobService = this.CreateService<ISAPIJobService>()); }
        }
        
        private ISAPICardService CardService
        {
            get { return _cardService ?? (_cardService = this.CreateService<ISAPICardService>()); }
        }

        private ISAPIEmployeePaymentTemplateService EmployeePaymentTemplateService
        {
            // Used only on the delete paths, to find and update payment templates that still point
            // at slips or timesheet entries being removed.
            get { return _employeePaymentTemplateService ?? (_employeePaymentTemplateService = this.CreateService<ISAPIEmployeePaymentTemplateService>());}
        }


        /// <summary>
        /// Fills the composite with the Activity, JobStat and PayrollCategory lookup sets; the
        /// three calls are independent of each other.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<TimesheetEntryContainer> composite)
        {
            SetLookupValues(composite, SetType.Activity);
            SetLookupValues(composite, SetType.JobStat);
            SetLookupValues(composite, SetType.PayrollCategory);
        }

        /// <summary>
        /// Builds a new container composite for the given versions, then fills it with the
        /// employee's timesheet summaries between startDate and endDate and with the entities those
        /// summaries reference. The second argument to GetTimesheetSummary is passed as null.
        /// </summary>
        public ICompositeObject<ITimesheetEntryContainer> GetTimesheetContainer(IEnumerable<IObjectSetVersion> objectSetVersions, int employeeId, DateTime startDate, DateTime endDate)
        {
            var comp = GetCompositeObjectNewContainer(objectSetVersions);
            // When the base produces no composite, the method returns null without calling the
            // presentation service.
            if (comp == null) return null;
            // The cast relies on the base creating TimesheetEntryContainer instances, which is the
            // container type given in this class's base-class generic argument.
            var container = (TimesheetEntryContainer)comp.ObjectContainer;
            container.TimesheetList = PresentationTimesheetService.GetTimesheetSummary(employeeId, null, startDate, endDate);
            GetPurchaseOrderLineObjectFieldsForContainer(container, container.TimesheetList);

            return comp;
        }


        /// <summary>
        /// Unlike GetTimesheetContainer, this builds a bare container with no composite and no
        /// lookup sets; it holds only the summaries from GetPreviousTimesheetSummary and the
        /// entities they reference.
        /// </summary>
        public ITimesheetEntryContainer GetPreviousTimesheetSummary(int employeeId, DateTime startDate)
        {
            var container = new TimesheetEntryContainer();
            container.TimesheetList = PresentationTimesheetService.GetPreviousTimesheetSummary(employeeId, startDate);
            GetPurchaseOrderLineObjectFieldsForContainer(container, container.TimesheetList);

            return container;
        }

        /// <summary>
        /// Collects each distinct activity, customer card and job named by the summaries, making
        /// one service lookup per distinct id. For example, five summaries that all name activity
        /// 12 and between them name two jobs cause one activity lookup and two job lookups.
        /// De-duplication is a linear Any over the list built so far and relies on each fetched
        /// item's Id matching the id that was requested.
        /// </summary>
        private void GetPurchaseOrderLineObjectFieldsForContainer(TimesheetEntryContainer container,
            IEnumerable<Presentation.API.PresentationEntities.ITimesheetSummary> timesheetList)
        {
            var lineActivities = new List<IActivity>();
            var lineCustomers = new List<ICard>();
            var lineJobs = new List<IJob>();

            // A null list skips the loop but still assigns three empty lists below, so this method
            // never leaves the container's line collections unset.
            if (timesheetList != null)
            {
                foreach (var timesheet in timesheetList)
                {
                    if (timesheet.Activity.HasValue
                        && !lineActivities.Any(a => a.Id == timesheet.Activity.Value))
                    {
                        lineActivities.Add(ActivityService.GetItemById(timesheet.Activity.Value));
                    }
                    if (timesheet.Customer.HasValue
                        && !lineCustomers.Any(a => a.Id == timesheet.Customer.Value))
                    {
                        lineCustomers.Add(CardService.GetItemById(timesheet.Customer.Value));
                    }
                    if (timesheet.Job.HasValue
                        && !lineJobs.Any(a => a.Id == timesheet.Job.Value))
                    {
                        lineJobs.Add(JobService.GetItemById(timesheet.Job.Value));
                    }
                }
            }
            container.LineJobs = lineJobs;
            container.LineActivities = lineActivities;
            container.LineCustomers = lineCustomers;

        }
		
        /// <summary>
        /// ConstructList iterates TimesheetRows without a null check, so a container with no rows
        /// is rejected here with an ArgumentException that names the container parameter.
        /// </summary>
        protected override void PreValidateContainer(ITimesheetEntryContainer container)
        {
            if (container.TimesheetRows == null)
            {
                throw new ArgumentException("You must provide TimesheetRows to process", "container");
            }
        }

        /// <summary>
        /// Applies the whole container in one session. It builds six work lists, then performs the
        /// deletes, inserts slips, inserts timesheet entries, updates slips and updates timesheet
        /// entries. It stops at the first item whose results contain an error, or a warning when
        /// ignoreWarnings is false. An early return hands back only that item's results and skips
        /// both the flag updates and SubmitChanges. A full run returns an empty array.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, ITimesheetEntryContainer container, bool ignoreWarnings)
        {
            List<IActivitySlip> activitySlipsToInsert;
            List<int> activitySlipIdsToDelete;
            List<IActivitySlip> activitySlipsToUpdate;

            List<ITimesheetEntry> timesheetsToInsert;
            List<int> timesheetIdsToDelete;
            List<ITimesheetEntry> timesheetsToUpdate;

            // ConstructList creates all six lists fresh, so the Any checks below never see null.
            ConstructList(session, container, out activitySlipsToInsert, out activitySlipIdsToDelete, out activitySlipsToUpdate, out timesheetsToInsert, out timesheetIdsToDelete, out timesheetsToUpdate);

            if (activitySlipIdsToDelete.Any())
            {
                // Check if activity is linked to employee payment template then remove the reference from payment template
                RemoveActivitySlipReferenceFromPaymentTemplate(session, activitySlipIdsToDelete);
                // The template cleanup above runs before these deletes; each slip id is then
                // deleted one at a time in the same session.
                foreach (var activitySlipIdToDelete in activitySlipIdsToDelete)
                {
                    ActivitySlipService.DeleteItem(session, activitySlipIdToDelete);
                }
            }

            if (timesheetIdsToDelete.Any())
            {
                // Same cleanup as for slips, but matched on TimeSheetId instead of ActivitySlipId,
                // and again done before the timesheet entries are deleted.
                RemoveTimesheetReferenceFromPaymentTemplate(session, timesheetIdsToDelete);
                foreach (var timesheetIdToDelete in timesheetIdsToDelete)
                {
                    TimesheetEntryService.DeleteItem(session, timesheetIdToDelete);
                }
            }

            // Deletes run before any insert, so a day that switches between slip and timesheet
            // entry has its old record removed before its replacement is added.
            if (activitySlipsToInsert.Any())
            {
                // validationResults is overwritten by each InsertItem call, so only the current
                // item's results can be returned.
                IEnumerable<IValidationResult> validationResults;

                foreach (var activitySlip in activitySlipsToInsert)
                {
                    ActivitySlipService.InsertItem(session, activitySlip, out validationResults);

                    if (!ignoreWarnings)
                    {
                        //Return if there are any warnings
                        if (validationResults.Any(v => v.Severity == Severity.Warning))
                        {
                            return validationResults;
                        }
                    }

                    //Return if there are any errors
                    if (validationResults.Any(v => v.Severity == Severity.Error))
                    {
                        // Errors stop processing even when ignoreWarnings is true; with warnings
                        // ignored, results that hold only warnings let the loop continue to the
                        // next item.
                        return validationResults;
                    }
                }
            }

            if (timesheetsToInsert.Any())
            {
                IEnumerable<IValidationResult> validationResults;
                // Timesheet entry inserts follow the same stop rules as slip inserts and run only
                // after every slip insert has passed.
                foreach (var ts in timesheetsToInsert)
                {

                    TimesheetEntryService.InsertItem(session, ts, out validationResults);
                    if (!ignoreWarnings)
                    {
                        //Return if there are any warnings
                        if (validationResults.Any(v => v.Severity == Severity.Warning))
                        {
                            return validationResults;
                        }
                    }
                    //Return if there are any errors
                    if (validationResults.Any(v => v.Severity == Severity.Error))
                    {
                        return validationResults;
                    }
                }
            }

            if (activitySlipsToUpdate.Any())
            {
                IEnumerable<IValidationResult> validationResults;
                foreach (var activitySlip in activitySlipsToUpdate)
                {
                    // Updates run last. The slip objects were already loaded and changed in memory
                    // by UpdateExistingSlip while ConstructList ran, so this call passes those
                    // changed objects to the service.
                    ActivitySlipService.UpdateItem(session, activitySlip, out validationResults);
                    if (!ignoreWarnings)
                    {
                        //Return if there are any warnings
                        if (validationResults.Any(v => v.Severity == Severity.Warning))
                        {
                            return validationResults;
                        }
                    }
                    //Return if there are any errors
                    if (validationResults.Any(v => v.Severity == Severity.Error))
                    {
                        return validationResults;
                    }
                }
            }

            if (timesheetsToUpdate.Any())
            {
                IEnumerable<IValidationResult> validationResults;
                foreach (var ts in timesheetsToUpdate)
                {
                    TimesheetEntryService.UpdateItem(session, ts, out validationResults);
                    if (!ignoreWarnings)
                    {
                        //Return if there are any warnings
                        if (validationResults.Any(v => v.Severity == Severity.Warning))
                        {
                            return validationResults;
                        }
                    }
                    //Return if there are any errors
                    if (validationResults.Any(v => v.Severity == Severity.Error))
                    {
                        return validationResults;
                    }
                }
            }

            //Update the isPaidToEmployee and isHoursPaid flags if these have been generated
            _isHoursPaid = timesheetsToUpdate.Any(t => t.HoursPaid != decimal.Zero);
            // Both flags look only at the update lists; newly inserted entries and slips are not
            // considered, and the values hold until the next completed run.
            _isPaidToEmployee = activitySlipsToUpdate.Any(a => a.PaidToEmployeeAmount != decimal.Zero);

            // One SubmitChanges covers every delete, insert and update queued in this session, and
            // it is reached only when no item stopped processing.
            session.SubmitChanges();
            // An empty array, not null, signals success with no messages.
            return new IValidationResult[0];
        }

        /// <summary>
        /// This method is used to delete the activity slip reference from payment template 
        /// </summary>
        /// <param name="session">session to check if there are multiple updates made to payment template</param>
        /// <param name="activitySlipsToDelete">these are the activity slips linked with payment templates which will be removed </param>
        private void RemoveActivitySlipReferenceFromPaymentTemplate(IDataSession session, IEnumerable<int> activitySlipsToDelete)
        {
            // Templates are looked up for the whole id set in one call; when none reference these
            // slips, the method returns without any update.
            var employeePaymentTemplates = EmployeePaymentTemplateService.GetEmployeePaymentTemplatesByActivitySlipIds(session, activitySlipsToDelete);
            if (!employeePaymentTemplates.Any()) return;
			
            foreach (var employeePaymentTemplate in employeePaymentTemplates)
            {
                // ToList takes a snapshot of the matching allocation entries so that the loop
                // below can remove them from TimeAllocationData without enumerating that
                // collection at the same time. Entries with no ActivitySlipId are never removed
                // here.
                var timeAllocationDataItemToRemove =
                    employeePaymentTemplate.TimeAllocationData.Where(
                        t => t.ActivitySlipId.HasValue && activitySlipsToDelete.Contains(t.ActivitySlipId.Value)).ToList();
						
                if (timeAllocationDataItemToRemove.Any())
                {
                    foreach (var timeSheetData in timeAllocationDataItemToRemove)
                    {
                        employeePaymentTemplate.TimeAllocationData.Remove(timeSheetData);
                    }
                    // A template is updated only when something was removed from it, and false is
                    // passed for every template updated here.
                    EmployeePaymentTemplateService.UpdateItem(session, employeePaymentTemplate, false);
                }
            }
        }

        /// <summary>
        /// This method is used to delete the timesheet reference from payment template 
        /// </summary>
        /// <param name="session">session to check if there are multiple updates made to payment template</param>
        /// <param name="timesheetIdsToDelete">these are the timesheets linked with payment templates which will be removed </param>
        private void RemoveTimesheetReferenceFromPaymentTemplate(IDataSession session, IEnumerable<int> timesheetIdsToDelete)
        {
            // Same flow as the slip version: one lookup for all ids, then an early return when no
            // template references them.
            var employeePaymentTemplates = EmployeePaymentTemplateService.GetEmployeePaymentTemplatesByTimesheetIds(session, timesheetIdsToDelete);
            if (!employeePaymentTemplates.Any()) return;
			
            foreach (var employeePaymentTemplate in employeePaymentTemplates)
            {
                // Matches on TimeSheetId only, so entries that hold only an ActivitySlipId are
                // left alone by this cleanup.
                var timeAllocationDataItemToRemove =
                    employeePaymentTemplate.TimeAllocationData.Where(
                        t => t.TimeSheetId.HasValue && timesheetIdsToDelete.Contains(t.TimeSheetId.Value)).ToList();
						
                if (timeAllocationDataItemToRemove.Any())
                {
                    foreach (var timeSheetData in timeAllocationDataItemToRemove)
                    {
                        employeePaymentTemplate.TimeAllocationData.Remove(timeSheetData);
                    }
                    EmployeePaymentTemplateService.UpdateItem(session, employeePaymentTemplate, false);
                }
            }
        }
		
        #region Construct Validation List(Create Update Delete Slips and Timesheets)

        /// <summary>
        /// The four conditions below cover each combination of IsActivityNull (the stored state)
        /// and the current Activity exactly once, so every row takes exactly one path. Each path
        /// then walks the row's seven day cells. For example, a row stored without an activity that
        /// now has one takes the first path: its timesheet entries are queued for deletion and new
        /// slips are made for its non-zero days.
        /// </summary>
        private void ConstructList(IDataContext session, ITimesheetEntryContainer container,
                                             out List<IActivitySlip> activitySlipsToInsert,
                                             out List<int> activitySlipsToDelete,
                                             out List<IActivitySlip> activitySlipsToUpdate,

                                             out List<ITimesheetEntry> timesheetsToInsert,
                                             out List<int> timesheetsToDelete,
                                             out List<ITimesheetEntry> timesheetsToUpdate)
        {
            // The lists are shared across all rows and passed down by ref, so results from every
            // row build up in the same six lists.
            activitySlipsToInsert = new List<IActivitySlip>();
            activitySlipsToDelete = new List<int>();
            activitySlipsToUpdate = new List<IActivitySlip>();
            timesheetsToInsert = new List<ITimesheetEntry>();
            timesheetsToDelete = new List<int>();
            timesheetsToUpdate = new List<ITimesheetEntry>();

            foreach (var item in container.TimesheetRows)
            {
                //if Activity is null in DB and some activity has been selected then create the slip and delete timesheet
                //if Activity is null in DB and no activity has been selected then update the timesheet
                //if Activity is not null in DB and null is selected then delete the slips and Create new timesheet
                //if Activity is not null on screen then create/update/delete Slips
                if (item.IsActivityNull && item.Activity != null)
                {
                    ConstructDeleteTimesheetsCreateSlips(session,
                                                         item,
                                                         container.StartDate,
                                                         container,
                                                         ref timesheetsToDelete,
                                                         ref activitySlipsToInsert);
                }
                if (item.IsActivityNull && item.Activity == null)
                {
                    // ignoreDirtyFlag is false on both paths that reach the create/update/delete
                    // helpers, so those paths touch only dirty rows or dirty days.
                    ConstructCreateUpdateDeleteTimesheets(session,
                                                          item,
                                                          false,
                                                          container.StartDate,
                                                          container,
                                                          ref timesheetsToInsert,
                                                          ref timesheetsToDelete,
                                                          ref timesheetsToUpdate);
                }
                if (!item.IsActivityNull && item.Activity == null)
                {
                    ConstructDeleteSlipsCreateTimesheets(session,
                                                       item,
                                                       container.StartDate,
                                                       container,
                                                       ref activitySlipsToDelete,
                                                       ref timesheetsToInsert);
                }
                if (item.Activity != null && !item.IsActivityNull)
                {
                    ConstructCreateUpdateDeleteSlips(session,
                                                       item,
                                                       false,
                                                       container.StartDate,
                                                       container,
                                                       ref activitySlipsToInsert,
                                                       ref activitySlipsToDelete,
                                                       ref activitySlipsToUpdate);
                }

            }



        }

        /// <summary>
        /// Decides what one day cell of a slip row needs, and does nothing unless ignoreDirtyFlag,
        /// the row or that day is dirty. No id with a non-zero value queues a new slip. An id that
        /// IsNew reports as not new is queued for deletion when ignoreDirtyFlag is set or the value
        /// is null or zero; otherwise that slip is loaded and updated. For example, id 40 with 3.5
        /// on a dirty day updates slip 40 to 3.5 units, while id 40 with 0 deletes it.
        /// </summary>
        private void ConstructCreateUpdateDeleteSlip(IDataSession session, TimesheetContainerRow item,
                                                     int? dayId, decimal? day, bool isDayDirty, DateTime date, bool ignoreDirtyFlag, ITimesheetEntryContainer container,
                                                     ref List<IActivitySlip> activitySlipsToInsert,
                                                     ref List<int> activitySlipsToDelete,
                                                     ref List<IActivitySlip> activitySlipsToUpdate)
        {
            if (ignoreDirtyFlag || item.IsDirty || isDayDirty)
            {
                if (dayId == null && day != null && day != decimal.Zero)
                {
                    //insert new slip
                    activitySlipsToInsert.Add(CreateNewSlip(session, item, day.Value, date, container));
                }
                else if (dayId != null && !dayId.IsNew())
                {
                    if (ignoreDirtyFlag || day == null || day == decimal.Zero)
                    {
                        //delete the slip
                        activitySlipsToDelete.Add(dayId.Value);
                    }
                    else
                    {
                        //update the slip
                        var slip = ActivitySlipService.GetItemById(session, dayId.Value);
                        // The slip is loaded through the same session and then has the row's
                        // values applied before it joins the update list.
                        var entity = UpdateExistingSlip(session, slip, item, day.Value, container);
                        activitySlipsToUpdate.Add(entity);
                    }
                }
            }
        }

        /// <summary>
        /// Calls the per-day helper for Day1 through Day7, dating Day n at startDate plus n minus 1
        /// days; for example, Day3 is dated startDate.AddDays(2).
        /// </summary>
        private void ConstructCreateUpdateDeleteSlips(IDataSession session, TimesheetContainerRow item, bool ignoreDirtyFlag, DateTime startDate, ITimesheetEntryContainer container,
                                                      ref List<IActivitySlip> activitySlipsToInsert,
                                                      ref List<int> activitySlipsToDelete,
                                                      ref List<IActivitySlip> activitySlipsToUpdate)
        {
            ConstructCreateUpdateDeleteSlip(session, item, item.Day1Id, item.Day1, item.IsDay1Dirty, startDate, ignoreDirtyFlag, container, ref activitySlipsToInsert, ref activitySlipsToDelete, ref activitySlipsToUpdate);
            ConstructCreateUpdateDeleteSlip(session, item, item.Day2Id, item.Day2, item.IsDay2Dirty, startDate.AddDays(1), ignoreDirtyFlag, container, ref activitySlipsToInsert, ref activitySlipsToDelete, ref activitySlipsToUpdate);
            ConstructCreateUpdateDeleteSlip(session, item, item.Day3Id, item.Day3, item.IsDay3Dirty, startDate.AddDays(2), ignoreDirtyFlag, container, ref activitySlipsToInsert, ref activitySlipsToDelete, ref activitySlipsToUpdate);
            ConstructCreateUpdateDeleteSlip(session, item, item.Day4Id, item.Day4, item.IsDay4Dirty, startDate.AddDays(3), ignoreDirtyFlag, container, ref activitySlipsToInsert, ref activitySlipsToDelete, ref activitySlipsToUpdate);
            ConstructCreateUpdateDeleteSlip(session, item, item.Day5Id, item.Day5, item.IsDay5Dirty, startDate.AddDays(4), ignoreDirtyFlag, container, ref activitySlipsToInsert, ref activitySlipsToDelete, ref activitySlipsToUpdate);
            ConstructCreateUpdateDeleteSlip(session, item, item.Day6Id, item.Day6, item.IsDay6Dirty, startDate.AddDays(5), ignoreDirtyFlag, container, ref activitySlipsToInsert, ref activitySlipsToDelete, ref activitySlipsToUpdate);
            ConstructCreateUpdateDeleteSlip(session, item, item.Day7Id, item.Day7, item.IsDay7Dirty, startDate.AddDays(6), ignoreDirtyFlag, container, ref activitySlipsToInsert, ref activitySlipsToDelete, ref activitySlipsToUpdate);
        }

        /// <summary>
        /// Handles one day of a row whose stored activity is being removed. A stored id is always
        /// queued for slip deletion, dirty or not, and a non-zero value replaces that slip with a
        /// new timesheet entry. With no id, a new entry is made only when the row or day is dirty
        /// and the value is not null; this branch does not test for zero.
        /// </summary>
        private void ConstructDeleteSlipCreateTimesheet(IDataSession session, TimesheetContainerRow item,
                                                     int? dayId, decimal? day, bool isDayDirty, DateTime date, ITimesheetEntryContainer container,
                                                     ref List<int> activitySlipsToDelete,
                                                     ref List<ITimesheetEntry> timesheetsToInsert)
        {
            if (dayId != null)
            {
                //delete the slip
                activitySlipsToDelete.Add(dayId.Value);
                //create new timesheets
                if (day != null && day != decimal.Zero)
                {
                    timesheetsToInsert.Add(CreateNewTimesheetEntry(item, day.Value, date, container));
                }
            }
            //insert new timesheet if its dirty
            if (dayId == null && ((item.IsDirty || isDayDirty) && day != null))
            {
                timesheetsToInsert.Add(CreateNewTimesheetEntry(item, day.Value, date, container));
            }

        }
        /// <summary>
        /// The day ids are passed through unchanged as int?, and Day n again maps to startDate plus
        /// n minus 1 days.
        /// </summary>
        private void ConstructDeleteSlipsCreateTimesheets(IDataSession session, TimesheetContainerRow item, DateTime startDate, ITimesheetEntryContainer container,
                                                      ref List<int> activitySlipsToDelete,
                                                      ref List<ITimesheetEntry> timesheetsToInsert)
        {
            ConstructDeleteSlipCreateTimesheet(session, item, item.Day1Id != null ? (int?)item.Day1Id.Value : null, item.Day1, item.IsDay1Dirty, startDate, container, ref activitySlipsToDelete, ref timesheetsToInsert);
            ConstructDeleteSlipCreateTimesheet(session, item, item.Day2Id != null ? (int?)item.Day2Id.Value : null, item.Day2, item.IsDay2Dirty, startDate.AddDays(1), container, ref activitySlipsToDelete, ref timesheetsToInsert);
            ConstructDeleteSlipCreateTimesheet(session, item, item.Day3Id != null ? (int?)item.Day3Id.Value : null, item.Day3, item.IsDay3Dirty, startDate.AddDays(2), container, ref activitySlipsToDelete, ref timesheetsToInsert);
            ConstructDeleteSlipCreateTimesheet(session, item, item.Day4Id != null ? (int?)item.Day4Id.Value : null, item.Day4, item.IsDay4Dirty, startDate.AddDays(3), container, ref activitySlipsToDelete, ref timesheetsToInsert);
            ConstructDeleteSlipCreateTimesheet(session, item, item.Day5Id != null ? (int?)item.Day5Id.Value : null, item.Day5, item.IsDay5Dirty, startDate.AddDays(4), container, ref activitySlipsToDelete, ref timesheetsToInsert);
            ConstructDeleteSlipCreateTimesheet(session, item, item.Day6Id != null ? (int?)item.Day6Id.Value : null, item.Day6, item.IsDay6Dirty, startDate.AddDays(5), container, ref activitySlipsToDelete, ref timesheetsToInsert);
            ConstructDeleteSlipCreateTimesheet(session, item, item.Day7Id != null ? (int?)item.Day7Id.Value : null, item.Day7, item.IsDay7Dirty, startDate.AddDays(6), container, ref activitySlipsToDelete, ref timesheetsToInsert);
        }


        /// <summary>
        /// Timesheet counterpart of ConstructCreateUpdateDeleteSlip with the same rules: the dirty
        /// gate, an insert for no id and a non-zero value, and a delete or update for an id that
        /// IsNew reports as not new.
        /// </summary>
        private void ConstructCreateUpdateDeleteTimesheet(IDataSession session, TimesheetContainerRow item,
                                                     int? dayId, decimal? day, bool isDayDirty, DateTime date, bool ignoreDirtyFlag, ITimesheetEntryContainer container,
                                                     ref List<ITimesheetEntry> timesheetsToInsert,
                                                     ref List<int> timesheetsToDelete,
                                                     ref List<ITimesheetEntry> timesheetsToUpdate)
        {
            if (ignoreDirtyFlag || item.IsDirty || isDayDirty)
            {
                if (dayId == null && day != null && day.Value != decimal.Zero)
                {
                    //inserts ts
                    timesheetsToInsert.Add(CreateNewTimesheetEntry(item, day.Value, date, container));
                }
                else if (dayId != null && !dayId.IsNew())
                {
                    if (ignoreDirtyFlag || day == null || day == decimal.Zero)
                    {
                        //delete the timesheet
                        timesheetsToDelete.Add(dayId.Value);
                    }
                    else
                    {
                        //update the timesheet
                        var slip = TimesheetEntryService.GetItemById(session, dayId.Value);
                        // The loaded timesheet entry takes its payroll category, customer, job,
                        // hours, description and notes from the row; its date and employee keep
                        // their stored values.
                        timesheetsToUpdate.Add(UpdateExistingTimesheetEntry(slip, item, day.Value));
                    }
                }
            }
        }

        /// <summary>
        /// Seven calls, one per day, using the same date offsets as the slip version.
        /// </summary>
        private void ConstructCreateUpdateDeleteTimesheets(IDataSession session, TimesheetContainerRow item, bool ignoreDirtyFlag, DateTime startDate, ITimesheetEntryContainer container,
                                                      ref List<ITimesheetEntry> timesheetsToInsert,
                                                      ref List<int> timesheetsToDelete,
                                                      ref List<ITimesheetEntry> timesheetsToUpdate)
        {
            ConstructCreateUpdateDeleteTimesheet(session, item, item.Day1Id, item.Day1, item.IsDay1Dirty, startDate, ignoreDirtyFlag, container, ref timesheetsToInsert, ref timesheetsToDelete, ref timesheetsToUpdate);
            ConstructCreateUpdateDeleteTimesheet(session, item, item.Day2Id, item.Day2, item.IsDay2Dirty, startDate.AddDays(1), ignoreDirtyFlag, container, ref timesheetsToInsert, ref timesheetsToDelete, ref timesheetsToUpdate);
            ConstructCreateUpdateDeleteTimesheet(session, item, item.Day3Id, item.Day3, item.IsDay3Dirty, startDate.AddDays(2), ignoreDirtyFlag, container, ref timesheetsToInsert, ref timesheetsToDelete, ref timesheetsToUpdate);
            ConstructCreateUpdateDeleteTimesheet(session, item, item.Day4Id, item.Day4, item.IsDay4Dirty, startDate.AddDays(3), ignoreDirtyFlag, container, ref timesheetsToInsert, ref timesheetsToDelete, ref timesheetsToUpdate);
            ConstructCreateUpdateDeleteTimesheet(session, item, item.Day5Id, item.Day5, item.IsDay5Dirty, startDate.AddDays(4), ignoreDirtyFlag, container, ref timesheetsToInsert, ref timesheetsToDelete, ref timesheetsToUpdate);
            ConstructCreateUpdateDeleteTimesheet(session, item, item.Day6Id, item.Day6, item.IsDay6Dirty, startDate.AddDays(5), ignoreDirtyFlag, container, ref timesheetsToInsert, ref timesheetsToDelete, ref timesheetsToUpdate);
            ConstructCreateUpdateDeleteTimesheet(session, item, item.Day7Id, item.Day7, item.IsDay7Dirty, startDate.AddDays(6), ignoreDirtyFlag, container, ref timesheetsToInsert, ref timesheetsToDelete, ref timesheetsToUpdate);
        }

        /// <summary>
        /// Handles one day of a row that now has an activity but was stored without one. A stored
        /// id is always queued for timesheet deletion, with a new slip for a non-zero value; with
        /// no id, a new slip is made only for a dirty row or day with a non-zero value. The id
        /// arrives as decimal? and is cast back to int when it is queued.
        /// </summary>
        private void ConstructDeleteTimesheetCreateSlip(IDataSession session, TimesheetContainerRow item,
                                                     decimal? dayId, decimal? day, bool isDayDirty, DateTime date, ITimesheetEntryContainer container,
                                                     ref List<int> timesheetsToDelete,
                                                     ref List<IActivitySlip> activitySlipToInsert)
        {
            if (dayId != null)
            {
                //delete the timesheet
                timesheetsToDelete.Add((int)dayId);
                //create new slip
                if (day != null && day != decimal.Zero)
                {
                    activitySlipToInsert.Add(CreateNewSlip(session, item, day.Value, date, container));
                }
            }
            //insert new slip if its dirty
            if (dayId == null && ((item.IsDirty || isDayDirty) && day != null && day != decimal.Zero))
            {
                activitySlipToInsert.Add(CreateNewSlip(session, item, day.Value, date, container));
            }
        }

        /// <summary>
        /// Each day id is converted to decimal? for the helper, and the dates again advance by one
        /// day per cell.
        /// </summary>
        private void ConstructDeleteTimesheetsCreateSlips(IDataSession session, TimesheetContainerRow item, DateTime startDate, ITimesheetEntryContainer container,
                                                      ref List<int> timesheetsToDelete,
                                                      ref List<IActivitySlip> activitySlipToInsert)
        {
            ConstructDeleteTimesheetCreateSlip(session, item, item.Day1Id != null ? (decimal?)item.Day1Id.Value : null, item.Day1, item.IsDay1Dirty, startDate, container, ref timesheetsToDelete, ref activitySlipToInsert);
            ConstructDeleteTimesheetCreateSlip(session, item, item.Day2Id != null ? (decimal?)item.Day2Id.Value : null, item.Day2, item.IsDay2Dirty, startDate.AddDays(1), container, ref timesheetsToDelete, ref activitySlipToInsert);
            ConstructDeleteTimesheetCreateSlip(session, item, item.Day3Id != null ? (decimal?)item.Day3Id.Value : null, item.Day3, item.IsDay3Dirty, startDate.AddDays(2), container, ref timesheetsToDelete, ref activitySlipToInsert);
            ConstructDeleteTimesheetCreateSlip(session, item, item.Day4Id != null ? (decimal?)item.Day4Id.Value : null, item.Day4, item.IsDay4Dirty, startDate.AddDays(3), container, ref timesheetsToDelete, ref activitySlipToInsert);
            ConstructDeleteTimesheetCreateSlip(session, item, item.Day5Id != null ? (decimal?)item.Day5Id.Value : null, item.Day5, item.IsDay5Dirty, startDate.AddDays(4), container, ref timesheetsToDelete, ref activitySlipToInsert);
            ConstructDeleteTimesheetCreateSlip(session, item, item.Day6Id != null ? (decimal?)item.Day6Id.Value : null, item.Day6, item.IsDay6Dirty, startDate.AddDays(5), container, ref timesheetsToDelete, ref activitySlipToInsert);
            ConstructDeleteTimesheetCreateSlip(session, item, item.Day7Id != null ? (decimal?)item.Day7Id.Value : null, item.Day7, item.IsDay7Dirty, startDate.AddDays(6), container, ref timesheetsToDelete, ref activitySlipToInsert);
        }

        /// <summary>
        /// Always sets the customer, but replaces the rate only for a chargeable activity measured
        /// in time, using the default rate for the activity, the employee and this customer. Any
        /// other activity keeps whatever rate the slip already had.
        /// </summary>
        private void SetSlipCustomerId(IDataSession session, IActivitySlip slip, int customerId, IActivity activity, int selectedEmployeeId)
        {
            slip.CustomerId = customerId;
            if (activity != null && activity.ActivityUnitType == ActivityUnit.Time && activity.Chargeable)
            {
                slip.Rate = ActivityService.GetDefaultRate(session, activity.Id, selectedEmployeeId, customerId);
            }
        }

        /// <summary>
        /// Builds an unsaved slip for one day from the row. The first rate lookup uses the
        /// CustomerId that the new item carries from GetNewItem, because the row's customer is
        /// applied afterwards; SetSlipCustomerId then looks the rate up again with the row's
        /// customer when the activity is chargeable time. A row with no activity gets ActivityId 0
        /// and no rate lookup.
        /// </summary>
        private IActivitySlip CreateNewSlip(IDataSession session, TimesheetContainerRow item, decimal hour, DateTime slipDate, ITimesheetEntryContainer container)
        {
            var slip = ActivitySlipService.GetNewItem();
            slip.ActivityId = item.Activity == null ? 0 : item.Activity.Id;
            slip.Date = slipDate;
            slip.ProviderCardId = container.SelectedEmployeeId;
            if (item.Activity != null)
            {
                slip.Rate = ActivityService.GetDefaultRate(session, item.Activity.Id, container.SelectedEmployeeId, slip.CustomerId);
            }

            if (item.CustomerId != null)
            {
                SetSlipCustomerId(session, slip, (int)item.CustomerId, item.Activity, container.SelectedEmployeeId);
            }
            slip.JobId = item.JobId;
            slip.HourlySalaryPayrollCategoryId = item.PayrollCategoryId;
            slip.UnitCount = hour;
            slip.StartStopDescription = item.StartStopDescription;
            slip.Notes = item.Notes;
            return slip;
        }

        /// <summary>
        /// Builds an unsaved timesheet entry, which has no activity or rate. CustomerId is assigned
        /// only when the row has one; otherwise it keeps the value set by GetNewItem.
        /// </summary>
        private ITimesheetEntry CreateNewTimesheetEntry(TimesheetContainerRow item, decimal hour, DateTime slipDate, ITimesheetEntryContainer container)
        {
            var timesheetEntry = TimesheetEntryService.GetNewItem();
            timesheetEntry.Date = slipDate;
            timesheetEntry.EmployeeId = container.SelectedEmployeeId;
            if (item.CustomerId != null)
            {
                timesheetEntry.CustomerId = item.CustomerId;
            }
            timesheetEntry.JobId = item.JobId;
            timesheetEntry.HourlyWagesPayrollCategoryId = item.PayrollCategoryId;
            timesheetEntry.Hours = hour;
            timesheetEntry.StartStopDescription = item.StartStopDescription;
            timesheetEntry.Notes = item.Notes;
            return timesheetEntry;
        }

        /// <summary>
        /// Changes only the fields the grid can edit and returns the same object it was given.
        /// </summary>
        private ITimesheetEntry UpdateExistingTimesheetEntry(ITimesheetEntry timesheetEntry, TimesheetContainerRow row, decimal hour)
        {
            timesheetEntry.HourlyWagesPayrollCategoryId = row.PayrollCategoryId;
            timesheetEntry.CustomerId = row.CustomerId;
            timesheetEntry.JobId = row.JobId;
            timesheetEntry.Hours = hour;
            timesheetEntry.StartStopDescription = row.StartStopDescription;
            timesheetEntry.Notes = row.Notes;
            return timesheetEntry;
        }

        /// <summary>
        /// Reapplies the row to a stored slip. A chargeable expense activity takes the activity's
        /// own Rate when it has one; any other chargeable activity gets the default rate for the
        /// slip's provider and current customer. A non-chargeable or missing activity has its
        /// adjustment and billed counts and amounts, its rate and its job cleared.
        /// </summary>
        private IActivitySlip UpdateExistingSlip(IDataSession session, IActivitySlip slip, TimesheetContainerRow row, decimal hour, ITimesheetEntryContainer container)
        {
            slip.HourlySalaryPayrollCategoryId = row.PayrollCategoryId;
            slip.ActivityId = row.Activity == null ? 0 : row.Activity.Id;
            if (row.Activity != null && row.Activity.Chargeable)
            {
                if (row.Activity.ActivityUnitType == ActivityUnit.Expense)
                {
                    if (row.Activity.Rate != null)
                        slip.Rate = (decimal)row.Activity.Rate;
                }
                else
                {
                    // The customer used here is the one already stored on the slip; if the row
                    // names a customer, SetSlipCustomerId below can replace this rate again for
                    // time activities.
                    slip.Rate = ActivityService.GetDefaultRate(session, slip.ActivityId, slip.ProviderCardId, slip.CustomerId);
                }
            }
            else
            {
                // Always clear adjustments and rounding info for non-billable timesheets
                slip.AdjustmentCount = 0.0m;
                slip.AdjustmentAmount = 0.0m;
                slip.AlreadyBilledCount = 0.0m;
                slip.AlreadyBilledAmount = 0.0m;
                slip.Rate = 0.0m;
                slip.JobId = null;
            }

            // Expense slips drop their start and end times whether or not the activity is
            // chargeable.
            if (row.Activity != null && row.Activity.ActivityUnitType == ActivityUnit.Expense)
            { // An expense timesheet
                slip.StartTime = null;
                slip.EndTime = null;
            }
			
            // With a customer, SetSlipCustomerId also refreshes the rate for chargeable time
            // activities; without one, the slip's customer is set to null.
            if(row.CustomerId != null)
                SetSlipCustomerId(session, slip, (int)row.CustomerId, row.Activity, container.SelectedEmployeeId);
            else
                slip.CustomerId = row.CustomerId; // DataBase column for CustomerID is nullable.
			
            // JobId is taken from the row in every case, including after the non-chargeable branch
            // above has set it to null.
            slip.JobId = row.JobId;
            slip.UnitCount = hour;
            slip.StartStopDescription = row.StartStopDescription;
            slip.Notes = row.Notes;

            return slip;
        }

        #endregion


        /// <summary>
        /// Runs single-container processing through the base class, then reports the flags left on
        /// this instance by the latest completed PerformProcessing. The outcome of the base call is
        /// not checked here.
        /// </summary>
        public void ProcessContainer(ITimesheetEntryContainer container, out bool isPaidToEmployee, out bool isHoursPaid)
        {
            ProcessContainer(container);

            isPaidToEmployee = _isPaidToEmployee;
            isHoursPaid = _isHoursPaid;
        }

        /// <summary>
        /// Processes several containers in one transaction scope and one unit of work, sharing one
        /// validation context. Because of the short-circuit &amp;&amp;, once any container fails,
        /// Process is not called for the ones after it. results gathers the messages from each
        /// container that was processed.
        /// </summary>
        public bool ProcessContainer(IEnumerable<ITimesheetEntryContainer> containers, out IEnumerable<IValidationResult> results)
        {            
            var processResult = true;
            using (var txnScope = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
            {
                using (var uow = ((ISAPICompanyFile)CompanyFile).GetNewUnitOfWork(false))
                {
                    var validationContext = GetValidationContext(false);
                    var allResults = new List<IValidationResult>();
                    foreach (var container in containers)
                    {
                        IEnumerable<IValidationResult> containerResults = null;
                        processResult = processResult && Process(container, false, out containerResults, uow, validationContext);
                        // The null check matters after an earlier failure, because Process is then
                        // skipped and containerResults stays null.
                        if (containerResults != null) allResults.AddRange(containerResults);
                    }
                    results = allResults;
                }
                // Complete is called only when every processed container succeeded.
                if(processResult) txnScope.Complete();
            }
            return processResult;
        }

        /// <summary>
        /// Returns the base result. On success it also reports the two paid flags from this
        /// instance; on failure both flags are reported as false instead of being read from the
        /// fields.
        /// </summary>
        public bool ProcessContainer(ITimesheetEntryContainer container, out IEnumerable<IValidationResult> results,
                                out bool isPaidToEmployee, out bool isHoursPaid)
        {
            var processResult = base.ProcessContainer(container, out results);
            if (processResult)
            {
                isPaidToEmployee = _isPaidToEmployee;
                isHoursPaid = _isHoursPaid;
                return true;
            }
            isPaidToEmployee = false;
            isHoursPaid = false;
            return false;
        }

        /// <summary>
        /// Deletes slips and timesheet entries by id in two batches, outside any container. A
        /// HuxleyValidationException from either batch is caught and its results are kept, and
        /// afterwards all collected results are thrown together in one exception. Other exception
        /// types are not caught, and an empty id set skips its service call.
        /// </summary>
        public void DeleteTimesheets(IEnumerable<int> activitySlipIdsToDelete, IEnumerable<int> timesheetIdsToDelete)
        {
            var validationResults = new List<IValidationResult>();
	
	    try
	    {
	        if (activitySlipIdsToDelete.Any())
	        {
	            ActivitySlipService.DeleteItems(activitySlipIdsToDelete);
	        }
	    }
	    catch (HuxleyValidationException ex)
	    {
	        validationResults.AddRange(ex.ValidationResults);
	    }
		// The timesheet IDs are still deleted after errors above.
	    try
	    {
	        if (timesheetIdsToDelete.Any())
	        {
	            TimesheetEntryService.DeleteItems(timesheetIdsToDelete);
	        }
	    }
	    catch (HuxleyValidationException ex)
	    {
	        validationResults.AddRange(ex.ValidationResults);
	    }
			
            // Nothing is thrown when neither batch reported validation results.
            if (validationResults.Any())
            {
                throw new HuxleyValidationException(validationResults);
            }
        }
    }
};
