/*
 * Marks a record class as delimited and holds the separator that BaseWriter copies onto every
 * field. A null or empty delimiter is rejected when the attribute is constructed.
 */
using System;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DelimitedRecordAttribute : Attribute
    {
        internal string Separator;

        public DelimitedRecordAttribute(string delimiter)
        {
            if (!string.IsNullOrEmpty(delimiter))
                Separator = delimiter;
            else
                throw new ArgumentNullException("delimiter", "Delimiter character(s) must be specified.");
        }
    }
}
