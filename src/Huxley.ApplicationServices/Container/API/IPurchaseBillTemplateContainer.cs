/*
 * Binds the recurring schedule container to purchase events, their templates, and the create and
 * prompt actions.
 */
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPurchaseBillTemplateContainer : IRecurringTransactionScheduleContainer<IPurchaseEvent, IPurchaseEventTemplate, ICreatePurchaseEventFromTemplateAction, IPromptUserToCreatePurchaseEventFromTemplateAction>
    {
    }
}
