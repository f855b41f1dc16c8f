/*
 * Turns one flat purchase helper object into two business objects: a purchase event with a single
 * miscellaneous line, and a pay bill event that pays that purchase straight away. Saving, journal
 * preview and validation all build the same objects through CreateInternalEvent,
 * CreateInternalEventLine and CreateInternalPayBill, in that order, because the pay bill reads its
 * date, card, amount and purchase Id from the finished purchase event. Validation runs the
 * business objects' own rules, then uses three two-column name maps to move property names between
 * the helper and the business objects. A single amount rule is also checked directly against the
 * helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessDataObjects.BusinessRules;
using VALNEVIK.Huxley.BusinessDataObjects.BusinessRules.Accounts.Purchases;
using VALNEVIK.Huxley.BusinessDataObjects.BusinessRules.Accounts.Purchases.Lines;
using VALNEVIK.Huxley.BusinessDataObjects.BusinessRules.Accounts.Purchases.PayBill;
using VALNEVIK.Huxley.BusinessDataObjects.BusinessRules.Accounts.Sales;
using VALNEVIK.Huxley.BusinessLayer.Baseline.Registry;
using VALNEVIK.Huxley.BusinessLayer.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.Core;
using VALNEVIK.Huxley.PresentationDomain.Entities;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.IAPI.Services;
using VALNEVIK.Huxley.Services.API.Entities;
using VALNEVIK.Huxley.ValidationFramework;
using VALNEVIK.Huxley.API;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    /// <summary>
    /// Web library entity service, used for PurchaseHelperObject
    /// </summary>
    [RegisterProfiledType(typeof(IPurchaseHelperService))]
    [EndpointContract(typeof(IPurchaseHelperService))]
    public class PurchaseHelperService : HelperObjectServiceBase<PurchaseHelperObject>, IPurchaseHelperService
    {
        #region Constants
        /// <summary>
        /// Property name the amount rule reports against; it must equal the helper's EventAmount
        /// property, which also appears in the first column of _purchaseEventLineMap.
        /// </summary>
        private const string PROPERTY_EVENTAMOUNT = "EventAmount";
        #endregion

        #region Constructors
        /// <summary>
        /// The company file supplies the connection, the default account settings, the service
        /// factory and the compliance region used throughout.
        /// </summary>
        public PurchaseHelperService(ICompanyFile company) : base(company) { }
        #endregion

        #region IPurchaseHelperService interface
        /// <summary>
        /// Each row is {helper property, purchase event property}; column 0 is matched against
        /// helper names in per-property validation, and column 1 against business rule property
        /// names when rules are re-targeted.
        /// </summary>
        private readonly string[][] _purchaseEventMap =
            {
                new[] { "DateOccurred", "DateOccurred" },
                new[] { "CardId", "CardId" },
                new[] { "CategoryId", "CategoryId" },
                new[] { "Memo", "Memo" },
                new[] { "EventId", "EventId" }
            };

        /// <summary>
        /// Rows for the single purchase line; whole-object validation renames tax results to
        /// "TaxCodeId" in a separate step rather than through this map.
        /// </summary>
        private readonly string[][] _purchaseEventLineMap =
            {
                new[] {"LineAccountId", "AccountId"},
                new[] {"EventAmount", "Amount"},
                new[] {"TaxTransaction", "TaxCodeId"},
                new[] {"JobId", "JobId"},
                new[] {"LineDescription", "Description"},
            };

        /// <summary>
        /// Rows for the pay bill event; GetInternalValidationRules uses every row, but per-property
        /// validation consults this map only when the helper property is "PaymentEventId".
        /// </summary>
        private readonly string[][] _paymentEventMap =
            {
                new[] { "EventAccountId", "AccountId" },
                new[] { "PaymentEventId", "EventId" },
                new[] { "PaymentMemo", "Memo" },
                new[] { "CategoryId", "CategoryId" },
                new[] { "CardId", "CardId" },
            };

        /// <summary>
        /// Results with Error severity throw; any other non-empty result set returns false with
        /// nothing saved; only an empty set goes on to save. Example: a single warning gives false,
        /// and no purchase or payment is inserted.
        /// </summary>
        public bool Process(IPurchaseHelperObject helperObject, out IEnumerable<IValidationResult> validationResults)
        {
            validationResults = Validate(helperObject);
            // Fatal: validation error, throw HuxleyValidationException
            if (validationResults.Where(x => x.Severity == Severity.Error).Count() > 0)
            {
                throw new HuxleyValidationException(validationResults);
            }
            // else warning, return false + out parameter
            if (validationResults.Count() > 0)
            {
                // On this warning-only path the caller must read validationResults to learn why
                // nothing was saved.
                return false;
            }
            Process(helperObject);
            return true;
        }

        /// <summary>
        /// Saves without running validation; both inserts share one scope with a one-hour timeout,
        /// and Complete is reached only if both inserts return without throwing.
        /// </summary>
        public bool Process(IPurchaseHelperObject helperObject)
        {
            using (var transactionScope = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection, new TimeSpan(1, 0, 0)))
            {
                GetInsertedPurchaseEvent(helperObject);
                transactionScope.Complete();
            }
            return true;
        }

        /// <summary>
        /// The purchase is inserted before the pay bill is built so that the payment line takes its
        /// PurchaseEventId and amounts from the stored purchase.
        /// </summary>
        private IPurchaseEvent GetInsertedPurchaseEvent(IPurchaseHelperObject helperObject)
        {
            IPurchaseEvent newPurchaseEvent = CreateInternalEvent(helperObject);
            CreateInternalEventLine(helperObject, newPurchaseEvent);

            // The object returned by InsertItem, not newPurchaseEvent, is passed on to the pay
            // bill and returned.
            IPurchaseEvent insertedPurchase = GetPurchaseEventService().InsertItem(newPurchaseEvent);

            IPayBillEvent newPayBillEvent = CreateInternalPayBill(helperObject, insertedPurchase);
            GetPayBillService().InsertItem(newPayBillEvent);

            return insertedPurchase;
        }

        /// <summary>
        /// Returns a fresh helper holding its own default values, with no defaults applied from the
        /// company file.
        /// </summary>
        public IPurchaseHelperObject GetNewItem()
        {
            return new PurchaseHelperObject();
        }

        /// <summary>
        /// Previews the journal based on the helper object
        /// </summary>
        /// <param name="purchaseHelperObject">The purchase helper object</param>
        public IEnumerable<IJournalTransaction> PreviewJournal(IPurchaseHelperObject purchaseHelperObject)
        {
            // Purchase journal lines come first, followed by the payment's lines, in the order the
            // two previews return them.
            List<IJournalTransaction> journalLines = new List<IJournalTransaction>();

            IPurchaseEvent purchaseEvent = CreateInternalEvent(purchaseHelperObject);
            // The line must be on the event before PreviewEvent runs, otherwise the purchase has
            // no amount to post.
            CreateInternalEventLine(purchaseHelperObject, purchaseEvent);
            journalLines.AddRange(GetPurchaseEventService().PreviewEvent(purchaseEvent));

            var payBillService = GetPayBillService();
            // Nothing is inserted here, so the payment line's PurchaseEventId comes from the
            // unsaved event built above.
            var payBillEventContainer = CreateInternalPayBill(purchaseHelperObject, purchaseEvent);
            journalLines.AddRange(payBillService.PreviewEvent(payBillEventContainer));

            return journalLines;
        }

        #endregion

        #region Helper Validation Handling Methods
        /// <summary>
        /// Perform whole validation. Include rules sitting in this service + business data object (BDO) validation.
        /// </summary>
        /// <param name="helper">Helper base object to validate</param>
        /// <returns>List of validation errors</returns>
        protected override IEnumerable<IValidationResult> OnValidate(IHelperObjectBase helper)
        {
            // Throws InvalidCastException if the helper passed in is not an IPurchaseHelperObject.
            var helperObject = (IPurchaseHelperObject)helper;

            // Construct object to perform validation
            List<IValidationResult> validationError = new List<IValidationResult>();

            var purchaseEvent = CreateInternalEvent(helperObject);
            // If we don't call those methods, the instruction line will not be created and the validation error lines will synchronise
            CreateInternalEventLine(helperObject, purchaseEvent);
            // Only purchaseEvent is passed to Validate below; its results are identified by
            // business object type as the event, its miscellaneous line or a tax transaction.
            CreateInternalPayBill(helperObject, purchaseEvent);

            foreach (var result in Validate(purchaseEvent))
            {
                // map BDOs validation result to helper class
                // Purchase event
                if (result.BusinessObject is IPurchaseEvent)
                {
                    // Turns the business property name back into the helper name, for example a
                    // result on "Memo" stays "Memo".
                    result.PropertyName = GetHelperObjectProperty(_purchaseEventMap, result.PropertyName);
                }
                // Event line
                if (result.BusinessObject is IPurchaseEventMiscellaneousLine)
                {
                    result.PropertyName = GetHelperObjectProperty(_purchaseEventLineMap, result.PropertyName);
                }
                //Tax
                if (result.BusinessObject is ITaxTransaction)
                {
                    // Every tax transaction result is pointed at TaxCodeId, whatever property the
                    // rule reported.
                    result.PropertyName = "TaxCodeId";
                }
                // replace with helper object
                result.BusinessObject = helper;
                // The result is added only after BusinessObject is set to the helper, so callers
                // see results that point at the helper rather than the internal objects.
                validationError.Add(result);
            }

            return validationError;
        }


        /// <summary>
        /// Maps one helper property forward to zero or more business properties and validates only
        /// those; a helper name found in no map returns an empty list. Example: "LineDescription"
        /// matches one line row, so the line's "Description" is validated. Results are returned as
        /// Validate produced them, with no renaming.
        /// </summary>
        protected override IEnumerable<IValidationResult> OnValidate(IHelperObjectBase helper, string helperPropertyName)
        {
            var helperObject = (IPurchaseHelperObject)helper;

            // Construct object to perform validation
            List<IValidationResult> validationError = new List<IValidationResult>();

            var purchaseEvent = CreateInternalEvent(helperObject);
            var eventLine = CreateInternalEventLine(helperObject, purchaseEvent);
            // The pay bill is always built, though it is validated only for "PaymentEventId"
            // below.
            var purchaseEventContainer = CreateInternalPayBill(helperObject, purchaseEvent);

            // Incase validation on multiple BDOs result to update the same UI control, map it to BDO/BDO's properties
            var purchaseEventPropertyNames = _purchaseEventMap
                .Where(p => p[0] == helperPropertyName)
                .Select(p => p[1]);
            foreach (var eventPropertyName in purchaseEventPropertyNames)
            {
                validationError.AddRange(Validate(purchaseEvent, eventPropertyName));
            }
            var eventLinePropertyNames = _purchaseEventLineMap
                .Where(p => p[0] == helperPropertyName)
                .Select(p => p[1]);
            foreach (var eventLinePropertyName in eventLinePropertyNames)
            {
                // eventLine is the line returned after any SetTax call, so tax-adjusted values are
                // what get validated.
                validationError.AddRange(Validate(eventLine, eventLinePropertyName));
            }

            // This is not for InternalEvent validation rule, but ImmediatePayment validation rule
            if (helperPropertyName == "PaymentEventId")
            {
                // Because helperPropertyName is fixed to "PaymentEventId" here, this yields the
                // single business name "EventId".
                var eventContPropertyNames = _paymentEventMap
                    .Where(p => p[0] == helperPropertyName)
                    .Select(p => p[1]);
                foreach (var eventContPropertyName in eventContPropertyNames)
                {
                    validationError.AddRange(Validate(purchaseEventContainer, eventContPropertyName));
                }
            }

            return validationError;
        }

        /// <summary>
        /// Collects the rules registered for the purchase event, purchase line and pay bill types,
        /// keeps those whose property appears in column 1 of the matching map, and re-targets each
        /// one at the helper type under its helper name. Example: a pay bill rule on "Memo" becomes
        /// a helper rule on "PaymentMemo".
        /// </summary>
        protected override IEnumerable<IBusinessRuleDescriptor> GetInternalValidationRules()
        {
            // Starting capacity is zero; the list grows as rules are added.
            List<IBusinessRuleDescriptor> results = new List<IBusinessRuleDescriptor>(0);
            foreach (var rule in GetValidationService().GetValidationRules(typeof(IPurchaseEvent))
                .Where(brd => _purchaseEventMap.Select(pair => pair[1]).Contains(brd.PropertyName)))
            {
                results.Add(new BusinessRuleDescriptor(rule, typeof(IPurchaseHelperObject), GetHelperObjectProperty(_purchaseEventMap, rule.PropertyName)));
            }
            foreach (var rule in GetValidationService().GetValidationRules(typeof(IPurchaseEventLine))
                .Where(brd => _purchaseEventLineMap.Select(pair => pair[1]).Contains(brd.PropertyName)))
            {
                results.Add(new BusinessRuleDescriptor(rule, typeof(IPurchaseHelperObject), GetHelperObjectProperty(_purchaseEventLineMap, rule.PropertyName)));
            }
            foreach (var rule in GetValidationService().GetValidationRules(typeof(IPayBillEvent))
                .Where(brd => _paymentEventMap.Select(pair => pair[1]).Contains(brd.PropertyName)))
            {
                results.Add(new BusinessRuleDescriptor(rule, typeof(IPurchaseHelperObject), GetHelperObjectProperty(_paymentEventMap, rule.PropertyName)));
            }
            return results;
        }

        /// <summary>
        /// Create internal BDO object to performing Validation
        /// </summary>
        /// <param name="helper">PurchaseHelperObject</param>
        /// <returns>Purchase BDO</returns>
        private IPurchaseEvent CreateInternalEvent(IPurchaseHelperObject helper)
        {
            var newPurchaseEvent = GetPurchaseEventService().GetNewItem();

            // Setting Account
            IDefaultAccountSetting defaultPurchaseBankAccount = CompanyFile.DefaultAccountSettingsService.GetDefaultAccount(DefaultAccountSettingType.PurchasesPaymentAccount);
            // The purchase is posted against the PurchasesPaymentAccount default, the same account
            // CreateInternalPayBill later puts on the payment line.
            newPurchaseEvent.AccountId = defaultPurchaseBankAccount.AccountId;

            // A null helper still gives an event with its account and properties set, but
            // CreateInternalEventLine reads helper without a null check, so any caller that also
            // builds the line must pass a helper.
            if (helper != null)
            {
                newPurchaseEvent.EventId = helper.EventId;
                newPurchaseEvent.DateOccurred = helper.DateOccurred;
                newPurchaseEvent.CardId = helper.CardId;
                newPurchaseEvent.CategoryId = helper.CategoryId;
                newPurchaseEvent.Memo = helper.Memo;
            }
            // using layout 4 because the user can turn the tax on/off
            newPurchaseEvent.Properties.Add("Layout", new PropertyObject(4));
            // Added alongside Layout on every new event, before any line or tax is set.
            newPurchaseEvent.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(true));

            return newPurchaseEvent;
        }
        /// <summary>
        /// Set values of Detail to a correpsonding property in a BDO
        /// </summary>
        /// <param name="helper">PurchaseHelperObject</param>
        /// <param name="purchaseEvent">bdo: PurchaseEvent</param>
        /// <returns>Line bdo</returns>
        private IPurchaseEventLineBase CreateInternalEventLine(IPurchaseHelperObject helper, IPurchaseEvent purchaseEvent)
        {
            // A single service instance is kept so that GetNewMiscellaneousLine and SetTax act
            // through the same object.
            var service = GetPurchaseEventService();

            IPurchaseEventMiscellaneousLine newPurchaseLine = service.GetNewMiscellaneousLine();
            newPurchaseLine.AccountId = helper.LineAccountId;
            newPurchaseLine.Amount.Value = helper.EventAmount;
            newPurchaseLine.JobId = helper.JobId;
            newPurchaseLine.Description = helper.LineDescription;
            // The line must be in Lines before SetTax, because SetTax finds the line by its index
            // in the event.
            purchaseEvent.Lines.Add(newPurchaseLine);

            if (helper.TaxCodeId.HasValue)
            {
                // The tax code is loaded only when the helper carries one; with no TaxCodeId the
                // line keeps the plain amount and no tax is set.
                ITaxCode component = GetTaxCodeService().GetItemById(helper.TaxCodeId.Value);
                // Compared to Search object, the PurchaseHelper object should support tax calculations on the backend.
                // The function below sets the effective amount based on both the percentage (pre-set in item container) and the amount (from the helper)
                var newLineIndex = purchaseEvent.Lines.IndexOf(newPurchaseLine);
                purchaseEvent = service.SetTax(purchaseEvent, newLineIndex, component, helper.EventAmount);
                // reassign newPurchaseLine to the updated line, in case framework wants to recreate/replace the object.
                newPurchaseLine = (IPurchaseEventMiscellaneousLine)purchaseEvent.Lines[newLineIndex];
            }
            // Returns the line as held by the event after any tax step; per-property validation
            // validates this object.
            return newPurchaseLine;
        }

        protected ITaxCodeService GetTaxCodeService()
        {
            // Each call creates a new service through the company's application; nothing is cached
            // between calls.
            return CompanyFile.Application.CreateService<ITaxCodeService>(CompanyFile);
        }

        /// <summary>
        /// Chooses the payment statement text in priority order: the supplier's first bank detail
        /// field if not empty, otherwise "PAYMENT " plus the upper-cased event id, otherwise
        /// "PAYMENT " plus the next formatted sequence value. Example: empty bank detail and
        /// eventId "ch12" give "PAYMENT CH12".
        /// </summary>
        private string GetAuStatementText(ISupplier card, string eventId, int? accountId)
        {
            //ComplianceRegion.Australia
            string statementMemo = string.Empty;

            // get the card's bank statement memo                
            if (card != null && card.PaymentDetails != null && card.PaymentDetails.BankDetails != null)
            {
                statementMemo = card.PaymentDetails.BankDetails.Detail1;
            }

            if (statementMemo != string.Empty)
            {
                // If card has statement memo return that
                return statementMemo;
            }

            // If user specified an Event Number, use that                
            if (!string.IsNullOrEmpty(eventId))
            {
                // specific BDO event id
                return "PAYMENT " + eventId.ToUpper();
            }

            // Get the default event id.                                
            var eventIdSequenceService = CompanyFile.Application.CreateService<ISAPIAccountIdentifierSequenceService>(CompanyFile);
            // The session is opened only for this lookup and is disposed as soon as the next value
            // is read.
            using (var session = ((ISAPICompanyFile)CompanyFile).GetSummaryDataSession(true))
            {
                // A null account id is looked up as 0.
                string nextValue = eventIdSequenceService.GetNextFormattedValue(session, accountId.GetValueOrDefault(0));
                return "PAYMENT " + nextValue;
            }
        }
        #region NZ Statement Text
        /// <summary>
        /// Returns the supplier's three bank detail fields unchanged, or three empty strings when
        /// the card, its payment details or its bank details are null.
        /// </summary>
        private Tuple<string, string, string> GetNzStatementText( ISupplier card )
        {
            if (card == null || card.PaymentDetails == null || card.PaymentDetails.BankDetails == null)
                return new Tuple<string, string, string>("", "", "");

            IBankingDetails bankingDetails = card.PaymentDetails.BankDetails;
            return new Tuple<string, string, string>(bankingDetails.Detail1, bankingDetails.Detail2, bankingDetails.Detail3);
        }
        #endregion

        /// <summary>
        /// Create the pay bill event that immediately pays the purchase event
        /// </summary>
        /// <param name="helper">PurchaseHelperObject</param>
        /// <param name="purchaseEvent">bdo: PurchaseEvent</param>
        /// <returns>Pay bill bdo</returns>
        private IPayBillEvent CreateInternalPayBill(IPurchaseHelperObject helper, IPurchaseEvent purchaseEvent)
        {
            // The header and its single line come from separate service instances; they are joined
            // only when the line is added at the end.
            IPayBillEvent payBillBase = GetPayBillService().GetNewItem();
            IPayBillToPurchaseEventLine payBillToPurchaseEventLine = GetPayBillService().GetNewEventLine();

            // With a null helper the payment's event id, account, memo and statement text fields
            // are left as GetNewItem set them.
            if (helper != null)
            {
                payBillBase.EventId = helper.PaymentEventId;
                payBillBase.AccountId = helper.EventAccountId;			    
                payBillBase.Memo = helper.PaymentMemo;
                // if user set payment account on the screen, we will seed the newly created
                // payBillBase with information from the card record. After saving the purchase event if there was a problem
                // with automatic population of the cheque stub, user can still view and change these values.
                if (payBillBase.AccountId == CompanyFile.DefaultAccountSettingsService.GetDefaultAccount(DefaultAccountSettingType.PuchaseReceiveGoodsAndServicesTaken).AccountId)
                {
                    // get info from the purchase card (supplier) record.
                    var cardService = GetCardService();
                    // A missing CardId is looked up as 0, and a card that is not a supplier
                    // becomes null through as; both statement helpers accept a null card.
                    ISupplier card = cardService.GetItemById(helper.CardId.GetValueOrDefault(0)) as ISupplier;

                    // Regions other than Australia and New Zealand leave the statement text fields
                    // unset.
                    switch (CompanyFile.ProductProfile.ComplianceRegion)
                    {
                        case ComplianceRegion.Australia:
                            // Uses the payment's own event id and the payment account, not the
                            // purchase's id, when choosing the text.
                            payBillBase.Text01 = GetAuStatementText(card, payBillBase.EventId, helper.EventAccountId);

                            break;
                        case ComplianceRegion.NewZealand:
                            Tuple<string, string, string> statementMemos = GetNzStatementText(card);
                            payBillBase.Text01 = statementMemos.Item1;
                            payBillBase.Text02 = statementMemos.Item2;
                            payBillBase.Text03 = statementMemos.Item3;
                            break;
                    }
                }
            }
            // The payment always takes the purchase's date, so both events carry the same date.
            payBillBase.DateOccurred = purchaseEvent.DateOccurred;
            IDefaultAccountSetting payBillAccount = CompanyFile.DefaultAccountSettingsService.GetDefaultAccount(DefaultAccountSettingType.PurchasesPaymentAccount);
            payBillToPurchaseEventLine.AccountId = payBillAccount.AccountId;

            if (purchaseEvent != null)
            {
                payBillBase.CardId = purchaseEvent.CardId;
                payBillBase.CategoryId = purchaseEvent.CategoryId;
                // Pays the purchase in full, amount plus effective tax: an Amount of 100 with a
                // tax of 10 gives a line of 110.
                payBillToPurchaseEventLine.Amount.Value = purchaseEvent.Amount.Value + purchaseEvent.EffectiveTaxAmount.Value;
                // In Process this Id comes from the stored purchase; in preview and validation it
                // comes from the unsaved event.
                payBillToPurchaseEventLine.PurchaseEventId = purchaseEvent.Id;
            }

            // Every pay bill built here holds exactly one line, which links it to the one
            // purchase.
            payBillBase.Lines.Add(payBillToPurchaseEventLine);
            return payBillBase;
        }
        #endregion

        #region Services and Helpers
        /// <summary>
        /// Create a PurchaseEvent service
        /// </summary>
        /// <returns>PurchaseEvent service</returns>
        protected IPurchaseEventService GetPurchaseEventService()
        {
            return CompanyFile.Application.CreateService<IPurchaseEventService>(CompanyFile);
        }

        protected IPayBillEventService GetPayBillService()
        {
            return CompanyFile.Application.CreateService<IPayBillEventService>(CompanyFile);
        }

        protected ICardService GetCardService()
        {
            return CompanyFile.Application.CreateService<ICardService>(CompanyFile);
        }

        #endregion

        #region Business rules
        /// <summary>
        /// Adds one Error-severity rule on EventAmount that runs on change, checked against the
        /// helper object itself.
        /// </summary>
        protected override IEnumerable<IBusinessRule> AddBusinessRules()
        {
            List<IBusinessRule> results = new List<IBusinessRule>();
            BusinessRule rule = new BusinessRule(ValidationAmountRequired, Severity.Error,
                                                 PROPERTY_EVENTAMOUNT,
                                                 "Amount should be positive.",
                                                 RuleType.Onchange);
            results.Add(rule);
            return results;
        }

        /// <summary>
        /// Fails for zero and any negative amount and passes for anything above zero; example: 0m
        /// fails and sets code SingleEventAmountPositiveRange with parameter 0m, while 0.01m
        /// passes. Throws InvalidCastException if businessObject is not an IPurchaseHelperObject.
        /// </summary>
        public bool ValidationAmountRequired(object businessObject, BusinessRuleArgs e)
        {
            IPurchaseHelperObject helper = (IPurchaseHelperObject)businessObject;
            if (helper.EventAmount <= 0m)
            {
                e.Result.Code = ValidationCodes.SingleEventAmountPositiveRange;
                e.Result.Parameters = new object[]
                                          {
                                              0m
                                          };
                return false;
            }
            return true;
        }
        #endregion
    }
}
