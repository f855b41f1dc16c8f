/*
 * Supplies miscellaneous lines to the shared sales formatter. For invoices, orders and quotes
 * alike, it asks the matching sale service for a new miscellaneous line and ignores the line-type
 * index. Everything else about building the sale comes from SalesBaseFormatter.
 */
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    internal class SalesMiscFormatter : SalesBaseFormatter
    {
        public SalesMiscFormatter(ISAPICompanyFile companyFile, IDataCache dataCache) : base(companyFile, dataCache)
        {
        }

        /// <summary>
        /// The same call is made on each of the three services; only the returned line interface
        /// differs.
        /// </summary>
        protected override ISaleEventFinancialLine GetNewInvoiceLine(ISaleEventService service, string lineTypeIndex)
        {
            return service.GetNewMiscellaneousLine();
        }

        protected override ISaleOrderFinancialLine GetNewOrderLine(ISaleOrderService service, string lineTypeIndex)
        {
            return service.GetNewMiscellaneousLine();
        }

        protected override ISaleQuoteFinancialLine GetNewQuoteLine(ISaleQuoteService service, string lineTypeIndex)
        {
            return service.GetNewMiscellaneousLine();
        }
    }
}
