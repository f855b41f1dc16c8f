/*
 * Connects purchase orders to the generic recurring-schedule template container. The empty
 * container class only fixes the base container's type arguments to purchase-order types. The
 * service supplies the three template hooks that the base class calls. The two save-changes hooks
 * read and write the template's SaveChanges property directly, and building a template from an
 * order is passed to the template service from the base class.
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
    /// PurchaseOrderTemplate container class
    /// </summary>
    [Serializable]
    public class PurchaseOrderTemplateContainer :
        RecurringTransactionScheduleContainer<IPurchaseOrder, IPurchaseOrderTemplate, ICreatePurchaseOrderFromTemplateAction,
            IPromptUserToCreatePurchaseOrderFromTemplateAction>,
        IPurchaseOrderTemplateContainer
    {
    }

    /// <summary>
    /// PurchaseOrderTemplate container service
    /// </summary>
    [RegisterProfiledType(typeof(IPurchaseOrderTemplateContainerService), ProductCode.Core, ComplianceRegion.Australia)]
    [ServiceModel.EndpointContractAttribute(typeof(IPurchaseOrderTemplateContainerService))]
    public class PurchaseOrderTemplateContainerService :
        RecurringTransactionScheduleTemplateContainerService
            <PurchaseOrderTemplateContainer, IPurchaseOrderTemplateContainer, IPurchaseOrder, IPurchaseOrderTemplate,
                IPurchaseOrderTemplateService, ICreatePurchaseOrderFromTemplateAction,
                ICreatePurchaseOrderFromTemplateActionService,
                IPromptUserToCreatePurchaseOrderFromTemplateAction,
                IPromptUserToCreatePurchaseOrderFromTemplateActionService>,
        IPurchaseOrderTemplateContainerService
    {
        /// <summary>Public Constructor</summary>
        public PurchaseOrderTemplateContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        protected override bool? GetTemplateSaveChanges(IPurchaseOrderTemplate template)
        {
            return template.SaveChanges;
        }

        /// <summary>
        /// The bool? is cast to bool before it is assigned, so a null value throws
        /// InvalidOperationException and is not stored.
        /// </summary>
        protected override void SetTemplateSaveChanges(IPurchaseOrderTemplate template, bool? value)
        {
            template.SaveChanges = (bool)value;
        }

        /// <summary>
        /// Turns an existing purchase order into a new recurring template. The work is done by the
        /// service returned from the base class's GetTemplateService.
        /// </summary>
        protected override IPurchaseOrderTemplate CreateTemplateFromEvent(IPurchaseOrder ent)
        {
            return GetTemplateService().CreateTemplateFromEvent(ent);
        }
    }
}
