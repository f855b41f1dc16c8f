/*
 * Declares nine concrete copy-from-template container services, one per transaction kind: purchase
 * bill, purchase quote, purchase order, transfer money, general accounting event, cash receipt,
 * sale quote, sale order and sale event. Each class only closes CreateCopyContainerServiceBase
 * over six types in a fixed order: the template entity, its template service, the
 * create-from-template action, that action's service, the prompt-user action and that action's
 * service. Each constructor just forwards the company file to the base. Each class is registered
 * by its own API interface for ProductCode.Minimum and ComplianceRegion.NotApplicable, and that
 * interface is also its endpoint contract.
 */
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.EventTemplates;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Purchase bills pair IPurchaseEventTemplate with IPurchaseEventTemplateService. The six type
    /// arguments are positional, so each slot must keep the same role as in the other eight classes
    /// and belong to the same transaction kind.
    /// </summary>
    [VALNEVIK.Huxley.BusinessLayer.Framework.Core.RegisterProfiledType(typeof(ICreateCopyPurchaseBillContainerService), VALNEVIK.Huxley.API.Configuration.ProductCode.Minimum, VALNEVIK.Huxley.API.Configuration.ComplianceRegion.NotApplicable)]
    [VALNEVIK.Huxley.ServiceModel.EndpointContract(typeof(VALNEVIK.Huxley.ApplicationServices.Container.API.ICreateCopyPurchaseBillContainerService))]
    public class CreateCopyPurchaseBillContainerService : CreateCopyContainerServiceBase<IPurchaseEventTemplate, IPurchaseEventTemplateService, ICreatePurchaseEventFromTemplateAction, ICreatePurchaseEventFromTemplateActionService, IPromptUserToCreatePurchaseEventFromTemplateAction, IPromptUserToCreatePurchaseEventFromTemplateActionService>, ICreateCopyPurchaseBillContainerService
    {
        /// <summary>
        /// The company file is passed to the base unchanged and nothing else is stored, so adding
        /// state here would make this class differ from its eight siblings.
        /// </summary>
        public CreateCopyPurchaseBillContainerService(VALNEVIK.Huxley.API.Core.ICompanyFile cf)
            : base(cf)
        {
        }
    }

    /// <summary>
    /// The purchase quote template service is written with its full API.Services.Entities
    /// namespace. Most of the other template services are referred to by short names from the
    /// imported namespaces.
    /// </summary>
    [VALNEVIK.Huxley.BusinessLayer.Framework.Core.RegisterProfiledType(typeof(ICreateCopyPurchaseQuoteContainerService), VALNEVIK.Huxley.API.Configuration.ProductCode.Minimum, VALNEVIK.Huxley.API.Configuration.ComplianceRegion.NotApplicable)]
    [VALNEVIK.Huxley.ServiceModel.EndpointContract(typeof(VALNEVIK.Huxley.ApplicationServices.Container.API.ICreateCopyPurchaseQuoteContainerService))]
    public class CreateCopyPurchaseQuoteContainerService : CreateCopyContainerServiceBase<IPurchaseQuoteTemplate, VALNEVIK.Huxley.API.Services.Entities.IPurchaseQuoteTemplateService, ICreatePurchaseQuoteFromTemplateAction, ICreatePurchaseQuoteFromTemplateActionService, IPromptUserToCreatePurchaseQuoteFromTemplateAction, IPromptUserToCreatePurchaseQuoteFromTemplateActionService>, ICreateCopyPurchaseQuoteContainerService
    {
        public CreateCopyPurchaseQuoteContainerService(VALNEVIK.Huxley.API.Core.ICompanyFile cf)
            : base(cf)
        {
        }
    }

    /// <summary>
    /// Purchase orders also take their template service, IPurchaseOrderTemplateService, from the
    /// fully qualified API.Services.Entities namespace. Their action and prompt-action types are
    /// the Purchase Order variants.
    /// </summary>
    [VALNEVIK.Huxley.BusinessLayer.Framework.Core.RegisterProfiledType(typeof(ICreateCopyPurchaseOrderContainerService), VALNEVIK.Huxley.API.Configuration.ProductCode.Minimum, VALNEVIK.Huxley.API.Configuration.ComplianceRegion.NotApplicable)]
    [VALNEVIK.Huxley.ServiceModel.EndpointContract(typeof(VALNEVIK.Huxley.ApplicationServices.Container.API.ICreateCopyPurchaseOrderContainerService))]
    public class CreateCopyPurchaseOrderContainerService : CreateCopyContainerServiceBase<IPurchaseOrderTemplate, VALNEVIK.Huxley.API.Services.Entities.IPurchaseOrderTemplateService, ICreatePurchaseOrderFromTemplateAction, ICreatePurchaseOrderFromTemplateActionService, IPromptUserToCreatePurchaseOrderFromTemplateAction, IPromptUserToCreatePurchaseOrderFromTemplateActionService>, ICreateCopyPurchaseOrderContainerService
    {
        public CreateCopyPurchaseOrderContainerService(VALNEVIK.Huxley.API.Core.ICompanyFile cf)
            : base(cf)
        {
        }
    }

    /// <summary>
    /// Transfer money pairs ITransferMoneyEventTemplate with ITransferMoneyTemplateService, and its
    /// action types are named without Event. Their names therefore break the Event pattern that
    /// bills and cash receipts follow.
    /// </summary>
    [VALNEVIK.Huxley.BusinessLayer.Framework.Core.RegisterProfiledType(typeof(ICreateCopyTransferMoneyContainerService), VALNEVIK.Huxley.API.Configuration.ProductCode.Minimum, VALNEVIK.Huxley.API.Configuration.ComplianceRegion.NotApplicable)]
    [VALNEVIK.Huxley.ServiceModel.EndpointContract(typeof(VALNEVIK.Huxley.ApplicationServices.Container.API.ICreateCopyTransferMoneyContainerService))]
    public class CreateCopyTransferMoneyContainerService : CreateCopyContainerServiceBase<ITransferMoneyEventTemplate, ITransferMoneyTemplateService, ICreateTransferMoneyFromTemplateAction, ICreateTransferMoneyFromTemplateActionService, IPromptUserToCreateTransferMoneyFromTemplateAction, IPromptUserToCreateTransferMoneyFromTemplateActionService>, ICreateCopyTransferMoneyContainerService
    {
        public CreateCopyTransferMoneyContainerService(VALNEVIK.Huxley.API.Core.ICompanyFile cf)
            : base(cf)
        {
        }
    }

    /// <summary>
    /// General accounting events use the Event-named template, template service, action and
    /// prompt-action types throughout, all by short names.
    /// </summary>
    [VALNEVIK.Huxley.BusinessLayer.Framework.Core.RegisterProfiledType(typeof(ICreateCopyGeneralAccountingEventContainerService), VALNEVIK.Huxley.API.Configuration.ProductCode.Minimum, VALNEVIK.Huxley.API.Configuration.ComplianceRegion.NotApplicable)]
    [VALNEVIK.Huxley.ServiceModel.EndpointContract(typeof(VALNEVIK.Huxley.ApplicationServices.Container.API.ICreateCopyGeneralAccountingEventContainerService))]
    public class CreateCopyGeneralAccountingEventContainerService : CreateCopyContainerServiceBase<IGeneralAccountingEventTemplate, IGeneralAccountingEventTemplateService, ICreateGeneralAccountingEventFromTemplateAction, ICreateGeneralAccountingEventFromTemplateActionService, IPromptUserToCreateGeneralAccountingEventFromTemplateAction, IPromptUserToCreateGeneralAccountingEventFromTemplateActionService>, ICreateCopyGeneralAccountingEventContainerService
    {
        public CreateCopyGeneralAccountingEventContainerService(VALNEVIK.Huxley.API.Core.ICompanyFile cf)
            : base(cf)
        {
        }
    }

    /// <summary>
    /// Cash receipts follow the same Event naming as purchase bills and general accounting events,
    /// with every type resolved from the imported namespaces.
    /// </summary>
    [VALNEVIK.Huxley.BusinessLayer.Framework.Core.RegisterProfiledType(typeof(ICreateCopyCashReceiptContainerService), VALNEVIK.Huxley.API.Configuration.ProductCode.Minimum, VALNEVIK.Huxley.API.Configuration.ComplianceRegion.NotApplicable)]
    [VALNEVIK.Huxley.ServiceModel.EndpointContract(typeof(VALNEVIK.Huxley.ApplicationServices.Container.API.ICreateCopyCashReceiptContainerService))]
    public class CreateCopyCashReceiptContainerService : CreateCopyContainerServiceBase<ICashReceiptEventTemplate, ICashReceiptEventTemplateService, ICreateCashReceiptEventFromTemplateAction, ICreateCashReceiptEventFromTemplateActionService, IPromptUserToCreateCashReceiptEventFromTemplateAction, IPromptUserToCreateCashReceiptEventFromTemplateActionService>, ICreateCopyCashReceiptContainerService
    {
        public CreateCopyCashReceiptContainerService(VALNEVIK.Huxley.API.Core.ICompanyFile cf)
            : base(cf)
        {
        }
    }

    /// <summary>
    /// The sale quote template service is referred to by its short name. Purchase quotes instead
    /// qualify their template service with the full namespace.
    /// </summary>
    [VALNEVIK.Huxley.BusinessLayer.Framework.Core.RegisterProfiledType(typeof(ICreateCopySaleQuoteContainerService), VALNEVIK.Huxley.API.Configuration.ProductCode.Minimum, VALNEVIK.Huxley.API.Configuration.ComplianceRegion.NotApplicable)]
    [VALNEVIK.Huxley.ServiceModel.EndpointContract(typeof(VALNEVIK.Huxley.ApplicationServices.Container.API.ICreateCopySaleQuoteContainerService))]
    public class CreateCopySaleQuoteContainerService : CreateCopyContainerServiceBase<ISaleQuoteTemplate, ISaleQuoteTemplateService, ICreateSaleQuoteFromTemplateAction, ICreateSaleQuoteFromTemplateActionService, IPromptUserToCreateSaleQuoteFromTemplateAction, IPromptUserToCreateSaleQuoteFromTemplateActionService>, ICreateCopySaleQuoteContainerService
    {
        public CreateCopySaleQuoteContainerService(VALNEVIK.Huxley.API.Core.ICompanyFile cf)
            : base(cf)
        {
        }
    }

    /// <summary>
    /// Like purchase quotes and orders, sale orders name their template service through the full
    /// API.Services.Entities namespace.
    /// </summary>
    [VALNEVIK.Huxley.BusinessLayer.Framework.Core.RegisterProfiledType(typeof(ICreateCopySaleOrderContainerService), VALNEVIK.Huxley.API.Configuration.ProductCode.Minimum, VALNEVIK.Huxley.API.Configuration.ComplianceRegion.NotApplicable)]
    [VALNEVIK.Huxley.ServiceModel.EndpointContract(typeof(VALNEVIK.Huxley.ApplicationServices.Container.API.ICreateCopySaleOrderContainerService))]
    public class CreateCopySaleOrderContainerService : CreateCopyContainerServiceBase<ISaleOrderTemplate, VALNEVIK.Huxley.API.Services.Entities.ISaleOrderTemplateService, ICreateSaleOrderFromTemplateAction, ICreateSaleOrderFromTemplateActionService, IPromptUserToCreateSaleOrderFromTemplateAction, IPromptUserToCreateSaleOrderFromTemplateActionService>, ICreateCopySaleOrderContainerService
    {
        public CreateCopySaleOrderContainerService(VALNEVIK.Huxley.API.Core.ICompanyFile cf)
            : base(cf)
        {
        }
    }

    /// <summary>
    /// Sale events close the base over the SaleEvent template, its service and its action and
    /// prompt-action pairs, matching the purchase bill shape on the sales side.
    /// </summary>
    [VALNEVIK.Huxley.BusinessLayer.Framework.Core.RegisterProfiledType(typeof(ICreateCopySaleEventContainerService), VALNEVIK.Huxley.API.Configuration.ProductCode.Minimum, VALNEVIK.Huxley.API.Configuration.ComplianceRegion.NotApplicable)]
    [VALNEVIK.Huxley.ServiceModel.EndpointContract(typeof(VALNEVIK.Huxley.ApplicationServices.Container.API.ICreateCopySaleEventContainerService))]
    public class CreateCopySaleEventContainerService : CreateCopyContainerServiceBase<ISaleEventTemplate, ISaleEventTemplateService, ICreateSaleEventFromTemplateAction, ICreateSaleEventFromTemplateActionService, IPromptUserToCreateSaleEventFromTemplateAction, IPromptUserToCreateSaleEventFromTemplateActionService>, ICreateCopySaleEventContainerService
    {
        public CreateCopySaleEventContainerService(VALNEVIK.Huxley.API.Core.ICompanyFile cf)
            : base(cf)
        {
        }
    }
}
