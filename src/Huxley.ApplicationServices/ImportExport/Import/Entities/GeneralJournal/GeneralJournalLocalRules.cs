/*
 * Defines Premier-specific journal import validation: a StatusCache of named boolean flags, and a
 * rule set that checks the ex- and inc-tax debit and credit columns, the non-GST amount and the
 * import duty amount. Each check does its work only when called for the header record, then walks
 * every journal line through JournalService. The four amount columns share one balancing check,
 * guarded by a cached flag so it runs once per pass; Reset and InitAdditionalStatus clear that
 * flag before the next pass. Failures set a validation code on the ImportRuleArgs and return
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.ApplicationServices.ImportExport;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.ValidationFramework;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.DataFactories.GeneralJournal;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities.GeneralJournal
{
    /// <summary>
    /// Used to persist validation calls.
    /// </summary>
    internal class StatusCache
    {
        /// <summary>
        /// Static, so every StatusCache instance reads and writes the same dictionary; the first
        /// constructor call creates it and later ones reuse it.
        /// </summary>
        private static Dictionary<string, bool> _cache;
        public StatusCache()
        {
            if (_cache == null) _cache = new Dictionary<string, bool>();
        }

        /// <summary>
        /// Overwrites an existing key or adds a new one, so setting the same key twice keeps only
        /// the last state.
        /// </summary>
        public void SetCache(string key, bool state)
        {
            if (_cache.ContainsKey(key))
            {
                _cache[key] = state;
            }
            else
            {
                _cache.Add(key, state);
            }
        }
        /// <summary>
        /// A key that was never set reads as false, the same as one explicitly set to false.
        /// </summary>
        public bool GetCache(string key)
        {
            return _cache.ContainsKey(key) && _cache[key];
        }
    }

    /// <summary>
    /// Import Rule of General Journal only for Premier
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class V19PremierGeneralJournalRules<T> : GeneralJournalImportRuleBase<T>
        where T : class, IAggregateRoot
    {
        /// <summary>
        /// Cache key for the flag that records whether the journal-wide line amount check has
        /// already run in the current pass.
        /// </summary>
        internal const string CACHE_PREMIER_LINE_AMOUNT_FLAG = "PremierLineAmount";
        /// <summary>
        /// Caching state of Validation of LineAmount
        /// </summary>
        protected bool PremierLineAmountValidated
        {
            // Reads and writes through the inherited GetCache and SetCache under the key above, so
            // the flag outlives a single rule call.
            get
            {
                return GetCache(CACHE_PREMIER_LINE_AMOUNT_FLAG);
            }
            set
            {
                SetCache(CACHE_PREMIER_LINE_AMOUNT_FLAG, value);
            }

        }
        #region "Properties"
        /// <summary>
        /// Function for retrieving the all amount values; this depends on the region
        /// </summary>
        protected override Func<int, IList<string>> GetAllAmountValuesFunc
        {
            get
            {
                // Builds one amount string per journal line from the ex-tax debit and credit
                // columns rather than a single amount column.
                return recordCount =>
                   {
                       return GetCombinedPremierAmountValues(recordCount);
                   };
            }
        }
        #endregion
        #region "Constructors"
        public V19PremierGeneralJournalRules(ICompanyFile cf, GeneralJournalImportService importService)
            : base(cf, importService)
        {
            // Premier fields
            ValidationManager.AddImportRule(ValidationLineAmount, Severity.Error, "ExDebitAmount", true);
            // The same ValidationLineAmount method is registered for all four amount columns; the
            // cached flag inside it keeps the journal-wide pass from repeating four times.
            ValidationManager.AddImportRule(ValidationLineAmount, Severity.Error, "InDebitAmount", true);
            ValidationManager.AddImportRule(ValidationLineAmount, Severity.Error, "ExCreditAmount", true);
            ValidationManager.AddImportRule(ValidationLineAmount, Severity.Error, "InCreditAmount", true);
            ValidationManager.AddImportRule(ValidateNonGstAmount, Severity.Error, "NonGSTAmount", true);
            ValidationManager.AddImportRule(ValidateImportDutyAmount, Severity.Error, "ImportDutyAmount", true);
        }
        #endregion

        #region "Validation"
        public override void InitImportRules()
        {
            base.InitImportRules();
        }
        internal override void InitAdditionalStatus()
        {
            // Clears the flag so the line amount check runs again on the next validation pass.
            PremierLineAmountValidated = false;
        }

        public override void Reset()
        {
            base.Reset();
            // The flag is cleared after the base reset, so a reset import re-runs the journal-wide
            // amount check.
            PremierLineAmountValidated = false;
        }

        private bool ValidateNonGstAmount(ref string value, ImportRuleArgs e)
        {
            // Detail-line calls pass straight through; the whole journal is checked once when the
            // header is validated.
            if (!e.IsHeader) return true;
            for (var i = 0; i < JournalService.GetCount(); i++)
            {
                // A non-numeric NonGSTAmount on any line stops the check with ValueMustBeNumeric.
                var nonGSTAmount = GetValue("NonGSTAmount", i).FormatAndRoundDecimal();
                if (!nonGSTAmount.HasValue)
                {
                    e.Result.Code = ValidationCodes.ValueMustBeNumeric;
                    e.Result.Severity = Severity.Error;
                    return false;
                }

                if (nonGSTAmount.Value != 0)
                {
                    var taxCodeId = GetValue("TaxCodeId", i);
                    // When TaxCodeValidated is set the TaxCodeId cell is looked up as an id,
                    // otherwise as a code.
                    var taxCode = TaxCodeValidated ? GetTaxCodeById(taxCodeId) : GetTaxCodeByCode(taxCodeId);
                    // An unknown tax code is not reported here; only a found code whose type is
                    // outside VALID_TAXCODETYPE_NONGST rejects a non-zero non-GST amount.
                    if (taxCode != null && !VALID_TAXCODETYPE_NONGST.Contains(taxCode.CodeType))
                    {
                        e.Result.Code = ValidationCodes.NonGstTaxCodeApplicableForNonGstAmount;
                        e.Result.Severity = Severity.Error;
                        return false;
                    }
                }

            }
            return true;
        }


        /// <summary>
        /// Initialize the value of excluded debit and credit amounts in one list
        /// </summary>
        /// <returns></returns>
        private IList<string> GetCombinedPremierAmountValues(int recordCount)
        {
            // For each line, a non-zero ex-tax debit wins, then a non-zero ex-tax credit, else an
            // empty string. For example, debit "0" and credit "50" give "50", and both blank give
            // "".
            List<string> result = new List<string>();
            // combine the excluded debit and credit amounts into one list.
            IList<string> exDebitAmounts = JournalService.GetAllLineValues("ExDebitAmount").ToList(recordCount);
            IList<string> exCreditAmounts = JournalService.GetAllLineValues("ExCreditAmount").ToList(recordCount);
            for (var i = 0; i < recordCount; i++)
            {
                decimal? debitAmount = exDebitAmounts[i].FormatAndRoundDecimal();
                decimal? creditAmount = exCreditAmounts[i].FormatAndRoundDecimal();
                if (debitAmount.HasValue && debitAmount.Value != 0m)
                {
                    result.Add(exDebitAmounts[i]);
                }
                else
                {
                    if (creditAmount.HasValue && creditAmount.Value != 0m)
                    {
                        result.Add(exCreditAmounts[i]);
                    }
                    else
                    {
                        result.Add(string.Empty);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Class function for accessing the ledger for TaxCode
        /// </summary>
        /// <param name="codeOrId"></param>
        /// <returns></returns>
        private ITaxCode GetTaxCode(string codeOrId)
        {
            // Null or empty input returns null without touching the ledger.
            if (string.IsNullOrEmpty(codeOrId)) return null;
            ITaxCode taxCode = null;
            // Numeric text is tried as an id first, and a miss falls back to a code lookup, so a
            // tax code whose code is "123" still resolves when no id 123 exists.
            if (codeOrId.IsInteger())
                taxCode = GetTaxCodeById(codeOrId);
            if (taxCode == null)
                taxCode = GetTaxCodeByCode(codeOrId);
            return taxCode;
        }
        protected override bool ValidateTaxAmount(ref string value, ImportRuleArgs e)
        {
            // Runs only for the header, checking every detail line's EffectiveTaxAmount against
            // that line's tax code.
            if (!e.IsHeader) return true;
            var taxAmounts = JournalService.GetDetailLineValues("EffectiveTaxAmount").ToList();
            var taxCodes = JournalService.GetDetailLineValues("TaxCodeId")
                .ToList(taxAmounts.Count);
            for (var lineIndex = 0; lineIndex < taxAmounts.Count; lineIndex++)
            {
                // A blank tax amount counts as zero and is skipped; text that does not parse as a
                // decimal fails with ValueMustBeNumeric.
                var amt = string.IsNullOrEmpty(taxAmounts[lineIndex]) ? 0 : taxAmounts[lineIndex].FormatAndRoundDecimal();
                if (!amt.HasValue)
                {
                    e.Result.Code = ValidationCodes.ValueMustBeNumeric;
                    return false;
                }
                if (!amt.HasValue || amt.Value == 0) continue;
                // The BAS report type is always read from the first line, so one value governs
                // every line.
                var basReportType = GetValue("BasReportType", 0);
                var tax = GetTaxCode(taxCodes[lineIndex]);
                if (tax != null)
                {
                    // With report type "P", a Purchases or Sales tax code is rejected; with "S",
                    // an InputTaxed code is rejected. Other combinations pass.
                    if ((basReportType == "P" && tax.CodeType == TaxCodeType.Purchases) ||
                        (basReportType == "P" && tax.CodeType == TaxCodeType.Sales) ||
                        (basReportType == "S" && tax.CodeType == TaxCodeType.InputTaxed))
                    {
                        e.Result.Code = ValidationCodes.InputTaxedOrInput70NotApplicableJournalBasSales;
                        return false;
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Validates for both Excluded and Included Amount
        /// </summary>
        /// <param name="value"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        protected override bool ValidationLineAmount(ref string value, ImportRuleArgs e)
        {
            // The tax code check runs on every call, header or not, before the once-per-pass
            // guard.
            if (!IsValidTaxCode(e)) return false;
            // Detail-line calls, and header calls after the first one in a pass, return true
            // without repeating the journal-wide check.
            if (!e.IsHeader || PremierLineAmountValidated)
                return true;
            // The flag is set before the loop, so the other column rules registered on this method
            // skip the pass whatever its outcome.
            PremierLineAmountValidated = true;
            decimal totalExAmount = 0, totalInAmount = 0;
            for (int i = 0; i < JournalService.GetCount(); i++)
            {
                decimal exDebitAmount = 0;
                var exDebitStat = ValidateDecimalField(GetValue("ExDebitAmount", i), out exDebitAmount);
                decimal exCreditAmount = 0;
                var exCreditStat = ValidateDecimalField(GetValue("ExCreditAmount", i), out exCreditAmount);
                decimal inDebitAmount = 0;
                var inDebitStat = ValidateDecimalField(GetValue("InDebitAmount", i), out inDebitAmount);
                decimal inCreditAmount = 0;
                var inCreditStat = ValidateDecimalField(GetValue("InCreditAmount", i), out inCreditAmount);

                // A line counts as a debit entry if either debit column is non-blank, and as a
                // credit entry if either credit column is non-blank.
                var isExDebitEntry = exDebitStat != FieldStatus.IsBlank || inDebitStat != FieldStatus.IsBlank;
                var isExCreditEntry = exCreditStat != FieldStatus.IsBlank || inCreditStat != FieldStatus.IsBlank;
                // A line with values in both a debit and a credit column fails with
                // BothDebitAndCreditNotBlankJournal.
                if (isExCreditEntry && isExDebitEntry)
                {
                    e.Results.Add(new ValidationResult(ValidationCodes.BothDebitAndCreditNotBlankJournal, Severity.Error) { Severity = Severity.Error });
                    return false;
                }
                if (isExDebitEntry)
                {
                    if (exDebitStat == FieldStatus.IsInvalid || inDebitStat == FieldStatus.IsInvalid)
                    {
                        e.Results.Add(new ValidationResult(ValidationCodes.InvalidAmountForDebitColumnJournal, Severity.Error) { Severity = Severity.Error });
                        return false;
                    }
                }
                if (isExCreditEntry)
                {
                    if (exCreditStat == FieldStatus.IsInvalid || inCreditStat == FieldStatus.IsInvalid)
                    {
                        e.Results.Add(new ValidationResult(ValidationCodes.InvalidAmountForCreditColumnJournal, Severity.Error) { Severity = Severity.Error });
                        return false;
                    }
                }

                // A line with neither side filled falls through to the credit columns.
                decimal exAmount = isExDebitEntry ? exDebitAmount : exCreditAmount;
                decimal inAmount = isExDebitEntry ? inDebitAmount : inCreditAmount;

                decimal effectiveTaxAmount = GetDecimalValue("EffectiveTaxAmount", i, "0");
                decimal nonGstAmount = GetDecimalValue("NonGSTAmount", i, "0");
                decimal lctAmount = GetDecimalValue("LCTAmount", i, "0");
                // Example: ex debit 100, effective tax 10, non-GST 0 and LCT 0 give an expected
                // difference of 10, so the inc debit must be exactly 110.
                decimal expectedAmount = effectiveTaxAmount + nonGstAmount + lctAmount;
                if (isExCreditEntry)
                {
                    // On a credit line the difference is made positive, so an effective tax of -10
                    // still requires the inc credit to be the ex credit plus 10.
                    expectedAmount = Math.Abs(expectedAmount);
                }
                if (inAmount != (exAmount + expectedAmount))
                {
                    e.Results.Add(new ValidationResult(ValidationCodes.InConsideratedAmountDoesNotMatchJournal, Severity.Error) { Severity = Severity.Error });
                    return false;
                }
                // The running totals add the inc-tax debit and inc-tax credit columns.
                totalExAmount = totalExAmount + inDebitAmount;
                totalInAmount = totalInAmount + inCreditAmount;
            }

            // After every line passes, the summed inc-tax debits must equal the summed inc-tax
            // credits, or the journal fails with the same mismatch code.
            if (totalExAmount != totalInAmount)
            {
                e.Results.Add(new ValidationResult(ValidationCodes.InConsideratedAmountDoesNotMatchJournal, Severity.Error) { Severity = Severity.Error });
                return false;
            }

            // Returns false if any collected result carries a code other than NoErrors.
            return !e.Results.Any(x => x.Code != ValidationCodes.NoErrors);
        }

        private bool ValidateImportDutyAmount(ref string value, ImportRuleArgs e)
        {
            if (!e.IsHeader) return true;
            for (var i = 0; i < JournalService.GetCount(); i++)
            {
                // A non-numeric ImportDutyAmount on any line fails the whole check with
                // ValueMustBeNumeric.
                var importDutyAmount =
                    GetValue("ImportDutyAmount", i).FormatAndRoundDecimal();
                if (!importDutyAmount.HasValue)
                {
                    e.Result.Code = ValidationCodes.ValueMustBeNumeric;
                    e.Result.Severity = Severity.Error;
                    return false;
                }

                if (importDutyAmount.Value != 0)
                {
                    var taxCodeId = GetValue("TaxCodeId", i);
                    var taxCode = TaxCodeValidated ? GetTaxCodeById(taxCodeId) : GetTaxCodeByCode(taxCodeId);
                    // Import duty is kept only against a Purchases tax code; for any other found
                    // code the cell is blanked and a warning is recorded, and the loop continues.
                    if (taxCode != null && taxCode.CodeType != TaxCodeType.Purchases)
                    {
                        JournalService.SetCellValue("ImportDutyAmount", i, string.Empty);
                        // The initializer replaces the constructor's Error severity, so this
                        // result is stored as a warning.
                        e.Results.Add(new ValidationResult(ValidationCodes.ImportDutyAmountNotValidJournal, Severity.Error) { Severity = Severity.Warning });
                    }
                }
            }
            // NoErrors placeholders are removed first, so any remaining result, including a duty
            // warning, makes the method return false.
            e.Results.RemoveItems(x => x.Code == ValidationCodes.NoErrors);
            return !e.Results.Any();
        }
        #endregion
    }

}
