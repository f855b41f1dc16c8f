/*
 * Serializable container that binds the generic recurring schedule container to sale quotes, their
 * templates and the create and prompt actions.
 */
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [System.Serializable]
    public class SaleQuoteTemplateContainer :
        RecurringTransactionScheduleContainer<ISaleQuote,
            ISaleQuoteTemplate, ICreateSaleQuoteFromTemplateAction,
            IPromptUserToCreateSaleQuoteFromTemplateAction>, ISaleQuoteTemplateContainer
    {
    }
}
