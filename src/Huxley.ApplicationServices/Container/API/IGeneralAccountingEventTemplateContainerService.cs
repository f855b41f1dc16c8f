/*
 * Binds the recurring schedule template service to the general accounting event container and its
 * event, template and action types, adding nothing else.
 */
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IGeneralAccountingEventTemplateContainerService : IRecurringTransactionScheduleTemplateContainerService<IGeneralAccountingEventTemplateContainer, IGeneralAccountingEvent, IGeneralAccountingEventTemplate, ICreateGeneralAccountingEventFromTemplateAction, IPromptUserToCreateGeneralAccountingEventFromTemplateAction>
    {
    }
}
