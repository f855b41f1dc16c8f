using System;
using VALNEVIK.Huxley.API.Services.Banking;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Import
{
    /// <summary>
    /// What a statement reader could not import as it stood: a line it could not read (with the original values),
    /// or a line it read with a warning.
    /// </summary>
    [Serializable]
    public class StatementImportResult : IStatementImportResult
    {
        public ImportResultType Type { get; set; }
        public string OriginalDate { get; set; }
        public string OriginalCheque { get; set; }
        public string OriginalAmount { get; set; }
        public string OriginalPayee { get; set; }
        public IBankStatementLine ImportedLine { get; set; }
        public Exception ImportException { get; set; }
    }
}
