/*
 * Checks and corrects activity import rows column by column before ActivityFormatter builds the
 * entity. The constructor limits duplicate handling to update or reject and matches rows by
 * identifier. GetItem finds an existing activity by identifier, and AddImportRules registers one
 * rule per column. Most rules read other columns of the same row (non-chargeable, non-hourly, rate
 * source) to decide what to do. Some rules also rewrite those columns with SetRecordValue, for
 * example marking the row non-chargeable when its tax code or account is unusable. Corrected
 * values use "X" for set flags and "*#*" for fields the formatter must skip.
 */
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.TimeBilling;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    /// <summary>
    /// Registered as the IActivityImportService implementation for the product and region named in
    /// the attribute.
    /// </summary>
    [RegisterProfiledType(typeof(IActivityImportService), ProductCode.AROnline,
        ComplianceRegion.AU)]
    public class ActivityImportService : ImportService<IActivity, IActivityService>, IActivityImportService
    {
        /// <summary>
        /// Same marker as ActivityFormatter's; writing it into a column makes the formatter leave
        /// that property unchanged.
        /// </summary>
        private const string IGNORE_FIELD = "*#*";

        #region property indexes

        /// <summary>
        /// These names serve both to register rules and to read other columns of the same row, so
        /// they must match ActivityFormatter's constants.
        /// </summary>
        private const string PROPERTY_ACTIVITY_ID = "Identifier";
        private const string PROPERTY_ACTIVITY_NAME = "Name";
        private const string PROPERTY_DESCRIPTION = "Description";
        private const string PROPERTY_USE_DESC_ONSALE = "UseDescriptionOnSales";
        private const string PROPERTY_NON_HOURLY = "UnitType";
        private const string PROPERTY_NON_CHARGEABLE = "Chargeable";
        private const string PROPERTY_USE_RATE = "RateToUse";
        private const string PROPERTY_ACTIVITY_RATE = "Rate";
        private const string PROPERTY_INCOME_ACCOUNT = "IncomeAccountId";
        private const string PROPERTY_TAXCODE = "SoldTaxCodeId";
        private const string PROPERTY_UNIT_MEASURE = "UnitDescription";
        private const string PROPERTY_INACTIVE_ACTIVITY = "IsVisible";

        #endregion property indexes

        public ActivityImportService(ICompanyFile cf)
            : base(cf)
        {
            // Only updating or rejecting duplicates is accepted, and rows are matched to existing
            // activities by identifier.
            AcceptableMode = DuplicateCheckMode.Update | DuplicateCheckMode.RejectDuplicate;
            AcceptableIdentifyBy = IdentifyBy.DataId;
        }

        protected override IEntityFormatter<IActivity> GetFormatter()
        {
            return new ActivityFormatter(CompanyFile, Cache);
        }

        /// <summary>
        /// The code listed here is the one ValidationActivityId sets in RejectDuplicate mode.
        /// </summary>
        protected override IEnumerable<ValidationCodes> GetRejectItemCodes(IActivity entity)
        {
            return new[] { ValidationCodes.ActivityDuplicateIdentifier };
        }

        protected override IActivity GetItem(ImportSettings settings)
        {
            // Identifiers of one character or fewer are not looked up, so such rows find no
            // existing activity.
            var service = CompanyFile.Application.CreateService<IActivityService>(CompanyFile);
            string activityIdentifier = GetRecordValue(PROPERTY_ACTIVITY_ID);
            if (!string.IsNullOrEmpty(activityIdentifier) && activityIdentifier.Length > 1)
            {
                return service.GetActivityByIdentifier(activityIdentifier);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Every column gets one rule. Only the identifier rule is an error, and it is registered
        /// for inserts only; every other rule only warns.
        /// </summary>
        protected override void AddImportRules()
        {
            ImportValidationManager.AddImportRule(
                ValidationActivityId, Severity.Error, PROPERTY_ACTIVITY_ID, ImportAction.Insert);
            ImportValidationManager.AddImportRule(ValidationActivityName, Severity.Warning, PROPERTY_ACTIVITY_NAME);
            ImportValidationManager.AddImportRule(ValidationDescription, Severity.Warning, PROPERTY_DESCRIPTION);
            ImportValidationManager.AddImportRule(
                ValidationUseDescription, Severity.Warning, PROPERTY_USE_DESC_ONSALE);
            ImportValidationManager.AddImportRule(ValidationNonHourly, Severity.Warning, PROPERTY_NON_HOURLY);
            ImportValidationManager.AddImportRule(ValidationNonChargeable, Severity.Warning, PROPERTY_NON_CHARGEABLE);
            ImportValidationManager.AddImportRule(ValidationUseRate, Severity.Warning, PROPERTY_USE_RATE);
            ImportValidationManager.AddImportRule(ValidationActivityRate, Severity.Warning, PROPERTY_ACTIVITY_RATE);
            ImportValidationManager.AddImportRule(
                ValidationIncomeAccount, Severity.Warning, PROPERTY_INCOME_ACCOUNT);
            ImportValidationManager.AddImportRule(ValidationTaxCode, Severity.Warning, PROPERTY_TAXCODE);
            ImportValidationManager.AddImportRule(ValidationUnitMeasure, Severity.Warning, PROPERTY_UNIT_MEASURE);
            ImportValidationManager.AddImportRule(ValidationInactive, Severity.Warning, PROPERTY_INACTIVE_ACTIVITY);
        }

        /// <summary>
        /// Each rule reports a problem by setting e.Result.Code and returning false; the ref value
        /// carries any corrected text.
        /// </summary>
        private bool ValidationActivityId(ref string value, ImportRuleArgs e)
        {
            if (string.IsNullOrEmpty(value))
            {
                e.Result.Code = ValidationCodes.ValueMustBeEntered;
                return false;
            }

            // For example, a 31-character identifier fails.
            if (value.Length > 30)
            {
                e.Result.Code = ValidationCodes.ActivityIdentifierExceedLength;
                return false;
            }

            // Only RejectDuplicate compares against stored activities; in Update mode an
            // identifier that already exists is accepted.
            if (Mode == DuplicateCheckMode.RejectDuplicate)
            {
                var service = CompanyFile.Application.CreateService<IActivityService>(CompanyFile);
                IActivity checkActivity = service.GetActivityByIdentifier(value);
                if (checkActivity != null)
                {
                    e.Result.Code = ValidationCodes.ActivityDuplicateIdentifier;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// An empty name becomes "New Activity". A name longer than 30 characters is cut to its
        /// first 30. Both cases warn.
        /// </summary>
        private bool ValidationActivityName(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length > 30)
                {
                    string result = value.Substring(0, 30);
                    value = result;
                    e.Result.Code = ValidationCodes.ActivityNameExceedLength;
                    return false;
                }
            }
            else
            {
                value = "New Activity";
                e.Result.Code = ValidationCodes.EnterDefaultActivityName;
                return false;
            }

            return true;
        }

        /// <summary>
        /// A description over 255 characters keeps its first 255 and warns.
        /// </summary>
        private bool ValidationDescription(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value) && value.Length > 255)
            {
                string result = value.Substring(0, 255);
                value = result;
                e.Result.Code = ValidationCodes.DescriptionTruncating;
                return false;
            }

            return true;
        }

        private bool ValidationUseDescription(ref string value, ImportRuleArgs e)
        {
            // Flag columns are read from the same row with an empty default, so an unmapped column
            // counts as chargeable and hourly.
            string nonChargable = GetRecordValue(PROPERTY_NON_CHARGEABLE, e.RecordIndex, "");
            string nonHourly = GetRecordValue(PROPERTY_NON_HOURLY, e.RecordIndex, "");

            if (!string.IsNullOrEmpty(value))
            {
                value = "X";
                // Any text is normalized to "X". It becomes "*#*" for an existing activity,
                // matching the formatter, which applies this column only to new ones.
                if (e.ExistingEntity != null)
                {
                    value = IGNORE_FIELD;
                    return true;
                }

                // On a non-chargeable row the value is skipped as well; if the row is also
                // non-hourly, a warning is raised too.
                if (!string.IsNullOrEmpty(nonChargable))
                {
                    value = IGNORE_FIELD;
                    if (!string.IsNullOrEmpty(nonHourly))
                    {
                        e.Result.Code = ValidationCodes.ActivityChargable;
                        return false;
                    }

                    return true;
                }
            }

            return true;
        }

        /// <summary>
        /// For new activities any text becomes "X". For existing activities the unit type cannot
        /// change. An hourly activity given a value gets "*#*" and a warning. A non-hourly activity
        /// with an empty column gets "*#*" silently instead of turning hourly.
        /// </summary>
        private bool ValidationNonHourly(ref string value, ImportRuleArgs e)
        {
            if (e.ExistingEntity == null)
            {
                // new data
                if (!string.IsNullOrEmpty(value))
                {
                    value = "X";
                }
            }
            else
            {
                // edit mode
                if (!string.IsNullOrEmpty(value))
                {
                    if (((IActivity)e.ExistingEntity).ActivityUnitType == ActivityUnit.Hourly)
                    {
                        value = IGNORE_FIELD;
                        e.Result.Code = ValidationCodes.ActivityNonHourly;
                        return false;
                    }
                }
                else
                {
                    if (((IActivity)e.ExistingEntity).ActivityUnitType == ActivityUnit.NonHourly)
                    {
                        value = IGNORE_FIELD;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Only a new activity can be made non-chargeable, with the value normalized to "X". A
        /// value on an existing chargeable activity only warns, since the formatter ignores this
        /// column for existing activities.
        /// </summary>
        private bool ValidationNonChargeable(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // new only
                if (e.ExistingEntity == null)
                {
                    value = "X";
                }
                else
                {
                    var existingEntity = (IActivity)e.ExistingEntity;
                    if (existingEntity.Chargeable)
                    {
                        e.Result.Code = ValidationCodes.ActivityNonChargable;
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The rate source applies only to chargeable hourly rows, where both flag columns are
        /// empty. There it must be C, E or A in any case, and an empty column defaults to "E". For
        /// example, "x" warns and becomes "E". On non-chargeable or non-hourly rows, a given value
        /// is cleared with a warning.
        /// </summary>
        private bool ValidationUseRate(ref string value, ImportRuleArgs e)
        {
            string nonChargable = GetRecordValue(PROPERTY_NON_CHARGEABLE, e.RecordIndex, "");
            string nonHourly = GetRecordValue(PROPERTY_NON_HOURLY, e.RecordIndex, "");

            if (!string.IsNullOrEmpty(value))
            {
                if (string.IsNullOrEmpty(nonChargable) && string.IsNullOrEmpty(nonHourly))
                {
                    value = value.ToUpper();
                    if ((value != "C") && (value != "E") && (value != "A"))
                    {
                        value = "E";
                        e.Result.Code = ValidationCodes.ActivityRateIncorrectValue;
                        return false;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(nonChargable) || !string.IsNullOrEmpty(nonHourly))
                    {
                        value = "";
                        e.Result.Code = ValidationCodes.ActivityRateIgnored;
                        return false;
                    }
                }
            }
            else
            {
                if (string.IsNullOrEmpty(nonChargable) && string.IsNullOrEmpty(nonHourly))
                {
                    value = "E";
                }
            }

            return true;
        }

        /// <summary>
        /// The check applied depends on the row. Chargeable hourly rows need rate source "A" for a
        /// rate to count. Chargeable non-hourly rows always take a rate. Non-chargeable rows warn
        /// that the rate is handled as non-chargeable.
        /// </summary>
        private bool ValidationActivityRate(ref string value, ImportRuleArgs e)
        {
            string nonChargable = GetRecordValue(PROPERTY_NON_CHARGEABLE, e.RecordIndex, "");
            string nonHourly = GetRecordValue(PROPERTY_NON_HOURLY, e.RecordIndex, "");
            string activityRateApplicable = GetRecordValue(PROPERTY_USE_RATE, e.RecordIndex, "");
            activityRateApplicable = activityRateApplicable.ToUpper();

            if (!string.IsNullOrEmpty(value))
            {
                if (!activityRateApplicable.Equals("A") && string.IsNullOrEmpty(nonChargable) &&
                    string.IsNullOrEmpty(nonHourly))
                {
                    e.Result.Code = ValidationCodes.NotActivityRate;
                    return false;
                }

                if (activityRateApplicable.Equals("A") && string.IsNullOrEmpty(nonChargable) &&
                    string.IsNullOrEmpty(nonHourly))
                {
                    // A rate is accepted if it has at most 11 characters, counting an optional
                    // leading "$", and parses as a decimal. For example, "$1234567.89" passes,
                    // while "12abc" or any 12-character value becomes "0" with a warning.
                    if (value.Length > 11 || !isValidActivityRate(value))
                    {
                        value = "0";
                        e.Result.Code = ValidationCodes.WrongActivityRateFormat;
                        return false;
                    }
                }

                if (string.IsNullOrEmpty(nonChargable) && !string.IsNullOrEmpty(nonHourly))
                {
                    if (value.Length > 11 || !isValidActivityRate(value))
                    {
                        value = "0";
                        e.Result.Code = ValidationCodes.WrongActivityRateFormat;
                        return false;
                    }
                }

                if (!string.IsNullOrEmpty(nonChargable) && string.IsNullOrEmpty(nonHourly))
                {
                    e.Result.Code = ValidationCodes.RateProcessedAsNonChargable;
                    return false;
                }

                if (!string.IsNullOrEmpty(nonChargable) && !string.IsNullOrEmpty(nonHourly))
                {
                    e.Result.Code = ValidationCodes.RateProcessedAsNonChargable;
                    return false;
                }
            }
            else
            {
                // With no rate given, the rows that use one default to "0" without a warning.
                if (activityRateApplicable.Equals("A") && string.IsNullOrEmpty(nonChargable) &&
                    string.IsNullOrEmpty(nonHourly))
                {
                    value = "0";
                }

                if (string.IsNullOrEmpty(nonChargable) && !string.IsNullOrEmpty(nonHourly))
                {
                    value = "0";
                }
            }

            return true;
        }

        /// <summary>
        /// For existing activities a given account is only checked. For new activities the row's
        /// chargeable flag decides the rules below.
        /// </summary>
        private bool ValidationIncomeAccount(ref string value, ImportRuleArgs e)
        {
            string nonChargable = GetRecordValue(PROPERTY_NON_CHARGEABLE, e.RecordIndex, "");
            string nonHourly = GetRecordValue(PROPERTY_NON_HOURLY, e.RecordIndex, "");

            if(e.ExistingEntity != null)
            {
                //Check represent valid accountID 
                if (!string.IsNullOrEmpty(value))
                {
                    if (!UseAlphaAccountidentifier(CompanyFile)) //Check alphaAccount identifier
                    {
                        // Unless the company uses alphanumeric account identifiers, a hyphen is
                        // allowed only as the second character, and the text must then be numeric.
                        // For example, "1-2000" becomes "12000", while "12-000" is cleared as
                        // invalid.
                        if (value.IndexOf('-') != -1)
                        {
                            //Check has '-', antoher format: '####-prefix'
                            if (value.IndexOf('-') != 1)
                            {
                                value = "";
                                e.Result.Code = ValidationCodes.InvalidAccount;
                                return false;
                            }

                            value = value.Replace("-", string.Empty);
                        }

                        if (!isDecimal(value))
                        {//invalid format
                            value = "";
                            e.Result.Code = ValidationCodes.InvalidAccount;
                            return false;
                        }
                    }

                    //format is correct, need to check whether value exists in company file
                    if (GetAccountByIdentifier(value) == null)
                    {
                        // A well-formed identifier that matches no account warns but keeps the
                        // value, so the formatter leaves the current income account.
                        e.Result.Code = ValidationCodes.AccountNotFound;
                        return false;
                    }
                }

                return true;
            }

            // A chargeable new activity must name an account; an empty column fails with
            // InvalidAccount.
            if (string.IsNullOrEmpty(nonChargable))
            {
                if (string.IsNullOrEmpty(value))
                {
                    e.Result.Code = ValidationCodes.InvalidAccount;
                    return false;
                }

                
                if (!UseAlphaAccountidentifier(CompanyFile))
                {
                    if (value.IndexOf('-') != -1)
                    {
                        if (value.IndexOf('-') != 1)
                        {
                            // A malformed account turns the row non-chargeable. The flag column is
                            // set to "X" and the tax code is cleared. The rate source is cleared
                            // for hourly rows, or the rate for non-hourly rows.
                            SetRecordValue(PROPERTY_NON_CHARGEABLE, "X");
                            SetRecordValue(PROPERTY_TAXCODE, "");
                            value = "";
                            if (string.IsNullOrEmpty(nonHourly))
                            {
                                SetRecordValue(PROPERTY_USE_RATE, "");
                            }
                            else
                            {
                                SetRecordValue(PROPERTY_ACTIVITY_RATE, "");
                            }

                            e.Result.Code = ValidationCodes.InvalidAccount;
                            return false;
                        }

                        value = value.Replace("-", string.Empty);
                    }

                    // The same downgrade to non-chargeable applies when the text without hyphens
                    // is not numeric.
                    if (!isDecimal(value))
                    {
                        SetRecordValue(PROPERTY_NON_CHARGEABLE, "X");
                        SetRecordValue(PROPERTY_TAXCODE, "");
                        value = "";
                        if (string.IsNullOrEmpty(nonHourly))
                        {
                            SetRecordValue(PROPERTY_USE_RATE, "");
                        }
                        else
                        {
                            SetRecordValue(PROPERTY_ACTIVITY_RATE, "");
                        }

                        e.Result.Code = ValidationCodes.InvalidAccount;
                        return false;
                    }
                }

                // An account that is well formed but not found keeps its value; the warning code
                // depends on whether the row is hourly or non-hourly.
                if (GetAccountByIdentifier(value) == null)
                {
                    if (string.IsNullOrEmpty(nonHourly))
                    {
                        e.Result.Code = ValidationCodes.ActivityDefaultAccount;
                        return false;
                    }

                    e.Result.Code = ValidationCodes.NonHourlyTransferAccount;
                    return false;
                }
            }
            else
            {
                // Non-chargeable rows take no income account; a given one becomes "*#*", so the
                // formatter leaves the account unchanged.
                if (!string.IsNullOrEmpty(value))
                {
                    value = IGNORE_FIELD;
                    e.Result.Code = ValidationCodes.AccountIdNonChargable;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Chargeable rows need a usable tax code. The value is cut to 3 characters and
        /// upper-cased, e.g. "gstx" becomes "GST", then looked up in the cached tax codes. An
        /// unknown code, a Consolidated or ImportDuty code, or an empty column marks the row
        /// non-chargeable with a warning. On non-chargeable rows any code is cleared silently.
        /// </summary>
        private bool ValidationTaxCode(ref string value, ImportRuleArgs e)
        {
            string nonChargable = GetRecordValue(PROPERTY_NON_CHARGEABLE, e.RecordIndex, "");
            string taxCode = string.Empty;
            if (string.IsNullOrEmpty(nonChargable))
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (value.Length > 3)
                    {
                        taxCode = value.Substring(0, 3);
                        value = taxCode;
                    }

                    value = value.ToUpper();
                    var taxCodeHelper = new TaxCodeHelper(Cache.GetItemMap<ITaxCode>());
                    ITaxCode sttLookup = taxCodeHelper.GetTaxCodeByCode(value);
                    if (sttLookup != null)
                    {
                        if (sttLookup.CodeType == TaxCodeType.Consolidated ||
                            sttLookup.CodeType == TaxCodeType.ImportDuty)
                        {
                            SetRecordValue(PROPERTY_NON_CHARGEABLE, "X");
                            value = "";
                            e.Result.Code = ValidationCodes.CodeIsPrefixedShorterString;
                            return false;
                        }
                    }
                    else
                    {
                        SetRecordValue(PROPERTY_NON_CHARGEABLE, "X");
                        value = "";
                        e.Result.Code = ValidationCodes.CodeIsPrefixedShorterString;
                        return false;
                    }
                }
                else
                {
                    SetRecordValue(PROPERTY_NON_CHARGEABLE, "X");
                    e.Result.Code = ValidationCodes.TaxCodeisMandatory;
                    return false;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(value))
                {
                    value = "";
                }
            }

            return true;
        }

        /// <summary>
        /// Values over 5 characters keep their first 5, and this check comes before the others.
        /// Non-chargeable hourly rows are forced to exactly "Hour", with a warning. The comparison
        /// is case-sensitive, so "hour" is replaced. An empty column becomes "Hour": silently on
        /// chargeable rows, with a warning on non-chargeable hourly rows. It stays empty on
        /// non-chargeable non-hourly rows.
        /// </summary>
        private bool ValidationUnitMeasure(ref string value, ImportRuleArgs e)
        {
            string nonChargable = GetRecordValue(PROPERTY_NON_CHARGEABLE, e.RecordIndex, "");
            string nonHourly = GetRecordValue(PROPERTY_NON_HOURLY, e.RecordIndex, "");

            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length > 5)
                {
                    string result = value.Substring(0, 5);
                    value = result;
                    e.Result.Code = ValidationCodes.UnitMeasureExceedLength;
                    return false;
                }

                if (!string.IsNullOrEmpty(nonChargable) && string.IsNullOrEmpty(nonHourly))
                {
                    if (!value.Equals("Hour"))
                    {
                        value = "Hour";
                        e.Result.Code = ValidationCodes.DefaultingActivityUnitMeasure;
                        return false;
                    }
                }
            }
            else
            {
                if (string.IsNullOrEmpty(nonChargable))
                {
                    value = "Hour";
                }

                if (!string.IsNullOrEmpty(nonChargable) && string.IsNullOrEmpty(nonHourly))
                {
                    value = "Hour";
                    e.Result.Code = ValidationCodes.DefaultingActivityUnitMeasure;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// "Y" or "N" in any case passes with its text unchanged, as does an empty column. Any
        /// other text becomes "Y" with a warning, which the formatter then reads as hidden.
        /// </summary>
        private bool ValidationInactive(ref string value, ImportRuleArgs e)
        {
            GetRecordValue(PROPERTY_ACTIVITY_RATE, e.RecordIndex, "").ToUpper();
            string Inactive = string.Empty;

            if (!string.IsNullOrEmpty(value))
            {
                Inactive = value;
                Inactive = Inactive.ToUpper();

                if (!Inactive.Equals("Y") && !Inactive.Equals("N"))
                {
                    // default to inactivie.
                    value = "Y";
                    e.Result.Code = ValidationCodes.ActivityInactive;
                    return false;
                }


            }

            return true;
        }

        /// <summary>
        /// Tests whether text parses as a decimal in the current culture; text too large for a
        /// decimal still counts as numeric.
        /// </summary>
        private bool isDecimal(string strValue)
        {
            try
            {
                decimal out1 = Convert.ToDecimal(strValue, CultureInfo.CurrentCulture);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return true;
            }
        }

        /// <summary>
        /// Drops a single leading "$" before the numeric test, so "$12.50" checks "12.50". Callers
        /// pass only non-empty text, which Substring(0, 1) requires.
        /// </summary>
        private bool isValidActivityRate(string strValue)
        {
            //strip leading $
            string strToCheck = string.Empty;
            if (strValue.Substring(0, 1) == "$")
            {
                strToCheck = strValue.Substring(1, strValue.Length - 1);
            }
            else
            {
                strToCheck = strValue;
            }

            return isDecimal(strToCheck);
        }

        /// <summary>
        /// Looks up an account by its formatted identifier, passing whether the company uses
        /// alphanumeric identifiers.
        /// </summary>
        private IAccount GetAccountByIdentifier(string formattedAccountNumber)
        {
            return AccountLookupHelper.GetAccount(CompanyFile, formattedAccountNumber, UseAlphaAccountidentifier(CompanyFile));
        }
    }
}
