/*
 * Records a sale paid on the spot, in two steps. First it builds a sale event with one
 * miscellaneous line from the helper object and inserts it. Then it builds a customer payment
 * whose single line pays that inserted sale, and inserts that too, inside the same transaction.
 * Validation builds the same sale and line without saving them, runs entity validation on them,
 * and renames each reported property to the matching helper property. The three pair maps (helper
 * name first, entity name second) drive this renaming, the single-property validation and the rule
 * descriptors exposed for the helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    /// <summary>
    /// Records a sale paid at once, as the bank register enters it: a sale of one line to the customer, and the customer
    /// payment into the register's account that pays it.
    /// </summary>
    [RegisterProfiledType(typeof(ISaleHelperService))]
    [EndpointContract(typeof(ISaleHelperService))]
    public class SaleHelperService : HelperObjectServiceBase<SaleHelperObject>, ISaleHelperService
    {
        private const string PROPERTY_EVENTAMOUNT = "EventAmount";

        /// <summary>
        /// Each pair is helper property name then sale event property name. The map is read
        /// entity-to-helper when renaming results and rule descriptors, and helper-to-entity when
        /// validating one helper property.
        /// </summary>
        private readonly string[][] _saleEventMap =
            {
                new[] { "DateOccurred", "DateOccurred" },
                new[] { "CardId", "CardId" },
                new[] { "CategoryId", "CategoryId" },
                new[] { "Memo", "Memo" },
                new[] { "EventId", "EventId" }
            };

        /// <summary>
        /// Same layout for the sale's line: the helper's LineAccountId, EventAmount, JobId and
        /// LineDescription map to the line's AccountId, Amount, JobId and Description.
        /// </summary>
        private readonly string[][] _saleEventLineMap =
            {
                new[] { "LineAccountId", "AccountId" },
                new[] { "EventAmount", "Amount" },
                new[] { "JobId", "JobId" },
                new[] { "LineDescription", "Description" }
            };

        /// <summary>
        /// Same layout for the payment. It is read only for rule descriptors, and in
        /// single-property validation when the helper property is PaymentEventId.
        /// </summary>
        private readonly string[][] _paymentEventMap =
            {
                new[] { "EventAccountId", "AccountId" },
                new[] { "PaymentEventId", "EventId" },
                new[] { "PaymentMemo", "Memo" },
                new[] { "CategoryId", "CategoryId" },
                new[] { "CardId", "CardId" }
            };

        public SaleHelperService(ICompanyFile company) : base(company) { }

        /// <summary>
        /// Runs full validation before saving. Any Error-severity result throws. Any other result
        /// stops the save and returns false, leaving the results in the out parameter for the
        /// caller. The method returns true only when nothing was reported and the records were
        /// saved.
        /// </summary>
        public bool Process(ISaleHelperObject helperObject, out IEnumerable<IValidationResult> validationResults)
        {
            validationResults = Validate(helperObject);
            if (validationResults.Any(x => x.Severity == Severity.Error))
            {
                throw new HuxleyValidationException(validationResults);
            }
            if (validationResults.Any())
            {
                return false;
            }
            Process(helperObject);
            return true;
        }

        public bool Process(ISaleHelperObject helperObject)
        {
            // Both inserts share one transaction scope with a one-hour timeout. If building or
            // inserting the payment throws, Complete is never reached, so the sale insert is not
            // committed either.
            using (var transactionScope = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection, new TimeSpan(1, 0, 0)))
            {
                var saleEvent = CreateInternalEvent(helperObject);
                CreateInternalEventLine(helperObject, saleEvent);
                // The sale has to be inserted before the payment is built, because the payment
                // line takes its SaleEventId and amount from the inserted sale.
                var insertedSale = GetSaleEventService().InsertItem(saleEvent);
                GetReceivePaymentService().InsertItem(CreateInternalPayment(helperObject, insertedSale));
                transactionScope.Complete();
            }
            return true;
        }

        public ISaleHelperObject GetNewItem()
        {
            return new SaleHelperObject();
        }

        /// <summary>
        /// Validates only the sale and its line, including any tax transactions that SetTax
        /// produced, and not the payment. Each result's BusinessObject is replaced by the helper,
        /// so errors are shown against the helper's fields.
        /// </summary>
        protected override IEnumerable<IValidationResult> OnValidate(IHelperObjectBase helper)
        {
            var helperObject = (ISaleHelperObject)helper;
            var saleEvent = CreateInternalEvent(helperObject);
            CreateInternalEventLine(helperObject, saleEvent);

            var results = new List<IValidationResult>();
            foreach (var result in Validate(saleEvent))
            {
                if (result.BusinessObject is ISaleEvent)
                {
                    result.PropertyName = GetHelperObjectProperty(_saleEventMap, result.PropertyName);
                }
                if (result.BusinessObject is ISaleEventMiscellaneousLine)
                {
                    result.PropertyName = GetHelperObjectProperty(_saleEventLineMap, result.PropertyName);
                }
                // The helper's only tax input is its tax code, so every tax transaction result is
                // reported against TaxCodeId.
                if (result.BusinessObject is ITaxTransaction)
                {
                    result.PropertyName = "TaxCodeId";
                }
                result.BusinessObject = helper;
                results.Add(result);
            }
            return results;
        }

        /// <summary>
        /// Runs only the entity rules for the entity properties that this helper property maps to.
        /// For example, "EventAmount" maps to the line's "Amount", so only the line's Amount rules
        /// run. A helper property that appears in no map yields an empty list.
        /// </summary>
        protected override IEnumerable<IValidationResult> OnValidate(IHelperObjectBase helper, string helperPropertyName)
        {
            var helperObject = (ISaleHelperObject)helper;
            var saleEvent = CreateInternalEvent(helperObject);
            var eventLine = CreateInternalEventLine(helperObject, saleEvent);

            var results = new List<IValidationResult>();
            foreach (var propertyName in _saleEventMap.Where(p => p[0] == helperPropertyName).Select(p => p[1]))
            {
                results.AddRange(Validate(saleEvent, propertyName));
            }
            foreach (var propertyName in _saleEventLineMap.Where(p => p[0] == helperPropertyName).Select(p => p[1]))
            {
                results.AddRange(Validate(eventLine, propertyName));
            }
            // Here the payment is built against the sale that has not been inserted, so only its
            // EventId rules are run. The sale link on its line is not checked here.
            if (helperPropertyName == "PaymentEventId")
            {
                var payment = CreateInternalPayment(helperObject, saleEvent);
                foreach (var propertyName in _paymentEventMap.Where(p => p[0] == helperPropertyName).Select(p => p[1]))
                {
                    results.AddRange(Validate(payment, propertyName));
                }
            }
            return results;
        }

        /// <summary>
        /// Collects the validation rules of the sale, line and payment types, limited to properties
        /// in the maps, and re-targets each one at ISaleHelperObject under the helper property
        /// name.
        /// </summary>
        protected override IEnumerable<IBusinessRuleDescriptor> GetInternalValidationRules()
        {
            var results = new List<IBusinessRuleDescriptor>();
            AddRuleDescriptors(results, typeof(ISaleEvent), _saleEventMap);
            AddRuleDescriptors(results, typeof(ISaleEventMiscellaneousLine), _saleEventLineMap);
            AddRuleDescriptors(results, typeof(IReceivePaymentEvent), _paymentEventMap);
            return results;
        }

        private void AddRuleDescriptors(List<IBusinessRuleDescriptor> results, Type ruleType, string[][] map)
        {
            // Keeps a rule only when its PropertyName appears as the second element of some pair
            // in the map.
            foreach (var rule in GetValidationService().GetValidationRules(ruleType).Where(brd => map.Select(pair => pair[1]).Contains(brd.PropertyName)))
            {
                results.Add(new BusinessRuleDescriptor(rule, typeof(ISaleHelperObject), GetHelperObjectProperty(map, rule.PropertyName)));
            }
        }

        /// <summary>The sale to the customer, on the company's receivables account.</summary>
        private ISaleEvent CreateInternalEvent(ISaleHelperObject helper)
        {
            // The sale's account is always the default trade debtors account. The helper's
            // EventAccountId is used only by the payment.
            var saleEvent = GetSaleEventService().GetNewItem();
            saleEvent.AccountId = CompanyFile.DefaultAccountSettingsService.GetDefaultAccount(DefaultAccountSettingType.TradeDebtors).AccountId;
            if (helper != null)
            {
                saleEvent.EventId = helper.EventId;
                saleEvent.DateOccurred = helper.DateOccurred;
                saleEvent.CardId = helper.CardId;
                saleEvent.CategoryId = helper.CategoryId;
                saleEvent.Memo = helper.Memo;
            }
            // Flags the sale as tax inclusive on screen, matching a line amount that is entered
            // with tax included.
            saleEvent.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(true));
            return saleEvent;
        }

        /// <summary>The sale's one line: the helper's account, amount (tax inclusive, with its tax code's tax) and job.</summary>
        private ISaleEventMiscellaneousLine CreateInternalEventLine(ISaleHelperObject helper, ISaleEvent saleEvent)
        {
            var service = GetSaleEventService();
            var line = service.GetNewMiscellaneousLine();
            line.AccountId = helper.LineAccountId;
            line.Amount.Value = helper.EventAmount;
            line.JobId = helper.JobId;
            line.Description = helper.LineDescription;
            // The line is added to the event before SetTax, because SetTax finds the line by its
            // index in the event's Lines.
            saleEvent.Lines.Add(line);

            if (helper.TaxCodeId.HasValue)
            {
                var taxCode = CompanyFile.Application.CreateService<ITaxCodeService>(CompanyFile).GetItemById(helper.TaxCodeId.Value);
                var lineIndex = saleEvent.Lines.IndexOf(line);
                // SetTax returns an event, so the line is read back from that event at the same
                // index. The returned line therefore reflects the tax applied, not the instance
                // created above. With no tax code, the line stays as created.
                saleEvent = service.SetTax(saleEvent, lineIndex, taxCode, helper.EventAmount);
                line = (ISaleEventMiscellaneousLine)saleEvent.Lines[lineIndex];
            }
            return line;
        }

        /// <summary>The customer payment into the register's account that pays the whole sale.</summary>
        private IReceivePaymentEvent CreateInternalPayment(ISaleHelperObject helper, ISaleEvent saleEvent)
        {
            var service = GetReceivePaymentService();
            var payment = service.GetNewItem();
            var line = service.GetNewSaleEventLine();

            payment.EventId = helper.PaymentEventId;
            payment.AccountId = helper.EventAccountId;
            payment.Memo = helper.PaymentMemo;
            payment.DateOccurred = saleEvent.DateOccurred;
            payment.CardId = saleEvent.CardId;
            payment.CategoryId = saleEvent.CategoryId;
            line.SaleEventId = saleEvent.Id;
            // The payment covers the whole sale including tax. For example, an Amount of 100 with
            // an EffectiveTaxAmount of 10 gives a payment line of 110.
            line.Amount.Value = saleEvent.Amount.Value + saleEvent.EffectiveTaxAmount.Value;
            payment.Lines.Add(line);
            return payment;
        }

        /// <summary>
        /// A new service instance is created on each call; nothing is cached on this object.
        /// </summary>
        private ISaleEventService GetSaleEventService()
        {
            return CompanyFile.Application.CreateService<ISaleEventService>(CompanyFile);
        }

        private IReceivePaymentEventService GetReceivePaymentService()
        {
            return CompanyFile.Application.CreateService<IReceivePaymentEventService>(CompanyFile);
        }

        protected override IEnumerable<IBusinessRule> AddBusinessRules()
        {
            return new List<IBusinessRule>
            {
                new BusinessRule(ValidationAmountRequired, Severity.Error, PROPERTY_EVENTAMOUNT, "Amount should be positive.", RuleType.Onchange)
            };
        }

        /// <summary>
        /// Only amounts strictly above zero pass. For example, 0 or -5 fails with
        /// SingleEventAmountPositiveRange, with 0 passed as the bound parameter.
        /// </summary>
        public bool ValidationAmountRequired(object businessObject, BusinessRuleArgs e)
        {
            if (((ISaleHelperObject)businessObject).EventAmount > 0m)
            {
                return true;
            }
            e.Result.Code = ValidationCodes.SingleEventAmountPositiveRange;
            e.Result.Parameters = new object[] { 0m };
            return false;
        }
    }
}
