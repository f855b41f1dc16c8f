/*
 * Closes the generic recurring schedule container over cash payment events, templates and their
 * create and prompt actions, adding no members.
 */
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICashPaymentTemplateContainer : IRecurringTransactionScheduleContainer<ICashPaymentEvent, ICashPaymentEventTemplate, ICreateCashPaymentEventFromTemplateAction, IPromptUserToCreateCashPaymentEventFromTemplateAction>
    {
    }
}
