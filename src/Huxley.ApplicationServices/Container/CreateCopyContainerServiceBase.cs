/*
 * Saves new create-copy entries in a fixed order: template, then action, then periodic schedule,
 * each validated before it is inserted. The type parameters choose the template type and the
 * services that insert templates and the two kinds of create action; each service is obtained
 * through CreateService every time it is needed. Each step feeds the next: the inserted template's
 * Id goes into the action, and the inserted action's Id becomes the schedule's only action. The
 * internal ProcessContainer overload lets a dispatching service run this inside its own session
 * and validation context and read back the last saved schedule id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Services.API.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    public class CreateCopyContainerServiceBase<TITemplate, TITemplateService, TICreateAction, TICreateActionService, TIPromptUserToCreateAction, TIPromptUserToCreateActionService>
        : ObjectContainerBusinessServiceBase<CreateCopyContainer, ICreateCopyContainer>
        where TITemplate : class, IAggregateRoot
        where TITemplateService : class, IBusinessObjectService<TITemplate>
        where TICreateAction : class, ICreateFromTemplateAction
        where TICreateActionService : class, IActionServiceBase<TICreateAction>
        where TIPromptUserToCreateAction : class, ICreateFromTemplateAction
        where TIPromptUserToCreateActionService : class, IActionServiceBase<TIPromptUserToCreateAction>
    {
        public CreateCopyContainerServiceBase(ICompanyFile cf) : base(cf)
        {
        }

        private TITemplateService GetTemplateService()
        {
            return CreateService<TITemplateService>();
        }

        private TICreateActionService GetCreateActionService()
        {
            return CreateService<TICreateActionService>();
        }

        private TIPromptUserToCreateActionService GetPromptUserCreateActionService()
        {
            return CreateService<TIPromptUserToCreateActionService>();
        }

        private ISubPeriodicScheduleService GetSubPeriodicScheduleService()
        {
            return CreateService<ISubPeriodicScheduleService>();
        }

        private IPeriodicScheduleService GetPeriodicScheduleService()
        {
            return CreateService<IPeriodicScheduleService>();
        }

        /// <summary>
        /// Rejects a container with no entries by throwing ArgumentException, naming "container" as
        /// the parameter.
        /// </summary>
        protected override void PreValidateContainer(ICreateCopyContainer container)
        {
            if (container.CreateCopyItems.Count == 0)
            {
                throw new ArgumentException("You must provide an Template to process", "container");
            }
        }

        /// <summary>
        /// Holds the Id of the schedule inserted for the latest new entry. With several new entries
        /// it ends as the last one's Id, and it stays unchanged when no entry is new.
        /// </summary>
        private int _lastSavedScheduleId;

        internal bool ProcessContainer(ICreateCopyContainer container, bool ignoreWarnings, IDataContext session, IValidationContext context, out IEnumerable<IValidationResult> results, out int lastSavedScheduleId)
        {
            // On failure the out id is 0 rather than the field's current value, so an id left from
            // an earlier run is not reported.
            if (ProcessContainer(container, ignoreWarnings, out results, session, context))
            {
                lastSavedScheduleId = _lastSavedScheduleId;
                return true;
            }
            lastSavedScheduleId = 0;
            return false;
        }

        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, ICreateCopyContainer container, bool ignoreWarnings)
        {
            IEnumerable<IValidationResult> results = Enumerable.Empty<IValidationResult>();
            // An entry whose template is not new is skipped. The results then still hold the
            // previous entry's validation results, or the empty sequence if there were none.
            foreach (ICreateCopyContainerItem item in container.CreateCopyItems)
            {

                //  if template is new then the data in the container is the new template
                // all we need to do is validate then save the templat, update it's ID to the actioin, 
                // and finally save the action

                if (item.Template.IsNew)
                {
                    // validate template
                    results = ValidateObject(item.Template, session, context);
                    // Errors always stop processing. Warnings stop it only when ignoreWarnings is
                    // false, and the same rule applies after each later validation. For example, a
                    // single warning with ignoreWarnings false returns before the template is
                    // inserted.
                    if (results.Any(v => v.Severity == Severity.Error))
                    {
                        return results;
                    }
                    if (!ignoreWarnings)
                    {
                        if (results.Any(v => v.Severity == Severity.Warning))
                        {
                            return results;
                        }
                    }

                    // Insert the template
                    TITemplate template = GetTemplateService().InsertItem(item.Template as TITemplate);

                    // Now update the action template Id with the new template id
                    ICreateFromTemplateAction action = item.CreateFromTemplateAction;
                    // Takes the Id from the template that InsertItem returned, so the action
                    // refers to the inserted template.
                    action.TemplateId = template.Id;

                    // validate the action
                    results = ValidateObject(action, session, context);
                    if (results.Any(v => v.Severity == Severity.Error))
                    {
                        return results;
                    }
                    if (!ignoreWarnings)
                    {
                        if (results.Any(v => v.Severity == Severity.Warning))
                        {
                            return results;
                        }
                    }

                    // Insert the action
                    if (action is TIPromptUserToCreateAction)
                    {
                        action = GetPromptUserCreateActionService().InsertItem(action as TIPromptUserToCreateAction);
                    }
                    else
                    {
                        action = GetCreateActionService().InsertItem(action as TICreateAction);
                    }

                    // Now update the periodic schedule
                    IPeriodicSchedule schedule = item.PeriodicSchedule;
                    // Clearing first leaves the new action as the schedule's only action. If the
                    // schedule carried actions 3 and 7 and the inserted action has Id 12, Actions
                    // ends holding just 12.
                    schedule.Actions.Clear();
                    schedule.Actions.Add(action.Id);

                    //validate the periodic schedule
                    results = ValidateObject(schedule, session, context);
                    if (results.Any(v => v.Severity == Severity.Error))
                    {
                        return results;
                    }
                    if (!ignoreWarnings)
                    {
                        if (results.Any(v => v.Severity == Severity.Warning))
                        {
                            return results;
                        }
                    }

                    //Insert the sheduled
                    if (schedule is ISubPeriodicSchedule)
                    {
                        schedule = GetSubPeriodicScheduleService().InsertItem(schedule as ISubPeriodicSchedule);
                    }
                    else
                    {
                        schedule = GetPeriodicScheduleService().InsertItem(schedule);
                    }

                    //Save the schedule so we don't lock the templates that are meant to be schedules 
                    session.SubmitChanges();

                    // output
                    item.Template = template;
                    item.CreateFromTemplateAction = action;
                    item.PeriodicSchedule = schedule;

                    _lastSavedScheduleId = schedule.Id;
                }
                
            }
            return results;
        }
    }
}
