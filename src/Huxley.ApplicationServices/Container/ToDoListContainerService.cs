using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Services.API;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.Services;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// The business service for the ToDoList screen.
    /// </summary>
    [RegisterProfiledType(typeof(IToDoListContainerService), ProductCode.None, ComplianceRegion.None)]
    [EndpointContract(typeof(IToDoListContainerService))]
    public class ToDoListContainerService : ObjectContainerBusinessServiceBase<ToDoListContainer, IToDoListContainer>, IToDoListContainerService
    {
        /// <summary>
        /// Services are created on first use by the properties below and cached for the life of
        /// this instance.
        /// </summary>
        private IPresentationService _presentationService;
        //Custom Email for Event
        private Dictionary<string, ICustomEmailContent> _customEmailContents;
        /// <summary>
        /// Events created by the last recurring-sales run, in the order their schedules were
        /// listed; read by the ProcessRecurringSales wrappers.
        /// </summary>
        private List<IEventCreatedFromTemplate> _createdEvents;
        private IScheduleService _scheduleService;
        private IContactLogService _contactLogService;
        private ICustomEmailContentService _customEmailContentService;
        /// <summary>
        /// Ids of contact logs whose next-contact date the last contact-alert run cleared; copied
        /// out by the RemoveContactAlerts wrappers.
        /// </summary>
        private List<int> _processedContactAlertsIds;
        

        public ToDoListContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        #region Properties

        private IPresentationService PresentationService
        {
            get
            {
                if (this._presentationService == null)
                {
                    this._presentationService = this.CreateService<IPresentationService>();
                }
                return this._presentationService;
            }
        }

        private IScheduleService ScheduleService
        {
            get
            {
                // The null-coalescing assignment creates the service once and reuses it on later
                // reads.
                return this._scheduleService ??
                      (this._scheduleService = this.CreateService<IScheduleService>());
            }
        }

        private IContactLogService ContactLogService
        {
            get
            {
                if (this._contactLogService == null)
                {
                    this._contactLogService = this.CreateService<IContactLogService>();
                }
                return this._contactLogService;
            }
        }

        private ICustomEmailContentService CustomEmailContentService
        {
            get
            {
                if (this._customEmailContentService == null)
                {
                    this._customEmailContentService = this.CreateService<ICustomEmailContentService>();
                }
                return this._customEmailContentService;
            }
        }

        #endregion Properties

        /// <summary>
        /// Runs when the screen's composite is built. Each list is fetched and materialised with
        /// ToList, so the container holds a fixed, already sorted snapshot rather than a deferred
        /// query.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<ToDoListContainer> composite)
        {
            base.SetupCompositeObject(composite);

            //NOTE if ToDoListContainer is updated. ToDoItemContainerService should be updated also
            var container = composite.ObjectContainer;
            // Schedules with no next due date get DateTime.MaxValue as their sort key, so they
            // sort after every dated schedule. For next-due values of 1 March, none and 5 January,
            // the order is 5 January, 1 March, then the undated one.
            DateTime nullNextDueDate = DateTime.MaxValue; //set this value so we don't get exception while sorting

            container.OpenSales = PresentationService.GetOpenSaleEvents()
                .OrderBy(a => a.DueDate).ToList();

            container.OpenPurchases = PresentationService.GetOpenPurchaseEvents()
                .OrderBy(a => a.DueDate).ToList();

            container.RecurringTransactions = PresentationService.GetRecurringTransactionsExceptSalesPurchases()
                .OrderBy(a => a.NextDue.GetValueOrDefault(nullNextDueDate)).ToList();

            container.RecurringSales = PresentationService.GetRecurringSales()
                .OrderBy(a => a.NextDue.GetValueOrDefault(nullNextDueDate)).ToList();

            container.RecurringPurchases = PresentationService.GetRecurringPurchases()
                .OrderBy(a => a.NextDue.GetValueOrDefault(nullNextDueDate)).ToList();

            container.ExpiringDiscounts = PresentationService.GetExpiringDiscounts()
                .OrderBy(a => a.DueDate).ToList();

            // Orders sort by promised date, stock alerts by name and contact alerts by recontact
            // date.
            container.SaleOrders = PresentationService.GetSaleOrders().OrderBy(a => a.PromisedDate).ToList();

            container.PurchaseOrders = PresentationService.GetPurchaseOrders().OrderBy(a => a.PromisedDate).ToList();

            container.StockAlerts = PresentationService.GetStockAlert().OrderBy(a => a.Name).ToList();

            container.ContactAlerts = PresentationService.GetContactAlert().OrderBy(a => a.RecontactDate).ToList();
        }

        /// <summary>
        /// Chooses the branch from ContainerType. RecurringTransaction, RecurringSales and
        /// ContactAlert each return their own validation results, and any other type goes to the
        /// base class processing.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IToDoListContainer container, bool ignoreWarnings)
        {
            if (container.ContainerType == ToDoContainerType.RecurringTransaction)
            {
                return this.ProcessRecurringTransactions(session, context, container, ignoreWarnings);
            }
            if (container.ContainerType == ToDoContainerType.RecurringSales)
            {
                return this.ProcessRecurringSales(session, context, container, ignoreWarnings);
            }
            if (container.ContainerType == ToDoContainerType.ContactAlert)
            {
                return this.ProcessContactAlerts(session, context, container, ignoreWarnings);
            }

            return base.PerformProcessing(session, context, container, ignoreWarnings);
        }

        #region IToDoListContainerService implementation

        /// <summary>
        /// Returns whether ProcessContainer succeeded along with its results, and the ids that
        /// ProcessContactAlerts recorded during that call.
        /// </summary>
        public bool RemoveContactAlerts(IToDoListContainer container, out IEnumerable<int> processedContactAlertIds, out IEnumerable<IValidationResult> results)
        {
            bool processContainerSucceed = ProcessContainer(container, out results);
            processedContactAlertIds = _processedContactAlertsIds;

            return processContainerSucceed;
        }

        /// <summary>
        /// Same as the overload above, but without the validation results or success flag.
        /// </summary>
        public void RemoveContactAlerts(IToDoListContainer container, out IEnumerable<int> processedContactAlertIds)
        {
            ProcessContainer(container);
            processedContactAlertIds = _processedContactAlertsIds;
        }

        /// <summary>
        /// Each listed contact log is loaded, its next-contact date is set to null and the log is
        /// saved. Ids with no matching log are skipped, so for ids 3, 8 and 11 where 8 does not
        /// exist, the recorded list is 3 and 11. ContactLogIdsToRemove must not be null, since
        /// foreach over null throws. No validation results are produced.
        /// </summary>
        private IEnumerable<IValidationResult> ProcessContactAlerts(IDataContext session, IValidationContext context, IToDoListContainer container, bool ignoreWarnings)
        {
            // A fresh list per run keeps ids from an earlier run out of this run's output.
            _processedContactAlertsIds = new List<int>();
            foreach (var contactLogId in container.ContactLogIdsToRemove)
            {
                var contactLog = ContactLogService.GetItemById(contactLogId);
                if (contactLog != null)
                {
                    contactLog.NextContactDate = null;
                    ContactLogService.UpdateItem(contactLog);
                    _processedContactAlertsIds.Add(contactLog.Id);
                }
            }

            return Enumerable.Empty<IValidationResult>();
        }

        /// <summary>
        /// Returns whether ProcessContainer succeeded, its validation results, and the schedule ids
        /// that produced an event in that run.
        /// </summary>
        public bool ProcessRecurringTransactions(IToDoListContainer container, out IEnumerable<int> processRecurringTransScheduleIds, out IEnumerable<IValidationResult> results)
        {
            bool processContainerSucceed = ProcessContainer(container, out results);
            processRecurringTransScheduleIds = _processRecurringTransScheduleIds;

            return processContainerSucceed;
        }

        public void ProcessRecurringTransactions(IToDoListContainer container, out IEnumerable<int> processRecurringTransScheduleIds)
        {
            ProcessContainer(container);
            processRecurringTransScheduleIds = _processRecurringTransScheduleIds;
        }

        /// <summary>
        /// Shared by the recurring-transaction and recurring-sales branches; whichever ran last
        /// determines what the wrappers copy out.
        /// </summary>
        private List<int> _processRecurringTransScheduleIds;

        /// <summary>
        /// Performs the action of each listed schedule on RecurringTransactionDate and records the
        /// schedule id only when an event was created. For ids 4 and 7 where 7 yields no event, the
        /// output is 4 alone.
        /// </summary>
        private IEnumerable<IValidationResult> ProcessRecurringTransactions(IDataContext session, IValidationContext context, IToDoListContainer container, bool ignoreWarnings)
        {
            _processRecurringTransScheduleIds = new List<int>();
            var result = new List<IValidationResult>();

            var recurringTransactionDate = container.RecurringTransactionDate;

            foreach (var scheduleId in container.RecurringTransactionScheduleIds)
            {
                IEventCreatedFromTemplate createdEvent;
                // ToDo List screen should not perform validation.
                if (ignoreWarnings)
                {
                    // With ignoreWarnings set, the overload without results is used, so no
                    // validation results are collected for this schedule.
                    createdEvent = ScheduleService.PerformScheduleAction(scheduleId, recurringTransactionDate);
                }
                else
                {
                    IEnumerable<IValidationResult> results;
                    createdEvent = ScheduleService.PerformScheduleAction(scheduleId, recurringTransactionDate, out results);

                    foreach (var r in results)
                    {
                        // Each result's Parameters is replaced with the schedule id, so the caller
                        // can tell which schedule it belongs to.
                        r.Parameters = new object[] { scheduleId };
                    }

                    result.AddRange(results);
                }

                if (createdEvent != null)
                {
                    _processRecurringTransScheduleIds.Add(scheduleId);
                }
            }

            return result;
        }

        public bool ProcessRecurringSales(IToDoListContainer container, out IEnumerable<int> processRecurringTransScheduleIds,
            out IEnumerable<IValidationResult> results, out IEnumerable<IEventCreatedFromTemplate> createdEvents, out IDictionary<string, ICustomEmailContent> customEmailContents)
        {
            bool processContainerSucceed = ProcessContainer(container, out results);
            processRecurringTransScheduleIds = _processRecurringTransScheduleIds;
            createdEvents = _createdEvents;
            customEmailContents = _customEmailContents;

            return processContainerSucceed;
        }

        /// <summary>
        /// Like the overload above, but drops the success flag and validation results.
        /// </summary>
        public void ProcessRecurringSales(IToDoListContainer container, out IEnumerable<int> processRecurringTransScheduleIds,
            out IEnumerable<IEventCreatedFromTemplate> createdEvents, out IDictionary<string, ICustomEmailContent> customEmailContents)
        {
            ProcessContainer(container);
            processRecurringTransScheduleIds = _processRecurringTransScheduleIds;
            createdEvents = _createdEvents;
            customEmailContents = _customEmailContents;
        }

        /// <summary>
        /// Works like the recurring-transaction branch, but for each created event it also fetches
        /// custom email content matching the event's action type and keeps the event itself. All
        /// three outputs are rebuilt from empty at the start of the run.
        /// </summary>
        private IEnumerable<IValidationResult> ProcessRecurringSales(IDataContext session, IValidationContext context, IToDoListContainer container, bool ignoreWarnings)
        {
            _createdEvents = new List<IEventCreatedFromTemplate>();
            _customEmailContents = new Dictionary<string, ICustomEmailContent>();
            _processRecurringTransScheduleIds = new List<int>();
            var result = new List<IValidationResult>();

            var recurringTransactionDate = container.RecurringTransactionDate;

            foreach (var scheduleId in container.RecurringTransactionScheduleIds)
            {
                IEventCreatedFromTemplate createdEvent;
                // ToDo List screen should not perform validation.
                if (ignoreWarnings)
                {
                    createdEvent = ScheduleService.PerformScheduleAction(scheduleId, recurringTransactionDate);
                }
                else
                {
                    IEnumerable<IValidationResult> results;
                    // Otherwise the overload that returns validation results is used, and the
                    // results for all schedules are gathered into one list.
                    createdEvent = ScheduleService.PerformScheduleAction(scheduleId, recurringTransactionDate, out results);

                    foreach (var r in results)
                    {
                        r.Parameters = new object[] { scheduleId };
                    }

                    result.AddRange(results);
                }

                if (createdEvent != null)
                {
                    ICustomEmailContent customEmailContent;
                    // Only sale invoices, quotes and orders have a matching email type. Other
                    // action types still get an entry, with null content.
                    switch (createdEvent.ActionType)
                    {
                        case ActionTemplateType.SaleInvoice:
                            customEmailContent = CustomEmailContentService.GetCustomEmailContent(EmailType.Invoice, createdEvent.EventId);
                            break;
                        case ActionTemplateType.SaleQuote:
                            customEmailContent = CustomEmailContentService.GetCustomEmailContent(EmailType.Quote, createdEvent.EventId);
                            break;
                        case ActionTemplateType.SaleOrder:
                            customEmailContent = CustomEmailContentService.GetCustomEmailContent(EmailType.SaleOrder, createdEvent.EventId);
                            break;
                        default:
                            customEmailContent = null;
                            break;
                    }

                    // The key joins the action type name, notify user id and event id; for
                    // example, SaleInvoice, 12 and 305 give "SaleInvoice-12-305". Dictionary.Add
                    // throws ArgumentException if two events in one run produce the same key.
                    var customEmailContentKey = String.Format("{0}-{1}-{2}", createdEvent.ActionType, createdEvent.NotifyUserId, createdEvent.EventId);
                    _customEmailContents.Add(customEmailContentKey, customEmailContent);

                    // The schedule id and the event are added together, so the id list and the
                    // event list stay in the same order and length.
                    _processRecurringTransScheduleIds.Add(scheduleId);
                    _createdEvents.Add(createdEvent);
                }
            }

            return result;
        }

        #endregion IToDoListContainerService implementation

    }
}
