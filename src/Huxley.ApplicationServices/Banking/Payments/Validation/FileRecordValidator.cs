/*
 * Checks a record by reflecting over its declared instance fields. It runs every validation
 * attribute on the fields that would be serialised and collects each failure as a fatal
 * ValidationResult. An empty list means every check passed. Private fields are included, and so
 * are any validators on constant fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.Validation
{
    /// <summary>
    /// Class that represents "file record" validator.
    /// Validator uses property attributes to determine how to validate value.
    /// </summary>
    /// <typeparam name="R">Record type</typeparam>
    internal class FileRecordValidator<R> where R : IFileRecord
    {
        public List<IValidationResult> Validate(R record)
        {
            // Reflection runs on every call, with no metadata cached, unlike the writers.
            Type t = typeof(R);
            var ret = new List<IValidationResult>();
            foreach (var fi in t.GetFields(
                BindingFlags.Public |
                BindingFlags.NonPublic |
                BindingFlags.Instance |
                BindingFlags.DeclaredOnly))
            {
                // The field selection matches BaseWriter, so only fields that are written are
                // validated.
                if (fi.IsDefined(typeof(FieldAttribute), true) &&
                    !fi.IsDefined(typeof(FieldIgnoredAttribute), true))
                {
                    var val = fi.GetValue(record);
                    // Only attributes that derive from FieldAttribute are returned before the
                    // IValidateFieldAttribute filter. A validator that is not a FieldAttribute is
                    // never run here. One field can give several results, one for each failing
                    // attribute.
                    foreach (var attr in fi.GetCustomAttributes(typeof(FieldAttribute), true).OfType<IValidateFieldAttribute>())
                    {
                        if (!attr.Validate(val))
                        {
                            // A validator without its own code is reported as ArgumentNull. The
                            // attribute's Parameters, such as the bounds of a length range, are
                            // passed through for message formatting.
                            var validationResult = new ValidationResult()
                            {
                                Code = attr.ValidationCode ?? ValidationCodes.ArgumentNull,
                                Parameters = attr.Parameters,
                                PropertyName = fi.Name,
                                Severity = Severity.FatalError
                            };
                            ret.Add(validationResult);
                        }
                    }

                }
            }
            return ret;
        }
    }
}
