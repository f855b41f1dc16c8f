/*
 * Imports tax code records into a company file in one of two modes, picked by IsConsolidated. The
 * mode chooses the record formatter, the subset of importable properties, the codes reported when
 * an item is rejected, and the set of validation rules registered with ImportValidationManager.
 * Rules with a (ref string, ImportRuleArgs) signature work on one raw field of the record; they
 * may rewrite it, for example turning an account identifier, card name or child code into an id,
 * clearing it, or putting back the existing value, and they set a result code. Rules with a
 * (businessObject, BusinessRuleArgs) signature inspect the built ITaxCode and may reset its
 * properties. Existing tax codes are matched by their Code through the cached tax code map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.ApplicationServices.ImportExport;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Export.Entities;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Export.Writer;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.ValidationFramework;
using VALNEVIK.Huxley.Utilities.ARLive.Account;
using VALNEVIK.Huxley.Utilities.Context;

namespace VALNEVIK.Huxley.Services.ImportExport.Import.Entities
{
    [RegisterProfiledType(typeof (ITaxCodeImportService))]
    public class TaxCodeImportService : ImportService<ITaxCode, ITaxCodeService>, ITaxCodeImportService
    {
        /// <summary>
        /// Backs IsConsolidated. Its default of false means a new instance starts in
        /// non-consolidated mode.
        /// </summary>
        private bool _consolidated;

        /// <summary>
        /// Record field names. The same names are used when reading raw values with GetRecordValue
        /// and when registering rules, so a rule and its lookup must use the same constant.
        /// </summary>
        private const string PROPERTY_CODE = "Code";
        private const string PROPERTY_DESCRIPTION = "Description";
        private const string PROPERTY_CODETYPE = "CodeType";
        private const string PROPERTY_RATE = "Rate";
        private const string PROPERTY_COLLECTEDACCOUNT = "CollectedAccountId";
        private const string PROPERTY_PAIDACCOUNT = "PaidAccountId";
        private const string PROPERTY_LINKCARDID = "LinkedCardId";
        private const string PROPERTY_THRESHOLD = "Threshold";
        private const string PROPERTY_INCLUDEINGST = "IncludeInGstReturn";
        private const string PROPERTY_CHILDREN = "Children";

        public bool IsConsolidated
        {
            get { return _consolidated; }
            // The rules are rebuilt only when the mode actually changes. Clearing first stops the
            // consolidated and non-consolidated rule sets from building up together in one
            // manager.
            set
            {
                if (_consolidated != value)
                {
                    _consolidated = value;
                    ImportValidationManager.ClearImportRules();
                    AddImportRules();
                }
            }
        }
        public TaxCodeImportService(ICompanyFile cf)
            : base(cf)
        {
            // Records are identified by code, which is the field GetItem uses to find an existing
            // tax code.
            AcceptableMode = DuplicateCheckMode.Full;
            AcceptableIdentifyBy = IdentifyBy.Code;
        }

        protected override ITaxCode GetItem(ImportSettings settings)
        {
            // The settings argument is not read. DoubleMinValue depends on this when it calls
            // GetItem(null) to learn whether the current record matches an existing code.
            string code = GetRecordValue(PROPERTY_CODE, "");
            if (!string.IsNullOrEmpty(code))
            {
                TaxCodeHelper helper = new TaxCodeHelper(Cache.GetItemMap<ITaxCode>());
                ITaxCode taxcode = (ITaxCode)helper.GetTaxCodeByCode(code);
                // In consolidated mode the matched code's Children list is emptied, so none of its
                // existing sub-codes remain on the returned object.
                if (taxcode != null && taxcode.Children != null && IsConsolidated)
                {
                    taxcode.Children.Clear();
                }
                return taxcode;
            }
            // An empty or missing Code gives no existing match.
            return null;
        }

        protected override IEntityFormatter<ITaxCode> GetFormatter()
        {
            if (IsConsolidated)
            {
                return new ConsolidatedTaxCodeFormatter(Cache);
            }
            return new TaxCodeFormatter(Cache);
        }

        public override IEnumerable<IImportExportPropertyInfo> GetProperties()
        {
            if (IsConsolidated)
            {
                // Only base properties whose attribute text starts with the mode's prefix are
                // exposed, so each mode presents its own column set.
                return (from x in base.GetProperties()
                        where x.Attribute.ToString().StartsWith("ConTaxCode_")
                        select x);
            }
            else
            {
                return (from x in base.GetProperties()
                        where x.Attribute.ToString().StartsWith("NonConTaxCode_")
                        select x);
            }
        }

        protected override IEnumerable<ValidationCodes> GetRejectItemCodes(ITaxCode entity)
        {
            if (IsConsolidated)
            {
                // Consolidated rejects report the manual tax recalculation code. Non-consolidated
                // rejects report the already-exists code.
                return new ValidationCodes[] { ValidationCodes.Huxley_TaxCodeImportManuallyRecalculateTaxAmount };
            }
            return new ValidationCodes[] { ValidationCodes.Core_CanNotUseAlreadyExists };
        }

        protected override void InsertItem(ITaxCode entity, 
            out IEnumerable<VALNEVIK.Huxley.API.Core.Validation.IValidationResult> validationResults, bool suppressChanges)
        {
            // Forwards to the base overload, passing false for its extra argument.
            base.InsertItem(entity, out validationResults, suppressChanges, false);
        }

        protected override void AddImportRules()
        {
            if (IsConsolidated)
            {
                this.AddConsolidatedTaxCodeImportRules();
            }
            else
            {
                this.AddNonConsolidatedTaxCodeImportRules();
            }
        }

        private void AddNonConsolidatedTaxCodeImportRules()
        {
            // The Code field is both required and length-limited. Either failure is an error.
            this.ImportValidationManager.AddImportRule(
              CommonImportRules.IsEmpty,
              Severity.Error,
              PROPERTY_CODE,
              ValidationCodes.Huxley_TaxCodeImportEmptyCode);

            this.ImportValidationManager.AddImportRule(
                CommonImportRules.StringMaxLength,
                Severity.Error,
                PROPERTY_CODE,
                ValidationCodes.Huxley_TaxCodeImportCodeTooLong);

            this.ImportValidationManager.AddImportRule(
                CommonImportRules.StringMaxLength,
                Severity.Warning,
                PROPERTY_DESCRIPTION,
                ValidationCodes.Huxley_TaxCodeImportDescriptionTooLong);

            this.ImportValidationManager.AddImportRule(
                CommonImportRules.IsEmpty,
                Severity.Error,
                PROPERTY_CODETYPE,
                ValidationCodes.Huxley_TaxCodeImportMissingCodeType);

            // Applies to new and updated records. The four rules after it are registered for
            // ImportAction.Update only, so they read e.ExistingEntity for the code being updated.
            this.ImportValidationManager.AddImportRule(
                this.TestTaxCodeTypeUnknown,
                Severity.Error,
                PROPERTY_CODETYPE);
            
            this.ImportValidationManager.AddImportRule(
                this.TestTaxCodeTypeChangeSystemTaxCode,
                Severity.Warning,
                PROPERTY_CODETYPE,
                ImportAction.Update);
            
            this.ImportValidationManager.AddImportRule(
                this.TestTaxCodeTypeUsedOnTransactions,
                Severity.Warning,
                PROPERTY_CODETYPE,
                ImportAction.Update);

            this.ImportValidationManager.AddImportRule(
                this.TestTaxCodeTypeInvalidForSoldItem,
                Severity.Warning,
                PROPERTY_CODETYPE,
                ImportAction.Update);

            this.ImportValidationManager.AddImportRule(
                this.TestTaxCodeTypeInvalidForCustomerCard,
                Severity.Warning,
                PROPERTY_CODETYPE,
                ImportAction.Update);
            
            // Rate is checked in three steps: it must be present, IsDouble replaces unparsable
            // text, and DoubleMinValue rejects values below the minimum. Changes to the rate of a
            // system code are caught by the rule that follows.
            this.ImportValidationManager.AddImportRule(
                CommonImportRules.IsEmpty,
                Severity.Error,
                PROPERTY_RATE,
                ValidationCodes.Huxley_TaxCodeImportEmptyRate);

            this.ImportValidationManager.AddImportRule(
                IsDouble,
                Severity.Warning,
                PROPERTY_RATE);

            this.ImportValidationManager.AddImportRule(
                DoubleMinValue,
                Severity.Warning,
                PROPERTY_RATE);

            this.ImportValidationManager.AddImportRule(
                this.TestTaxRateChangeSystemTaxCode,
                Severity.Warning,
                PROPERTY_RATE,
                ImportAction.Update);

            // The account rules resolve the raw account text to an id first. The NotAllowed and
            // Required rules after them then work on the entity's resolved account ids.
            this.ImportValidationManager.AddImportRule(
                this.IsValidPaidAccount,
                Severity.Error,
                PROPERTY_PAIDACCOUNT);
            
            this.ImportValidationManager.AddImportRule(
                this.IsValidCollectedAccount,
                Severity.Error,
                PROPERTY_COLLECTEDACCOUNT);

            this.ImportValidationManager.AddImportRule(
                this.TestTaxPaidAccountNotAllowed,
                Severity.Warning,
                PROPERTY_PAIDACCOUNT);

            this.ImportValidationManager.AddImportRule(
                this.TestTaxCollectedAccountNotAllowed,
                Severity.Warning,
                PROPERTY_COLLECTEDACCOUNT);

            this.ImportValidationManager.AddImportRule(
                this.TestTaxPaidAccountRequired,
                Severity.Error,
                PROPERTY_PAIDACCOUNT);

            this.ImportValidationManager.AddImportRule(
                this.TestTaxCollectedAccountRequired,
                Severity.Error,
                PROPERTY_COLLECTEDACCOUNT);

            this.ImportValidationManager.AddImportRule(
                CommonImportRules.StringMaxLength,
                Severity.Warning,
                PROPERTY_LINKCARDID,
                ValidationCodes.Huxley_TaxCodeImportUidCustomerCardTooLong);

            // CardIdExists turns a supplier name into a card id. The rule after it removes the
            // link for Customerpay codes.
            this.ImportValidationManager.AddImportRule(
                this.CardIdExists,
                Severity.Warning,
                PROPERTY_LINKCARDID);

            this.ImportValidationManager.AddImportRule(
                this.TestTaxCodeLinkedCardNotAllowed,
                Severity.Warning,
                PROPERTY_LINKCARDID);

            // Threshold rules are added only for the au compliance region.
            if (CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.au)
            {
                this.ImportValidationManager.AddImportRule(
                    CommonImportRules.IsCurrency,
                    Severity.Warning,
                    PROPERTY_THRESHOLD,
                    ValidationCodes.Huxley_TaxCodeImportThresholdDecimal);

                this.ImportValidationManager.AddImportRule(
                    this.TaxCodeThresholdNotAllowed,
                    Severity.Warning,
                    PROPERTY_THRESHOLD);
            }

            // Include-in-GST-return rules are added only for the nz compliance region.
            if (CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.nz)
            {
                this.ImportValidationManager.AddImportRule(
                    this.TestTaxCodeGstReturnNotAllowed,
                    Severity.Warning,
                    PROPERTY_INCLUDEINGST);

                this.ImportValidationManager.AddImportRule(
                    this.TestTaxCodeGstReturnRequired,
                    Severity.Warning,
                    PROPERTY_INCLUDEINGST);
            }
        }

        private void AddConsolidatedTaxCodeImportRules()
        {
            this.ImportValidationManager.AddImportRule(
              CommonImportRules.IsEmpty,
              Severity.Error,
              PROPERTY_CODE,
              ValidationCodes.Huxley_TaxCodeImportConsolidatedEmptyCode);

            this.ImportValidationManager.AddImportRule(
                CommonImportRules.StringMaxLength,
                Severity.Error,
                PROPERTY_CODE,
                ValidationCodes.Huxley_TaxCodeImportConsolidatedCodeTooLong);

            this.ImportValidationManager.AddImportRule(
                CommonImportRules.StringMaxLength,
                Severity.Warning,
                PROPERTY_DESCRIPTION,
                ValidationCodes.Huxley_TaxCodeImportConsolidatedDescriptionTooLong);

            // A consolidated code must name children. Each child code is then resolved to an id,
            // checked for nesting, and checked for duplicates.
            this.ImportValidationManager.AddImportRule(
                TestTaxCodeConsolidatedSubCodeRequired,
                Severity.Error,
                PROPERTY_CHILDREN);

            this.ImportValidationManager.AddImportRule(
                IsValidTaxCode,
                Severity.Error,
                PROPERTY_CHILDREN);

            this.ImportValidationManager.AddImportRule(
                TestConsolidatedSubTaxcode,
                Severity.Error,
                PROPERTY_CHILDREN);

            this.ImportValidationManager.AddImportRule(
                this.TestConsolidatedSubTaxCodeDuplicated,
                Severity.Error,
                PROPERTY_CHILDREN);
        }

        #region Validation methods

        private bool IsDouble(ref string value, ImportRuleArgs e)
        {
            // Acts only on the Rate field. For an unparsable rate, a new record (no existing
            // entity) gets "0" with the default-set code. An existing record gets an empty value
            // with the not-set code.
            if (e.Rule.PropertyName == PROPERTY_RATE)
            {
                if (!CommonImportRules.IsDouble(ref value, e))
                {
                    if (e.ExistingEntity == null)
                    {
                        value = "0";
                        e.Result.Code = ValidationCodes.Huxley_TaxCodeImportInvalidRateDefaultSet;
                    }
                    else
                    {
                        value = "";
                        e.Result.Code = ValidationCodes.Huxley_TaxCodeImportInvalidRateNotSet;
                    }
                }
            }
            // Always returns true. Its outcome is carried only by the substituted value and
            // e.Result.Code.
            return true;
        }

        private bool DoubleMinValue(ref string value, ImportRuleArgs e)
        {
            double testValue;
            // Text that does not parse is left to IsDouble, so this rule passes it.
            if (!double.TryParse(value, System.Globalization.NumberStyles.Any, null, out testValue))
            {
                return true;
            }

            double minValue = 0;
            // The minimum defaults to 0. A single rule parameter overrides it. If that parameter
            // does not parse, TryParse leaves minValue at 0.
            if (e.Rule.Parameters.Count() == 1)
            {
                double.TryParse(e.Rule.Parameters.ElementAt(0).Value, out minValue);
            }

            // Example: rate "-5" with no parameter gives minValue 0, and -5 < 0. If the record's
            // Code matches no existing tax code the value becomes "0"; otherwise it is emptied.
            // The minimum is passed as the message parameter.
            if (testValue < minValue)
            {
                // New and existing records are told apart by looking up the record's code, not by
                // e.ExistingEntity.
                if (GetItem(null) == null)
                {
                    value = "0";
                    e.Result.Code = ValidationCodes.Huxley_TaxCodeImportInvalidRateDefaultSet;
                }
                else
                {
                    value = "";
                    e.Result.Code = ValidationCodes.Huxley_TaxCodeImportInvalidRateNotSet;
                }
                e.Result.Parameters = new object[] { minValue };
                return false;
            }
            return true;
        }

        private bool TestTaxCodeConsolidatedSubCodeRequired(ref string value, ImportRuleArgs e)
        {
            // Fails when the raw Children field is empty.
            if (string.IsNullOrEmpty(value))
            {
                e.Result.Code = ValidationCodes.Huxley_TaxCodeImportConsolidatedContainsNoChildren;
                return false;
            }

            return true;
        }

        private bool TestConsolidatedSubTaxCodeDuplicated(object businessObject, BusinessRuleArgs e)
        {
            ITaxCode taxcode = (ITaxCode)businessObject;
            if (taxcode != null && taxcode.CodeType == TaxCodeType.Consolidated)
            {
                // Children holds child ids. Example: [3, 5, 3] has 2 distinct ids against 3
                // entries, so the code is rejected.
                if (taxcode.Children.Distinct().Count() != taxcode.Children.Count())
                {
                    e.Result.Code = ValidationCodes.Huxley_TaxCodeImportConsolidatedContainsDuplicateChild;
                    return false;
                }
            }

            return true;
        }

        private bool TestConsolidatedSubTaxcode(object businessObject, BusinessRuleArgs e)
        {
            ITaxCode taxcode = (ITaxCode)businessObject;
            if (taxcode != null && taxcode.CodeType == TaxCodeType.Consolidated)
            {
                // Each child id is loaded through the service. Ids that find no tax code are
                // skipped here. A child that is itself consolidated fails the rule, so only one
                // level of nesting is allowed.
                foreach (int childId in taxcode.Children)
                {
                    ITaxCode item = Service.GetItemById(childId);
                    if (item != null)
                    {
                        if (item.CodeType == TaxCodeType.Consolidated)
                        {
                            e.Result.Code = ValidationCodes.Huxley_TaxCodeImportNestedConsolidatedTaxCodes;
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        private bool TestTaxCodeTypeUnknown(ref string value, ImportRuleArgs e)
        {
            // An empty value passes, because the IsEmpty rule on CodeType already reports it.
            if (!string.IsNullOrEmpty(value))
            {
                // Only a defined numeric enum value is accepted. See ParseTextCodeType.
                TaxCodeType? testValue = ParseTextCodeType(value);
                if (testValue == null)
                {
                    e.Result.Code = ValidationCodes.Huxley_TaxCodeImportInvalidCodeTypeNotSet;
                    // The unknown type is cleared from the record.
                    value = string.Empty;
                    return false;
                }
            }

            return true;
        }

        private bool TestTaxCodeTypeChangeSystemTaxCode(ref string value, ImportRuleArgs e)
        {
            // Cast without a null check. The rule is registered for updates only, where an
            // existing entity is present.
            var taxCode = (ITaxCode)e.ExistingEntity;
            if (!string.IsNullOrEmpty(value) && taxCode.IsSystem)
            {
                // For a system code, any requested type other than the current one is replaced
                // with the current type's integer text, so the existing type is kept.
                if (ParseTextCodeType(value) != taxCode.CodeType)
                {
                    value = ((int)taxCode.CodeType).ToString();
                    e.Result.Code = ValidationCodes.Huxley_TaxCodeImportCodeTypeNotAllowedSystemTaxCode;
                    return false;
                }
            }

            return true;
        }

        private bool TestTaxCodeTypeUsedOnTransactions(ref string value, ImportRuleArgs e)
        {
            var taxCode = e.ExistingEntity as ITaxCode;
            if (!string.IsNullOrEmpty(value) && taxCode != null)
            {
                TaxCodeType? testValue = ParseTextCodeType(value);
                // The && order means the transaction lookup, which creates a service each call,
                // runs only when the requested type differs from the current one.
                if (testValue != taxCode.CodeType && CompanyFile.Application.CreateService<IIntTaxCodeService>(CompanyFile).IsTaxCodeUsedOnTransaction(taxCode.Id))
                {
                    e.Result.Code = ValidationCodes.Huxley_TaxCodeImportCodeTypeNotAllowedUsedOnTransactions;
                    value = ((int)taxCode.CodeType).ToString();
                    return false;
                }
            }
            return true;
        }

        private bool TestTaxCodeTypeInvalidForSoldItem(ref string value, ImportRuleArgs e)
        {
            var taxCode = e.ExistingEntity as ITaxCode;
            if (!string.IsNullOrEmpty(value) && taxCode != null)
            {
                TaxCodeType? codeType = ParseTextCodeType(value);
                // Only a change to Purchase or Customerpay is checked, against the items linked to
                // this code.
                if (codeType == TaxCodeType.Purchase || codeType == TaxCodeType.Customerpay)
                {
                    if (CompanyFile.Application.CreateService<IIntItemService>(CompanyFile).GetItemByTaxCodeId(taxCode.Id).Any(i => i.IsSold))
                    {
                        e.Result.Code = ValidationCodes.Huxley_TaxCodeImportCodeTypeNotAllowedLinkedToSoldItem;
                        // The parameters are captured before value is reset, so the message
                        // carries the type that was requested rather than the type that was
                        // restored.
                        e.Result.Parameters = new object[] { value, codeType};
                        value = ((int)taxCode.CodeType).ToString();
                        return false;
                    }
                }
            }
            return true;
        }

        private bool TestTaxCodeTypeInvalidForCustomerCard(ref string value, ImportRuleArgs e)
        {
            var taxCode = e.ExistingEntity as ITaxCode;
            if (!string.IsNullOrEmpty(value) && taxCode != null)
            {
                TaxCodeType? codeType = ParseTextCodeType(value);
                // Same test as the sold-item rule, but against cards linked to this code that are
                // of customer type. It reports the same validation code.
                if (codeType == TaxCodeType.Purchase || codeType == TaxCodeType.Customerpay)
                {
                    if (CompanyFile.Application.CreateService<IIntCardService>(CompanyFile).GetCardByTaxCodeId(taxCode.Id).Any(c => c.Type == CardType.Customer))
                    {
                        e.Result.Code = ValidationCodes.Huxley_TaxCodeImportCodeTypeNotAllowedLinkedToSoldItem;
                        // As in the sold-item rule, the requested value is captured for the
                        // message before the existing type is written back.
                        e.Result.Parameters = new object[] { value, codeType };
                        value = ((int)taxCode.CodeType).ToString();
                        return false;
                    }
                }
            }
            return true;
        }

        private bool TestTaxRateChangeSystemTaxCode(ref string value, ImportRuleArgs e)
        {
            // A system code's rate may not change. Example: an existing system rate of 10 with an
            // imported "12.5" clears the field. The parsed value is compared to Rate by exact
            // equality, so only an identical number passes.
            if (!string.IsNullOrEmpty(value) && ((ITaxCode)e.ExistingEntity).IsSystem &&
                Double.Parse(value, System.Globalization.NumberStyles.Any) != ((ITaxCode)e.ExistingEntity).Rate)
            {
                value = string.Empty;
                e.Result.Code = ValidationCodes.Huxley_TaxCodeImportRateNotAllowedSystemTaxCode;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resolves the Children field text as one tax code through the cached map and replaces it
        /// with that code's id. Empty text passes unchanged.
        /// </summary>
        private bool IsValidTaxCode(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                TaxCodeHelper helper = new TaxCodeHelper(Cache.GetItemMap<ITaxCode>());
                ITaxCode taxcode = (ITaxCode)helper.GetTaxCodeByCode(value);
                if (taxcode != null)
                {
                    value = taxcode.Id.ToString();
                }
                else
                {
                    // An unknown child code is cleared and reported as not set.
                    value = string.Empty;
                    e.Result.Code = ValidationCodes.Huxley_TaxCodeImportInvalidChildentCodeNotSet;
                    return false;
                }
            }

            return true;
        }

        private bool CardIdExists(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                string uid = value;
                // Only suppliers are searched. Individuals match on "Name, Name2" and companies
                // match on CompanyName. Example: Name "Smith" with Name2 "Jo" matches "Smith, Jo".
                // SingleOrDefault throws if more than one supplier matches.
                var cardWithIdExists = CompanyFile.Application.CreateService<ICardService>(CompanyFile)
                .GetAllSuppliers().SingleOrDefault(s => s.IsIndividual ? s.Name + ", " + s.Name2 == uid : s.CompanyName == uid);
                if (cardWithIdExists != null)
                {
                    // On a match the field is replaced with the card id.
                    value = cardWithIdExists.Id.ToString();
                    return true;
                }
                else
                {
                    value = string.Empty;
                    e.Result.Code = ValidationCodes.Huxley_TaxCodeImportInvalidCustomerCardNotSet;
                    return false;
                }
            }

            return true;
        }

        private bool IsValidCollectedAccount(ref string value, ImportRuleArgs e)
        {
            // Keeps the original text so it can be put back after IsValidAccount rewrites value.
            string cachedValue = value;
            if (e.Rule.PropertyName == PROPERTY_COLLECTEDACCOUNT && !IsValidAccount(ref value, e))
            {
                // Replaces the generic invalid-account code from IsValidAccount with a
                // region-specific collected-account code.
                if (e.CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.nz)
                {
                    e.Result.Code = ValidationCodes.Huxley_TaxCodeImportInvalidGLCodeCOTNotSet;
                }
                else
                {
                    e.Result.Code = ValidationCodes.Huxley_TaxCodeImportInvalidGLAccountCOTNotSet;
                }
            }
            // Value is empty after a failed lookup and null when the account is a header. In both
            // cases the original text is restored.
            if (string.IsNullOrEmpty(value))
            {
                value = cachedValue;
            }

            // Always returns true. The result code, and later TestTaxCollectedAccountRequired
            // checking the resolved id, carry the failure.
            return true;
        }

        private bool IsValidPaidAccount(ref string value, ImportRuleArgs e)
        {
            string cachedValue = value;
            if (e.Rule.PropertyName == PROPERTY_PAIDACCOUNT && !IsValidAccount(ref value, e))
            {
                // Only an existing entity can be a duty tax. New records always get the
                // paid-on-tax code.
                var taxCode = e.ExistingEntity as ITaxCode;
                if (taxCode != null && taxCode.IsDutyTax)
                {
                    e.Result.Code = ValidationCodes.Huxley_TaxCodeImportInvalidGLAccountDutyNotSet;
                }
                else
                {
                    e.Result.Code = ValidationCodes.Huxley_TaxCodeImportInvalidGLAccountPOTNotSet;
                }
            }
            // Restores the original text when resolution failed or found a header account, as in
            // IsValidCollectedAccount.
            if (string.IsNullOrEmpty(value))
            {
                value = cachedValue;
            }
          
            return true;
        }

        /// <summary>
        /// Turns an account identifier into an account id string. Empty input passes unchanged.
        /// </summary>
        public bool IsValidAccount(ref string value, ImportRuleArgs e)
        {
            if (value.Length == 0)
            {
                return true;
            }

            bool formatIsCorrect = true;

            string accountIdentifier = value;
            // With alpha identifiers only the length is checked, and the text is looked up as
            // given.
            if (UseAlphaAccountidentifier(e.CompanyFile))
            {
                if (!AccountUtility.VerifyAlphaAccountIdentifierLength(accountIdentifier))
                {
                    formatIsCorrect = false;
                }
            }
            else
            {
                // Numeric identifiers are normalised by AccountUtility, and the digits without
                // dashes must be exactly 5 long. Example: "1-2100" strips to "12100" (5 digits)
                // and is looked up in formatted form. "2100" has 4 digits and fails.
                accountIdentifier = AccountUtility.GetFormattedAccountNumber(value);
                value = value.Replace("-", string.Empty);
                if (accountIdentifier == null || value.Length != 5)
                {
                    formatIsCorrect = false;
                }
            }

            if (formatIsCorrect)
            {
                IAccount account = Cache.GetItemList<IAccount>().GetAccountByIdentifier(accountIdentifier);
                if (account != null)
                {
                    // A header account resolves to null and still returns true without a result
                    // code. The calling rules then put back the original text.
                    if (account.IsHeader)
                    {
                        value = null;
                        return true;
                    }
                    value = account.Id.ToString();
                    return true;
                }
            }

            // Both a bad format and an unknown account end here. The field is cleared and the
            // generic invalid-account code is set.
            value = String.Empty;
            e.Result.Code = ValidationCodes.Core_ImportExportInvalidAccount;
            return false;
        }
        private bool TestTaxCodeLinkedCardNotAllowed(object businessObject, BusinessRuleArgs e)
        {
            ITaxCode taxCode = (ITaxCode)businessObject;
            // Customerpay codes may not carry a linked card. Any link is removed and reported.
            if (taxCode.CodeType == TaxCodeType.Customerpay)
            {
                if (taxCode.LinkedCardId != null)
                {
                    taxCode.LinkedCardId = null;
                    e.Result.Code = ValidationCodes.Huxley_TaxCodeImportInvalidCustomerCardNotAllowed;
                    return false;
                }
            }
            return true;
        }

        private bool TaxCodeThresholdNotAllowed(object businessObject, BusinessRuleArgs e)
        {
            ITaxCode taxCode = (ITaxCode)businessObject;
            // Only Sales codes may have a positive threshold. Any other type has it reset to 0.
            // This rule is registered for au only.
            if (taxCode.CodeType != TaxCodeType.Sales)
            {
                if (taxCode.Threshold > 0)
                {
                    taxCode.Threshold = 0;
                    e.Result.Code = ValidationCodes.Huxley_TaxCodeImportThresholdNotAllowed;
                    return false;
                }
            }
            return true;
        }

        private bool TestTaxCollectedAccountNotAllowed(object businessObject, BusinessRuleArgs e)
        {
            ITaxCode taxCode = (ITaxCode)businessObject;
            // Applies only when the collected account id is set and IsNew() is false.
            // Consolidated, Customerpay and Purchase codes have it removed. The parameter names
            // the field for the message.
            if (taxCode.CollectedAccountId != null && !taxCode.CollectedAccountId.IsNew())
            {
                if (taxCode.CodeType == TaxCodeType.Consolidated ||
                    (taxCode.CodeType == TaxCodeType.Customerpay) ||
                    taxCode.CodeType == TaxCodeType.Purchase)
                {
                    taxCode.CollectedAccountId = null;
                    e.Result.Code = ValidationCodes.Huxley_TaxCodeImportCollectedAccountNotAllowed;
                    e.Result.Parameters = new object[] { "TaxCode_TaxCollected" };
                    return false;
                }
            }
            return true;
        }

        private bool TestTaxPaidAccountNotAllowed(object businessObject, BusinessRuleArgs e)
        {
            ITaxCode taxCode = (ITaxCode)businessObject;
            // Same as the collected-account rule, but the types that may not carry a paid account
            // are Consolidated, Customerpay, Input and Sales.
            if (taxCode.PaidAccountId != null &&  !taxCode.PaidAccountId.IsNew())
            {
                if (taxCode.CodeType == TaxCodeType.Consolidated ||
                    (taxCode.CodeType == TaxCodeType.Customerpay) ||
                    taxCode.CodeType == TaxCodeType.Input ||
                    taxCode.CodeType == TaxCodeType.Sales)
                {
                    taxCode.PaidAccountId = null;
                    e.Result.Code = ValidationCodes.Huxley_TaxCodeImportPaidAccountNotAllowed;
                    e.Result.Parameters = new object[] { "TaxCode_TaxPaid" };
                    return false;
                }
            }
            return true;
        }

        private bool TestTaxPaidAccountRequired(object businessObject, BusinessRuleArgs e)
        {
            ITaxCode taxCode = (ITaxCode)businessObject;
            if (taxCode != null)
            {
                // These are exactly the types for which TestTaxPaidAccountNotAllowed removes the
                // account, so every other type needs one. A null entity skips this exemption.
                if (taxCode.CodeType == TaxCodeType.Consolidated ||
                    (taxCode.CodeType == TaxCodeType.Customerpay) ||
                    taxCode.CodeType == TaxCodeType.Input ||
                    taxCode.CodeType == TaxCodeType.Sales)
                {
                    return true;
                }
            }
            // The raw field is checked first. A missing value gets the required code, worded per
            // region.
            if (string.IsNullOrEmpty(GetRecordValue(PROPERTY_PAIDACCOUNT, "")))
            {
                if (e.CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.nz)
                {
                    e.Result.Code = ValidationCodes.Huxley_TaxCodeImportGLCodeRequired;
                }
                else
                {
                    e.Result.Code = ValidationCodes.Huxley_TaxCodeImportGLAccountRequired;
                }
                e.Result.Parameters = new object[] { "TaxCode_TaxPaid" };
                return false;
            }
            if (taxCode != null)
            {
                // The raw field was present, but the entity's id is null or IsNew(), so the text
                // did not resolve to a usable account.
                if (taxCode.PaidAccountId == null || taxCode.PaidAccountId.IsNew())
                {
                    if (e.CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.nz)
                    {
                        e.Result.Code = ValidationCodes.Huxley_TaxCodeImportGLCodePOTInvalid;
                    }
                    else
                    {
                        e.Result.Code = ValidationCodes.Huxley_TaxCodeImportGLAccountPOTInvalid;
                    }
                    e.Result.Parameters = new object[] { "TaxCode_TaxPaid" };
                    return false;
                }
            }
            return true;
        }

        private bool TestTaxCollectedAccountRequired(object businessObject, BusinessRuleArgs e)
        {
            ITaxCode taxCode = (ITaxCode)businessObject;
            if (taxCode != null)
            {
                // Mirrors TestTaxCollectedAccountNotAllowed: Consolidated, Customerpay and
                // Purchase codes need no collected account, and every other type does.
                if (taxCode.CodeType == TaxCodeType.Consolidated ||
                    (taxCode.CodeType == TaxCodeType.Customerpay) ||
                    taxCode.CodeType == TaxCodeType.Purchase)
                {
                    return true;
                }
            }
            // A missing raw field gives the region-specific required code.
            if (string.IsNullOrEmpty(GetRecordValue(PROPERTY_COLLECTEDACCOUNT, "")))
            {
                if (e.CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.nz)
                {
                    e.Result.Code = ValidationCodes.Huxley_TaxCodeImportGLCodeCOTRequired;
                }
                else
                {
                    e.Result.Code = ValidationCodes.Huxley_TaxCodeImportGLAccountCOTRequired;
                }
                e.Result.Parameters = new object[] { "TaxCode_TaxCollected" };
                return false;
            }
            if (taxCode != null)
            {
                // Present but unresolved text gives the region-specific not-set code, the same one
                // IsValidCollectedAccount sets for a bad account.
                if (taxCode.CollectedAccountId == null || taxCode.CollectedAccountId.IsNew())
                {
                    if (e.CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.nz)
                    {
                        e.Result.Code = ValidationCodes.Huxley_TaxCodeImportInvalidGLCodeCOTNotSet;
                    }
                    else
                    {
                        e.Result.Code = ValidationCodes.Huxley_TaxCodeImportInvalidGLAccountCOTNotSet;
                    }
                    e.Result.Parameters = new object[] { "TaxCode_TaxCollected" };
                    return false;
                }
            }
            return true;
        }

        private bool TestTaxCodeGstReturnNotAllowed(object businessObject, BusinessRuleArgs e)
        {
            string includeInGSTValue = this.GetRecordValue(PROPERTY_INCLUDEINGST, "");
            ITaxCode taxCode = (ITaxCode)businessObject;
            // Fires when the entity flag is set or the raw field holds any non-empty text. For
            // Purchase codes the flag is forced to false. This rule is registered for nz only.
            if (taxCode.IncludeInGstReturn || !string.IsNullOrEmpty(includeInGSTValue))
            {
                if (taxCode.CodeType == TaxCodeType.Purchase)
                {
                    taxCode.IncludeInGstReturn = false;
                    e.Result.Code = ValidationCodes.Huxley_TaxCodeImportIncludeInGstReturnNotAllowed;
                    return false;
                }
            }
            return true;
        }

        private bool TestTaxCodeGstReturnRequired(object businessObject, BusinessRuleArgs e)
        {
            ITaxCode taxCode = (ITaxCode)businessObject;
            // A Duty code with a nonzero rate must be included in the GST return. The flag is
            // forced to true and a warning is reported.
            if (!taxCode.IncludeInGstReturn && taxCode.CodeType == TaxCodeType.Duty && taxCode.Rate != 0)
            {
                taxCode.IncludeInGstReturn = true;
                e.Result.Code = ValidationCodes.Huxley_TaxCodeImportIncludeInGstReturnRequired;
                return false;
            }
            return true;
        }

        #endregion Validation methods

        #region Tax codetype parsing

        /// <summary>
        /// Accepts only integer text that is a defined TaxCodeType value. Enum names and undefined
        /// numbers both give null. Callers use null to mean unknown, and comparing null with a real
        /// type counts as a change.
        /// </summary>
        private TaxCodeType? ParseTextCodeType(string value)
        {
            // The starting value is overwritten by TryParse and is never read.
            int enumValue = Int32.MinValue;
            if (Int32.TryParse(value, out enumValue))
            {
                if (Enum.IsDefined(typeof(TaxCodeType), enumValue))
                {
                    return (TaxCodeType)enumValue;
                }
                else
                {
                    return null;
                }
            }

            return null;
        }
        #endregion Tax codetype parsing
    }
}
