/*
 * Supplies miscellaneous lines to the shared purchase formatting in place of other line kinds:
 * each override asks the event, order or quote service for a new miscellaneous line, and freight
 * line creation is switched off.
 */
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.OrderQuote;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    internal class PurchaseMiscFormatter : PurchaseBaseFormatter
    {
        internal PurchaseMiscFormatter(ISAPICompanyFile companyFile, IDataCache dataCache) : base(companyFile, dataCache)
        {
        }

        protected override IPurchaseEventFinancialLine GetNewEventLine(IPurchaseEventService service)
        {
            return service.GetNewMiscellaneousLine();
        }

        protected override IPurchaseOrderFinancialLine GetNewOrderLine(IPurchaseOrderService service)
        {
            return service.GetNewMiscellaneousLine();
        }

        protected override IPurchaseQuoteFinancialLine GetNewQuoteLine(IPurchaseQuoteService service)
        {
            return service.GetNewMiscellaneousLine();
        }

        /// <summary>
        /// The shared formatter consults this; returning false means no freight line is built for
        /// miscellaneous purchases.
        /// </summary>
        protected override bool ShouldCreateFreightLine()
        {
            return false;
        }
    }
}
