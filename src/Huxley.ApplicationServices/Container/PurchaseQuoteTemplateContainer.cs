/*
 * A serializable container for a purchase quote recurring schedule. It fixes the shared
 * recurring-schedule container to purchase quotes, their templates and both kinds of
 * create-from-template action.
 */
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.Entities;
using System;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class PurchaseQuoteTemplateContainer : RecurringTransactionScheduleContainer<IPurchaseQuote, IPurchaseQuoteTemplate, ICreatePurchaseQuoteFromTemplateAction, IPromptUserToCreatePurchaseQuoteFromTemplateAction>, IPurchaseQuoteTemplateContainer
    {
        public PurchaseQuoteTemplateContainer() : base()
        {

        }
    }
}
