/*
 * Specialises the generic recurring-transaction template container service for purchase quotes
 * through its type arguments. Its three overrides let the base class read and write a quote
 * template's SaveChanges flag and turn an existing purchase quote into a new template.
 */
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using System;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IPurchaseQuoteTemplateContainerService))]
    [EndpointContract(typeof(IPurchaseQuoteTemplateContainerService))]
    public class PurchaseQuoteTemplateContainerService : RecurringTransactionScheduleTemplateContainerService<PurchaseQuoteTemplateContainer, IPurchaseQuoteTemplateContainer, IPurchaseQuote, IPurchaseQuoteTemplate, IPurchaseQuoteTemplateService, ICreatePurchaseQuoteFromTemplateAction, ICreatePurchaseQuoteFromTemplateActionService, IPromptUserToCreatePurchaseQuoteFromTemplateAction, IPromptUserToCreatePurchaseQuoteFromTemplateActionService>, IPurchaseQuoteTemplateContainerService
    {
        public PurchaseQuoteTemplateContainerService(ICompanyFile cf) : base(cf)
        {
        }

        protected override Boolean? GetTemplateSaveChanges(IPurchaseQuoteTemplate template)
        {
            return template.SaveChanges;
        }

        /// <summary>
        /// A null value throws InvalidOperationException from Nullable.Value, because the
        /// template's flag is assigned from value.Value.
        /// </summary>
        protected override void SetTemplateSaveChanges(IPurchaseQuoteTemplate template, Boolean? value)
        {
            template.SaveChanges = value.Value;
        }

        /// <summary>
        /// The quote template service, reached through the base class, does the actual building of
        /// the template.
        /// </summary>
        protected override IPurchaseQuoteTemplate CreateTemplateFromEvent(IPurchaseQuote ent)
        {
            return GetTemplateService().CreateTemplateFromEvent(ent);
        }
    }
}
