/*
 * Builds purchase-order containers for a form and saves them back. Loading starts with
 * SetupCompositeObject, which fills the composite with lookup sets, validation rules, form user
 * properties and the multi-location flag. Then GetCompositeObjectNewContainer or
 * GetCompositeObjectById sets the purchase order, either from a load action or by id, and adds
 * supplier, next-number and bank-account details. Saving goes through ProcessContainer, which
 * hands off to the inherited overload and then reads the _saved fields that PerformProcessing
 * writes. PerformProcessing validates the order or template, saves it, rebuilds any linked
 * receive-item event and can record a pay-bill payment in the same session. Collaborating services
 * are created on first use and cached in fields for the life of the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Container;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Entities.OrderQuote;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Core.Validation;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.OrderQuote;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.ApplicationServices.Core.API;
using VALNEVIK.Huxley.ApplicationServices.Core.MultiCompany.API;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.EntityServices.RecurringTransaction;
using VALNEVIK.Huxley.Services.API.Entities;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.Context;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	/// <summary>
	/// Implementation of the <see cref="VALNEVIK.Huxley.ApplicationServices.Container.API.IPurchaseOrderContainerService"/> interface
	/// for handling purchase order containers.
	/// </summary>
	[RegisterProfiledType(typeof(IPurchaseOrderContainerService), ProductCode.Anywhere,
		ComplianceRegion.All)]
	[EndpointContract(typeof(IPurchaseOrderContainerService))]
	public class PurchaseOrderContainerService : ObjectContainerBusinessServiceBase<PurchaseOrderContainer, IPurchaseOrderContainer>, IPurchaseOrderContainerService
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PurchaseOrderContainerService"/> class.
		/// </summary>
		/// <param name="cf">The company file to communicate with.</param>
		public PurchaseOrderContainerService(ICompanyFile cf)
			: base(cf)
		{
		}

		#region Properties

		#region Services

		/// <summary>
		/// Each service property here creates its service through CreateService on first access and
		/// stores it in the backing field, so later reads on the same instance reuse that one
		/// object.
		/// </summary>
		private ISAPIPurchaseOrderService PurchaseOrderService
		{
			get
			{
				return _purchaseOrderService ??
				   (_purchaseOrderService = CreateService<ISAPIPurchaseOrderService>());
			}
		}
		private ISAPIPurchaseOrderService _purchaseOrderService;

		private ITaxCodeService TaxCodeService
		{
			get
			{
				return _taxCodeService ??
				   (_taxCodeService = CreateService<ITaxCodeService>());
			}
		}
		private ITaxCodeService _taxCodeService;

		private ISAPIItemService ItemService
		{
			get
			{
				return _itemService ??
			   (_itemService = CreateService<ISAPIItemService>());
			}
		}

		private ISAPIItemService _itemService;

		private ICardService CardService
		{
			get
			{
				return _cardService ?? (_cardService = CreateService<ICardService>());
			}
		}

		private ICardService _cardService;

		private IPresentationLookupService PresentationLookupService
		{
			get
			{
				return _lookupService ?? (_lookupService = CreateService<IPresentationLookupService>());
			}
		}

		private IPresentationLookupService _lookupService;

		private ICashReceiptService CashReceiptService
		{
			get
			{
				return _cashReceiptService ??
				   (_cashReceiptService = CreateService<ICashReceiptService>());
			}
		}
		private ICashReceiptService _cashReceiptService;

		private ISAPIPurchaseOrderTemplateService TemplateService
		{
			get
			{
				return _templateService ?? (_templateService = CreateService<ISAPIPurchaseOrderTemplateService>());
			}
		}

		private ISAPIPurchaseOrderTemplateService _templateService;

		private ISAPIReceiveItemEventService ReceiveItemEventService
		{
			get
			{
				return _receiveItemService ?? (_receiveItemService = CreateService<ISAPIReceiveItemEventService>());
			}
		}

		private ISAPIReceiveItemEventService _receiveItemService;

		private ISAPIPayBillEventService PayBillEventService
		{
			get
			{
				return _payBillEventService ?? (_payBillEventService = CreateService<ISAPIPayBillEventService>());
			}
		}

		private ISAPIPayBillEventService _payBillEventService;

		private ITaxService TaxService
		{
			get
			{
				return _taxService ?? (_taxService = CreateService<ITaxService>());
			}
		}

		private ITaxService _taxService;

		private ICurrencyService CurrencyService
		{
			get
			{
				return _currencyService ?? (_currencyService = CreateService<ICurrencyService>());
			}
		}

		private ICurrencyService _currencyService;

		private IPresentationLocationService PresentationLocationService
		{
			get
			{
				return _locationService ?? (_locationService = CreateService<IPresentationLocationService>());
			}
		}

		private IPresentationLocationService _locationService;

		private IPresentationPurchasesService PresentationPurchasesService
		{
			get
			{
				return _presentationPurchasesService ?? (_presentationPurchasesService = CreateService<IPresentationPurchasesService>());
			}
		}

		private IPresentationPurchasesService _presentationPurchasesService;

		private IDefaultAccountSettingsService DefaultAccountSettingsService
		{
			get
			{
				return _defaultAccountSettingsService ?? (_defaultAccountSettingsService = CreateService<IDefaultAccountSettingsService>());
			}
		}

		private IDefaultAccountSettingsService _defaultAccountSettingsService;

		private ICompanyPreferencesService CompanyPreferencesService
		{
			get
			{
				return _companyPreferencesService ?? (_companyPreferencesService = CreateService<ICompanyPreferencesService>());
			}
		}

		private ICompanyPreferencesService _companyPreferencesService;

		#endregion Services

		/// <summary>
		/// Uses the same lazy caching as the properties above. PerformProcessing uses it to map a
		/// container's ActionId to a template id; GetPurchaseOrderFromTemplateByActionId creates
		/// its own action service on each call instead.
		/// </summary>
		private ISAPICreateFromTemplateActionService GetCreateFromTemplateActionService()
		{
			return _createFromTemplateActionService ??
				   (_createFromTemplateActionService = CreateService<ISAPICreateFromTemplateActionService>());
		}

		private ISAPICreateFromTemplateActionService _createFromTemplateActionService;

		#endregion


		#region Overrides of ObjectContainerBusinessServiceBase<PurchaseOrderContainer>

		/// <summary>
		/// Passes in a composite object to set up which will contain the container object as well as lookups that will
		/// be needed by the container.
		/// </summary>
		/// <param name="composite">The composite object to setup.</param>
		protected override void SetupCompositeObject(CompositeObjectBase<PurchaseOrderContainer> composite)
		{
			// Account defaults, company settings and preferences go onto the composite before the
			// lookup sets are added.
			SetDefaultAccounts(composite);

			SetCompanySettings(composite);

			SetCompanyPreferences(composite);

			// Each SetLookupValues call adds one lookup set type to the composite. Templates are
			// added through SetReferenceValues instead.
			SetLookupValues(composite, SetType.TaxCode);

			SetLookupValues(composite, SetType.Card);

			SetLookupValues(composite, SetType.Location);

			SetLookupValues(composite, SetType.BankAccount);

			SetLookupValues(composite, SetType.WorkOrderJob);

			SetLookupValues(composite, SetType.FinanceCharge);

			SetLookupValues(composite, SetType.Currency);

			SetLookupValues(composite, SetType.FreightTaxCode);

			SetLookupValues(composite, SetType.CostCenter);

			SetLookupValues(composite, SetType.Project);

			SetReferenceValues(composite, SetType.PurchaseOrderTemplate);

			// Rules for the order, freight lines, base lines and cash-receipt lines are fetched
			// from their services and stored on the container next to the data they govern.
			composite.ObjectContainer.PurchaseOrderRules =
					PurchaseOrderService.GetValidationRules(typeof(IPurchaseOrder));

			composite.ObjectContainer.PurchaseOrderFreightLineRules =
				PurchaseOrderService.GetValidationRules(typeof(IPurchaseOrderFreightLine));

			composite.ObjectContainer.PurchaseOrderLineBaseRules =
				PurchaseOrderService.GetValidationRules(typeof(IPurchaseOrderLineBase));

			composite.ObjectContainer.CashReceiptEventLineRules =
				CashReceiptService.GetValidationRules(typeof(ICashReceiptEventLine));

			// The location service is queried only for the Premier product code. Every other
			// product gets false without a call.
			composite.ObjectContainer.IsMultiLocationExists = CompanyFile.ProductProfile.ProductCode == ProductCode.Premier
				? PresentationLocationService.IsMultiLocation()
				: false;

			//fetch all user property form
			composite.ObjectContainer.UserPropertyString = new Dictionary<string, string>();
			// A new dictionary is built on each setup. Since AddFormCategoryToDictionary uses Add,
			// a reused dictionary that already held these keys would throw on the duplicate.
			SetFormSubCategories(composite.ObjectContainer.UserPropertyString);
		}

		private void SetFormSubCategories(IDictionary<string, string> dict)
		{
			// Looks up three fixed form-category property names. A name with no property is simply
			// left out of the dictionary.
			AddFormCategoryToDictionary(dict, "PO_Item");
			AddFormCategoryToDictionary(dict, "PO_Professional");
			AddFormCategoryToDictionary(dict, "PO_Service");
		}

		private void AddFormCategoryToDictionary(IDictionary<string, string> dict, string formCategory)
		{
			// A new user-property service is created for each category. The result is cast
			// directly, so a non-null property that is not a string property would raise an
			// InvalidCastException here.
			var userProperty = (IUserPropertyString)CreateService<IUserPropertyService>().GetPropertyByName(formCategory);
			if (userProperty != null)
			{
				dict.Add(formCategory, userProperty.Value);
			}
		}

		/// <summary>
		/// Gets a composite object sets up with a new purchase order and saved form values.
		/// </summary>
		/// <param name="objectSetVersions">The object set versions required to load the container.</param>
		/// <param name="resetParameters">The reset paramaters required to get the required container.</param>
		/// <returns>Returns the composite object with the new value.</returns>
		internal ICompositeObject<IPurchaseOrderContainer> GetCompositeObjectNewContainer(IEnumerable<IObjectSetVersion> objectSetVersions, IPurchaseOrderResetParameters resetParameters)
		{
			// For a new container, receive-item event and receive-item line sets are removed from
			// the requested versions. A null list is passed through unchanged, and the Where
			// filter is evaluated lazily by whatever enumerates it.
			if (objectSetVersions != null)
			{
				objectSetVersions = objectSetVersions.Where(s => s.SetType != SetType.ReceiveItemEvent && s.SetType != SetType.ReceiveItemEventLine);
			}

			// If the base loader returns no composite or no container, the method returns null and
			// nothing below runs.
			ICompositeObject<IPurchaseOrderContainer> composite = GetCompositeObjectNewContainer(objectSetVersions);

			if (composite == null)
			{
				return null;
			}

			IPurchaseOrderContainer container = composite.ObjectContainer;

			if (container == null)
			{
				return null;
			}

			// Set only when a template action supplies a custom number. In that case the next
			// event ids come from that number, and the service lookups for next ids further down
			// are skipped.
			bool purchaseOrderNumberProvided = false;
			// Each case sets container.PurchaseOrder from its own source. Any load action not
			// listed throws.
			switch (resetParameters.PurchaseOrderLoadAction)
			{
				case PurchaseOrderLoadAction.GetFromTemplate:
					ICreateFromTemplateAction createFromTemplateAction;
					IPurchaseOrderTemplate order;
					// ReferenceId is treated as a template action id here. A custom number is
					// applied only when the action exists, has UseCustomNumber set and produced an
					// order. The same value then goes into EventId, NextEventId and
					// NextMiscEventId.
					container.PurchaseOrder = GetPurchaseOrderFromTemplateByActionId(resetParameters.ReferenceId, out createFromTemplateAction, out order);
					{
						if (createFromTemplateAction != null && createFromTemplateAction.UseCustomNumber && container.PurchaseOrder != null)
						{
							container.PurchaseOrder.EventId = createFromTemplateAction.CustomNumber;
							container.NextEventId = createFromTemplateAction.CustomNumber;
							container.NextMiscEventId = createFromTemplateAction.CustomNumber;
							purchaseOrderNumberProvided = true;
						}
					}
					break;
				case PurchaseOrderLoadAction.GetFromPurchaseQuote:

					IPurchaseQuoteService purchaseQuoteService = CreateService<IPurchaseQuoteService>();

					// A ReferenceObject that is already a purchase quote is used as is. Otherwise
					// the as-cast gives null and the quote is loaded by ReferenceId. The same
					// fallback pattern is used in the sale order and sale quote cases.
					IPurchaseQuote purchaseQuote = resetParameters.ReferenceObject as IPurchaseQuote ??
													 purchaseQuoteService.GetItemById(resetParameters.ReferenceId);

					if (purchaseQuote != null)
					{
						container.PurchaseOrder = PurchaseOrderService.GetPurchaseOrder(purchaseQuote);
					}
					break;
				case PurchaseOrderLoadAction.GetFromSaleOrder:
					ISaleOrderService saleOrderService = CreateService<ISaleOrderService>();

					ISaleOrder saleOrder = resetParameters.ReferenceObject as ISaleOrder ??
											 saleOrderService.GetItemById(resetParameters.ReferenceId);

					if (saleOrder != null)
					{
						// After conversion, the foreign currency id, code and exchange rate are
						// copied from the sale order onto the new purchase order.
						container.PurchaseOrder = PurchaseOrderService.GetPurchaseOrder(saleOrder);
						container.PurchaseOrder.ForeignCurrencyId = saleOrder.ForeignCurrencyId;
						container.PurchaseOrder.ForeignCurrencyCode = saleOrder.ForeignCurrencyCode;
						container.PurchaseOrder.CurrencyExchangeRate = saleOrder.CurrencyExchangeRate;

						if (saleOrder.CardId.HasValue)
						{
							// The sale order's card is loaded and cast to ICustomer, so a card
							// that is not a customer leaves ConvertedSalesCustomerId null.
							container.ConvertedSalesCustomerId = CardService.GetItemById(saleOrder.CardId.Value) as ICustomer;
						}
					}
					break;
				case PurchaseOrderLoadAction.GetFromSaleQuote:
					ISaleQuoteService saleQuoteService = CreateService<ISaleQuoteService>();

					ISaleQuote quote = resetParameters.ReferenceObject as ISaleQuote ??
										 saleQuoteService.GetItemById(resetParameters.ReferenceId);

					if (quote != null)
					{
						container.PurchaseOrder = PurchaseOrderService.GetPurchaseOrder(quote);
						if (quote.CardId.HasValue)
						{
							container.ConvertedSalesCustomerId = CardService.GetItemById(quote.CardId.Value) as ICustomer;
						}
					}
					break;
				case PurchaseOrderLoadAction.GetFromMultiSelect:
					// Accepts a sequence of ids in ReferenceObject. Otherwise ReferenceId is
					// wrapped in a one-element list; for example, ReferenceId 42 becomes {42}.
					var requestedEventIds = resetParameters.ReferenceObject as IEnumerable<int> ?? new List<int> {resetParameters.ReferenceId};
					container.PurchaseOrder = PurchaseOrderService.GetPurchaseOrder(requestedEventIds);

					// A combined order that has no Layout property gets the Item layout.
					// GetCurrentLayout reads this property before it looks at line types.
					if (container.PurchaseOrder != null && !container.PurchaseOrder.Properties.ContainsKey("Layout"))
					{
						container.PurchaseOrder.Properties.Add("Layout", new PropertyObject((int)LayoutType.Item));
					}

					break;
				case PurchaseOrderLoadAction.NewFromItem:
					// Builds the order from the build-or-buy summaries; see GetNewPurchaseOrder
					// for how lines and quantities are derived.
					container.PurchaseOrder = GetNewPurchaseOrder(resetParameters.ItemSummary);
					break;
				case PurchaseOrderLoadAction.GetById:
					container.PurchaseOrder = PurchaseOrderService.GetItemById(resetParameters.ReferenceId);
					break;
				case PurchaseOrderLoadAction.GetNew:
					container.PurchaseOrder = PurchaseOrderService.GetNewItem();
					break;
				default:
					// Only the seven actions above are supported. Any other value is rejected with
					// an application exception.
					throw new HuxleyApplicationException(ExceptionCodes.CannotFullFillRequestOfPurchaseOrder);
			}

			// With no order, the composite is returned without next ids, supplier details or bank
			// accounts.
			if (container.PurchaseOrder == null)
			{
				return composite;
			}

			if (!purchaseOrderNumberProvided)
			{
				// Next numbers come from the order service only when no custom template number was
				// applied above.
				container.NextEventId = PurchaseOrderService.GetNextEventId();
				container.NextMiscEventId = PurchaseOrderService.GetNextMiscEventId();
			}

			if (container.PurchaseOrder.CardId.HasValue)
			{
				GetSelectedSupplierForContainer(container, container.PurchaseOrder.CardId.Value);
			}

			// Both the banking and the electronic-payment default settings must exist. If either
			// is missing, loading fails with SystemPreferenceNotInitialised, even though the order
			// itself loaded.
			var defaultAccounts = DefaultAccountSettingsService.GetDefaultAccounts().ToList();
			IDefaultAccountSetting defaultPayingAccount = defaultAccounts.FirstOrDefault(a => a.SettingType == DefaultAccountSettingType.BankingAccount);

			// Guard to validate suitable account to pay for purchase order container
			if (defaultPayingAccount == null)
			{
				throw new HuxleyDataException(
					ExceptionCodes.SystemPreferenceNotInitialised,
					"Default Banking Account missing");
			}

			if (defaultPayingAccount.AccountId != null)
			{
				// Banking and electronic-payment detail accounts are both searched. First throws
				// if the default banking account is not among them, so the assignment also
				// confirms that the account is present in those lookups.
				IList<IAccountLookup> bankAccounts = PresentationLookupService.GetDetailAccountLookupsBySubAccountTypes(new List<SubAccountType> {SubAccountType.Banking, SubAccountType.ElectronicPaymentBanking});
				container.BankAccountId = bankAccounts.First(x => x.Id == defaultPayingAccount.AccountId).Id;
			}

			// Guard to validate the electronic payment account for purchase order container
			IDefaultAccountSetting defaultElectronicAccount = defaultAccounts.FirstOrDefault(accountSetting => accountSetting.SettingType == DefaultAccountSettingType.ElectronicPaymentAccount);

			if (defaultElectronicAccount == null)
			{
				throw new HuxleyDataException(
					ExceptionCodes.SystemPreferenceNotInitialised,
					"Default Electroninc Banking Account missing");
			}

			// ElectronicPaymentAccountId is set only for a non-null, non-zero account id. A null
			// or 0 leaves the container's existing value in place.
			if (defaultElectronicAccount.AccountId != null)
			{
				if (defaultElectronicAccount.AccountId.Value != 0)
				{
					container.ElectronicPaymentAccountId = defaultElectronicAccount.AccountId.Value;
				}
			}

			return composite;
		}

		/// <summary>
		/// Gets a composite object sets up with purchase order and purchase order template details.
		/// </summary>
		/// <param name="objectSetVersions">The object set versions required to load the container.</param>
		/// <param name="id">The purchase order id or action id of template action.</param>
		/// <param name="isTemplate">true, if it's purchase order from template(template action Id), false if purchase order id.</param>
		/// <param name="actionId">the action id for define template action Id.</param>
		/// <returns>Returns the composite object with the new value.</returns>
		internal ICompositeObject<IPurchaseOrderContainer> GetCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id, bool isTemplate, int actionId)
		{
			if (objectSetVersions != null)
			{
				// Unlike the new-container path, only the receive-item event set is filtered out
				// here, so receive-item line versions still reach the base loader.
				objectSetVersions = objectSetVersions.Where(s => s.SetType != SetType.ReceiveItemEvent);
			}

			ICompositeObject<IPurchaseOrderContainer> composite = GetCompositeObjectNewContainer(objectSetVersions);

			if (composite == null)
			{
				return null;
			}

			IPurchaseOrderContainer container = composite.ObjectContainer;

			if (container == null)
			{
				return null;
			}

			// In template mode the id argument is ignored and actionId is used instead. It is
			// stored as container.ActionId, which PerformProcessing later uses in edit-template
			// mode to find the template to update.
			if (isTemplate)
			{
				ICreateFromTemplateAction createFromTemplateAction;
				IPurchaseOrderTemplate order;
				container.PurchaseOrder = GetPurchaseOrderFromTemplateByActionId(actionId, out createFromTemplateAction, out order);
				container.ActionId = actionId;
			}
			else
			{
				container.PurchaseOrder = PurchaseOrderService.GetItemById(id);

				// Receive-item details and reversal flags are loaded only for orders whose layout
				// resolves to Item.
				if (container.PurchaseOrder != null && GetCurrentLayout(container.PurchaseOrder) == LayoutType.Item)
				{
					container.ReceiveItemEvent = ReceiveItemEventService.GetItemByOrderId(id);
					container.IsReceiveItemHasReversal = ReceiveItemEventService.IsReceiveItemHasReversalByOrderId(id);
					container.IsReceiveItemReversal = ReceiveItemEventService.IsReceiveItemReversalByOrderId(id);
				}
			}

			if (container.PurchaseOrder == null)
			{
				return composite;
			}

			if (container.PurchaseOrder.CardId.HasValue)
			{
				GetSelectedSupplierForContainer(container, container.PurchaseOrder.CardId.Value);
			}

			return composite;
		}

		/// <summary>
		/// Get selected supplier and display in container for form to display and use
		/// </summary>
		/// <param name="container"> The purchase order container</param>
		/// <param name="supplierId">The supplier Id</param>
		private void GetSelectedSupplierForContainer(IPurchaseOrderContainer container, int supplierId)
		{
			// The card is cast to ISupplier. A card that is not a supplier gives null, and then no
			// summaries or currency are loaded.
			container.SelectedSupplier = CardService.GetItemById(supplierId) as ISupplier;

			if (container.SelectedSupplier != null)
			{
				// Fetches order and quote summaries for this supplier, with both optional filters
				// passed as null.
				container.OrderAndQuoteSummaries = PresentationPurchasesService.GetPurchaseOrderAndQuoteSummary(supplierId, null, null);

				// A supplier with no assigned currency gets id 0, and only positive ids trigger a
				// currency lookup. For example, null gives 0, so no lookup is made.
				int cardCurrencyId = container.SelectedSupplier.AssignedCurrencyId.HasValue ? container.SelectedSupplier.AssignedCurrencyId.Value : 0;

				if (cardCurrencyId > 0)
				{
					container.SupplierAssingedCurrency = CurrencyService.GetItemById(cardCurrencyId);
				}
			}
		}

		/// <summary>
		/// Get the current layout of the purchase order
		/// </summary>
		/// <param name="purchaseOrder">The working purchase order</param>
		/// <returns>Layout of the working purchase order</returns>
		private LayoutType GetCurrentLayout(IPurchaseOrder purchaseOrder)
		{
			// An explicit Layout property wins. Otherwise the first non-freight line decides: for
			// lines [freight, item, misc] the result is Item. No lines, only freight lines, or an
			// unrecognised line type all give None.
			PropertyObject layoutPropertyObj;
			if (purchaseOrder.Properties.TryGetValue("Layout", out layoutPropertyObj))
			{
				// The stored property value is converted to an int and cast directly to
				// LayoutType.
				return (LayoutType)layoutPropertyObj.ToIntOrDefault();
			}

			IPurchaseOrderLineBase filteredLine = purchaseOrder.Lines.FirstOrDefault(l => !(l is IPurchaseOrderFreightLine));
			
			if (filteredLine == null)
			{
				return LayoutType.None;
			}

			if (filteredLine is IPurchaseOrderItemLine)
			{
				return LayoutType.Item;
			}
			
			if (filteredLine is IPurchaseOrderMiscellaneousLine)
			{
				return LayoutType.Miscellaneous;
			}
			
			if (filteredLine is IPurchaseOrderProfessionalLine)
			{
				return LayoutType.Professional;
			}
			
			return LayoutType.None;
		}

		/// <summary>
		/// Gets a composite object sets up with a purchase order from template and saved form values.
		/// </summary>
		/// <param name="actionId">The id of the action which triggered creation of this order.</param>
		/// <param name="action">The create from template action that created this order. <value>null</value> if no action was found.</param>
		/// <param name="purchaseOrderTemplate">the coorsponding purchase order template for the purcahse order.</param>
		/// <returns>Returns the purchaee order object.</returns>
		private IPurchaseOrder GetPurchaseOrderFromTemplateByActionId(int actionId, out ICreateFromTemplateAction action, out IPurchaseOrderTemplate purchaseOrderTemplate)
		{
			// Fresh action and template services are created on each call. Both out values are
			// assigned before returning. If the template is not found, the action is still
			// returned and the order result is null.
			var createFromTemplateActionService = CreateService<ICreateFromTemplateActionService>();
			action = createFromTemplateActionService.GetItemById(actionId);

			var templateService = CreateService<IPurchaseOrderTemplateService>();
			purchaseOrderTemplate = templateService.GetItemById(action.TemplateId);
			if (purchaseOrderTemplate == null)
			{
				return null;
			}
			// The returned order is a new event built from the template, not the template itself.
			return templateService.CreateEventFromTemplate(purchaseOrderTemplate);
		}

		/// <summary>
		/// Take a list of build or buy summaries and return a new purchase order populated with the item lines
		/// </summary>
		/// <param name="itemList">Items to use to create purchase order lines</param>
		/// <returns>New Purchase Order with lines populated</returns>
		private IPurchaseOrder GetNewPurchaseOrder(IEnumerable<IBuildOrBuySummary> itemList)
		{
			// itemList must not be null, because Any and foreach enumerate it directly.
			var newPurchaseOrder = PurchaseOrderService.GetNewItem();

			// The tax-inclusive-on-screen flag is added only when there is at least one summary
			// and the new order does not already carry the key.
			if (itemList.Any() && !newPurchaseOrder.Properties.ContainsKey(EventPropertyKeys.IsTaxInclusiveOnScreen))
			{
				newPurchaseOrder.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(true));
			}

			ISAPICompanyPreferences purchaseSetting = (ISAPICompanyPreferences)CompanyPreferencesService.GetPreferences();

			// Summaries whose item cannot be found are skipped. The supplier of the first item
			// found becomes the order's card, and later items from a different supplier are left
			// out. For example, A(5), B(7), C(5) gives card 5 with lines for A and C. An item with
			// a null supplier matches a null card and is added.
			foreach (var item in itemList)
			{
				IItem summaryItem = ItemService.GetItemById(item.ItemId);

				if (summaryItem == null)
				{
					continue;
				}

				if (newPurchaseOrder.CardId == null)
				{
					newPurchaseOrder.CardId = summaryItem.PurchasedItem.SupplierId;
				}

				if (newPurchaseOrder.CardId == summaryItem.PurchasedItem.SupplierId)
				{

					IPurchaseOrderItemLine line = PurchaseOrderService.GetNewItemLine();
					line.AccountId = summaryItem.AssetAccountId;
					line.LocationId = item.LocationId;
					line.Description = summaryItem.ItemName;
					line.ItemId = summaryItem.Id;
					// With reorder quantity R and requested quantity Q: if Q < R the result is R;
					// if R is non-zero, Q is rounded up to a multiple of R; if R is 0 or absent,
					// the result is Q. For example, R=12 gives 12 for Q=5, 36 for Q=30 (ceiling
					// 2.5 is 3) and 24 for Q=24.
					line.UnitCount = summaryItem.PurchasedItem.DefaultReorderQuantity != null ?
						item.Quantity < (decimal)summaryItem.PurchasedItem.DefaultReorderQuantity.Value ?
							(decimal)summaryItem.PurchasedItem.DefaultReorderQuantity.Value :
								(decimal)summaryItem.PurchasedItem.DefaultReorderQuantity.Value != decimal.Zero ?
									decimal.Ceiling(item.Quantity / (decimal)summaryItem.PurchasedItem.DefaultReorderQuantity.Value) * (decimal)summaryItem.PurchasedItem.DefaultReorderQuantity.Value :
								item.Quantity :
							item.Quantity;

					// The company preference chooses standard cost or last purchase price. The
					// total is rounded to 2 places with midpoint away from zero; for example, 36 ×
					// 1.2345 = 44.442 becomes 44.44.
					decimal unitPrice = purchaseSetting.UseInventoryPrice ? summaryItem.PurchasedItem.StandardCost : summaryItem.PurchasedItem.LastPurchasedPrice;
					line.Amount.Value = decimal.Round(line.UnitCount * unitPrice, 2, MidpointRounding.AwayFromZero);

					newPurchaseOrder.Lines.Add(line);
					// The line's index is looked up after it is added, because SetTax addresses
					// the line by its position in the order and returns the order that replaces
					// newPurchaseOrder.
					int lineIndex = newPurchaseOrder.Lines.IndexOf(line);

					if (summaryItem.PurchasedItem.BuyTaxCodeId != null)
					{
						newPurchaseOrder = PurchaseOrderService.SetTax(newPurchaseOrder, lineIndex, TaxCodeService.GetItemById(summaryItem.PurchasedItem.BuyTaxCodeId.Value), line.Amount.Value);
					}

					// Tax counts as zero when no tax code was applied. Unit prices are then worked
					// back from the total: amount 44.44, tax 4.44 and count 36 give about 1.3578
					// inclusive and 1.2344 exclusive. A zero count skips this to avoid dividing by
					// zero.
					decimal taxAmount = line.TaxTransaction == null ? decimal.Zero : line.TaxTransaction.EffectiveTaxAmount.Value;
					if (line.UnitCount != decimal.Zero)
					{
						line.UnitAmountInclusive = (line.Amount.Value + taxAmount) / line.UnitCount;

						line.UnitAmount.Value = line.Amount.Value / line.UnitCount;
					}
				}
			}
			return newPurchaseOrder;
		}

		/// <summary>
		/// Rejects a container without a purchase order before any processing takes place.
		/// </summary>
		protected override void PreValidateContainer(IPurchaseOrderContainer container)
		{
			if (container.PurchaseOrder == null)
			{
				throw new ArgumentException("You must provide an Purchase Order entity to process", "container");
			}
		}

		/// <summary>
		/// Saves the Purchase Order using the container service
		/// </summary>
		/// <param name="container">The Purchase Order to save</param>
		/// <param name="session">The data session to use for the purchase container service process container</param>
		/// <param name="context">The validation context to use to validate the container</param>
		/// <param name="results">Validation results for any validation issues raised.</param>
		/// <param name="savedId">The Id of the Saved Purchase Order</param>
		/// <param name="savedCardId">The card id on the saved Purchase Order's </param>
		/// <param name="savedEventId">The event id on the saved Purchase Order</param>
		/// <param name="savedPurchaseUid">The savedPurchaseUid of the saved Purchase Order</param>
		/// <param name="ignoreWarnings">If validation warnings should be ignored</param>
		internal bool ProcessContainer(IPurchaseOrderContainer container, IDataContext session, IValidationContext context, bool ignoreWarnings, out IEnumerable<IValidationResult> results, out int savedId, out int savedCardId, out string savedEventId, out Guid savedPurchaseUid)
		{
			// The inherited overload runs the save. The identifiers copied here are those stored
			// in the _saved fields by PerformProcessing. A failed save returns zero ids, an empty
			// event id and an empty Guid.
			if (ProcessContainer(container, ignoreWarnings, out results, session, context))
			{
				savedId = _savedId;
				savedCardId = _savedCardId;
				savedEventId = _savedEventId;
				savedPurchaseUid = _savedPurchaseUid;

				return true;
			}

			savedId = 0;
			savedCardId = 0;
			savedEventId = "";
			savedPurchaseUid = Guid.Empty;

			return false;
		}

		/// <summary>
		/// Two paths exist: updating a template in edit-template mode, or saving the order. In
		/// both, any validation error returns before anything is written. Listed warning codes also
		/// stop the save unless ignoreWarnings is set; other warnings never block it.
		/// </summary>
		protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IPurchaseOrderContainer container, bool ignoreWarnings)
		{
			IEnumerable<IValidationResult> results;
			IPurchaseOrder order = container.PurchaseOrder;

			if (container.IsInEditTemplateMode)
			{
				// ActionId leads to a template id and then to the template. The edited order is
				// copied onto that template, and it is the template, not the order, that is
				// validated and saved.
				int templateId = GetCreateFromTemplateActionService().GetTemplateIdById(container.ActionId);
				IPurchaseOrderTemplate template = TemplateService.GetItemById(templateId);
				TemplateService.CopyEventToTemplate(order, template);

				results = ValidateObject(template, session).ToList();
				if (results.Any(v => v.Severity == Severity.Error))
				{
					return results;
				}

				if (!ignoreWarnings)
				{
					// For templates the blocking warnings are a duplicate event id, an on-cheque
					// restriction conflict and a credit card debt limit overrun.
					if (results.Any(v => v.Severity == Severity.Warning
										 && (v.Code == ValidationCodes.DuplicateEventId
											 || v.Code == ValidationCodes.OnChequeRestrictionConflict
											 || v.Code == ValidationCodes.CreditCardDebtWillExceedLimit)))
					{
						return results;
					}
				}

				IPurchaseOrderTemplate savedTemplate = TemplateService.UpdateItem(template);
				// Only the saved template's id and card id are recorded, with a missing card
				// giving 0.
				session.SubmitChanges();
				_savedId = savedTemplate.Id;
				_savedCardId = savedTemplate.CardId.GetValueOrDefault();
			}
			else
			{
				results = ValidateObject(order, session).ToList();
				if (results.Any(v => v.Severity == Severity.Error))
				{
					return results;
				}

				if (!ignoreWarnings)
				{
					// For orders the blocking warnings are an expected delivery date in the past
					// and a duplicate event id.
					if (results.Any(v => v.Severity == Severity.Warning
										 && (v.Code == ValidationCodes.ExpectedDateOfDeliveryInThePast
											 || v.Code == ValidationCodes.DuplicateEventId)))
					{
						return results;
					}
				}

				IPurchaseOrder savedOrder;

				// Handle an existing purchase order
				if (!order.IsNew)
				{
					// For an existing order with a linked receive-item event, that event is
					// reversed and recreated and its lines are unlinked. The order lines are then
					// recalculated from the container's PurchaseOrderUnitCount. All of this
					// happens before UpdateItem, so the update stores the recalculated lines.
					int receiveItemId = ReceiveItemEventService.GetReceiveItemIdByOrderId(order.Id);

					// The branch runs when IsNew reports the returned receive-item id as not new.
					if (receiveItemId.IsNew() == false)
					{
						PurchaseOrderService.ReverseAndCreateNewReceiveItemEvent(order);

						ReceiveItemEventService.UnlinkReceiveItemEventLineToPurchaseOrderItemLine(receiveItemId);

						SetupPurchaseOrder(order, container.PurchaseOrderItemLines, true);
					}

					savedOrder = PurchaseOrderService.UpdateItem(order);

					if (results.Any(v => v.Severity == Severity.Error))
					{
						return results;
					}

					// Changes are submitted before the receive event is looked up again by the
					// saved order's id.
					session.SubmitChanges();

					IReceiveItemEvent receiveEvent = ReceiveItemEventService.GetItemByOrderId(savedOrder.Id);

					if (receiveEvent != null)
					{
						// If a receive event is linked after saving, the order is marked as
						// involving receive items. Its lines are recalculated from the container's
						// Quantity values, and the order is updated a second time. The final
						// SubmitChanges below commits this.
						savedOrder.NotInvolveReceiveItem = false;

						SetupPurchaseOrder(savedOrder, container.PurchaseOrderItemLines, false);

						// get the inventory lines only
						if (container.PurchaseOrderItemLines.Count(i => !i.IsInventory) !=
							container.PurchaseOrderItemLines.Count())
						{
							// The count check is true when at least one container line is
							// inventory. For example, 3 lines with 1 inventory line give 2
							// non-inventory against 3 in total, so the receive item is rebuilt; if
							// every line is non-inventory it is left as is.
							UpdateReceiveItem(session, receiveEvent, container.PurchaseOrderItemLines, savedOrder);
						}

						savedOrder = PurchaseOrderService.UpdateItem(savedOrder);
					}
				}
				else
				{
					// Handle a new purchase order

					var orders = new List<IPurchaseOrder> { order };
					// A new order is inserted as a one-element list. If the insert yields nothing,
					// results are returned without a SubmitChanges.
					savedOrder = PurchaseOrderService.InsertItems(orders).FirstOrDefault();

					if (results.Any(v => v.Severity == Severity.Error))
					{
						return results;
					}
					if (savedOrder == null)
					{
						return results;
					}

					// A payment is recorded only for a non-zero PaidToday; CreatePayBillEvent also
					// returns null for zero.
					if (container.PaidToday != decimal.Zero)
					{
						var defaultAccounts = CreateService<IDefaultAccountSettingsService>().GetDefaultAccounts().ToList();

						// container.SelectedSupplier must be set whenever PaidToday is non-zero,
						// because CreatePaybillMemo reads its buying details and names.
						var memo = CreatePaybillMemo(container.SelectedSupplier, savedOrder);
						var card = order.CardId == null
							? null
							: CardService.GetItemById(order.CardId.Value);

						var payBillEvent = CreatePayBillEvent(container, savedOrder, card, container.PaidToday, container.PaidTodayForeign, memo, false, defaultAccounts);

						if (payBillEvent != null)
						{
							// Only in the Australia region, when paying from the default
							// electronic-payment account for an order with a card, is Text01
							// filled with statement text from GenerateStatementTextAU.
							if (container.ComplianceRegion == ComplianceRegion.Australia)
							{
								var electronicDefaultAccount = defaultAccounts.First(a => a.SettingType == DefaultAccountSettingType.ElectronicPaymentAccount);
								if (electronicDefaultAccount != null &&
									payBillEvent.AccountId == electronicDefaultAccount.AccountId &&
									order.CardId != null)
								{
									payBillEvent.Text01 = GenerateStatementTextAU(card, payBillEvent.AccountId ?? 0, container.SpendMoney_AutoStatementText);
								}
							}

							// The pay-bill event is inserted into the same session, so the
							// SubmitChanges call that follows sends it together with the new
							// order.
							PayBillEventService.InsertItem(session, payBillEvent, true);
						}
					}
				}

				session.SubmitChanges();
				// These values are what ProcessContainer returns through its out parameters after
				// a successful order save.
				_savedId = savedOrder.Id;
				_savedCardId = savedOrder.CardId.GetValueOrDefault();
				_savedEventId = savedOrder.EventId;
				_savedPurchaseUid = savedOrder.UID.GetValueOrDefault();
			}

			return results;
		}

		/// <summary>
		/// Wire up the purchase order
		/// </summary>
		/// <param name="purchaseOrder">The purchase order</param>
		/// <param name="purchaseOrderItemLines">All the purchase order item line</param>
		/// <param name="isWithoutReceiveItem">Is recording without receive item</param>
		private void SetupPurchaseOrder(IPurchaseOrder purchaseOrder, List<PurchaseOrderItemLineContainer> purchaseOrderItemLines, bool isWithoutReceiveItem)
		{
			// Each item line is matched to a container line by LineNumber, and unmatched lines are
			// left untouched. When isWithoutReceiveItem is true, amounts use
			// PurchaseOrderUnitCount as the quantity; otherwise they use the container's Quantity.
			if (purchaseOrder.Lines.Count > 0)
			{
				foreach (var line in purchaseOrder.Lines.OfType<IPurchaseOrderItemLine>().ToList())	
				{
					var itemLine = purchaseOrderItemLines.FirstOrDefault(l => l.LineNumber == line.LineNumber);

					if (itemLine != null)
					{
						// SetUnitCount writes the new count back into the container line. The
						// saved value is restored right after, so the container's
						// PurchaseOrderUnitCount is unchanged when this loop finishes.
						var existingQty = itemLine.PurchaseOrderUnitCount;		// backup the old unit count

						var newQty = itemLine.PurchaseOrderUnitCount;
						var orgQty = isWithoutReceiveItem ? newQty : itemLine.Quantity;

						var isForeignPurchase = purchaseOrder.IsForeignPurchase;
						var newItemLineQty = isWithoutReceiveItem ? newQty : itemLine.PurchaseOrderUnitCount;
						SetUnitCount(line, newItemLineQty, itemLine, purchaseOrder.CurrencyExchangeRate, isForeignPurchase);
						itemLine.PurchaseOrderUnitCount = existingQty;		// set back to the old unit count

						decimal lineAmount;
						decimal? lineAmountForeign = null;
						if (isForeignPurchase)
						{
							// The foreign amount is quantity × foreign unit price × (1 −
							// discount/100), and the local amount is that value divided by the
							// rate, with 1 used when the rate is missing. For example, 10 × 5.00 ×
							// 0.8 gives 40 foreign, and at rate 0.8 gives 50 local.
							decimal excAmountToUse = orgQty;

							var extl = excAmountToUse * itemLine.UnitAmountForeign;

							var discount = (1 - line.PercentDiscount / 100);
							decimal? extdisc = extl * discount;

							lineAmountForeign = extdisc;

							lineAmount = (extdisc ?? decimal.Zero) / (purchaseOrder.CurrencyExchangeRate ?? 1);
						}
						else
						{
							lineAmount = orgQty * itemLine.UnitAmount * (1 - line.PercentDiscount / 100);
						}

						// For foreign purchases SetAmount rounds the foreign amount and recomputes
						// the local amount from it, so the unrounded local value passed here is
						// not what gets stored.
						SetAmount(line, lineAmount, itemLine, lineAmountForeign, purchaseOrder.CurrencyExchangeRate, isForeignPurchase);

						// Unit prices are worked back from the rounded amount as amount / qty / (1
						// − discount/100); for example, 40 / 10 / 0.8 = 5. A zero quantity or a
						// 100% discount would divide by zero, so those cases take the branch
						// below.
						if (orgQty != decimal.Zero && line.PercentDiscount != 100)
						{
							if (isForeignPurchase)
							{
								{
									line.UnitAmountForeign = RoundingUtility.RoundUnitAmount(line.AmountForeign.Value / orgQty / (1 - line.PercentDiscount / 100));
									line.UnitAmount.Value = RoundingUtility.RoundUnitAmount((line.UnitAmountForeign ?? decimal.Zero) / (purchaseOrder.CurrencyExchangeRate ?? 1));
								}
							}
							else
							{
								line.UnitAmount.Value = RoundingUtility.RoundUnitAmount(line.Amount.Value / orgQty / (1 - line.PercentDiscount / 100));
							}
						}
						else if (orgQty == decimal.Zero || line.PercentDiscount == 100)
						{
							// Without a usable quantity, a tax-exclusive line takes the
							// container's unit price directly. A tax-inclusive line subtracts the
							// tax computed on that price; for example, 11.00 with 1.00 tax gives
							// 10.00.
							if (itemLine.IsTaxExclusive)
							{
								if (isForeignPurchase)
								{
									line.UnitAmountForeign = itemLine.UnitAmountForeign;
									line.UnitAmount.Value = RoundingUtility.RoundUnitAmount((line.UnitAmountForeign ?? decimal.Zero) / (purchaseOrder.CurrencyExchangeRate ?? 1));
								}
								else
								{
									line.UnitAmount.Value = itemLine.UnitAmount;
								}
							}
							else
							{
								var taxTransaction = TaxService.CreateTaxTransaction(itemLine.TaxCode, purchaseOrder.DateOccurred, itemLine.UnitAmount, itemLine.IsTaxExclusive, true);

								if (isForeignPurchase)
								{
									line.UnitAmountForeign = itemLine.UnitAmountForeign - taxTransaction.EffectiveTaxAmountForeign;
									line.UnitAmount.Value = RoundingUtility.RoundUnitAmount((line.UnitAmountForeign ?? decimal.Zero) / (purchaseOrder.CurrencyExchangeRate ?? 1));
								}
								else
								{
									line.UnitAmount.Value = itemLine.UnitAmount - taxTransaction.EffectiveTaxAmount.Value;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Set the purchase order unit count on line
		/// </summary>
		/// <param name="line">Purchase order item line</param>
		/// <param name="unitCount">unit count</param>
		/// <param name="itemLine">Purchase order item line container</param>
		/// <param name="currencyExchangeRate">Exchange rate (for Foreign purchase)</param>
		/// <param name="isForeignPurchase">Is Foreign purchase</param>
		private void SetUnitCount(IPurchaseOrderItemLine line, decimal unitCount, PurchaseOrderItemLineContainer itemLine, decimal? currencyExchangeRate = null, bool isForeignPurchase = false)
		{
			// Nothing happens when the count is unchanged. Otherwise the new count goes onto both
			// the order line and the container line. The amount is then computed from the
			// container's Quantity rather than from the new count, and in the foreign case the
			// local value is rounded to 2 places before SetAmount.
			if (line.UnitCount != unitCount)
			{
				line.UnitCount = unitCount;
				itemLine.PurchaseOrderUnitCount = unitCount;

				decimal lineAmount;
				decimal? lineAmountForeign = null;
				if (isForeignPurchase)
				{
					decimal excAmountToUse = itemLine.Quantity;

					var extl = excAmountToUse * itemLine.UnitAmountForeign;

					var discount = (1 - line.PercentDiscount / 100);
					decimal? extdisc = extl * discount;
					lineAmountForeign = extdisc;

					lineAmount = RoundingUtility.Round((lineAmountForeign ?? 0) / (currencyExchangeRate ?? 1), 2);
				}
				else
				{
					lineAmount = itemLine.Quantity * itemLine.UnitAmount * (1 - line.PercentDiscount / 100);
				}

				SetAmount(line, lineAmount, itemLine, lineAmountForeign, currencyExchangeRate, isForeignPurchase);
			}
		}

		/// <summary>
		/// Sets the amount for a purchase order
		/// </summary>
		/// <param name="line">The purchase order item time</param>
		/// <param name="amount">amount with tax</param>
		/// <param name="itemLine">This is used to recalculate taxes if the tax amount has been changed on screen</param>
		/// <param name="amountForeign">the amount in foreign currency</param>
		/// <param name="currencyExchangeRate">currency exchange rate of the foreign currency</param>
		/// <param name="isForeignPurchase"> Is a Foreign Purchase </param>
		private void SetAmount(IPurchaseOrderItemLine line, decimal amount, PurchaseOrderItemLineContainer itemLine, decimal? amountForeign = null, decimal? currencyExchangeRate = null, bool isForeignPurchase = false)
		{
			// Amounts are changed only when the container line is tax-exclusive or the order line
			// has no tax transaction; tax-inclusive lines with tax keep their stored amounts. In
			// the foreign branch the amount argument is ignored and the local value comes from
			// amountForeign / rate; for example, 40 at rate 0.8 gives 50.00.
			if (itemLine.IsTaxExclusive || line.TaxTransaction == null)
			{
				if (isForeignPurchase)
				{
					line.AmountForeign = RoundingUtility.Round(amountForeign.Value, 2);
					line.Amount.Value = RoundingUtility.Round(amountForeign.GetValueOrDefault() / currencyExchangeRate.GetValueOrDefault(1), 2);
				}
				else
				{
					line.Amount.Value = RoundingUtility.Round(amount, 2);
				}
			}
		}

		/// <summary>
		/// Create a paybill memo for the purchase order
		/// </summary>
		/// <param name="supplier">The supplier</param>
		/// <param name="savedOrder">The purchase order</param>
		/// <returns>Paybill memo for the purchase order</returns>
		private string CreatePaybillMemo(ISupplier supplier, IPurchaseOrder savedOrder)
		{
			// A memo saved on the supplier's buying details wins. Otherwise an individual yields
			// "Name, Name2 for EventId", or "Name for EventId" when Name2 is empty, and a company
			// yields "CompanyName for EventId".
			if (!string.IsNullOrEmpty(supplier.BuyingDetails.Memo))
			{
				return supplier.BuyingDetails.Memo;
			}

			string payTo;
			if (supplier.IsIndividual)
			{
				payTo = string.IsNullOrEmpty(supplier.Name2) ? supplier.Name : (supplier.Name + ", " + supplier.Name2);
			}
			else
			{
				payTo = supplier.CompanyName;
			}
			return string.Format("{0} for {1}", payTo, savedOrder.EventId);
		}

		/// <summary>
		/// Update the receive item event
		/// </summary>
		/// <param name="session">The current data session</param>
		/// <param name="receiveEvent">The receive item event</param>
		/// <param name="purchaseOrderItemContainerLines">All the purchase order item container lines</param>
		/// <param name="savedOrder">The purchase order</param>
		private void UpdateReceiveItem(IDataSession session, IReceiveItemEvent receiveEvent, List<PurchaseOrderItemLineContainer> purchaseOrderItemContainerLines, IPurchaseOrder savedOrder)
		{
			// Header fields are copied from the saved order. The lines are then cleared and
			// rebuilt, with one receive line for each inventoried item line of the saved order.
			receiveEvent.SourcePurchaseOrderId = savedOrder.Id;
			receiveEvent.CardId = savedOrder.CardId;
			receiveEvent.CategoryId = savedOrder.CategoryId;
			receiveEvent.CurrencyExchangeRate = savedOrder.CurrencyExchangeRate;
			receiveEvent.DateOccurred = savedOrder.DateOccurred;
			receiveEvent.EventId = savedOrder.EventId;
			receiveEvent.ForeignCurrencyId = savedOrder.ForeignCurrencyId;
			receiveEvent.ForeignCurrencyCode = savedOrder.ForeignCurrencyCode;
			receiveEvent.Memo = savedOrder.Memo;

			receiveEvent.Lines.Clear();

			var purchaseOrderInventoryItemContainerLines = purchaseOrderItemContainerLines.Where(l => l.IsInventory).ToList();

			// Whether a line is inventoried is checked with the item service for each line's item
			// id, using 0 when the line has none.
			var savedOrderInventoryItemLines = savedOrder.Lines.OfType<IPurchaseOrderItemLine>().Where(l => ItemService.IsItemExistIsInventoriedItem(l.ItemId.GetValueOrDefault())).ToList();

			foreach (var savedItemLine in savedOrderInventoryItemLines)
			{
				var poitemLine = purchaseOrderInventoryItemContainerLines.FirstOrDefault(l => l.LineNumber == savedItemLine.LineNumber);

				// index is the matching container line's position among the inventory container
				// lines. If there is no match, it is the saved line's position among the saved
				// inventory lines. It is read only when the unit count is zero, to fall back to
				// the container's unit price.
				var index = poitemLine != null
					? purchaseOrderInventoryItemContainerLines.IndexOf(poitemLine)
					: savedOrderInventoryItemLines.IndexOf(savedItemLine);

				var line = ReceiveItemEventService.GetNewLine();

				line.Description = savedItemLine.Description;
				line.ItemId = savedItemLine.ItemId;
				line.LocationId = savedItemLine.LocationId;
				line.AccountId = savedItemLine.AccountId;
				line.JobId = savedItemLine.JobId;
				line.PurchaseOrderItemLineId = savedItemLine.Id;
				receiveEvent.Lines.Add(line);

				// The received quantity is the container line's Quantity, or zero when no
				// container line matches.
				line.UnitCount = poitemLine != null ? poitemLine.Quantity : decimal.Zero;

				// Foreign receipts price from the saved line's foreign unit price and discount,
				// and the local amount is foreign / rate. For example, count 4 at 2.50 with no
				// discount gives 10.00 foreign, and at rate 0.5 gives 20.00 local, a foreign unit
				// price of 2.50 and a local unit price of 5.00.
				if (receiveEvent.ForeignCurrencyId.HasValue)
				{
					line.AmountForeign =
						RoundingUtility.RoundLocalCurrency(line.UnitCount * (savedItemLine.UnitAmountForeign ?? 0) * (1 - savedItemLine.PercentDiscount / 100));
					line.Amount.Value =
						RoundingUtility.RoundLocalCurrency((line.AmountForeign ?? 0) / (receiveEvent.CurrencyExchangeRate ?? 1));

					line.UnitAmountForeign =
						RoundingUtility.RoundUnitAmount(line.UnitCount != decimal.Zero ? (line.AmountForeign ?? 0) / line.UnitCount : (purchaseOrderInventoryItemContainerLines[index].UnitAmountForeign ?? 0));
					line.UnitAmount.Value =
						RoundingUtility.RoundUnitAmount((line.UnitAmountForeign ?? 0) / (receiveEvent.CurrencyExchangeRate ?? 1));
				}
				else
				{
					// Local amount is count × unit price × (1 − discount/100); for example, 4 ×
					// 3.00 × 0.9 = 10.80 with a unit price of 2.70. A zero count takes the unit
					// price from the container line instead of dividing.
					line.Amount.Value = RoundingUtility.RoundLocalCurrency(line.UnitCount * savedItemLine.UnitAmount.Value * (1 - savedItemLine.PercentDiscount / 100));
					line.UnitAmount.Value = RoundingUtility.RoundUnitAmount(line.UnitCount != decimal.Zero ? line.Amount.Value / line.UnitCount : purchaseOrderInventoryItemContainerLines[index].UnitAmount);
				}
			}

			// The rebuilt receive event is handed to the service here, and the caller's final
			// SubmitChanges commits it.
			ReceiveItemEventService.UpdateItem(receiveEvent);
		}

		/// <summary>
		/// Returns statment text
		/// </summary>
		/// <param name="card">Card</param>
		/// <param name="payBillAccountId">Pay Bill Account</param>
		/// <param name="autoStatementText">Auto Statement Text</param>
		/// <returns>Statment text</returns>
		private string GenerateStatementTextAU(ICard card, int payBillAccountId, string autoStatementText)
		{
			// Suppliers use the first bank detail of their payment details, and employees use the
			// banking detail of PayAllocations[1]. Any exception while reading either one is
			// caught and leaves the text empty.
			var statement = "";
			if (card != null)
			{
				if (card.Type == CardType.Supplier)
				{
					try
					{
						statement = ((ISupplier)card).PaymentDetails.BankDetails.Detail1;
					}
					catch
					{
					}
				}

				if (card.Type == CardType.Employee)
				{
					try
					{
						statement = ((IEmployee)card).PayAllocations[1].BankingDetails.Detail1;
					}
					catch
					{
					}
				}
			}
			// When no bank detail text was found, the text is the auto statement text, a space and
			// the account's next pay-bill event id in upper case; for example, "PAYMENT" and
			// "x100" give "PAYMENT X100".
			if (string.IsNullOrEmpty(statement))
			{
				var nextPayBillAccountId = PayBillEventService.GetNextEventId(payBillAccountId);
				return autoStatementText + " " + nextPayBillAccountId.ToUpper();
			}

			return statement;
		}

		/// <summary>
		/// Creates a pay bill event that generates a transaction in the sub ledger
		/// </summary>
		/// <param name="container">Who is paying and how much</param>
		/// <param name="savedOrder">The purchase order that the container is saving</param>
		/// <param name="card">The card to pay</param>
		/// <param name="amount">The amount to pay</param>
		/// <param name="amountForeign">the amount in foreign currency</param>
		/// <param name="memo">the memo used when 'pay in full' is clicked</param> 
		/// <param name="seteventid">seteventid to generate</param> 
		/// <param name="defaultAccounts"><see cref="IDefaultAccountSetting"/> from DefaultAccountSettignsService</param>
		/// <returns>The paybill event instance to save</returns>
		private IPayBillEvent CreatePayBillEvent(IPurchaseOrderContainer container, IPurchaseOrder savedOrder, ICard card, decimal amount, decimal? amountForeign, string memo, bool seteventid, IEnumerable<IDefaultAccountSetting> defaultAccounts)
		{
			// A zero amount produces no payment event, and the caller then skips the insert.
			if (amount == decimal.Zero)
			{
				return null;
			}

			var payBillEvent = PayBillEventService.GetNewItem();
			var orderLine = PayBillEventService.GetNewOrderLine();
			// An accounts-payable default setting must exist, or First throws. If its AccountId is
			// null, the order line's account is set to -1.
			IDefaultAccountSetting defaultAccountPayable = defaultAccounts.First(accountSetting => accountSetting.SettingType == DefaultAccountSettingType.AccountsPayablePrincipal);

			payBillEvent.EventId = null;
			payBillEvent.DateOccurred = container.PurchaseOrder.DateOccurred;
			// IsBankAccount chooses between the banking account and the electronic-payment account
			// that were set on the container during loading.
			payBillEvent.AccountId = container.IsBankAccount ? container.BankAccountId : container.ElectronicPaymentAccountId;

			// EventId stays null unless seteventid is true; the call in PerformProcessing passes
			// false.
			if (seteventid)
			{
				payBillEvent.EventId = PayBillEventService.GetNextEventId(payBillEvent.AccountId.Value);
			}

			if (card != null)
			{
				payBillEvent.CardId = card.Id;
				// The payee address is built from the card's address at index 1. A supplier card
				// also supplies the intended remittance method.
				payBillEvent.Address = GetCardFullAddressByIndex(card, 1);

				var supp = card as ISupplier;
				if (supp != null)
				{
					payBillEvent.DocumentActionIntended = supp.PaymentDetails.RemittanceMethod;
				}
			}
			
			payBillEvent.Memo = memo;

			// A single order line ties the payment to the saved order id, for the full amount and
			// foreign amount.
			orderLine.PurchaseOrderId = savedOrder.Id;
			orderLine.Amount.Value = amount;
			orderLine.AmountForeign = amountForeign;
			orderLine.AccountId = defaultAccountPayable.AccountId ?? -1;

			// Currency id, code and exchange rate come from the container's order, so the payment
			// uses the same currency as the purchase.
			payBillEvent.ForeignCurrencyId = container.PurchaseOrder.ForeignCurrencyId;
			payBillEvent.ForeignCurrencyCode = container.PurchaseOrder.ForeignCurrencyCode;
			payBillEvent.CurrencyExchangeRate = container.PurchaseOrder.CurrencyExchangeRate;

			payBillEvent.Lines.Add(orderLine);

			return payBillEvent;
		}

		/// <summary>
		/// Gets a one-line summary of a given address record for a contact/card for use on a form.
		/// </summary>
		/// <param name="card">The card record for which we want the full address.</param>
		/// <param name="addressIndex">The index of the address to get.</param>
		/// <returns>A one-line string containing the full address for the given address index.</returns>
		private string GetCardFullAddressByIndex(ICard card, int addressIndex)
		{
			// Individuals are named "Name2 Name", or just Name when Name2 is empty, which is the
			// reverse of the memo order. Companies use CompanyName.
			StringBuilder address = new StringBuilder();
			string name;
			if (card.IsIndividual)
			{
				if (string.IsNullOrEmpty(card.Name2))
				{
					name = card.Name;
				}
				else
				{
					name = card.Name2 + " " + card.Name;
				}
			}
			else
			{
				name = card.CompanyName;
			}
			address.Append(name);

			bool containsState = false;
			bool containsCity = false;

			// For example, street S, city C, state ST, postcode P and country K give "name", "S",
			// "C  ST  P" and "K" on separate lines, with a trailing line break. With no address at
			// the index, only the name is returned.
			if (card.Addresses.ContainsKey(addressIndex))
			{
				address.AppendLine("");
				IAddress addressObj = card.Addresses[addressIndex];
				if (!string.IsNullOrEmpty(addressObj.Street))
				{
					address.AppendLine(addressObj.Street);
				}

				if (!string.IsNullOrEmpty(addressObj.City))
				{
					address.Append(addressObj.City);
					containsCity = true;
				}

				if (!string.IsNullOrEmpty(addressObj.State))
				{
					if (containsCity)
					{
						address.Append("  " + addressObj.State);
					}
					else
					{
						address.Append(addressObj.State);
						containsState = true;
					}
				}

				if (!string.IsNullOrEmpty(addressObj.PostalCode))
				{
					// containsState is set only when there is no city, so the postcode gets its
					// two-space separator whenever either a city or a state was written.
					if (containsState | containsCity)
					{
						address.Append("  " + addressObj.PostalCode);
					}
					else
					{
						address.Append(addressObj.PostalCode);
					}
				}

				if (!string.IsNullOrEmpty(addressObj.Country))
				{
					address.AppendLine("");
					address.AppendLine(addressObj.Country);
				}
			}

			return address.ToString();
		}
		#endregion

		#region fields

		/// <summary>
		/// These fields are written by PerformProcessing and read by the outer ProcessContainer. As
		/// instance fields, they keep their values between saves made on the same service instance.
		/// </summary>
		int _savedId;
		int _savedCardId;
		string _savedEventId;
		Guid _savedPurchaseUid;

		#endregion
	}
}
