/*
 * Imports chart-of-accounts records. Each record is matched to an existing account by its
 * identifier, with numeric account numbers formatted first. The account is then inserted or
 * updated through the base import service; afterwards the record's last cheque number is saved and
 * the formatter's identifier mapping is updated. AddImportRules registers the checks. Rules taking
 * a ref string work on a raw record value and may rewrite it; rules taking a business object get
 * the mapped account and correct it in place. Both kind return false with a code to report what
 * happened. Which rules are registered depends on whether the company uses alphanumeric
 * identifiers and whether its compliance region is AU. Many rules read other columns of the
 * current record through GetRecordValue.
 */
#region

using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Text.RegularExpressions;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.ProfitSplit;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.API.Services.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.ImportExport.Helpers;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.ImportExport;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.ImportExportServices;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.Entities;
using VALNEVIK.Huxley.ValidationFramework;
using VALNEVIK.Huxley.Utilities.ARLive.Account;
using VALNEVIK.Huxley.Services.Validation.EntityValidation;
using VALNEVIK.Huxley.Utilities.Context;
using VALNEVIK.Huxley.Presentation.API;

#endregion

namespace VALNEVIK.Huxley.Services.ImportExport.Import.Entities
{
    [RegisterProfiledType(typeof(IAccountImportService))]
    public class AccountImportService : ImportService<IAccount, IAccountService>, IAccountImportService
    {
        #region Fields

        #region AU Flavour

        // after mapping
        private AUAccountFormatter _formatter;

        /// <summary>
        /// PROPERTY name must be the same as the attribute in ImportProperty attributes
        /// </summary>
        private const string PROPERTY_ACCOUNTNUMBER = "AccountNumber";
        private const string PROPERTY_ACCOUNTNAME = "AccountName";
        private const string PROPERTY_ISHEADER = "IsHeader";
        private const string PROPERTY_OPENINGBALANCE = "OpeningBalance";
        private const string PROPERTY_ACCOUNTTYPE = "AccountType";
        private const string PROPERTY_TAXCODE = "TaxCodeId";
        private const string PROPERTY_CURRENCY = "CurrencyId";
        private const string PROPERTY_ISINACTIVE = "IsInActive";
        private const string PROPERTY_ACCOUNTLINKCODE = "AccountantLinkCode";
        /// <summary>
        /// The dotted names reach into the account's BankingDetails object, which OnItemCreated
        /// supplies for new accounts.
        /// </summary>
        private const string PROPERTY_BANKNUMBER = "BankingDetails.BankDetails.BankNumber";
        private const string PROPERTY_BANKACCOUNTNUMBER = "BankingDetails.BankDetails.BankAccountNumber";
        private const string PROPERTY_BANKACCOUNTNAME = "BankingDetails.BankDetails.BankAccountName";
        private const string PROPERTY_CREATEBANKFILE = "BankingDetails.CreateBankFile";
        private const string PROPERTY_COMPANYTRADINGNAME = "BankingDetails.CompanyTradingName";
        private const string PROPERTY_BANKCODE = "BankingDetails.BankCode";
        private const string PROPERTY_DIRECTENTRYUSERID = "BankingDetails.DirectEntryUserId";
        private const string PROPERTY_INCLUDESELFBALTRN = "BankingDetails.IncludeSelfBalancingTransaction";
        private const string PROPERTY_DESCRIPTION = "AccountDescription";
        private const string PROPERTY_STATEMENTOFCASHFLOW = "ClassificationForStatementOfCashFlow";
        private const string PROPERTY_REPORTSUBTOTAL = "ReportSubtotal";
        private const string PROPERTY_LASTCHEQUENUMBER = "LastChequeNumber";
        private const string PROPERTY_PARENTACCOUNTIDENTIFIER = "ParentAccountIdentifier";

        #endregion

        /// <summary>
        /// Created on first use by the AccountBalanceService property and then reused for the life
        /// of this service.
        /// </summary>
        private IAccountBalanceService _accountBalanceService;
        #endregion

        /// <summary>
        /// Duplicate records may be updated, replaced or skipped. Records are matched only by
        /// account identifier.
        /// </summary>
        public AccountImportService(ICompanyFile cf) : base(cf)
        {
            AcceptableMode = DuplicateCheckMode.Update | DuplicateCheckMode.Replace | DuplicateCheckMode.Skip;
            AcceptableIdentifyBy = IdentifyBy.Identifier;
        }

        #region Properties

        // NOTE only have one flavour for the moment
        protected override IEntityFormatter<IAccount> GetFormatter()
        {
            // Created once and reused. InsertItem and UpdateItem cast it back to
            // AUAccountFormatter to keep its identifier mapping current.
            if (_formatter == null)
            {
                _formatter = new AUAccountFormatter(Cache);
            }
            return _formatter;
        }

        #endregion

        #region Methods

        public override IEnumerable<IImportExportPropertyInfo> GetProperties()
        {
            // Keeps only the import properties whose attribute name starts with "Account_".
            var properties = base.GetProperties().Where(x => x.Attribute.ToString().StartsWith("Account_")).ToList();

            // With alphanumeric identifiers, the account type cannot be taken from the number's
            // leading digit, so the Account_Type column becomes mandatory.
            if (UseAlphaAccountidentifier(CompanyFile))
            {
                ((ImportExportPropertyInfo)properties.Where(p => p.Attribute.ToString() == "Account_Type").First()).IsMandatory = true;
            }

            return properties;
        }

        protected override void OnItemCreated(IAccount item)
        {
            var accountService = CompanyFile.Application.CreateService<IAccountService>(CompanyFile);
            // Every new account gets an empty banking detail object, so the banking columns and
            // CreateBankFileSpecified have an object to work on.
            item.BankingDetails = accountService.GetNewAccountBankDetail();
        }

        /// <summary>
        /// Obtain the item (account)
        /// </summary>
        /// <returns></returns>
        protected override IAccount GetItem(ImportSettings settings)
        {
            // Rules also call this as GetItem(null) to find the existing account for the current
            // record.
            var accNumber = GetRecordValue(PROPERTY_ACCOUNTNUMBER);

            bool isAlphaAccountidentifier = UseAlphaAccountidentifier(CompanyFile);

            // Numeric account numbers need at least two characters and alphanumeric identifiers at
            // least one. Anything shorter, or empty, returns null without a lookup.
            int minLength = isAlphaAccountidentifier ? 1 : 2;

            if (!string.IsNullOrEmpty(accNumber) && accNumber.Length >= minLength)
            {
                if (!isAlphaAccountidentifier)
                {
                    // A numeric number that fails the utility's check returns null rather than
                    // being looked up. One that passes is normalised to the stored format before
                    // the lookup.
                    if (!AccountUtility.IsValidAccountNumber(accNumber)) return null;

                    accNumber = AccountUtility.GetFormattedAccountNumber(accNumber);
                }

                return AccountService.GetAccountByIdentifier(accNumber);
            }

            return null;
        }

        protected override void InsertItem(IAccount entity, out IEnumerable<IValidationResult> validationResults, bool suppressChanges, bool validateItem)
        {
            base.InsertItem(entity, out validationResults, suppressChanges, validateItem);

            // This runs after the base insert, so it uses InsertedEntity, which carries the new
            // account's Id needed for the cheque sequence and the mapping.
            SaveLastChequeNumber(InsertedEntity);

            ((AUAccountFormatter)Formatter).AddOrUpdateAccountToIdentifilerMapping(InsertedEntity);
        }

