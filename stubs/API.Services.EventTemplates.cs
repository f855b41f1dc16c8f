// Stand-in for the product's API model (VALNEVIK.Huxley.API.Services.EventTemplates): the services of recurring templates and their actions.
// Their instances are the generic service stand-in (GenericService) over the company file's store.
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.EventTemplates
{
    /// <summary>
    /// Declares the recurring-template services, each an IBusinessObjectService&lt;T&gt; over its
    /// template type. Each has a call that makes a template from an event, and four of them also
    /// turn a template back into an event. All of the create and prompt action services below build
    /// on IActionServiceBase&lt;T&gt;, so each one can also delete a single action by id.
    /// </summary>
    public interface ICashPaymentEventTemplateService : IBusinessObjectService<ICashPaymentEventTemplate>
    {
        ICashPaymentEventTemplate CreateTemplateFromEvent(ICashPaymentEvent ev);
    }
    public interface ICashReceiptEventTemplateService : IBusinessObjectService<ICashReceiptEventTemplate>
    {
        ICashReceiptEventTemplate CreateTemplateFromEvent(ICashReceiptEvent ev);
    }
    public interface IGeneralAccountingEventTemplateService : IBusinessObjectService<IGeneralAccountingEventTemplate>
    {
        IGeneralAccountingEventTemplate CreateTemplateFromEvent(IGeneralAccountingEvent ev);
    }
    public interface ITransferMoneyTemplateService : IBusinessObjectService<ITransferMoneyEventTemplate>
    {
        ITransferMoneyEventTemplate CreateTemplateFromEvent(ITransferMoneyEvent transferMoneyEvent);
        ITransferMoneyEvent CreateEventFromTemplate(ITransferMoneyEventTemplate template);
        void CopyEventToTemplate(ITransferMoneyEvent transferMoneyEvent, ITransferMoneyEventTemplate template);
    }
    public interface ISaleEventTemplateService : IBusinessObjectService<ISaleEventTemplate>
    {
        ISaleEventTemplate CreateTemplateFromEvent(ISaleEvent ev);
        ISaleEvent CreateEventFromTemplate(ISaleEventTemplate template);
    }
    public interface ISaleQuoteTemplateService : IBusinessObjectService<ISaleQuoteTemplate>
    {
        ISaleQuoteTemplate CreateTemplateFromEvent(ISaleQuote ev);
        ISaleQuote CreateEventFromTemplate(ISaleQuoteTemplate template);
    }
    public interface IPurchaseEventTemplateService : IBusinessObjectService<IPurchaseEventTemplate>
    {
        IPurchaseEvent CreateEventFromTemplate(IPurchaseEventTemplate template);
        IPurchaseEventTemplate CreateTemplateFromEvent(IPurchaseEvent purchaseEvent);
        void CopyEventToTemplate(IPurchaseEvent purchaseEvent, IPurchaseEventTemplate template);
    }
    public interface ICreateCashPaymentEventFromTemplateActionService : IActionServiceBase<ICreateCashPaymentEventFromTemplateAction> { }
    public interface IPromptUserToCreateCashPaymentEventFromTemplateActionService : IActionServiceBase<IPromptUserToCreateCashPaymentEventFromTemplateAction> { }
    public interface ICreateCashReceiptEventFromTemplateActionService : IActionServiceBase<ICreateCashReceiptEventFromTemplateAction> { }
    public interface IPromptUserToCreateCashReceiptEventFromTemplateActionService : IActionServiceBase<IPromptUserToCreateCashReceiptEventFromTemplateAction> { }
    public interface ICreateGeneralAccountingEventFromTemplateActionService : IActionServiceBase<ICreateGeneralAccountingEventFromTemplateAction> { }
    public interface IPromptUserToCreateGeneralAccountingEventFromTemplateActionService : IActionServiceBase<IPromptUserToCreateGeneralAccountingEventFromTemplateAction> { }
    public interface ICreateTransferMoneyFromTemplateActionService : IActionServiceBase<ICreateTransferMoneyFromTemplateAction> { }
    public interface IPromptUserToCreateTransferMoneyFromTemplateActionService : IActionServiceBase<IPromptUserToCreateTransferMoneyFromTemplateAction> { }
    public interface ICreateSaleEventFromTemplateActionService : IActionServiceBase<ICreateSaleEventFromTemplateAction> { }
    public interface IPromptUserToCreateSaleEventFromTemplateActionService : IActionServiceBase<IPromptUserToCreateSaleEventFromTemplateAction> { }
    public interface ICreateSaleQuoteFromTemplateActionService : IActionServiceBase<ICreateSaleQuoteFromTemplateAction> { }
    public interface IPromptUserToCreateSaleQuoteFromTemplateActionService : IActionServiceBase<IPromptUserToCreateSaleQuoteFromTemplateAction> { }
    public interface ICreatePurchaseEventFromTemplateActionService : IActionServiceBase<ICreatePurchaseEventFromTemplateAction> { }
    public interface IPromptUserToCreatePurchaseEventFromTemplateActionService : IActionServiceBase<IPromptUserToCreatePurchaseEventFromTemplateAction> { }
}
