/*
 * Acts on to-do list containers in three ways: removing contact alerts, processing recurring
 * transactions and processing recurring sales. Each has a form that returns a success flag with
 * validation results, and a void form without them. Every form hands back the ids it processed.
 * Recurring sales also return the events created from templates and custom email content keyed by
 * string.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IToDoListContainerService : IObjectContainerBusinessService<IToDoListContainer>
    {
        bool RemoveContactAlerts(IToDoListContainer container, out IEnumerable<int> processedContactAlertIds, out IEnumerable<IValidationResult> results);

        void RemoveContactAlerts(IToDoListContainer container, out IEnumerable<int> processedContactAlertIds);

        bool ProcessRecurringTransactions(IToDoListContainer container, out IEnumerable<int> processRecurringTransScheduleIds, out IEnumerable<IValidationResult> results);

        void ProcessRecurringTransactions(IToDoListContainer container, out IEnumerable<int> processRecurringTransScheduleIds);

        bool ProcessRecurringSales(IToDoListContainer container, out IEnumerable<int> processRecurringTransScheduleIds, out IEnumerable<IValidationResult> results, out IEnumerable<IEventCreatedFromTemplate> createdEvents, out IDictionary<string, ICustomEmailContent> customEmailContents);

        void ProcessRecurringSales(IToDoListContainer container, out IEnumerable<int> processRecurringTransScheduleIds, out IEnumerable<IEventCreatedFromTemplate> createdEvents, out IDictionary<string, ICustomEmailContent> customEmailContents);
    }
}
