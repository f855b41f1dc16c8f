/*
 * Loads, prepares and saves a purchase quote through a container object. Setup fills the container
 * with default accounts, company settings, lookup and reference values, validation rules, and up
 * to three form sub-category user properties. The two load methods build a new container, then
 * place in it a blank quote, a quote created from a recurring template, or a stored quote, along
 * with the supplier and its order and quote summaries. On saving, PerformProcessing writes the
 * saved ids into fields, and the internal ProcessContainer overload copies those fields out
 * afterwards, so the two calls share that state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.ApplicationServices.LookupValueProviders;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.EntityServices.RecurringTransaction;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IPurchaseQuoteContainerService))]
    [EndpointContract(typeof(IPurchaseQuoteContainerService))]
    public class PurchaseQuoteContainerService : ObjectContainerBusinessServiceBase<PurchaseQuoteContainer, IPurchaseQuoteContainer>, IPurchaseQuoteContainerService
    {
        /// <summary>
        /// These service fields start null and are filled on first use by the properties below, so
        /// each instance creates each of them at most once.
        /// </summary>
        private ISAPIPurchaseQuoteService _purchaseQuoteService;

        private ICardService _cardService;
        private IPurchaseQuoteTemplateService _templateService;
        private ICurrencyService _currencyService;
        private ISAPICreateFromTemplateActionService _createFromTemplateActionService;
        private Presentation.API.IPresentationPurchasesService _presentationPurchasesService;

        // stored so they can be accessed after saving
        private int _savedId;
        /// <summary>
        /// The _saved* fields are written only by PerformProcessing once a save passes validation,
        /// and read back by ProcessContainer. They keep the values of the last such save on this
        /// instance until they are overwritten.
        /// </summary>
        private int _savedCardId;
        private string _savedEventId;
        private Guid _savedPurchaseQuoteUid;

        /// <summary>
        /// Initializes a new instance of the <see cref="PurchaseQuoteContainerService"/> class.
        /// </summary>
        /// <param name="cf">The cf.</param>
        public PurchaseQuoteContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        private ISAPIPurchaseQuoteService PurchaseQuoteService
        {
            // On first access, CreateService is called and its result is cached in the field;
            // later accesses return the cached instance. The next three properties and the method
            // below follow the same pattern.
            get { return _purchaseQuoteService ?? (_purchaseQuoteService = CreateService<ISAPIPurchaseQuoteService>()); }
        }

        private ICardService CardService
        {
            get { return _cardService ?? (_cardService = CreateService<ICardService>()); }
        }

        private IPurchaseQuoteTemplateService TemplateService
        {
            get { return _templateService ?? (_templateService = CreateService<IPurchaseQuoteTemplateService>()); }
        }

        private ICurrencyService CurrencyService
        {
            get { return _currencyService ?? (_currencyService = CreateService<ICurrencyService>()); }
        }

        /// <summary>
        /// This is written as a method rather than a property, but it caches in the same way. Only
        /// PerformProcessing uses it, to map an action id to its template id.
        /// </summary>
        private ISAPICreateFromTemplateActionService GetCreateFromTemplateActionService()
        {
            return _createFromTemplateActionService ??
                   (_createFromTemplateActionService =
                    CreateService<ISAPICreateFromTemplateActionService>());
        }

        private Presentation.API.IPresentationPurchasesService PresentationPurchasesService
        {
            get
            {
                return _presentationPurchasesService
                       ?? (_presentationPurchasesService = CreateService<Presentation.API.IPresentationPurchasesService>());
            }
        }

        /// <summary>
        /// Unlike the other container services here, this setup does not call
        /// base.SetupCompositeObject first.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<PurchaseQuoteContainer> composite)
        {
            SetDefaultAccounts(composite);
            SetCompanySettings(composite);

            SetLookupValues(composite, SetType.S_TERM);
            SetLookupValues(composite, SetType.PURCHASE_TRX);
            SetLookupValues(composite, SetType.PURCH_CAT_VAT);
            SetLookupValues(composite, SetType.FREIGHT_VAT);
            SetLookupValues(composite, SetType.PURCHASE_COM);
            SetLookupValues(composite, SetType.SALES_SO);
            SetLookupValues(composite, SetType.PURCH_PAY);
            SetLookupValues(composite, SetType.TAX_REGIME);
            SetLookupValues(composite, SetType.ABN_STATUS);

            SetLookupValues(composite, SetType.DELIVERY_STATUS);

            // Validation rules are fetched separately for the quote header, the common line type
            // and freight lines, so each can be checked on its own.
            composite.ObjectContainer.PurchaseQuoteRules = PurchaseQuoteService.GetValidationRules(typeof(IPurchaseQuote));
            composite.ObjectContainer.PurchaseQuoteLineRules = PurchaseQuoteService.GetValidationRules(typeof(IPurchaseQuoteLineBase));
            composite.ObjectContainer.PurchaseQuoteFreightLineRules = PurchaseQuoteService.GetValidationRules(typeof(IPurchaseQuoteFreightLine));

            SetReferenceValues(composite, SetType.AUTHORISATION);

            // A new dictionary is assigned on every setup, so no earlier entries carry over. It
            // must exist before SetFormSubCategories fills it.
            composite.ObjectContainer.UserPropertyString = new Dictionary<string, string>();

            SetFormSubCategories(composite.ObjectContainer.UserPropertyString);
        }

        private void SetFormSubCategories(IDictionary<string, string> dict)
        {
            AddFormCategoryToDictionary(dict, "PO_Item");
            AddFormCategoryToDictionary(dict, "PO_Professional");
            AddFormCategoryToDictionary(dict, "PO_Service");
        }

        /// <summary>
        /// A property that is not found is skipped, so the dictionary ends up holding zero to three
        /// entries. Dictionary.Add would throw on a repeated key, but each category is added only
        /// once to a fresh dictionary. A new IUserPropertyService is created on each call rather
        /// than cached.
        /// </summary>
        private void AddFormCategoryToDictionary(IDictionary<string, string> dict, string formCategory)
        {
            var prop = CreateService<IUserPropertyService>().GetPropertyByName(formCategory);

            if (prop != null)
            {
                dict.Add(formCategory, prop.Value);
            }
        }

        /// <summary>
        /// Builds a container for a new quote. When resetParameters.LoadRecurring is set, the quote
        /// is created from the template behind resetParameters.ActionId; otherwise a blank quote
        /// comes from the service.
        /// </summary>
        internal ICompositeObject<IPurchaseQuoteContainer> GetCompositeObjectNewContainer(IEnumerable<IObjectSetVersion> objectSetVersions, ResetParameters.API.IPurchaseQuoteResetParameters resetParameters)
        {
            // filter out Preferences/VALNEVIK.Huxley.ObjectSetVersion.All
            if (objectSetVersions != null)
            {
                // Where is lazy, so the PREFERENCES set versions are dropped only when the base
                // enumerates the sequence. A null sequence is passed on unchanged.
                objectSetVersions = objectSetVersions.Where(s => s.SetType != SetType.PREFERENCES);
            }

            var compositeObject = GetCompositeObjectNewContainer(objectSetVersions);
            var container = compositeObject?.ObjectContainer;
            // If either the composite or its container is missing, null is returned rather than a
            // partly built composite.
            if (container == null) return null;

            ICreateFromTemplateAction action = null;

            if (resetParameters.LoadRecurring)
            {
                IPurchaseQuoteTemplate template;
                container.PurchaseQuote = GetPurchaseQuoteFromTemplateByActionId(resetParameters.ActionId, out action, out template);
            }
            else
            {
                container.PurchaseQuote = PurchaseQuoteService.GetNewItem();
            }

            // When the template lookup finds no template, the composite is returned with no quote,
            // no next event ids and no supplier.
            if (container.PurchaseQuote == null)
            {
                return compositeObject;
            }

            // If the template action asks for a custom number, that number becomes the quote's
            // EventId and both next ids. Otherwise the next ids come from the service, and EventId
            // is left as the service or template set it.
            if (resetParameters.LoadRecurring && (action != null && action.UseCustomNumber))
            {
                container.PurchaseQuote.EventId = action.CustomNumber;
                container.NextEventId = action.CustomNumber;
                container.NextMiscEventId = action.CustomNumber;
            }
            else
            {
                container.NextEventId = PurchaseQuoteService.GetNextEventId();
                container.NextMiscEventId = PurchaseQuoteService.GetNextMiscEventId();
            }

            if (container.PurchaseQuote.CardId.HasValue)
            {
                // The cast with as gives null for a card that is not an ISupplier. The summaries
                // are still fetched in that case, unlike in GetCompositeObjectById.
                container.SelectedSupplier =
                    CardService.GetItemById(container.PurchaseQuote.CardId.Value) as ISupplier;

                container.OrderAndQuoteSummaries = PresentationPurchasesService.GetPurchaseOrderAndQuoteSummary(container.PurchaseQuote.CardId.Value);
            }

            return compositeObject;
        }

        /// <summary>
        /// Dereferences action.TemplateId, so the action id must match an existing action. The
        /// action is passed out even when no template is found, so the caller can still read its
        /// custom-number settings. Fresh services are created here instead of the cached ones.
        /// </summary>
        private IPurchaseQuote GetPurchaseQuoteFromTemplateByActionId(int actionId, out ICreateFromTemplateAction action, out IPurchaseQuoteTemplate purchaseQuoteTemplate)
        {
            var actionService = CreateService<ICreateFromTemplateActionService>();
            action = actionService.GetItemById(actionId);

            var templateService = CreateService<IPurchaseQuoteTemplateService>();
            purchaseQuoteTemplate = templateService.GetItemById(action.TemplateId);
            if (purchaseQuoteTemplate == null) return null;
            return templateService.CreateEventFromTemplate(purchaseQuoteTemplate);
        }

        /// <summary>
        /// When isTemplate is true, id is ignored and the quote is built from the template of
        /// actionId; otherwise actionId is ignored and the stored quote with that id is loaded.
        /// </summary>
        internal ICompositeObject<IPurchaseQuoteContainer> GetCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id, bool isTemplate, int actionId)
        {
            // filter out Preferences/VALNEVIK.Huxley.ObjectSetVersion.All
            if (objectSetVersions != null)
            {
                objectSetVersions = objectSetVersions.Where(s => s.SetType != SetType.PREFERENCES);
            }

            var compositeObject = GetCompositeObjectNewContainer(objectSetVersions);
            var container = compositeObject?.ObjectContainer;
            if (container == null) return null;

            if (isTemplate)
            {
                ICreateFromTemplateAction action;
                IPurchaseQuoteTemplate purchaseQuoteTemplate;
                container.PurchaseQuote = GetPurchaseQuoteFromTemplateByActionId(actionId, out action, out purchaseQuoteTemplate);
                // The action id is kept on the container so that PerformProcessing, in template
                // edit mode, can find the same template again.
                container.ActionId = actionId;
            }
            else
            {
                container.PurchaseQuote = PurchaseQuoteService.GetItemById(id, false);
            }

            if (container.PurchaseQuote == null)
            {
                return compositeObject;
            }

            if (container.PurchaseQuote.CardId.HasValue)
            {
                container.SelectedSupplier =
                    CardService.GetItemById(container.PurchaseQuote.CardId.Value) as ISupplier;
                if (container.SelectedSupplier != null)
                {
                    container.OrderAndQuoteSummaries = PresentationPurchasesService.GetPurchaseOrderAndQuoteSummary(container.PurchaseQuote.CardId.Value);
                    // A supplier with no assigned currency yields 0. For example, a null id
                    // becomes 0 and the lookup is skipped, so only positive ids are fetched.
                    var assignedCurrency = container.SelectedSupplier.AssignedCurrencyId.GetValueOrDefault();
                    if (assignedCurrency > 0)
                    {

                        container.SupplierAssingedCurrency = CurrencyService.GetItemById(assignedCurrency);
                    }
                }

            }

            return compositeObject;
        }

        /// <summary>
        /// Pre the validate container.
        /// </summary>
        /// <param name="container">The container.</param>
        protected override void PreValidateContainer(IPurchaseQuoteContainer container)
        {
            // This guard lets PerformProcessing use container.PurchaseQuote without checking it
            // for null.
            if (container.PurchaseQuote == null)
            {
                throw new ArgumentException("You must provide an Purchase Quote entity to process", nameof(container));
            }
        }
        /// <summary>
        /// Wraps the base ProcessContainer. On success it copies out the ids recorded by
        /// PerformProcessing. On failure it returns 0, 0, an empty string and Guid.Empty.
        /// </summary>
        internal bool ProcessContainer(IPurchaseQuoteContainer container, IDataContext session, IValidationContext context, bool ignoreWarnings, out IEnumerable<IValidationResult> results, out int savedId, out int savedCardId, out string savedEventId, out Guid savedPurchaseQuoteUid)
        {
            var ret = ProcessContainer(container, ignoreWarnings, out results, session, context);
            if (ret)
            {
                savedId = _savedId;
                savedCardId = _savedCardId;
                savedEventId = _savedEventId;
                savedPurchaseQuoteUid = _savedPurchaseQuoteUid;
            }
            else
            {
                savedId = 0;
                savedCardId = 0;
                savedEventId = "";
                savedPurchaseQuoteUid = Guid.Empty;
            }
            return ret;
        }
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IPurchaseQuoteContainer container, bool ignoreWarnings)
        {
            IEnumerable<IValidationResult> results;

            // In template edit mode, the action id is resolved to its template, the edited quote
            // is copied onto that template, and the template is validated and saved in place of a
            // quote.
            if (container.IsInEditTemplateMode)
            {
                var templateActionId = GetCreateFromTemplateActionService().GetTemplateIdById(container.ActionId);

                var template = TemplateService.GetItemById(templateActionId);
                TemplateService.CopyEventToTemplate(container.PurchaseQuote, template);

                results = ValidateObject(template, session, context).ToListWithCheck();
                // Any result with Error severity stops processing before the save and before
                // SubmitChanges. Warnings do not stop it here, whatever ignoreWarnings says.
                if (results.Any(v => v.Severity == Severity.Error))
                {
                    return results;
                }

                // A template save records only the id and the card id. _savedEventId and
                // _savedPurchaseQuoteUid keep whatever an earlier save on this instance left.
                var savedTemplate = TemplateService.UpdateItem(template);
                _savedId = savedTemplate.Id;
                _savedCardId = savedTemplate.CardId.GetValueOrDefault();
            }
            else
            {
                results = ValidateObject(container.PurchaseQuote, session, context).ToListWithCheck();
                if (results.Any(v => v.Severity == Severity.Error))
                {
                    return results;
                }

                // results is replaced by the update's results, so the validation results gathered
                // just above are not included in what is returned.
                results = UpdateServiceObject<ISAPIPurchaseQuoteService, IPurchaseQuote>(container.PurchaseQuote, out var saved);
                if (results.Any(v => v.Severity == Severity.Error))
                {
                    return results;
                }
                _savedId = saved.Id;
                _savedCardId = saved.CardId.GetValueOrDefault();
                _savedEventId = saved.EventId;
                // A quote with no UID records Guid.Empty.
                _savedPurchaseQuoteUid = saved.UID.GetValueOrDefault();
            }
            // Changes are committed only after either branch finishes without errors, so a failed
            // validation or update leaves nothing submitted.
            session.SubmitChanges();
            return results;
        }
    }
}
