/*
 * Turns a flat receive-money helper into a cash receipt event with at most one line, and turns
 * such an event back into a helper. Saving, journal preview, tax and validation are handed to
 * services created from the company file. Process, PreviewJournal and both OnValidate overloads
 * build the event through SetupCashReceiptEvent and then SetupCashReceiptEventLine, in that order,
 * because the line is added to the event the first call returns. The two name maps pair helper
 * property names with event and line property names. Validation uses them to send a helper
 * property to the matching event or line rules, and to rename event results back to helper names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Utilities.Context;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    [RegisterProfiledType(typeof(IReceiveMoneyHelperService), ProductCode.Standard,
        ComplianceRegion.AllCountries)]
    [EndpointContract(typeof(IReceiveMoneyHelperService))]
    public class ReceiveMoneyHelperService : HelperObjectServiceBase<ReceiveMoneyHelperObject>,
        IReceiveMoneyHelperService
    {
        /// <summary>
        /// Each pair is {helper property, event property}, so EventAccountId on the helper stands
        /// for AccountId on the event. OnValidate reads the pairs left to right, and
        /// GetHelperObjectProperty reads them right to left.
        /// </summary>
        private readonly string[][] _cashReceiptEventMap =
        {
            new[] {"DateOccurred", "DateOccurred"},
            new[] {"CategoryId", "CategoryId"},
            new[] {"Memo", "Memo"},
            new[] {"EventAccountId", "AccountId"},
            new[] {"CardId", "CardId"},
            new[] {"EventId", "EventId"}
        };

        /// <summary>
        /// Uses the same pairing for the single event line. AccountId appears in both maps, on
        /// different objects, so the map that is searched decides whether a rule lands on
        /// EventAccountId or LineAccountId.
        /// </summary>
        private readonly string[][] _cashReceiptEventLineMap =
        {
            new[] {"LineAccountId", "AccountId"},
            new[] {"EventAmount", "Amount"},
            new[] {"TaxCodeId", "TaxCodeId"},
            new[] {"JobId", "JobId"},
            new[] {"LineDescription", "Description"}
        };

        public ReceiveMoneyHelperService(ICompanyFile company) : base(company)
        {
        }

        /// <summary>
        /// Error results throw with the whole result set, and results of any other severity make it
        /// return false without saving. An insert therefore happens only when validation returns
        /// nothing at all.
        /// </summary>
        public bool Process(IReceiveMoneyHelperObject receivedMoney, out IEnumerable<IValidationResult> validationResults)
        {
            validationResults = Validate(receivedMoney);

            if (validationResults.Where(x => x.Severity == Severity.Error).Any())
            {
                throw new HuxleyValidationException(validationResults);
            }

            if (validationResults.Any())
            {
                return false;
            }

            // Rebuilds the event from the helper instead of reusing the objects built during
            // validation.
            Process(receivedMoney);
            return true;
        }

        /// <summary>
        /// Skips validation. It returns true whenever InsertItem does not throw.
        /// </summary>
        public bool Process(IReceiveMoneyHelperObject receivedMoney)
        {
            var cashReceiptService = GetCashReceiptService();

            var receivedMoneyEvent = ConvertHelperToEvent(receivedMoney);
            cashReceiptService.InsertItem(receivedMoneyEvent);

            return true;
        }

        public IReceiveMoneyHelperObject GetNewItem()
        {
            return new ReceiveMoneyHelperObject();
        }

        /// <summary>
        /// Builds the event without the IsTaxInclusiveOnScreen property that ConvertHelperToEvent
        /// sets, and returns the service's preview without inserting anything.
        /// </summary>
        public IEnumerable<IJournalTransaction> PreviewJournal(IReceiveMoneyHelperObject helper)
        {
            var cashReceiptService = GetCashReceiptService();
            var receivedMoneyEvent = SetupCashReceiptEvent(helper);
            SetupCashReceiptEventLine(helper, receivedMoneyEvent);

            return cashReceiptService.PreviewEvent(receivedMoneyEvent);
        }

        public ICashReceiptEvent ConvertHelperToEvent(IReceiveMoneyHelperObject helper)
        {
            var receivedMoneyEvent = SetupCashReceiptEvent(helper);
            SetupCashReceiptEventLine(helper, receivedMoneyEvent);
            // The flag makes ConvertEventToHelper add the line's tax back onto EventAmount when
            // the event is read back.
            receivedMoneyEvent.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(true));

            return receivedMoneyEvent;
        }

        /// <summary>
        /// A null event yields a blank helper. Only Lines[0] is read, so any further lines are
        /// ignored.
        /// </summary>
        public IReceiveMoneyHelperObject ConvertEventToHelper(ICashReceiptEvent evt)
        {
            var receiveMoney = GetNewItem();

            if (evt != null)
            {
            receiveMoney.EventAccountId = evt.AccountId.Value;
            receiveMoney.EventId = evt.EventId;
            receiveMoney.DateOccurred = evt.DateOccurred;
            receiveMoney.CardId = evt.CardId;
            receiveMoney.CategoryId = evt.CategoryId;
            receiveMoney.Memo = evt.Memo;

            // Line fields are copied only when the event amount is non-zero and the first line has
            // a real account. For example, an event amount of 0 leaves the helper's line fields at
            // their defaults.
            if (evt.Amount.Value != decimal.Zero && !evt.Lines[0].AccountId.IsNew())
            {
                GetCashReceiptService().GetNewLine();

                receiveMoney.LineAccountId = evt.Lines[0].AccountId.Value;
                receiveMoney.EventAmount = evt.Lines[0].Amount.Value;
                
                var taxTransaction = evt.Lines[0].TaxTransaction;
                if (evt.Properties.ContainsKey(EventPropertyKeys.IsTaxInclusiveOnScreen) &&
                    evt.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen].ToBool() && taxTransaction != null)
                {
                    // Example: line amount 100, effective tax 10 and the flag set give EventAmount
                    // = 100 + 10 = 110.
                    receiveMoney.EventAmount += taxTransaction.EffectiveTaxAmount.Value;
                }
                receiveMoney.JobId = evt.Lines[0].JobId;
                receiveMoney.LineDescription = evt.Lines[0].Description;
                if (taxTransaction != null)
                {
                    // TaxCodeId stays unset when the line has no tax transaction.
                    receiveMoney.TaxCodeId = taxTransaction.TaxCodeId;
                    }
                }
            }

            return receiveMoney;
        }

        protected ICashReceiptService GetCashReceiptService()
        {
            return CompanyFile.Application.CreateService<ICashReceiptService>(CompanyFile);
        }

        protected ICardService GetCardService()
        {
            return CompanyFile.Application.CreateService<ICardService>(CompanyFile);
        }

        /// <summary>
        /// Starts from a fresh event supplied by the service, so a null helper returns that blank
        /// event.
        /// </summary>
        private ICashReceiptEvent SetupCashReceiptEvent(IReceiveMoneyHelperObject helper)
        {
            var cashReceiptService = CompanyFile.Application.CreateService<ICashReceiptService>(CompanyFile);
            var receiveMoney = cashReceiptService.GetNewItem();

            if (helper != null)
            {
                receiveMoney.AccountId = helper.EventAccountId;
                receiveMoney.EventId = helper.EventId;
                receiveMoney.DateOccurred = helper.DateOccurred;
                receiveMoney.CardId = helper.CardId;
                receiveMoney.CategoryId = helper.CategoryId;
                receiveMoney.Memo = helper.Memo;

                // For a customer card whose payment method is set, copies the customer's payment
                // details onto the receipt. Other card types and customers without a payment
                // method leave those details unset.
                if (receiveMoney.CardId != null)
                {
                    var card = GetCardService().GetItemById(receiveMoney.CardId.Value);
                    if (card.Type == CardType.Customer)
                    {
                        // The cast relies on cards of Customer type implementing ICustomer.
                        var customer = (card as ICustomer);
                        if (!customer.PaymentDetails.PaymentMethodId.IsNew())
                        {
                            receiveMoney.PaymentBankingDetails = customer.PaymentDetails;
                        }
                    }
                }
            }

            return receiveMoney;
        }

        private ICashReceiptEventLine SetupCashReceiptEventLine(IReceiveMoneyHelperObject helper,
            ICashReceiptEvent cashReceipt)
        {
            // Adds no line only when the amount is zero and the account is new at the same time. A
            // zero amount with an account, or an amount with no account, still produces a line,
            // which validation then checks.
            if (helper.EventAmount == decimal.Zero && helper.LineAccountId.IsNew())
            {
                return null;
            }
            var cashReceiptService = GetCashReceiptService();
            var eventLine = cashReceiptService.GetNewLine();
            eventLine.AccountId = helper.LineAccountId;
            eventLine.Amount.Value = helper.EventAmount;
            eventLine.JobId = helper.JobId;
            eventLine.Description = helper.LineDescription;

            // The line must already be in the event so that SetTax can find it by index.
            cashReceipt.Lines.Add(eventLine);

            if (helper.TaxCodeId != null)
            {
                var taxCode = GetTaxCodeService().GetItemById(helper.TaxCodeId.Value);
                var idx = cashReceipt.Lines.IndexOf(eventLine);
                // Passes the helper amount as the figure tax is applied to. The local line is then
                // re-read from the event SetTax returns, so the returned line reflects the tax
                // that was set.
                cashReceipt = cashReceiptService.SetTax(cashReceipt, idx, taxCode, helper.EventAmount);
                eventLine = (ICashReceiptEventLine)cashReceipt.Lines[idx];
            }

            return eventLine;
        }

        protected ITaxCodeService GetTaxCodeService()
        {
            return CompanyFile.Application.CreateService<ITaxCodeService>(CompanyFile);
        }

        /// <summary>
        /// Validates one helper property. It builds the full event and line, then checks only the
        /// event and line properties paired with helperPropertyName. For example, "EventAmount"
        /// appears only in the line map, so only the line's Amount is checked. A name found in
        /// neither map returns an empty list.
        /// </summary>
        protected override IEnumerable<IValidationResult> OnValidate(IHelperObjectBase helper, string helperPropertyName)
        {
            var helperObject = (IReceiveMoneyHelperObject)helper;
            var validationResults = new List<IValidationResult>();

            var evt = SetupCashReceiptEvent(helperObject);
            var evtLine = SetupCashReceiptEventLine(helperObject, evt);

            if (evt != null)
            {
                foreach (var itemPropertyName in _cashReceiptEventMap.Where(p => p[0] == helperPropertyName)
                    .Select(p => p[1]))
                {
                    validationResults.AddRange(Validate(evt, itemPropertyName));
                }
            }

            // The line is null when the amount is zero and the account is new, so line properties
            // go unchecked in that case.
            if (evtLine != null)
            {
                foreach (var itemPropertyName in _cashReceiptEventLineMap.Where(p => p[0] == helperPropertyName)
                    .Select(p => p[1]))
                {
                    validationResults.AddRange(Validate(evtLine, itemPropertyName));
                }
            }

            return validationResults;
        }

        /// <summary>
        /// Validates the whole event, including its line when one was built. Each result is then
        /// rewritten to point at the helper: event and line property names go through their own
        /// map, and tax-transaction results are credited to TaxCodeId. Callers therefore see only
        /// helper property names.
        /// </summary>
        protected override IEnumerable<IValidationResult> OnValidate(IHelperObjectBase helper)
        {
            var helperObject = (IReceiveMoneyHelperObject)helper;
            var validationResults = new List<IValidationResult>();

            var evt = SetupCashReceiptEvent(helperObject);
            SetupCashReceiptEventLine(helperObject, evt);

            foreach (var result in Validate(evt))
            {
                if (result.BusinessObject is ICashReceiptEvent)
                {
                    result.PropertyName = GetHelperObjectProperty(_cashReceiptEventMap, result.PropertyName);
                }
                if (result.BusinessObject is ICashReceiptEventLine)
                {
                    result.PropertyName = GetHelperObjectProperty(_cashReceiptEventLineMap, result.PropertyName);
                }
                if (result.BusinessObject is ITaxTransaction)
                {
                    result.PropertyName = "TaxCodeId";
                }

                // Replaces the event, line or tax object with the helper after the property name
                // is translated, because the type checks above need the original object.
                result.BusinessObject = helper;
                validationResults.Add(result);
            }
            return validationResults;
        }

        /// <summary>
        /// Publishes only the event and line rules whose property appears in a map, retargeted at
        /// the helper type under the helper property name. For example, a line rule on Amount
        /// becomes a helper rule on EventAmount. Rules on properties not in a map are left out.
        /// </summary>
        protected override IEnumerable<IBusinessRuleDescriptor> GetInternalValidationRules()
        {
            var rules = new List<IBusinessRuleDescriptor>();

            //Incoming Transaction
            foreach (var brd in GetValidationService().GetValidationRules(typeof(ICashReceiptEvent))
                .Where(brd => _cashReceiptEventMap.Select(pair => pair[1]).Contains(brd.PropertyName)))
            {
                rules.Add(new BusinessRuleDescriptor(brd, typeof(IReceiveMoneyHelperObject),
                    GetHelperObjectProperty(_cashReceiptEventMap, brd.PropertyName)));
            }

            //Receive Money line
            foreach (var brd in GetValidationService().GetValidationRules(typeof(ICashReceiptEventLine))
                .Where(brd => _cashReceiptEventLineMap.Select(pair => pair[1]).Contains(brd.PropertyName)))
            {
                rules.Add(new BusinessRuleDescriptor(brd, typeof(IReceiveMoneyHelperObject),
                    GetHelperObjectProperty(_cashReceiptEventLineMap, brd.PropertyName)));
            }

            return rules;
        }
    }
}
