using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Services.Banking;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Import
{
    /// <summary>
    /// The outcome of reading a bank statement file: its lines, the statement's own information and the lines it could not import.
    /// </summary>
    [Serializable]
    public class StatementImportFinalResult : IStatementImportFinalResult
    {
        public IEnumerable<IBankStatementLine> BankStatementLines { get; set; }
        public IBankStatementInformation BankStatementInformation { get; set; }
        public IEnumerable<IStatementImportResult> StatementImportResults { get; set; }
    }
}
