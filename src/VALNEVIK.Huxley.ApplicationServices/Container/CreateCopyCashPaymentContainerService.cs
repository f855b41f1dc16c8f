namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    using VALNEVIK.Huxley.API.Configuration;
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Services;
    using VALNEVIK.Huxley.API.Services.EventTemplates;
    using VALNEVIK.Huxley.API.Services.RecurringTransaction;
    using VALNEVIK.Huxley.ApplicationServices.Container.API;
    using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
    using VALNEVIK.Huxley.ServiceModel;

    /// <summary>
    /// CashPaymentEventTemplate container service
    /// </summary>
    [RegisterProfiledType(typeof(ICreateCopyCashPaymentContainerService), ProductCode.Core, ComplianceRegion.Australia)]
    [EndpointContractAttribute(typeof(ICreateCopyCashPaymentContainerService))]
    public class CreateCopyCashPaymentContainerService : CreateCopyContainerServiceBase<ICashPaymentEventTemplate,
        ICashPaymentEventTemplateService, ICreateCashPaymentEventFromTemplateAction,
        ICreateCashPaymentEventFromTemplateActionService, IPromptUserToCreateCashPaymentEventFromTemplateAction,
        IPromptUserToCreateCashPaymentEventFromTemplateActionService>, ICreateCopyCashPaymentContainerService
    {
        /// <summary>Public Constructor</summary>
        public CreateCopyCashPaymentContainerService(ICompanyFile cf) : base(cf)
        {
        }
    }
}
