/*
 * Closes the generic recurring schedule container over cash receipt events, templates and their
 * create and prompt actions, adding no members.
 */
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICashReceiptTemplateContainer : IRecurringTransactionScheduleContainer<ICashReceiptEvent, ICashReceiptEventTemplate, ICreateCashReceiptEventFromTemplateAction, IPromptUserToCreateCashReceiptEventFromTemplateAction>
    {
    }
}
