/*
 * Service endpoint for cash receipt template containers. The generic recurring-schedule base does
 * the shared work, and this class supplies three type-specific hooks: reading a template's
 * SaveChanges flag, writing it back, and building a template from an existing cash receipt event
 * through the template service. The registration and endpoint attributes expose it under
 * ICashReceiptTemplateContainerService.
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
  [RegisterProfiledType(typeof(ICashReceiptTemplateContainerService), ProductCode.Default, ComplianceRegion.Default)]
  [EndpointContract(typeof(ICashReceiptTemplateContainerService))]
  public class CashReceiptTemplateContainerService :
    RecurringTransactionScheduleTemplateContainerService<
      CashReceiptTemplateContainer, ICashReceiptTemplateContainer,
      ICashReceiptEvent, ICashReceiptEventTemplate,
      ICashReceiptEventTemplateService,
      ICreateCashReceiptEventFromTemplateAction,
      ICreateCashReceiptEventFromTemplateActionService,
      IPromptUserToCreateCashReceiptEventFromTemplateAction,
      IPromptUserToCreateCashReceiptEventFromTemplateActionService>,
    ICashReceiptTemplateContainerService
  {
    public CashReceiptTemplateContainerService(ICompanyFile cf) : base(cf)
    {
    }

    /// <summary>
    /// Lets the generic base read the flag without knowing the concrete cash receipt template type.
    /// </summary>
    protected override bool? GetTemplateSaveChanges(
      ICashReceiptEventTemplate template)
    {
      return template.SaveChanges;
    }

    protected override void SetTemplateSaveChanges(
      ICashReceiptEventTemplate template, bool? value)
    {
      // Precondition: value must be non-null, because .Value on an empty bool? throws
      // InvalidOperationException.
      template.SaveChanges = value.Value;
    }

    protected override ICashReceiptEventTemplate CreateTemplateFromEvent(
      ICashReceiptEvent ent)
    {
      // GetTemplateService is inherited from the base; the cash receipt template service does the
      // conversion from event to template.
      return GetTemplateService().CreateTemplateFromEvent(ent);
    }
  }
}
