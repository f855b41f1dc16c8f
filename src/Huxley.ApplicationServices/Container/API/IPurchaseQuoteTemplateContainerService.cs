/*
 * Binds the recurring schedule template service to the quote template container and the same four
 * quote types, adding nothing.
 */
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPurchaseQuoteTemplateContainerService : IRecurringTransactionScheduleTemplateContainerService<IPurchaseQuoteTemplateContainer, IPurchaseQuote, IPurchaseQuoteTemplate, ICreatePurchaseQuoteFromTemplateAction, IPromptUserToCreatePurchaseQuoteFromTemplateAction>
    {
    }
}
