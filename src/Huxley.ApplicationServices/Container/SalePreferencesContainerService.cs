/*
 * Reads and writes a company file's sales preferences by mapping between the full company
 * preferences object and a SalePreferencesContainer. Each call creates its own preferences
 * service, fetches the current preferences and casts them to ISAPICompanyPreferences. Setting then
 * copies the container's ten fields over and saves the whole object back.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container;

[EndpointContract(typeof(ISalePreferencesContainerService))]
[RegisterProfiledType(typeof(ISalePreferencesContainerService), ProductCode.Sage50UK, ComplianceRegion.Sage50UK)]
public class SalePreferencesContainerService : ApplicationServiceBase, ISalePreferencesContainerService
{

    public SalePreferencesContainerService(ICompanyFile cf)
        : base(cf)
    {
    }

    public ISalePreferencesContainer GetSalePreferences()
    {
        ICompanyPreferencesService companyService = CompanyFile.Application.CreateService<ICompanyPreferencesService>(CompanyFile);

        // The cast throws InvalidCastException if the service returns preferences that do not
        // implement ISAPICompanyPreferences.
        ISAPICompanyPreferences companyPreferences = (ISAPICompanyPreferences)companyService.GetPreferences();

        return MapToContainer(companyPreferences);
    }

    public void SetSalePreferences(ISalePreferencesContainer container)
    {
        ICompanyPreferencesService companyService = CompanyFile.Application.CreateService<ICompanyPreferencesService>(CompanyFile);

        // Reading first means every preference outside the ten sale fields is saved back exactly
        // as it was read.
        ISAPICompanyPreferences companyPreferences = (ISAPICompanyPreferences)companyService.GetPreferences();

        MapFromContainer(container, companyPreferences);

        companyService.SetPreferences(companyPreferences);
    }

    private ISalePreferencesContainer MapToContainer(ISAPICompanyPreferences companyPreferences)
    {
        return new SalePreferencesContainer
        {
            AutoLogForSales = companyPreferences.AutoLogForSales,
            WarnDuplicateInvoice = companyPreferences.WarnDuplicateInvoice,
            DuplicateSaleWarningType = companyPreferences.DuplicateSaleWarningType,
            LinkBackorderToInvoice = companyPreferences.LinkBackorderToInvoice,
            LinkQuoteToInvoice = companyPreferences.LinkQuoteToInvoice,
            DeleteInvoiceQuote = companyPreferences.DeleteInvoiceQuote,
            UseCreditLimitWarning = companyPreferences.UseCreditLimitWarning,
            LimitCreditType = companyPreferences.LimitCreditType,
            CreditLimitWarningPassword = companyPreferences.CreditLimitWarningPassword,
            SeparateSalesIdentifiers = companyPreferences.SeparateSalesIdentifiers,
        };
    }

    /// <summary>
    /// Every field is overwritten unconditionally. A container left at its defaults therefore
    /// writes false and default enum values rather than keeping the stored settings.
    /// </summary>
    private void MapFromContainer(ISalePreferencesContainer salesPreferences, ISAPICompanyPreferences companyPreferences)
    {
        companyPreferences.AutoLogForSales = salesPreferences.AutoLogForSales;
        companyPreferences.WarnDuplicateInvoice = salesPreferences.WarnDuplicateInvoice;
        companyPreferences.DuplicateSaleWarningType = salesPreferences.DuplicateSaleWarningType;
        companyPreferences.LinkBackorderToInvoice = salesPreferences.LinkBackorderToInvoice;
        companyPreferences.LinkQuoteToInvoice = salesPreferences.LinkQuoteToInvoice;
        companyPreferences.DeleteInvoiceQuote = salesPreferences.DeleteInvoiceQuote;
        companyPreferences.UseCreditLimitWarning = salesPreferences.UseCreditLimitWarning;
        companyPreferences.LimitCreditType = salesPreferences.LimitCreditType;
        companyPreferences.CreditLimitWarningPassword = salesPreferences.CreditLimitWarningPassword;
        companyPreferences.SeparateSalesIdentifiers = salesPreferences.SeparateSalesIdentifiers;
    }
}
