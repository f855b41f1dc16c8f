/*
 * Closes the generic recurring schedule template service for sale quote template containers,
 * adding no members of its own.
 */
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISaleQuoteTemplateContainerService : IRecurringTransactionScheduleTemplateContainerService<ISaleQuoteTemplateContainer, ISaleQuote, ISaleQuoteTemplate, ICreateSaleQuoteFromTemplateAction, IPromptUserToCreateSaleQuoteFromTemplateAction>
    {
    }
}
