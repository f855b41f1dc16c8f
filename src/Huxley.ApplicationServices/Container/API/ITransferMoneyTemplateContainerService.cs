/*
 * Recurring schedule template service for transfer money template containers, using the same
 * event, template and action types; it adds no members.
 */
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ITransferMoneyTemplateContainerService : IRecurringTransactionScheduleTemplateContainerService<ITransferMoneyTemplateContainer, ITransferMoneyEvent, ITransferMoneyEventTemplate, ICreateTransferMoneyFromTemplateAction, IPromptUserToCreateTransferMoneyFromTemplateAction>
    {
    }
}
