namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;

    using VALNEVIK.Huxley.API;
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Services.Entities;
    using VALNEVIK.Huxley.API.Utilities.Extensions;
    using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities;
    using VALNEVIK.Huxley.ValidationFramework;

    /// <summary>
    /// Handlers share one shape: the value is passed by ref and may be rewritten, and false means
    /// the outcome was written to e.Result. Most of them read value.Length, so value must not be
    /// null.
    /// </summary>
    internal static class CommonImportRules
    {
        #region Import Rules

        /// <summary>
        /// Imports the Rule that checks a string length and truncates if needed is set to a rule parameter that is the maximum length intended .
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="e">The e.</param>
        /// <returns>
        /// Returns false if the validation has failed.
        /// </returns>
        public static bool StringMaxLength(ref string value, ImportRuleArgs e)
        {
            // Empty values always pass, and a rule with no parameters has no limit.
            if (value.Length != 0 && e.Rule.Parameters.Any())
            {
                // A parameter named "length" (any case) wins. Otherwise the first parameter is
                // used by position.
                var param = e.Rule.Parameters.FirstOrDefault(p => p.Name.ToLower() == "length");

                if (string.IsNullOrEmpty(param.Name))
                {
                    param = e.Rule.Parameters.ElementAt(0);
                }

                int length;
                // If the length does not parse, it stays 0, and 0 turns the check off.
                int.TryParse(param.Value, out length);

                if (value.Length > length && length != 0)
                 {
                     // Truncation is looked up only when there are at least two parameters: a
                     // parameter named "truncate", or else the second one. Only the exact text
                     // "false" clears the value; anything else truncates.
                     if (e.Rule.Parameters.Count() > 1)
                     {
                         var param2 = e.Rule.Parameters.FirstOrDefault(p => p.Name.ToLower() == "truncate");

                         if (string.IsNullOrEmpty(param2.Name))
                         {
                             param2 = e.Rule.Parameters.ElementAt(1);
                         }
                         
                         if (param2.Value == "false")
                         {
                             value = string.Empty;

                             e.Result.Code = ValidationCodes.InvalidValueRemoved;

                             return false;
                         }
                     }

                    // Example: "ABCDEFG" with length 5 becomes "ABCDE", with code
                    // StringMaxLengthTruncate and parameter 5.
                    value = value.Substring(0, length);
                     
                    e.Result.Code = ValidationCodes.StringMaxLengthTruncate;
                    e.Result.Parameters = new object[]{ length };
                
                    return false;
                 }
            }

            return true;
        }

        /// <summary>
        /// Imports the Rule that checks if a string value is a regular expression match 
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="e">The e.</param>
        /// <returns>
        /// Returns false if the validation has failed.
        /// </returns>
        public static bool RegularExpressionMatch(ref string value, ImportRuleArgs e)
        {
            if (value.Length != 0)
            {
                var paramCount = e.Rule.Parameters.Count();

                if (paramCount >= 1)
                {
                    // The first parameter is the pattern. Regex.IsMatch succeeds on a partial
                    // match unless the pattern is anchored.
                    var param = e.Rule.Parameters.ElementAt(0).Value;

                    // Test the value against the regular expression.
                    if (!Regex.IsMatch(value, param))
                    {
                        // The second parameter acts as a replacement only for a new entity. For an
                        // existing entity the value is cleared instead.
                        if (e.ExistingEntity == null && paramCount >= 2)
                        {
                            value = e.Rule.Parameters.ElementAt(1).Value;

                            e.Result.Code = ValidationCodes.RegularExpressionReplaced;
                            return false;
                        }

                        value = string.Empty;

                        e.Result.Code = ValidationCodes.InvalidValueRemoved;
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Imports the rule that replaces an empty value with the single rule parameter for a new entity,
        /// or with the property value of the existing entity.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="e">The e.</param>
        /// <returns>
        /// Returns false if the validation has failed.
        /// </returns>
        public static bool ReplaceNullOrEmpty(ref string value, ImportRuleArgs e)
        {
            if (value.Length == 0) 
            {
                if (e.ExistingEntity == null)
                {
                    // Applies only with exactly one parameter. With none, or with more than one,
                    // the empty value is left as is and the rule passes.
                    if (e.Rule.Parameters.Count() == 1)
                    {
                        value = e.Rule.Parameters.ElementAt(0).Value;
                        e.Result.Code = ValidationCodes.EmptyValueReplaced;
                        return false;
                    }

                    return true;
                }
                
                // For an existing entity, the entity's current value of the rule's property is
                // kept. If that value is empty too, the rule passes with the value empty.
                value = e.ExistingEntity.GetPropertyValue(e.Rule.PropertyName).ToString();

                if (!string.IsNullOrEmpty(value)) 
                {
                    e.Result.Code = ValidationCodes.EmptyValueReplaced;
                    return false;
                }
            }

            return true;
        }
     
        /// <summary>
        /// Imports the rule that requires a value to have content.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="e">The <see cref="ImportRuleArgs" /> instance containing the event data.</param>
        /// <returns>
        /// Returns false if the validation has failed.
        /// </returns>
        public static bool IsEmpty(ref string value, ImportRuleArgs e)
        {
            // Fails when the value is empty. Any content passes.
            if (value.Length == 0) 
            {
                e.Result.Code = ValidationCodes.EmptyValueNotAllowed;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Imports the rule that requires a value to not have content.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="e">The <see cref="ImportRuleArgs"/> instance containing the event data.</param>
        /// <returns>
        /// Returns false if the validation has failed.
        /// </returns>
        public static bool IsNotEmpty(ref string value, ImportRuleArgs e) 
        {
            if (value.Length != 0)
            {
                e.Result.Code = ValidationCodes.NonEmptyValueNotAllowed;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Imports the rule that requires a value to be boolean.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="e">The <see cref="ImportRuleArgs"/> instance containing the event data.</param>
        /// <returns>
        /// Returns false if the validation has failed.
        /// </returns>
        public static bool IsBoolean(ref string value, ImportRuleArgs e)
        {
            // Only exact uppercase "Y" or "N" is accepted. Lowercase, "" and everything else are
            // cleared.
            if (value != "Y" && value != "N") 
            {
                value = string.Empty;

                e.Result.Code = ValidationCodes.InvalidDataType;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Imports the rule that requires the value to be an integer.
        /// Replaces with a rule parameter called Default if specified.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="e">The <see cref="ImportRuleArgs"/> instance containing the event data.</param>
        /// <returns>
        /// Returns false if the validation has failed.
        /// </returns>
        public static bool IsInteger(ref string value, ImportRuleArgs e)
        {
            int val;

            // Null or empty passes. Text that is not an int, including values outside the int
            // range, is replaced by the "Default" parameter or by "".
            if (!string.IsNullOrEmpty(value) && !int.TryParse(value, out val))
            {
                value = e.Rule.Parameters.GetFirstValueByName("Default", string.Empty);

                e.Result.Code = ValidationCodes.InvalidDataType;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Imports the rule that requires a value to be a currency in the current culture.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="e">The <see cref="ImportRuleArgs" /> instance containing the event data.</param>
        /// <returns>
        /// Returns false if the validation has failed.
        /// </returns>
        public static bool IsCurrency(ref string value, ImportRuleArgs e)
        {
            if (value.Length != 0)
            {
                decimal val;
                // The currency style in the current culture accepts currency symbols, group
                // separators and parentheses for negatives.
                if (!decimal.TryParse(value, NumberStyles.Currency, CultureInfo.CurrentCulture, out val))
                {
                    value = e.Rule.Parameters.GetFirstValueByName("Default", string.Empty);

                    e.Result.Code = ValidationCodes.InvalidDataType;
                    return false;
                }

                // val.ToString() uses the current culture, which matches the decimal separator
                // used to split the value in ValidateNumericSizeIfSpecified.
                return ValidateNumericSizeIfSpecified(ref value, e, val.ToString());
            }

            return true;
        }

        /// <summary>
        /// Validates the numeric size if specified.
        /// This checks that the converted numeric value (i.e. validated by another rule) falls
        /// within the range described by the parameters 'TotalNumericChars', 'NumericCharsBeforeDecimal', 'NumericCharsAfterDecimal'
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="e">The e.</param>
        /// <param name="parsedValue">The parsed value (must be a non empty string that represents a numeric value and in the current culture).</param>
        /// <returns>
        /// Returns false if the validation has failed.
        /// </returns>
        public static bool ValidateNumericSizeIfSpecified(ref string value, ImportRuleArgs e, string parsedValue)
        {
            // Defaults - no maximum.
            int maxNumericChars = -1;
            // -1 means no limit for each of the three sizes.
            int maxNumericBeforeDecimal = -1;
            int maxNumericAfterDecimal = -1;

            if (e.Rule.Parameters != null && e.Rule.Parameters.Any())
            {
                // Get the total number of chars parameter, if specified.
                var param = e.Rule.Parameters.FirstOrDefault(p => p.Name.ToLower() == "totalnumericchars");
                // A parameter whose value does not parse as an integer leaves its limit at -1.
                if (!int.TryParse(param.Value, out maxNumericChars))
                {
                    maxNumericChars = -1;
                }
                    
                var param1 = e.Rule.Parameters.FirstOrDefault(p => p.Name.ToLower() == "numericcharsafterdecimal");
                if (!int.TryParse(param1.Value, out maxNumericAfterDecimal))
                {
                    maxNumericAfterDecimal = -1;
                }

                var param2 = e.Rule.Parameters.FirstOrDefault(p => p.Name.ToLower() == "numericcharsbeforedecimal");
                if (!int.TryParse(param2.Value, out maxNumericBeforeDecimal))
                {
                    maxNumericBeforeDecimal = -1;
                    if (maxNumericChars > 0 && maxNumericAfterDecimal >= 0)
                    {
                        // When no before-decimal limit is given, it is derived from the other two.
                        // Example: total 10 and after 2 gives before 8.
                        maxNumericBeforeDecimal = maxNumericChars - maxNumericAfterDecimal;
                    }
                }
            }


            // Only check if we have a value.
            if (maxNumericChars > 0 || maxNumericBeforeDecimal >= 0 || maxNumericAfterDecimal >= 0)
            {
                // Splits on the current culture's decimal separator, so parsedValue must be
                // formatted in that culture.
                var parts = parsedValue.Split(new string[] { CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator }, StringSplitOptions.None);
                
                // The sign and leading zeros are not counted before the separator, and trailing
                // zeros are not counted after it. Example: "-0012.500" counts 2 before and 1
                // after.
                var numBefore = parts.Length > 0 ? (parts[0].TrimStart(CultureInfo.CurrentCulture.NumberFormat.NegativeSign.ToCharArray()).TrimStart('0').Length) : 0;
                var numAfter = parts.Length == 2 ? parts[1].TrimEnd('0').Length : 0;

                // The checks run in order: before, after, then total. The first one that fails
                // clears the value.
                if (maxNumericBeforeDecimal >= 0 && numBefore > maxNumericBeforeDecimal)
                {
                    value = string.Empty;
                    e.Result.Code = ValidationCodes.InvalidValueRemoved;
                    return false;
                }

                if (maxNumericAfterDecimal >= 0 && numAfter > maxNumericAfterDecimal)
                {
                    value = string.Empty;
                    e.Result.Code = ValidationCodes.InvalidValueRemoved;
                    return false;
                }

                if (maxNumericChars > 0 && (numBefore + numAfter) > maxNumericChars)
                {
                    value = string.Empty;
                    e.Result.Code = ValidationCodes.InvalidValueRemoved;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Imports the rule that requires a value to be a floating point number.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="e">The <see cref="ImportRuleArgs"/> instance containing the event data.</param>
        /// <returns>
        /// Returns false if the validation has failed.
        /// </returns>
        public static bool IsDouble(ref string value, ImportRuleArgs e)
        {
            if (value.Length != 0)
            {
                double val;
                // A null provider means the current culture. NumberStyles.Float does not accept
                // group separators or currency symbols.
                if (!double.TryParse(value, NumberStyles.Float, null, out val))
                {
                    value = e.Rule.Parameters.GetFirstValueByName("Default", string.Empty);

                    e.Result.Code = ValidationCodes.InvalidDataType;
                    return false;
                }

                // The parsed double, not the raw text, is measured, so formatting in the input
                // does not count toward the size.
                return ValidateNumericSizeIfSpecified(ref value, e, val.ToString());
            }

            return true;
        }

        /// <summary>
        /// Imports the rule that requires a value to be decimal.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="e">The <see cref="ImportRuleArgs" /> instance containing the event data.</param>
        /// <returns>
        /// Returns false if the validation has failed.
        /// </returns>
        public static bool IsDecimal(ref string value, ImportRuleArgs e)
        {
            decimal val;
            // Unlike IsDouble and IsCurrency, no size limit is applied here.
            if (value.Length != 0 && !decimal.TryParse(value, NumberStyles.Float, null, out val))
            {
                value = e.Rule.Parameters.GetFirstValueByName("Default", string.Empty);

                e.Result.Code = ValidationCodes.InvalidDataType;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Imports the rule that requires a value to be a date in the current culture.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="e">The <see cref="ImportRuleArgs" /> instance containing the event data.</param>
        /// <returns>
        /// Returns false if the validation has failed.
        /// </returns>
        public static bool IsDate(ref string value, ImportRuleArgs e)
        {
            DateTime val;

            // Parsed in the current culture. Text that does not parse is cleared rather than
            // replaced by a default.
            if (value.Length != 0 && !DateTime.TryParse(value, out val)) 
            {
                value = string.Empty;

                e.Result.Code = ValidationCodes.InvalidDataType;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Imports the rule that checks a value as a tax code.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="e">The <see cref="ImportRuleArgs" /> instance containing the event data.</param>
        /// <param name="taxCodes">The tax codes.</param>
        /// <returns>
        /// Returns false if the validation has failed.
        /// </returns>
        public static bool IsValidTaxCode(IDictionary<int, ITaxCode> taxCodes, ref string value, ImportRuleArgs e)
        {
            // Looked up by code in the supplied dictionary.
            if (value.Length != 0 && new TaxCodeHelper(taxCodes).GetTaxCodeByCode(value) == null)
            {
                value = string.Empty;

                e.Result.Code = ValidationCodes.CodeNotFoundInFileSetup;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Imports the rule that looks for a currency that has a code that matches the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="e">The <see cref="ImportRuleArgs" /> instance containing the event data.</param>
        /// <returns>
        /// Returns false if the validation has failed.
        /// </returns>
        public static bool IsValidCurrency(ref string value, ImportRuleArgs e)
        {
            if (value.Length != 0)
            {
                // The currency service is created from the company file on every non-empty value.
                var currency = e.CompanyFile.Application.CreateService<ICurrencyService>(e.CompanyFile).GetCurrencyByCode(value);
                if (currency == null)
                {
                    value = string.Empty;

                    e.Result.Code = ValidationCodes.CodeNotFoundInFileSetup;
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
