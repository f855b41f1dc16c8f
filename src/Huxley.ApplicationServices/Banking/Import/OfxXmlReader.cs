/*
 * Loads the statement once, through Load on first use of Root, which the SGML reader overrides,
 * and reads and caches its lines once. Each STMTTRN becomes a BankStatementLine. One whose date or
 * amount cannot be parsed goes to LogError and is left out, and the rest are kept. Values are
 * found by element name at any depth, first match in document order, so the same code reads bank
 * and card statements.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using VALNEVIK.Huxley.API.Services.Banking;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Import
{
    /// <summary>
    /// Reads an Open Financial Exchange (OFX 2, XML) statement: the STMTTRN transactions of its bank or credit card statement,
    /// the account it is from (BANKACCTFROM/CCACCTFROM), its period (DTSTART, DTEND) and its balances (LEDGERBAL, AVAILBAL).
    /// The SGML and OFC readers read their files into the same tree.
    /// </summary>
    internal class OfxXmlReader : BankFormatReader
    {
        // The OFX transaction types, in the order of TransactionType.
        private static readonly string[] TransactionTypes =
            { "CREDIT", "DEBIT", "INT", "DIV", "FEE", "SRVCHG", "DEP", "ATM", "POS", "XFER", "CHECK", "PAYMENT", "CASH", "DIRECTDEP", "DIRECTDEBIT", "REPEATPMT", "OTHER" };

        /// <summary>
        /// Both caches are filled on first use; the stream is read only once, so Load must not run
        /// again.
        /// </summary>
        private XElement _root;
        private List<IBankStatementLine> _lines;

        public OfxXmlReader(Stream data, IList<IStatementImportResult> results) : base(data, results)
        {
        }

        /// <summary>The statement's elements.</summary>
        protected XElement Root
        {
            get { return _root ?? (_root = Load()); }
        }

        /// <summary>Reads the file into its tree of elements.</summary>
        protected virtual XElement Load()
        {
            return XDocument.Load(_data).Root;
        }

        public override IEnumerable<IBankStatementLine> Lines()
        {
            return _lines ?? (_lines = ReadLines());
        }

        public override IBankStatementInformation BankStatementInformation()
        {
            // The account is the parent of the first ACCTID, whether in BANKACCTFROM or
            // CCACCTFROM. With no ACCTID, an empty element is searched, so all four account values
            // come out null.
            var accountId = Root.Descendants("ACCTID").FirstOrDefault();
            var account = accountId == null ? new XElement("ACCTFROM") : accountId.Parent;
            var ledger = Root.Descendants("LEDGERBAL").FirstOrDefault();
            var available = Root.Descendants("AVAILBAL").FirstOrDefault();
            return new BankStatementInformation
                       {
                           BankId = Value(account, "BANKID"),
                           BranchId = Value(account, "BRANCHID"),
                           BankAccountId = Value(account, "ACCTID"),
                           BankAccountType = Value(account, "ACCTTYPE"),
                           StatementStartDate = OptionalDate(Value(Root, "DTSTART")),
                           StatementEndDate = OptionalDate(Value(Root, "DTEND")),
                           BalanceAmount = OptionalAmount(Value(ledger, "BALAMT")),
                           BalanceDate = OptionalDate(Value(ledger, "DTASOF")),
                           AvailableBalance = OptionalAmount(Value(available, "BALAMT")),
                           AvailableBalanceDate = OptionalDate(Value(available, "DTASOF")),
                           CurrencyFormat = Value(Root, "CURDEF")
                       };
        }

        private List<IBankStatementLine> ReadLines()
        {
            var lines = new List<IBankStatementLine>();
            var position = 0;
            foreach (var transaction in Root.Descendants("STMTTRN"))
            {
                var date = Value(transaction, "DTPOSTED");
                var amount = Value(transaction, "TRNAMT");
                // CHECKNUM is the OFX name; CHKNUM is read only where CHECKNUM is absent.
                var cheque = Value(transaction, "CHECKNUM") ?? Value(transaction, "CHKNUM");
                var payee = Value(transaction, "NAME");
                try
                {
                    // Initialisers run in order, so FilePosition is taken before Date or Amount
                    // can throw. If the second of three transactions fails, the kept lines have
                    // positions 0 and 2.
                    var line = new BankStatementLine
                                   {
                                       ID = Value(transaction, "FITID"),
                                       FilePosition = position++,
                                       Date = ParseDate(date),
                                       Amount = ParseAmount(amount),
                                       Reference = cheque ?? Value(transaction, "REFNUM") ?? string.Empty,
                                       Payee = payee,
                                       Memo = Value(transaction, "MEMO")
                                   };
                    // TRNTYPE is matched case-insensitively by its index; for example, FEE is 4. A
                    // missing or unknown type falls back to Credit or Debit according to the
                    // line's IsCredit.
                    var type = Array.IndexOf(TransactionTypes, (Value(transaction, "TRNTYPE") ?? string.Empty).ToUpperInvariant());
                    line.Type = type >= 0 ? (TransactionType)type : line.IsCredit ? TransactionType.Credit : TransactionType.Debit;
                    lines.Add(line);
                }
                catch (FormatException exception)
                {
                    // Only a FormatException, from a bad or missing date or amount, is caught; the
                    // transaction is logged with its raw text and skipped.
                    LogError(date, cheque, payee, amount, exception);
                }
            }
            return lines;
        }

        /// <summary>The trimmed text of the first element of that name within the given one, null where there is none.</summary>
        protected static string Value(XElement element, string name)
        {
            // Searches at all depths below the element, so Value(Root, "DTSTART") takes the first
            // DTSTART anywhere in the file.
            var found = element == null ? null : element.Descendants(name).FirstOrDefault();
            return found == null ? null : found.Value.Trim();
        }

        /// <summary>An OFX amount: a sign, digits and a decimal point or comma.</summary>
        protected static decimal ParseAmount(string amount)
        {
            // A comma is read as the decimal point, so "-45,50" gives -45.50. Grouping separators
            // are not accepted: "1,234.56" becomes "1.234.56" and throws FormatException, as does
            // an empty or missing amount.
            return decimal.Parse((amount ?? string.Empty).Replace(',', '.'), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture);
        }

        protected static decimal? OptionalAmount(string amount)
        {
            // Null or empty gives null; any other text must parse, or ParseAmount throws.
            return string.IsNullOrEmpty(amount) ? (decimal?)null : ParseAmount(amount);
        }

        /// <summary>The day of an OFX date and time (YYYYMMDD, then optionally HHMMSS.XXX[offset:zone]).</summary>
        private static DateTime ParseDate(string date)
        {
            // Only the first eight characters are read; the time and zone are dropped, so the day
            // is the one written, not converted to local time.
            if (date == null || date.Length < 8)
            {
                throw new FormatException(string.Format("'{0}' is not an OFX date.", date));
            }
            return DateTime.ParseExact(date.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        private static DateTime? OptionalDate(string date)
        {
            return string.IsNullOrEmpty(date) ? (DateTime?)null : ParseDate(date);
        }
    }
}
