/*
 * Adapts the base purchase formatter to professional purchases for events, orders and quotes. Each
 * new line comes from the service's GetNewProfessionalLine, and no freight line is created. Every
 * ProcessLine override runs the base processing first. On the first record it then sets the
 * document action from that record's DeliveryStatus and the entity's card. Each line then gets its
 * own date from the "DetailDate" column of its record.
 */
using System;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.OrderQuote;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    /// <summary>
    /// Adds no fields, and all its state comes from the base formatter.
    /// </summary>
    internal class PurchaseProFormatter : PurchaseBaseFormatter
    {
        internal PurchaseProFormatter(ISAPICompanyFile companyFile, IDataCache dataCache) :
            base(companyFile, dataCache)
        {}

        /// <summary>
        /// Whatever line this returns is later passed to ProcessLine, which rejects any line that
        /// is not professional.
        /// </summary>
        protected override IPurchaseEventFinancialLine GetNewEventLine(IPurchaseEventService service)
        {
            return service.GetNewProfessionalLine();
        }

        protected override IPurchaseOrderFinancialLine GetNewOrderLine(IPurchaseOrderService service)
        {
            return service.GetNewProfessionalLine();
        }

        protected override IPurchaseQuoteFinancialLine GetNewQuoteLine(IPurchaseQuoteService service)
        {
            return service.GetNewProfessionalLine();
        }

        /// <summary>
        /// Returning false stops the base formatter from adding a freight line to professional
        /// purchases.
        /// </summary>
        protected override bool ShouldCreateFreightLine()
        {
            return false;
        }

        /// <summary>
        /// Base processing fills the line and entity before the professional-specific fields are
        /// set, and the same entity passed in is returned.
        /// </summary>
        protected override IPurchaseEvent ProcessLine(IPurchaseEventService purchaseService, ITaxLocalOnlyService<IPurchaseEvent> taxService, IPurchaseEvent entity, IPurchaseEventFinancialLine line, int recordIndex, ref IPayBillEvent payment)
        {
            base.ProcessLine(purchaseService, taxService, entity, line, recordIndex, ref payment);
            // Header-level values are set only once, on record 0. DeliveryStatus is always read
            // from record 0, whatever record is being processed.
            if (recordIndex == 0)
            {
                entity.DocumentActionIntended = 
                    GetDocumentAction(GetPropertyValueFromBuffer(nameof(IPurchaseEvent.DeliveryStatus), 0, ""), entity.CardId);
            }
            IPurchaseEventProfessionalLine item = line as IPurchaseEventProfessionalLine;
            // The type check covers both a null line and a line of another kind, and either one
            // throws before item is used.
            if (!(line is IPurchaseEventProfessionalLine))
            {
                throw new InvalidOperationException("Line is null or not an professional line");
            }
            // The date is parsed with ToDateTime called with no culture argument, unlike the
            // service formatter, which passes the company culture.
            item.Date = GetPropertyValueFromBuffer("DetailDate", recordIndex, "").ToDateTime();
            return entity;
        }

        protected override IPurchaseOrder ProcessLine(IPurchaseOrderService service, ITaxLocalOnlyService<IPurchaseOrder> taxService, IPurchaseOrder entity, IPurchaseOrderFinancialLine line, int recordIndex, ref IReceiveItemEvent receiveItem, ref IPayBillEvent payment)
        {
            base.ProcessLine(service, taxService, entity, line, recordIndex, ref receiveItem, ref payment);
            // The same rule as for events applies: the document action comes from record 0's
            // DeliveryStatus and the order's CardId.
            if (recordIndex == 0)
            {
                entity.DocumentActionIntended = 
                    GetDocumentAction(GetPropertyValueFromBuffer(nameof(IPurchaseOrder.DeliveryStatus), 0, ""), entity.CardId);
            }

            IPurchaseOrderProfessionalLine item = line as IPurchaseOrderProfessionalLine;
            if (!(line is IPurchaseOrderProfessionalLine))
            {
                throw new InvalidOperationException("Line is null or not an professional line");
            }
            // Each record sets the date on its own line, so every line of a multi-line order can
            // have a different date.
            item.Date = GetPropertyValueFromBuffer("DetailDate", recordIndex, "").ToDateTime();
            return entity;
        }

        protected override IPurchaseQuote ProcessLine(IPurchaseQuoteService service, ITaxLocalOnlyService<IPurchaseQuote> taxService, IPurchaseQuote entity, IPurchaseQuoteFinancialLine line, int recordIndex)
        {
            base.ProcessLine(service, taxService, entity, line, recordIndex);
            if (recordIndex == 0)
            {
                entity.DocumentActionIntended = 
                    GetDocumentAction(GetPropertyValueFromBuffer(nameof(IPurchaseQuote.DeliveryStatus), 0, ""), entity.CardId);
            }
            IPurchaseQuoteProfessionalLine item = line as IPurchaseQuoteProfessionalLine;
            if (!(line is IPurchaseQuoteProfessionalLine))
            {
                throw new InvalidOperationException("Line is null or not an professional line");
            }
            // The quote path matches the event and order paths, except that it has no receive-item
            // or payment arguments.
            item.Date = GetPropertyValueFromBuffer("DetailDate", recordIndex, "").ToDateTime();
            return entity;
        }
    }
}
