/*
 * Closes the generic recurring schedule template service for invoice template containers, adding
 * no members of its own.
 */
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISaleEventTemplateContainerService : IRecurringTransactionScheduleTemplateContainerService<ISaleEventTemplateContainer, ISaleEvent, ISaleEventTemplate, ICreateSaleEventFromTemplateAction, IPromptUserToCreateSaleEventFromTemplateAction>
    {
    }
}
