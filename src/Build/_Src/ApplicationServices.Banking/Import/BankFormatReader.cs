using System;
using System.Collections.Generic;
using System.IO;
using VALNEVIK.Huxley.API.Services.Banking;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Import
{
    /// <summary>
    /// Base class for bank statements.
    /// </summary>
    internal abstract class BankFormatReader : IBankFormatReader
    {
        /// <summary>
        /// The data.
        /// </summary>
        protected readonly Stream _data;

        /// <summary>
        /// Kept as the caller's list, so every error and warning added below lands in that list.
        /// </summary>
        private readonly IList<IStatementImportResult> _results;

        /// <summary>
        /// Lines.
        /// </summary>
        public abstract IEnumerable<IBankStatementLine> Lines();

        /// <summary>
        /// Initializes a new instance of the <see cref="BankFormatReader"/> class.
        /// </summary>
        /// <param name="data">The stream.</param>
        /// <param name="results">The list of errors.</param>
        protected BankFormatReader(Stream data, IList<IStatementImportResult> results)
        {
            _data = data;
            _results = results;
        }

        /// <summary>
        /// Bank statement information.
        /// </summary>
        public virtual IBankStatementInformation BankStatementInformation()
        {
            // Returns null unless a subclass overrides it. Callers must expect no statement
            // information from formats that don't carry it.
            return null;
        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="originalDate">The original date.</param>
        /// <param name="originalCheque">The original cheque.</param>
        /// <param name="originalPayee">The original payee.</param>
        /// <param name="originalAmount">The original amount.</param>
        /// <param name="exception">The exception.</param>
        protected void LogError(string originalDate, string originalCheque, string originalPayee, string originalAmount, Exception exception)
        {
            // The raw field text is kept, with CR/LF removed, so a line that failed to parse can
            // still be shown as it appeared in the file.
            _results.Add(new StatementImportResult
                             {
                                 Type = ImportResultType.Error,
                                 OriginalDate = originalDate.RemoveCRLF(),
                                 OriginalCheque = originalCheque.RemoveCRLF(),
                                 OriginalAmount = originalAmount.RemoveCRLF(),
                                 OriginalPayee = originalPayee.RemoveCRLF(),
                                 ImportException = exception
                             });
        }

        /// <summary>
        /// Logs the warning.
        /// </summary>
        /// <param name="importedLine">The imported line.</param>
        /// <param name="exception">The exception.</param>
        protected void LogWarning(IBankStatementLine importedLine, Exception exception)
        {
            // Warnings keep the parsed line rather than raw text, because the line did parse.
            _results.Add(new StatementImportResult
                             {
                                 Type = ImportResultType.Warning,
                                 ImportedLine = importedLine,
                                 ImportException = exception
                             });
        }
    }
}
