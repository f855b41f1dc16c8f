/*
 * Turns a receive-items container into saved records. It validates the container's purchase order,
 * reverses any earlier receive-item event for it and saves the order. It then builds or updates a
 * receive-item event for inventoried lines, re-prices the order lines from the received quantities
 * and saves again. For a new order it may insert a pay-bill event for the amount paid today, and
 * in split mode it moves unordered or over-received quantities into a second order with its own
 * receive-item event. Most save steps share one pattern: error results stop processing and are
 * returned, while warning-only failures are retried with the session's validation context set to
 * ignore warnings, then restored. The saved order's ids go into instance fields for the internal
 * ProcessContainer overload, and the remaining methods fill new or existing containers for display
 * with lookups, default accounts, supplier details and blank receive lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;
using VALNEVIK.Huxley.BusinessLayer.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.Context;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    using VALNEVIK.Huxley.ApplicationServices.Container.API;
    using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
    using VALNEVIK.Huxley.DataAccessLayer.Data;
    using VALNEVIK.Huxley.Services.API.EntityServices;
    using VALNEVIK.Huxley.Services.API.Validation;

    /// <summary>
    /// Overrides PreValidateContainer, PerformProcessing and SetupCompositeObject from
    /// ObjectContainerBusinessServiceBase and adds internal entry points that build containers for
    /// new or existing orders. The attributes register it as the IReceiveItemsContainerService
    /// endpoint for the Standard product in the default compliance region.
    /// </summary>
    [ServiceModel.EndpointContract(typeof(IReceiveItemsContainerService))]
    [RegisterProfiledType(typeof(IReceiveItemsContainerService), ProductCode.Standard, ComplianceRegion.Default)]
    public class ReceiveItemsContainerService : ObjectContainerBusinessServiceBase<ReceiveItemsContainer, IReceiveItemsContainer>, IReceiveItemsContainerService
    {
        public ReceiveItemsContainerService(ICompanyFile cf) : base(cf)
        {
        }

        # region Services
        /// <summary>
        /// Each service below is created through CreateService on first use of its property and
        /// then cached in its backing field for the life of this service instance.
        /// </summary>
        private ICurrencyService _currencyService;
        private ICurrencyService CurrencyService
        {
            get { return _currencyService ?? (_currencyService = CreateService<ICurrencyService>()); }
        }

        private ICashReceiptService _cashReceiptService;
        private ICashReceiptService CashReceiptService
        {
            get { return _cashReceiptService ?? (_cashReceiptService = CreateService<ICashReceiptService>()); }
        }

        private ISAPIReceiveItemEventService _receiveItemService;
        private ISAPIReceiveItemEventService ReceiveItemEventService
        {
            get { return _receiveItemService ?? (_receiveItemService = CreateService<ISAPIReceiveItemEventService>()); }
        }

        private ISAPIPurchaseOrderService _purchaseOrderService;
        private ISAPIPurchaseOrderService PurchaseOrderService
        {
            get { return _purchaseOrderService ?? (_purchaseOrderService = CreateService<ISAPIPurchaseOrderService>()); }
        }

        private ISAPITaxService _taxService;
        private ISAPITaxService TaxService
        {
            get { return _taxService ?? (_taxService = CreateService<ISAPITaxService>()); }
        }

        private ISAPIItemService _itemService;
        private ISAPIItemService ItemService
        {
            get { return _itemService ?? (_itemService = CreateService<ISAPIItemService>()); }
        }

        private IPresentationLocationService _presentationLocationService;
        private IPresentationLocationService PresentationLocationService
        {
            get { return _presentationLocationService ?? (_presentationLocationService = this.CreateService<IPresentationLocationService>()); }
        }

        private ISAPILocationService _locationService;
        private ISAPILocationService LocationService
        {
            get { return _locationService ?? (_locationService = CreateService<ISAPILocationService>()); }
        }

        private ISAPIPayBillEventService _payBillEventService;
        private ISAPIPayBillEventService PayBillEventService
        {
            get { return _payBillEventService ?? (_payBillEventService = CreateService<ISAPIPayBillEventService>()); }
        }

        private ISAPICardService _cardService;
        private ISAPICardService CardService
        {
            get { return _cardService ?? (_cardService = CreateService<ISAPICardService>()); }
        }

        private ISAPIPurchaseOrderTemplateService _templateService;
        private ISAPIPurchaseOrderTemplateService TemplateService
        {
            get { return _templateService ?? (_templateService = CreateService<ISAPIPurchaseOrderTemplateService>()); }
        }

        private IPresentationLookupService _lookupService;
        private IPresentationLookupService PresentationLookupService
        {
            get { return _lookupService ?? (_lookupService = this.CreateService<IPresentationLookupService>()); }
        }

        private IDefaultAccountSettingsService _defaultAccountSettingsService;
        private IDefaultAccountSettingsService DefaultAccountSettingsService
        {
            get { return _defaultAccountSettingsService ?? (_defaultAccountSettingsService = CreateService<IDefaultAccountSettingsService>()); }
        }

        private IPresentationPurchasesService _presentationPurchasesService;
        private IPresentationPurchasesService PresentationPurchasesService
        {
            get { return _presentationPurchasesService ?? (_presentationPurchasesService = this.CreateService<IPresentationPurchasesService>()); }
        }

        #endregion

        /// <summary>
        /// Written at the end of a PerformProcessing run that reaches its last step;
        /// ProcessContainer hands them out only when processing reports success.
        /// </summary>
        private int _savedId;
        private int _savedCardId;
        private string _savedEventId;

        /// <summary>
        /// Rejects a container without a purchase order before any processing, since every later
        /// step reads container.PurchaseOrder; the ArgumentException names the container parameter.
        /// </summary>
        protected override void PreValidateContainer(IReceiveItemsContainer container)
        {
            if (container.PurchaseOrder == null)
            {
                throw new ArgumentException("You must provide an Purchase Order entity to process", "container");
            }
        }

        /// <summary>
        /// Runs the base ProcessContainer with the given session and validation context. On success
        /// it returns the order id, card id (0 when the order has no card) and event id from the
        /// fields PerformProcessing writes. On failure the outputs are 0, 0 and an empty event id
        /// rather than the field values.
        /// </summary>
        internal bool ProcessContainer(IReceiveItemsContainer container, IDataContext session, IValidationContext context, bool ignoreWarnings, out IEnumerable<IValidationResult> results, out int savedId, out int savedCardId, out string savedEventId)
        {
            if (ProcessContainer(container, ignoreWarnings, out results, session, context))
            {
                savedId = _savedId;
                savedCardId = _savedCardId;
                savedEventId = _savedEventId;
                return true;
            }

            savedId = 0;
            savedCardId = 0;
            savedEventId = "";
            return false;
        }

        /// <summary>
        /// Saves the order and its receive-item data in several committed steps. The order of the
        /// steps matters because later steps reload or link to ids produced by earlier
        /// SubmitChanges calls. Returns the error or warning results when it stops early, and
        /// otherwise the validation results gathered at the start.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IReceiveItemsContainer container, bool ignoreWarnings)
        {
            IPurchaseOrder container_purchaseOrder = container.PurchaseOrder;
            IPurchaseOrder newPurchaseOrder = null;

            // The order is validated first against the container's session; any error stops
            // processing before anything is written.
            var validationResults = ValidateObject(container_purchaseOrder, session);

            if (validationResults.Any(v => v.Severity == Severity.Error))
            {
                return validationResults;
            }

            // Without ignoreWarnings, warnings alone are enough to return, so the caller gets them
            // back before any data is changed.
            if (!ignoreWarnings)
            {
                if (validationResults.Any(v => v.Severity == Severity.Warning))
                {
                    return validationResults;
                }
            }

            // An existing order that already has a receive-item event has that event reversed and
            // recreated by the purchase order service, and the event's lines are unlinked from the
            // order's item lines before the event is rebuilt below.
            if (!container_purchaseOrder.IsNew)
            {
                var receiveItemId = this.ReceiveItemEventService.GetReceiveItemIdByOrderId(container_purchaseOrder.Id);

                if (!(receiveItemId.IsNew()))
                {
                    this.PurchaseOrderService.ReverseAndCreateNewReceiveItemEvent(container_purchaseOrder);
                    this.ReceiveItemEventService.UnlinkReceiveItemEventLineToPurchaseOrderItemLine(receiveItemId);
                }
            }

            // The split order is built before SetupPurchaseOrder runs.
            // CreatePurchaseOrderByReceiveItem cuts over-received container lines back to the
            // ordered count and removes lines with no ordered count, so SetupPurchaseOrder then
            // prices the original order from those adjusted lines.
            if (container.SavePurchaseOrderReceiveItem == SavePurchaseOrderReceiveItem.True)
            {
                newPurchaseOrder = this.CreatePurchaseOrderByReceiveItem(container);
            }

            // First pass: with saveWithoutReceiveItem true, each matched order line is priced at
            // its ordered count, except in SavePurchaseOrderReceiveItem False mode, where
            // SetupPurchaseOrder picks the count per line.
            this.SetupPurchaseOrder(true, container);
            container_purchaseOrder.NotInvolveReceiveItem = false;

            // Obtained by its own CreateService call rather than through the cached
            // PurchaseOrderService property, and used for every save of the original order in this
            // method.
            var purchaseOrderService = this.CreateService<ISAPIPurchaseOrderService>();

            // Save Original Purchase Order
            IPurchaseOrder savedObject;

            // A new order is inserted with the flag argument true. If that yields only warnings,
            // the session's memoized validation context is set to ignore warnings, the insert is
            // repeated with the flag false, and the setting is restored to the caller's
            // ignoreWarnings. The cast requires the session to implement IUnitOfWork.
            if (container_purchaseOrder.Id.IsNew())
            {
                savedObject = purchaseOrderService.InsertItem(session, container_purchaseOrder, true, ref validationResults);

                if (validationResults.Any(v => v.Severity == Severity.Error))
                {
                    return validationResults;
                }

                if (validationResults.Any(v => v.Severity == Severity.Warning))
                {
                    var vc = ((IUnitOfWork)session).Memoizer.GetProperty<IValidationContext>();
                    vc.IgnoreWarnings = true;

                    savedObject = purchaseOrderService.InsertItem(session, container_purchaseOrder, false, ref validationResults);

                    vc.IgnoreWarnings = ignoreWarnings;
                }
            }
            else
            {
                // An update reports validation problems by throwing HuxleyValidationException.
                // Errors are returned, a warning-only exception leads to one retry with warnings
                // ignored, and an exception with neither is rethrown.
                try
                {
                    savedObject = purchaseOrderService.UpdateItem(container_purchaseOrder);
                }
                catch (HuxleyValidationException exception)
                {
                    if (exception.ValidationResults.Any(v => v.Severity == Severity.Error))
                    {
                        return exception.ValidationResults;
                    }

                    if (exception.ValidationResults.Any(v => v.Severity == Severity.Warning))
                    {
                        var vc = ((IUnitOfWork)session).Memoizer.GetProperty<IValidationContext>();
                        vc.IgnoreWarnings = true;

                        savedObject = purchaseOrderService.UpdateItem(container_purchaseOrder);

                        vc.IgnoreWarnings = ignoreWarnings;
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            // Commits the order so savedObject.Id exists for the receive-item event lookup and
            // links that follow.
            session.SubmitChanges();

            // Second pass: the received Quantity becomes the pricing count, again unless
            // SavePurchaseOrderReceiveItem False mode chooses per line.
            this.SetupPurchaseOrder(false, container);

            // First throws InvalidOperationException when there is no ReceiveItemDefaultLiability
            // default account, even when no receive event is needed.
            var accountSetting = this.GetDefaultAccounts();
            var totalLineCount = container.PurchaseOrderReceiveItems.Count();
            var liabilityAccountSetting = accountSetting.First(x => x.SettingType == DefaultAccountSettingType.ReceiveItemDefaultLiability);

            if (totalLineCount > 0)
            {
                // A receive event is written only when at least one container line is flagged
                // IsInventory. Example: 3 lines with 1 flagged gives 2 unflagged, 2 != 3, so the
                // event is built; with none flagged, 3 == 3 and the block is skipped.
                if (container.PurchaseOrderReceiveItems.Count(l => !l.IsInventory) != totalLineCount)
                {
                    // The event already loaded into the container is preferred; otherwise it is
                    // looked up by the saved order id. If none exists, a fresh event is linked to
                    // the order and posted to the default liability account. Both branches then
                    // rebuild the lines through UpdateReceiveItem.
                    var receiveEvent = container.ReceiveItemEvent ?? this.ReceiveItemEventService.GetItemByOrderId(session, savedObject.Id);

                    if (receiveEvent != null)
                    {
                        this.UpdateReceiveItem(session, receiveEvent, container, savedObject);
                    }
                    else
                    {
                        receiveEvent = this.ReceiveItemEventService.GetNewItem();
                        receiveEvent.SourcePurchaseOrderId = savedObject.Id;
                        receiveEvent.AccountId = liabilityAccountSetting.AccountId;

                        this.UpdateReceiveItem(session, receiveEvent, container, savedObject);
                    }

                    try
                    {
                        // Inserts or updates depending on whether the event was just created. The
                        // exception handling mirrors the order update above, but its retry calls
                        // pass no session.
                        if (receiveEvent.IsNew)
                        {
                            this.ReceiveItemEventService.InsertItem(session, receiveEvent, true);
                        }
                        else
                        {
                            this.ReceiveItemEventService.UpdateItem(session, receiveEvent, true);
                        }
                    }
                    catch (HuxleyValidationException exception)
                    {
                        if (exception.ValidationResults.Any(v => v.Severity == Severity.Error))
                        {
                            return exception.ValidationResults;
                        }

                        if (exception.ValidationResults.Any(v => v.Severity == Severity.Warning))
                        {
                            var vc = ((IUnitOfWork)session).Memoizer.GetProperty<IValidationContext>();
                            vc.IgnoreWarnings = true;

                            if (receiveEvent.IsNew)
                            {
                                this.ReceiveItemEventService.InsertItem(receiveEvent);
                            }
                            else
                            {
                                this.ReceiveItemEventService.UpdateItem(receiveEvent);
                            }

                            vc.IgnoreWarnings = ignoreWarnings;
                        }
                        else
                        {
                            throw;
                        }
                    }

                    // Commits the receive event before UpdatePurchaseOrder reloads and re-prices
                    // the order.
                    session.SubmitChanges();
                }
            }

            // UpdatePurchaseOrder reloads the saved order and applies the received quantities and
            // amounts. The result is then updated with the same error, warning-retry and rethrow
            // handling as the first save.
            var updatedPO = UpdatePurchaseOrder(session, savedObject, container);
            try
            {
                updatedPO = purchaseOrderService.UpdateItem(session, updatedPO, true);
            }
            catch (HuxleyValidationException exception)
            {
                if (exception.ValidationResults.Any(v => v.Severity == Severity.Error))
                {
                    return exception.ValidationResults;
                }

                if (exception.ValidationResults.Any(v => v.Severity == Severity.Warning))
                {
                    var vc = ((IUnitOfWork)session).Memoizer.GetProperty<IValidationContext>();
                    vc.IgnoreWarnings = true;

                    updatedPO = purchaseOrderService.UpdateItem(session, updatedPO, false);

                    vc.IgnoreWarnings = ignoreWarnings;
                }
                else
                {
                    throw;
                }
            }

            // Commits the re-priced order before any pay-bill event is built from it.
            session.SubmitChanges();

            // A pay-bill event is only considered when the container's order reports IsNew. Its
            // memo is the card name, " for " and the order's event id, replaced by the supplier's
            // buying memo when that is not empty. SelectedSupplier is dereferenced here, so it
            // must be set on this path.
            if (container_purchaseOrder.IsNew)
            {
                var description = container.CardName + " for " + updatedPO.EventId;
                if (!string.IsNullOrEmpty(container.SelectedSupplier.BuyingDetails.Memo))
                {
                    description = container.SelectedSupplier.BuyingDetails.Memo;
                }

                // CreatePayBillEvent returns null when PaidToday is zero, and nothing is inserted
                // then. The foreign amount passed is PaidTodayForeign only for a foreign purchase
                // and 0 otherwise.
                var payBillEvent = this.CreatePayBillEvent(container.IsBankAccount,
                                                      container.BankAccountId,
                                                      container.ElectronicPaymentAccountId,
                                                      updatedPO,
                                                      container.PaidToday,
                                                      container_purchaseOrder.IsForeignPurchase ? container.PaidTodayForeign : 0,
                                                      description,
                                                      false);

                // In the AU compliance region, when the payment account equals the default
                // electronic payment bank account, Text01 gets statement text from the card's bank
                // details or an automatic text. CardId.Value requires the order to have a card on
                // this path.
                var defaultSetting = accountSetting.FirstOrDefault(a => a.SettingType == DefaultAccountSettingType.DefaultElectronicPaymentBankAccount);
                if (payBillEvent != null && defaultSetting != null && 
                    payBillEvent.AccountId == defaultSetting.AccountId &&
                    container.ComplianceRegion == ComplianceRegion.AU)
                {
                    payBillEvent.Text01 = this.GenerateStatementTextAU(this.CardService.GetItemById(session, container_purchaseOrder.CardId.Value), payBillEvent.AccountId ?? 0, container.SpendMoney_AutoStatementText);
                }
                
                if (payBillEvent != null)
                {
                    this.PayBillEventService.InsertItem(session, payBillEvent, true);
                }
            }

            // In split mode the order built earlier by CreatePurchaseOrderByReceiveItem is saved
            // with its own receive event. Validation errors from that step are returned as
            // results; any other exception is rethrown.
            if (container.SavePurchaseOrderReceiveItem == SavePurchaseOrderReceiveItem.True)
            {
                try
                {
                    this.CreateNewPOandRI(session, newPurchaseOrder, container, liabilityAccountSetting, ignoreWarnings);
                }
                catch (HuxleyValidationException exception)
                {
                    if (exception.ValidationResults.Any(v => v.Severity == Severity.Error))
                    {
                        return exception.ValidationResults;
                    }

                    throw;
                }
            }

            // These fields feed the out parameters of ProcessContainer; CardId becomes 0 when the
            // order has no card.
            _savedId = updatedPO.Id;
            _savedCardId = updatedPO.CardId.GetValueOrDefault();
            _savedEventId = updatedPO.EventId;

            // Final commit covers the pay-bill event and the split order's receive event, neither
            // of which was followed by its own SubmitChanges.
            session.SubmitChanges();
            // After a full run this list holds no errors; it comes from the initial validation, or
            // from the insert calls when the order was new.
            return validationResults;
        }

        /// <summary>
        /// Gives the split order the next purchase order event id, inserts it and commits so its id
        /// exists. It then builds a receive-item event for it on the default liability account from
        /// the container lines, leaving that insert to the caller's final SubmitChanges. A
        /// HuxleyValidationException containing any warning leads to one retry with warnings
        /// ignored; one without warnings is rethrown for PerformProcessing to turn into results.
        /// </summary>
        private void CreateNewPOandRI(IDataContext session, IPurchaseOrder newPurchaseOrder, IReceiveItemsContainer container, IDefaultAccountSetting liabilityAccountSetting, bool ignoreWarnings)
        {
            newPurchaseOrder.EventId = this.PurchaseOrderService.GetNextEventId();

            var nonInventoryPurchaseOrder = this.PurchaseOrderService.InsertItem(session, newPurchaseOrder, true);

            session.SubmitChanges();

            var nonInventoryReceiveItemEvent = this.ReceiveItemEventService.GetNewItem();
            nonInventoryReceiveItemEvent.SourcePurchaseOrderId = nonInventoryPurchaseOrder.Id;
            nonInventoryReceiveItemEvent.AccountId = liabilityAccountSetting.AccountId;

            this.UpdateReceiveItem(session, nonInventoryReceiveItemEvent, container, nonInventoryPurchaseOrder);
            try
            {
                if (nonInventoryReceiveItemEvent.IsNew)
                {
                    this.ReceiveItemEventService.InsertItem(session, nonInventoryReceiveItemEvent, true);
                }
                else
                {
                    this.ReceiveItemEventService.UpdateItem(session, nonInventoryReceiveItemEvent, true);
                }
            }
            catch (HuxleyValidationException exception)
            {
                if (exception.ValidationResults.Any(v => v.Severity == Severity.Warning))
                {
                    var vc = ((IUnitOfWork)session).Memoizer.GetProperty<IValidationContext>();
                    vc.IgnoreWarnings = true;

                    if (nonInventoryReceiveItemEvent.IsNew)
                    {
                        this.ReceiveItemEventService.InsertItem(nonInventoryReceiveItemEvent);
                    }
                    else
                    {
                        this.ReceiveItemEventService.UpdateItem(nonInventoryReceiveItemEvent);
                    }

                    vc.IgnoreWarnings = ignoreWarnings;
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Uses Detail1 of a supplier's payment bank details, or of the employee's pay allocation
        /// at index 1, as statement text. Any exception while reading those is caught and leaves
        /// the text empty. Without text, the result is autoStatementText, a space and the paying
        /// account's next pay-bill event id in upper case. Example: "PAYMENT" with a next id of
        /// "ab12" gives "PAYMENT AB12".
        /// </summary>
        private string GenerateStatementTextAU(ICard card, int payBillAccountId, string autoStatementText)
        {
            string statementText = "";

            if (card != null)
            {
                if (card.Type == CardType.Supplier)
                {
                    try
                    {
                        statementText = ((ISupplier)card).PaymentDetails.BankDetails.Detail1;
                    }
                    catch
                    {
                    }
                }

                if (card.Type == CardType.Employee)
                {
                    try
                    {
                        statementText = ((IEmployee)card).PayAllocations[1].BankingDetails.Detail1;
                    }
                    catch
                    {
                    }
                }
            }
            if (string.IsNullOrEmpty(statementText))
            {
                var autoStatementEventId = this.PayBillEventService.GetNextEventId(payBillAccountId);
                return autoStatementText + " " + autoStatementEventId.ToUpper();
            }
            else
            {
                return statementText;
            }
        }

        /// <summary>
        /// Builds an unsaved pay-bill event with one order line paying amount against
        /// purchaseOrder, or returns null when amount is zero. Date and currency details come from
        /// the order, and the paying account is bankAccountId or electronicPaymentId depending on
        /// isBankAccount. An event id is only allocated when seteventid is true; otherwise EventId
        /// stays null.
        /// </summary>
        internal IPayBillEvent CreatePayBillEvent(bool isBankAccount, int bankAccountId,
                                                    int electronicPaymentId, IPurchaseOrder purchaseOrder, decimal amount, decimal amountForeign, string memo, bool seteventid)
        {
            if (amount == decimal.Zero) return null;

            var payBillEvent = PayBillEventService.GetNewItem();
            var order = PayBillEventService.GetNewOrderLine();
            var PayBillOrderAccountSetting = this.DefaultAccountSettingsService.GetDefaultAccount(DefaultAccountSettingType.PayBillOrderBalanceAccount);

            payBillEvent.EventId = null;
            payBillEvent.DateOccurred = purchaseOrder.DateOccurred;
            payBillEvent.ForeignCurrencyId = purchaseOrder.ForeignCurrencyId;
            payBillEvent.ForeignCurrencyCode = purchaseOrder.ForeignCurrencyCode;
            payBillEvent.CurrencyExchangeRate = purchaseOrder.CurrencyExchangeRate;
            payBillEvent.AccountId = (isBankAccount) ? bankAccountId : electronicPaymentId;
            if (seteventid)
            {
                // AccountId was just set from an int, so Value is present.
                payBillEvent.EventId = this.PayBillEventService.GetNextEventId(payBillEvent.AccountId.Value);
            }
            payBillEvent.CardId = purchaseOrder.CardId;
            // Address index 1 and, for suppliers, the remittance method come from the card. A card
            // id that resolves to no card leaves both unset.
            if (purchaseOrder.CardId.HasValue)
            {
                var card = CardService.GetItemById(purchaseOrder.CardId.Value);

                if (card != null)
                {
                    payBillEvent.Address = this.GetCardFullAddressByIndex(card, 1);
                    if (card is ISupplier)
                    {
                        payBillEvent.DocumentActionIntended = ((ISupplier)card).PaymentDetails.RemittanceMethod;
                    }
                }
            }

            payBillEvent.Memo = memo;

            order.PurchaseOrderId = purchaseOrder.Id;
            order.Amount.Value = amount;
            // The foreign amount is kept only when the order has a foreign currency id. The line
            // account falls back to -1 when the PayBillOrderBalanceAccount default has no account
            // id.
            order.AmountForeign = purchaseOrder.ForeignCurrencyId.HasValue ? (decimal?)amountForeign : null;
            order.AccountId = PayBillOrderAccountSetting.AccountId ?? -1;

            payBillEvent.Lines.Add(order);

            return payBillEvent;
        }

        /// <summary>
        /// Builds an address block. It starts with the name: for individuals Name2, a space and
        /// Name, or Name alone when Name2 is empty; for others CompanyName. If the card has an
        /// address at addressIndex, the street follows on its own line, then city, state and postal
        /// code on one line separated by two spaces, then the country on its own line. Example:
        /// city, state and postcode all set give "City  State  Postcode"; a lone postcode has no
        /// leading spaces.
        /// </summary>
        private string GetCardFullAddressByIndex(ICard card, int addressIndex)
        {
            StringBuilder fullAddress = new StringBuilder();
            string cardName;
            if (card.IsIndividual)
            {
                if (String.IsNullOrEmpty(card.Name2))
                {
                    cardName = card.Name;
                }
                else
                {
                    cardName = card.Name2 + " " + card.Name;
                }
            }
            else
            {
                cardName = card.CompanyName;
            }

            fullAddress.Append(cardName);

            // hasState is only set when the state starts the line, but the postcode check ORs both
            // flags, so either one puts two spaces before the postcode.
            bool hasState = false;
            bool hasCity = false;

            if (card.Addresses.ContainsKey(addressIndex))
            {
                fullAddress.AppendLine("");
                IAddress cardAddress = card.Addresses[addressIndex];
                if (!String.IsNullOrEmpty(cardAddress.Street))
                {
                    fullAddress.AppendLine(cardAddress.Street);
                }
                if (!String.IsNullOrEmpty(cardAddress.City))
                {
                    fullAddress.Append(cardAddress.City);
                    hasCity = true;
                }
                if (!String.IsNullOrEmpty(cardAddress.State))
                {
                    if (hasCity)
                    {
                        fullAddress.Append("  " + cardAddress.State);
                    }
                    else
                    {
                        fullAddress.Append(cardAddress.State);
                        hasState = true;
                    }
                }
                if (!String.IsNullOrEmpty(cardAddress.PostalCode))
                {
                    if (hasState | hasCity)
                    {
                        fullAddress.Append("  " + cardAddress.PostalCode);
                    }
                    else
                    {
                        fullAddress.Append(cardAddress.PostalCode);
                    }
                }
                if (!String.IsNullOrEmpty(cardAddress.Country))
                {
                    fullAddress.AppendLine("");
                    fullAddress.AppendLine(cardAddress.Country);
                }
            }
            return fullAddress.ToString();
        }

        /// <summary>
        /// True only for a PracticeMax company that the location service reports as multi-location;
        /// the &amp;&amp; short-circuit keeps the service from being called for other products.
        /// </summary>
        private Boolean IsMultiLocation(ProductCode productCode)
        {
            return productCode == ProductCode.PracticeMax && PresentationLocationService.IsMultiLocation();
        }

        /// <summary>
        /// Returns an inventoried item's default receive location in a multi-location PracticeMax
        /// company. In every other case it returns the company's default location, including an
        /// unknown item or one without a default receive location.
        /// </summary>
        private int? GetItemLocationId(int itemId, ProductCode productCode)
        {
            var item = this.ItemService.GetItemById(itemId);

            if (item != null && item.IsInventoried && IsMultiLocation(productCode))
            {
                if (item.InventoriedItem.DefaultReceiveLocationId.HasValue)
                {
                    return item.InventoriedItem.DefaultReceiveLocationId;
                }
            }

            return this.LocationService.GetDefaultLocationId();
        }

        /// <summary>
        /// Rewrites receiveEvent from the saved order. It copies the header fields, clears the
        /// existing lines, and builds one event line for each saved item line that
        /// IsItemExistIsInventoriedItem accepts. Each line's quantity and prices come from the
        /// order line or from the container line with the same LineNumber, depending on
        /// SavePurchaseOrderReceiveItem. Nothing is saved here; callers insert or update the event
        /// afterwards.
        /// </summary>
        private void UpdateReceiveItem(IDataContext session, IReceiveItemEvent receiveEvent, IReceiveItemsContainer container, IPurchaseOrder savedOrder)
        {
            var lines = container.PurchaseOrderReceiveItems;

            receiveEvent.CardId = savedOrder.CardId;
            receiveEvent.CategoryId = savedOrder.CategoryId;
            receiveEvent.DateOccurred = savedOrder.DateOccurred;
            receiveEvent.EventId = savedOrder.EventId;
            receiveEvent.ForeignCurrencyId = savedOrder.ForeignCurrencyId;
            receiveEvent.ForeignCurrencyCode = savedOrder.ForeignCurrencyCode;
            receiveEvent.CurrencyExchangeRate = savedOrder.CurrencyExchangeRate;
            receiveEvent.Memo = savedOrder.Memo;
            receiveEvent.Lines.Clear();

            List<PurchaseOrderReceiveItemLineContainer> nonInventoryLines = null;

            if (lines != null)
            {
                // nonInventoryLines holds the container lines flagged IsInventory; it stays null
                // when the container has no line collection.
                nonInventoryLines = lines.Where(l => l.IsInventory).ToList();
            }

            // ItemId.Value is read for every item line, so each item line reaching this point
            // needs an item id.
            var eligiblePoLines = savedOrder.Lines.OfType<IPurchaseOrderItemLine>()
                .Where(l => this.ItemService.IsItemExistIsInventoriedItem(l.ItemId.Value)).ToList();

            foreach (var line in eligiblePoLines)
            {
                PurchaseOrderReceiveItemLineContainer viewLine = null;
                if (lines != null)
                {
                    // A container line is matched by LineNumber. Without a match, the order line's
                    // position in eligiblePoLines indexes nonInventoryLines instead, which
                    // requires both lists to line up one to one. Example: the third eligible order
                    // line with no match takes the third flagged container line.
                    viewLine = nonInventoryLines.FirstOrDefault(l => l.LineNumber == line.LineNumber);
                }
                int nonInventoryLineSourceIndex = viewLine != null ? nonInventoryLines.IndexOf(viewLine) : eligiblePoLines.IndexOf(line);

                var newLine = ReceiveItemEventService.GetNewLine();
                newLine.Description = line.Description;
                newLine.ItemId = line.ItemId;
                // The order line's own location wins; otherwise GetItemLocationId picks the item's
                // default receive location or the company default.
                newLine.LocationId = line.LocationId ?? GetItemLocationId(line.ItemId.Value, 
                container.ProductCode
                );
                newLine.AccountId = line.AccountId;
                newLine.JobId = line.JobId;
                newLine.PurchaseOrderItemLineId = line.Id;

                // In split mode the order line's count is the start. The received Quantity
                // replaces it when Quantity does not exceed the ordered count: ordered 5 and
                // received 3 gives 3, while ordered 3 and received 5 keeps the order line's count.
                if (container.SavePurchaseOrderReceiveItem == SavePurchaseOrderReceiveItem.True)
                {
                    newLine.UnitCount = line.UnitCount;

                    // If there are associated view lines then the quantity on the manual lines is not valid
                    if (viewLine != null && (!(viewLine.PurchaseOrderUnitCount < viewLine.Quantity)))
                    {
                        newLine.UnitCount = viewLine.Quantity;
                    }
                    // Foreign lines are priced in the foreign currency and converted by dividing
                    // by the exchange rate, or by 1 when unset, with the amount rounded to 2 and
                    // the unit amount to 6 decimals. Example: 4 units at 10.00 with a 25 percent
                    // discount give AmountForeign 30; at rate 0.5, Amount is 60.00,
                    // UnitAmountForeign 7.5 and UnitAmount 15.
                    if (savedOrder.IsForeignPurchase)
                    {
                        newLine.AmountForeign = newLine.UnitCount * line.UnitAmountForeign * (1 - (line.PercentDiscount / 100));
                        newLine.Amount.Value = RoundingUtility.Round(newLine.AmountForeign.GetValueOrDefault() / savedOrder.CurrencyExchangeRate.GetValueOrDefault(1), 2);
                        // A zero count keeps the order line's unit price instead of dividing by
                        // zero; otherwise the unit price is the discounted per-unit amount.
                        newLine.UnitAmountForeign = (newLine.UnitCount != 0 ? newLine.AmountForeign / newLine.UnitCount : line.UnitAmountForeign);
                        newLine.UnitAmount.Value = RoundingUtility.Round(newLine.UnitAmountForeign.GetValueOrDefault() / savedOrder.CurrencyExchangeRate.GetValueOrDefault(1), 6);
                    }
                    else
                    {
                        newLine.Amount.Value = newLine.UnitCount * line.UnitAmount.Value * (1 - (line.PercentDiscount / 100));
                        newLine.UnitAmount.Value = (newLine.UnitCount != 0 ? newLine.Amount.Value / newLine.UnitCount : line.UnitAmount.Value);
                    }
                }
                else
                {
                    // Outside split mode the received Quantity is used, with unit prices taken
                    // from the matched container line's order line or from the positional
                    // fallback.
                    newLine.UnitCount = viewLine != null ? viewLine.Quantity : nonInventoryLines[nonInventoryLineSourceIndex].Quantity;
                    if (savedOrder.IsForeignPurchase)
                    {
                        var unitAmountForeign = viewLine != null ? viewLine.PurchaseOrderLine.UnitAmountForeign : nonInventoryLines[nonInventoryLineSourceIndex].PurchaseOrderLine.UnitAmountForeign;
                        newLine.AmountForeign = newLine.UnitCount * unitAmountForeign * (1 - (line.PercentDiscount / 100));
                        newLine.Amount.Value = RoundingUtility.Round(newLine.AmountForeign.GetValueOrDefault() / savedOrder.CurrencyExchangeRate.GetValueOrDefault(1), 2);
                        newLine.UnitAmountForeign = (newLine.UnitCount != 0 ? newLine.AmountForeign / newLine.UnitCount : unitAmountForeign);
                        newLine.UnitAmount.Value = RoundingUtility.Round(newLine.UnitAmountForeign.GetValueOrDefault() / savedOrder.CurrencyExchangeRate.GetValueOrDefault(1), 6);
                    }
                    else
                    {
                        // Same pricing as the foreign branch without conversion or rounding: 4
                        // units at 10.00 with 25 percent discount give Amount 30 and UnitAmount
                        // 7.5.
                        IMutableAmount lineUnitAmount = viewLine != null ? viewLine.PurchaseOrderLine.UnitAmount : nonInventoryLines[nonInventoryLineSourceIndex].PurchaseOrderLine.UnitAmount;
                        newLine.Amount.Value = newLine.UnitCount * lineUnitAmount.Value * (1 - (line.PercentDiscount / 100));
                        newLine.UnitAmount.Value = (newLine.UnitCount != 0 ? newLine.Amount.Value / newLine.UnitCount : lineUnitAmount.Value);
                    }
                }
                receiveEvent.Lines.Add(newLine);
            }
        }

        /// <summary>
        /// Reloads the saved order by id and re-prices each item line that has a container line
        /// with the same LineNumber; unmatched lines are left as loaded. Returns null when the
        /// order cannot be loaded. The returned order is not saved here.
        /// </summary>
        private IPurchaseOrder UpdatePurchaseOrder(IDataContext session, IPurchaseOrder savedObject, IReceiveItemsContainer container)
        {
            IPurchaseOrder updatedPO;

            var lineContainers = container.PurchaseOrderReceiveItems;
            updatedPO = PurchaseOrderService.GetItemById(session, savedObject.Id);

            if (updatedPO == null)
            {
                return null;
            }

            bool foreignPurchase = savedObject.IsForeignPurchase;
            var exchangeRate = savedObject.CurrencyExchangeRate;

            foreach (var line in updatedPO.Lines.OfType<IPurchaseOrderItemLine>().ToList())
            {
                var viewLine = lineContainers.FirstOrDefault(l => l.LineNumber == line.LineNumber);

                if (viewLine != null)
                {
                    // UnitCount holds the received quantity while prices are derived from it and
                    // is set back to the ordered count at the end of the loop.
                    line.UnitCount = viewLine.Quantity;

                    if (foreignPurchase)
                    {
                        line.AmountForeign = viewLine.PurchaseOrderLine.AmountForeign;
                        line.Amount.Value = RoundingUtility.Round(line.AmountForeign.GetValueOrDefault() / exchangeRate.GetValueOrDefault(1), 2);
                    }
                    else
                    {
                        line.Amount.Value = viewLine.PurchaseOrderLine.Amount.Value;
                    }

                    // In split mode an over-received line is capped at the ordered count, and both
                    // the order line and the container line are re-priced for it. The excess sits
                    // on the split order. Example: ordered 3, received 5 at 10.00 with no discount
                    // gives Amount 30.00 here.
                    if (container.SavePurchaseOrderReceiveItem == SavePurchaseOrderReceiveItem.True && viewLine.Quantity > viewLine.PurchaseOrderUnitCount)
                    {
                        line.UnitCount = viewLine.PurchaseOrderUnitCount;

                        if (foreignPurchase)
                        {
                            line.AmountForeign = line.UnitAmountForeign * line.UnitCount * (1 - (line.PercentDiscount / 100));
                            line.Amount.Value = RoundingUtility.Round(line.AmountForeign.GetValueOrDefault() / exchangeRate.GetValueOrDefault(1), 2);

                            viewLine.AmountForeign = viewLine.UnitAmountForeign * viewLine.UnitCount * (1 - (viewLine.PercentDiscount / 100));
                            viewLine.Amount = RoundingUtility.Round(viewLine.AmountForeign.GetValueOrDefault() / exchangeRate.GetValueOrDefault(1), 2);
                        }
                        else
                        {
                            line.Amount.Value = line.UnitAmount.Value * line.UnitCount * (1 - (line.PercentDiscount / 100));
                            viewLine.Amount = viewLine.UnitAmount * viewLine.UnitCount * (1 - (viewLine.PercentDiscount / 100));
                        }
                    }

                    // With a non-zero count and a discount other than 100 percent, the
                    // undiscounted unit price is recovered from the amount: 30.00 / 4 / (1 -
                    // 25/100) = 10.00. Both guards keep the divisors from being zero.
                    if (line.UnitCount != 0 && line.PercentDiscount != 100)
                    {
                        if (foreignPurchase)
                        {
                            line.UnitAmountForeign = line.AmountForeign / line.UnitCount / (1 - (line.PercentDiscount / 100));
                            line.UnitAmount.Value = RoundingUtility.Round(line.UnitAmountForeign.GetValueOrDefault() / exchangeRate.GetValueOrDefault(1), 6);
                        }
                        else
                        {
                            line.UnitAmount.Value = line.Amount.Value / line.UnitCount / (1 - (line.PercentDiscount / 100));
                        }
                    }

                    // Otherwise the unit price is taken from the container: as it is for
                    // tax-exclusive lines, or with the TaxService tax amount removed for
                    // tax-inclusive ones.
                    if (line.UnitCount == 0 || line.PercentDiscount == 100)
                    {
                        if (viewLine.IsTaxExclusive)
                        {
                            if (foreignPurchase)
                            {
                                line.UnitAmountForeign = viewLine.PurchaseOrderLine.UnitAmountForeign;
                                line.UnitAmount.Value = RoundingUtility.Round(line.UnitAmountForeign.GetValueOrDefault() / exchangeRate.GetValueOrDefault(1), 6);
                            }
                            else
                            {
                                line.UnitAmount.Value = viewLine.PurchaseOrderLine.UnitAmount.Value;
                            }
                        }
                        else
                        {
                            var taxTransaction = this.TaxService.CreateTaxTransaction(viewLine.TaxCode, savedObject.DateOccurred, viewLine.UnitAmount, viewLine.IsTaxExclusive, true, null);

                            if (foreignPurchase)
                            {
                                line.UnitAmountForeign = viewLine.UnitAmountForeign - taxTransaction.EffectiveTaxAmountForeign;
                                line.UnitAmount.Value = RoundingUtility.Round(line.UnitAmountForeign.GetValueOrDefault() / exchangeRate.GetValueOrDefault(1), 6);
                            }
                            else
                            {
                                line.UnitAmount.Value = viewLine.UnitAmount - taxTransaction.EffectiveTaxAmount.Value;
                            }
                        }
                    }

                    // Lines not flagged IsInventory have their amount recomputed as unit price
                    // times count with discount, using the count set above.
                    if(!viewLine.IsInventory)
                    {
                        if (foreignPurchase)
                        {
                            line.AmountForeign = line.UnitAmountForeign * line.UnitCount * (1 - (line.PercentDiscount / 100));
                            line.Amount.Value = RoundingUtility.Round(line.AmountForeign.GetValueOrDefault() / exchangeRate.GetValueOrDefault(1), 2);
                        }
                        else
                        {
                            line.Amount.Value = line.UnitAmount.Value * line.UnitCount * (1 - (line.PercentDiscount / 100));
                        }
                    }
                    // The stored count ends as the container's ordered count, whatever count was
                    // used for pricing above.
                    line.UnitCount = viewLine.PurchaseOrderUnitCount;
                }
            }

            return updatedPO;
        }

        /// <summary>
        /// Builds an unsaved second order for what the original order does not cover. It copies the
        /// original header and duplicates the freight lines. Container lines with no ordered count
        /// move across whole; over-received lines are split, with the container line cut back to
        /// the ordered count and the excess added as a new line. Each new line gets tax through
        /// PurchaseOrderService.SetTax. The container's line list is changed as a side effect.
        /// </summary>
        private IPurchaseOrder CreatePurchaseOrderByReceiveItem(IReceiveItemsContainer container)
        {
            var originalPO = container.PurchaseOrder;
            var recievePO = PurchaseOrderService.GetNewItem();

            //Setup the Exchange rate
            recievePO.ForeignCurrencyId = originalPO.ForeignCurrencyId;
            recievePO.ForeignCurrencyCode = originalPO.ForeignCurrencyCode;
            recievePO.CurrencyExchangeRate = originalPO.CurrencyExchangeRate;

            bool foreignPurchase = originalPO.IsForeignPurchase;
            var exchangeRate = originalPO.CurrencyExchangeRate;

            // The tax-inclusive screen flag goes into the new order's properties, replacing any
            // existing value under that key.
            var isTaxIncle = new PropertyObject(container.IsTaxInclusive);

            if (!recievePO.Properties.ContainsKey(EventPropertyKeys.IsTaxInclusiveOnScreen))
            {
                recievePO.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, isTaxIncle);
            }
            else
            {
                recievePO.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen] = isTaxIncle;
            }

            // Copy runs after the currency and property setup. Any writable member of
            // IPurchaseOrder or its domain interfaces that the source also exposes is therefore
            // overwritten with the original order's value.
            Copy<IPurchaseOrder>(recievePO, originalPO);

            // Each freight line is copied into a fresh freight line object from the service before
            // being added.
            var freightLines = originalPO.Lines.Where(l => l is IPurchaseOrderFreightLine);
            foreach (var line in freightLines)
            {
                var purchaseFreightLine = PurchaseOrderService.GetNewFreightLine();
                Copy<IPurchaseOrderFreightLine>(purchaseFreightLine, line);
                recievePO.Lines.Add(purchaseFreightLine);
            }

            // Walks the container lines backwards so removing a line does not shift lines not yet
            // visited; i also becomes the LineNumber of each new line.
            for (int i = container.PurchaseOrderReceiveItems.Count - 1; i > -1; i--)
            {
                PurchaseOrderReceiveItemLineContainer line = container.PurchaseOrderReceiveItems.ElementAt(i);
                // A line with no ordered count goes to the new order whole, at its
                // ReceiveUnitCount and its order line's prices. It is then removed from the
                // container, so the later passes over container lines do not price it on the
                // original order.
                if (line.PurchaseOrderUnitCount == 0)
                {
                    var purchaseOrderItemLine = PurchaseOrderService.GetNewItemLine();
                    purchaseOrderItemLine.AccountId = line.PurchaseOrderLine.AccountId;
                    purchaseOrderItemLine.Description = line.PurchaseOrderLine.Description;
                    purchaseOrderItemLine.ItemId = line.PurchaseOrderLine.ItemId;
                    purchaseOrderItemLine.JobId = line.PurchaseOrderLine.JobId;
                    purchaseOrderItemLine.LocationId = line.PurchaseOrderLine.LocationId;
                    purchaseOrderItemLine.PercentDiscount = line.PercentDiscount;
                    if (foreignPurchase)
                    {
                        purchaseOrderItemLine.AmountForeign = line.PurchaseOrderLine.AmountForeign.GetValueOrDefault();
                        purchaseOrderItemLine.Amount.Value = RoundingUtility.Round(purchaseOrderItemLine.AmountForeign.GetValueOrDefault() / exchangeRate.GetValueOrDefault(1), 2);
                        purchaseOrderItemLine.UnitAmountForeign = line.PurchaseOrderLine.UnitAmountForeign;
                        purchaseOrderItemLine.UnitAmount.Value = RoundingUtility.Round(purchaseOrderItemLine.UnitAmountForeign.GetValueOrDefault() / exchangeRate.GetValueOrDefault(1), 6);
                    }
                    else
                    {
                        purchaseOrderItemLine.Amount.Value = line.PurchaseOrderLine.Amount.Value;
                        purchaseOrderItemLine.UnitAmount.Value = line.PurchaseOrderLine.UnitAmount.Value;
                    }
                    purchaseOrderItemLine.UnitCount = line.ReceiveUnitCount;
                    purchaseOrderItemLine.LineNumber = i;
                    recievePO.Lines.Add(purchaseOrderItemLine);

                    var orderLineIndex = recievePO.Lines.IndexOf(purchaseOrderItemLine);

                    // SetTax gets the new line's index, and for tax-inclusive lines also the
                    // container amount rounded to 2 decimals; the order it returns replaces
                    // recievePO.
                    if (line.IsTaxExclusive)
                    {
                        recievePO = PurchaseOrderService.SetTax(recievePO, orderLineIndex, line.TaxCode);
                    }
                    else
                    {
                        recievePO = PurchaseOrderService.SetTax(recievePO, orderLineIndex, line.TaxCode, decimal.Round(line.Amount, 2));
                    }
                    container.PurchaseOrderReceiveItems.Remove(line);
                }
                else if (line.PurchaseOrderUnitCount < line.Quantity)
                {
                    line.UnitCount = line.PurchaseOrderUnitCount;

                    if (foreignPurchase)
                    {
                        line.AmountForeign = line.PurchaseOrderLine.AmountForeign = RoundingUtility.Round(line.UnitAmountForeign.GetValueOrDefault() * line.UnitCount * (1 - (line.PercentDiscount / 100)), 2);
                        line.Amount = line.PurchaseOrderLine.Amount.Value = RoundingUtility.Round(line.AmountForeign.GetValueOrDefault() / exchangeRate.GetValueOrDefault(1), 2);
                    }
                    else
                    {
                        line.Amount = line.PurchaseOrderLine.Amount.Value = RoundingUtility.Round(line.UnitAmount * line.UnitCount * (1 - (line.PercentDiscount / 100)), 2);
                    }

                    // Tax-inclusive lines derive the order line's unit price back from the new
                    // amount, guarded against a zero count or a 100 percent discount;
                    // tax-exclusive lines copy the container's unit price.
                    if (!line.IsTaxExclusive)
                    {
                        if (line.UnitCount != 0 && line.PercentDiscount != 100)
                        {
                            if (foreignPurchase)
                            {
                                line.PurchaseOrderLine.UnitAmountForeign = RoundingUtility.Round(line.PurchaseOrderLine.AmountForeign.GetValueOrDefault() / line.UnitCount / (1 - (line.PercentDiscount / 100)), 6);
                                line.PurchaseOrderLine.UnitAmount.Value = RoundingUtility.Round(line.PurchaseOrderLine.UnitAmountForeign.GetValueOrDefault() / exchangeRate.GetValueOrDefault(1), 6);
                            }
                            else
                            {
                                line.PurchaseOrderLine.UnitAmount.Value = line.PurchaseOrderLine.Amount.Value / line.UnitCount / (1 - (line.PercentDiscount / 100));
                            }
                        }
                    }
                    else
                    {
                        if (foreignPurchase)
                        {
                            line.PurchaseOrderLine.UnitAmountForeign = line.UnitAmountForeign;
                            line.PurchaseOrderLine.UnitAmount.Value = RoundingUtility.Round(line.UnitAmountForeign.GetValueOrDefault() / exchangeRate.GetValueOrDefault(1), 6);
                        }
                        else
                        {
                            line.PurchaseOrderLine.UnitAmount.Value = line.UnitAmount;
                        }
                    }
                    // The new line carries the excess Quantity - PurchaseOrderUnitCount at the
                    // same unit price and discount, with amounts rounded to 2 decimals.
                    var newPOLine = PurchaseOrderService.GetNewItemLine();
                    newPOLine.AccountId = line.PurchaseOrderLine.AccountId;
                    newPOLine.UnitCount = line.Quantity - line.PurchaseOrderUnitCount;
                    newPOLine.PercentDiscount = line.PercentDiscount;
                    if (foreignPurchase)
                    {
                        newPOLine.UnitAmountForeign = line.PurchaseOrderLine.UnitAmountForeign;
                        newPOLine.UnitAmount.Value = RoundingUtility.Round(newPOLine.UnitAmountForeign.GetValueOrDefault() / exchangeRate.GetValueOrDefault(1), 6);
                        newPOLine.AmountForeign = RoundingUtility.Round(newPOLine.UnitAmountForeign.GetValueOrDefault() * newPOLine.UnitCount * (1 - (newPOLine.PercentDiscount / 100)), 2);
                        newPOLine.Amount.Value = RoundingUtility.Round(newPOLine.AmountForeign.GetValueOrDefault() / exchangeRate.GetValueOrDefault(1), 2);
                    }
                    else
                    {
                        newPOLine.UnitAmount.Value = line.PurchaseOrderLine.UnitAmount.Value;
                        newPOLine.Amount.Value = RoundingUtility.Round(newPOLine.UnitAmount.Value * newPOLine.UnitCount * (1 - (newPOLine.PercentDiscount / 100)), 2);
                    }
                    newPOLine.Description = line.PurchaseOrderLine.Description;
                    newPOLine.ItemId = line.PurchaseOrderLine.ItemId;
                    newPOLine.JobId = line.PurchaseOrderLine.JobId;
                    newPOLine.LocationId = line.PurchaseOrderLine.LocationId;
                    newPOLine.LineNumber = i;
                    recievePO.Lines.Add(newPOLine);

                    var orderLineIndex = recievePO.Lines.IndexOf(newPOLine);
                    if (line.IsTaxExclusive)
                    {
                        recievePO = PurchaseOrderService.SetTax(recievePO, orderLineIndex, line.TaxCode);
                    }
                    else
                    {
                        // For tax-inclusive lines, SetTax gets the container unit price times the
                        // excess count with discount, rounded to 2 decimals.
                        decimal amountTaxExclusive = line.UnitAmount * newPOLine.UnitCount * (1 - (line.PercentDiscount / 100));
                        recievePO = PurchaseOrderService.SetTax(recievePO, orderLineIndex, line.TaxCode, decimal.Round(amountTaxExclusive, 2));
                    }
                    // After tax is set, the unit price is re-derived from the amount unless the
                    // discount is 100 percent. The excess count is positive in this branch, so the
                    // division has a non-zero count.
                    if (newPOLine.PercentDiscount != 100)
                    {
                        if (foreignPurchase)
                        {
                            newPOLine.UnitAmountForeign = RoundingUtility.Round(newPOLine.AmountForeign.GetValueOrDefault() / newPOLine.UnitCount / (1 - (newPOLine.PercentDiscount / 100)), 6);
                            newPOLine.UnitAmount.Value = RoundingUtility.Round(newPOLine.UnitAmountForeign.GetValueOrDefault() / exchangeRate.GetValueOrDefault(1), 6);
                        }
                        else
                        {
                            newPOLine.UnitAmount.Value = RoundingUtility.Round(newPOLine.Amount.Value / newPOLine.UnitCount / (1 - (newPOLine.PercentDiscount / 100)), 6);
                        }
                    }

                }
            }

            return recievePO;
        }

        /// <summary>
        /// Writes counts and amounts from the container lines onto the order's item lines with the
        /// same LineNumber; unmatched container lines are skipped, and an empty list returns at
        /// once. saveWithoutReceiveItem picks the pricing count: the ordered count when true, the
        /// received Quantity when false. In SavePurchaseOrderReceiveItem False mode the code below
        /// picks it per line instead.
        /// </summary>
        private void SetupPurchaseOrder(bool saveWithoutReceiveItem, IReceiveItemsContainer container)
        {
            if (!container.PurchaseOrderReceiveItems.Any())
            {
                return;
            }

            bool foreignPurchase = container.PurchaseOrder.IsForeignPurchase;
            var exchangeRate = container.PurchaseOrder.CurrencyExchangeRate;

            foreach (var line in container.PurchaseOrderReceiveItems)
            {
                var orderLine = container.PurchaseOrder.Lines.OfType<IPurchaseOrderItemLine>().FirstOrDefault(l => l.LineNumber == line.LineNumber);

                if (orderLine != null)
                {
                    decimal orderLineUnitCount = saveWithoutReceiveItem ? line.PurchaseOrderUnitCount : line.Quantity;
                    // The stored count starts as the ordered count; only SetUnitCount below can
                    // change it.
                    orderLine.UnitCount = line.PurchaseOrderUnitCount;

                    // Only for 'Save updates without Receive Items' feature
                    if (container.SavePurchaseOrderReceiveItem == SavePurchaseOrderReceiveItem.False)
                    {
                        //Set unit count to Received value if Inventory Item
                        if (line.IsInventory)
                        {
                            // An inventory line received beyond its ordered count, or one with no
                            // ordered count, has its ordered count raised to the received Quantity
                            // and is priced at it. Example: ordered 3, received 5 sets both the
                            // order line's count and the container's PurchaseOrderUnitCount to 5.
                            if (line.Quantity > line.PurchaseOrderUnitCount || line.PurchaseOrderUnitCount == 0)
                            {
                                orderLineUnitCount = line.Quantity;
                                SetUnitCount(orderLine, line.Quantity, line, container.PurchaseOrder);
                            }
                            else
                            {
                                orderLineUnitCount = line.PurchaseOrderUnitCount;
                            }
                        }
                        else
                        {
                            orderLineUnitCount = line.PurchaseOrderUnitCount;
                        }
                    }

                    decimal amount;
                    decimal? amountForeign;

                    // Amount for the chosen count. Foreign lines convert the foreign total by the
                    // exchange rate, or 1 when unset, rounded to 2 decimals; domestic amounts are
                    // rounded in SetAmount.
                    if (foreignPurchase)
                    {
                        amountForeign = orderLineUnitCount * line.UnitAmountForeign * (1 - (line.PercentDiscount / 100));
                        amount = RoundingUtility.Round(amountForeign.GetValueOrDefault() / exchangeRate.GetValueOrDefault(1), 2);
                    }
                    else
                    {
                        amount = orderLineUnitCount * line.UnitAmount * (1 - (line.PercentDiscount / 100));
                        amountForeign = null;
                    }

                    // SetAmount leaves the amounts unchanged for a tax-inclusive line that already
                    // has a tax transaction.
                    SetAmount(orderLine, amount, amountForeign, line);

                    // Recovers the undiscounted unit price from the amount just set, as long as
                    // the count is non-zero and the discount is not 100 percent.
                    if (orderLineUnitCount != 0 && line.PercentDiscount != 100)
                    {
                        if (foreignPurchase)
                        {
                            orderLine.UnitAmountForeign = orderLine.AmountForeign.GetValueOrDefault() / orderLineUnitCount / (1 - (orderLine.PercentDiscount / 100));
                            orderLine.UnitAmount.Value = RoundingUtility.Round(orderLine.UnitAmountForeign.GetValueOrDefault() / exchangeRate.GetValueOrDefault(1), 6);
                        }
                        else
                        {
                            orderLine.UnitAmount.Value = orderLine.Amount.Value / orderLineUnitCount / (1 - (orderLine.PercentDiscount / 100));
                        }
                    }

                    // With a zero count or a full discount, the container unit price is used: as
                    // it is when the line is tax-exclusive or has no tax code, otherwise less the
                    // tax from TaxService.
                    if (orderLineUnitCount == 0 || line.PercentDiscount == 100)
                    {
                        if (line.IsTaxExclusive || line.TaxCode == null)
                        {
                            if (foreignPurchase)
                            {
                                orderLine.UnitAmountForeign = line.UnitAmountForeign;
                                orderLine.UnitAmount.Value = RoundingUtility.Round(orderLine.UnitAmountForeign.GetValueOrDefault() / exchangeRate.GetValueOrDefault(1), 6);
                            }
                            else
                            {
                                orderLine.UnitAmount.Value = line.UnitAmount;
                            }
                        }
                        else
                        {
                            var taxTransaction = this.TaxService.CreateTaxTransaction(line.TaxCode, container.PurchaseOrder.DateOccurred, orderLine.UnitAmount.Value, line.IsTaxExclusive, true, null);

                            if (foreignPurchase)
                            {
                                orderLine.UnitAmountForeign = line.UnitAmountForeign - taxTransaction.EffectiveTaxAmountForeign;
                                orderLine.Amount.Value = RoundingUtility.Round(orderLine.UnitAmountForeign.GetValueOrDefault() / exchangeRate.GetValueOrDefault(1), 2);
                            }
                            else
                            {
                                orderLine.UnitAmount.Value = line.UnitAmount - taxTransaction.EffectiveTaxAmount.Value;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when the line already has unitCount. Otherwise it sets the order line's
        /// count and the container's PurchaseOrderUnitCount to unitCount and prices the line from
        /// the container's Quantity, its unit price and the order line's discount. Foreign totals
        /// are converted by the exchange rate, or 1 when unset, and rounded to 2 decimals, and the
        /// result is written through SetAmount.
        /// </summary>
        private void SetUnitCount(IPurchaseOrderItemLine itemLine, decimal unitCount, PurchaseOrderReceiveItemLineContainer receiveItemLine, IForeignCurrencyDetails foreignCurrencyDetails)
        {
            if (itemLine.UnitCount != unitCount)
            {
                itemLine.UnitCount = unitCount;
                receiveItemLine.PurchaseOrderUnitCount = unitCount;

                decimal? lineAmountForeign = foreignCurrencyDetails.ForeignCurrencyId.HasValue ?
                    receiveItemLine.Quantity * receiveItemLine.UnitAmountForeign * (1 - (itemLine.PercentDiscount / 100))
                    : null;

                var lineAmount = foreignCurrencyDetails.ForeignCurrencyId.HasValue ?
                    RoundingUtility.Round(lineAmountForeign.GetValueOrDefault() /
                    foreignCurrencyDetails.CurrencyExchangeRate.GetValueOrDefault(1), 2)
                    : receiveItemLine.Quantity * receiveItemLine.UnitAmount * (1 - (itemLine.PercentDiscount / 100));

                SetAmount(itemLine, lineAmount, lineAmountForeign, receiveItemLine);
            }
        }

        /// <summary>
        /// Writes the amount and foreign amount, each rounded to 2 decimals, only for tax-exclusive
        /// lines or tax-inclusive lines without a tax transaction; otherwise the line keeps its
        /// amounts. A null foreign amount clears AmountForeign. decimal.Round rounds halves to
        /// even, so 2.345 becomes 2.34.
        /// </summary>
        private void SetAmount(IPurchaseOrderItemLine itemLine, decimal amount, decimal? amountForeign, PurchaseOrderReceiveItemLineContainer receiveItemLine)
        {
            if (receiveItemLine.IsTaxExclusive)
            {
                itemLine.Amount.Value = decimal.Round(amount, 2);
                itemLine.AmountForeign = amountForeign.HasValue ? decimal.Round(amountForeign.Value, 2) : (decimal?)null;

            }
            if (!receiveItemLine.IsTaxExclusive && itemLine.TaxTransaction == null)
            {
                itemLine.Amount.Value = decimal.Round(amount, 2);
                itemLine.AmountForeign = amountForeign.HasValue ? decimal.Round(amountForeign.Value, 2) : (decimal?)null;
            }
        }

        /// <summary>
        /// Copies by reflection every property declared on interface T or on its inherited
        /// interfaces that derive from IDomainObject. Names are matched against the runtime types
        /// of both objects, and a value is copied only where the destination property is writable
        /// and the source property readable. Nothing happens when T is not an interface. The
        /// destination is the first argument.
        /// </summary>
        public void Copy<T>(object destinationObject, object sourceObject) where T : IDomainObject
        {
            if (typeof(T).IsInterface)
            {
                var destinationProperties = destinationObject.GetType().GetProperties();
                var sourceProperties = sourceObject.GetType().GetProperties();

                List<PropertyInfo> propertyInfos = new List<PropertyInfo>();

                propertyInfos.AddRange(typeof(T).GetProperties());

                foreach (var i in typeof(T).GetInterfaces())
                {
                    if (typeof(IDomainObject).IsAssignableFrom(i))
                    {
                        propertyInfos.AddRange(i.GetProperties());
                    }
                }
                foreach (var pi in propertyInfos)
                {
                    var destinationPa = destinationProperties.FirstOrDefault(p => p.Name == pi.Name);
                    var sourcePa = sourceProperties.FirstOrDefault(p => p.Name == pi.Name);

                    if (destinationPa != null && sourcePa != null && destinationPa.CanWrite && sourcePa.CanRead)
                    {
                        destinationPa.SetValue(destinationObject, sourcePa.GetValue(sourceObject, null), null);
                    }
                }
            }
        }

        /// <summary>
        /// Fills a composite for display with default accounts, company settings and preferences,
        /// the listed lookup sets and the SMS message reference set. It then attaches the
        /// validation rules for orders, freight lines, order lines and cash receipt lines. The
        /// multi-location flag is written through a cast to PurchaseContainer, so the object
        /// container must be one.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<ReceiveItemsContainer> composite)
        {
            SetDefaultAccounts(composite);
            SetCompanySettings(composite);
            SetCompanyPreferences(composite);
            SetLookupValues(composite, SetType.Location);
            SetLookupValues(composite, SetType.Terms);
            SetLookupValues(composite, SetType.OrderQuoteTemplate);
            SetLookupValues(composite, SetType.PurchaseOrderReportFormat);
            SetLookupValues(composite, SetType.PrinterTemplate);
            SetLookupValues(composite, SetType.ForeignCurrency);
            SetLookupValues(composite, SetType.ForeignCurrencyPayee);
            SetLookupValues(composite, SetType.DocumentTax);
            SetReferenceValues(composite, SetType.EventTypeOfPurchaseOrderMessageSms);


            composite.ObjectContainer.PurchaseOrderRules = this.PurchaseOrderService.GetValidationRules(typeof(IPurchaseOrder));
            composite.ObjectContainer.PurchaseOrderFreightLineRules = this.PurchaseOrderService.GetValidationRules(typeof(IPurchaseOrderFreightLine));
            composite.ObjectContainer.PurchaseOrderLineBaseRules = this.PurchaseOrderService.GetValidationRules(typeof(IPurchaseOrderLineBase));
            composite.ObjectContainer.CashReceiptEventLineRules = this.CashReceiptService.GetValidationRules(typeof(ICashReceiptEventLine));
            ((PurchaseContainer)composite.ObjectContainer).IsMultiLocationExists = this.CompanyFile.ProductProfile.ProductCode == ProductCode.PracticeMax && PresentationLocationService.IsMultiLocation();
        }

        /// <summary>
        /// Builds a composite from the given set versions, minus calendar event sets, and loads the
        /// order with the given id into it, adding supplier details when the order has a card.
        /// Returns null when no composite or container is produced; a null objectSetVersions is
        /// passed on unfiltered.
        /// </summary>
        internal ICompositeObject<IReceiveItemsContainer> GetReceiveItemsContainerById(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
        {
            if (objectSetVersions != null)
            {
                objectSetVersions = objectSetVersions.Where(s => s.SetType != SetType.CalendarEvent);
            }

            var result = GetCompositeObjectNewContainer(objectSetVersions);

            if (result == null)
            {
                return null;
            }

            var container = result.ObjectContainer;

            if (container == null)
            {
                return null;
            }

            container.PurchaseOrder = this.PurchaseOrderService.GetItemById(id);

            if (container.PurchaseOrder.CardId.HasValue)
            {
                GetSelectedSupplierForContainer(container, container.PurchaseOrder.CardId.Value);
            }

            return result;
        }

        /// <summary>
        /// Builds a composite around the order named by resetParameters or a new one. It fills in a
        /// new freight line, the next order event id, any receive-item event for the referenced
        /// order, supplier details, the paying accounts and blank receive lines. resetParameters is
        /// dereferenced, so it must not be null.
        /// </summary>
        internal ICompositeObject<IReceiveItemsContainer> GetCompositeObjectNewContainer(IEnumerable<IObjectSetVersion> objectSetVersions, IReceiveItemsResetParameters resetParameters)
        {
            if (objectSetVersions != null)
            {
                objectSetVersions = objectSetVersions.Where(s => s.SetType != SetType.CalendarEvent);
            }

            var result = GetCompositeObjectNewContainer(objectSetVersions);

            if (result == null)
            {
                return null;
            }

            var container = result.ObjectContainer;

            if (container == null)
            {
                return null;
            }

            // A positive ReferenceId or a non-null ReferenceObject means an existing order; the
            // object wins over the id when both are given.
            var isFromMemoization = resetParameters.ReferenceId > 0 || resetParameters.ReferenceObject != null;

            if (isFromMemoization)
            {
                container.PurchaseOrder = ((IPurchaseOrder)resetParameters.ReferenceObject) ?? PurchaseOrderService.GetItemById(resetParameters.ReferenceId);
            }
            else
            {
                container.PurchaseOrder = PurchaseOrderService.GetNewItem();
            }
            container.NewFreightLine = PurchaseOrderService.GetNewFreightLine();
            container.NextEventId = PurchaseOrderService.GetNextEventId();
            // The event lookup uses ReferenceId even when the order came from ReferenceObject or
            // is new.
            container.ReceiveItemEvent = this.ReceiveItemEventService.GetItemByOrderId(resetParameters.ReferenceId);

            if (container.PurchaseOrder.CardId.HasValue)
            {
                GetSelectedSupplierForContainer(container, container.PurchaseOrder.CardId.Value);
            }

            var accountSetting = GetDefaultAccounts();

            var bankAccountLookup = this.PresentationLookupService.GetDetailAccountLookupsBySubAccountTypes(new[] { SubAccountType.Bank, SubAccountType.CreditCard });
            // First throws InvalidOperationException when no PayBillPayingAccount default exists.
            // BankAccount stays null when that account is not in the bank and credit card lookup.
            var defaultPayingAccount = accountSetting.First(accountSetting1 => accountSetting1.SettingType == DefaultAccountSettingType.PayBillPayingAccount);
            container.BankAccount = bankAccountLookup.FirstOrDefault(x => x.Id == defaultPayingAccount.AccountId);

            var defaultElectronicAccount = accountSetting.FirstOrDefault(accountSetting1 => accountSetting1.SettingType == DefaultAccountSettingType.DefaultElectronicPaymentBankAccount);
            // The electronic account is only set for a non-zero default account id, and First
            // throws when that account is missing from the bank and credit card lookup.
            if (defaultElectronicAccount != null && defaultElectronicAccount.AccountId.HasValue && defaultElectronicAccount.AccountId.Value != 0)
            {
                container.ElectronicPaymentAccount = bankAccountLookup.First(x => x.Id == defaultElectronicAccount.AccountId);
            }
            // For an existing order, item lines get account ids from their items, and
            // HasNonInventoriedItem records whether any line's item id fails
            // IsItemExistIsInventoriedItem.
            if (isFromMemoization && container.PurchaseOrder.Lines != null)
            {
                SetupLinesAccountId(container.PurchaseOrder);

                container.HasNonInventoriedItem = container.PurchaseOrder.Lines.OfType<IPurchaseOrderItemLine>().Any(l => l.ItemId.HasValue && !this.ItemService.IsItemExistIsInventoriedItem(l.ItemId.Value));
            }

            // One blank receive-item line is prepared for each order line of any kind, freight
            // lines included.
            if (container.PurchaseOrder.Lines != null && container.PurchaseOrder.Lines.Any())
            {
                var newReceiveItemLines = new List<IReceiveItemEventLine>();
                container.PurchaseOrder.Lines.ForEach(l => newReceiveItemLines.Add(ReceiveItemEventService.GetNewLine()));

                container.NewReceiveItemLines = newReceiveItemLines;
            }

            return result;
        }

        /// <summary>
        /// Turned into a list so callers can search the settings several times without querying
        /// again.
        /// </summary>
        private IList<IDefaultAccountSetting> GetDefaultAccounts()
        {
            return DefaultAccountSettingsService.GetDefaultAccounts().ToList();
        }

        /// <summary>
        /// Groups item lines by ItemId so each item is fetched once. Lines get the item's
        /// inventoried account when the item is inventoried and its buying account otherwise. Lines
        /// without an item id, or whose item is not found, keep their account.
        /// </summary>
        private void SetupLinesAccountId(IPurchaseOrder order)
        {
            if (order.Lines.OfType<IPurchaseOrderItemLine>().Any())
            {
                var lineGroupedItems = order.Lines.OfType<IPurchaseOrderItemLine>().GroupBy(l => l.ItemId);

                foreach (var item in lineGroupedItems)
                {
                    if (item.Key.HasValue)
                    {
                        var currentItem = this.ItemService.GetItemById(item.Key.Value);
                        if (currentItem != null)
                        {
                            foreach (var line in item)
                            {
                                line.AccountId = currentItem.IsInventoried ? currentItem.InventoriedAcctId : currentItem.BuyAcctId;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the card as a supplier. When it is not one, SelectedSupplier becomes null and the
        /// summaries and currency details are left as they were. A supplier without an assigned
        /// currency is looked up with currency id 0.
        /// </summary>
        private void GetSelectedSupplierForContainer(IReceiveItemsContainer container, int supplierId)
        {
            container.SelectedSupplier = this.CardService.GetItemById(supplierId) as ISupplier;
            if (container.SelectedSupplier != null)
            {
                container.OrderAndQuoteSummaries = this.PresentationPurchasesService.GetPurchaseOrderAndQuoteSummary(supplierId);
                var assignedCurrencyId = container.SelectedSupplier.AssignedCurrencyId.HasValue ? container.SelectedSupplier.AssignedCurrencyId.Value : 0;
                container.SupplierAssignedCurrencyLookup = this.PresentationLookupService.GetCurrencyLookupById(assignedCurrencyId);
                container.SupplierAssingedCurrency = CurrencyService.GetItemById(assignedCurrencyId);
            }
        }
    }
}
