/*
 * Binds the generic recurring-transaction schedule container and its service to general accounting
 * events, their templates, and the two actions that create events from a template. The service
 * supplies the type-specific hooks that the generic base calls. These hooks copy the container's
 * collected flag onto a template before saving, build a template from an event through the
 * template service, and read and write the template's nullable SaveChanges flag.
 */
using System;

using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.EventTemplates;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.ApplicationServices.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Marked serializable so the container can cross serialization boundaries; all of its state
    /// and behaviour come from the generic schedule container base.
    /// </summary>
    [Serializable]
    public class GeneralAccountingEventTemplateContainer :
    RecurringTransactionScheduleContainer<IGeneralAccountingEvent, IGeneralAccountingEventTemplate, ICreateGeneralAccountingEventFromTemplateAction, IPromptUserToCreateGeneralAccountingEventFromTemplateAction>,
    IGeneralAccountingEventTemplateContainer
    {
        public GeneralAccountingEventTemplateContainer() { }
    }

    /// <summary>
    /// Registers this class as the implementation of the service interface for any product code and
    /// compliance region, and exposes it as an endpoint contract.
    /// </summary>
    [RegisterProfiledType(typeof(IGeneralAccountingEventTemplateContainerService), ProductCode.Unknown, ComplianceRegion.Unknown)]
    [EndpointContract(typeof(IGeneralAccountingEventTemplateContainerService))]
    public class GeneralAccountingEventTemplateContainerService
        : RecurringTransactionScheduleTemplateContainerService<GeneralAccountingEventTemplateContainer, IGeneralAccountingEventTemplateContainer, IGeneralAccountingEvent, IGeneralAccountingEventTemplate, IGeneralAccountingEventTemplateService, ICreateGeneralAccountingEventFromTemplateAction, ICreateGeneralAccountingEventFromTemplateActionService, IPromptUserToCreateGeneralAccountingEventFromTemplateAction, IPromptUserToCreateGeneralAccountingEventFromTemplateActionService>,
                IGeneralAccountingEventTemplateContainerService
    {
        public GeneralAccountingEventTemplateContainerService(ICompanyFile cf) : base(cf) { }

        // Copies the container's IsCollected value onto the template before it is saved.
        protected override void OnBeforeSaveTemplate(IGeneralAccountingEventTemplate template, IRecurringTransactionScheduleContainer<IGeneralAccountingEvent, IGeneralAccountingEventTemplate, ICreateGeneralAccountingEventFromTemplateAction, IPromptUserToCreateGeneralAccountingEventFromTemplateAction> container)
        {
            // When the container's flag is null, the template keeps whatever IsCollected value it
            // already had.
            if (container.IsCollected != null)
            {
                template.IsCollected = (bool)container.IsCollected;
            }
        }

        /// <summary>
        /// Delegates to the general accounting event template service, which the base class
        /// resolves through GetTemplateService.
        /// </summary>
        protected override IGeneralAccountingEventTemplate CreateTemplateFromEvent(IGeneralAccountingEvent ent)
        {
            return GetTemplateService().CreateTemplateFromEvent(ent);
        }

        /// <summary>
        /// These two accessors let the generic base read and write the template's SaveChanges flag
        /// without knowing the concrete template type; null is passed through unchanged.
        /// </summary>
        protected override bool? GetTemplateSaveChanges(IGeneralAccountingEventTemplate t)
        {
            return t.SaveChanges;
        }
        protected override void SetTemplateSaveChanges(IGeneralAccountingEventTemplate t, bool? value)
        {
            t.SaveChanges = value;
        }
    }
}