        protected override void InsertItem(IAccount entity, out IEnumerable<IValidationResult> validationResults, bool suppressChanges)
        {
            // This overload never asks for item validation: it always passes false for
            // validateItem.
            this.InsertItem(entity, out validationResults, suppressChanges, false);
        }

        private void SaveLastChequeNumber(IAccount entity)
        {
            // A blank column, or one that does not parse as a long, is skipped without any
            // message. For example, "001234" saves 1234, while "12a" saves nothing.
            var chequeNumberToSave = GetRecordValue(PROPERTY_LASTCHEQUENUMBER, (string)null);

            var chequeNumber = 0L;
            if (string.IsNullOrEmpty(chequeNumberToSave) || (!long.TryParse(chequeNumberToSave, out chequeNumber)))
            {
                return;
            }
            CompanyFile.Application.CreateService<IAccountService>(CompanyFile).InsertChequeSequenceNumber(chequeNumber, entity.Id);
        }

        protected override void UpdateItem(IAccount entity, WarningsConfirmationDelegate warningCallback, bool suppressChanges)
        {
            base.UpdateItem(entity, warningCallback, suppressChanges);

            // As with inserts, the cheque number and the identifier mapping are refreshed after
            // the base update has run.
            SaveLastChequeNumber(entity);

            ((AUAccountFormatter)Formatter).AddOrUpdateAccountToIdentifilerMapping(entity);
        }

        protected override IEnumerable<ValidationCodes> GetRejectItemCodes(IAccount entity)
        {
            // Only the "header-level entity cannot be modified" code causes the item to be
            // rejected.
            return new ValidationCodes[] { ValidationCodes.ValidateImportRecordHeaderLevelEntityCanNotBeModified };
        }

        #endregion

        #region Validation Rules

        protected override void AddImportRules()
        {
            // NOTE: Validation of fields are generally in this order:
            // IsEmpty, Max values, is integer, value exists - if applicable
            bool isAlphaAccountidentifier = UseAlphaAccountidentifier(CompanyFile);

            // Account Numbers
            ImportValidationManager.AddImportRule(CommonImportRules.IsEmpty, Severity.Reject, PROPERTY_ACCOUNTNUMBER, ValidationCodes.ImportRecordAccountIdentifierMissing);

            // Numeric account numbers are checked for length, for being an integer and for a valid
            // leading digit. For alphanumeric identifiers, a blank account type is rejected
            // instead.
            if (!isAlphaAccountidentifier)
            {
                ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Reject, PROPERTY_ACCOUNTNUMBER, ValidationCodes.ImportRecordAccountNumberTooLong);
                ImportValidationManager.AddImportRule(CommonImportRules.IsInteger, Severity.Reject, PROPERTY_ACCOUNTNUMBER, ValidationCodes.ImportRecordAccountNumberNotValid);
                ImportValidationManager.AddImportRule(ValidAccountNumberPrefix, Severity.Reject, PROPERTY_ACCOUNTNUMBER);
            }
            else
            {
                ImportValidationManager.AddImportRule(CommonImportRules.IsEmpty, Severity.Reject, PROPERTY_ACCOUNTTYPE, ValidationCodes.ImportRecordAccountTypeRequired);
            }

            // Registered in both modes; the pattern it applies differs between them (see
            // ValidAccountNumberActualPart).
            ImportValidationManager.AddImportRule(ValidAccountNumberActualPart, Severity.Reject, PROPERTY_ACCOUNTNUMBER);

            if (isAlphaAccountidentifier)
            {
                // Parent links are checked only for alphanumeric identifiers, the only mode here
                // that imports a parent identifier rule.
                ImportValidationManager.AddImportRule(ParentAccountNotCircular, Severity.Reject, PROPERTY_PARENTACCOUNTIDENTIFIER);
            }

            // Account Names
            //NOTE AU does not reject import if account name missing, defaults to a placeholder name
            ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Require, PROPERTY_ACCOUNTNAME, ValidationCodes.ImportRecordAccountNameTooLong);
            // A missing name is replaced rather than rejected (see ReplaceNullOrEmpty).
            ImportValidationManager.AddImportRule(ReplaceNullOrEmpty, Severity.Require, PROPERTY_ACCOUNTNAME);

            // IsHeader
            ImportValidationManager.AddImportRule(ValidationHeaderLevel, Severity.Require, PROPERTY_ISHEADER);
            // Each header rule that fails turns the account back into a detail account by clearing
            // IsHeader, so any one of them can undo the header flag.
            ImportValidationManager.AddImportRule(ValidationHeaderCurrentBalance, Severity.Require, PROPERTY_ISHEADER);
            ImportValidationManager.AddImportRule(ValidationHeaderLinkedTransactions, Severity.Require, PROPERTY_ISHEADER);
            ImportValidationManager.AddImportRule(ValidationHeaderNonZeroPeriodicBalance, Severity.Require, PROPERTY_ISHEADER);
            ImportValidationManager.AddImportRule(ValidationHeaderBudgets, Severity.Require, PROPERTY_ISHEADER);
            ImportValidationManager.AddImportRule(ValidationHeaderUsedInBankRegister, Severity.Require, PROPERTY_ISHEADER);

            // Opening Balance
            ImportValidationManager.AddImportRule(BalanceMaxNumericChars, Severity.Require, PROPERTY_OPENINGBALANCE);
            ImportValidationManager.AddImportRule(CommonImportRules.IsCurrency, Severity.Require, PROPERTY_OPENINGBALANCE, ValidationCodes.ImportRecordOpeningBalanceNotValid);

            // check blank for headers
            ImportValidationManager.AddImportRule(BalanceIgnoredIfHeader, Severity.Require, PROPERTY_OPENINGBALANCE);
            // Blanks an opening balance given for the current earnings account, whether that is
            // the company default or one from this year's profit split.
            ImportValidationManager.AddImportRule(BalanceIgnoredIfCurrentEarnings, Severity.Require, PROPERTY_OPENINGBALANCE);
            ImportValidationManager.AddImportRule(ValidationOpeningBalance, Severity.Require, PROPERTY_OPENINGBALANCE);

