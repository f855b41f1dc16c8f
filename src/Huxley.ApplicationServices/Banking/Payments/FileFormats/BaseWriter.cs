/*
 * Turns a record type's field attributes into a list of FileField rules that derived writers use
 * to serialise records. The constructor reflects over T once. It reads an optional record-wide
 * separator from DelimitedRecord, then builds one FileField for each field marked with a
 * FieldAttribute, copying each attribute's settings onto it. Fields are kept in the order
 * reflection returns them, which sets the column order in the output. The first and last entries
 * are flagged so delimited output can skip a trailing delimiter. FixedLengthRecord is not read
 * here; whether output is fixed-width or delimited depends on which derived writer is used and on
 * each field's Width.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats
{
    /// <summary>
    /// Abstract class that represents a any formatter.
    /// Contains general functionality for all file formatters.
    /// Each type parameter must marked as [DelimitedRecord] or [FixedLengthRecord]
    /// </summary>
    /// <typeparam name="T">A type of the entity that formatter will serialize. Must be marked with one of two classes ([FixedLengthRecord] or [DelimitedRecord])</typeparam>
    internal abstract class BaseWriter<T> where T : IFileRecord
    {
        /// <summary>
        /// Filled once by the constructor and then only read by the derived WriteLine and Write
        /// methods.
        /// </summary>
        protected List<FileField<T>> Fields;

        public abstract void WriteLine(StreamWriter writer, T record);
        public abstract void Write(StreamWriter writer, T record);

        /// <summary>
        /// Metadata is built before any derived constructor body runs, so Fields is ready as soon
        /// as a writer exists.
        /// </summary>
        protected BaseWriter()
        {
            InitFieldsMetadata();
        }


        /// <summary>
        /// Reads runtime info for the T type, examine each field with FieldAttribute and creates a rules 
        /// that can be used to describe a source field during the serialization.
        /// </summary>
        private void InitFieldsMetadata()
        {
            Fields = new List<FileField<T>>();

            Type t = typeof(T);
            // DelimitedRecord does not allow multiple uses, so this loop runs at most once. A type
            // without it leaves sep null, and each field keeps its own default delimiter.
            var attr2 = t.GetCustomAttributes(true);
            string sep = null;
            foreach (DelimitedRecordAttribute rec in attr2.OfType<DelimitedRecordAttribute>())
                sep = rec.Separator;

            // Private instance fields are included so that constant fields such as RecordType are
            // written. DeclaredOnly skips fields inherited from a base record class.
            foreach (var fi in t.GetFields(
                BindingFlags.Public |
                BindingFlags.NonPublic |
                BindingFlags.Instance |
                BindingFlags.DeclaredOnly))
            {
                // FieldIgnored is itself a FieldAttribute, so it passes the first test and is
                // excluded by the second.
                if (fi.IsDefined(typeof(FieldAttribute), true) &&
                    !fi.IsDefined(typeof(FieldIgnoredAttribute), true))
                {
                    var fld = new FileField<T>(fi);
                    // The record separator is assigned first, so a FieldDelimiter on the field,
                    // handled in the loop below, overrides it for that field.
                    if (!string.IsNullOrEmpty(sep))
                    {
                        fld.Delimiter = sep;
                    }
                    var attrs = fi.GetCustomAttributes(typeof(FieldAttribute), true);
                    // Each attribute sets only its own properties. Settings with no attribute keep
                    // the FileField defaults, including Width 0, which makes FileField use its
                    // delimited path.
                    foreach (var attr in attrs)
                    {
                        if (attr is FieldAlignAttribute)
                        {
                            fld.AlignMode = ((FieldAlignAttribute)attr).Align;
                            fld.AlignChar = ((FieldAlignAttribute)attr).AlignChar;
                        }
                        if (attr is FieldDelimiterAttribute)
                        {
                            fld.Delimiter = ((FieldDelimiterAttribute)attr).Separator;
                        }
                        if (attr is FieldFixedLengthAttribute)
                        {
                            fld.Width = ((FieldFixedLengthAttribute)attr).Length;
                        }
                        if (attr is FieldFormatAttribute)
                        {
                            fld.FormatString = ((FieldFormatAttribute)attr).Format;
                        }
                        if (attr is FieldQuotedAttribute)
                        {
                            fld.QuoteMode = ((FieldQuotedAttribute)attr).QuoteMode;
                            fld.QuoteChar = ((FieldQuotedAttribute)attr).QuoteChar;
                            fld.QuoteMultiLine = ((FieldQuotedAttribute)attr).QuoteMultiline;
                        }
                        if (attr is FieldMaxLengthAttribute)
                        {
                            fld.MaxLength = ((FieldMaxLengthAttribute)attr).Length;
                        }
                        if (attr is FieldCaseAttribute)
                        {
                            fld.CaseMode = ((FieldCaseAttribute)attr).Case;
                        }
                        if (attr is FieldRegexFilterAttribute)
                        {
                            fld.RegexFilter = ((FieldRegexFilterAttribute)attr).Filter;
                        }
                    }
                    Fields.Add(fld);
                }
            }
            // A type with no marked fields leaves the list empty, and indexing it throws
            // ArgumentOutOfRangeException, so such a writer can't be constructed. With a single
            // field, that field is both first and last.
            Fields[0].IsFirst = true;
            Fields[Fields.Count - 1].IsLast = true;
        }
    }
}
