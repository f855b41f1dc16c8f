/*
 * Binds the generic recurring transaction schedule container to general accounting events, their
 * templates, and the create and prompt actions.
 */
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IGeneralAccountingEventTemplateContainer : IRecurringTransactionScheduleContainer<IGeneralAccountingEvent, IGeneralAccountingEventTemplate, ICreateGeneralAccountingEventFromTemplateAction, IPromptUserToCreateGeneralAccountingEventFromTemplateAction>
    {
    }
}
