/*
 * Field-level validation attributes that each test one value, return pass or fail, and on failure
 * put a composite format string with a {0} placeholder into Message. Constructors copy their
 * limits into Parameters and may set a ValidationCode. Validate reads only those limits and the
 * value passed in, so one attribute instance can check many values. Message is written only on
 * failure, so after a later success it still holds the text of the last failure.
 */
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats;
using System;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.Validation
{
    /// <summary>
    /// Base for the validators below. Validate decides pass or fail, and Message describes the last
    /// failure. ValidationCode stays null unless a constructor sets it, and Parameters carries the
    /// limits the subclass was built with.
    /// </summary>
    abstract class ValidateFieldAttribute : FieldAttribute, IValidateFieldAttribute
    {
        public abstract bool Validate(object value);

        public string Message { get; set; }

        public ValidationCodes? ValidationCode { get; set; }

        public Object[] Parameters { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class ValidateNotEmptyAttribute : ValidateFieldAttribute
    {
        public ValidateNotEmptyAttribute()
        {
        }

        public ValidateNotEmptyAttribute(ValidationCodes vc)
        {
            ValidationCode = vc;
        }

        public override bool Validate(object value)
        {
            // Check if value is null.
            if (value == null)
            {
                Message = "{0} field cannot be null.";
                return false;
            }

            // Check if value is empty
            bool result = !string.IsNullOrEmpty(value.ToString());

            // Non-null values are tested through their string form, so a single space or the
            // number 0 passes, while an empty string fails.
            if (!result)
            {
                Message = "{0} field is empty.";
            }

            return result;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class ValidateRangeAttribute : ValidateFieldAttribute
    {
        private readonly double _min;
        private readonly double _max;

        public ValidateRangeAttribute(double min, double max)
        {
            _min = min;
            _max = max;
            Parameters = new Object[] { _min, _max };
        }

        public ValidateRangeAttribute(double min, double max, ValidationCodes vc)
            : this(min, max)
        {
            ValidationCode = vc;
        }

        public override bool Validate(object value)
        {
            bool result;

            // Check if value is null.
            if (value == null)
            {
                Message = "{0} field cannot be null.";
                return false;
            }
            try
            {
                // Bounds are inclusive. With min 1 and max 10, the value "12" converts to 12 and
                // fails with a message naming 1 and 10, while 10 passes. A string that does not
                // parse, or a type Convert cannot turn into a double, ends in the catch instead.
                var doubleValue = Convert.ToDouble(value);
                result = doubleValue >= _min && doubleValue <= _max;

                if (!result)
                {
                    Message = "{0} field value must be a number between " + _min + " and " + _max + ".";
                }
            }
            catch (Exception)
            {
                result = false;

                Message = "{0} field value is not a valid number.";
            }
            return result;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class ValidateFixedLengthAttribute : ValidateFieldAttribute
    {
        private readonly Int32 _length;

        public ValidateFixedLengthAttribute(Int32 length)
        {
            _length = length;
            Parameters = new Object[] { _length };
        }

        public ValidateFixedLengthAttribute(Int32 length, ValidationCodes vc)
            : this(length)
        {
            ValidationCode = vc;
        }

        public override bool Validate(object value)
        {
            bool result;

            // Check if value is null.
            if (value == null)
            {
                Message = "{0} field cannot be null.";
                return false;
            }

            var stringValue = value.ToString();
            // Length is counted on ToString(), so with a length of 3 both "abc" and the integer
            // 123 pass, and 1234 fails.
            result = stringValue.Length == _length;

            if (!result)
            {
                Message = "{0} field must be of length " + _length + ".";
            }

            return result;
        }
    }
}
