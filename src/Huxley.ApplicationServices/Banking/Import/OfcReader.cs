using System.Collections.Generic;
using System.IO;
using VALNEVIK.Huxley.API.Services.Banking;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Import
{
    /// <summary>
    /// Reads an Open Financial Connectivity (OFC) statement: SGML like OFX 1, with the account in ACCTFROM, the transactions in
    /// STMTTRN (cheque number in CHKNUM) and the closing balance in LEDGER.
    /// </summary>
    internal class OfcReader : OfxSgmlReader
    {
        public OfcReader(Stream data, IList<IStatementImportResult> results) : base(data, results)
        {
        }

        public override IBankStatementInformation BankStatementInformation()
        {
            var information = (BankStatementInformation)base.BankStatementInformation();
            information.BalanceAmount = OptionalAmount(Value(Root, "LEDGER"));
            information.BalanceDate = information.StatementEndDate;
            return information;
        }
    }
}
