/*
 * Flat, settable copy of the sale preferences, read and written whole by
 * ISalePreferencesContainerService.
 */
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface ISalePreferencesContainer
    {
        bool AutoLogForSales { get; set; }
        bool WarnDuplicateInvoice { get; set; }
        /// <summary>
        /// The action chosen for a duplicate sale, used together with WarnDuplicateInvoice.
        /// </summary>
        PreferencesWarnForDuplicateOnSaleAction DuplicateSaleWarningType { get; set; }
        bool LinkBackorderToInvoice { get; set; }
        bool LinkQuoteToInvoice { get; set; }
        bool DeleteInvoiceQuote { get; set; }
        bool UseCreditLimitWarning { get; set; }
        /// <summary>
        /// The action chosen when a credit limit is exceeded, used together with
        /// UseCreditLimitWarning.
        /// </summary>
        PreferencesIfCreditLimitExceededOnSaleAction LimitCreditType { get; set; }
        string CreditLimitWarningPassword { get; set; }
        bool SeparateSalesIdentifiers { get; set; }
    }
}
