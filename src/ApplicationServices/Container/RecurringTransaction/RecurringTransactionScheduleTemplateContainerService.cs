/*
 * Loads, validates and saves a recurring transaction setup made of three linked records: a
 * template, an action that is either a create action or a prompt-user action, and a periodic or
 * sub-periodic schedule whose Actions list holds the action's id. The setup overrides fill the
 * container either from a stored schedule id or with new items. PerformProcessing validates all
 * three records and filters some validation codes. It then calls SetDataOnNew or SetDataOnEdit and
 * submits the session. Saving runs template, then action, then schedule, because each later record
 * stores the id of the earlier one. Subclasses supply the template's save-changes flag and
 * template creation through the virtual hooks at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Utilities.Context;
using IPeriodicScheduleService = VALNEVIK.Huxley.API.Services.RecurringTransaction.IPeriodicScheduleService;
using ISubPeriodicScheduleService = VALNEVIK.Huxley.API.Services.RecurringTransaction.ISubPeriodicScheduleService;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Generic base for each template kind: the type arguments pair a concrete container with its
    /// template, template service, and the two action types and their services.
    /// </summary>
    public class RecurringTransactionScheduleTemplateContainerService<TContainer, TIContainer, TIEntityToTemplate, TITemplate, TITemplateService, TICreateAction, TICreateActionService, TIPromptUserToCreateAction, TIPromptUserToCreateActionService>
        : ObjectContainerBusinessServiceBase<TContainer, TIContainer>,
        IRecurringTransactionScheduleTemplateContainerService<TIContainer, TIEntityToTemplate, TITemplate, TICreateAction, TIPromptUserToCreateAction>
        where TContainer : class, TIContainer, new()
        where TIContainer : class, IRecurringTransactionScheduleContainer<TIEntityToTemplate, TITemplate, TICreateAction, TIPromptUserToCreateAction>
        where TIEntityToTemplate : class, IAggregateRoot
        where TITemplate : class, IAggregateRoot
        where TITemplateService : class, IBusinessObjectService<TITemplate>
        where TICreateAction : class, ICreateFromTemplateAction
        where TICreateActionService : class, IActionServiceBase<TICreateAction>
        where TIPromptUserToCreateAction : class, ICreateFromTemplateAction
        where TIPromptUserToCreateActionService : class, IActionServiceBase<TIPromptUserToCreateAction>
    {
        public RecurringTransactionScheduleTemplateContainerService(ICompanyFile cf) : base(cf)
        {
        }

        /// <summary>
        /// Besides base setup, the container receives user preferences, recurring-schedule lookup
        /// values, and the validation rules for the prompt action and the sub-periodic schedule.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<TContainer> composite)
        {
            base.SetupCompositeObject(composite);

            SetUserPreferences(composite);
            SetLookupValues(composite, SetType.RecurringTransactionSchedule);

            var container = composite.ObjectContainer;
            container.PromptToCreateActionRules = GetPromptUserToCreateActionService().GetValidationRules(typeof(TICreateAction));
            container.SubPeriodScheduleRules = GetSubPeriodicScheduleService().GetValidationRules(typeof(ISubPeriodicSchedule));
        }

        /// <summary>
        /// The id is a schedule id, not a template id; the template is reached through the
        /// schedule's action.
        /// </summary>
        protected override void SetupContainerObjectById(TContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);

            // Find the schedule first before the template in case the service layer does some checks on the projection when 
            // fetching the template from the ibo view
            var schedule = GetPeriodicScheduleService().GetItemById(id);

            if (schedule == null)
                return;

            // A stored schedule fills exactly one of the two schedule slots, and that slot is
            // later used to decide whether the container is periodic.
            if (schedule is ISubPeriodicSchedule)
                container.SubPeriodicSchedule = (ISubPeriodicSchedule)schedule;
            else
                container.PeriodicSchedule = (IPeriodicSchedule)schedule;

            // This must run before the template lookup below, because the template id is read from
            // the loaded create action.
            SetupContainerObjectCreateActions(container, schedule);

            TITemplate template = GetTemplateService().GetItemById(container.CreateAction.TemplateId);

            // A null flag from the hook is shown as false.
            container.SaveMyChanges = GetTemplateSaveChanges(template) ?? false;
        }

        /// <summary>
        /// A schedule with no actions gets a new prompt action. Otherwise only the first action id
        /// is used, and it is loaded through the create-action service.
        /// </summary>
        private void SetupContainerObjectCreateActions(TContainer container, ISchedule schedule)
        {
            if (!schedule.Actions.Any())
                container.PromptUserToCreateAction = GetPromptUserToCreateActionService().GetNewItem();
            else
            {
                // Get the create action for edit mode
                int actionId = schedule.Actions.FirstOrDefault();
                container.CreateAction = GetCreateActionService().GetItemById(actionId);
            }
        }

        /// <summary>
        /// A new container always starts with a periodic schedule. Its action is chosen by
        /// SetupContainerObjectCreateActions, which gives a new prompt action when the schedule's
        /// Actions list is empty.
        /// </summary>
        public override void SetupContainerObjectNewContainer(TContainer container)
        {
            base.SetupContainerObjectNewContainer(container);

            container.PeriodicSchedule = GetPeriodicScheduleService().GetNewItem();

            SetupContainerObjectCreateActions(container, container.PeriodicSchedule);
        }

        /// <summary>
        /// Rejects a container that has neither a source entity nor a stored template id, since
        /// there would be nothing to build or load a template from.
        /// </summary>
        protected override void PreValidateContainer(TIContainer container)
        {
            if (container.Entity == null && container.TemplateId.IsNew())
            {
                throw new ArgumentException("You must provide an Template to process", "container");
            }
        }

        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, TIContainer container, bool ignoreWarnings)
        {
            // TemplateId is Entity is Null - return empty list to allow validation of IBO
            if (container.Entity == null && container.TemplateId.IsNew())
            {
                return Enumerable.Empty<IValidationResult>();
            }

            // A new container builds its template from the entity through the
            // CreateTemplateFromEvent hook, and the base hook returns null. An existing container
            // reloads the template by TemplateId.
            container.Template = container.IsNew ? CreateTemplateFromEvent(container.Entity) : GetTemplateService().GetItemById(container.TemplateId);
            // Validate all the business objects
            {
                IEnumerable<IValidationResult> validationResults = ValidateBusinessObjects(session, context, container);

                // The filters below are lazy Where clauses over the list, so each Any and the
                // returned sequence re-run all of them.
                validationResults = validationResults.Where(x => x.Code != ValidationCodes.TransactionDateAfterFinishDate);
                // A prompt action being present drops every ItemBlank result, whichever object
                // raised it.
                if (container.PromptUserToCreateAction != null)
                    validationResults = validationResults.Where(x => x.Code != ValidationCodes.ItemBlank);

                // Schedule-name uniqueness results are ignored only when creating.
                if (container.IsNew)
                {
                    validationResults = validationResults.Where(x => x.Code != ValidationCodes.ScheduleNameMustBeUnique && x.Code != ValidationCodes.ScheduleNameAlreadyExists);
                }

                // Warnings take precedence: unless ignoreWarnings is set, any warning returns only
                // the warnings, so errors stay hidden until the caller resubmits with
                // ignoreWarnings. For example, one warning plus two errors returns just the
                // warning.
                if (!ignoreWarnings)
                {
                    if (validationResults.Any(x => x.Severity == Huxley.API.Core.Validation.Severity.Warning))
                        return validationResults.Where(r => r.Severity == Huxley.API.Core.Validation.Severity.Warning);
                }
                if (validationResults.Any(x => x.Severity == Huxley.API.Core.Validation.Severity.Error))
                    return validationResults.Where(r => r.Severity == Huxley.API.Core.Validation.Severity.Error);
            }

            // Reached only when no errors remain. A return at either validation step means nothing
            // is inserted or updated.
            if (container.IsNew)
                SetDataOnNew(container);
            else
                SetDataOnEdit(container);

            // Runs only if the new or edit path completes without throwing.
            session.SubmitChanges();

            return Enumerable.Empty<IValidationResult>();
        }

        /// <summary>
        /// Each getter asks CreateService for a service instance on every call.
        /// </summary>
        protected TITemplateService GetTemplateService()
        {
            return CreateService<TITemplateService>();
        }

        protected TICreateActionService GetCreateActionService()
        {
            return CreateService<TICreateActionService>();
        }

        protected TIPromptUserToCreateActionService GetPromptUserToCreateActionService()
        {
            return CreateService<TIPromptUserToCreateActionService>();
        }

        protected IPeriodicScheduleService GetPeriodicScheduleService()
        {
            return CreateService<IPeriodicScheduleService>();
        }

        protected ISubPeriodicScheduleService GetSubPeriodicScheduleService()
        {
            return CreateService<ISubPeriodicScheduleService>();
        }

        /// <summary>
        /// Exactly three objects are validated: the template, whichever action matches
        /// IsAutomaticallyRecorded, and whichever schedule matches IsPeriodicSchedule.
        /// </summary>
        private List<IValidationResult> ValidateBusinessObjects(IDataContext session, IValidationContext context,
            TIContainer container)
        {
            var results = new List<IValidationResult>();
            results.AddRange(ValidateObject(container.Template, session, context));
            results.AddRange(container.IsAutomaticallyRecorded ? ValidateObject(container.CreateAction, session, context) : ValidateObject(container.PromptUserToCreateAction, session, context));
            ISchedule schedule = container.IsPeriodicSchedule ? container.PeriodicSchedule : container.SubPeriodicSchedule;
            results.AddRange(ValidateObject(schedule, session, context));
            return results;
        }

        private void SetDataOnNew(TIContainer container)
        {
            // The flag is copied onto the template before the insert so that it is stored with it.
            SetTemplateSaveChanges(container.Template, container.SaveMyChanges);

            OnBeforeSaveTemplate(container.Template, container);
            TITemplate template = GetTemplateService().InsertItem(container.Template);
            // The inserted template replaces the container's copy so that its Id can be used
            // below.
            container.Template = template;

            IAction action;
            if (container.IsAutomaticallyRecorded)
            {
                container.CreateAction.TemplateId = template.Id;
                action = (IAction)GetCreateActionService().InsertItem(container.CreateAction);
            }
            else
            {
                container.PromptUserToCreateAction.TemplateId = template.Id;
                action = (IAction)GetPromptUserToCreateActionService().InsertItem(container.PromptUserToCreateAction);
            }
            ISchedule container_schedule = container.IsPeriodicSchedule
                ? container.PeriodicSchedule
                : container.SubPeriodicSchedule;
            // The schedule always ends up with exactly one action id, the one just inserted.
            container_schedule.Actions.Clear();
            container_schedule.Actions.Add(action.Id);
            // If the schedule insert fails, the template and action inserted above are not removed
            // here.
            try
            {
                if (container.IsPeriodicSchedule)
                    GetPeriodicScheduleService().InsertItem(container_schedule as IPeriodicSchedule);
                else
                    GetSubPeriodicScheduleService().InsertItem(container_schedule as ISubPeriodicSchedule);
            }
            catch
            {
                container_schedule.Actions.Clear(); //reset the container to allow reuse
                throw;
            }
        }

        /// <summary>
        /// Edits the template flag, inserts or updates the selected action, then updates or
        /// replaces the schedule. Finally it deletes the old action when a new one of the other
        /// kind replaced it and nothing still references it.
        /// </summary>
        private void SetDataOnEdit(TIContainer container)
        {
            // The stored schedule is looked up as periodic first, falling back to sub-periodic.
            // Its first action id is kept as the action being replaced.
            IPeriodicSchedule schedule = GetPeriodicScheduleService().GetItemById(container.ScheduleId);

            if (schedule == null)
            {
                schedule = GetSubPeriodicScheduleService().GetItemById(container.ScheduleId);
            }

            ISchedule container_schedule = container.IsPeriodicSchedule
                ? container.PeriodicSchedule
                : container.SubPeriodicSchedule;

            TITemplate template = container.Template;
            // The template is written only when its stored flag is null or differs from the
            // container's; for example, stored false with SaveMyChanges true sets the flag and
            // calls UpdateItem.
            if (GetTemplateSaveChanges(template) == null || GetTemplateSaveChanges(template) != container.SaveMyChanges)
            {
                SetTemplateSaveChanges(template, container.SaveMyChanges);
                GetTemplateService().UpdateItem(template);
            }

            // Actions holds integer ids, so a stored schedule with no actions gives 0 here.
            int initialActionId = schedule.Actions.FirstOrDefault();

            bool createdNewCreateAction = false, createdNewPromptUserToCreateAction = false;
            IAction action;
            // An action that is still new means the user switched action kinds, so it is inserted
            // and flagged for cleanup of the old one. Otherwise the existing action is updated in
            // place.
            if (container.IsAutomaticallyRecorded)
            {
                if (container.CreateAction.IsNew)
                {
                    createdNewCreateAction = true;
                    action = (IAction)GetCreateActionService().InsertItem(container.CreateAction);
                }
                else
                    action = (IAction)GetCreateActionService().UpdateItem(container.CreateAction);
            }
            else
            {
                if (container.PromptUserToCreateAction.IsNew)
                {
                    createdNewPromptUserToCreateAction = true;
                    action = (IAction)GetPromptUserToCreateActionService().InsertItem(container.PromptUserToCreateAction);

                }
                else
                    action = (IAction)GetPromptUserToCreateActionService().UpdateItem(container.PromptUserToCreateAction);
            }

            container_schedule.Actions.Clear();
            container_schedule.Actions.Add(action.Id);

            try
            {
                // A switch between periodic and sub-periodic cannot be an update, so the stored
                // schedule is deleted by its own kind and the container's schedule is inserted as
                // the other kind.
                if (((IBusinessObject)container_schedule).IsNew) //the schedule has been changed between update/insert
                {
                    if (schedule is ISubPeriodicSchedule)
                        GetSubPeriodicScheduleService().DeleteItem(schedule.Id);
                    else if (schedule is IPeriodicSchedule)
                        GetPeriodicScheduleService().DeleteItem(schedule.Id);

                    if (container.IsPeriodicSchedule)
                        GetPeriodicScheduleService().InsertItem(container_schedule as IPeriodicSchedule);
                    else
                        GetSubPeriodicScheduleService().InsertItem(container_schedule as ISubPeriodicSchedule);
                }
                else
                {
                    if (container.IsPeriodicSchedule)
                        GetPeriodicScheduleService().UpdateItem(container_schedule as IPeriodicSchedule);
                    else
                        GetSubPeriodicScheduleService().UpdateItem(container_schedule as ISubPeriodicSchedule);
                }

                // delete the previous action only if a new action was created in its place
                // and no schedule still uses it;
                // remainder of this block will not fire if an error is thrown
                if (createdNewCreateAction || createdNewPromptUserToCreateAction)
                {
                    // This runs after the schedule save, so the edited schedule already points at
                    // the new action; any remaining match on the old id comes from another
                    // recurring transaction.
                    bool existingScheduleUsingAction = CreateService<IPresentationService>().GetRecurringTransactions().Any(l => l.ActionId == initialActionId);

                    // delete the CreateAction replaced by a new PromptUserToCreateAction
                    if (createdNewPromptUserToCreateAction && !existingScheduleUsingAction)
                    {
                        try
                        {
                            ((IDeletingService)GetCreateActionService()).DeleteItem(initialActionId);
                        }
                        catch (HuxleyApplicationException ex)
                        {
                            // Only an EntityNotFound error whose inner exception is absent or
                            // lacks "FK_" in its message is rethrown; every other application
                            // exception from this delete is swallowed.
                            if (ex.ExceptionCode == HuxleyApplicationException.ExceptionCodes.EntityNotFound && (ex.InnerException == null || !ex.InnerException.Message.Contains("FK_")))
                                throw;
                            //we are fighting a losing battle with relationships between schedule actions, template type actions and general mapping table that also holds the periodic schedule that uses all 3...
                            //not ideal, but one of the few options here is to leave an orphaned action behind (which will be hidden from the end users) and is a small price to pay for correctly saving a template and schedule...
                        }
                    }

                    // delete the PromptUserToCreateAction replaced by a new CreateAction
                    if (createdNewCreateAction && !existingScheduleUsingAction)
                    {
                        ((IDeletingService)GetPromptUserToCreateActionService()).DeleteItem(initialActionId);
                    }
                }
            }
            catch
            {
                // Restores the schedule's action list to the stored action id before rethrowing,
                // so the container matches what was stored.
                container_schedule.Actions.Clear(); //reset the container to allow reuse
                container_schedule.Actions.Add(initialActionId);
                throw;
            }
        }

        /// <summary>
        /// The default hook reports false and the setter ignores the value, so templates without a
        /// save-changes flag always behave as not saving changes.
        /// </summary>
        protected virtual bool? GetTemplateSaveChanges(TITemplate template) { return false; }

        protected virtual void SetTemplateSaveChanges(TITemplate template, bool? value) { }

        /// <summary>
        /// Called just before the template insert on the new path, with the whole container
        /// available.
        /// </summary>
        protected virtual void OnBeforeSaveTemplate(TITemplate template, IRecurringTransactionScheduleContainer<TIEntityToTemplate, TITemplate, TICreateAction, TIPromptUserToCreateAction> container) { }

        /// <summary>
        /// The default returns null, so a subclass must override this for new containers built from
        /// an entity.
        /// </summary>
        protected virtual TITemplate CreateTemplateFromEvent(TIEntityToTemplate ent)
        {
            return default(TITemplate);
        }
    }
}
