using System;
using System.Linq;
using System.Text;
using VALNEVIK.Huxley.API.Services.Banking;
using Xunit;

namespace ApplicationServices.Tests
{
    /// <summary>The banking jobs: money in and out, deposits, reconciling, bank feeds, statements, journals and recurring transactions.</summary>
    public class BankingTests
    {
        [Fact]
        public void StatementImportReadsTheLinesOfAQifStatement()
        {
            var qif = "!Type:Bank\nD15/03/2024\nT-45.50\nN1023\nPPower Co\nMElectricity\n^\nD18/03/2024\nT1,200.00\nPAcme Pty Ltd\n^\n";

            var result = TestCompanyFile.Open().Service<IStatementImportService>().ImportStatement(Encoding.ASCII.GetBytes(qif));

            Assert.Equal(new[] { (new DateTime(2024, 3, 15), 45.50m, false, "1023", "Power Co Electricity"), (new DateTime(2024, 3, 18), 1200m, true, "", "Acme Pty Ltd") },
                result.BankStatementLines.Select(l => (l.Date, l.Amount, l.IsCredit, l.Reference, l.Description)));
            Assert.Empty(result.StatementImportResults);
        }

        [Fact]
        public void StatementImportReadsTheLinesAndAccountOfAnOfxStatement()
        {
            var ofx = "OFXHEADER:100\nDATA:OFXSGML\nVERSION:102\n\n<OFX><BANKMSGSRSV1><STMTTRNRS><STMTRS><CURDEF>AUD\n" +
                      "<BANKACCTFROM><BANKID>062000<ACCTID>12345678<ACCTTYPE>CHECKING</BANKACCTFROM>\n" +
                      "<BANKTRANLIST><DTSTART>20240301<DTEND>20240331\n" +
                      "<STMTTRN><TRNTYPE>DEBIT<DTPOSTED>20240315120000[+10:AEST]<TRNAMT>-45.50<FITID>A1<CHECKNUM>1023<NAME>Power Co<MEMO>Electricity</STMTTRN>\n" +
                      "<STMTTRN><TRNTYPE>DEP<DTPOSTED>20240318<TRNAMT>1200.00<FITID>A2<NAME>Acme &amp; Sons</STMTTRN>\n" +
                      "</BANKTRANLIST><LEDGERBAL><BALAMT>2154.50<DTASOF>20240331</LEDGERBAL></STMTRS></STMTTRNRS></BANKMSGSRSV1></OFX>";

            var result = TestCompanyFile.Open().Service<IStatementImportService>().ImportStatement(Encoding.ASCII.GetBytes(ofx));

            Assert.Equal(new[] { ("A1", new DateTime(2024, 3, 15), 45.50m, false, "1023", "Power Co Electricity"), ("A2", new DateTime(2024, 3, 18), 1200m, true, "", "Acme & Sons") },
                result.BankStatementLines.Select(l => (l.ID, l.Date, l.Amount, l.IsCredit, l.Reference, l.Description)));
            var information = result.BankStatementInformation;
            Assert.Equal(("062000||12345678", new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), 2154.50m),
                (information.BankAccount, information.StatementStartDate, information.StatementEndDate, information.BalanceAmount));
        }
    }
}
