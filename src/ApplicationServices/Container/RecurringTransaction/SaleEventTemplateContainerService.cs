/*
 * Runs the generic recurring schedule workflow for sale-event templates. It maps the save-changes
 * hooks onto the template's SaveChanges property and builds new templates from a sale event
 * through the template service.
 */
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.EventTemplates;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(ISaleEventTemplateContainerService), ProductCode.None, ComplianceRegion.None)]
    [EndpointContract(typeof(ISaleEventTemplateContainerService))]
    public class SaleEventTemplateContainerService :
        RecurringTransactionScheduleTemplateContainerService<SaleEventTemplateContainer, ISaleEventTemplateContainer, ISaleEvent, ISaleEventTemplate, ISaleEventTemplateService, ICreateSaleEventFromTemplateAction, ICreateSaleEventFromTemplateActionService, IPromptUserToCreateSaleEventFromTemplateAction, IPromptUserToCreateSaleEventFromTemplateActionService>,
        ISaleEventTemplateContainerService
    {
        public SaleEventTemplateContainerService(ICompanyFile cf) : base(cf)
        {
        }


        /// <summary>
        /// Passes the stored flag through unchanged, so a null SaveChanges reaches the base class
        /// as null.
        /// </summary>
        protected override bool? GetTemplateSaveChanges(ISaleEventTemplate template)
        {
            return template.SaveChanges;
        }

        protected override void SetTemplateSaveChanges(ISaleEventTemplate template, bool? value)
        {
            // Reads value.Value, so the base class must pass a non-null value here.
            template.SaveChanges = value.Value;
        }

        /// <summary>
        /// Used when saving a new container: the base class replaces the container's template with
        /// the result before validation.
        /// </summary>
        protected override ISaleEventTemplate CreateTemplateFromEvent(ISaleEvent ent)
        {
            return GetTemplateService().CreateTemplateFromEvent(ent);
        }

    }
}
