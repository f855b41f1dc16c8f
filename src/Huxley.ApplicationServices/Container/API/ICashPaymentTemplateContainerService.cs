/*
 * Closes the generic recurring template service over the cash payment container and the same four
 * type arguments, with no added members.
 */
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICashPaymentTemplateContainerService : IRecurringTransactionScheduleTemplateContainerService<ICashPaymentTemplateContainer, ICashPaymentEvent, ICashPaymentEventTemplate, ICreateCashPaymentEventFromTemplateAction, IPromptUserToCreateCashPaymentEventFromTemplateAction>
    {
    }
}
