using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Transactions;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Data;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Core.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.DataAccessLayer.API.DataAccess;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.ValidationFramework;


namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    /// <summary>
    /// Represents an extension service that provides a simplified method
    /// of performing a cash receipt event.
    /// </summary>
    [RegisterProfiledType(typeof(IReceivePaymentHelperService))]
    [EndpointContract(typeof(IReceivePaymentHelperService))]
    public class ReceivePaymentHelperService : HelperObjectServiceBase<ReceivePaymentHelperObject>, IReceivePaymentHelperService
    {
        #region constants

        /// <summary>
        /// Each pair is a helper property name followed by the cash receipt event property it
        /// feeds. OnValidate matches on the first name, and GetInternalValidationRules filters on
        /// the second, so both must match real property names.
        /// </summary>
        private readonly string[][] _cashReceiptEventMap =
            new[]
            {
                new[] { "DateOccurred", "DateOccurred" },
                new[] { "CategoryId", "CategoryId" },
                new[] { "Memo", "Memo" },
                new[] { "EventAccountId", "AccountId" },
                new[] { "CardId", "CardId" },
                new[] { "EventId", "EventId" }
            };

        /// <summary>
        /// These pairs follow the same helper-then-target order as the event map, but the targets
        /// are properties of the single event line.
        /// </summary>
        private readonly string[][] _cashReceiptEventLineMap =
            new[]
            {
                new[] { "LineAccountId", "AccountId" },
                new[] { "EventAmount", "Amount" },
                new[] { "TaxTransaction", "TaxCodeId" },
                new[] {"JobId", "JobId"}
            };

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ReceivePaymentHelperService"/> class using the specified company file source.
        /// </summary>
        /// <param name="company">The source used by services to access the company file.</param>
        public ReceivePaymentHelperService(ICompanyFile company) : base(company) { }

        /// <summary>
        /// Places the receive payment transaction in a ledger.
        /// </summary>
        /// <param name="helper">The <see cref="IReceivePaymentHelperObject"/> to be processed.</param>
        /// <param name="validationResults">A validation result containing errors or warnings.</param>
        /// <returns><c>true</c> if the object is saved; otherwise, <c>false</c>.</returns>
        public bool Process(IReceivePaymentHelperObject helper, out IEnumerable<IValidationResult> validationResults)
        {
            validationResults = Validate(helper);

            // Any error throws, and the exception carries every result, warnings included.
            if (validationResults.Where(x => x.Severity == Severity.Error).Count() > 0)
            {
                throw new HuxleyValidationException(validationResults);
            }

            // Warnings alone also stop the save. The method returns false without throwing, and
            // the caller reads the warnings through validationResults.
            if (validationResults.Count() > 0)
            {
                return false;
            }

            this.Process(helper);
            return true;

        }

        /// <summary>
        /// Places the receive payment transaction in a ledger.
        /// </summary>
        /// <param name="helper">The <see cref="IReceivePaymentHelperObject"/> to be processed.</param>
        /// <returns><c>true</c> if the object is saved; otherwise, <c>false</c>.</returns>
        public bool Process(IReceivePaymentHelperObject helper)
        {
            // The build and insert run under one transaction scope with a one-hour timeout.
            // Complete is reached only if PerformProcessAction returns without throwing.
            using (var ts = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection, new System.TimeSpan(1, 0, 0)))
            {
                this.PerformProcessAction(helper);
                ts.Complete();
            }
            return true;
        }

        private void PerformProcessAction(IReceivePaymentHelperObject helper)
        {
            var service = this.GetCashReceiptService();

            var cashReceipt = SetupCashReceiptEvent(helper);
            // The returned line is not needed here, because SetupCashReceiptEventLine has already
            // added it to cashReceipt.Lines and the insert picks it up from there.
            SetupCashReceiptEventLine(helper, cashReceipt);

            service.InsertItem(cashReceipt);
        }

        /// <summary>
        /// Gets a new helper object.
        /// </summary>
        /// <returns>An instance of a <see cref="IHelperObjectBase"/> derived object.</returns>
        public IReceivePaymentHelperObject GetNewItem()
        {
            return new ReceivePaymentHelperObject();
        }

        /// <summary>
        /// Previews the journal created by the cash receipt event that results from the specified cash receipt helper object.
        /// </summary>
        /// <param name="helper">The <see cref="IReceivePaymentHelperObject"/> to be processed.</param>
        /// <returns>The <see cref="IJournalTransaction"/> created by the receive payment service.</returns>
        public IEnumerable<API.Entities.IJournalTransaction> PreviewJournal(IReceivePaymentHelperObject helper)
        {
            // This builds the event the same way Process does, but with no validation, no
            // transaction and no insert.
            var service = this.GetCashReceiptService();

            var cashReceipt = SetupCashReceiptEvent(helper);
            SetupCashReceiptEventLine(helper, cashReceipt);

            return service.PreviewEvent(cashReceipt);
        }

        /// <summary>
        /// Gets the cash receipt service.
        /// </summary>
        /// <returns>The cash receipt service.</returns>
        protected ICashReceiptService GetCashReceiptService()
        {
            return CompanyFile.Application.CreateService<ICashReceiptService>(CompanyFile);
        }

        private API.Entities.ICashReceiptEvent SetupCashReceiptEvent(IReceivePaymentHelperObject helper)
        {
            var cashReceiptEvent = CompanyFile.Application.CreateService<ICashReceiptService>(CompanyFile).GetNewItem();

            if (helper != null)
            {
                cashReceiptEvent.AccountId = helper.EventAccountId;
                cashReceiptEvent.EventId = helper.EventId;
                cashReceiptEvent.DateOccurred = helper.DateOccurred;
                cashReceiptEvent.CardId = helper.CardId;
                cashReceiptEvent.CategoryId = helper.CategoryId;
                cashReceiptEvent.Memo = helper.Memo;
            }

            return cashReceiptEvent;
        }

        private ICashReceiptEventLine SetupCashReceiptEventLine(IReceivePaymentHelperObject helper, API.Entities.ICashReceiptEvent cashReceipt)
        {
            var service = this.GetCashReceiptService();

            var line = service.GetNewLine();
            line.AccountId = helper.LineAccountId;
            line.Amount.Value = helper.EventAmount;
            line.JobId = helper.JobId;

            // The line must already be in Lines before SetTax is called, because SetTax finds it
            // by index.
            cashReceipt.Lines.Add(line);

            // Without a tax code, the line keeps EventAmount exactly as the helper gave it.
            if (helper.TaxCodeId.HasValue)
            {
                var taxCode = this.GetTaxCodeService().GetItemById(helper.TaxCodeId.Value);
                var index = cashReceipt.Lines.IndexOf(line);
                cashReceipt = service.SetTax(cashReceipt, index, taxCode, helper.EventAmount);
                // The line is read again from the event SetTax returned, so the caller gets the
                // line with tax applied.
                line = (ICashReceiptEventLine)cashReceipt.Lines[index];
            }

            return line;
        }

        /// <summary>
        /// Gets the tax code service.
        /// </summary>
        /// <returns>The tax code service.</returns>
        protected ITaxCodeService GetTaxCodeService()
        {
            return CompanyFile.Application.CreateService<ITaxCodeService>(CompanyFile);
        }

        /// <summary>
        /// Validates the helper object.
        /// </summary>
        /// <param name="helper">The helper object to validate.</param>
        /// <param name="helperPropertyName">A string containing the helper object's property name to validate.</param>
        /// <returns>A collection of <see cref="IValidationResult" /> objects.</returns>
        protected override IEnumerable<IValidationResult> OnValidate(IHelperObjectBase helper, string helperPropertyName)
        {
            // A helper that is not an IReceivePaymentHelperObject fails here with an
            // InvalidCastException.
            var helperService = (IReceivePaymentHelperObject)helper;

            var validations = new List<IValidationResult>();

            // The full event and line are built so that a single property is validated in the same
            // context it would be saved in.
            var cashReceiptEvent = this.SetupCashReceiptEvent(helperService);
            var cashReceiptEventLine = this.SetupCashReceiptEventLine(helperService, cashReceiptEvent);

            // Only the entries whose helper name equals helperPropertyName are checked. A name
            // that appears in neither map gives an empty result.
            foreach (var cashReceiptEventProperty in
                _cashReceiptEventMap.Where(p => p[0] == helperPropertyName).Select(p=>p[1]))
            {
                validations.AddRange(this.Validate(cashReceiptEvent, cashReceiptEventProperty));
            }

            foreach (var cashReceiptEventLineProperty in
                _cashReceiptEventLineMap.Where(p => p[0] == helperPropertyName).Select(p=>p[1]))
            {
                validations.AddRange(this.Validate(cashReceiptEventLine, cashReceiptEventLineProperty));
            }

            return validations;
        }

        /// <summary>
        /// Validates the object.
        /// </summary>
        /// <param name="helper">The helper object to validate.</param>
        /// <returns>A collection of <see cref="IValidationResult" /> objects.</returns>
        protected override IEnumerable<IValidationResult> OnValidate(IHelperObjectBase helper)
        {
            var helperService = (IReceivePaymentHelperObject)helper;

            var validations = new List<IValidationResult>();

            var cashReceiptEvent = this.SetupCashReceiptEvent(helperService);
            this.SetupCashReceiptEventLine(helperService, cashReceiptEvent);
			
            // The results may come from the event, its line or its tax transaction. Each one is
            // renamed to the matching helper property and re-pointed at the helper, so the caller
            // sees it against the helper object.
            foreach (var validationResult in this.Validate(cashReceiptEvent))
            {

                if (validationResult.BusinessObject is API.Entities.ICashReceiptEvent)
                {
                    validationResult.PropertyName =
                        GetHelperObjectProperty(_cashReceiptEventMap, validationResult.PropertyName);
                }

                if (validationResult.BusinessObject is ICashReceiptEventLine)
                {
                    validationResult.PropertyName =
                        GetHelperObjectProperty(_cashReceiptEventLineMap, validationResult.PropertyName);
                }
                
                // Tax 
                if (validationResult.BusinessObject is API.Entities.ITaxTransaction)
                {
                    validationResult.PropertyName = "TaxCodeId";
                }

                validationResult.BusinessObject = helper;
                validations.Add(validationResult);
            }

            return validations;
        }

        /// <summary>
        /// Gets the internal validation rules for the associated class.
        /// </summary>
        /// <returns>A collection of internal validation rules.</returns>
        protected override IEnumerable<API.Core.Validation.IBusinessRuleDescriptor> GetInternalValidationRules()
        {
            var rules = new List<IBusinessRuleDescriptor>();

            // Translate validation rules on the ICashReceiptEvent into ICashReceiptEventHelperObject rules
            foreach (var cashReceiptEventValidationRule in GetValidationService().GetValidationRules(typeof(API.Entities.ICashReceiptEvent)).
                Where(brd => _cashReceiptEventMap.Select(pair => pair[1]).Contains(brd.PropertyName)))
            {
                rules.Add(new BusinessRuleDescriptor(cashReceiptEventValidationRule, typeof(IReceivePaymentHelperObject), GetHelperObjectProperty(_cashReceiptEventMap, cashReceiptEventValidationRule.PropertyName)));
            }

            // Translate validation rules on the ICashReceiptEventLine into ICashReceiptEventHelperObject rules
            foreach (var cashReceiptEventLineValidationRule in GetValidationService().GetValidationRules(typeof(ICashReceiptEventLine)).
                Where(brd => _cashReceiptEventLineMap.Select(pair => pair[1]).Contains(brd.PropertyName)))
            {
                rules.Add(new BusinessRuleDescriptor(cashReceiptEventLineValidationRule, typeof(IReceivePaymentHelperObject), GetHelperObjectProperty(_cashReceiptEventLineMap, cashReceiptEventLineValidationRule.PropertyName)));
            }

            return rules;
        }

        /// <summary>
        /// Gets the card service.
        /// </summary>
        /// <returns>The card service.</returns>
        protected ICardService GetCardService()
        {
            return CompanyFile.Application.CreateService<ICardService>(CompanyFile);
        }
    }
}
