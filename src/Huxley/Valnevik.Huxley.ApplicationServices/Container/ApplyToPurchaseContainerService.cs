/*
 * Loads, builds and saves a container that applies a settle-purchase-return event against a
 * purchase, optionally creating a finance charge and discount purchase events alongside it. Three
 * entry points fill the container: by id, as a reversal of an existing event, or as a new event
 * linked to a purchase id; each ends in SetupContainer, which attaches the linked purchase, the
 * validation rules and the financially-editable flag. Saving goes through PerformProcessing:
 * validation first, then the finance charge, then one discount purchase event plus its own settle
 * event per discount entry, and finally the main settle event, with changes submitted only when
 * that last update has no errors. Entity services are created lazily and cached in fields for the
 * life of the instance.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Entities;
using Enumerable = System.Linq.Enumerable;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Utilities.Context;

#endregion

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Registered under IApplyToPurchaseContainerService for all product codes and compliance
    /// regions, and exposed as an endpoint of that same contract.
    /// </summary>
    [RegisterProfiledType(typeof(IApplyToPurchaseContainerService), ProductCode.All, ComplianceRegion.All)]
    [EndpointContractAttribute(typeof(IApplyToPurchaseContainerService))]
    public class ApplyToPurchaseContainerService : ObjectContainerBusinessServiceBase<ApplyToPurchaseContainer, IApplyToPurchaseContainer>, IApplyToPurchaseContainerService
    {
        /// <summary>
        /// Each service field starts null and is filled by its matching Get...Service accessor on
        /// first use, so later calls on this instance reuse the same service object.
        /// </summary>
        private ISAPIPayBillEventService _payBillEventService;
        private ISAPIPurchaseEventService _purchaseEventService;
        private ISAPIPurchaseOrderService _purchaseOrderService;
        private ISAPIAccountService _accountService;
        private ISAPITaxCodeService _taxCodeService;
        private ISAPISettlePurchaseReturnEventService _settlePurchaseReturnEventService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplyToPurchaseContainerService"/> class.
        /// </summary>
        public ApplyToPurchaseContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        /// <summary>
        /// Sets up the composite object.
        /// </summary>
        /// <param name="composite">The composite.</param>
        protected override void SetupCompositeObject(CompositeObjectBase<ApplyToPurchaseContainer> composite)
        {
            // Base setup runs before the default accounts and the currency, vendor,
            // expense-account, memo and finance-charge tax-code sets are attached to the
            // composite.
            base.SetupCompositeObject(composite);

            SetDefaultAccounts(composite);

            SetLookupValues(composite, SetType.Currency);
            SetReferenceValues(composite, SetType.SettledPurchaseVendors);
            SetReferenceValues(composite, SetType.ExpenseAccountsEditable);
            SetLookupValues(composite, SetType.PredefinedMemo);
            SetLookupValues(composite, SetType.FinanceChargeTaxCodes);
        }

        /// <summary>
        /// Sets the container object based on the specified object id.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="id">The object id.</param>
        protected override void SetupContainerObjectById(ApplyToPurchaseContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);
            // The same id is used to fetch the settle-purchase-return event, so the id here
            // identifies that event; SetupContainer reads the event and needs it set first.
            container.SettleEvent = GetSettlePurchaseReturnEventService().GetItemById(id);
            SetupContainer(container);
        }


        /// <summary>
        /// Loads the existing composite, then swaps its settle event for the reversal the service
        /// builds from it. Returns null when no composite is found or its container is not an
        /// ApplyToPurchaseContainer.
        /// </summary>
        public ICompositeObject<IApplyToPurchaseContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
        {
            var composite = GetCompositeObjectById(objectSetVersions, id);
            if (composite == null)
            {
                return null;
            }

            var container = composite.ObjectContainer as ApplyToPurchaseContainer;
            if (container == null)
            {
                return null;
            }

            var settlePayService = GetSettlePurchaseReturnEventService();
            // After this the container holds the reversing event rather than the loaded one, and
            // NextEventId supplies a fresh event number for it.
            container.SettleEvent = settlePayService.GetReversal(container.SettleEvent);
            container.NextEventId = settlePayService.GetNextEventId();

            SetupContainer(container);
            return composite;
        }

        /// <summary>
        /// Completes a container whose SettleEvent is already set, as every entry point does before
        /// calling it.
        /// </summary>
        protected void SetupContainer(ApplyToPurchaseContainer container)
        {
            // The linked purchase is loaded only when the settle event references one; otherwise
            // LinkedPurchase is left as it was.
            if (container.SettleEvent.PurchaseEventId.HasValue)
            {
                container.LinkedPurchase = GetPurchaseEventService().GetItemById(container.SettleEvent.PurchaseEventId.Value);
            }

            container.IsFinanciallyEditable = GetSettlePurchaseReturnEventService().IsFinanciallyEditable(container.SettleEvent);
            // Rules come from the pay-bill event service but are requested for the
            // settle-purchase-return event type, and are copied into a list.
            container.EventValidationRule = GetPayBillEventService().GetValidationRules(typeof(ISettlePurchaseReturnEvent)).ToList();
            container.IsFinanciallyEditable = container.SettleEvent == null || GetSettlePurchaseReturnEventService().IsFinanciallyEditable(container.SettleEvent);
        }

        /// <summary>
        /// Builds a blank composite and seeds a new settle event from the purchase with the given
        /// id, plus a blank purchase-event line for the finance charge. Returns null when the
        /// composite or its container cannot be obtained.
        /// </summary>
        public ICompositeObject<IApplyToPurchaseContainer> GetNewCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int linkPurchaseId)
        {
            var composite = GetCompositeObjectNewContainer(objectSetVersions);
            if (composite == null)
            {
                return null;
            }

            var container = composite.ObjectContainer as ApplyToPurchaseContainer;
            if (container == null)
            {
                return null;
            }

            var linkedPurchase = GetPurchaseEventService().GetItemById(linkPurchaseId);
            container.SettleEvent = GetSettlePurchaseReturnEventService().GetNewItem(linkedPurchase);
            container.FinanceChargeLine = GetSettlePurchaseReturnEventService().GetNewPurchaseEventLine();
            container.NextEventId = GetSettlePurchaseReturnEventService().GetNextEventId();
            SetupContainer(container);
            return composite;
        }

        private ISAPIPayBillEventService GetPayBillEventService()
        {
            // The null-coalescing assignment returns the cached service, or creates it, stores it
            // and returns it in one expression; the accessors below work the same way.
            return _payBillEventService ?? (_payBillEventService = CreateService<ISAPIPayBillEventService>());
        }

        private ISAPIPurchaseEventService GetPurchaseEventService()
        {
            return _purchaseEventService ?? (_purchaseEventService = CreateService<ISAPIPurchaseEventService>());
        }

        private ISAPIPurchaseOrderService GetPurchaseOrderService()
        {
            return _purchaseOrderService ?? (_purchaseOrderService = CreateService<ISAPIPurchaseOrderService>());
        }

        private ISAPIAccountService GetAccountService()
        {
            return _accountService ?? (_accountService = CreateService<ISAPIAccountService>());
        }

        private ISAPITaxCodeService GetTaxCodeService()
        {
            return _taxCodeService ?? (_taxCodeService = CreateService<ISAPITaxCodeService>());
        }

        private ISAPISettlePurchaseReturnEventService GetSettlePurchaseReturnEventService()
        {
            return _settlePurchaseReturnEventService ?? (_settlePurchaseReturnEventService = CreateService<ISAPISettlePurchaseReturnEventService>());
        }

        protected override void PreValidateContainer(IApplyToPurchaseContainer container)
        {
            if (container.SettleEvent == null)
            {
                // Rejects the container up front, naming the "container" parameter, when it
                // carries no settle event.
                throw new ArgumentException("You must provide an Settle Purchase Event to process", "container");
            }
        }

        /// <summary>
        /// Performs the processing of the container.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="context">The context.</param>
        /// <param name="container">The container.</param>
        /// <param name="ignoreWarnings">Whether warnings are ignored.</param>
        /// <returns>The validation results.</returns>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IApplyToPurchaseContainer container, bool ignoreWarnings)
        {
            var payment = container.SettleEvent;
            if (payment == null)
            {
                // No settle event means nothing is validated or saved and no results are returned.
                return Enumerable.Empty<IValidationResult>();
            }

            var results = ValidateObject(container.SettleEvent, session, context).ToList();

            // Any validation error stops processing before any finance charge, discount or settle
            // event is written.
            if (results.Any(x => x.Severity == Severity.Error))
            {
                return results;
            }

            //If we are not ignoring warnings, return them so the client can display and have the user resolve each.
            if (!ignoreWarnings && results.Any(x => x.Severity == Severity.Warning && x.Code != ValidationCodes.UpdatedToLatestExchangeRate))
            {
                // A warning with code UpdatedToLatestExchangeRate does not count here, so a result
                // list holding only that warning goes on to save even when warnings are not
                // ignored.
                return results;
            }

            // The finance charge and discounts are saved first because SaveFinanceCharge links a
            // line of the settle event to the new charge and sets its CategoryId, and both must be
            // in place before the settle event is updated below.
            SaveFinanceCharge(container);
            SaveDiscount(container);
            // The update hands back the stored settle event through the out parameter, and the
            // container is pointed at that returned instance.
            results = UpdateServiceObject<ISAPISettlePurchaseReturnEventService, ISettlePurchaseReturnEvent>(payment, out payment).ToList();
            container.SettleEvent = payment;

            //Only submit the changes when updating the object produced no errors.
            if (results.All(v => v.Severity != Severity.Error))
            {
                ((ISubmittableContext)session).SubmitChanges();
            }

            // Only the update's results are returned here; validation warnings gathered earlier
            // are dropped once saving has gone ahead.
            return results;
        }

        /// <summary>
        /// Runs only when isFinanceChargeRequired is set; builds a finance-charge purchase event
        /// from the container's fields, inserts it and links it to the settle event.
        /// </summary>
        protected void SaveFinanceCharge(IApplyToPurchaseContainer container)
        {
            if (container != null && container.isFinanceChargeRequired)
            {
                IPurchaseEvent transaction = GetPurchaseEventService().GetNewFinanceCharge();

                // Only the date part is kept for the finance charge, whereas discounts take
                // DateOccured unchanged.
                transaction.DateOccurred = container.DateOccured.Date;
                transaction.AccountId = container.AccountId;
                transaction.Memo = container.Memo;
                transaction.CategoryId = container.CategoryId;
                // Card and currency come from the settle event, so the charge shares the payment's
                // vendor, currency and exchange rate.
                transaction.CardId = container.SettleEvent.CardId;
                transaction.Properties.Add(container.CreatedByScreen.Key, container.CreatedByScreen.Value);
                transaction.Properties.Add(container.IsTaxInclusiveOnScreen.Key, container.IsTaxInclusiveOnScreen.Value);

                transaction.ForeignCurrencyId = container.SettleEvent.ForeignCurrencyId;
                transaction.ForeignCurrencyCode = container.SettleEvent.ForeignCurrencyCode;
                transaction.CurrencyExchangeRate = container.SettleEvent.CurrencyExchangeRate;

                IPurchaseEventLine expenseLine = GetPurchaseEventService().GetNewLine();
                expenseLine.Amount.Value = container.LineAmount;
                expenseLine.AmountForeign = container.LineAmountForeign;
                expenseLine.AccountId = container.LineAccountId;
                transaction.Lines.Add(expenseLine);

                //Begin get tax code
                ITaxCode taxCode = null;
                // A tax code is looked up only when the line has a non-zero account that itself
                // carries a tax code; in every other case SetTax receives a null tax code.
                if (expenseLine.AccountId.HasValue && expenseLine.AccountId.Value != 0)
                {
                    var lineAccount = GetAccountService().GetItemById(expenseLine.AccountId.Value);
                    if (lineAccount != null && lineAccount.TaxCodeId.HasValue)
                    {
                        taxCode = GetTaxCodeService().GetItemById(lineAccount.TaxCodeId.Value);
                    }
                }

                // SetTax is given the position of the expense line within the transaction's lines.
                int newLineIndex = transaction.Lines.IndexOf(expenseLine);

                // SetTax returns the transaction, which replaces the local one before it is
                // inserted.
                transaction = GetPurchaseEventService().SetTax(transaction, newLineIndex, taxCode, container.LineAmount);
                var finCharge = GetPurchaseEventService().InsertItem(transaction);

                // Only the first settle line whose PurchaseEventId is still new is pointed at the
                // inserted finance charge's id; when none exists, the charge is saved but no line
                // references it.
                var newPayLine = container.SettleEvent.Lines.OfType<ISettlePurchaseReturnToPurchaseEventLine>().FirstOrDefault(x => x.PurchaseEventId.IsNew());
                if (newPayLine != null)
                {
                    newPayLine.PurchaseEventId = finCharge.Id;
                }

                // The settle event takes its category from the inserted charge, and the charge is
                // kept on the container for the caller.
                container.SettleEvent.CategoryId = finCharge.CategoryId;
                container.FinanceCharge = finCharge;
            }
        }

        /// <summary>
        /// Each DiscountList entry maps a source id to a pair of discount amount and register type;
        /// entries for purchase events and purchase orders produce a discount purchase event plus
        /// its own settle event, and any other register type is skipped.
        /// </summary>
        protected void SaveDiscount(IApplyToPurchaseContainer container)
        {
            if (container == null || container.DiscountList == null || container.DiscountList.Count <= 0)
            {
                return;
            }

            foreach (KeyValuePair<int, KeyValuePair<decimal, PurchaseRegisterType>> kvpSourceId in container.DiscountList)
            {
                IPurchaseEvent discountEvent;
                // Worked out before branching and passed to GetSettledDiscount, where it chooses
                // between a purchase-order line and a purchase-event line.
                var isOrder = kvpSourceId.Value.Value == PurchaseRegisterType.PurchaseOrder;
                if (kvpSourceId.Value.Value == PurchaseRegisterType.PurchaseEvent)
                {
                    var sourcePurchaseEvent = GetPurchaseEventService().GetItemById(kvpSourceId.Key);
                    discountEvent = GetPurchaseEventService().GetNewDiscount(sourcePurchaseEvent, kvpSourceId.Value.Key);
                    // With CardName "Vendor A" and source event id "00042" the memo reads "Vendor
                    // A: Discounts on 00042".
                    discountEvent.Memo = string.Format("{0}: Discounts on {1}", container.CardName, sourcePurchaseEvent.EventId);
                }
                else if (kvpSourceId.Value.Value == PurchaseRegisterType.PurchaseOrder)
                {
                    var sourcePurchaseOrder = GetPurchaseOrderService().GetItemById(kvpSourceId.Key);
                    // When the purchase order is not found, its event id in the memo is an empty
                    // string.
                    var eventID = sourcePurchaseOrder != null ? sourcePurchaseOrder.EventId : "";
                    discountEvent = GetPurchaseEventService().GetNewDiscount(sourcePurchaseOrder, kvpSourceId.Value.Key);
                    discountEvent.Memo = string.Format("{0}: Discounts on {1}", container.CardName, eventID);
                }
                else
                {
                    continue;
                }
                // Both discount properties are copied from the container just as on the finance
                // charge.
                discountEvent.DateOccurred = container.DateOccured;
                discountEvent.Properties.Add(container.CreatedByScreen.Key, container.CreatedByScreen.Value);
                discountEvent.Properties.Add(container.IsTaxInclusiveOnScreen.Key, container.IsTaxInclusiveOnScreen.Value);

                // When the insert returns null, the discount is neither added to the print list
                // nor given a settle event.
                discountEvent = GetPurchaseEventService().InsertItem(discountEvent);
                if (discountEvent != null)
                {
                    AddDiscountToPrintList(container, discountEvent);
                    // Each discount's settle event is inserted here on its own, separately from
                    // the container's main settle event.
                    GetSettlePurchaseReturnEventService().InsertItem(GetSettledDiscount(discountEvent, container, isOrder, kvpSourceId.Key));
                }
            }
        }

        /// <summary>
        /// Builds a settle event mirroring the discount's account, category, card, date and
        /// currency, marks it with the IsDiscount property, and adds one line tied back to the
        /// source purchase or order by sourceId.
        /// </summary>
        protected ISettlePurchaseReturnEvent GetSettledDiscount(IPurchaseEvent discountEvent, IApplyToPurchaseContainer container,
            bool isOrder, int sourceId)
        {
            //Create the settle event for the discount event we received.
            ISettlePurchaseReturnEvent settleEvent = GetSettlePurchaseReturnEventService().GetNewItem(discountEvent);

            settleEvent.AccountId = discountEvent.AccountId;
            // When the discount has no EventId yet, the memo falls back to the container's
            // TransactionsAutoIncrement value.
            settleEvent.Memo = string.Format("{0}: Debit from {1}", container.CardName, string.IsNullOrEmpty(discountEvent.EventId) ? container.TransactionsAutoIncrement : discountEvent.EventId);
            settleEvent.CategoryId = discountEvent.CategoryId;
            settleEvent.CardId = discountEvent.CardId;
            settleEvent.DateOccurred = discountEvent.DateOccurred;
            settleEvent.ForeignCurrencyId = discountEvent.ForeignCurrencyId;
            settleEvent.ForeignCurrencyCode = discountEvent.ForeignCurrencyCode;
            settleEvent.CurrencyExchangeRate = discountEvent.CurrencyExchangeRate;
            settleEvent.Properties.Add(container.DiscountCreatedByScreen.Key, container.DiscountCreatedByScreen.Value);
            settleEvent.Properties.Add("IsDiscount", new PropertyObject(true));

            ISettlePurchaseReturnEventLineBase purchaseToLine;
            // A purchase order source gets a purchase-order line carrying PurchaseOrderId; any
            // other source gets a purchase-event line carrying PurchaseEventId.
            if (isOrder)
            {
                //If we are settling a PO.
                purchaseToLine = GetSettlePurchaseReturnEventService().GetNewPurchaseOrderLine();
                ((ISettlePurchaseReturnToPurchaseOrderLine)purchaseToLine).PurchaseOrderId = sourceId;
            }
            else
            {
                purchaseToLine = GetSettlePurchaseReturnEventService().GetNewPurchaseEventLine();
                ((ISettlePurchaseReturnToPurchaseEventLine)purchaseToLine).PurchaseEventId = sourceId;
            }

            purchaseToLine.AccountId = discountEvent.AccountId;
            if (settleEvent.IsForeignPayment)
            {
                // Line amount is the allocated amount minus the discount's amount plus tax, with a
                // null foreign amount counted as zero. Example: allocated 120, amount 100, tax 10
                // gives 10 foreign; at rate 0.8 the local amount is 10 / 0.8 = 12.50, rounded to
                // two places away from zero, with a missing rate taken as 1.
                purchaseToLine.AmountForeign = discountEvent.AllocatedAmountForeign - ((discountEvent.AmountForeign ?? 0.0M) + discountEvent.EffectiveTaxAmountForeign);
                purchaseToLine.Amount.Value = decimal.Round(((purchaseToLine.AmountForeign ?? 0.0M) / (settleEvent.CurrencyExchangeRate ?? 1)), 2, MidpointRounding.AwayFromZero);
            }
            else
            {
                // Same difference in local currency, with no conversion or rounding.
                purchaseToLine.Amount.Value = discountEvent.AllocatedAmount.Value - (discountEvent.Amount.Value + discountEvent.EffectiveTaxAmount.Value);
            }

            settleEvent.Lines.Add(purchaseToLine);

            return settleEvent;
        }
        /// <summary>
        /// Creates the print list on first use, then appends the inserted discount.
        /// </summary>
        private void AddDiscountToPrintList(IApplyToPurchaseContainer container, IPurchaseEvent purchaseEvent)
        {
            if (container.DiscountPrintList == null)
            {
                container.DiscountPrintList = new List<IPurchaseEvent>();
            }

            container.DiscountPrintList.Add(purchaseEvent);
        }

        /// <summary>
        /// outContainer is the same object passed in, so anything set on it while processing, such
        /// as the settle event or finance charge, is visible to the caller.
        /// </summary>
        public bool ProcessContainerApplyToPurchase(IApplyToPurchaseContainer container, out IEnumerable<IValidationResult> results, out IApplyToPurchaseContainer outContainer)
        {
            bool result = ProcessContainer(container, out results);

            outContainer = container;

            return result;
        }

        /// <summary>
        /// Same as the overload above but without returning the validation results or success flag.
        /// </summary>
        public void ProcessContainerApplyToPurchase(IApplyToPurchaseContainer container, out IApplyToPurchaseContainer outContainer)
        {
            ProcessContainer(container);

            outContainer = container;
        }
    }
}
