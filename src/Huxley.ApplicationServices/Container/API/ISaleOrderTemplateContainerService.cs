/*
 * Closes the generic recurring schedule template service for sale order template containers,
 * adding no members of its own.
 */
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISaleOrderTemplateContainerService : IRecurringTransactionScheduleTemplateContainerService<ISaleOrderTemplateContainer, ISaleOrder, ISaleOrderTemplate, ICreateSaleOrderFromTemplateAction, IPromptUserToCreateSaleOrderFromTemplateAction>
    {
    }
}
