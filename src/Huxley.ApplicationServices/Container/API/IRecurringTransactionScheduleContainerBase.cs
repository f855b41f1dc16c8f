/*
 * Holds what every recurring transaction schedule has, whatever the transaction's type. That is
 * the template and its id, the schedule id with a periodic or sub-periodic schedule, recording and
 * collection flags, the create action, and the rules for prompting and for sub-period schedules.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>A recurring transaction's schedule, its template and the action that creates the transaction from it, whatever the transaction's type.</summary>
    public interface IRecurringTransactionScheduleContainerBase : IObjectContainer
    {
        bool IsNew { get; set; }
        bool SaveMyChanges { get; set; }
        int TemplateId { get; set; }
        /// <summary>
        /// Typed as IAggregateRoot and get-only; the generic container redeclares it with the
        /// template's own type.
        /// </summary>
        IAggregateRoot Template { get; }
        int ScheduleId { get; set; }
        IPeriodicSchedule PeriodicSchedule { get; set; }
        ISubPeriodicSchedule SubPeriodicSchedule { get; set; }
        bool IsAutomaticallyRecorded { get; set; }
        bool IsPeriodicSchedule { get; set; }
        bool? IsCollected { get; set; }
        ICreateFromTemplateAction Action { get; }
        IEnumerable<IBusinessRuleDescriptor> PromptToCreateActionRules { get; set; }
        IEnumerable<IBusinessRuleDescriptor> SubPeriodScheduleRules { get; set; }
    }
}
