// Stand-in for the product's utilities (VALNEVIK.Huxley.Utilities.Sequences): an event number read as its prefix and its running number.
using System.Linq;

namespace VALNEVIK.Huxley.Utilities.Sequences
{
    public class EventIdentifier
    {
        private EventIdentifier(string eventPrefix, int sequenceNumber, string formatSpecifier)
        {
            EventPrefix = eventPrefix;
            SequenceNumber = sequenceNumber;
            FormatSpecifier = formatSpecifier;
        }

        public string EventPrefix { get; private set; }
        public int SequenceNumber { get; private set; }
        public string FormatSpecifier { get; private set; }

        /// <summary>"INV00012" reads as prefix "INV", number 12, written with five digits ("D5"); a number without digits has number 0.</summary>
        public static EventIdentifier From(string displayId)
        {
            var text = displayId ?? string.Empty;
            var digits = new string(text.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
            var prefix = text.Substring(0, text.Length - digits.Length);
            return new EventIdentifier(prefix, digits.Length == 0 ? 0 : int.Parse(digits), "D" + digits.Length);
        }
    }
}
