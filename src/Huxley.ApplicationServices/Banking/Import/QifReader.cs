/*
 * Turns the QIF text in the base reader's stream into bank statement lines. ReadTransactions scans
 * the text line by line and keeps only entries under Bank, Cash or CCard type headers, each as a
 * map from one-letter code to value. ReadLines then infers from all dates whether the month comes
 * first, builds a BankStatementLine for each entry, and passes entries whose date or amount will
 * not parse to LogError. Lines caches the result, so the stream is read once, on the first call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using VALNEVIK.Huxley.API.Services.Banking;
using QifTransaction = System.Collections.Generic.Dictionary<string, string>;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Import
{
    /// <summary>
    /// Reads a Quicken Interchange Format (QIF) statement: the entries of its Bank, Cash and CCard sections, one field a line
    /// (a one-letter code, then the value), each entry ended by "^". A QIF file holds no statement information.
    /// </summary>
    internal class QifReader : BankFormatReader
    {
        /// <summary>
        /// Type header names, upper-cased before comparison, whose entries are read; entries under
        /// any other type header are skipped.
        /// </summary>
        private static readonly string[] StatementTypes = { "BANK", "CASH", "CCARD" };

        /// <summary>
        /// Null until the first Lines call fills it.
        /// </summary>
        private List<IBankStatementLine> _lines;

        public QifReader(Stream data, IList<IStatementImportResult> results) : base(data, results)
        {
        }

        public override IEnumerable<IBankStatementLine> Lines()
        {
            // Later calls return the same list, even an empty one, without reading the stream
            // again.
            return _lines ?? (_lines = ReadLines());
        }

        private List<IBankStatementLine> ReadLines()
        {
            var transactions = ReadTransactions();
            // Keeps the parts of each readable date whose first part has fewer than four digits;
            // year-first dates are ordered by ParseDate on their own and must not sway the
            // day/month guess.
            var dates = transactions.Select(t => DateParts(Field(t, NonInvestmentAccountFields.DATE))).Where(p => p != null && p[0].Length < 4).ToList();
            // QIF dates follow the exporting program's locale: month first only where a date shows it, else day first (as the banks of AU and NZ write them).
            var monthFirst = dates.Any(p => Number(p[1]) > 12) && !dates.Any(p => Number(p[0]) > 12);

            var lines = new List<IBankStatementLine>();
            // i counts statement entries, so an entry that fails still uses up its FilePosition
            // and the positions of imported lines can have gaps.
            for (var i = 0; i < transactions.Count; i++)
            {
                var transaction = transactions[i];
                var date = Field(transaction, NonInvestmentAccountFields.DATE);
                // The amount falls back to the U field when the AMOUNT field is absent.
                var amount = Field(transaction, NonInvestmentAccountFields.AMOUNT) ?? Field(transaction, "U");
                var number = Field(transaction, NonInvestmentAccountFields.NUMBER);
                var payee = Field(transaction, NonInvestmentAccountFields.PAYEE);
                try
                {
                    var line = new BankStatementLine
                                   {
                                       FilePosition = i,
                                       Date = ParseDate(date, monthFirst),
                                       Amount = decimal.Parse(amount ?? string.Empty, NumberStyles.Number, CultureInfo.InvariantCulture),
                                       Reference = number ?? string.Empty,
                                       Payee = payee,
                                       Memo = Field(transaction, NonInvestmentAccountFields.MEMO)
                                   };
                    // Type is set after the object is built, from its IsCredit as computed from
                    // the values already assigned.
                    line.Type = line.IsCredit ? TransactionType.Credit : TransactionType.Debit;
                    lines.Add(line);
                }
                catch (FormatException exception)
                {
                    // Only FormatException is caught: a bad date or amount drops that one entry,
                    // its raw values go to LogError, and the loop goes on.
                    LogError(date, number, payee, amount, exception);
                }
            }
            return lines;
        }

        /// <summary>The entries of the statement sections, each as its fields by code (the first of a repeated code).</summary>
        private List<QifTransaction> ReadTransactions()
        {
            var transactions = new List<QifTransaction>();
            var transaction = new QifTransaction();
            // Stays false until a matching type header is read, so fields before any header are
            // ignored.
            var inStatement = false;
            var reader = new StreamReader(_data);
            string text;
            while ((text = reader.ReadLine()) != null)
            {
                text = text.Trim();
                if (text.StartsWith("!Type:", StringComparison.OrdinalIgnoreCase))
                {
                    // "!Type:Bank" gives "BANK" after Substring(6), which is in StatementTypes;
                    // "!Type:Invst" turns reading off.
                    inStatement = StatementTypes.Contains(text.Substring(6).Trim().ToUpperInvariant());
                }
                else if (text.StartsWith("!Account", StringComparison.OrdinalIgnoreCase))
                {
                    // An account header ends the current section until the next type header.
                    inStatement = false;
                }
                // Blank lines, header lines and any line outside a statement section carry no
                // field.
                if (text.Length == 0 || text.StartsWith("!", StringComparison.Ordinal) || !inStatement)
                {
                    continue;
                }
                // The code is the first character, compared with case, so "d" and "D" are
                // different keys.
                var code = text.Substring(0, 1);
                if (code == NonInvestmentAccountFields.END_OF_ENTRY)
                {
                    AddTransaction(transactions, transaction);
                    transaction = new QifTransaction();
                }
                else if (!transaction.ContainsKey(code))
                {
                    // The rest of the line is trimmed: "M  note " is stored as "M" → "note". An
                    // empty value still occupies its code and blocks later values for that code.
                    transaction[code] = text.Substring(1).Trim();
                }
            }
            // A last entry with no closing marker is kept, provided it has any field.
            AddTransaction(transactions, transaction);
            return transactions;
        }

        private static void AddTransaction(List<QifTransaction> transactions, QifTransaction transaction)
        {
            // Empty maps, as from two end markers in a row, are dropped.
            if (transaction.Count > 0)
            {
                transactions.Add(transaction);
            }
        }

        private static string Field(QifTransaction transaction, string code)
        {
            string value;
            // Null means the code was absent, unlike an empty value.
            return transaction.TryGetValue(code, out value) ? value : null;
        }

        /// <summary>The day, month and year of a QIF date ("15/03/2024", "3/15'24", " 3/ 5/24", "2024-03-15"), as written.</summary>
        private static string[] DateParts(string date)
        {
            // After spaces are removed, the text is split on '/', apostrophe, '-' and '.':
            // "3/15'24" gives 3, 15, 24 and "2024-03-15" gives 2024, 03, 15. Anything other than
            // three all-digit parts, such as "15/03", gives null.
            var parts = (date ?? string.Empty).Replace(" ", string.Empty).Split('/', '\'', '-', '.');
            return parts.Length == 3 && parts.All(p => p.Length > 0 && p.All(char.IsDigit)) ? parts : null;
        }

        private static int Number(string digits)
        {
            return int.Parse(digits, CultureInfo.InvariantCulture);
        }

        private static DateTime ParseDate(string date, bool monthFirst)
        {
            var parts = DateParts(date);
            if (parts == null)
            {
                throw new FormatException(string.Format("'{0}' is not a QIF date.", date));
            }
            // A four-digit first part means year first; the parts are reordered to day, month,
            // year whatever monthFirst says.
            if (parts[0].Length == 4)
            {
                parts = new[] { parts[2], parts[1], parts[0] };
            }
            else if (monthFirst)
            {
                // Swaps the first two parts so that the day comes first.
                parts = new[] { parts[1], parts[0], parts[2] };
            }
            // Two-digit years go through the invariant calendar's two-digit-year window, so "24"
            // becomes 2024; four-digit years are kept.
            var year = CultureInfo.InvariantCulture.Calendar.ToFourDigitYear(Number(parts[2]));
            try
            {
                return new DateTime(year, Number(parts[1]), Number(parts[0]));
            }
            catch (ArgumentOutOfRangeException exception)
            {
                // DateTime rejects impossible dates such as 31/02/2024; rethrowing as
                // FormatException lets ReadLines log the entry instead of failing.
                throw new FormatException(string.Format("'{0}' is not a QIF date.", date), exception);
            }
        }
    }
}
