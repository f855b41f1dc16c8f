/*
 * Binds the recurring schedule template service to the bill template container and the same four
 * purchase event types, adding nothing.
 */
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPurchaseBillTemplateContainerService : IRecurringTransactionScheduleTemplateContainerService<IPurchaseBillTemplateContainer, IPurchaseEvent, IPurchaseEventTemplate, ICreatePurchaseEventFromTemplateAction, IPromptUserToCreatePurchaseEventFromTemplateAction>
    {
    }
}
