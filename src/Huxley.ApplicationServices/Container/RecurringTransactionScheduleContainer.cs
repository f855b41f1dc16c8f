/*
 * Holds, as one serializable unit, a recurring-transaction template together with the entity it is
 * built from, its create or prompt-to-create action, and the schedule settings and business-rule
 * lists that go with them. The type parameters let each transaction type close it over its own
 * entity, template and action interfaces, while the template and the chosen action stay reachable
 * through the untyped base interface.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class RecurringTransactionScheduleContainer<TIEntityToTemplate, TITemplate, TICreateAction, TIPromptUserToCreateAction> :
        IRecurringTransactionScheduleContainer<TIEntityToTemplate, TITemplate, TICreateAction, TIPromptUserToCreateAction> where TIEntityToTemplate : class, IAggregateRoot where TITemplate : class, IAggregateRoot where TICreateAction : class, ICreateFromTemplateAction where TIPromptUserToCreateAction : class, ICreateFromTemplateAction
    {
        public bool IsNew { get; set; }
        public bool SaveMyChanges { get; set; }
        public int TemplateId { get; set; }
        public TITemplate Template { get; set; }
        public TIEntityToTemplate Entity { get; set; }
        public TICreateAction CreateAction { get; set; }
        public TIPromptUserToCreateAction PromptUserToCreateAction { get; set; }

        public int ScheduleId { get; set; }
        public IPeriodicSchedule PeriodicSchedule { get; set; }
        public ISubPeriodicSchedule SubPeriodicSchedule { get; set; }
        public bool IsAutomaticallyRecorded { get; set; }
        public bool IsPeriodicSchedule { get; set; }
        public bool? IsCollected { get; set; }

        /// <summary>
        /// Explicit implementation, so code holding only the base interface sees the typed template
        /// as an IAggregateRoot; both members return the same object.
        /// </summary>
        IAggregateRoot IRecurringTransactionScheduleContainerBase.Template => Template;

        /// <summary>
        /// Prefers CreateAction and returns PromptUserToCreateAction only when CreateAction is
        /// null, so the result is null if both are null. The cast gives the conditional operator a
        /// common type, because the two type parameters share only ICreateFromTemplateAction.
        /// </summary>
        public ICreateFromTemplateAction Action => CreateAction == null ? (ICreateFromTemplateAction)PromptUserToCreateAction : CreateAction;

        public IEnumerable<IBusinessRuleDescriptor> PromptToCreateActionRules { get; set; }
        public IEnumerable<IBusinessRuleDescriptor> SubPeriodScheduleRules { get; set; }
    }
}
