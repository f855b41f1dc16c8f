/*
 * Closes the recurring schedule container over sale quotes, their templates and their create and
 * prompt actions.
 */
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISaleQuoteTemplateContainer : IRecurringTransactionScheduleContainer<ISaleQuote, ISaleQuoteTemplate, ICreateSaleQuoteFromTemplateAction, IPromptUserToCreateSaleQuoteFromTemplateAction>
    {
    }
}
