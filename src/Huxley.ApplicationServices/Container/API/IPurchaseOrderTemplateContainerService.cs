/*
 * Binds the recurring schedule template service to the order template container and the same four
 * order types, adding nothing.
 */
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPurchaseOrderTemplateContainerService : IRecurringTransactionScheduleTemplateContainerService<IPurchaseOrderTemplateContainer, IPurchaseOrder, IPurchaseOrderTemplate, ICreatePurchaseOrderFromTemplateAction, IPromptUserToCreatePurchaseOrderFromTemplateAction>
    {
    }
}
