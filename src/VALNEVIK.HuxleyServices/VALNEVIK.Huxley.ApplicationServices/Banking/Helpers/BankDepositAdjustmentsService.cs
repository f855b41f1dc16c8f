/*
 * Records bank deposit fees and adjustments by turning one helper object into two ledger events.
 * The fee fields become a cash payment against an expense account, and the adjustment fields
 * become a cash receipt against an income account, both on the AdjustmentsAccountId bank account.
 * Process validates first. It sets ValidateFeesSection and ValidateAdjustmentSection on the helper
 * according to which amounts are nonzero, and those flags gate every custom rule and both
 * OnValidate overloads. Validation builds unsaved events through the Setup methods, runs the
 * framework's event rules on them, and renames the results back to helper properties through the
 * four string maps. When validation passes, each event with a positive amount is inserted inside
 * one transaction scope and its journal lines are marked cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Logging;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.ValidationFramework;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.Lines;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    /// <summary>
    /// Registered against IBankDepositAdjustments. CompanyFile, Validate, GetValidationService,
    /// GetHelperObjectProperty and UnMapValidationResult are inherited, not defined here, and the
    /// methods below call them.
    /// </summary>
    [RegisterProfiledType(typeof(IBankDepositAdjustmentsService), ProductCode.None, ComplianceRegion.Global)]
    [EndpointContract(typeof(IBankDepositAdjustmentsService))]
    public class BankDepositAdjustmentsService : HelperObjectServiceBase<BankDepositAdjustmentsObject>, IBankDepositAdjustmentsService
    {
        /// <summary>
        /// Helper property names that the custom business rules attach their results to.
        /// PatchValidationResults also uses the income and expense names to recognise account
        /// results once they have been moved onto the helper.
        /// </summary>
        private const string PROPERTY_INCOMEACCOUNTID = "IncomeAccountId";
        private const string PROPERTY_EXPENSEACCOUNTID = "ExpenseAccountId";
        private const string PROPERTY_FEEAMOUNT = "FeeAmount";
        private const string PROPERTY_ADJAMOUNT = "AdjustmentAmount";
        private const string PROPERTY_ADJTAX = "AdjustmentTaxTransaction";
        private const string PROPERTY_FEETAX = "FeeTaxTransaction";

        /// <summary>
        /// Each row pairs a helper property (index 0) with the cash payment event property it feeds
        /// (index 1). GetInternalValidationRules reads index 1 to choose which event rules to
        /// borrow, and OnValidate reads index 0 to find the rules for one helper property.
        /// AdjustmentsAccountId also appears in the receipt map, so both events share the bank
        /// account.
        /// </summary>
        private readonly string[][] _cashPaymentEventMap = new[]
        {
            new[] { "FeeDateOccurred", "DateOccurred" },
            new[] { "FeeCategoryId", "CategoryId" },
            new[] { "FeeMemo", "Memo" },
            new[] { "FeeText01", "Text01" },
            new[] { "AdjustmentsAccountId", "AccountId" },
            new[] { "FeeEventId", "EventId"}
        };

        /// <summary>
        /// Same pairing for the single cash payment line: the fee amount, expense account, tax and
        /// job feed the line rather than the event header. These rows only hold while
        /// SetupCashPaymentEventLine copies the same fields.
        /// </summary>
        private readonly string[][] _cashPaymentEventLineMap = new[]
        {
            new[] { "ExpenseAccountId", "AccountId" },
            new[] { "FeeAmount", "Amount" },
            new[] { "FeeTaxTransaction", "TaxCodeId" },
            new[] { "FeeJobId", "JobId" }
        };

        /// <summary>
        /// Receipt header pairing. Unlike the payment map it has no Text01 row, which matches
        /// SetupCashReceiptEvent, since that method copies no Text01.
        /// </summary>
        private readonly string[][] _cashReceiptEventMap = new[]
        {
            new[] { "AdjustmentDateOccurred", "DateOccurred" },
            new[] { "AdjustmentCategoryId", "CategoryId" },
            new[] { "AdjustmentMemo", "Memo" },
            new[] { "AdjustmentsAccountId", "AccountId" },
            new[] { "AdjustmentEventId", "EventId"}
        };

        /// <summary>
        /// Receipt line pairing: the adjustment amount, income account, tax and job feed the one
        /// cash receipt line.
        /// </summary>
        private readonly string[][] _cashReceiptEventLineMap = new[]
        {
            new[] { "IncomeAccountId", "AccountId" },
            new[] { "AdjustmentAmount", "Amount" },
            new[] { "AdjustmentTaxTransaction", "TaxCodeId" },
            new[] { "AdjustmentJobId", "JobId" }
        };

        public BankDepositAdjustmentsService(ICompanyFile company) : base(company)
        {
        }

        /// <summary>
        /// Works out fee tax without saving anything. It builds a throwaway cash payment event
        /// holding one line from the helper's fee fields and lets the service's SetTax apply
        /// taxCode and inclusiveAmount to that line. It then copies the line's resulting amount and
        /// tax transaction back onto the helper, which is changed in place and also returned.
        /// </summary>
        public IBankDepositAdjustments SetFeeTax(IBankDepositAdjustments helper, ITaxCode taxCode, decimal inclusiveAmount)
        {
            var service = GetCashPaymentService();
            var cashPaymentEvent = SetupCashPaymentEvent(helper);
            var cashPaymentEventLine = SetupCashPaymentEventLine(helper, cashPaymentEvent);
            // SetupCashPaymentEventLine has just appended this line, so IndexOf finds its
            // position, for example 0 when the new item starts with no lines.
            var index = cashPaymentEvent.Lines.IndexOf(cashPaymentEventLine);

            cashPaymentEvent = service.SetTax(cashPaymentEvent, index, taxCode, inclusiveAmount);
            // SetTax hands back an event, so the line is read again from that event at the same
            // index rather than through the earlier reference.
            cashPaymentEventLine = (ICashPaymentEventLine)cashPaymentEvent.Lines[index];
            helper.FeeAmount.Value = cashPaymentEventLine.Amount.Value;
            helper.FeeTaxTransaction = cashPaymentEventLine.TaxTransaction;

            return helper;
        }

        /// <summary>
        /// Mirror of SetFeeTax for the adjustment side. It uses a cash receipt event and writes
        /// back AdjustmentAmount and AdjustmentTaxTransaction.
        /// </summary>
        public IBankDepositAdjustments SetAdjustmentTax(IBankDepositAdjustments helper, ITaxCode taxCode, decimal inclusiveAmount)
        {
            var service = GetCashReceiptService();
            var cashReceiptEvent = SetupCashReceiptEvent(helper);
            var cashReceiptEventLine = SetupCashReceiptEventLine(helper, cashReceiptEvent);
            var index = cashReceiptEvent.Lines.IndexOf(cashReceiptEventLine);

            cashReceiptEvent = service.SetTax(cashReceiptEvent, index, taxCode, inclusiveAmount);
            cashReceiptEventLine = (ICashReceiptEventLine)cashReceiptEvent.Lines[index];
            helper.AdjustmentAmount.Value = cashReceiptEventLine.Amount.Value;
            helper.AdjustmentTaxTransaction = cashReceiptEventLine.TaxTransaction;

            return helper;
        }

        /// <summary>
        /// Returns a new helper built from accountId alone, with no events passed in. This differs
        /// from the three-argument form that Process returns after saving.
        /// </summary>
        public IBankDepositAdjustments GetBankDepositAdjustments(int accountId)
        {
            var result = new BankDepositAdjustmentsObject(accountId);

            return result;
        }

        /// <summary>
        /// Validates the helper and saves it if allowed. results always receives the validation
        /// output. The method returns null when anything blocks the save, and otherwise a new
        /// helper built from the bank account and the two events. Setting checkForWarnings to true
        /// makes any non-error result block the save as well.
        /// </summary>
        public IBankDepositAdjustments Process(IBankDepositAdjustments bankDepositAdjustments, out IEnumerable<IValidationResult> results, bool checkForWarnings)
        {
            ICashReceiptEvent cashReceiptEvent;
            ICashPaymentEvent cashPaymentEvent;

            // When both amounts are zero there is nothing to post, so only the required rule runs
            // and the section flags are left untouched. Math.Abs does not change the outcome of
            // the zero test.
            if (Math.Abs(bankDepositAdjustments.FeeAmount.Value) == 0 && Math.Abs(bankDepositAdjustments.AdjustmentAmount.Value) == 0)
            {
                var fv = new BusinessRule(ValidationFeeAmountRequired, Severity.Error, PROPERTY_FEEAMOUNT, "Fee value is required.");
                results = fv.ValidateRule(bankDepositAdjustments);
            }
            else
            {
                // These flags are written onto the caller's object and decide which sections the
                // rules and OnValidate check. Example: with FeeAmount 10 and AdjustmentAmount 0,
                // only the fee section is validated, so an empty income account raises nothing.
                bankDepositAdjustments.ValidateFeesSection = bankDepositAdjustments.FeeAmount.Value != 0;
                bankDepositAdjustments.ValidateAdjustmentSection = bankDepositAdjustments.AdjustmentAmount.Value != 0;
                results = Validate(bankDepositAdjustments);
            }


            // Validation
            // We dont want to be save what so ever if there is an error. And also do not want to be doing checking for warning when saving
            if(results.Where(x => x.Severity == Severity.Error).Any())
            {
                return null;
            }

            // If we want to check for warnings, we do not want to be saving anything if there is a warning.
            if (checkForWarnings && results.Any())
            {
                return null;
            }

            // Both inserts and the journal clearing run inside one scope with a one-hour timeout.
            // Complete is reached only if ProcessBankAdjustments returns, so an exception leaves
            // the scope without calling it.
            using (var datascope = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection, new TimeSpan(1, 0, 0)))
            {
                cashPaymentEvent = ProcessBankAdjustments(bankDepositAdjustments, out cashReceiptEvent);

                datascope.Complete();
            }

            // An event whose amount was not positive was never inserted, so the unsaved event
            // built in ProcessBankAdjustments is what goes into the result.
            var result = new BankDepositAdjustmentsObject(bankDepositAdjustments.AdjustmentsAccountId, cashPaymentEvent, cashReceiptEvent);

            return result;
        }

        /// <summary>
        /// Convenience overload that discards the results and passes checkForWarnings as false.
        /// Only errors stop the save, and a rejected helper comes back as null.
        /// </summary>
        public IBankDepositAdjustments Process(IBankDepositAdjustments bankDepositAdjustments)
        {
            IEnumerable<IValidationResult> result;
            return Process(bankDepositAdjustments, out result, false);
        }


        /// <summary>
        /// Builds both events every time but inserts each one only when its amount is above zero.
        /// Example: with FeeAmount 0 and AdjustmentAmount 25, only the receipt is inserted and the
        /// returned payment is the unsaved one. The receipt leaves through the out parameter.
        /// </summary>
        private ICashPaymentEvent ProcessBankAdjustments(IBankDepositAdjustments bankDepositAdjustments, out ICashReceiptEvent cashReceiptEvent)
        {
            var paymentService = GetCashPaymentService();
            var cashPaymentEvent = SetupCashPaymentEvent(bankDepositAdjustments);
            SetupCashPaymentEventLine(bankDepositAdjustments, cashPaymentEvent);
            if (bankDepositAdjustments.FeeAmount.Value > 0)
            {
                cashPaymentEvent = paymentService.InsertItem(cashPaymentEvent);

                // ClearTransactions looks up journal entries by the Id of the event that
                // InsertItem returned, not the one built before the insert.
                ClearTransactions(cashPaymentEvent.Id);
            }

            var receiptService = GetCashReceiptService();
            cashReceiptEvent = SetupCashReceiptEvent(bankDepositAdjustments);
            SetupCashReceiptEventLine(bankDepositAdjustments, cashReceiptEvent);
            if (bankDepositAdjustments.AdjustmentAmount.Value > 0)
            {
                cashReceiptEvent = receiptService.InsertItem(cashReceiptEvent);

                ClearTransactions(cashReceiptEvent.Id);
            }

            return cashPaymentEvent;
        }

        /// <summary>
        /// Adds the allowed account types to AccountSubTypeRequired results. Income results get
        /// Income and OtherIncome, and expense results get Expense and OtherExpense. A result
        /// matches either by its line type and AccountId, or by the helper property name once it
        /// has been moved onto the helper. Results from the custom account rules here use
        /// AccountTypeRequired and are left alone.
        /// </summary>
        private static void PatchValidationResults(IEnumerable<IValidationResult> results)
        {
            foreach (var result in results)
            {
                // Because we cannot change internal validator, we adjust the validation result to suit the list of account type required. 
                if((result.BusinessObject is ICashReceiptEventLine && result.PropertyName == "AccountId") || (result.BusinessObject is IBankDepositAdjustments && result.PropertyName.Equals(PROPERTY_INCOMEACCOUNTID)))
                {
                    if(result.Code == ValidationCodes.AccountSubTypeRequired)
                    {
                        if(result.Parameters == null)
                        {
                            result.Parameters = new object[] { AccountType.Income, AccountType.OtherIncome };
                        }
                        else
                        {
                            // Existing parameters must be an object array for this cast, and the
                            // two types are appended after them. Example: {X} becomes {X, Income,
                            // OtherIncome}.
                            var list = ((object[])result.Parameters).ToList();
                            list.Add(AccountType.Income);
                            list.Add(AccountType.OtherIncome);
                            result.Parameters = list.ToArray();
                        }
                    }
                }

                // Because we cannot change internal validator, we adjust the validation result to suit the list of account type required. 
                if ((result.BusinessObject is ICashPaymentEventLine && result.PropertyName == "AccountId") || (result.BusinessObject is IBankDepositAdjustments && result.PropertyName.Equals(PROPERTY_EXPENSEACCOUNTID)))
                {
                    if (result.Code == ValidationCodes.AccountSubTypeRequired)
                    {
                        if (result.Parameters == null)
                        {
                            result.Parameters = new object[] { AccountType.Expense, AccountType.OtherExpense };
                        }
                        else
                        {
                            var list = ((object[])result.Parameters).ToList();
                            list.Add(AccountType.Expense);
                            list.Add(AccountType.OtherExpense);
                            result.Parameters = list.ToArray();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Builds an unsaved cash payment from the fee header fields, using the deposit's bank
        /// account as its account, and marks it tax-inclusive through its Properties. A null helper
        /// gives back the service's blank new item.
        /// </summary>
        private ICashPaymentEvent SetupCashPaymentEvent(IBankDepositAdjustments bankDepositAdjustments)
        {
            ICashPaymentEvent result = GetCashPaymentService().GetNewItem();

            if (bankDepositAdjustments != null)
            {
                result.AccountId = bankDepositAdjustments.AdjustmentsAccountId;
                result.DateOccurred = bankDepositAdjustments.FeeDateOccurred;
                result.EventId = bankDepositAdjustments.FeeEventId;
                result.Memo = bankDepositAdjustments.FeeMemo;
                result.Text01 = bankDepositAdjustments.FeeText01;
                result.CategoryId = bankDepositAdjustments.FeeCategoryId;

                result.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(true));
            }

            return result;
        }

        /// <summary>
        /// Creates the single fee line and appends it to cashPayment's Lines. SetFeeTax relies on
        /// this to find the line's index, and it lets the event carry the line when it is validated
        /// or inserted. With a null event, the line is returned unattached.
        /// </summary>
        private ICashPaymentEventLine SetupCashPaymentEventLine(IBankDepositAdjustments bankDepositAdjustments, ICashPaymentEvent cashPayment)
        {
            ICashPaymentEventLine result = GetCashPaymentService().GetNewLine();

            if (bankDepositAdjustments != null)
            {
                result.AccountId = bankDepositAdjustments.ExpenseAccountId;
                result.Amount.Value = bankDepositAdjustments.FeeAmount.Value;
                result.JobId = bankDepositAdjustments.FeeJobId;
                result.TaxTransaction = bankDepositAdjustments.FeeTaxTransaction;
            }

            if (cashPayment != null)
            {
                cashPayment.Lines.Add(result);
            }
            return result;
        }

        /// <summary>
        /// Receipt counterpart of SetupCashPaymentEvent, using the adjustment date, event id, memo
        /// and category.
        /// </summary>
        private ICashReceiptEvent SetupCashReceiptEvent(IBankDepositAdjustments bankDepositAdjustments)
        {
            ICashReceiptEvent result = GetCashReceiptService().GetNewItem();

            if (bankDepositAdjustments != null)
            {
                result.AccountId = bankDepositAdjustments.AdjustmentsAccountId;
                result.DateOccurred = bankDepositAdjustments.AdjustmentDateOccurred;
                result.EventId = bankDepositAdjustments.AdjustmentEventId;
                result.Memo = bankDepositAdjustments.AdjustmentMemo;
                result.CategoryId = bankDepositAdjustments.AdjustmentCategoryId;
                result.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(true));
            }

            return result;
        }

        /// <summary>
        /// Receipt counterpart of SetupCashPaymentEventLine: one line on the income account for the
        /// adjustment amount, appended to cashReceipt when one is given.
        /// </summary>
        private ICashReceiptEventLine SetupCashReceiptEventLine(IBankDepositAdjustments bankDepositAdjustments, ICashReceiptEvent cashReceipt)
        {
            ICashReceiptEventLine result = GetCashReceiptService().GetNewLine();

            if (bankDepositAdjustments != null)
            {
                result.AccountId = bankDepositAdjustments.IncomeAccountId;
                result.Amount.Value = bankDepositAdjustments.AdjustmentAmount.Value;
                result.JobId = bankDepositAdjustments.AdjustmentJobId;
                result.TaxTransaction = bankDepositAdjustments.AdjustmentTaxTransaction;
            }

            if (cashReceipt != null)
            {
                cashReceipt.Lines.Add(result);
            }
            return result;
        }

        /// <summary>
        /// Marks every journal line of every transaction posted for eventId as cleared. The flags
        /// are set in memory first and then written back for the whole set in one call.
        /// </summary>
        private void ClearTransactions(int eventId)
        {
            var service = GetJournalService();
            var transactions = service.GetTransactionsByEvent(eventId);
            foreach (var transaction in transactions)
            {
                foreach (var line in transaction.JournalLines)
                {
                    line.Cleared = true;
                }
            }

            // This is a performance change that speeds up the post
            service.UpdateJournalLinesClearStatus(transactions);
        }

        /// <summary>
        /// Each of these getters goes back to the application for a service bound to CompanyFile.
        /// Nothing is cached in this class.
        /// </summary>
        private ICashPaymentService GetCashPaymentService()
        {
            return CompanyFile.Application.CreateService<ICashPaymentService>(CompanyFile);
        }

        private ICashReceiptService GetCashReceiptService()
        {
            return CompanyFile.Application.CreateService<ICashReceiptService>(CompanyFile);
        }

        private IJournalService GetJournalService()
        {
            return CompanyFile.Application.CreateService<IJournalService>(CompanyFile);
        }

        /// <summary>
        /// Registers the custom rules that run against the helper itself. The two account-type
        /// checks are warnings, and the amount-sign and tax-code checks are errors.
        /// ValidationFeeAmountRequired is not listed here, because Process and OnValidate build it
        /// on demand when both amounts are zero.
        /// </summary>
        protected override IEnumerable<IBusinessRule> AddBusinessRules()
        {
            var result = new List<IBusinessRule>();

            var br = new BusinessRule(ValidationExpenseAccount, Severity.Warning, PROPERTY_EXPENSEACCOUNTID, "The account is usually an expense account.");
            result.Add(br);

            br = new BusinessRule(ValidationIncomeAccount, Severity.Warning, PROPERTY_INCOMEACCOUNTID, "The account is usually an income account.");
            result.Add(br);

            br = new BusinessRule(ValidationFeeAmountPositive, Severity.Error, PROPERTY_FEEAMOUNT, "Fee Amount should be positive.");
            result.Add(br);

            br = new BusinessRule(ValidationAdjustmentAmountPositive, Severity.Error, PROPERTY_ADJAMOUNT, "Adjustment Amount should be positive.");
            result.Add(br);

            br = new BusinessRule(ValidationAdjustmentTaxCode, Severity.Error, PROPERTY_ADJTAX, "Adjustment TaxCode invalid.");
            result.Add(br);

            br = new BusinessRule(ValidationFeeTaxCode, Severity.Error, PROPERTY_FEETAX, "Fee TaxCode invalid.");
            result.Add(br);

            return result;
        }

        /// <summary>
        /// Warning rule for the fee section, skipped when that section is off. It passes only when
        /// ExpenseAccountId is set, names an existing account, and that account is Expense or
        /// OtherExpense. A missing id, an unknown account or any other type all end with
        /// AccountTypeRequired and the two allowed types as parameters.
        /// </summary>
        public bool ValidationExpenseAccount(object businessObject, BusinessRuleArgs e)
        {
            var args = (IBankDepositAdjustments)businessObject;
            var acService = CompanyFile.Application.CreateService<IAccountService>(CompanyFile);

            // To be validated only if we are processing the fees section. 
            if(!args.ValidateFeesSection)
            {
                return true;
            }

            if (args.ExpenseAccountId.HasValue)
            {
                var account = acService.GetItemById(args.ExpenseAccountId.Value);
                if (account != null)
                {
                    if (account.AccountType == AccountType.Expense || account.AccountType == AccountType.OtherExpense)
                    {
                        return true;
                    }
                }
            }

            e.Result.Code = ValidationCodes.AccountTypeRequired;
            e.Result.Parameters = new object[] { AccountType.Expense, AccountType.OtherExpense };
            return false;
        }

        /// <summary>
        /// Same check for the adjustment section against IncomeAccountId, accepting Income or
        /// OtherIncome.
        /// </summary>
        public bool ValidationIncomeAccount(object businessObject, BusinessRuleArgs e)
        {
            var args = (IBankDepositAdjustments)businessObject;
            var acService = CompanyFile.Application.CreateService<IAccountService>(CompanyFile);

            // To be validated only if we are processing the adjustments section. 
            if (!args.ValidateAdjustmentSection)
            {
                return true;
            }

            if (args.IncomeAccountId.HasValue)
            {
                var account = acService.GetItemById(args.IncomeAccountId.Value);
                if (account != null)
                {
                    if (account.AccountType == AccountType.Income || account.AccountType == AccountType.OtherIncome)
                    {
                        return true;
                    }
                }
            }

            e.Result.Code = ValidationCodes.AccountTypeRequired;
            e.Result.Parameters = new object[] { AccountType.Income, AccountType.OtherIncome };
            return false;
        }

        /// <summary>
        /// Fails only for a negative fee while the fee section is on, and zero passes this rule.
        /// Example: FeeAmount -5 gives ValueOutOfRange with 0 as the parameter.
        /// </summary>
        public bool ValidationFeeAmountPositive(object businessObject, BusinessRuleArgs e)
        {
            var args = (IBankDepositAdjustments)businessObject;

            // To be validated only if we are processing the fees section. 
            if (!args.ValidateFeesSection)
            {
                return true;
            }

            if (args.FeeAmount.Value >= 0)
            {
                return true;
            }

            e.Result.Code = ValidationCodes.ValueOutOfRange;
            e.Result.Parameters = new object[] { 0m };
            return false;
        }

        /// <summary>
        /// Fails only when both amounts are exactly zero, returning code ValueMustBePositive. A
        /// nonzero amount on either side satisfies it, whatever its sign.
        /// </summary>
        public bool ValidationFeeAmountRequired(object businessObject, BusinessRuleArgs e)
        {
            var args = (IBankDepositAdjustments)businessObject;

            if (args.FeeAmount.Value == 0 && args.AdjustmentAmount.Value == 0)
            {
                e.Result.Code = ValidationCodes.ValueMustBePositive;
                e.Result.Parameters = new object[] { 0m };
                return false;
            }

            return true;
        }


        /// <summary>
        /// Adjustment counterpart of ValidationFeeAmountPositive, gated by
        /// ValidateAdjustmentSection.
        /// </summary>
        public bool ValidationAdjustmentAmountPositive(object businessObject, BusinessRuleArgs e)
        {
            var args = (IBankDepositAdjustments)businessObject;

            // To be validated only if we are processing the adjustments section. 
            if (!args.ValidateAdjustmentSection)
            {
                return true;
            }

            if (args.AdjustmentAmount.Value >= 0)
            {
                return true;
            }

            e.Result.Code = ValidationCodes.ValueOutOfRange;
            e.Result.Parameters = new object[] { 0m };
            return false;
        }

        /// <summary>
        /// Error rule that rejects barter tax for fees. A GroupOfBarter code fails, and so does a
        /// Normal code that has a GroupOfBarter code among its direct children. A missing tax
        /// transaction, an unknown tax code and every other code type pass.
        /// </summary>
        public bool ValidationFeeTaxCode(object businessObject, BusinessRuleArgs e)
        {
            var args = (IBankDepositAdjustments)businessObject;

            // To be validated only if we are processing the fees section. 
            if (!args.ValidateFeesSection)
            {
                return true;
            }

            var company = e.CompanyFile;
            var taxTransaction = args.FeeTaxTransaction;
            if (taxTransaction != null)
            {
                var taxCodeService = company.Application.CreateService<ITaxCodeService>(company);
                var taxCode = taxCodeService.GetItemById(taxTransaction.TaxCodeId);
                if (taxCode != null)
                {
                    switch (taxCode.CodeType)
                    {
                        case TaxCodeType.Normal:
                            foreach (var child in taxCode.Children)
                            {
                                // Each child is an id that is looked up again, and only one level
                                // of children is examined.
                                if(taxCodeService.GetItemById(child).CodeType == TaxCodeType.GroupOfBarter)
                                {
                                    e.Result.Code = ValidationCodes.NotBarterTax;
                                    e.Result.Parameters = new object[] { TaxCodeType.GroupOfBarter };
                                    return false;
                                }
                            }
                            break;
                        case TaxCodeType.GroupOfBarter:
                            e.Result.Code = ValidationCodes.NotBarterTax;
                            e.Result.Parameters = new object[] { TaxCodeType.GroupOfBarter };
                            return false;
                        default:
                            break;
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Error rule that rejects capital tax for adjustments. Capital or GroupOfCapital fails
        /// directly, and a Normal code fails when any direct child is Capital or GroupOfCapital. No
        /// tax transaction, an unknown code or any other type passes.
        /// </summary>
        public bool ValidationAdjustmentTaxCode(object businessObject, BusinessRuleArgs e)
        {
            var args = (IBankDepositAdjustments)businessObject;

            // To be validated only if we are processing the adjustments section. 
            if (!args.ValidateAdjustmentSection)
            {
                return true;
            }

            // The as-cast gives null for any other company file type, so when a tax transaction is
            // set, e.CompanyFile must be an ISAPICompanyFile.
            var company = e.CompanyFile as ISAPICompanyFile;
            var taxTransaction = args.AdjustmentTaxTransaction;
            if (taxTransaction != null)
            {
                var taxCodeService = company.Application.CreateService<ITaxCodeService>(company);
                var taxCode = taxCodeService.GetItemById(taxTransaction.TaxCodeId);
                if (taxCode != null)
                {
                    if (taxCode.CodeType == TaxCodeType.Capital || taxCode.CodeType == TaxCodeType.GroupOfCapital)
                    {
                        e.Result.Code = ValidationCodes.NotCapitalTax;
                        e.Result.Parameters = new object[] { TaxCodeType.Capital, TaxCodeType.GroupOfCapital };
                        return false;
                    }

                    if (taxCode.CodeType == TaxCodeType.Normal)
                    {
                        foreach (var child in taxCode.Children)
                        {
                            var tc = taxCodeService.GetItemById(child);
                            if (tc.CodeType == TaxCodeType.Capital || tc.CodeType == TaxCodeType.GroupOfCapital)
                            {
                                e.Result.Code = ValidationCodes.NotCapitalTax;
                                e.Result.Parameters = new object[] { TaxCodeType.Capital, TaxCodeType.GroupOfCapital };
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Borrows the framework's own rules for the four event and line types and re-targets them
        /// at the helper. For each map, rules whose property is in the event column are kept and
        /// renamed to the matching helper property. Example: a cash payment line rule on Amount
        /// becomes a helper rule on FeeAmount. Each map applies only to its own type, so header
        /// AccountId and line AccountId go to different helper properties.
        /// </summary>
        protected override IEnumerable<IBusinessRuleDescriptor> GetInternalValidationRules()
        {
            var result = new List<IBusinessRuleDescriptor>();

            foreach (var rule in GetValidationService().GetValidationRules(typeof(ICashPaymentEvent)).Where(brd => _cashPaymentEventMap.Select(pair => pair[1]).Contains(brd.PropertyName)))
            {
                result.Add(new BusinessRuleDescriptor(rule, typeof(IBankDepositAdjustments), GetHelperObjectProperty(_cashPaymentEventMap, rule.PropertyName)));
            }

            foreach (var rule in GetValidationService().GetValidationRules(typeof(ICashPaymentEventLine)).Where(brd => _cashPaymentEventLineMap.Select(pair => pair[1]).Contains(brd.PropertyName)))
            {
                result.Add(new BusinessRuleDescriptor(rule, typeof(IBankDepositAdjustments), GetHelperObjectProperty(_cashPaymentEventLineMap, rule.PropertyName)));
            }

            foreach (var rule in GetValidationService().GetValidationRules(typeof(ICashReceiptEvent)).Where(brd => _cashReceiptEventMap.Select(pair => pair[1]).Contains(brd.PropertyName)))
            {
                result.Add(new BusinessRuleDescriptor(rule, typeof(IBankDepositAdjustments), GetHelperObjectProperty(_cashReceiptEventMap, rule.PropertyName)));
            }

            foreach (var rule in GetValidationService().GetValidationRules(typeof(ICashReceiptEventLine)).Where(brd => _cashReceiptEventLineMap.Select(pair => pair[1]).Contains(brd.PropertyName)))
            {
                result.Add(new BusinessRuleDescriptor(rule, typeof(IBankDepositAdjustments), GetHelperObjectProperty(_cashReceiptEventLineMap, rule.PropertyName)));
            }

            return result;
        }



        /// <summary>
        /// Validates one helper property. For each enabled section it builds unsaved events, then
        /// runs the event or line rules for every map row whose helper column equals
        /// helperPropertyName. Example: AdjustmentsAccountId validates the AccountId of both
        /// headers when both sections are on. The results are then patched for account types and
        /// passed with the helper to UnMapValidationResult.
        /// </summary>
        protected override IEnumerable<IValidationResult> OnValidate(IHelperObjectBase helper, string helperPropertyName)
        {
            var h = (IBankDepositAdjustments) helper;

            var results = new List<IValidationResult>();

            // To be validated only if we are processing the fees section. 
            if (h.ValidateFeesSection)
            {
                var cashPayment = SetupCashPaymentEvent(h);
                var cashPaymentLine = SetupCashPaymentEventLine(h, cashPayment);

                foreach (var propertyName in _cashPaymentEventMap.Where(p => p[0] == helperPropertyName).Select(p => p[1]))
                {
                    results.AddRange(Validate(cashPayment, propertyName));
                }


                foreach (var propertyName in _cashPaymentEventLineMap.Where(p => p[0] == helperPropertyName).Select(p => p[1]))
                {
                    results.AddRange(Validate(cashPaymentLine, propertyName));
                }
            }

            // To be validated only if the adjustment section is validated.
            if (h.ValidateAdjustmentSection)
            {
                var cashReceipt = SetupCashReceiptEvent(h);
                var cashReceiptLine = SetupCashReceiptEventLine(h, cashReceipt);

                foreach (var propertyName in _cashReceiptEventMap.Where(p => p[0] == helperPropertyName).Select(p => p[1]))
                {
                    results.AddRange(Validate(cashReceipt, propertyName));
                }


                foreach (var propertyName in _cashReceiptEventLineMap.Where(p => p[0] == helperPropertyName).Select(p => p[1]))
                {
                    results.AddRange(Validate(cashReceiptLine, propertyName));
                }
            }

            // Patching the result for account type
            PatchValidationResults(results);

            UnMapValidationResult(results, helper, helperPropertyName);
            return results;
        }

        /// <summary>
        /// Validates the whole helper by validating each enabled section's event, then moving every
        /// result onto the helper under the mapped property name.
        /// </summary>
        protected override IEnumerable<IValidationResult> OnValidate(IHelperObjectBase helper)
        {
            var h = (IBankDepositAdjustments)helper;

            var results = new List<IValidationResult>();

            // Neither section has been enabled for validation, this implies an exclusive OR was not enforced when creating the object
            if (!h.ValidateFeesSection && !h.ValidateAdjustmentSection && h.FeeAmount.Value == 0 && h.AdjustmentAmount.Value == 0)
            {
                // To try and stay consitent with the validation framework, we are calling a fee value required validation only. 
                // Could potentially throw in the Adjustment required validation but, it contains more remarks and could just confuse the caller with information overload.
                var fv = new BusinessRule(ValidationFeeAmountRequired, Severity.Error, PROPERTY_FEEAMOUNT, "Fee value is required.");
                results.AddRange(fv.ValidateRule(h));

                return results;
            }

            if (h.ValidateFeesSection)
            {
                var cashPayment = SetupCashPaymentEvent(h);
                // The line is kept for its side effect of being appended to cashPayment.Lines, so
                // line results can come back through the event's validation, as the line check
                // below expects.
                var cashPaymentLine = SetupCashPaymentEventLine(h, cashPayment);

                var currentResults = Validate(cashPayment);
                foreach (var result in currentResults)
                {
                    if (result.BusinessObject is ICashPaymentEvent)
                    {
                        // Header results and line results use different maps, because both may
                        // name AccountId while meaning different helper properties.
                        result.PropertyName = GetHelperObjectProperty(_cashPaymentEventMap, result.PropertyName);
                    }

                    if (result.BusinessObject is ICashPaymentEventLine)
                    {
                        result.PropertyName = GetHelperObjectProperty(_cashPaymentEventLineMap, result.PropertyName);
                    }

                    // Pointing every result at the helper is what lets PatchValidationResults
                    // match them through the helper's income and expense property names.
                    result.BusinessObject = helper;

                    results.Add(result);
                }
            }

            if (h.ValidateAdjustmentSection)
            {
                var cashReceipt = SetupCashReceiptEvent(h);
                var cashReceiptLine = SetupCashReceiptEventLine(h, cashReceipt);

                var currentResults = Validate(cashReceipt);
                foreach (var result in currentResults)
                {
                    if (result.BusinessObject is ICashReceiptEvent)
                    {
                        result.PropertyName = GetHelperObjectProperty(_cashReceiptEventMap, result.PropertyName);
                    }

                    if (result.BusinessObject is ICashReceiptEventLine)
                    {
                        result.PropertyName = GetHelperObjectProperty(_cashReceiptEventLineMap, result.PropertyName);
                    }

                    result.BusinessObject = helper;

                    results.Add(result);
                }
            }

            // Patching the result for account type
            PatchValidationResults(results);

            return results;
        }
    }
}
