/*
 * Checks, byte for byte, the file each bank payment format writes for the same payments, and the
 * validation results a format reports for a bad line or header. Each test builds a format on a
 * MemoryStream, then the Write helper feeds it the payments, flushes it and splits the stream back
 * into lines. The NZ tests share two payments and one set of details, so their totals (35050
 * cents), account hash and dates repeat from format to format. The ABA tests use their own details
 * and payees. Expected lines are built from padded pieces so that each field's width stays
 * visible.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.BankFormats;
using Xunit;

namespace ApplicationServices.Tests
{
    // The payment services (PaymentServiceAU/NZ) pick a format in GetFileFormat(details, stream, options),
    // feed it every payment through IPaymentFileFormat.ProcessLine, then Flush; Validate uses ValidateHeader/ValidateLine.
    // These tests drive the formats the same way, through IPaymentFileFormat.
    public class PaymentFormatTests
    {
        public PaymentFormatTests()
        {
            // Amounts are expected with a point, as in 100.50 or 00000000000350.50. The invariant
            // culture keeps that independent of the machine's culture, and xUnit runs this
            // constructor before every test.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// S(n) is n spaces, for blank fixed-width fields; S(17) is seventeen blanks.
        /// </summary>
        static string S(int n) => new string(' ', n);

        /// <summary>
        /// bsb is only passed by the ABA tests. NZ accounts carry bank and branch inside the
        /// account number, as in 01-0123-0456789-00.
        /// </summary>
        static BankPaymentLine Pay(decimal amount, string name, string account, PaymentTransactionType type,
            string particulars, string code, string reference, string bsb = null)
        {
            return new BankPaymentLine(amount)
            {
                BankAccountName = name, BankAccountNumber = account, BSBNumber = bsb, Type = type,
                Particulars = particulars, Code = code, Reference = reference
            };
        }

        // Two NZ payments: 100.50 + 250.00 = 350.50, branch+account hash 0123+0456789 + 0456+1234567 = 5791691356
        static IBankPaymentLine[] NzPayments() => new IBankPaymentLine[]
        {
            Pay(100.50m, "John Smith", "01-0123-0456789-00", PaymentTransactionType.PayBills, "INV1", "C1", "R1"),
            Pay(250.00m, "Jane Doe", "02-0456-1234567-001", PaymentTransactionType.PayEmployees, "WAGES", "C2", "R2")
        };

        /// <summary>
        /// Only the payer account changes from bank to bank. The bank date 7 March 2025 and the
        /// system date 6 March 2025 14:05:09 appear as 20250307, 250307, 070325 or 2025/03/07,
        /// depending on the format. The account particulars 123456789012 and code AC reappear in
        /// the Citibank and HSBC lines.
        /// </summary>
        static BankPaymentDetails NzDetails(string account) => new BankPaymentDetails
        {
            BankAccountName = "Acme Ltd", BankAccountNumber = account,
            DateBankProcessing = new DateTime(2025, 3, 7), DateSystemProcessing = new DateTime(2025, 3, 6, 14, 5, 9),
            EventParticulars = "EPART", EventCode = "ECODE", EventReference = "EREF",
            AccountParticulars = "123456789012", AccountCode = "AC", AccountReference = "0123456789"
        };

        static string[] Write(IPaymentFileFormat format, MemoryStream stream, params IBankPaymentLine[] lines)
        {
            foreach (var line in lines)
            {
                format.ProcessLine(line);
            }
            // Flush has to come after the last ProcessLine, because control and total records, and
            // the HSBC batch header, depend on every line.
            format.Flush();
            // Splitting on '\n' and trimming '\r' accepts either line ending. A file ending in a
            // newline leaves a final empty string, which is why most expected arrays end with "".
            return Encoding.UTF8.GetString(stream.ToArray()).Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
        }

        /// <summary>
        /// The payer BSB 062-000 and account 12345678 close every detail record (AbaPayer). With
        /// self balancing they are also the account of the debit line.
        /// </summary>
        static BankPaymentDetails AbaDetails(bool selfBalancing) => new BankPaymentDetails
        {
            BSBNumber = "062-000", BankAccountNumber = "12345678", BankAccountName = "Acme Pty Ltd", RemitterName = "ACME",
            BankCode = "CBA", DirectEntryUserId = "123456", DateBankProcessing = new DateTime(2025, 3, 7),
            UseSelfBalancingLine = selfBalancing, EventParticulars = "PAYRUN"
        };

        /// <summary>
        /// The payees' BSBs come from the bsb argument. "98-765-432" loses its hyphens and is
        /// written as 98765432. The amounts are 100.50 + 250.00 = 350.50, that is 35050 cents.
        /// </summary>
        static string[] WriteAba(bool selfBalancing)
        {
            var stream = new MemoryStream();
            return Write(new ABA(stream, AbaDetails(selfBalancing)), stream,
                Pay(100.50m, "John Smith", "98-765-432", PaymentTransactionType.PayBills, "INV1", null, null, "063-001"),
                Pay(250.00m, "Jane Doe", "11223344", PaymentTransactionType.PayEmployees, "WAGES", null, null, "064-002"));
        }

        /// <summary>
        /// The header holds 01, the bank code CBA, the account name padded to 26, the user id
        /// 123456, the description PAYMENT (not the event particulars PAYRUN) padded to 12, and the
        /// bank date as ddMMyy: 070325.
        /// </summary>
        static readonly string AbaHeader = "0" + S(17) + "01CBA" + S(7) + "Acme Pty Ltd".PadRight(26) + "123456" + "PAYMENT".PadRight(12) + "070325" + S(40);
        static readonly string AbaPayer = "062-000" + " 12345678" + "ACME".PadRight(16) + "00000000";
        /// <summary>
        /// A detail record holds type 1, the payee BSB and account, then the code 50 for PayBills
        /// (53 for PayEmployees in the next line). Next come the cents as ten digits (100.50 →
        /// 0000010050), the name padded to 32, the particulars padded to 18, and the payer block.
        /// </summary>
        static readonly string AbaLine1 = "1063-001  98765432500000010050" + "John Smith".PadRight(32) + "INV1".PadRight(18) + AbaPayer;
        static readonly string AbaLine2 = "1064-002  11223344530000025000" + "Jane Doe".PadRight(32) + "WAGES".PadRight(18) + AbaPayer;

        [Fact]
        public void AbaWritesDescriptiveDetailAndTotalRecordsOf120Characters()
        {
            var lines = WriteAba(false);

            // The total record holds 999-999, then net 35050, credits 35050 and debits 0, then the
            // count 000002.
            Assert.Equal(new[]
            {
                AbaHeader, AbaLine1, AbaLine2,
                "7999-999" + S(12) + "0000035050" + "0000035050" + "0000000000" + S(24) + "000002" + S(40),
                ""
            }, lines);
            // Only the first four lines are checked for 120 characters; the fifth is the empty
            // string after the final newline.
            Assert.All(lines.Take(4), l => Assert.Equal(120, l.Length));
        }

        [Fact]
        public void AbaSelfBalancingLineDebitsTheTotalAndIsCounted()
        {
            // Self balancing adds a code 13 line that debits 35050 from the payer's own BSB and
            // account, described by EventParticulars PAYRUN. The net then becomes 0, credits and
            // debits are both 35050, and the count 3 includes the new line.
            var lines = WriteAba(true);

            Assert.Equal(new[]
            {
                AbaHeader, AbaLine1, AbaLine2,
                "1062-000  12345678130000035050" + "Acme Pty Ltd".PadRight(32) + "PAYRUN".PadRight(18) + AbaPayer,
                "7999-999" + S(12) + "0000000000" + "0000035050" + "0000035050" + S(24) + "000003" + S(40),
                ""
            }, lines);
        }

        [Fact]
        public void AnzWritesHeaderLinesAndControlWithHash()
        {
            var stream = new MemoryStream();
            // Each payee account becomes 16 digits with a three-digit suffix: 01-0123-0456789-00 →
            // 0101230456789000. The header holds the bank date then the system date, both
            // yyyyMMdd. The control line carries the total 35050, the count 2 and the hash, padded
            // to 11 digits as 05791691356.
            var lines = Write(new ANZ(stream, NzDetails("01-0999-0012345-00")), stream, NzPayments());

            Assert.Equal(new[]
            {
                "1,,,,,,,20250307,20250306",
                "2,0101230456789000,50,10050,John Smith,R1,C1,,INV1,Acme Ltd,ECODE,EREF,EPART",
                "2,0204561234567001,52,25000,Jane Doe,R2,C2,,WAGES,Acme Ltd,ECODE,EREF,EPART",
                "3,35050,2,05791691356",
                ""
            }, lines);
        }

        [Fact]
        public void AsbWritesOnlyTransactionLinesWithoutAFinalNewline()
        {
            var stream = new MemoryStream();
            // ASB has no header and no control record, and no newline after the last line, so no
            // "" is expected. The amount keeps its point (100.50), and the payer account
            // 12-3011-0012345-00 appears as 1230110012345000 in every line.
            var lines = Write(new ASB(stream, NzDetails("12-3011-0012345-00")), stream, NzPayments());

            Assert.Equal(new[]
            {
                "Direct Credit,2025/03/07,1230110012345000,100.50,INV1,C1,R1,0101230456789000,EPART,ECODE,EREF,John Smith",
                "Direct Credit,2025/03/07,1230110012345000,250.00,WAGES,C2,R2,0204561234567001,EPART,ECODE,EREF,Jane Doe"
            }, lines);
        }

        [Fact]
        public void BnzWritesHeaderWithOwnAccountLinesAndControl()
        {
            var stream = new MemoryStream();
            // The header carries the payer account 02-0100-0099999-00 as 15 digits,
            // 020100009999900, keeping its two-digit suffix, while payee accounts get three. The
            // dates are yyMMdd.
            var lines = Write(new BNZ(stream, NzDetails("02-0100-0099999-00")), stream, NzPayments());

            Assert.Equal(new[]
            {
                "1,,,,020100009999900,7,,250307,250306",
                "2,0101230456789000,50,10050,John Smith,R1,C1,,INV1,Acme Ltd,ECODE,EREF,EPART",
                "2,0204561234567001,52,25000,Jane Doe,R2,C2,,WAGES,Acme Ltd,ECODE,EREF,EPART",
                "3,35050,2,05791691356",
                ""
            }, lines);
        }

        static string Citibank(string type, string amount, string details, string name, string account, string routing)
        {
            // The line is 36 fields joined by '@', most of them empty, followed by 77 more '@'
            // (one plus 76). Field 14 joins the account particulars and code.
            var fields = Enumerable.Repeat("", 36).ToArray();
            fields[0] = type; fields[1] = "0123456789"; fields[2] = "NZ"; fields[3] = amount; fields[4] = "20250307"; fields[5] = "NZD";
            fields[7] = details; fields[14] = "123456789012AC"; fields[20] = name; fields[25] = account; fields[32] = routing;
            return string.Join("@", fields) + "@" + new string('@', 76);
        }

        [Fact]
        public void CitibankWritesAtDelimitedLines()
        {
            var stream = new MemoryStream();
            var lines = Write(new Citibank(stream, NzDetails("31-0100-0012345-00")), stream, NzPayments());

            // The payee account splits into a routing number, bank and branch (010123), and the
            // account with a three-digit suffix (0456789000). PayBills gives PDC and PayEmployees
            // gives NPR. The details are particulars, code and reference, left-padded to 12, 12
            // and 11.
            Assert.Equal(new[]
            {
                Citibank("PDC", "100.50", "INV1".PadLeft(12) + "C1".PadLeft(12) + "R1".PadLeft(11), "John Smith", "0456789000", "010123"),
                Citibank("NPR", "250.00", "WAGES".PadLeft(12) + "C2".PadLeft(12) + "R2".PadLeft(11), "Jane Doe", "1234567001", "020456"),
                ""
            }, lines);
        }

        [Fact]
        public void KiwibankStripsInvalidCharactersAndWritesTrailerWithHash()
        {
            var stream = new MemoryStream();
            var payments = NzPayments();
            // "O'Brien & Co", "INV 1" and "R#1" come out as "OBrien & Co", "INV1" and "R1": the
            // apostrophe, space and '#' are dropped while '&' stays. After the name, Kiwibank puts
            // an empty field and then reference, code, particulars. ANZ and BNZ order these as
            // reference, code, empty, particulars.
            payments[0] = Pay(100.50m, "O'Brien & Co", "01-0123-0456789-00", PaymentTransactionType.PayBills, "INV 1", "C1", "R#1");
            var lines = Write(new Kiwibank(stream, NzDetails("38-9000-0012345-00"), "Acme"), stream, payments);

            Assert.Equal(new[]
            {
                "1,,0,,3890000012345000,7,,250307,250306",
                "2,0101230456789000,50,10050,OBrien & Co,,R1,C1,INV1,Acme Ltd,ECODE,EREF,EPART",
                "2,0204561234567001,52,25000,Jane Doe,,R2,C2,WAGES,Acme Ltd,ECODE,EREF,EPART",
                "3,35050,2,05791691356",
                ""
            }, lines);
        }

        [Fact]
        public void NationalBankWritesOnlyTransactionLines()
        {
            var stream = new MemoryStream();
            // There is no header or control record. The event reference, code and particulars come
            // before the payee's own reference, code and particulars.
            var lines = Write(new NationalBank(stream, NzDetails("06-0100-0012345-00")), stream, NzPayments());

            Assert.Equal(new[]
            {
                "100.50,0101230456789000,John Smith,EREF,ECODE,EPART,R1,C1,INV1",
                "250.00,0204561234567001,Jane Doe,EREF,ECODE,EPART,R2,C2,WAGES",
                ""
            }, lines);
        }

        [Fact]
        public void RaboBankWritesHeaderLinesAndFooterTotals()
        {
            var stream = new MemoryStream();
            var lines = Write(new RaboBank(stream, NzDetails("03-1353-0012345-00")), stream, NzPayments());

            // The header has the same layout as the ABA header, with PIB, user id 000000 and
            // PAYMENTS. A line writes bank and branch as 010-123, then the seven-digit account and
            // a two-digit suffix ("001" becomes "01" in the second line), the code and the cents.
            // The footer has 000-000, a first total of 0, then 35050 twice and the count 2.
            Assert.Equal(new[]
            {
                "0" + S(17) + "01PIB" + S(7) + "Acme Ltd".PadRight(26) + "000000" + "PAYMENTS".PadRight(12) + "070325" + S(40),
                "1010-123045678900500000010050" + S(33) + "John Smith".PadRight(32) + "C1".PadRight(12) + "INV1".PadRight(12) + "R1".PadRight(12) + "00000000",
                "1020-456123456701520000025000" + S(33) + "Jane Doe".PadRight(32) + "C2".PadRight(12) + "WAGES".PadRight(12) + "R2".PadRight(12) + "00000000",
                "7000-000" + S(12) + "0000000000" + "0000035050" + "0000035050" + "000002" + S(64),
                ""
            }, lines);
        }

        [Fact]
        public void TsbWritesHeaderHashLinesAndControl()
        {
            var stream = new MemoryStream();
            var lines = Write(new TSB(stream, NzDetails("15-3959-0012345-00")), stream, NzPayments());
            // Each detail line ends with the same subscriber block, holding the payer name padded
            // to 20.
            var subscriber = S(14) + "0" + "Acme Ltd".PadRight(20) + S(18) + "N" + S(13);

            // A payee account is split 3-4-8-4: bank 001, branch 0123, account 00456789, suffix
            // 0000. The amount is eleven digits of cents, and the trailer holds count 0002 and
            // total 00000035050. Every line is 160 characters wide.
            Assert.Equal(new[]
            {
                "A0070325153959000123450000" + "00000000" + S(123) + "035",
                "D0010123004567890000" + "00000010050" + "000000" + "John Smith".PadRight(20) + "INV1".PadRight(12) + "C1".PadRight(12) + "R1".PadRight(12) + subscriber,
                "D0020456012345670001" + "00000025000" + "000000" + "Jane Doe".PadRight(20) + "WAGES".PadRight(12) + "C2".PadRight(12) + "R2".PadRight(12) + subscriber,
                "T0002" + "00000035050" + "0016" + S(140),
                ""
            }, lines);
            Assert.All(lines.Take(4), l => Assert.Equal(160, l.Length));
        }

        [Fact]
        public void WestpacWritesUpperCaseFixedWidthLines()
        {
            var stream = new MemoryStream();
            var payments = NzPayments();
            // The lower-case particulars, code and reference of the first payment are expected
            // back in upper case, as are the names (ACME LTD).
            payments[0] = Pay(100.50m, "John Smith", "01-0123-0456789-00", PaymentTransactionType.PayBills, "inv1", "c1", "r1");
            var lines = Write(new Westpac(stream, NzDetails("03-0100-0012345-00")), stream, payments);
            // The payer account is split 2-4-8-4 (03 0100 00012345 0000), the same way the payee
            // accounts are split in the lines, for example 01 0123 00456789 0000.
            var subscriber = "03" + "0100" + "00012345" + "0000" + "ACME LTD".PadRight(20) + "DC" + S(42);

            Assert.Equal(new[]
            {
                "D000000" + "01012300456789" + "0000" + "50" + "000000000010050" + "JOHN SMITH".PadRight(20) + "INV1".PadRight(12) + "C1".PadRight(12) + "R1".PadRight(12) + subscriber,
                "D000000" + "02045601234567" + "0001" + "52" + "000000000025000" + "JANE DOE".PadRight(20) + "WAGES".PadRight(12) + "C2".PadRight(12) + "R2".PadRight(12) + subscriber,
                ""
            }, lines);
        }

        [Fact]
        public void HsbcBatchWritesHeaderWithCountAndAmountHashBeforeTheLines()
        {
            var stream = new MemoryStream();
            var lines = Write(new HSBCBatchPayments(stream, NzDetails("30-0100-0012345-00")), stream, NzPayments());

            // The header comes before the lines but carries their count 000002, their total 350.50
            // (17 characters wide) and the bank date, so it can only be written once the last line
            // is known. Lines are numbered 1 and 2, left-padded to 12, and carry the routing
            // number padded to 8 and the 16-digit account padded to 20.
            Assert.Equal(new[]
            {
                "1NZHSBC123456789012PS1APO" + "Acme LtdEREF".PadRight(24) + "A" + S(53) + "1" + "000002" + "00000000000350.50" + "20250307",
                "2" + "1".PadLeft(12) + "A" + "0000000000100.50" + "NZD" + "010123  " + "0101230456789000".PadRight(20) + "John Smith".PadRight(20) + "R1".PadRight(12) + S(42),
                "2" + "2".PadLeft(12) + "A" + "0000000000250.00" + "NZD" + "020456  " + "0204561234567001".PadRight(20) + "Jane Doe".PadRight(20) + "R2".PadRight(12) + S(42),
                ""
            }, lines);
        }

        [Fact]
        public void HsbcBulkWritesHeaderLinesAndControlWithAccountHash()
        {
            var stream = new MemoryStream();
            var lines = Write(new HSBCBulkPayments(stream, NzDetails("30-0100-0012345-00")), stream, NzPayments());

            // The header carries the bank date, then the system date and time 20250306140509. The
            // trailer has 1356, the last four digits of the hash 5791691356, then the total in 15
            // digits and the count 0002. Every line is 120 characters wide.
            Assert.Equal(new[]
            {
                "H20250307 20250306140509NZHSBC123456789012EDI" + S(75),
                "D" + "John Smith".PadRight(35) + "0101230456789000 50" + S(3) + "000000000010050" + S(11) + "INV1".PadRight(12) + "C1".PadRight(12) + "R1".PadRight(12),
                "D" + "Jane Doe".PadRight(35) + "0204561234567001 52" + S(3) + "000000000025000" + S(11) + "WAGES".PadRight(12) + "C2".PadRight(12) + "R2".PadRight(12),
                "T" + S(96) + "1356" + "000000000035050" + "0002",
                ""
            }, lines);
            Assert.All(lines.Take(4), l => Assert.Equal(120, l.Length));
        }

        [Fact]
        public void ValidatorReportsValuesPastTheirFieldLength()
        {
            // Validation writes nothing, so a null stream is enough here. The first shared payment
            // passes and gives no results.
            IPaymentFileFormat anz = new ANZ(null, NzDetails("01-0999-0012345-00"));
            Assert.Empty(anz.ValidateLine(NzPayments()[0]));

            // The suffix 0001 has four digits, where the shared payments' suffixes have at most
            // three. The one result is fatal and names AccountNumber.
            var tooLong = Assert.Single(anz.ValidateLine(
                Pay(1m, "John Smith", "01-0123-0456789-0001", PaymentTransactionType.PayBills, null, null, null)));
            Assert.Equal("AccountNumber", tooLong.PropertyName);
            Assert.Equal(ValidationCodes.ArgumentNull, tooLong.Code);
            Assert.Equal(new object[] { 15, 16 }, tooLong.Parameters);
            Assert.Equal(Severity.FatalError, tooLong.Severity);

            IPaymentFileFormat aba = new ABA(null, AbaDetails(false));
            // 100,000,000.00 is 10,000,000,000 cents, eleven digits, one more than the ten-digit
            // ABA amount field (0000010050). The amount is therefore refused.
            var amount = Assert.Single(aba.ValidateLine(
                Pay(100000000.00m, "John Smith", "12345678", PaymentTransactionType.PayBills, "INV1", null, null, "063-001")));
            Assert.Equal("AmountInCents", amount.PropertyName);
            Assert.Equal(ValidationCodes.AmountMustPositive, amount.Code);
        }

        [Fact]
        public void ValidatorReportsEmptyRequiredFields()
        {
            IPaymentFileFormat asb = new ASB(null, NzDetails("12-3011-0012345-00"));
            // An empty payee name gives one result, on OtherPartyName.
            var payee = Assert.Single(asb.ValidateLine(
                Pay(1m, "", "01-0123-0456789-00", PaymentTransactionType.PayBills, null, null, null)));
            Assert.Equal("OtherPartyName", payee.PropertyName);
            Assert.Equal(ValidationCodes.Field_20_requires_value, payee.Code);

            var noName = NzDetails("02-0100-0099999-00");
            // A missing payer name fails each line's subscriber check.
            noName.BankAccountName = null;
            var subscriber = Assert.Single(new BNZ(null, noName).ValidateLine(NzPayments()[0]));
            Assert.Equal("SubscribersName", subscriber.PropertyName);
            Assert.Equal(ValidationCodes.Subscriber_Name_requires_value, subscriber.Code);

            // The same details object is reused, and an empty name is refused too, here in the
            // RaboBank header check.
            noName.BankAccountName = "";
            var header = Assert.Single(new RaboBank(null, noName).ValidateHeader());
            Assert.Equal("NameOfUserSupplyingFile", header.PropertyName);
        }
    }
}
