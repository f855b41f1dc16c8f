/*
 * Closes the generic recurring template service over the cash receipt container and the same four
 * type arguments, with no added members.
 */
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICashReceiptTemplateContainerService : IRecurringTransactionScheduleTemplateContainerService<ICashReceiptTemplateContainer, ICashReceiptEvent, ICashReceiptEventTemplate, ICreateCashReceiptEventFromTemplateAction, IPromptUserToCreateCashReceiptEventFromTemplateAction>
    {
    }
}
