/*
 * A serializable container for a purchase bill recurring schedule. It fixes the shared
 * recurring-schedule container to purchase events, their templates and both kinds of
 * create-from-template action.
 */
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.Entities;
using System;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class PurchaseBillTemplateContainer : RecurringTransactionScheduleContainer<IPurchaseEvent, IPurchaseEventTemplate, ICreatePurchaseEventFromTemplateAction, IPromptUserToCreatePurchaseEventFromTemplateAction>, IPurchaseBillTemplateContainer
    {
        public PurchaseBillTemplateContainer() : base()
        {

        }
    }
}
