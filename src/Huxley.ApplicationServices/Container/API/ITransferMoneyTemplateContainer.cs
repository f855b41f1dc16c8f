/*
 * Recurring schedule container for transfer money events, their templates, and the create and
 * prompt-to-create actions; it adds no members.
 */
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ITransferMoneyTemplateContainer : IRecurringTransactionScheduleContainer<ITransferMoneyEvent, ITransferMoneyEventTemplate, ICreateTransferMoneyFromTemplateAction, IPromptUserToCreateTransferMoneyFromTemplateAction>
    {
    }
}
