using System;
using System.Linq;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    /// <summary>
    /// Reads the Report Taxable Payments column case-insensitively and without trimming. "p" gives
    /// IsValid, MarkReportTaxablePayments and MarkAllSupplierTransactionsAsReportable all true. "n"
    /// is valid but marks neither. " Y", "" and "X" are invalid and mark nothing.
    /// </summary>
    public class CardSupplierImportReportTaxablePaymentsParser
    {
        private const string ImportValueY = "Y";
        private const string ImportValueN = "N";
        private const string ImportValueP = "P";

        /// <summary>
        /// The import value for Report Taxable Payments.
        /// </summary>
        private readonly string _importValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="CardSupplierImportReportTaxablePaymentsParser" /> class.
        /// </summary>
        /// <param name="importValue">The import value for Report Taxable Payments.</param>
        /// <exception cref="ArgumentNullException">Thrown if import value is <c>null</c>.</exception>
        public CardSupplierImportReportTaxablePaymentsParser(string importValue)
        {
            // A null value throws, and so does Parse(null).
            if (importValue == null)
            {
                throw new ArgumentNullException();
            }

            this._importValue = importValue;
        }

        /// <summary>
        /// Gets a value indicating whether the import value is valid
        /// </summary>
        public bool IsValid =>
            new[] { ImportValueY, ImportValueN, ImportValueP }
            .Any(s => s.Equals(this._importValue, StringComparison.InvariantCultureIgnoreCase));

        /// <summary>
        /// Gets a value indicating whether the party has to be marked as reportable.        
        /// </summary>
        public bool MarkReportTaxablePayments => new[] { ImportValueY, ImportValueP }
            .Any(s => s.Equals(this._importValue, StringComparison.InvariantCultureIgnoreCase));

        /// <summary>
        /// Gets a value indicating whether the party has to be marked as No Exemption. When all transactions are set to be marked.        
        /// </summary>
        public bool MarkAllSupplierTransactionsAsReportable => ImportValueP
            .Equals(this._importValue, StringComparison.InvariantCultureIgnoreCase);

        public static CardSupplierImportReportTaxablePaymentsParser Parse(String importValue)
        {
            return new CardSupplierImportReportTaxablePaymentsParser(importValue);
        }
    }
}
