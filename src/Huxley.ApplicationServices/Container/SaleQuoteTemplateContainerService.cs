/*
 * Binds the generic recurring-transaction template container service to sale quotes by naming each
 * entity, template and action type with its service. The three overrides are the only
 * quote-specific code: they read and write a template's save-changes flag and turn a sale quote
 * into a template. The base class calls them, and it holds the company file passed in the
 * constructor. The registration and endpoint attributes publish the class under its interface.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.EventTemplates;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Implements the SaleQuoteTemplateContainerService by inheriting from RecurringTransactionScheduleTemplateContainerService and providing all required Type bound services.
    /// </summary>
    [RegisterProfiledType(typeof (ISaleQuoteTemplateContainerService))]
    [VALNEVIK.Huxley.ServiceModel.EndpointContract(typeof (ISaleQuoteTemplateContainerService))]
    public class
        SaleQuoteTemplateContainerService : RecurringTransactionScheduleTemplateContainerService
            <SaleQuoteTemplateContainer, ISaleQuoteTemplateContainer,
            ISaleQuote, ISaleQuoteTemplate,
            ISaleQuoteTemplateService,
            ICreateSaleQuoteFromTemplateAction, ICreateSaleQuoteFromTemplateActionService,
            IPromptUserToCreateSaleQuoteFromTemplateAction, IPromptUserToCreateSaleQuoteFromTemplateActionService
          >,
        ISaleQuoteTemplateContainerService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SaleQuoteTemplateContainerService"/> class.
        /// </summary>
        /// <param name="cf">The cf.</param>
        public SaleQuoteTemplateContainerService(ICompanyFile cf) : base(cf)
        {
        }

        /// <summary>
        /// Returns the flag as stored; the nullable return type only matches the base signature.
        /// </summary>
        protected override bool? GetTemplateSaveChanges(ISaleQuoteTemplate template)
        {
            return template.SaveChanges;
        }

        protected override void SetTemplateSaveChanges(ISaleQuoteTemplate template, bool? value)
        {
            // The caller must pass a non-null value, because reading Value on a null bool? throws
            // InvalidOperationException.
            template.SaveChanges = value.Value;
        }

        protected override ISaleQuoteTemplate CreateTemplateFromEvent(ISaleQuote ent)
        {
            // Delegates to the template service that the base class resolves, so any copying of
            // quote fields into a template happens there.
            return GetTemplateService().CreateTemplateFromEvent(ent);
        }
    }
}
