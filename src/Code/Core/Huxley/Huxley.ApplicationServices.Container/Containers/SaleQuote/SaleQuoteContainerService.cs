/*
 * Builds, loads and saves sale-quote containers for a company file. Setting up a container fills
 * in default accounts, company settings, lookup and reference sets, and a dictionary of up to four
 * user-property strings. Loading fills the container from an existing quote, from a template
 * reached through a create-from-template action, or from a fresh item, then adds its line
 * activities, selected card and next quote numbers. Saving either copies the quote onto its
 * template and updates the template, or validates the quote with its activity slip transactions
 * and inserts or updates it. PerformProcessing stores the saved ids in instance fields, and the
 * internal ProcessContainer overload reads them back out.
 */
using VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.EventTemplates;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Services.API.Entities;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.EntityServices.RecurringTransaction;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(ISaleQuoteContainerService), ProductCode.Unknown, ComplianceRegion.Unknown)]
    [EndpointContract(typeof(ISaleQuoteContainerService))]
    public class SaleQuoteContainerService : ObjectContainerBusinessServiceBase<SaleQuoteContainer, ISaleQuoteContainer>, ISaleQuoteContainerService
    {
        /// <summary>
        /// These four fields are written only at the end of a PerformProcessing call that gets
        /// through SubmitChanges. They keep the last successful save's values on this instance,
        /// because a later failed call leaves them untouched; ProcessContainer hides that by
        /// returning zeros on failure.
        /// </summary>
        private int _savedSaleId;
        private Guid _savedSaleUId;
        private int _savedCardId;
        private string _savedEventId;

        /// <summary>
        /// Each name is used both to look up a user property and as its key in the container's
        /// dictionary, so the two always match.
        /// </summary>
        private const string UserPropertyInvItem         = "INV_Item";
        private const string UserPropertyInvService      = "INV_Service";
        private const string UserPropertyInvProfessional = "INV_Professional";
        private const string UserPropertyInvTimeBilling  = "INV_TimeBilling";
        /// <summary>
        /// Initializes a new instance of the SaleQuoteContainerService class
        /// </summary>
        /// <param name="cf">Required company file</param>
        public SaleQuoteContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        ///<inheritdoc/>
        protected override void SetupCompositeObject(CompositeObjectBase<SaleQuoteContainer> composite)
        {
            //run base method
            base.SetupCompositeObject(composite);

            SetDefaultAccounts(composite);

            SetCompanySettings(composite);

            SetLookupValues(composite, SetType.DeliveryStatus);
            SetLookupValues(composite, SetType.ActualTerms);
            SetLookupValues(composite, SetType.ClosingTerms);
            SetLookupValues(composite, SetType.ClosingTermsTypes);
            SetLookupValues(composite, SetType.Shipping);
            SetLookupValues(composite, SetType.TaxInclusiveCode);
            SetLookupValues(composite, SetType.PaymentMethod);
            SetLookupValues(composite, SetType.FreightCalculationMethod);
            SetLookupValues(composite, SetType.RateAppliedTo);
            SetLookupValues(composite, SetType.TaxCode);
            SetLookupValues(composite, SetType.FormOfBusiness);
            SetLookupValues(composite, SetType.AccountCategory);
            SetLookupValues(composite, SetType.Category);
            SetLookupValues(composite, SetType.Salesperson);
            SetLookupValues(composite, SetType.Comment);
            SetLookupValues(composite, SetType.ReferralSource);
            SetReferenceValues(composite, SetType.Account);
            SetReferenceValues(composite, SetType.CompanyAccount);
            ((SaleContainer)composite.ObjectContainer).UserPropertyString = new Dictionary<string, string>();
            // The empty dictionary assigned on the line above keeps the Add calls in
            // SetFormSubCategories from hitting existing keys. That assignment's hard cast throws
            // if the container is not a SaleContainer, so the `as` cast here only runs on a
            // SaleContainer.
            SetFormSubCategories((composite.ObjectContainer as SaleContainer).UserPropertyString);
        }

        /// <summary>
        /// Gets the form categories from the user props
        /// </summary>
        /// <param name="dict">The dictionary </param>
        private void SetFormSubCategories(IDictionary<string, string> dict)
        {
           
            // Each property is looked up by name on its own. A property that is missing, or that
            // is not a string property (the `as` cast gives null), is left out, so readers of the
            // dictionary must test for a key rather than expect all four.
            var userPropertyService = CreateService<IUserPropertyService>();
            var property = userPropertyService.GetPropertyByName(UserPropertyInvItem) as IUserPropertyString;
            if (property != null)
            {
                dict.Add(UserPropertyInvItem,property.Value);
            }
            property = userPropertyService.GetPropertyByName(UserPropertyInvService) as IUserPropertyString;
            if (property != null)
            {
                dict.Add(UserPropertyInvService, property.Value);
            }
            property = userPropertyService.GetPropertyByName(UserPropertyInvProfessional) as IUserPropertyString;
            if (property != null)
            {
                dict.Add(UserPropertyInvProfessional, property.Value);
            }
            property = userPropertyService.GetPropertyByName(UserPropertyInvTimeBilling) as IUserPropertyString;
            if (property != null)
            {
                dict.Add(UserPropertyInvTimeBilling, property.Value);
            }
        }

        /// <summary>
        /// Each cached service below is created by its getter on first use and then reused for the
        /// rest of this instance's life. The lookup methods further down call CreateService afresh
        /// each time instead.
        /// </summary>
        private IIntSaleQuoteService _saleQuoteService;

        private IIntSaleQuoteService GetSaleQuoteService()
        {
            return _saleQuoteService ?? (_saleQuoteService = CreateService<IIntSaleQuoteService>());
        }

        private ICustomEmailContentService _customEmailContentService;

        private ICustomEmailContentService GetCustomEmailContentService()
        {
            return _customEmailContentService ?? (_customEmailContentService = CreateService<ICustomEmailContentService>());
        }

        private ISAPIActivitySlipTransactionService _activitySlipTransactionService;

        private ISAPIActivitySlipTransactionService GetActivitySlipTransactionService()
        {
            return _activitySlipTransactionService ?? (_activitySlipTransactionService = CreateService<ISAPIActivitySlipTransactionService>());
        }

        private ISAPISaleQuoteTemplateService _saleQuoteTemplateService;

        private ISAPISaleQuoteTemplateService GetSaleQuoteTemplateService()
        {
            return _saleQuoteTemplateService ?? (_saleQuoteTemplateService = CreateService<ISAPISaleQuoteTemplateService>());
        }

        /// <summary>
        /// Validates a base container before processing +
        /// Validates and performs processing generical to all base containers
        /// </summary>
        /// <param name="container"></param>
        protected override void PreValidateContainer(ISaleQuoteContainer container)
        {
            // Only the SaleQuote entity is required here; a null one is rejected with an
            // ArgumentException that names the container parameter.
            if (container.SaleQuote == null)
            {
                throw new ArgumentException("You must provide an Sale Quote entity to process", "container");
            }
        }

        /// <summary>
        /// Returns the base ProcessContainer result and, when it is true, copies out the values the
        /// last save stored in the fields.
        /// </summary>
        internal bool ProcessContainer(ISaleQuoteContainer container, IDataContext session, IValidationContext context,
            bool ignoreWarnings, out IEnumerable<IValidationResult> results, out int savedSaleId, out Guid savedSaleUId,
            out int savedCardId, out string savedEventId)
        {
            // The base call assigns results whether it succeeds or not, so callers get the
            // validation messages even when false is returned.
            if (ProcessContainer(container, ignoreWarnings, out results, session, context))
            {
                savedSaleId = _savedSaleId;
                savedSaleUId = _savedSaleUId;
                savedCardId = _savedCardId;
                savedEventId = _savedEventId;
                return true;
            }
            // On failure the outputs are 0, Guid.Empty and an empty string rather than stale field
            // values from an earlier save.
            savedSaleId = 0;
            savedSaleUId = Guid.Empty;
            savedCardId = 0;
            savedEventId = "";
            return false;
        }

        /// <summary>
        /// perform the validation and processing
        /// </summary>
        /// <param name="session"></param>
        /// <param name="context"></param>
        /// <param name="container"></param>
        /// <param name="ignoreWarnings"></param>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, ISaleQuoteContainer container, bool ignoreWarnings)
        {
            var results = new List<IValidationResult>();
            int savedSaleId;
            // The template branch never sets the UID or the event id, so a template save records
            // Guid.Empty and an empty string for them.
            Guid savedSaleUId = Guid.Empty;
            int savedCardId;
            string savedEventId = "";

            // In edit-template mode the quote's values are copied onto
            // TemplateOfEditTemplateSource, and only that template is validated and updated; the
            // quote itself is not written.
            if (container.IsInEditTemplateMode)
            {
                var service = GetSaleQuoteTemplateService();
                service.CopyEventToTemplate(container.SaleQuote, container.TemplateOfEditTemplateSource);
                results = ValidateObject(container.TemplateOfEditTemplateSource, session, context).ToList();
                // Any error stops the save, and so does any warning unless ignoreWarnings is true.
                // For example, a single Warn result with ignoreWarnings false returns the results
                // with no update and no SubmitChanges.
                if (results.Any(v => v.Severity == Severity.Error || (!ignoreWarnings && v.Severity == Severity.Warn)))
                {
                    return results;
                }
                var recurringSaleQuote = service.UpdateItem(container.TemplateOfEditTemplateSource);
                // The ids come from the updated template, so savedSaleId holds the template's id
                // in this mode; a null CardId becomes 0.
                savedSaleId = recurringSaleQuote.Id;
                savedCardId = recurringSaleQuote.CardId.GetValueOrDefault();
            }
            else
            {
                var service = GetSaleQuoteService();
                results = ValidateObject(container.SaleQuote, session, context).ToList();
                // Slip validation results are appended to the quote's own results, so an error in
                // any one slip blocks saving the whole quote.
                if (container.ActivitySlipTransactions != null)
                {
                    var activitySlipTransactionService = GetActivitySlipTransactionService();
                    foreach (var activitySlipTransaction in container.ActivitySlipTransactions)
                    {
                        results.AddRange(activitySlipTransactionService.Validate(activitySlipTransaction));
                    }
                }

                // This check and the warning check below apply the same rule as the template
                // branch, split in two.
                if (results.Any(v => v.Severity == Severity.Error))
                {
                    return results;
                }

                if (!ignoreWarnings)
                {
                    if (results.Any(v => v.Severity == Severity.Warn))
                    {
                        return results;
                    }
                }

                // A new quote goes through the batch insert together with its slip transactions,
                // and the single inserted item is taken with First. An existing quote goes to
                // UpdateItem, which is not given the slip transactions. A null SaleQuote also
                // falls into the update path.
                var sale = container.SaleQuote != null && container.SaleQuote.IsNew
                    ? service.InsertItemsWithActivitySlipTransactions(new List<ISaleQuote> { container.SaleQuote }, container.ActivitySlipTransactions).First()
                    : service.UpdateItem(container.SaleQuote);
                savedSaleId = sale.Id;
                // A null UID or CardId on the saved sale falls back to Guid.Empty or 0.
                savedSaleUId = sale.UID.GetValueOrDefault();
                savedCardId = sale.CardId.GetValueOrDefault();
                savedEventId = sale.EventId;

            }
            // Changes are submitted only once validation has passed. The fields are set only after
            // SubmitChanges returns, so an exception here leaves the previous saved values in
            // place.
            session.SubmitChanges();
            _savedSaleId = savedSaleId;
            _savedSaleUId = savedSaleUId;
            _savedCardId = savedCardId;
            _savedEventId = savedEventId;
            return results;
        }

        #region object container getter methods

        /// <summary>
        /// Returns null when there is no composite or no container. When no quote is found, it
        /// returns the composite with a null SaleQuote and without line activities or a selected
        /// card.
        /// </summary>
        internal ICompositeObject<ISaleQuoteContainer> GetSaleQuoteContainerByid(IEnumerable<IObjectSetVersion> objectSetVersions, int id, bool isTemplate, int actionId)
        {
            var composite = GetCompositeObject(objectSetVersions);
            if (composite == null)
            {
                return null;
            }

            var container = composite.ObjectContainer;
            if (container == null)
            {
                return null;
            }

            var saleQuoteService = GetSaleQuoteService();
            var customEmailContentService = GetCustomEmailContentService();

            ISaleQuoteTemplate template = null;

            // In template mode the quote is built from the template reached through actionId, and
            // id is not used for it. The custom email content below is still looked up by id in
            // both modes.
            container.SaleQuote = isTemplate ? GetSaleQuoteFromTemplateByActionId(actionId, out template) : saleQuoteService.GetItemById(id);
            container.CustomEmailContent = customEmailContentService.GetCustomEmailContent(VALNEVIK.Huxley.API.Enums.EmailType.SaleQuote, id);
            if (container.SaleQuote == null)
            {
                return composite;
            }

            if (isTemplate)
            {
                container.SaleQuoteTemplate = template;
                // The template cannot be null here, because a null template makes the lookup
                // return a null quote, and that case already returned above.
                GetSaleQuoteTemplateLineObjects(container, template.Id);
            }
            else
            {
                GetSaleQuoteLineObjects(container);
            }

            // SelectedCardId is set only when the quote has a card; otherwise the container keeps
            // whatever value it already had.
            if (container.SaleQuote.CardId.HasValue)
            {
                container.SelectedCardId = container.SaleQuote.CardId;
            }

            return composite;
        }

        /// <summary>
        /// Builds a container for a new quote, either from a recurring template chosen through the
        /// reset parameters' ActionId or from a fresh service item, then fills in the next quote
        /// numbers.
        /// </summary>
        internal ICompositeObject<ISaleQuoteContainer> GetCompositeObjectNewSaleQuoteContainer(IEnumerable<IObjectSetVersion> objectSetVersions, ISaleQuoteResetParameters resetParameters)
        {
            var composite = GetCompositeObject(objectSetVersions);
            if (composite == null)
            {
                return null;
            }

            var container = composite.ObjectContainer;
            if (container == null)
            {
                return null;
            }

            var saleQuoteService = GetSaleQuoteService();

            ICreateFromTemplateAction action = null;
            if (resetParameters.LoadRecurring)
            {
                // This overload also returns the action, so its custom-number settings can be
                // applied further down.
                container.SaleQuote = GetSaleQuoteFromTemplateByActionId(resetParameters.ActionId, out action, out var template);
                if (container.SaleQuote != null)
                {
                    // The template is non-null whenever a quote came back, since a missing
                    // template yields a null quote.
                    GetSaleQuoteTemplateLineObjects(container, template.Id);
                }
            }
            else
            {
                container.SaleQuote = saleQuoteService.GetNewItem();
            }
            if (container.SaleQuote == null)
            {
                return composite;
            }

            // A quote built from a template has its EventId cleared, so the template's number is
            // not carried over. It is set again below only when the action uses a custom number.
            if (resetParameters.LoadRecurring)
            {
                //clear event id 
                container.SaleQuote.EventId = null;
                if (container.SaleQuote.CardId.HasValue)
                {
                    container.SelectedCardId = container.SaleQuote.CardId;
                }
            }
            else if (resetParameters.CardId != null)
            {
                // The card from the reset parameters is used only for a non-recurring quote; a
                // recurring one takes its card from the template.
                container.SelectedCardId = resetParameters.CardId;
            }
            
            // With a custom number, the event id and both next-number fields all become
            // action.CustomNumber. Otherwise both next numbers come from the service, and EventId
            // stays as the new item had it, or null for a recurring quote.
            if (action != null && action.UseCustomNumber)
            {
                container.SaleQuote.EventId = action.CustomNumber;
                container.NextSaleQuoteId = action.CustomNumber;
                container.NextMiscSaleQuoteId = action.CustomNumber;
            }
            else
            {
                container.NextSaleQuoteId = saleQuoteService.GetNextEventId();
                container.NextMiscSaleQuoteId = saleQuoteService.GetNextMiscEventId();
            }

            return composite;
        }

        /// <summary>
        /// Gets the sale quote from template
        /// </summary>
        /// <param name="actionId"></param>
        /// <param name="saleQuoteTemplate"></param>
        /// <returns></returns>
        private ISaleQuote GetSaleQuoteFromTemplateByActionId(int actionId, out ISaleQuoteTemplate saleQuoteTemplate)
        {
            // Unlike the three-out overload, this one asks a different action service for the
            // template id only, with no null check on an action. The action itself is never loaded
            // here.
            var actionService = CreateService<ISAPICreateFromTemplateActionService>();
            var templateId = actionService.GetTemplateIdById(actionId);
            return GetSaleQuoteFromTemplateIdByActionId(templateId, out saleQuoteTemplate);
        }

        /// <summary>
        /// Gets the sale quote from template
        /// </summary>
        /// <param name="actionId"></param>
        /// <param name="action"></param>
        /// <param name="saleQuoteTemplate"></param>
        /// <returns></returns>
        private ISaleQuote GetSaleQuoteFromTemplateByActionId(int actionId, out ICreateFromTemplateAction action, out ISaleQuoteTemplate saleQuoteTemplate)
        {
            var actionService = CreateService<ICreateFromTemplateActionService>();
            action = actionService.GetItemById(actionId);
            saleQuoteTemplate = null;
            // A missing action gives a null quote with a null template, so callers see the same
            // result as for a missing template.
            if (action == null)
            {
                return null;
            }
            return GetSaleQuoteFromTemplateIdByActionId(action.TemplateId, out saleQuoteTemplate);
        }

        /// <summary>
        /// gets the sale quote based on the template id
        /// </summary>
        /// <param name="templateId"></param>
        /// <param name="saleQuoteTemplate"></param>
        /// <returns></returns>
        private ISaleQuote GetSaleQuoteFromTemplateIdByActionId(int templateId, out ISaleQuoteTemplate saleQuoteTemplate)
        {
            var quoteTemplateService = CreateService<ISaleQuoteTemplateService>();
            // A missing template gives a null quote; otherwise a new quote is created from the
            // template.
            saleQuoteTemplate = quoteTemplateService.GetItemById(templateId);
            if (saleQuoteTemplate == null)
            {
                return null;
            }
            return quoteTemplateService.CreateEventFromTemplate(saleQuoteTemplate);
        }

        /// <summary>
        /// Gets the line objects for the recurring sale quote.
        /// </summary>
        /// <param name="container"></param>
        /// <param name="templateId"></param>
        private void GetSaleQuoteTemplateLineObjects(ISaleQuoteContainer container, int templateId)
        {
            var saleQuoteTemplateService = CreateService<ISAPISaleQuoteTemplateService>();
            var results = saleQuoteTemplateService.GetSaleQuoteLines(templateId);
            SetContainerLineObjects(container, results);
        }

        /// <summary>
        /// Gets the line objects for the sale quote.
        /// </summary>
        /// <param name="container"></param>
        private void GetSaleQuoteLineObjects(ISaleQuoteContainer container)
        {
            var saleQuoteService = CreateService<ISAPISaleQuoteService>();
            var results = saleQuoteService.GetSaleQuoteLines(container.SaleQuote.Id);
            SetContainerLineObjects(container, results);
        }

        private void SetContainerLineObjects(ISaleQuoteContainer container, IEnumerable<ISAPISaleLineProjection> results)
        {
            // Only lines that carry an Activity are kept, so LineActivities can be shorter than
            // the line list. The list is always new, and empty when no line has an activity.
            container.LineActivities = results.Where(i => i.Activity != null).Select(i => i.Activity).ToList();
        }
        #endregion
    }
}
