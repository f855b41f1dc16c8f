/*
 * Turns a pay-bill helper object into a cash payment event with one line charged to the company's
 * default bank-fee account, then validates, previews or saves that event through the cash payment
 * service. Process, PreviewJournal and both OnValidate overloads each rebuild the event from the
 * helper, calling CreateInternalEvent and then CreateInternalEventLine, which attaches the line to
 * the event. Two name maps pair helper property names with event or line property names.
 * Validation uses these maps to move results and business-rule descriptors onto the helper. Saving
 * runs inside a transaction scope on the company file connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Accounting.Services;
using VALNEVIK.Huxley.API.BusinessRules;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums.Accounting;
using VALNEVIK.Huxley.API.Exceptions;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Banking;
using VALNEVIK.Huxley.API.Services.Tax;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.IAPI;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.ValidationFramework;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    /// <summary>
    /// These attributes tie this class to IPayBillHelperService for the ACCOUNTRIGHT product and
    /// the AU compliance region.
    /// </summary>
    [RegisterProfiledTypeAttribute(typeof(IPayBillHelperService), ProductCode.ACCOUNTRIGHT, ComplianceRegion.AU)]
    [EndpointContract(typeof(IPayBillHelperService))]
    public class PayBillHelperService : HelperObjectServiceBase<PayBillHelperObject>, IPayBillHelperService
    {
        public PayBillHelperService(ICompanyFile company)
            : base(company)
        {
        }

        #region IPayBillHelperService Members

        /// <summary>
        /// There are three outcomes. Any Blocking result throws with the whole result set. Any
        /// other result, such as a single non-blocking warning, returns false without saving. Only
        /// an empty result set reaches the save and returns true.
        /// </summary>
        public bool Process(IPayBillHelperObject paybill, out IEnumerable<IValidationResult> validationResults)
        {
            validationResults = Validate(paybill);

            if (validationResults.Where(x => x.Severity == Severity.Blocking).Count() > 0)
            {
                throw new HuxleyValidationException(validationResults);
            }

            if (validationResults.Count() > 0)
            {
                return false;
            }

            Process(paybill);
            return true;
        }

        /// <summary>
        /// Runs the save in a transaction scope with a one-hour timeout (TimeSpan(1, 0, 0)).
        /// Complete is reached only if ProcessPayBill returns normally, so an exception leaves the
        /// scope uncompleted. This overload always returns true, and failures surface as
        /// exceptions.
        /// </summary>
        public bool Process(IPayBillHelperObject paybill)
        {
            using (var scope = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection, new TimeSpan(1, 0, 0)))
            {
                ProcessPayBill(paybill);
                scope.Complete();
            }
            return true;
        }

        #endregion

        private void ProcessPayBill(IPayBillHelperObject paybill)
        {
            // The line has to be attached to the event before InsertItem, so the event is inserted
            // together with its line.
            var cashPaymentEvent = CreateInternalEvent(paybill);
            CreateInternalEventLine(paybill, cashPaymentEvent);
            GetCashPaymentService().InsertItem(cashPaymentEvent);
        }

        public IPayBillHelperObject GetNewItem()
        {
            return new PayBillHelperObject();
        }

        /// <summary>
        /// Builds exactly the event that ProcessPayBill would save. It calls PreviewEvent instead
        /// of InsertItem, so journal entries are produced without anything being inserted.
        /// </summary>
        public IEnumerable<IJournalTransaction> PreviewJournal(IPayBillHelperObject paybill)
        {
            var previewJournal = new List<IJournalTransaction>();
            var cashPaymentEvent = CreateInternalEvent(paybill);
            CreateInternalEventLine(paybill, cashPaymentEvent);
            previewJournal.AddRange(GetCashPaymentService().PreviewEvent(cashPaymentEvent));
            return previewJournal;
        }

        #region <<Help Methods>>

        /// <summary>
        /// Asks the application for a cash payment service on every call. The create, line and
        /// insert or preview steps therefore each obtain their own reference.
        /// </summary>
        protected ICashPaymentService GetCashPaymentService()
        {
            return CompanyFile.Application.CreateService<ICashPaymentService>(CompanyFile);
        }

        /// <summary>
        /// A null helper yields the service's blank event. Otherwise six header fields are copied,
        /// and the helper's EventAccountId becomes the event's AccountId.
        /// </summary>
        private ICashPaymentEvent CreateInternalEvent(IPayBillHelperObject helper)
        {
            ICashPaymentEvent cashPaymentEvent = GetCashPaymentService().GetNewItem();
            if (helper != null)
            {
                cashPaymentEvent.AccountId = helper.EventAccountId;
                cashPaymentEvent.EventId = helper.EventId;
                cashPaymentEvent.DateOccurred = helper.DateOccurred;
                cashPaymentEvent.CardId = helper.CardId;
                cashPaymentEvent.CategoryId = helper.CategoryId;
                cashPaymentEvent.Memo = helper.Memo;
            }
            return cashPaymentEvent;
        }

        /// <summary>
        /// A null helper leaves the line blank. A null event leaves the line unattached but still
        /// returns it, because field-level validation needs the line itself.
        /// </summary>
        private ICashPaymentEventLine CreateInternalEventLine(IPayBillHelperObject helper, ICashPaymentEvent cashPaymentEvent)
        {
            ICashPaymentEventLine cashPaymentEventLine = GetCashPaymentService().GetNewLine();
            if (helper != null)
            {
                // The line account always comes from the BankAccountFee default setting, never
                // from the helper. The helper contributes only the amount.
                var bankAccountSetting = CompanyFile.DefaultAccountSettingsService.GetDefaultAccount(DefaultAccountSettingType.BankAccountFee);
                cashPaymentEventLine.AccountId = bankAccountSetting.AccountId;
                cashPaymentEventLine.Amount.Value = helper.EventAmount;
            }
            if (cashPaymentEvent != null)
            {
                cashPaymentEvent.Lines.Add(cashPaymentEventLine);
            }
            return cashPaymentEventLine;
        }

        #endregion

        /// <summary>
        /// Each row is a pair of helper property (index 0) and cash payment event property (index
        /// 1). OnValidate reads the pairs from helper to event, and GetInternalValidationRules
        /// reads them from event to helper. A helper property without a row gets no validation.
        /// </summary>
        private readonly string[][] _cashPaymentEventMap = new[]
        {
            new [] {"DateOccurred", "DateOccurred"},
            new [] {"CardId", "CardId"},
            new [] {"CategoryId", "CategoryId"},
            new [] {"Memo", "Memo"},
            new [] {"EventAccountId", "AccountId"},
            new [] {"EventId", "EventId"},
        };

        /// <summary>
        /// Maps helper properties to cash payment event line properties in the same layout. For
        /// example, a check on the helper's EventAmount becomes a check on the line's Amount.
        /// </summary>
        private readonly string[][] _cashPaymentEventLineMap = new[]
        {
            new [] {"LineAccountId", "AccountId"},
            new [] {"EventAmount", "Amount"},
            new [] {"TaxTransaction", "TaxCodeId"},
            new [] {"JobId", "JobId"},
            new [] {"LineDescription", "Description"},
        };

        /// <summary>
        /// Validates only the domain properties paired with helperPropertyName. For example, "Memo"
        /// validates the event's Memo, "EventAmount" validates the line's Amount, and a name found
        /// in neither map returns an empty list. These results keep the domain property names.
        /// </summary>
        protected override IEnumerable<IValidationResult> OnValidate(IHelperObjectBase helper, string helperPropertyName)
        {
            var paybill = (IPayBillHelperObject)helper;
            var results = new List<IValidationResult>();

            var cashPaymentEvent = CreateInternalEvent(paybill);
            var cashPaymentEventLine = CreateInternalEventLine(paybill, cashPaymentEvent);

            foreach (var propertyToValidate in _cashPaymentEventMap.Where(p => p[0] == helperPropertyName).Select(p => p[1]))
            {
                results.AddRange(Validate(cashPaymentEvent, propertyToValidate));
            }

            foreach (var propertyToValidate in _cashPaymentEventLineMap.Where(p => p[0] == helperPropertyName).Select(p => p[1]))
            {
                results.AddRange(Validate(cashPaymentEventLine, propertyToValidate));
            }

            return results;
        }

        /// <summary>
        /// Validates the whole event and relabels each result so that it points at the helper. The
        /// property name is translated through the map that matches the object the result came
        /// from.
        /// </summary>
        protected override IEnumerable<IValidationResult> OnValidate(IHelperObjectBase helper)
        {
            var paybill = (IPayBillHelperObject)helper;
            var results = new List<IValidationResult>();

            var cashPaymentEvent = CreateInternalEvent(paybill);
            CreateInternalEventLine(paybill, cashPaymentEvent);

            foreach (var validationResult in Validate(cashPaymentEvent))
            {
                if (validationResult.BusinessObject is ICashPaymentEvent)
                {
                    validationResult.PropertyName = GetHelperObjectProperty(_cashPaymentEventMap, validationResult.PropertyName);
                }
                if (validationResult.BusinessObject is ICashPaymentEventLine)
                {
                    validationResult.PropertyName = GetHelperObjectProperty(_cashPaymentEventLineMap, validationResult.PropertyName);
                }
                // A result from a tax transaction is reported against TaxCodeId, whatever property
                // it originally named.
                if (validationResult.BusinessObject is ITaxTransaction)
                {
                    validationResult.PropertyName = "TaxCodeId";
                }
                // BusinessObject is replaced only after the three type checks, because those
                // checks read the original object.
                validationResult.BusinessObject = helper;
                results.Add(validationResult);
            }

            return results;
        }

        /// <summary>
        /// Collects the rules registered for the event and line types and keeps only those whose
        /// property appears on the domain side of a map. Each one is republished for
        /// IPayBillHelperObject under the helper name, so a rule on the line's Amount becomes a
        /// rule on EventAmount.
        /// </summary>
        protected override IEnumerable<IBusinessRuleDescriptor> GetInternalValidationRules()
        {
            var internalRules = new List<IBusinessRuleDescriptor>();
            var bankAccountEventValidationRules = GetValidationService().GetValidationRules(typeof (ICashPaymentEvent))
                .Where(brd => _cashPaymentEventMap.Select(pair => pair[1]).Contains(brd.PropertyName)).ToList();

            foreach (var brd in bankAccountEventValidationRules)
            {
                internalRules.Add(new BusinessRuleDescriptor(brd, typeof(IPayBillHelperObject), GetHelperObjectProperty(_cashPaymentEventMap, brd.PropertyName)));
            }

            var bankAccountEventLineValidationRules = GetValidationService().GetValidationRules(typeof (ICashPaymentEventLine))
                .Where(brd => _cashPaymentEventLineMap.Select(pair => pair[1]).Contains(brd.PropertyName)).ToList();


            foreach (var brd in bankAccountEventLineValidationRules)
            {
                internalRules.Add(new BusinessRuleDescriptor(brd, typeof(IPayBillHelperObject), GetHelperObjectProperty(_cashPaymentEventLineMap, brd.PropertyName)));
            }
            return internalRules;
        }
    }
}