            // Account Type & SubType
            ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Reject, PROPERTY_ACCOUNTTYPE,
                ValidationCodes.ImportRecordAccountTypeTooLong);
            // Normalises the type column to a SubAccountType name, or rejects it.
            ImportValidationManager.AddImportRule(ValidAccountType, Severity.Reject, PROPERTY_ACCOUNTTYPE);

            // header accounts must be of value Default
            ImportValidationManager.AddImportRule(AccountTypeDefaultIfHeader, Severity.Require, PROPERTY_ACCOUNTTYPE);
            // For numeric identifiers with no subtype, derives one from the account number's
            // leading digit.
            ImportValidationManager.AddImportRule(AccountTypeNotSpecifiedDefault, Severity.Require, PROPERTY_ACCOUNTTYPE);

            // NOTE: there is only ONE account for cash and bank accounts at one time, so do not need to check for 2
            ImportValidationManager.AddImportRule(ValidationBankCreditSubTypeLinkedTransactions, Severity.Require, PROPERTY_ACCOUNTTYPE);

            // Check bank account fields
            ImportValidationManager.AddImportRule(CommonImportRules.IsInteger, Severity.Require, PROPERTY_LASTCHEQUENUMBER, ValidationCodes.ImportRecordLastChequeNumberNotValid);
            ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Require, PROPERTY_LASTCHEQUENUMBER, ValidationCodes.ImportRecordLastChequeNumberTooLong);
            // A cheque number given for anything other than a Bank account is blanked.
            ImportValidationManager.AddImportRule(LastChequeNumberOnlyApplicableToBankType, Severity.Require, PROPERTY_LASTCHEQUENUMBER);

            //Currency
            //NOTE AU does not reject when currency is invalid, just leaves blank
            ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Reject, PROPERTY_CURRENCY, ValidationCodes.ImportRecordCurrencyTooLong);

            //Tax Code
            //NOTE AU does not reject when tax code invalid, sets it to N-T instead
            ImportValidationManager.AddImportRule(StringMaxLength, Severity.Require, PROPERTY_TAXCODE);
            // An invalid tax code, or a blank one on a new account, becomes "N-T" and does not
            // cause a rejection.
            ImportValidationManager.AddImportRule(IsValidTaxCode, Severity.Require, PROPERTY_TAXCODE);
            ImportValidationManager.AddImportRule(IsTaxCodeRequired, Severity.Require, PROPERTY_TAXCODE);

            // Account Link Code
            ImportValidationManager.AddImportRule(AccountantLinkCodeModified, Severity.Require, PROPERTY_ACCOUNTLINKCODE);
            ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Require, PROPERTY_ACCOUNTLINKCODE, ValidationCodes.ImportRecordAccountLinkCodeTooLong);


            // Bank account fields
            ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Require, PROPERTY_BANKACCOUNTNUMBER, ValidationCodes.ImportRecordAccountBankAccountNumberTooLong);
            // The pattern comes from the rule's configured parameters, not from this class.
            ImportValidationManager.AddImportRule(CommonImportRules.RegularExpressionMatch, Severity.Require, PROPERTY_BANKACCOUNTNUMBER, ValidationCodes.ImportRecordAccountBankAccountNumberInvalid);
            ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Require, PROPERTY_BANKACCOUNTNAME, ValidationCodes.ImportRecordAccountBankAccountNameTooLong);
            // Uppercases the name and, on a pattern mismatch, either falls back to a parameter
            // value or clears it.
            ImportValidationManager.AddImportRule(ValidateBankAccountName, Severity.Require, PROPERTY_BANKACCOUNTNAME, ValidationCodes.ImportRecordAccountBankAccountNameInvalid);

            // Description
            ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Require, PROPERTY_DESCRIPTION, ValidationCodes.ImportRecordAccountDescriptionTooLong);

            // Classification
            ImportValidationManager.AddImportRule(ClassificationRequired, Severity.Require, PROPERTY_STATEMENTOFCASHFLOW);

            // Report Subtotal
            ImportValidationManager.AddImportRule(ReportSubtotalNotAllowedForDetailAccount, Severity.Require, PROPERTY_REPORTSUBTOTAL);

            // Auto-Direct entry only applies to AU region
            if (CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.AU)
            {
                // Cleanses a six-digit BSB into "NNN-NNN" before the regular expression check on
                // the next line sees it.
                ImportValidationManager.AddImportRule(BsbFormat, Severity.Cleanse, PROPERTY_BANKNUMBER);
                ImportValidationManager.AddImportRule(CommonImportRules.RegularExpressionMatch, Severity.Require, PROPERTY_BANKNUMBER, ValidationCodes.ImportRecordAccountBankingBankNumberInvalid);

                // Keeps the bank-file switch consistent with the bank code and direct entry user
                // id columns.
                ImportValidationManager.AddImportRule(CreateBankFileSpecified, Severity.Require, PROPERTY_CREATEBANKFILE);
                ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Require, PROPERTY_COMPANYTRADINGNAME, ValidationCodes.ImportRecordAccountBankingCompanyTradingNameTooLong);
                // Uppercases the trading name before it is matched against its pattern.
                ImportValidationManager.AddImportRule(UpperCase, Severity.Cleanse, PROPERTY_COMPANYTRADINGNAME);
                ImportValidationManager.AddImportRule(CommonImportRules.RegularExpressionMatch, Severity.Require, PROPERTY_COMPANYTRADINGNAME, ValidationCodes.ImportRecordAccountBankingCompanyTradingNameInvalid);
                ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Require, PROPERTY_BANKCODE, ValidationCodes.ImportRecordAccountBankingBankCodeTooLong);
                ImportValidationManager.AddImportRule(CommonImportRules.RegularExpressionMatch, Severity.Require, PROPERTY_BANKCODE, ValidationCodes.ImportRecordAccountBankingBankCodeInvalid);
                ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Require, PROPERTY_DIRECTENTRYUSERID, ValidationCodes.ImportRecordAccountBankingDirectEntryUserIDTooLong);
                ImportValidationManager.AddImportRule(CommonImportRules.RegularExpressionMatch, Severity.Require, PROPERTY_DIRECTENTRYUSERID, ValidationCodes.ImportRecordAccountBankingDirectEntryUserIDInvalid);
            }
        }

        #region Common

        /// <summary>
        /// tax code flavour of StringMaxLength,
        /// sets the value to N-T when it is too long
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="e">The <see cref="ImportRuleArgs"/> instance containing the event data.</param>
        /// <returns>True if valid; otherwise false.</returns>
        private bool StringMaxLength(ref string value, ImportRuleArgs e)
        {
            // Acts only when the rule is attached to TaxCodeId; for any other property it returns
            // true without checking anything. The result parameters carry the value as the common
            // check left it, followed by the replacement.
            if (e.Rule.PropertyName == PROPERTY_TAXCODE)
            {
                if (!CommonImportRules.StringMaxLength(ref value, e))
                {
                    e.Result.Code = ValidationCodes.ImportRecordAccountTaxCodeTooLong;
                    e.Result.Parameters = new object[] { value, "N-T" };
                    value = "N-T";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// When the shared opening-balance rule fails, the imported balance is put back to
        /// TrackedOpeningBalance. The shared rule's code is replaced with
        /// ValidateImportRecordContainsErrors.
        /// </summary>
        private bool ValidationOpeningBalance(object businessObject, BusinessRuleArgs e)
        {
            if (!AccountValidation.ValidationOpeningBalance(businessObject, e))
            {
                var entity = (ISAPIAccount)businessObject;
                entity.OpeningBalance.Value = entity.TrackedOpeningBalance.Value;
                e.Result.Code = ValidationCodes.ValidateImportRecordContainsErrors;
                return false;
            }
            return true;
        }

        private bool IsValidTaxCode(ref string value, ImportRuleArgs e)
        {
            // used to check if the account is being updated
            if (e.Rule.PropertyName == PROPERTY_TAXCODE)
            {
                var existingAccount = e.ExistingEntity as IAccount;
                // Because && binds tighter than ||, the rule fails in two cases: when the account
                // is new or not found and the value is blank, or when the common check rejects the
                // value against the cached tax codes. A blank value on an existing account is left
                // to the common check alone.
                if ((existingAccount == null || existingAccount.IsNew) && string.IsNullOrEmpty(value) ||
                    !CommonImportRules.IsValidTaxCode(Cache.GetItemMap<ITaxCode>(), ref value, e))
                {
                    e.Result.Code = ValidationCodes.ImportRecordAccountTaxCodeInvalid;
                    e.Result.Parameters = new object[] { value, "N-T" };
                    value = "N-T";
                    return false;
                }
            }
            return true;
        }

        private bool IsTaxCodeRequired(object businessObject, BusinessRuleArgs e)
        {
            var entity = (IAccount)businessObject;
            // A header account may not keep a tax code. A positive TaxCodeId is cleared to null
            // and reported with the id it had.
            if (entity.IsHeader && entity.TaxCodeId != null && Convert.ToInt32(entity.TaxCodeId) > 0)
            {
                e.Result.Code = ValidationCodes.ImportRecordAccountTaxCodeNotPermittedIfHeader;
                e.Result.Parameters = new object[] { entity.TaxCodeId };
                entity.TaxCodeId = null;
                return false;
            }

            return true;
        }

        private bool ValidateBankAccountName(ref string value, ImportRuleArgs e)
        {
            // An empty name passes unchanged. Any other name is uppercased before it is matched,
            // so the pattern sees capital letters only.
            if (value.Length > 0)
            {
                value = value.ToUpper();
                var paramCount = e.Rule.Parameters.Count();
                // The first rule parameter is the pattern and the optional second is a fallback
                // name. Without a pattern, the uppercased value passes.
                if (paramCount >= 1)
                {
                    var regEx = e.Rule.Parameters.ElementAt(0).Value;
                    if (!Regex.IsMatch(value, regEx))
                    {
                        // new account, revert to account name
                        if (e.ExistingEntity == null && paramCount >= 2)
                        {
                            // A new account (no existing entity) takes the fallback name. An
                            // update, or a rule with no fallback, clears the name instead.
                            value = e.Rule.Parameters.ElementAt(1).Value;
                            e.Result.Code = ValidationCodes.ImportRecordAccountBankingInvalidForeignCharacter;
                        }
                        else // updating account, delete
                        {
                            value = string.Empty;
                            e.Result.Code = ValidationCodes.ImportRecordAccountBankingMissingValue;
                        }

                        return false;
                    }
                }
            }

            return true;
        }
        #endregion

        #region AU specific
        private bool ValidAccountNumberActualPart(ref string value, ImportRuleArgs e)
        {
            var isAlphaAccountIdentifier = UseAlphaAccountidentifier(e.CompanyFile);

            // Alphanumeric identifiers may hold any 1 to 10 characters; for example, "SALES-01"
            // passes and an 11-character identifier fails. Numeric numbers use the pattern from
            // the first rule parameter and fail with ExceedsFormatLength.
            var regex = isAlphaAccountIdentifier ? "^.{1,10}$" : e.Rule.Parameters.ElementAt(0).Value;
            var errorCode = isAlphaAccountIdentifier ? ValidationCodes.ImportRecordAccountNumberTooLong : ValidationCodes.ImportRecordAccountNumberExceedsFormatLength;

            return IsValidAccountNumber(ref value, e, regex, errorCode);
        }

        private bool IsValidAccountNumber(ref string value, ImportRuleArgs e, string regex, ValidationCodes errorCode)
        {
            // Empty values pass here, because the IsEmpty rule already reports them.
            if (!string.IsNullOrEmpty(value))
            {
                var isValid = Regex.IsMatch(value, regex);
                if (!isValid)
                {
                    // A mismatched number is replaced by the rule's "Default" parameter, or by an
                    // empty string when that parameter is absent.
                    value = e.Rule.Parameters.GetFirstValueByName("Default", string.Empty);
                    e.Result.Code = errorCode;
                    return false;
                }
            }
            return true;
        }

        private bool ValidAccountNumberPrefix(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                var numValue = -1;
                // The first character must be a digit that is a defined AccountType value. A
                // letter, or an undefined digit, fails with UnexpectedPrefix.
                if (int.TryParse(value.Substring(0, 1), out numValue) && Enum.IsDefined(typeof(AccountType), numValue))
                {
                    var accountType = (AccountType)numValue;
                    // The subtype comes from the type column only, not from an existing account. A
                    // blank or unrecognised type column gives Unknown, which passes.
                    var subType = GetSubAccountTypeFromRecord(false);
                    // For example, a number whose leading digit is the Assets value, paired with a
                    // type column of "Revenue", fails with InvalidPrefix, because Revenue is not
                    // in SUBTYPE_ASSET.
                    if (subType != SubAccountType.Unknown && !IsSubAccountTypeMatchesAccountType(accountType, subType))
                    {
                        e.Result.Code = ValidationCodes.ImportRecordAccountNumberInvalidPrefix;
                        e.Result.Parameters = new object[] { value, subType }; // arguments: actualValue, subType
                        return false;
                    }
                    return true; // accountType good, move on to next check.
                }

                // value must be invalid, as it's not an AccountType. See AccountUtility.cs in LLBLGenDomain
                e.Result.Code = ValidationCodes.ImportRecordAccountNumberUnexpectedPrefix;
                e.Result.Parameters = new object[] { value }; // arguments: actualValue
                return false; // don't continue to next check. 
            }
            return true;
        }

        private bool ParentAccountNotCircular(ref string value, ImportRuleArgs e)
        {
            var parentAccountIdentifierWanted = value;

            if (!string.IsNullOrEmpty(parentAccountIdentifierWanted))
            {
                // The record's own identifier, with spaces removed, is compared with the
                // identifier of the wanted parent's parent in the cache.
                var accIdentifierWanted = GetAccountNumberFromRecord();

                //will find the parent account to the account where the parent account identifaction is the same as the account record.
                var parentAccount = Cache.GetItemList<IAccount>().GetAccountByIdentifier(parentAccountIdentifierWanted);
                if (parentAccount != null)
                {
                    var parentOfParentAccount = Cache.GetItemList<IAccount>().GetAccountById(parentAccount.ParentAccountId);
                    if (parentAccount != null && parentOfParentAccount != null)
                    {
                        var identifierOfParentofParent = parentOfParentAccount.Identifier;
                        // invalid if the Parent Account of the parent account is our account
                        if (parentAccountIdentifierWanted.Equals(parentAccount.Identifier) && accIdentifierWanted.Equals(identifierOfParentofParent))
                        {
                            e.Result.Code = ValidationCodes.ImportRecordAccountParentAccountCircular;
                            e.Result.Parameters = new object[] { parentAccountIdentifierWanted, accIdentifierWanted };
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        // property missing
        private bool ReplaceNullOrEmpty(object businessObject, BusinessRuleArgs e)
        {
            if (e.Rule.PropertyName == PROPERTY_ACCOUNTNAME)
            {
                var value = (IAccount)businessObject;
                if (string.IsNullOrEmpty(value.AccountName))
                {

                    // The replacement name is the rule's first parameter, or "New Account" when
                    // the rule has no parameters.
                    var failureMode = e.Rule.Parameters != null && e.Rule.Parameters.Any() ? e.Rule.Parameters.ElementAt(0).Value : "New Account";
                    value.AccountName = failureMode;
                    e.Result.Code = ValidationCodes.ImportRecordAccountNameMissing;
                    return false;
                }
            }
            return true;
        }

        private bool ValidationHeaderLevel(object businessObject, BusinessRuleArgs e)
        {
            var entity = (IAccount)businessObject;
            // An account at level 4 cannot be a header; it is turned back into a detail account.
            if (entity.IsHeader && entity.Level == 4)
            {
                entity.IsHeader = false;
                e.Result.Code = ValidationCodes.ImportRecordAccountHeaderLevelNotPermitted;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the account balance service.
        /// </summary>
        /// <value>
        /// The account service.
        /// </value>
        protected IAccountBalanceService AccountBalanceService
        {
            // Created on first access and cached in _accountBalanceService for later calls.
            get
            {
                if (_accountBalanceService != null)
                {
                    return _accountBalanceService;
                }
                _accountBalanceService = CompanyFile.Application.CreateService<IAccountBalanceService>(CompanyFile);
                return _accountBalanceService;
            }
        }

        private decimal GetAccountCurrentBalance(IAccount account)
        {
            // New accounts, and accounts with no balance record, count as zero.
            if (!account.Id.IsNew())
            {
                var currentBalance = AccountBalanceService.GetItemByAccountId(account.Id);

                if (currentBalance != null)
                {
                    return currentBalance.CurrentBalance.Value;
                }
            }
            return decimal.Zero;
        }

        private bool ValidationHeaderCurrentBalance(object businessObject, BusinessRuleArgs e)
        {
            var entity = (ISAPIAccount)businessObject;
            // Only existing accounts are checked. An account stored as a header (TrackedIsHeader
            // true) keeps the flag. A stored detail account with a non-zero current balance cannot
            // be turned into a header.
            if (entity.IsHeader && Convert.ToDecimal(GetAccountCurrentBalance(entity)) != decimal.Zero)
            {
                if (entity.IsNew)
                {
                    return true; // skip validation
                }

                if (!entity.TrackedIsHeader.Value)
                {
                    entity.IsHeader = false;
                    e.Result.Code = ValidationCodes.ImportRecordAccountHeaderWithNonZeroBalanceNotPermitted;
                    return false;
                }
            }

            return true;
        }

        private bool ValidationHeaderNonZeroPeriodicBalance(object businessObject, BusinessRuleArgs e)
        {
            var entity = (ISAPIAccount)businessObject;
            // Same pattern as the current balance rule, applied to the opening balance: a stored
            // detail account with a non-zero opening balance cannot become a header.
            if (entity.IsHeader && Convert.ToDecimal(entity.OpeningBalance.Value) != decimal.Zero)
            {
                if (entity.IsNew)
                {
                    return true; // skip validation
                }

                if (!entity.TrackedIsHeader.Value)
                {
                    entity.IsHeader = false;
                    e.Result.Code = ValidationCodes.ImportRecordAccountHeaderWithNonZeroBudgetNoTPermitted;
                    return false;
                }
            }

            return true;
        }

        private bool ValidationHeaderLinkedTransactions(object businessObject, BusinessRuleArgs e)
        {
            var entity = (IIntAccount)businessObject;
            // This applies to every existing account flagged as header, including one already
            // stored as a header. The checks run in order and stop at the first link found; any
            // default-account use or link clears IsHeader.
            if (!entity.IsNew && entity.IsHeader)
            {
                var companyFile = (ISAPICompanyFile)e.CompanyFile;
                var accountId = entity.Id;
                var intAccountService = companyFile.Application.CreateService<IIntAccountService>(companyFile);

                if (intAccountService.IsDefaultAccount(accountId)
                    || intAccountService.HasLinkedTransaction(accountId)
                    || intAccountService.HasLinkedCashTemplate(accountId)
                    || intAccountService.HasLinkedInventory(accountId)
                    || intAccountService.HasLinkedTaxCode(accountId)
                    || intAccountService.HasLinkedCard(accountId)
                    || intAccountService.HasLinkedSaleOrPurchase(accountId)
                    || intAccountService.HasLinkedTemplate(accountId))
                {
                    entity.IsHeader = false;
                    e.Result.Code = ValidationCodes.ImportRecordAccountHeaderLinkedTransactionNotPermitted;
                    return false;
                }
            }

            return true;
        }

        private bool ValidationHeaderBudgets(object businessObject, BusinessRuleArgs e)
        {
            var entity = (ISAPIAccount)businessObject;
            var companyFile = e.CompanyFile;
            var value = false;
            // The budget lookup runs for every record, new ones included. Its result matters only
            // when a stored detail account is being made a header.
            value = companyFile.Application.CreateService<IIntAccountBudgetService>(companyFile).HasNonZeroBudget(entity.Id);

            if (entity.IsHeader && !entity.TrackedIsHeader.Value && value)
            {
                entity.IsHeader = false;
                e.Result.Code = ValidationCodes.ImportRecordAccountHeaderBudgetAmountNotPermitted;
                return false;
            }

            return true;
        }

        private bool ValidationHeaderUsedInBankRegister(object businessObject, BusinessRuleArgs e)
        {
            var entity = (IIntAccount)businessObject;
            if (!entity.IsNew && entity.IsHeader)
            {
                var presentationService = e.CompanyFile.Application.CreateService<IPresentationService>(e.CompanyFile);
                // Asks for the register summary over almost the whole SqlDateTime range, one day
                // inside each bound. Any row at all means the account has register activity, and
                // the header flag is cleared.
                var result = presentationService.GetBankRegisterSummary(entity.Id, SqlDateTime.MinValue.Value.AddDays(1), SqlDateTime.MaxValue.Value.AddDays(-1));
                if (result.Any())
                {
                    entity.IsHeader = false;
                    e.Result.Code = ValidationCodes.ImportRecordAccountHeaderBankRegisterUseNotPermitted;
                    return false;
                }
            }

            return true;
        }


        private bool BalanceMaxNumericChars(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                var openingBalance = default(decimal);
                // The first rule parameter is the greatest allowed length of the parsed balance's
                // text. A missing or non-numeric parameter, or an unparseable value, passes.
                if (e.Rule.Parameters.Count() > 0)
                {
                    var param = e.Rule.Parameters.ElementAt(0).Value;
                    var precision = 0;
                    if (Int32.TryParse(param, out precision))
                    {
                        // For example, with a limit of 10, "1234567.89" (10 characters) passes,
                        // while "12345678.90" (11 characters) is blanked. Decimal ToString keeps
                        // the scale and the minus sign, so both count toward the length.
                        if (Decimal.TryParse(value, System.Globalization.NumberStyles.Currency, null, out openingBalance) && openingBalance.ToString().Length > precision)
                        {
                            value = ""; //blank out the value;
                            e.Result.Code = ValidationCodes.ImportRecordOpeningBalanceNotValid;
                            return false;
                        }
                    }
                }

            }

            return true;
        }

        private bool BalanceIgnoredIfHeader(object businessObject, BusinessRuleArgs e)
        {
            var entity = (ISAPIAccount)businessObject;

            // A header's opening balance cannot change: any difference from TrackedOpeningBalance
            // is undone.
            if (entity.IsHeader && entity.OpeningBalance.Value != entity.TrackedOpeningBalance.Value)
            {
                entity.OpeningBalance.Value = entity.TrackedOpeningBalance.Value; //reset to origial value (to cancel update)
                e.Result.Code = ValidationCodes.ImportRecordHeaderOpeningBalanceIgnoredNoData;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true if account is nominated as organisation's current earnings account
        /// </summary>
        /// <param name="account"></param>
        /// <param name="companyFile"></param>
        /// <returns></returns>
        private bool IsCurrentEarningsAccount(IAccount account, ICompanyFile companyFile)
        {
            // Looks up the company's default current earnings account and compares identifiers
            // with the cached account that has that Id.
            var defAcc = companyFile.DefaultAccountSettingsService.GetDefaultAccounts().FirstOrDefault(x => x.SettingType == DefaultAccountSettingType.ProfitAndLoss_CurrentEarnings);

            if (defAcc != null)
            {
                var currentEarningsAccount = Cache.GetItemList<IAccount>().Where(a => a.Id == defAcc.AccountId.Value).FirstOrDefault();
                return account.Identifier == currentEarningsAccount.Identifier;
            }

            return false;
        }

        /// <summary>
        /// Returns true if the account is a current earnings account of a profit split allocation for the current fiscal year
        /// </summary>
        /// <param name="account"></param>
        /// <param name="companyFile"></param>
        /// <returns></returns>
        private bool IsCurrentEarningsAccountForProfitSplit(IAccount account, ICompanyFile companyFile)
        {
            var profitSplitContainerService = companyFile.Application.CreateService<IProfitSplitContainerService>(companyFile);
            var profitSplit = profitSplitContainerService.GetProfitSplitForCurrentFiscalYear();
            // True only when a profit split exists for the current fiscal year, its company type
            // is not Default, and one of its allocations names this account as its current
            // earnings account.
            return profitSplit != null ?
                profitSplit.CompanyType != ProfitSplitCompanyType.Default &&
                                      profitSplit.ProfitSplitAllocations.Any(a => a.CurrentEarningsAccountRecordId == account.Id) :
                                      false;
        }

        private bool BalanceIgnoredIfCurrentEarnings(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // Only an account that already exists for the record's number can be found here,
                // so the opening balance of a new account is never blanked by this rule.
                var account = GetItem(null); //Get the imported item which has a specified identifier
                if (account != null)
                {
                    if (IsCurrentEarningsAccount(account, e.CompanyFile) || IsCurrentEarningsAccountForProfitSplit(account, e.CompanyFile))
                    {
                        value = "";
                        e.Result.Code = ValidationCodes.ImportRecordAccountOpeningBalanceForCurrentEarningsAccountNotPermitted;
                        return false;
                    }
                }

            }
            return true;
        }

        private bool ValidAccountType(ref string value, ImportRuleArgs e)
        {
            bool isAlphaAccountidentifier = UseAlphaAccountidentifier(e.CompanyFile);
            // For numeric identifiers the type is optional, because it can be derived from the
            // number's leading digit.
            if ((!isAlphaAccountidentifier) && string.IsNullOrEmpty(value))
            {
                return true; // this check is only mandatory if account numbers are alphanumeric
            }

            // Spaces are removed and the name is matched ignoring case; for example, "other asset"
            // becomes "OtherAsset".
            value = value.Replace(" ", string.Empty);
            var subAccountType = SubAccountType.Unknown;
            bool isConvertible = false;
            try
            {
                //If able to convert the account type.   
                subAccountType = (SubAccountType)Enum.Parse(typeof(SubAccountType), value, true);
                isConvertible = true;
            }
            catch (ArgumentException)
            {

                isConvertible = false;
            }

            if (!isConvertible)
            {
                // Names that do not parse get one more chance as older spellings: "Asset" becomes
                // OtherAsset and "Liability" becomes CreditCard. These spellings are matched
                // case-sensitively. Any other name fails with TypeTooLong.
                switch (value.Replace(" ", ""))
                {
                    case "": //We have this case so that when account number is alpha the account type cannot be blank.
                        if (isAlphaAccountidentifier)
                        {
                            e.Result.Code = ValidationCodes.ImportRecordAccountTypeRequired;
                            return false;
                        }
                        break;
                    case "Asset": // backwards compatibility
                        subAccountType = SubAccountType.OtherAsset; //consistent with AccountNumber formatting to F-A-A
                        break;
                    case "Liability":  // backwards compatibility
                        subAccountType = SubAccountType.CreditCard;
                        break;
                    case "AccountsReceivable": // backwards compatibility, AccountsReceivable was incorrectly set as AccountsPayable
                        subAccountType = SubAccountType.AccountsPayable;
                        break;
                    default:
                        e.Result.Code = ValidationCodes.ImportRecordAccountTypeTooLong;
                        return false;
                }
            }
            // On success, the column value is rewritten to the canonical SubAccountType name.
            value = subAccountType.ToString();
            return true;
        }

        private bool AccountTypeDefaultIfHeader(object businessObject, BusinessRuleArgs e)
        {
            var entity = (IAccount)businessObject;
            // A header may not be a Bank account; a Bank header has its subtype reset to Unknown.
            if (entity.IsHeader)
            {
                // modified header
                if (entity.SubType == SubAccountType.Bank)
                {
                    // bank type not valid for header accts
                    entity.SubType = SubAccountType.Unknown;
                    e.Result.Code = ValidationCodes.ImportRecordAccountTypeIncorrect;
                    return false;
                }

                // The type column is read only when it is mapped. Without it, the value is empty
                // and no defaulting happens below.
                var accountTypeVal = Mappings != null && Mappings.Any(x => x.Property == PROPERTY_ACCOUNTTYPE) ?
                            GetRecordValue(PROPERTY_ACCOUNTTYPE) : string.Empty;
                
                if (!string.IsNullOrEmpty(accountTypeVal) && !UseAlphaAccountidentifier(CompanyFile))
                {
                    var accNumber = GetRecordValue(PROPERTY_ACCOUNTNUMBER);
                    // The number's first character is parsed as an AccountType value. The header's
                    // subtype is then replaced with the general subtype for that type: OtherAsset
                    // for Assets, CreditCard for Liabilities, and the subtype of the same name for
                    // any other type.
                    var accType = (AccountType)Enum.Parse(typeof(AccountType), accNumber.Substring(0, 1));
                    switch (accType)
                    {
                        case AccountType.Assets:
                            entity.SubType = SubAccountType.OtherAsset; //for consistency with .Identifier property, see AccountService.UpdateAccountIdentifer("A--")
                            break;
                        case AccountType.Liabilities:
                            entity.SubType = SubAccountType.CreditCard; //for consistency with .Identifier property
                            break;
                        default:
                            var subAccType = (SubAccountType)Enum.Parse(typeof(SubAccountType), Enum.GetName(typeof(AccountType), accType));
                            entity.SubType = subAccType; //should be valid
                            break;
                    }
                    e.Result.Code = ValidationCodes.ImportRecordAccountTypeValueDefaulted;
                    return false;
                }
            }

            return true;
        }

        private bool AccountTypeNotSpecifiedDefault(object businessObject, BusinessRuleArgs e)
        {
            var entity = (IAccount)businessObject;
            // Applies only to numeric identifiers with no subtype. The leading digit decides the
            // subtype, as in AccountTypeDefaultIfHeader. Only Assets and Liabilities are reported;
            // any other type is set silently and passes.
            if (entity.SubType == SubAccountType.Unknown && !UseAlphaAccountidentifier(CompanyFile))
            {
                    
                var accNumber = GetRecordValue(PROPERTY_ACCOUNTNUMBER);
                var accType = (AccountType)Enum.Parse(typeof(AccountType), accNumber.Substring(0, 1));
               
                switch (accType)
                {
                    case AccountType.Assets:
                        entity.SubType = SubAccountType.OtherAsset; //for consistency with .Identifier property, see AccountService.UpdateAccountIdentifer("A--")
                        e.Result.Code = ValidationCodes.ImportRecordAccountTypeValueToBank;
                        return false;
                    case AccountType.Liabilities:
                        entity.SubType = SubAccountType.CreditCard; //for consistency with .Identifier property
                        e.Result.Code = ValidationCodes.ImportRecordAccountTypeValueToCreditCard;
                        return false;
                    default:
                        entity.SubType = (SubAccountType)Enum.Parse(typeof(SubAccountType), Enum.GetName(typeof(AccountType), accType)); //should be valid
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// A Bank or Cash account type cannot be changed if the account is a default account,
        /// has linked transactions or is used by a cash template.
        /// </summary>
        /// <param name="businessObject"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool ValidationBankCreditSubTypeLinkedTransactions(object businessObject, BusinessRuleArgs e)
        {
            var entity = (ISAPIAccount)businessObject;
            // Applies only to existing accounts whose subtype is changing away from a stored Bank
            // or Cash subtype.
            if (!entity.IsNew && entity.SubType != entity.TrackedSubType)
            {
                //see VALNEVIK.Huxley.Services.WPF/Banking/ConfigAccount.xaml.cs
                if (entity.TrackedSubType == SubAccountType.Bank || entity.TrackedSubType == SubAccountType.Cash)
                {
                    var intAccountService = CompanyFile.Application.CreateService<IIntAccountService>(CompanyFile);
                    var accountId = entity.Id;

                    if (intAccountService.IsDefaultAccount(accountId)
                        || intAccountService.HasLinkedTransaction(accountId)
                        || intAccountService.HasLinkedCashTemplate(entity.Id))
                    {
                        // A default account, or one with transactions or a cash template, keeps
                        // its stored subtype.
                        entity.SubType = entity.TrackedSubType.Value;
                        e.Result.Code = ValidationCodes.ImportRecordAccountBankTypeLinkedToBankRegister;
                        return false;
                    }
                }
            }
            return true;
        }

        private bool LastChequeNumberOnlyApplicableToBankType(ref string value, ImportRuleArgs e)
        {
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }

            // The subtype comes from the type column or, failing that, from the existing account.
            // So a new account with no type column counts as not Bank, and its cheque number is
            // blanked.
            if (GetSubAccountTypeFromRecord(true) != SubAccountType.Bank)
            {
                //blank out the value since lastchequenumber/last cheque issued is only applicable to bank (Bank) type
                value = "";
                e.Result.Code = ValidationCodes.ImportRecordLastChequeNumberOnlyApplicableToBankType;

                return false;
            }
            return true;
        }

        private bool CreateBankFileSpecified(object businessObject, BusinessRuleArgs e)
        {
            var changed = false;
            var entity = (IAccount)businessObject;

            // Accounts without banking details are skipped. OnItemCreated gives every new account
            // a banking detail object.
            if (entity.BankingDetails == null)
            {
                return true; // no banking details contained in the account, skip
            }

            // With bank files off, the bank code, direct entry user id and self-balancing flag are
            // cleared. With bank files on, the switch is turned off when either the bank code or
            // the user id is blank.
            if (!entity.BankingDetails.CreateBankFile)
            {
                // bank code blank if CreateBankFile not specified
                if (!string.IsNullOrEmpty(entity.BankingDetails.BankCode))
                {
                    entity.BankingDetails.BankCode = string.Empty;
                    changed = true;
                }

                // direct entry user id blank if CreateBankFile not specified
                if (!string.IsNullOrEmpty(entity.BankingDetails.DirectEntryUserId))
                {
                    entity.BankingDetails.DirectEntryUserId = string.Empty;
                    changed = true;
                }
                // self balancing blank if CreateBankFile not specified
                if (entity.BankingDetails.IncludeSelfBalancingTransaction)
                {
                    entity.BankingDetails.IncludeSelfBalancingTransaction = false;
                    changed = true;
                }
            }
            else
            {
                // reset CreateBankFile if BankCode and/or DirectEntryUserId are blank
                if (string.IsNullOrEmpty(entity.BankingDetails.BankCode) || string.IsNullOrEmpty(entity.BankingDetails.DirectEntryUserId))
                {
                    entity.BankingDetails.CreateBankFile = false;
                    changed = true;
                }
            }

            // Reported once, however many fields were changed.
            if (changed)
            {
                e.Result.Code = ValidationCodes.ImportRecordAccountBankingCreateBankFileNotSpecified;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Cash Flow Classification (Indicator) is required for all accounts except:
        /// + Header accounts
        /// + Bank, Cost of Sales and tax accounts
        /// + Current Earning account
        /// </summary>
        /// <param name="businessObject"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool ClassificationRequired(object businessObject, BusinessRuleArgs e)
        {
            var entity = (IAccount)businessObject;
            var classification = GetRecordValue(PROPERTY_STATEMENTOFCASHFLOW, (string)null);
            // Only the codes "I", "O" and "F" count; a blank or unknown code gives null.
            var cashflowType = ParseCashFlowClassification(classification);

            if (IsCashFlowClassificationRequired(entity, e.CompanyFile))
            {
                // A new account without a valid code, or an existing account with a non-blank
                // invalid code, gets a default. An existing account with a blank code keeps
                // whatever it had.
                if ((entity.IsNew && cashflowType == null) || (!entity.IsNew && !string.IsNullOrEmpty(classification) && cashflowType == null))
                {
                    //assign a default indicator depending upon account type
                    if (entity.SubType == SubAccountType.Revenue)
                    {
                        // Revenue accounts default to Inflow, Expense and OtherExpense accounts to
                        // Outflow, and every other subtype to Excluded.
                        entity.ClassificationForStatementOfCashFlow = CashFlowClassification.Inflow;
                        e.Result.Code = ValidationCodes.ImportRecordAccountClassificationIndicatorRevenueAccount;
                    }
                    else if (entity.SubType == SubAccountType.Expense || entity.SubType == SubAccountType.OtherExpense)
                    {
                        entity.ClassificationForStatementOfCashFlow = CashFlowClassification.Outflow;
                        e.Result.Code = ValidationCodes.ImportRecordAccountClassificationIndicatorExpenseAccount;
                    }
                    else
                    {
                        entity.ClassificationForStatementOfCashFlow = CashFlowClassification.Excluded;
                        e.Result.Code = ValidationCodes.ImportRecordAccountClassificationIndicatorMissingExcluded;
                    }

                    return false;
                }
            }
            else
            {
                //cashflow type specified when it shouldn't have been
                if (!string.IsNullOrEmpty(classification))
                {
                    // When a classification is not allowed but one was supplied, it is only
                    // reported; this rule does not clear it.
                    e.Result.Code = entity.IsHeader ? ValidationCodes.ImportRecordAccountClassificationIndicatorNotPermittedIfHeader : ValidationCodes.ImportRecordAccountClassificationIndicatorNotPermittedIfBalanceSheetAccount;
                    return false;
                }
            }

            return true;
        }

        //helper methods
        private bool IsCashFlowClassificationRequired(IAccount account, ICompanyFile companyFile)
        {
            // A classification is not required for headers; for Bank, CostOfSales, TaxExpense and
            // TaxPayable accounts; or for the default current earnings account.
            if (account.IsHeader ||
                account.SubType == SubAccountType.Bank ||
                account.SubType == SubAccountType.CostOfSales ||
                account.SubType == SubAccountType.TaxExpense ||
                account.SubType == SubAccountType.TaxPayable ||
                IsCurrentEarningsAccount(account, companyFile))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Matching is exact and case-sensitive; for example, "i" gives null.
        /// </summary>
        private static CashFlowClassification? ParseCashFlowClassification(string classification)
        {
            switch (classification)
            {
                case "I":
                    return CashFlowClassification.Inflow;
                case "O":
                    return CashFlowClassification.Outflow;
                case "F":
                    return CashFlowClassification.Excluded;
                default:
                    return null;
            }
        }

        /// <summary>
        /// cannot modify accountant link code
        /// </summary>
        /// <param name="businessObject"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool AccountantLinkCodeModified(object businessObject, BusinessRuleArgs e)
        {
            var importedAccount = (IAccount)businessObject;
            // The imported link code is compared with the cached account of the same identifier.
            // Any difference, including a blank against a set value, is reported, but the value is
            // not reverted here.
            var existingAccount = Cache.GetItemList<IAccount>().GetAccountByIdentifier(importedAccount.Identifier);
            if (existingAccount != null && importedAccount.AccountantLinkCode != existingAccount.AccountantLinkCode)
            {
                e.Result.Code = ValidationCodes.ImportRecordAccountAccountantLinkCodeCantBeSpecifiedDuringImporting;
                return false;
            }

            return true;
        }

        private bool ReportSubtotalNotAllowedForDetailAccount(object businessObject, BusinessRuleArgs e)
        {
            var entity = (IAccount)businessObject;
            var value = GetRecordValue(PROPERTY_REPORTSUBTOTAL, "");
            // Any non-blank value other than "N" counts as a request for a subtotal; for example,
            // "Y" and "n" both do.
            var reportSubtotal = !string.IsNullOrEmpty(value) && value != "N";

            // Only header accounts may carry a report subtotal; detail accounts have it forced to
            // false.
            if (!entity.IsHeader && reportSubtotal)
            {
                entity.ReportSubtotal = false;
                e.Result.Code = ValidationCodes.ImportRecordAccountNotPermittedSubtotalIfDetail;
                return false;
            }

            return true;
        }
        #endregion
        #region AU Direct Entry import rules
        private bool BsbFormat(ref string value, ImportRuleArgs e)
        {
            // Only a six-character value is reformatted: "123456" becomes "123-456". Values of any
            // other length pass through unchanged for the pattern check.
            if (value.Length == 6)
            {
                value = value.Substring(0, 3) + "-" + value.Substring(3, 3);
            }

            return true;
        }

        private bool UpperCase(ref string value, ImportRuleArgs e)
        {
            value = value.ToUpper();
            return true;
        }
        #endregion
        #endregion

        #region AU Flavour helper methods
        private SubAccountType GetSubAccountTypeFromRecord(bool checkEntity)
        {
            var accountType = SubAccountType.Unknown;
            // The type column, with spaces removed, must exactly match a SubAccountType name, case
            // included; for example, "Bank" matches but "bank" does not.
            var value = GetRecordValue(PROPERTY_ACCOUNTTYPE, "").Replace(" ", "");
            if (!string.IsNullOrEmpty(value) && Enum.IsDefined(typeof(SubAccountType), value))
            {
                accountType = (SubAccountType)Enum.Parse(typeof(SubAccountType), value);
            }
            else if (checkEntity)
            {
                // get sub-type from existing entity
                var entity = GetItem(null); //retrieves account based on the account number specified in record
                if (entity != null)
                {
                    accountType = entity.SubType;
                }
            }

            return accountType;
        }

        private string GetAccountNumberFromRecord()
        {
            // Spaces are removed so the number can be compared with cached identifiers.
            return GetRecordValue(PROPERTY_ACCOUNTNUMBER, "").Replace(" ", "");
        }

        /// <summary>
        /// Each table lists the subtypes accepted under one AccountType. ValidAccountNumberPrefix
        /// compares these tables with the account number's leading digit.
        /// </summary>
        private static readonly SubAccountType[] SUBTYPE_ASSET
            = new[] { SubAccountType.AccountsReceivable, SubAccountType.OtherAsset, SubAccountType.Bank, SubAccountType.Cash, SubAccountType.FixedAsset, SubAccountType.IncomeTaxPayable };
        private static readonly SubAccountType[] SUBTYPE_LIABILITY
            = new[] { SubAccountType.AccountsPayable, SubAccountType.CreditCard, SubAccountType.OtherLiability, SubAccountType.PayrollTaxPayable };
        private static readonly SubAccountType[] SUBTYPE_EQUITY
            = new[] { SubAccountType.Equity, SubAccountType.RetainedEarnings, SubAccountType.CurrentEarnings };
        private static readonly SubAccountType[] SUBTYPE_INCOME
            = new[] { SubAccountType.Revenue };
        private static readonly SubAccountType[] SUBTYPE_COSTOFSALE
            = new[] { SubAccountType.CostOfSales };
        private static readonly SubAccountType[] SUBTYPE_EXPENSE
            = new[] { SubAccountType.Expense, SubAccountType.TaxExpense };
        private static readonly SubAccountType[] SUBTYPE_OTHERINCOME
            = new[] { SubAccountType.OtherIncome };
        private static readonly SubAccountType[] SUBTYPE_OTHEREXPENSE
            = new[] { SubAccountType.AmortisationExpense, SubAccountType.DeprRecoupExpense, SubAccountType.DepreciationExpense, SubAccountType.OtherExpense };

        private bool IsSubAccountTypeMatchesAccountType(AccountType accountType, SubAccountType subType)
        {
            // An AccountType with no case here matches no subtype, so the method returns false.
            switch (accountType)
            {
                case AccountType.Assets:
                    return SUBTYPE_ASSET.Contains(subType);
                case AccountType.CostOfSales:
                    return SUBTYPE_COSTOFSALE.Contains(subType);
                case AccountType.Equity:
                    return SUBTYPE_EQUITY.Contains(subType);
                case AccountType.Expenses:
                    return SUBTYPE_EXPENSE.Contains(subType);
                case AccountType.Income:
                    return SUBTYPE_INCOME.Contains(subType);
                case AccountType.Liabilities:
                    return SUBTYPE_LIABILITY.Contains(subType);
                case AccountType.OtherExpenses:
                    return SUBTYPE_OTHEREXPENSE.Contains(subType);
                case AccountType.OtherIncome:
                    return SUBTYPE_OTHERINCOME.Contains(subType);
            }
            return false;
        }
        #endregion
    }
}
