/*
 * Provides the transfer money variant of the recurring-transaction template container service. It
 * does this by closing the generic base over the transfer money container, entity, template,
 * template service, and both action types with their services. It supplies three overrides:
 * reading and writing the template's SaveChanges flag, and building a template from an existing
 * transfer money event. ProcessContainer, GetCompositeObjectById and
 * GetCompositeObjectNewContainer, which the schedule container service calls, are not defined here
 * and come through the base type.
 */
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.EventTemplates;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(API.ITransferMoneyTemplateContainerService), ProductCode.FC, ComplianceRegion.AU)]
    [EndpointContract(typeof(API.ITransferMoneyTemplateContainerService))]
    public class TransferMoneyTemplateContainerService : RecurringTransactionScheduleTemplateContainerService<TransferMoneyTemplateContainer, API.ITransferMoneyTemplateContainer, ITransferMoneyEvent, ITransferMoneyEventTemplate, ITransferMoneyTemplateService, ICreateTransferMoneyFromTemplateAction, ICreateTransferMoneyFromTemplateActionService, IPromptUserToCreateTransferMoneyFromTemplateAction, IPromptUserToCreateTransferMoneyFromTemplateActionService>, API.ITransferMoneyTemplateContainerService
    {
        public TransferMoneyTemplateContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        protected override bool? GetTemplateSaveChanges(ITransferMoneyEventTemplate template)
        {
            return template.SaveChanges;
        }

        protected override void SetTemplateSaveChanges(ITransferMoneyEventTemplate template, bool? value)
        {
            // value must be non-null, because Nullable.Value throws InvalidOperationException for
            // null; callers pass a definite true or false.
            template.SaveChanges = value.Value;
        }

        /// <summary>
        /// Delegates to the template service returned by GetTemplateService and passes the event
        /// through unchanged.
        /// </summary>
        protected override ITransferMoneyEventTemplate CreateTemplateFromEvent(ITransferMoneyEvent ent)
        {
            return GetTemplateService().CreateTemplateFromEvent(ent);
        }
    }
}
