/*
 * Supplies professional lines to the shared sales formatter, and after the base class processes
 * each line, sets the line's Date from the record's DetailDate column. The three ProcessLine
 * overrides, for invoices, orders and quotes, follow the same steps: note the line's position, let
 * the base build it, then cast the line at that position back to the professional type.
 */
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Services.API.Core;
using static VALNEVIK.Huxley.ApplicationServices.ImportExport.ImportExportExtensions;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    internal class SalesProFormatter : SalesBaseFormatter
    {
        public SalesProFormatter(ISAPICompanyFile companyFile, IDataCache dataCache) : base(companyFile, dataCache)
        {
        }

        protected override ISaleEventFinancialLine GetNewInvoiceLine(ISaleEventService service, string lineTypeIndex)
        {
            return service.GetNewProfessionalLine();
        }

        protected override ISaleOrderFinancialLine GetNewOrderLine(ISaleOrderService service, string lineTypeIndex)
        {
            return service.GetNewProfessionalLine();
        }

        protected override ISaleQuoteFinancialLine GetNewQuoteLine(ISaleQuoteService service, string lineTypeIndex)
        {
            return service.GetNewProfessionalLine();
        }

        protected override ISaleEvent ProcessLine(ISaleEventService service, ITaxLocalOnlyService<ISaleEvent> taxService,
            ISaleEvent entity, ISaleEventFinancialLine line, int recordIndex, ref IReceivePaymentEvent payment)
        {
            // The position is taken before the base call, because the line is then looked up by
            // position in the entity that call returns rather than through the original reference.
            var index = entity.Lines.IndexOf(line);
            entity = base.ProcessLine(service, taxService, entity, line, recordIndex, ref payment);
            var proLine = entity.Lines[index] as ISaleEventProfessionalLine;
            if (proLine == null)
            {
                // Throws InvalidOperationException when that slot does not hold a professional
                // line.
                throw new System.InvalidOperationException("Unexpected error: line is not a professional line!!");
            }

            // The date is set after the base processing, so the base step cannot overwrite it; a
            // missing DetailDate is read as a blank string before ToDateTime converts it.
            proLine.Date = GetPropertyValueFromBuffer("DetailDate", recordIndex, "").ToDateTime();
            return entity;
        }

        protected override ISaleOrder ProcessLine(ISaleOrderService service, ITaxLocalOnlyService<ISaleOrder> taxService,
            ISaleOrder entity, ISaleOrderFinancialLine line, int recordIndex, ref IReceivePaymentEvent payment)
        {
            var index = entity.Lines.IndexOf(line);
            entity = base.ProcessLine(service, taxService, entity, line, recordIndex, ref payment);
            var proLine = entity.Lines[index] as ISaleOrderProfessionalLine;
            if (proLine == null)
            {
                throw new System.InvalidOperationException("Unexpected error: line is not a professional line!!");
            }

            proLine.Date = GetPropertyValueFromBuffer("DetailDate", recordIndex, "").ToDateTime();
            return entity;
        }

        /// <summary>
        /// Quotes take no payment argument, unlike invoices and orders, but otherwise follow the
        /// same steps.
        /// </summary>
        protected override ISaleQuote ProcessLine(ISaleQuoteService service, ITaxLocalOnlyService<ISaleQuote> taxService,
            ISaleQuote entity, ISaleQuoteFinancialLine line, int recordIndex)
        {
            var index = entity.Lines.IndexOf(line);
            entity = base.ProcessLine(service, taxService, entity, line, recordIndex);
            var proLine = entity.Lines[index] as ISaleQuoteProfessionalLine;
            if (proLine == null)
            {
                throw new System.InvalidOperationException("Unexpected error: line is not a professional line!!");
            }

            proLine.Date = GetPropertyValueFromBuffer("DetailDate", recordIndex, "").ToDateTime();
            return entity;
        }
    }
}
