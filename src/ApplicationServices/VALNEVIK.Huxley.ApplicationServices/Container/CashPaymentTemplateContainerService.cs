/*
 * Service endpoint for cash payment template containers. The generic recurring-schedule base does
 * the shared work, and this class supplies three type-specific hooks: reading a template's
 * SaveChanges flag, writing it back, and building a template from an existing cash payment event
 * through the template service. The registration and endpoint attributes expose it under
 * ICashPaymentTemplateContainerService.
 */
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.EventTemplates;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
  [RegisterProfiledType(typeof(ICashPaymentTemplateContainerService), ProductCode.Default, ComplianceRegion.Default)]
  [EndpointContract(typeof(ICashPaymentTemplateContainerService))]
  public class CashPaymentTemplateContainerService :
    RecurringTransactionScheduleTemplateContainerService<
      CashPaymentTemplateContainer, ICashPaymentTemplateContainer,
      ICashPaymentEvent, ICashPaymentEventTemplate,
      ICashPaymentEventTemplateService,
      ICreateCashPaymentEventFromTemplateAction,
      ICreateCashPaymentEventFromTemplateActionService,
      IPromptUserToCreateCashPaymentEventFromTemplateAction,
      IPromptUserToCreateCashPaymentEventFromTemplateActionService>,
    ICashPaymentTemplateContainerService
  {
    public CashPaymentTemplateContainerService(ICompanyFile cf) : base(cf)
    {
    }

    /// <summary>
    /// Lets the generic base read the flag without knowing the concrete cash payment template type.
    /// </summary>
    protected override bool? GetTemplateSaveChanges(
      ICashPaymentEventTemplate template)
    {
      return template.SaveChanges;
    }

    protected override void SetTemplateSaveChanges(
      ICashPaymentEventTemplate template, bool? value)
    {
      // Precondition: value must be non-null, because .Value on an empty bool? throws
      // InvalidOperationException.
      template.SaveChanges = value.Value;
    }

    protected override ICashPaymentEventTemplate CreateTemplateFromEvent(
      ICashPaymentEvent ent)
    {
      // GetTemplateService is inherited from the base; the cash payment template service does the
      // conversion from event to template.
      return GetTemplateService().CreateTemplateFromEvent(ent);
    }
  }
}
