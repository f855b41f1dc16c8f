using System;
using System.Text.RegularExpressions;
using ImportExportValidationErrorCodes = VALNEVIK.Huxley.API.ValidationCodes;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    /// <summary>
    /// Validator class for the currency and exchange rate properties of multicurrency transactions.
    /// Used so the currency and exchange rate share information about the currency code to decide validity in a given transaction, 
    /// namely whether the currency code is the home currency or not.
    /// </summary>
    public class MultiCurrencyTransactionImportValidator
    {
        #region variables

        private readonly ImportBaseService _importService;

        // Function part of the constructor this class is initialized by that checks that the value passed 
        // corresponds to a valid multicurrency transaction with a non-home currency.
        // This function takes the line number as a parameter, and returns whether the line is a valid transaction 
        // that uses a non-home foreign currency.
        private readonly Func<int, bool> _isForeignCurrencyTransaction;

        // Member variables to keep the value the validator has been invoked with, and states to control whether 
        // the value is to be validated for the given line in the import data.
        private bool _currencyCodeValidated;

        private string _currencyCode;
        private string _validatedCurrencyCode;

        private bool _exchangeRateValidated;

        private string _exchangeRate;
        private string _validatedExchangeRate;
        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="MultiCurrencyTransactionImportValidator" /> class.
        /// </summary>
        /// <param name="isForeignCurrencyTransaction">Function that accepts the line number in the import data and 
        /// determines whether the transaction uses a non-home foreign currency.</param>
        public MultiCurrencyTransactionImportValidator(ImportBaseService importService, Func<int, bool> isForeignCurrencyTransaction)
        {
            _importService = importService;
            _isForeignCurrencyTransaction = isForeignCurrencyTransaction;
        }

        /// <summary>
        /// Rule to validate the multi-currency code on a transaction when importing.
        /// </summary>
        /// <param name="value">value of the property from the import file</param>
        /// <param name="e">transaction rule arguments</param>
        /// <returns>whether the value is a valid entry in the multi-currency code column</returns>
        public bool ValidateCurrency(ref string value, ImportRuleArgs e)
        {
            return VerifyCurrencyCode(ref value, e);
        }

        /// <summary>
        /// Rule to validate the multi-currency code on a transaction when importing.
        /// </summary>
        /// <param name="value">value of the property from the import file</param>
        /// <param name="e">transaction rule arguments</param>
        /// <returns>whether the value is a valid entry in the multi-currency code column</returns>
        public bool VerifyCurrencyCode(ref string value, ImportRuleArgs e)
        {
            // Once the first line is validated, every later line must carry exactly the same raw
            // string (case-sensitive) to pass.
            if (_currencyCodeValidated)
            {
                // if this validation is repeated, check whether the value is the same as the last validated, 
                // shortcircuiting revalidation
                if (value == _currencyCode)
                {
                    // Hands back the normalised value from the first validation, which is null for
                    // a blank or home currency.
                    value = _validatedCurrencyCode;
                    return true;
                }

                e.Result.Code = ImportExportValidationErrorCodes.CurrencyCodeForLineCannotDifferFromCurrencyCodeInFirstLine;
                e.Result.Severity = VALNEVIK.Huxley.API.Core.Validation.Severity.Error;
                return false;
            }
            // The flag and raw value are recorded before any checks, so later lines are compared
            // against this first value whatever its outcome.
            _currencyCodeValidated = true;
            _currencyCode = value;

            // otherwise validate the value normally
            if (String.IsNullOrEmpty(value) || value.Equals(this._importService.CompanySettings.LocalCurrencyFormat.CurrencyCode))
            {
                value = _validatedCurrencyCode = null;
                return true;  // note this will only execute once before we shortcircuit in future calls
            }
            if (!_importService.CompanyPreferences.UseMultiCurrency)
            {
                value = "";
                e.Result.Code = ImportExportValidationErrorCodes.MultipleCurrencyIsConfiguredOffThisFieldShouldBeBlank;
                e.Result.Severity = VALNEVIK.Huxley.API.Core.Validation.Severity.Error;
                return false;
            }
            // Only the shape is checked here: one to three letters in either case. The lookup
            // below decides whether the code exists.
            if (!Regex.IsMatch(value, "^[a-zA-Z]{1,3}$"))
            {
                e.Result.Code = ImportExportValidationErrorCodes.CurrencyValueMustBeBlankOrAValidISO42175;
                e.Result.Severity = VALNEVIK.Huxley.API.Core.Validation.Severity.Error;
                return false;
            }
            if (this._importService.GetCurrencyByCode(value) == null)
            {
                e.Result.Code = ImportExportValidationErrorCodes.CurrencyFormatCodeInTheFileWasNotFoundInTheFormatList;
                e.Result.Severity = VALNEVIK.Huxley.API.Core.Validation.Severity.Error;
                return false;
            }
            _validatedCurrencyCode = value;
            return true;
        }

        /// <summary>
        /// Rule to validate the exchange rate on a transaction when importing.
        /// </summary>
        /// <param name="value">value of the property from the import file</param>
        /// <param name="e">transaction rule arguments</param>
        /// <returns>whether the value is a valid entry in the exchange rate column</returns>
        public bool ValidateExchangeRate(ref string value, ImportRuleArgs e)
        {
            return VerifyExchangeRate(ref value, e);
        }

        /// <summary>
        /// Rule to validate the exchange rate on a transaction when importing.
        /// </summary>
        /// <param name="value">value of the property from the import file</param>
        /// <param name="e">transaction rule arguments</param>
        /// <returns>whether the value is a valid entry in the exchange rate column</returns>
        public bool VerifyExchangeRate(ref string value, ImportRuleArgs e)
        {
            if (_exchangeRateValidated)
            {
                // if this validation is repeated, check whether the value is the same as last validated, shortcircuiting revalidation
                if (value == _exchangeRate)
                {
                    value = _validatedExchangeRate;
                    return true;
                }
                // A mismatched rate is cleared, unlike a mismatched currency code, which is left
                // as given.
                value = "";
                e.Result.Code = ImportExportValidationErrorCodes.ExchangeRatesForLineCannotDifferFromExchangeRateInFirstLine;
                e.Result.Severity = VALNEVIK.Huxley.API.Core.Validation.Severity.Error;
                return false;
            }
            _exchangeRateValidated = true;
            _exchangeRate = value;

            // if current line does not have a foreign currency transaction, clear the rate and return true to shortcircuit future revalidation
            if (!_isForeignCurrencyTransaction(e.RecordIndex))
            { 
                value = _validatedExchangeRate = null;
                return true;
            }
            decimal? rate = value.ToAmount(true);
            // Accepted range is greater than 0 and at most 1,000,000.
            if (!rate.HasValue || (rate.Value <= 0) || (rate.Value > 1000000))
            {
                value = "";
                e.SetErrorCode(ImportExportValidationErrorCodes.ValueMustBeAPositiveNumberUpTo6DecimalPlaces);
                return false;
            }
            // The Premier format stores the inverse rate. For example, 0.8 becomes "1.25000000",
            // otherwise "0.80000000". The text is rounded to 8 decimals in the current culture's
            // format.
            value = _validatedExchangeRate = _importService.IsPremierFileFormat ? (1.0M / rate.Value).ToString("0.00000000") : rate.Value.ToString("0.00000000");
            return true;
        }

        /// <summary>
        /// Validator resetting call - used for resetting state.
        /// </summary>
        public void Reset()
        {
            // Only the flags are cleared. The next call overwrites the stored raw and validated
            // values and validates afresh.
            _currencyCodeValidated = false;
            _exchangeRateValidated = false;
        }
    }
}
