/*
 * Binds the recurring schedule container to purchase orders, their templates, and the create and
 * prompt actions.
 */
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPurchaseOrderTemplateContainer : IRecurringTransactionScheduleContainer<IPurchaseOrder, IPurchaseOrderTemplate, ICreatePurchaseOrderFromTemplateAction, IPromptUserToCreatePurchaseOrderFromTemplateAction>
    {
    }
}
