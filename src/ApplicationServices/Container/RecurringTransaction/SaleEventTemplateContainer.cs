/*
 * Binds the sale-event entity, template and action types into the generic recurring schedule
 * container, adding no members of its own.
 */
using System;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class SaleEventTemplateContainer :
        RecurringTransactionScheduleContainer<ISaleEvent, ISaleEventTemplate, ICreateSaleEventFromTemplateAction, IPromptUserToCreateSaleEventFromTemplateAction>,
        ISaleEventTemplateContainer
    {
       
    }
}
