/*
 * Defines the field-level attributes that decide which fields a writer serialises and how each is
 * formatted. Every one derives from FieldAttribute. BaseWriter and FileRecordValidator both select
 * fields by the presence of any FieldAttribute subtype. BaseWriter copies each attribute's
 * internal values onto a FileField, whose FieldToString applies them.
 */
using System;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats
{
    /// <summary>
    /// Main attrubte type that indicate that the field must be serialised
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public abstract class FieldAttribute : Attribute
    {
        protected FieldAttribute() : base()
        { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FieldAlignAttribute : FieldAttribute
    {
        internal AlignMode Align;
        internal char AlignChar;

        /// <summary>
        /// Uses a space as the pad character. The two-argument form is needed for zero padding.
        /// </summary>
        public FieldAlignAttribute(AlignMode align)
            : this(align, ' ')
        {
        }

        public FieldAlignAttribute(AlignMode align, char alignChar)
            : base()
        {
            Align = align;
            AlignChar = alignChar;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FieldDelimiterAttribute : FieldAttribute
    {
        internal string Separator;

        /// <summary>
        /// An empty string is rejected as well as null, both with ArgumentNullException.
        /// </summary>
        public FieldDelimiterAttribute(string separator)
        {
            if (string.IsNullOrEmpty(separator))
                throw new ArgumentNullException("separator", "The separator parameter of the FieldDelimited attribute can't be null or empty");
            Separator = separator;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FieldFixedLengthAttribute : FieldAttribute
    {
        internal int Length;

        /// <summary>
        /// Zero is rejected because FileField treats Width 0 as "no fixed width" and switches to
        /// the delimited path.
        /// </summary>
        public FieldFixedLengthAttribute(int length)
        {
            if (length <= 0)
                throw new ArgumentOutOfRangeException("length", "The length parameter must be > 0");
            Length = length;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FieldMaxLengthAttribute : FieldAttribute
    {
        internal int Length;

        /// <summary>
        /// FileField applies this limit only on its delimited path, when no fixed length is set. A
        /// fixed width truncates on its own.
        /// </summary>
        public FieldMaxLengthAttribute(int length)
        {
            if (length <= 0)
                throw new ArgumentOutOfRangeException("length", "The length parameter must be > 0");
            Length = length;
        }
    }

    /// <summary>
    /// Attribute class indicating that the field should be ignored. May be usefull if the
    /// class in inherited from a base class with a field that the specific derived class
    /// don't need in the serialization.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FieldIgnoredAttribute : FieldAttribute
    {
        /// <summary>
        /// Excluding a field this way affects both writing in BaseWriter and validation in
        /// FileRecordValidator.
        /// </summary>
        public FieldIgnoredAttribute() : base()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FieldQuotedAttribute : FieldAttribute
    {
        internal char QuoteChar;
        internal QuoteMode QuoteMode;
        internal MultilineMode QuoteMultiline;

        /// <summary>
        /// With no arguments, this uses '"', OptionalForRead and AllowForBoth. These differ from
        /// FileField's own defaults of OptionalForBoth and NotAllow, so adding the bare attribute
        /// allows newlines in the field.
        /// </summary>
        public FieldQuotedAttribute()
            : this('"', QuoteMode.OptionalForRead, MultilineMode.AllowForBoth)
        {
        }

        public FieldQuotedAttribute(char quoteChar)
            : this(quoteChar, QuoteMode.OptionalForRead, MultilineMode.AllowForBoth)
        {
        }

        public FieldQuotedAttribute(QuoteMode mode)
            : this('"', mode, MultilineMode.AllowForBoth)
        {
        }

        public FieldQuotedAttribute(QuoteMode mode, MultilineMode multiline)
            : this('"', mode, multiline)
        {
        }

        public FieldQuotedAttribute(char quoteChar, QuoteMode mode)
            : this(quoteChar, mode, MultilineMode.AllowForBoth)
        {
        }

        public FieldQuotedAttribute(char quoteChar, QuoteMode mode, MultilineMode multiline)
            : base()
        {
            QuoteChar = quoteChar;
            QuoteMode = mode;
            QuoteMultiline = multiline;
        }

        public FieldQuotedAttribute(MultilineMode multiline)
            : this('"', QuoteMode.OptionalForRead, multiline)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FieldFormatAttribute : FieldAttribute
    {
        internal string Format;

        /// <summary>
        /// The format is passed to the field type's ToString(string) overload. Types without that
        /// overload, such as string, ignore it. A null or empty format disables formatting.
        /// </summary>
        public FieldFormatAttribute(string format)
        {
            Format = format;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FieldRegexFilterAttribute : FieldAttribute
    {
        internal string Filter { get; private set; }

        /// <summary>
        /// Every match of the pattern is deleted from the value, on both the fixed-width and
        /// delimited paths.
        /// </summary>
        public FieldRegexFilterAttribute(string format)
        {
            Filter = format;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FieldCaseAttribute : FieldAttribute
    {
        internal CaseMode Case;

        /// <summary>
        /// Lower and Upper change the text. Any other value leaves it as it is.
        /// </summary>
        public FieldCaseAttribute(CaseMode myCase)
        {
            Case = myCase;
        }
    }
}
