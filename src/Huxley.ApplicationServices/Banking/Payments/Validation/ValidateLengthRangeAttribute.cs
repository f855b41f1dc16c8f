/*
 * Validates that a field's text form has a length within an inclusive minimum and maximum. The
 * value is converted with ToString before it is measured. On failure, Validate returns false and
 * sets a message. The two bounds are exposed as Parameters, and FileRecordValidator copies them
 * into the result.
 */
using System;
using VALNEVIK.Huxley.API;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.Validation
{
    /// <summary>
    /// Attribute for properties that indicates that the value length must be in specified range
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class ValidateLengthRangeAttribute : ValidateFieldAttribute
    {
        private readonly int _lengthMin;
        private readonly int _lengthMax;

        public ValidateLengthRangeAttribute(int lengthMin, int lengthMax)
        {
            _lengthMin = lengthMin;
            _lengthMax = lengthMax;
            // Parameters are set here so FileRecordValidator can report the bounds even when no
            // validation code is given.
            Parameters = new object[] { _lengthMin, _lengthMax };
        }
        public ValidateLengthRangeAttribute(int lengthMin, int lengthMax, ValidationCodes vc)
            : this(lengthMin, lengthMax)
        {
            ValidationCode = vc;
        }

        public override bool Validate(object value)
        {
            // Null fails outright, even when the minimum is 0.
            if (value == null)
            {
                Message = "{0} field cannot be null.";
                return false;
            }

            string strValue = value.ToString();
            // Both bounds are inclusive. With a range of 1 to 9, "123456789" passes and
            // "1234567890", at length 10, fails.
            bool valid = strValue.Length >= _lengthMin && strValue.Length <= _lengthMax;
            if (!valid)
            {
                Message = "{0} field must have the length between " + _lengthMin + " and " + _lengthMax + ".";
            }
            return valid;
        }
    }
}
