/*
 * Connects sale orders to the generic recurring-schedule template container. The empty container
 * class only binds the base container's type arguments to sale-order types. The service supplies
 * the hooks the base class calls: getting and setting the template's SaveChanges flag, and
 * creating a template from an existing sale order through the template service.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    using System;

    using VALNEVIK.Huxley.API.Configuration;
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Services.Entities;
    using VALNEVIK.Huxley.API.Services.RecurringTransaction;
    using VALNEVIK.Huxley.ApplicationServices.Container.API;
    using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

    /// <summary>
    /// SaleOrderTemplate container class
    /// </summary>
    [Serializable]
    public class SaleOrderTemplateContainer :
        RecurringTransactionScheduleContainer<ISaleOrder, ISaleOrderTemplate, ICreateSaleOrderFromTemplateAction,
            IPromptUserToCreateSaleOrderFromTemplateAction>,
        ISaleOrderTemplateContainer
    {
    }

    /// <summary>
    /// SaleOrderTemplate container service
    /// </summary>
    [RegisterProfiledType(typeof(ISaleOrderTemplateContainerService), ProductCode.Core, ComplianceRegion.Australia)]
    [ServiceModel.EndpointContractAttribute(typeof(ISaleOrderTemplateContainerService))]
    public class SaleOrderTemplateContainerService :
        RecurringTransactionScheduleTemplateContainerService
            <SaleOrderTemplateContainer, ISaleOrderTemplateContainer, ISaleOrder, ISaleOrderTemplate,
                ISaleOrderTemplateService, ICreateSaleOrderFromTemplateAction, ICreateSaleOrderFromTemplateActionService,
                IPromptUserToCreateSaleOrderFromTemplateAction, IPromptUserToCreateSaleOrderFromTemplateActionService>,
        ISaleOrderTemplateContainerService
    {
        /// <summary>Public Constructor</summary>
        public SaleOrderTemplateContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        protected override bool? GetTemplateSaveChanges(ISaleOrderTemplate template)
        {
            return template.SaveChanges;
        }

        /// <summary>
        /// The nullable value is cast to bool, so passing null throws InvalidOperationException and
        /// leaves SaveChanges unchanged.
        /// </summary>
        protected override void SetTemplateSaveChanges(ISaleOrderTemplate template, bool? value)
        {
            template.SaveChanges = (bool)value;
        }

        /// <summary>
        /// Builds a new recurring template from an existing sale order. The work is done by the
        /// template service obtained from the base class's GetTemplateService.
        /// </summary>
        protected override ISaleOrderTemplate CreateTemplateFromEvent(ISaleOrder ent)
        {
            return GetTemplateService().CreateTemplateFromEvent(ent);
        }
    }
}
