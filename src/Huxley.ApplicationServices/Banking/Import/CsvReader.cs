/*
 * Turns the text of a comma separated bank statement into statement lines, parsed once and kept
 * for later calls to Lines. ReadRows splits the text into trimmed cells. ReadLines then finds one
 * column layout and uses it for every later row: the layout comes from the first row
 * ColumnsByHeader accepts as a header or, failing that, from the first row ColumnsByContent can
 * read. Each row's cells go through Cell, ParseDate and ParseAmount or CreditLessDebit into a
 * BankStatementLine. A row that fails with a FormatException is logged and left out, and the
 * import goes on. The company file's region only decides which fields the reference cells fill.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Banking;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Import
{
    /// <summary>
    /// Reads a bank's comma separated statement, as the banks of Australia and New Zealand export them: dates day first, an amount
    /// (or debit and credit columns), and the payee and references. Where a header row names the columns they are read by name
    /// (rows before it, such as an account summary, are passed over); without one, the first date and the first amount after it
    /// are the transaction's, and the next text its payee. A New Zealand statement's Reference is the payment's reference (with
    /// its Particulars and Code); an Australian one's is the cheque or transaction number.
    /// </summary>
    internal class CsvReader : BankFormatReader
    {
        /// <summary>
        /// Tried in order by TryParseExact with the invariant culture, so month names must be
        /// English abbreviations, and in each format that ends with the year the day comes before
        /// the month.
        /// </summary>
        private static readonly string[] DateFormats =
            {
                "d/M/yyyy", "d/M/yy", "d-M-yyyy", "d-M-yy", "d.M.yyyy", "d.M.yy", "yyyy-M-d", "yyyy/M/d", "yyyyMMdd",
                "d MMM yyyy", "d-MMM-yyyy", "d MMM yy", "d-MMM-yy", "d/M/yyyy H:mm", "d/M/yyyy H:mm:ss", "d/M/yyyy h:mm:ss tt"
            };

        /// <summary>
        /// Aliases are matched whole against the lower-cased, trimmed header cell; within one list
        /// the earliest alias present wins, not the leftmost column.
        /// </summary>
        private static readonly string[] DateHeaders = { "date", "transaction date", "posted date", "posting date", "processed date", "effective date" };
        private static readonly string[] AmountHeaders = { "amount", "transaction amount" };
        private static readonly string[] DebitHeaders = { "debit", "debit amount", "debits", "withdrawal", "withdrawals" };
        private static readonly string[] CreditHeaders = { "credit", "credit amount", "credits", "deposit", "deposits" };
        /// <summary>
        /// "other party" is also mapped as its own column below, so when Other Party is the only
        /// payee-like header, one column fills both Payee and OtherParty.
        /// </summary>
        private static readonly string[] PayeeHeaders = { "payee", "description", "narrative", "details", "transaction details", "name", "other party" };
        private static readonly string[] MemoHeaders = { "memo", "notes" };
        private static readonly string[] ChequeHeaders = { "cheque number", "cheque", "serial", "check number" };

        /// <summary>
        /// With no company file the statement is read as Australian.
        /// </summary>
        private readonly bool _isNewZealand;
        private List<IBankStatementLine> _lines;

        public CsvReader(Stream data, IList<IStatementImportResult> results, ICompanyFile companyFile) : base(data, results)
        {
            _isNewZealand = companyFile != null && companyFile.ProductProfile.ComplianceRegion == ComplianceRegion.NewZealand;
        }

        public override IEnumerable<IBankStatementLine> Lines()
        {
            // Parsing only once matters, because ReadLines reads the stream to its end and a
            // second parse would find no rows.
            return _lines ?? (_lines = ReadLines());
        }

        private List<IBankStatementLine> ReadLines()
        {
            var lines = new List<IBankStatementLine>();
            // Rows whose cells are all empty, including the one ReadRows adds after a final line
            // break, are dropped before any row index is taken.
            var rows = ReadRows(new StreamReader(_data).ReadToEnd()).Where(r => r.Any(c => c.Length > 0)).ToList();
            // With no header the index is -1, so Skip(header + 1) keeps every row; with one, the
            // header and everything above it are skipped.
            var header = rows.FindIndex(r => ColumnsByHeader(r) != null);
            Dictionary<string, int> columns = header < 0 ? null : ColumnsByHeader(rows[header]);
            foreach (var row in rows.Skip(header + 1))
            {
                if (columns == null)
                {
                    // Without a header, the first row that has a date followed by an amount fixes
                    // the columns for itself and every later row; rows before it are passed over.
                    columns = ColumnsByContent(row);
                    if (columns == null)
                    {
                        continue;
                    }
                }
                var date = Cell(row, columns, "date");
                // This fallback chain only decides what the error log shows; the amount itself is
                // parsed below, from the amount column or from credit and debit.
                var amount = Cell(row, columns, "amount") ?? Cell(row, columns, "credit") ?? Cell(row, columns, "debit");
                var cheque = Cell(row, columns, "cheque");
                var payee = Cell(row, columns, "payee");
                try
                {
                    // FilePosition counts only accepted lines, so if the second of three rows
                    // fails, the third gets position 1. In New Zealand only a cheque column fills
                    // Reference and the reference column goes to SecondaryReference; elsewhere
                    // Reference falls back to the reference column. A missing Reference becomes an
                    // empty string.
                    var line = new BankStatementLine
                                   {
                                       FilePosition = lines.Count,
                                       Date = ParseDate(date),
                                       Amount = columns.ContainsKey("amount") ? ParseAmount(amount) : CreditLessDebit(row, columns),
                                       Reference = (_isNewZealand ? cheque : cheque ?? Cell(row, columns, "reference")) ?? string.Empty,
                                       Payee = payee,
                                       Memo = Cell(row, columns, "memo"),
                                       Particulars = Cell(row, columns, "particulars"),
                                       Code = Cell(row, columns, "code"),
                                       OtherParty = Cell(row, columns, "other party"),
                                       SecondaryReference = _isNewZealand ? Cell(row, columns, "reference") : null
                                   };
                    // Type is taken from the line's IsCredit once Amount has been set.
                    line.Type = line.IsCredit ? TransactionType.Credit : TransactionType.Debit;
                    lines.Add(line);
                }
                catch (FormatException exception)
                {
                    // The raw cell texts, any of which may be null, are logged, and this row is
                    // left out without stopping the rows after it.
                    LogError(date, cheque, payee, amount, exception);
                }
            }
            return lines;
        }

        /// <summary>The columns a header row names (a date and an amount or credit and debit), null where the row is no such header.</summary>
        private static Dictionary<string, int> ColumnsByHeader(List<string> row)
        {
            // ReadRows has already trimmed the cells, so only their case needs evening out.
            var names = row.Select(c => c.ToLowerInvariant()).ToList();
            var columns = new Dictionary<string, int>();
            AddColumn(columns, "date", names, DateHeaders);
            AddColumn(columns, "amount", names, AmountHeaders);
            AddColumn(columns, "debit", names, DebitHeaders);
            AddColumn(columns, "credit", names, CreditHeaders);
            AddColumn(columns, "payee", names, PayeeHeaders);
            AddColumn(columns, "memo", names, MemoHeaders);
            AddColumn(columns, "cheque", names, ChequeHeaders);
            AddColumn(columns, "reference", names, new[] { "reference" });
            AddColumn(columns, "particulars", names, new[] { "particulars" });
            AddColumn(columns, "code", names, new[] { "code" });
            AddColumn(columns, "other party", names, new[] { "other party" });
            // Without an amount column, both debit and credit must be named; a row naming only one
            // of them is not taken as a header.
            var hasAmount = columns.ContainsKey("amount") || (columns.ContainsKey("debit") && columns.ContainsKey("credit"));
            return columns.ContainsKey("date") && hasAmount ? columns : null;
        }

        private static void AddColumn(Dictionary<string, int> columns, string column, List<string> names, string[] headers)
        {
            // The default of -1 leaves the column unmapped when no alias is present, rather than
            // mapping it to index 0.
            var index = headers.Select(h => names.IndexOf(h)).FirstOrDefault(i => i >= 0, -1);
            if (index >= 0)
            {
                columns[column] = index;
            }
        }

        /// <summary>The columns of a row without a header: its first date, the first amount after it and the next text; null where it has none.</summary>
        private static Dictionary<string, int> ColumnsByContent(List<string> row)
        {
            // For a row of a date, "ATM", "-40.00" and "CAFE", the date is cell 0, the amount cell
            // 2 and the payee cell 3; "ATM" is passed over because the amount search starts after
            // the date.
            var date = row.FindIndex(c => IsDate(c));
            var amount = date < 0 ? -1 : row.FindIndex(date + 1, c => IsAmount(c));
            if (amount < 0)
            {
                return null;
            }
            var columns = new Dictionary<string, int> { { "date", date }, { "amount", amount } };
            // Cells that parse as numbers are passed over, so a numeric reference is not taken as
            // the payee.
            var payee = row.FindIndex(amount + 1, c => c.Length > 0 && !IsDate(c) && !IsAmount(c));
            if (payee >= 0)
            {
                columns["payee"] = payee;
            }
            return columns;
        }

        private static string Cell(List<string> row, Dictionary<string, int> columns, string column)
        {
            int index;
            // Null for an unmapped column, a row shorter than the mapping or an empty cell, which
            // lets the ?? chains in ReadLines fall through to the next column.
            return columns.TryGetValue(column, out index) && index < row.Count && row[index].Length > 0 ? row[index] : null;
        }

        private static decimal CreditLessDebit(List<string> row, Dictionary<string, int> columns)
        {
            var credit = Cell(row, columns, "credit");
            var debit = Cell(row, columns, "debit");
            if (credit == null && debit == null)
            {
                throw new FormatException("The row has neither a debit nor a credit amount.");
            }
            // The debit's sign is ignored: a credit of 100.00 and a debit of 30.00 or -30.00 both
            // give 70.00, and a debit of 12.50 alone gives -12.50.
            return (credit == null ? 0 : ParseAmount(credit)) - (debit == null ? 0 : Math.Abs(ParseAmount(debit)));
        }

        private static bool IsDate(string text)
        {
            DateTime date;
            return TryParseDate(text, out date);
        }

        private static bool IsAmount(string text)
        {
            decimal amount;
            return TryParseAmount(text, out amount);
        }

        private static bool TryParseDate(string text, out DateTime date)
        {
            var culture = CultureInfo.InvariantCulture;
            // The second try parses only the text before the first space, so a date followed by a
            // time in an unlisted format still reads as that date.
            return DateTime.TryParseExact(text, DateFormats, culture, DateTimeStyles.AllowWhiteSpaces, out date) ||
                   DateTime.TryParseExact(text.Split(' ')[0], DateFormats, culture, DateTimeStyles.None, out date);
        }

        private static DateTime ParseDate(string text)
        {
            DateTime date;
            if (!TryParseDate(text ?? string.Empty, out date))
            {
                throw new FormatException(string.Format("'{0}' is not a date.", text));
            }
            return date;
        }

        /// <summary>A bank's amount: "-1,234.56", "+12", "$12.50", "(12.50)" or "12.50 DR" for a debit, "12.50 CR" for a credit.</summary>
        private static bool TryParseAmount(string text, out decimal amount)
        {
            // "12.50 DR" becomes "12.50DR", is marked negative, loses its suffix and gives -12.50.
            // "(12.50)" gives -12.50 once its parentheses are trimmed. "-$1,234.56" gives
            // -1234.56, since NumberStyles.Number allows a sign and thousands separators.
            var value = text.Replace("$", string.Empty).Replace(" ", string.Empty).ToUpperInvariant();
            var negative = value.EndsWith("DR", StringComparison.Ordinal) || (value.StartsWith("(", StringComparison.Ordinal) && value.EndsWith(")", StringComparison.Ordinal));
            if (value.EndsWith("DR", StringComparison.Ordinal) || value.EndsWith("CR", StringComparison.Ordinal))
            {
                value = value.Substring(0, value.Length - 2);
            }
            var parsed = decimal.TryParse(value.Trim('(', ')'), NumberStyles.Number, CultureInfo.InvariantCulture, out amount);
            amount = negative ? -amount : amount;
            // A cell holding only "DR" or "CR" is left empty once the suffix is removed, and so is
            // not an amount.
            return parsed && value.Length > 0;
        }

        private static decimal ParseAmount(string text)
        {
            decimal amount;
            // A missing cell is parsed as empty text, so it fails here with the FormatException
            // that ReadLines catches.
            if (!TryParseAmount(text ?? string.Empty, out amount))
            {
                throw new FormatException(string.Format("'{0}' is not an amount.", text));
            }
            return amount;
        }

        /// <summary>The rows of comma separated text: fields may be quoted, with "" for a quote within.</summary>
        private static List<List<string>> ReadRows(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var cell = new StringBuilder();
            var quoted = false;
            // While quoted, commas and line breaks belong to the cell and "" stands for one quote.
            // Outside quotes, a quote starts quoting even in the middle of a cell, a comma ends
            // the cell, and a line feed ends the cell and the row.
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (quoted)
                {
                    if (c != '"')
                    {
                        cell.Append(c);
                    }
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        cell.Append(c);
                        i++;
                    }
                    else
                    {
                        quoted = false;
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == ',' || c == '\n')
                {
                    // Each cell is trimmed, so spaces around commas do not reach the header or
                    // date matching.
                    row.Add(cell.ToString().Trim());
                    cell.Clear();
                    if (c == '\n')
                    {
                        rows.Add(row);
                        row = new List<string>();
                    }
                }
                else if (c != '\r')
                {
                    // Carriage returns outside quotes are dropped so that CRLF line ends give the
                    // same rows as LF ones; inside quotes they stay in the cell.
                    cell.Append(c);
                }
            }
            // The last row is added even when the text ends with a line break; that row holds one
            // empty cell, which ReadLines filters out.
            row.Add(cell.ToString().Trim());
            rows.Add(row);
            return rows;
        }
    }
}
