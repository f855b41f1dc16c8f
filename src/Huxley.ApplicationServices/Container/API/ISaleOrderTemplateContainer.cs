/*
 * Closes the recurring schedule container over sale orders, their templates and their create and
 * prompt actions.
 */
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISaleOrderTemplateContainer : IRecurringTransactionScheduleContainer<ISaleOrder, ISaleOrderTemplate, ICreateSaleOrderFromTemplateAction, IPromptUserToCreateSaleOrderFromTemplateAction>
    {
    }
}
