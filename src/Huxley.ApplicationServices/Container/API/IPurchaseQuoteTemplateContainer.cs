/*
 * Binds the recurring schedule container to purchase quotes, their templates, and the create and
 * prompt actions.
 */
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPurchaseQuoteTemplateContainer : IRecurringTransactionScheduleContainer<IPurchaseQuote, IPurchaseQuoteTemplate, ICreatePurchaseQuoteFromTemplateAction, IPromptUserToCreatePurchaseQuoteFromTemplateAction>
    {
    }
}
