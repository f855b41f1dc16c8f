/*
 * Closes the recurring schedule container over invoices, their templates and their create and
 * prompt actions.
 */
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISaleEventTemplateContainer : IRecurringTransactionScheduleContainer<ISaleEvent, ISaleEventTemplate, ICreateSaleEventFromTemplateAction, IPromptUserToCreateSaleEventFromTemplateAction>
    {
    }
}
