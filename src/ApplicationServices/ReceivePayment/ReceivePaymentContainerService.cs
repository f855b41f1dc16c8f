/*
 * Builds, loads and saves a customer payment together with the finance charge, discounts,
 * surcharge receipt and merchant expense that go with it. Setup fills a container with lookups,
 * the payment, editability flags and per-sale discount summaries. Processing validates the payment
 * and turns sale-order lines into sale-event lines. It then saves the finance charge and discount
 * sales through SaveParts, updates the payment, and inserts the surcharge receipt and merchant
 * expense through PostProcessing. The session is submitted only when no error results. Ids
 * produced along the way are kept in instance fields, which the ProcessContainerRecPayment
 * overloads read after ProcessContainer returns, so both steps must run on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.Context;
using VALNEVIK.Huxley.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Container service for receive payments; most helper services are created per call through
    /// CreateService, while the payment service and the apply-to-sale service are cached on the
    /// instance.
    /// </summary>
    [RegisterProfiledType(typeof (IReceivePaymentContainerService))]
    [EndpointContract(typeof (IReceivePaymentContainerService))]
    public class ReceivePaymentContainerService :
        ObjectContainerBusinessServiceBase<ReceivePaymentContainer, IReceivePaymentContainer>,
        IReceivePaymentContainerService
    {
        /// <summary>
        /// Cached by GetReceivePaymentService so the many calls made during container setup share
        /// one service instance.
        /// </summary>
        private ISAPIReceivePaymentEventService _receivePaymentEventService;
        /// <summary>
        /// Sale event ids returned by SaveParts during processing; both ProcessContainerRecPayment
        /// overloads copy it into their result.
        /// </summary>
        private IEnumerable<int> _listToBePrinted;
        /// <summary>
        /// Id of the cash receipt inserted for the container's surcharge in PostProcessing; it is
        /// assigned only when a surcharge is present.
        /// </summary>
        private int? _surchargeCashEventId;
        /// <summary>
        /// Id of the cash payment inserted for the merchant expense in PostProcessing; it is
        /// assigned only when a merchant expense is present.
        /// </summary>
        private int? _merchantExpenseEventId;
        /// <summary>
        /// Created on first use by LocalApplyToSaleContainerService and reused for every later
        /// apply-to-sale call.
        /// </summary>
        private IApplyToSaleContainerService _applyToSaleContainerService;

        public ReceivePaymentContainerService(ICompanyFile cf) : base(cf)
        {
        }

        protected override void SetupCompositeObject(CompositeObjectBase<ReceivePaymentContainer> composite)
        {
            // Base setup runs first; user preferences, four lookup sets and the invoice category
            // reference set are then added on top of it.
            base.SetupCompositeObject(composite);
            SetUserPreferences(composite);
            SetLookupValues(composite, SetType.RoundingMode);
            SetLookupValues(composite, SetType.PaymentMethod);
            SetLookupValues(composite, SetType.CurrencySymbolPlacement);
            SetLookupValues(composite, SetType.IncomeAccounts);
            SetReferenceValues(composite, SetType.InvoiceCategory);
        }

        protected override void SetupContainerObjectById(ReceivePaymentContainer container, int id)
        {
            // ReceivePayment must be assigned before InitialiseContainerObject, which reads its Id
            // and Lines.
            base.SetupContainerObjectById(container, id);
            container.ReceivePayment = GetReceivePaymentService().GetItemById(id);
            InitialiseContainerObject(container);
        }

        public override void SetupContainerObjectNewContainer(ReceivePaymentContainer container)
        {
            base.SetupContainerObjectNewContainer(container);
            // A new container gets a fresh payment from the service and then the same derived
            // flags and summaries as a loaded one.
            container.ReceivePayment = GetReceivePaymentService().GetNewItem();
            InitialiseContainerObject(container);
        }

        private ISAPIReceivePaymentEventService GetReceivePaymentService()
        {
            // Assigns the field inside the null-coalescing expression, so the service is created
            // once and returned on every later call.
            return _receivePaymentEventService ?? (_receivePaymentEventService = CreateService<ISAPIReceivePaymentEventService>());
        }

        private ISAPISaleEventService GetSaleEventService()
        {
            return CreateService<ISAPISaleEventService>();
        }

        private ISAPICashReceiptEventService GetCashReceiptEventService()
        {
            return CreateService<ISAPICashReceiptEventService>();
        }

        private ISAPICashPaymentEventService GetCashPaymentEventService()
        {
            return CreateService<ISAPICashPaymentEventService>();
        }

        private ISAPISettleSaleReturnEventService GetSettleSaleReturnService()
        {
            return CreateService<ISAPISettleSaleReturnEventService>();
        }

        private IPresentationService GetPresentationService()
        {
            return CreateService<IPresentationService>();
        }

        private IPresentationLookupService GetPresentationLookupService()
        {
            return CreateService<IPresentationLookupService>();
        }

        private ICurrencyService GetCurrencyService()
        {
            return CreateService<ICurrencyService>();
        }

        private IPresentationSalesService GetPresentationSalesService()
        {
            return CreateService<IPresentationSalesService>();
        }

        private IAccountBalanceService GetAccountBalanceService()
        {
            return CreateService<IAccountBalanceService>();
        }

        protected override void PreValidateContainer(IReceivePaymentContainer container)
        {
            // Throws instead of returning a validation result, so a container with no payment
            // never reaches processing.
            if (container.ReceivePayment == null)
            {
                throw new ArgumentException("You must provide an Receive Payment to process", "container");
            }
        }

        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IReceivePaymentContainer container, bool ignoreWarnings)
        {
            // Uses the interface's payment; after a successful update this property is replaced
            // with the saved event.
            var receivePayment = container.ReceivePayment;
            if (receivePayment == null)
                return Enumerable.Empty<IValidationResult>();

            // Validation happens before anything is saved; returning early here leaves the
            // database untouched.
            var preValidationResults = ValidateObject(container.ReceivePayment, session, context).ToList();
            // Any error stops processing, whatever ignoreWarnings says.
            if (preValidationResults.Any(x => x.Severity == Severity.Error))
                return preValidationResults;
            // With ignoreWarnings false, a single warning and no errors returns just that warning
            // and saves nothing.
            if (!ignoreWarnings)
                if (preValidationResults.Any(x => x.Severity == Severity.Warning))
                    return preValidationResults;

            // Check if we received any sale order lines
            var saleOrderLines = receivePayment.Lines
                .Where(l => l is IReceivePaymentToSaleOrderLine)
                .Cast<IReceivePaymentToSaleOrderLine>().ToList();

            // Sale-order lines are only swapped when the order already has a sale event; other
            // order lines are saved as they are.
            if (saleOrderLines.Count > 0)
            {
                // Convert sale order lines to sale event lines
                var saleOrderIdList = saleOrderLines.Select(l => l.SaleOrderId).ToList();
                // Returns a map from sale order id to sale event id, looked up in one call for all
                // the order lines.
                var eventIdList = GetSaleEventService().GetSaleEventIdListBySourceSaleOrderIdList(saleOrderIdList);
                // The loop walks the separate saleOrderLines list, so removing from and adding to
                // receivePayment.Lines inside it does not disturb the enumeration.
                foreach (var rpsol in
                    from l in saleOrderLines
                    where eventIdList.ContainsKey(l.SaleOrderId)
                    select l
                ) {
                    // The replacement line copies description, account and amount, so the payment
                    // total is unchanged; it is added at the end of Lines rather than in the old
                    // line's place.
                    var rpsel = GetReceivePaymentService().GetNewSaleEventLine();
                    rpsel.SaleEventId = eventIdList[rpsol.SaleOrderId];
                    rpsel.Description = rpsol.Description;
                    rpsel.AccountId = rpsol.AccountId;
                    rpsel.Amount.Value = rpsol.Amount.Value;

                    receivePayment.Lines.Remove(rpsol);
                    receivePayment.Lines.Add(rpsel);
                }
            }

            // Save all parts
            _listToBePrinted = SaveParts(container);
            // Transfer this object
            IReceivePaymentEvent newReceivePaymentEvent;
            // Returns the update's validation results and hands back the saved event, which
            // PostProcessing needs for the final EventId and Id.
            var processValidationResults = UpdateServiceObject<ISAPIReceivePaymentEventService, IReceivePaymentEvent>(receivePayment, out newReceivePaymentEvent)
                .ToList();
            // Replacing the container's payment here is what lets the result methods report the
            // saved Id and EventId.
            container.ReceivePayment = newReceivePaymentEvent;
            // Do processes after the object is updated
            PostProcessing(container);

            // Warnings alone do not block the commit; only an error result stops SubmitChanges.
            if (processValidationResults.All(v => v.Severity != Severity.Error))
                session.SubmitChanges();
            return processValidationResults;
        }

        /// <summary>
        /// Saves the finance charge first and then each discount sale with its settle sale return,
        /// collecting the new sale event ids in that order for printing.
        /// </summary>
        public IEnumerable<int> SaveParts(IReceivePaymentContainer container)
        {
            var surcharge = container.financeCharge;
            var saleDiscounts = container.SaleDiscount;
            var receivePayment = container.ReceivePayment;
            var listOfSaleEventToPrint = new List<int>();

            var saleService = GetSaleEventService();

            // Save the finance charge.
            if (surcharge != null)
            {
                // The finance charge is inserted before the payment is updated, so a payment line
                // can refer to its real id.
                var newServiceCharge = saleService.InsertItem(surcharge);

                // Update the received payment.
                var rpsel = receivePayment.Lines.OfType<IReceivePaymentToSaleEventLine>().FirstOrDefault(x => x.SaleEventId.IsNew());
                if (rpsel != null)
                    rpsel.SaleEventId = newServiceCharge.Id;

                // Associate the finance charge with the receive payment
                receivePayment.CategoryId = surcharge.CategoryId;

                // Print the finance charge
                listOfSaleEventToPrint.Add(newServiceCharge.Id);
            }

            // Save individual discounts
            if (saleDiscounts != null && saleDiscounts.Any())
            {
                // Each dictionary key is a discount sale to insert, and its value names the sale
                // order or sale event that the discount settles.
                var settleSaleReturnService = GetSettleSaleReturnService();
                foreach(var discount in saleDiscounts)
                {
                    // The saved sale is passed on, so the settle sale return is built from stored
                    // values such as EventId and amounts.
                    var savedDiscounts = saleService.InsertItem(discount.Key);  //returns the saved sale discount
                    var discountAmount = discount.Value;
                    // Builds the settlement from the saved discount; the bool in discountAmount
                    // chooses between a sale-order line and a sale-event line.
                    var settledDiscount = GetSettledDiscount(savedDiscounts, container, discountAmount); 
                    settleSaleReturnService.InsertItem(settledDiscount);     // Save the settle sale return discount
                    //add to the list for printing
                    listOfSaleEventToPrint.Add(savedDiscounts.Id);
                }
            }

            // The list is empty when there is neither a finance charge nor any discount.
            return listOfSaleEventToPrint;
        }

        /// <summary>
        /// Runs after the payment update so the surcharge and expense can use the saved payment's
        /// EventId and Id.
        /// </summary>
        private void PostProcessing(IReceivePaymentContainer container)
        {
            var surcharge = container.Surcharge;
            if (surcharge != null)
            {
                var cashReceiptEventService = GetCashReceiptEventService();


                // Example: payment EventId "12345" gives surcharge EventId "12345S"; when the id
                // has 13 or more characters the surcharge keeps its own EventId.
                if (container.ReceivePayment.EventId.Length < 13)
                    surcharge.EventId = container.ReceivePayment.EventId + "S";

                // Appends " on " plus the payment's EventId to whatever memo the surcharge already
                // has.
                surcharge.Memo += $" on {container.ReceivePayment.EventId}";
                surcharge.CustomerPaymentId = container.ReceivePayment.Id;


                // Stores the new receipt id so the result objects can return it to the caller.
                _surchargeCashEventId = cashReceiptEventService.InsertItem(surcharge).Id;
            }

            if (container.MerchantExpense != null)
            {
                var cashPaymentEventService = GetCashPaymentEventService();

                // TrimStart removes every leading 'C' or 'R' in any order, so "RC10" with expense
                // id "X" becomes "10X".
                container.MerchantExpense.EventId = container.ReceivePayment.EventId.TrimStart(new char[] { 'C', 'R' }) + container.MerchantExpense.EventId;
                // The memo gets a space and the payment's EventId added to its existing text.
                container.MerchantExpense.Memo = container.MerchantExpense.Memo + " " + container.ReceivePayment.EventId;
                container.MerchantExpense.CustomerPaymentId = container.ReceivePayment.Id;


                // Stores the new cash payment id for the result objects.
                _merchantExpenseEventId = cashPaymentEventService.InsertItem(container.MerchantExpense).Id;
            }
        }

        /// <summary>
        /// Returns ProcessContainer's success flag and bundles its validation results with the ids
        /// saved during processing.
        /// </summary>
        public bool ProcessContainerRecPayment(IReceivePaymentContainer container, out IReceivePaymentContainerResultWithValidation result)
        {
            IEnumerable<IValidationResult> validationResults;
            var ProcessResult = ProcessContainer(container, out validationResults);
            var savedResult = new ReceivePaymentContainerResultWithValidation()
            {
                ValidationResults = validationResults,
                ListOfSaleEventToPrint = _listToBePrinted,
                SurchargeCashReceiptEventId = _surchargeCashEventId,
                MerchantExpenseEventId = _merchantExpenseEventId
            };

            // Saved ids are reported only when the payment is no longer new, that is, after a
            // successful save.
            if (container.ReceivePayment != null && !container.ReceivePayment.IsNew)
            {
                savedResult.SavedReceivePaymentId = container.ReceivePayment.Id;
                savedResult.SavedReceivePaymentEventId = container.ReceivePayment.EventId;
            }
            result = savedResult;
            return ProcessResult;
        }


        /// <summary>
        /// Same as the other overload but without validation results or a success flag.
        /// </summary>
        public void ProcessContainerRecPayment(IReceivePaymentContainer container, out IReceivePaymentContainerResult result)
        {
            ProcessContainer(container);

            var savedResult = new ReceivePaymentContainerResult
            {
                ListOfSaleEventToPrint = _listToBePrinted,
                SurchargeCashReceiptEventId = _surchargeCashEventId,
                MerchantExpenseEventId = _merchantExpenseEventId,
            };

            if (container.ReceivePayment != null && !container.ReceivePayment.IsNew)
            {
                savedResult.SavedReceivePaymentId = container.ReceivePayment.Id;
                savedResult.SavedReceivePaymentEventId = container.ReceivePayment.EventId;
            }
            result = savedResult;
        }

        /// <summary>
        /// Builds a settle sale return from a saved discount sale. The header copies account,
        /// category, card, date and currency, and there is one line whose target depends on kvp.
        /// The line amount is the allocated amount minus the amount plus effective tax: allocated
        /// 100, amount 90 and tax 9 give 1.
        /// </summary>
        public ISettleSaleReturnEvent GetSettledDiscount(ISaleEvent source, IReceivePaymentContainer container, KeyValuePair<int,bool> kvp)
        {
            //create the SettleSaleReturn
            ISAPISettleSaleReturnEventService SettleSaleReturnEventService = GetSettleSaleReturnService();
            // Created from the source sale, and the fields below are then overwritten with the
            // source's values.
            ISettleSaleReturnEvent settleSaleReturn = SettleSaleReturnEventService.GetNewItem(source);

            settleSaleReturn.AccountId = source.AccountId;
            // SettleMemoText is a format string; {0} receives the card name and {1} the discount
            // sale's EventId.
            settleSaleReturn.Memo = string.Format(container.SettleMemoText, container.CardName, source.EventId);
            settleSaleReturn.CategoryId = source.CategoryId;
            settleSaleReturn.CardId = source.CardId;
            settleSaleReturn.DateOccurred = source.DateOccurred;
            // Records the settle window id under the created-by-screen property key.
            settleSaleReturn.Properties.Add(container.BUSINESSEVENTPROPERTY_CREATEDBYSCREEN,
                                           new PropertyObject(container.SettleReturnsandCreditsWindowID));

            settleSaleReturn.ForeignCurrencyId =  source.ForeignCurrencyId;
            settleSaleReturn.ForeignCurrencyCode = source.ForeignCurrencyCode;
            settleSaleReturn.CurrencyExchangeRate = source.CurrencyExchangeRate;

            ISettleSaleReturnEventLineBase settleSaleReturnEventLineBase;
            // True means kvp.Key is a sale order id; false means it is a sale event id.
            if (kvp.Value)
            {
                settleSaleReturnEventLineBase = SettleSaleReturnEventService.GetNewSaleOrderLine();
                ((ISettleSaleReturnToSaleOrderLine) settleSaleReturnEventLineBase).SaleOrderId = kvp.Key;
            }
            else
            {
                settleSaleReturnEventLineBase = SettleSaleReturnEventService.GetNewSaleEventLine();
                ((ISettleSaleReturnToSaleEventLine)settleSaleReturnEventLineBase).SaleEventId = kvp.Key;
            }

            settleSaleReturnEventLineBase.AccountId = source.AccountId;

            //Please keep the reference for allocated amount as this is part of BR for recomputation of the settle discount amount
            if (settleSaleReturn.IsForeignPayment)
            {
                // Null AmountForeign counts as zero; with allocated 110, amount 100 and tax 5 the
                // foreign amount is 5.
                settleSaleReturnEventLineBase.AmountForeign = source.AllocatedAmountForeign - (source.AmountForeign.GetValueOrDefault() + source.EffectiveTaxAmountForeign);
                // The local amount is the foreign amount divided by the exchange rate, with null
                // as 1, rounded to 2 places: 5 at rate 0.8 gives 6.25.
                settleSaleReturnEventLineBase.Amount.Value = RoundingUtility.Round(settleSaleReturnEventLineBase.AmountForeign.GetValueOrDefault(0) / settleSaleReturn.CurrencyExchangeRate.GetValueOrDefault(1), 2);
            }
            else
            {
                // Local-currency payments compute the amount directly, without rounding.
                settleSaleReturnEventLineBase.Amount.Value = source.AllocatedAmount.Value - (source.Amount.Value + source.EffectiveTaxAmount.Value);
            }

            // The settlement always carries exactly this one line.
            settleSaleReturn.Lines.Add(settleSaleReturnEventLineBase);
            return settleSaleReturn;
        }

        #region IApplyToSaleContainerService

        /// <summary>
        /// Created on first access and held in the field, so every apply-to-sale call uses the same
        /// service.
        /// </summary>
        protected IApplyToSaleContainerService LocalApplyToSaleContainerService
        {
            get
            {
                if (_applyToSaleContainerService == null)
                {
                    _applyToSaleContainerService = CreateService<ApplyToSaleContainerService>();
                }

                return _applyToSaleContainerService;
            }
        }

        protected IApplyToSaleContainer GetNewApplyToSaleContainer()
        {
            return new ApplyToSaleContainer();
        }

        /// <summary>
        /// Reuses one internal container and sets each settle sale return on it in turn. Processing
        /// stops at the first failure, and results then holds that call's output. An empty list
        /// returns true with an empty results list.
        /// </summary>
        public bool ProcessContainerApplyToSale(IReceivePaymentContainer container, out IEnumerable<IValidationResult> results)
        {
            var internalContainer = GetNewApplyToSaleContainer();
            results = new List<IValidationResult>();
            
            bool status = true;

                // Each call to ProcessContainer replaces results, so after success the caller sees
                // only the last event's results.
                foreach (var settleSaleReturnEvent in container.SettleSaleReturnEventList)
                {
                    internalContainer.SettleSaleReturnEvent = settleSaleReturnEvent; 
                    // Process the container
                    status = status && ((IApplyToSaleContainerService) LocalApplyToSaleContainerService).ProcessContainer(internalContainer, out results);

                    // Returns false at once, so later settle sale returns in the list are not
                    // processed.
                    if (!status)
                    {
                        return status;
                    }
                }

            return status;
        }

        /// <summary>
        /// Processes every settle sale return in turn and ignores each outcome.
        /// </summary>
        public void ProcessContainerApplyToSale(IReceivePaymentContainer container)
        {
            var internalContainer = GetNewApplyToSaleContainer();

            foreach (var settleSaleReturnEvent in container.SettleSaleReturnEventList)
            {
                internalContainer.SettleSaleReturnEvent = settleSaleReturnEvent;
                // Process the container
                ((IApplyToSaleContainerService) LocalApplyToSaleContainerService).ProcessContainer(internalContainer);
            }
        }
        #endregion

        /// <summary>
        /// Loads the composite and replaces its payment with the service's reversal of it; returns
        /// null when nothing is found or the container is not a ReceivePaymentContainer.
        /// </summary>
        public ICompositeObject<IReceivePaymentContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
        {
            var compositeObject = GetCompositeObjectById(objectSetVersions, id);
            if (compositeObject == null)
                return null;

            var objectContainer = compositeObject.ObjectContainer as ReceivePaymentContainer;
            if (objectContainer == null)
                return null;

            // Only the payment is swapped; the flags and summaries set when the container was
            // loaded stay as they were.
            compositeObject.ObjectContainer.ReceivePayment = GetReceivePaymentService().GetReversal(compositeObject.ObjectContainer.ReceivePayment);

            return compositeObject;
        }

        /// <summary>
        /// Creates a new composite and fills it with data for the given card, returning null in the
        /// same cases as the reversal lookup.
        /// </summary>
        public ICompositeObject<IReceivePaymentContainer> GetNewContainerObjectForCard(IEnumerable<IObjectSetVersion> objectSetVersions, int cardId)
        {
            var compositeObject = GetCompositeObjectNewContainer(objectSetVersions);
            if (compositeObject == null)
                return null;

            var objectContainer = compositeObject.ObjectContainer as ReceivePaymentContainer;
            if (objectContainer == null)
                return null;

            InitialiseContainerObjectForCard(objectContainer, cardId);
            return compositeObject;
        }

        /// <summary>
        /// Fills the editability flags, new-item templates, reconciliation status and a discount
        /// summary for each linked sale event or sale order. Dictionary.Add throws on a repeated
        /// key, so two lines with the same sale event or sale order id would fail here.
        /// </summary>
        private void InitialiseContainerObject(ReceivePaymentContainer container)
        {
            container.IsFinanciallyEditable = GetReceivePaymentService().IsFinanciallyEditable(container.ReceivePayment);
            container.IsFinanciallyDeletable = GetReceivePaymentService().IsFinanciallyDeletable(container.ReceivePayment);
            container.NewFinanceChargeLine = GetReceivePaymentService().GetNewSaleEventLine();
            container.NextEventId = GetReceivePaymentService().GetNextEventId();
            container.NewPaymentDetails = GetReceivePaymentService().GetNewPaymentDetails();
            container.NewSaleEvent = GetSaleEventService().GetNewFinanceCharge();
            container.NewSaleEventLine = GetSaleEventService().GetNewLine();
            container.IsLinkedToConvertedDeposit = GetReceivePaymentService().IsLinkedToConvertedDeposit(container.ReceivePayment);
            // One status lookup gives both the reconciled and the approved-match flags through
            // HasFlag.
            var statusFlags = this.GetPresentationService().GetBusinessEventApprovedReconciledStatus(container.ReceivePayment.Id);
            container.IsBusinessEventReconciled = statusFlags.HasFlag(BusinessEventApprovedReconciledStatus.Reconciled);
            container.IsApprovedMatchTransaction = statusFlags.HasFlag(BusinessEventApprovedReconciledStatus.ApprovedMatch);
            // Both dictionaries are replaced on every call, so summaries from an earlier load
            // never carry over.
            container.SaleEventDiscountSummaries = new Dictionary<int, ISaleDiscountSummary>();
            container.SaleOrderDiscountSummaries = new Dictionary<int, ISaleDiscountSummary>();
            // Null Lines leaves both dictionaries empty.
            if (container.ReceivePayment.Lines != null)
            {
                // ToList takes a copy to use ForEach; a return inside the lambda skips only the
                // current line.
                container.ReceivePayment.Lines.ToList().ForEach(i =>
                {
                    if (i is ReceivePaymentToSaleEventLine)
                    {
                        var saleEvent = i as ReceivePaymentToSaleEventLine;

                        // Lines without a sale event id get no summary.
                        if (!saleEvent.SaleEventId.HasValue)
                            return;

                        var discountSummary = this.GetPresentationSalesService()
                            .GetSaleEventDiscountById(saleEvent.SaleEventId.Value);

                        // Keyed by sale event id so a caller can look up the discount for each
                        // line.
                        container.SaleEventDiscountSummaries.Add(saleEvent.SaleEventId.Value, discountSummary);
                    }
                    else if (i is ReceivePaymentToSaleOrderLine)
                    {
                        var saleOrder = i as ReceivePaymentToSaleOrderLine;

                        // Lines without a sale order id are skipped in the same way.
                        if (!saleOrder.SaleOrderId.HasValue)
                            return;

                        var discountSummary = this.GetPresentationSalesService()
                            .GetSaleOrderDiscountById(saleOrder.SaleOrderId.Value);

                        container.SaleOrderDiscountSummaries.Add(saleOrder.SaleOrderId.Value, discountSummary);
                    }
                });
            }
        }

        /// <summary>
        /// Sets the card's unpurged transaction ids, the new finance charge templates and the
        /// card's sale summary.
        /// </summary>
        private void InitialiseContainerObjectForCard(ReceivePaymentContainer container, int cardId)
        {
            var presentationService = GetPresentationService();
            container.UnPurgeTransactionIds = presentationService.GetUnPurgeTransactionIdForCard(cardId);
            container.NewSaleEvent = GetSaleEventService().GetNewFinanceCharge();
            container.NewSaleEventLine = GetSaleEventService().GetNewLine();
            // No date bounds and open invoices only, so the summary covers every open invoice for
            // the card.
            InitialiseCardSaleSummary(container, cardId, from: null, to: null, invoiceStatus: InvoiceStatus.Open);
        }

        private void InitialiseCardSaleSummary(ReceivePaymentContainer container, int cardId, DateTime? from, DateTime? to,
            InvoiceStatus invoiceStatus)
        {
            // The date range and invoice status are passed straight to the presentation sales
            // service; null dates mean no limit on that side.
            container.CardSaleSummary = GetPresentationSalesService().GetCardSaleSummary(cardId, @from, to, invoiceStatus);
        }
    }
}
