/*
 * Flat copy of the ten sale preference fields that SalePreferencesContainerService reads from and
 * writes back to the company preferences.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.ApplicationServices.Container;

public class SalePreferencesContainer : ISalePreferencesContainer
{
    public bool AutoLogForSales { get; set; }

    public bool WarnDuplicateInvoice { get; set; }

    public PreferencesWarnForDuplicateOnSaleAction DuplicateSaleWarningType { get; set; }

    public bool LinkBackorderToInvoice { get; set; }

    public bool LinkQuoteToInvoice { get; set; }

    public bool DeleteInvoiceQuote { get; set; }

    public bool UseCreditLimitWarning { get; set; }

    public PreferencesIfCreditLimitExceededOnSaleAction LimitCreditType { get; set; }

    /// <summary>
    /// Copied both ways as a plain string, with no checking in either direction.
    /// </summary>
    public string CreditLimitWarningPassword { get; set; }

    /// <summary>
    /// Maps to the same SeparateSalesIdentifiers preference that SalesNumberingContainerService
    /// sets from UseSeparateNumbering.
    /// </summary>
    public bool SeparateSalesIdentifiers { get; set; }
}
