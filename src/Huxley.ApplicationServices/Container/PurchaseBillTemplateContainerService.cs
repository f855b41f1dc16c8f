/*
 * Binds the generic recurring-transaction template container service to purchase bills by naming
 * the purchase event, template, action and service types. It supplies three hooks: two read and
 * write a template's SaveChanges flag, and one builds a template from an existing purchase event.
 */
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.EventTemplates;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using System;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IPurchaseBillTemplateContainerService))]
    [EndpointContract(typeof(IPurchaseBillTemplateContainerService))]
    public class PurchaseBillTemplateContainerService : RecurringTransactionScheduleTemplateContainerService<PurchaseBillTemplateContainer, IPurchaseBillTemplateContainer, IPurchaseEvent, IPurchaseEventTemplate, IPurchaseEventTemplateService, ICreatePurchaseEventFromTemplateAction, ICreatePurchaseEventFromTemplateActionService, IPromptUserToCreatePurchaseEventFromTemplateAction, IPromptUserToCreatePurchaseEventFromTemplateActionService>, IPurchaseBillTemplateContainerService
    {
        public PurchaseBillTemplateContainerService(ICompanyFile cf) : base(cf)
        {
        }

        protected override Boolean? GetTemplateSaveChanges(IPurchaseEventTemplate template)
        {
            return template.SaveChanges;
        }

        /// <summary>
        /// The template's flag is assigned from value.Value, so value must not be null, or
        /// Nullable.Value throws InvalidOperationException.
        /// </summary>
        protected override void SetTemplateSaveChanges(IPurchaseEventTemplate template, Boolean? value)
        {
            template.SaveChanges = value.Value;
        }

        /// <summary>
        /// Building the template is handed to the purchase event template service obtained from the
        /// base class.
        /// </summary>
        protected override IPurchaseEventTemplate CreateTemplateFromEvent(IPurchaseEvent ent)
        {
            return GetTemplateService().CreateTemplateFromEvent(ent);
        }
    }
}
