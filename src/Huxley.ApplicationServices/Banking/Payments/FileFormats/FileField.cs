/*
 * Holds the serialisation rules for one record field and turns that field's value on a record into
 * text. FieldToString gets the value by reflection and optionally formats it through the type's
 * ToString(string). It then deletes regex matches and takes one of two paths. With Width 0 it
 * produces a delimited cell, applying case, an optional maximum length, a newline check and
 * quoting. Otherwise it truncates or pads to an exact width and then applies case.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats
{
    /// <summary>
    /// Class that represents a file field.
    /// It knows how serialize the field according to attributes specified in the field 
    /// </summary>
    /// <typeparam name="TRecord">File record type. Must implement <see cref="IFileRecord"/> interface.</typeparam>
    internal class FileField<TRecord> where TRecord : IFileRecord
    {
        /// <summary>
        /// Left and Right are handled explicitly. Any other value, including this field's default,
        /// centres the text.
        /// </summary>
        public AlignMode AlignMode;
        public char AlignChar = ' ';
        public string Delimiter = ",";
        public string RegexFilter { get; set; }
        public QuoteMode QuoteMode = Banking.Payments.FileFormats.QuoteMode.OptionalForBoth;
        public char QuoteChar = '"';
        public MultilineMode QuoteMultiLine = Banking.Payments.FileFormats.MultilineMode.NotAllow;
        public CaseMode CaseMode = CaseMode.MixedCase;
        /// <summary>
        /// Zero selects the delimited path in FieldToString. Any positive width produces exactly
        /// that many characters.
        /// </summary>
        public int Width = 0;
        public int MaxLength = 0;
        public string FormatString = null;
        public bool IsFirst = false;
        public bool IsLast = false;

        private readonly FieldInfo _fi;
        private readonly MethodInfo _toStringWithFormat;

        public bool ValidateNotEmpty = false;
        public bool ValidateNotZero = false;

        public FileField(FieldInfo fi)
        {
            _fi = fi;
            // The lookup is done once per field. Types without a ToString(string) overload get
            // null here, and FormatString is then ignored for them.
            _toStringWithFormat = _fi.FieldType.GetMethod("ToString", new System.Type[] { typeof(string) });
        }

        public string FieldToString(TRecord record)
        {
            var val = _fi.GetValue(record);
            // A null value becomes an empty string, which the fixed-width path pads to a
            // full-width blank.
            string ret = val == null ? string.Empty : val.ToString();

            if (!string.IsNullOrEmpty(FormatString) && _toStringWithFormat != null)
            {
                ret = (string)_toStringWithFormat.Invoke(val, new object[] { FormatString });
            }

            // Filtering runs before truncation and padding, so deleted characters don't use up the
            // width.
            ret = ApplyRegexFilter(RegexFilter, ret);

            if (Width == 0)
            {
                // Case is applied before quoting on this path, so QuoteChar and Delimiter are
                // checked against the final text.
                ret = CaseMode == CaseMode.Lower ? ret.ToLower() : CaseMode == CaseMode.Upper ? ret.ToUpper() : ret;
                if (MaxLength > 0 && ret.Length > MaxLength)
                {
                    ret = ret.Substring(0, MaxLength);
                }
                if (ret.Contains("\n") &&
                    QuoteMultiLine == MultilineMode.NotAllow)
                {
                    throw new ArgumentOutOfRangeException(
                        string.Format("Can't write value {1} into field {0}, it contains newline and it is not allowed by options.",
                        _fi.Name, ret));
                }
                // Quoting happens when the text contains the quote character or the delimiter, or
                // when the mode is AlwaysQuoted. Other quote modes quote only when needed.
                if ((ret.Contains(QuoteChar) ||
                     QuoteMode == QuoteMode.AlwaysQuoted ||
                    ret.Contains(Delimiter)))
                {
                    // Embedded quote characters are doubled inside the surrounding quotes, so a"b
                    // becomes "a""b".
                    ret = QuoteChar + ret.Replace(QuoteChar.ToString(), QuoteChar + "" + QuoteChar) + QuoteChar;
                }
                return ret;
            }
            else if (ret.Length > Width)
            {
                // Only the left part is kept, so "ABCDEFGHIJ" with width 7 becomes "ABCDEFG".
                ret = ret.Substring(0, Width);
            }

            switch (AlignMode)
            {
                case AlignMode.Left:
                    ret = ret.PadRight(Width, AlignChar);
                    break;
                case AlignMode.Right:
                    ret = ret.PadLeft(Width, AlignChar);
                    break;
                default:
                    // Any odd leftover padding goes on the right. For "AB" with width 7, pad is 2,
                    // PadLeft(5) gives "   AB", and PadRight(7) gives "   AB  ".
                    int pad = (Width - ret.Length) / 2;
                    ret = ret.PadLeft(Width - pad, AlignChar).PadRight(Width, AlignChar);
                    break;
            }
            // Case is applied after padding on this path, so a letter used as the pad character
            // would be converted too.
            switch (CaseMode)
            {
                case CaseMode.Lower:
                    ret = ret.ToLower();
                    break;
                case CaseMode.Upper:
                    ret = ret.ToUpper();
                    break;
            }

            return ret;
        }


        /// <summary>
        /// A blank pattern or an empty value returns the input unchanged. A new Regex is built on
        /// every call.
        /// </summary>
        internal static string ApplyRegexFilter(string regexFilter, string stringValue)
        {
            if (string.IsNullOrWhiteSpace(regexFilter))
            {
                return stringValue;
            }

            if (string.IsNullOrEmpty(stringValue))
            {
                return stringValue;
            }

            return new Regex(regexFilter).Replace(stringValue, "");
        }
    }
}
