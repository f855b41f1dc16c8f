/*
 * Adapts the base purchase formatter to service purchases. It keeps the base line types and
 * freight handling. On the first record each ProcessLine override sets the date occurred and the
 * document action. SetPropertyValue redirects a shipping date to the promised date when the header
 * is not yet processed.
 */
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
    /// Only ProcessLine and SetPropertyValue are overridden. Line creation and freight behaviour
    /// come from the base formatter.
    /// </summary>
    internal class PurchaseServiceFormatter : PurchaseBaseFormatter
    {
        internal PurchaseServiceFormatter(ISAPICompanyFile companyFile, IDataCache dataCache) :
            base(companyFile, dataCache)
        {}

        protected override IPurchaseEvent ProcessLine(IPurchaseEventService purchaseService, ITaxLocalOnlyService<IPurchaseEvent> taxService, IPurchaseEvent entity, IPurchaseEventFinancialLine line, int recordIndex, ref IPayBillEvent payment)
        {
            // Base processing runs first, so the values set below on record 0 replace anything the
            // base set for these properties.
            base.ProcessLine(purchaseService, taxService, entity, line, recordIndex, ref payment);
            if (recordIndex == 0)
            {
                // DateInvoices is parsed with the company culture. If the value is empty or cannot
                // be parsed, the result is null and today's date for services is used instead.
                entity.DateOccurred = GetPropertyValueFromBuffer(nameof(IPurchaseEvent.DateInvoices), recordIndex, "").ToDateTime(_companyFile.Culture.CultureInfo) ?? VALNEVIK.Huxley.Utilities.DateUtility.TodayForServices();
                // DeliveryStatus is read from record 0, together with the card already on the
                // entity.
                entity.DocumentActionIntended = 
                    GetDocumentAction(GetPropertyValueFromBuffer(nameof(IPurchaseEvent.DeliveryStatus), 0, ""), entity.CardId);
            }

            return entity;
        }

        protected override IPurchaseOrder ProcessLine(IPurchaseOrderService service, ITaxLocalOnlyService<IPurchaseOrder> taxService, IPurchaseOrder entity, IPurchaseOrderFinancialLine line, int recordIndex, ref IReceiveItemEvent receiveItem, ref IPayBillEvent payment)
        {
            base.ProcessLine(service, taxService, entity, line, recordIndex, ref receiveItem, ref payment);
            if (recordIndex == 0)
            {
                // The same header logic as for events is used for orders: the invoice date falls
                // back to today, and the action comes from the first record.
                entity.DateOccurred = GetPropertyValueFromBuffer(nameof(IPurchaseOrder.DateInvoices), recordIndex, "").ToDateTime(_companyFile.Culture.CultureInfo) ?? VALNEVIK.Huxley.Utilities.DateUtility.TodayForServices();
                entity.DocumentActionIntended =
                    GetDocumentAction(GetPropertyValueFromBuffer(nameof(IPurchaseOrder.DeliveryStatus), 0, ""), entity.CardId);
            }

            return entity;
        }

        protected override IPurchaseQuote ProcessLine(IPurchaseQuoteService service, ITaxLocalOnlyService<IPurchaseQuote> taxService, IPurchaseQuote entity, IPurchaseQuoteFinancialLine line, int recordIndex)
        {
            base.ProcessLine(service, taxService, entity, line, recordIndex);
            if (recordIndex == 0)
            {
                // Quotes follow the same pattern: the date occurred is set once, from the first
                // record.
                entity.DateOccurred = GetPropertyValueFromBuffer(nameof(IPurchaseQuote.DateInvoices), recordIndex, "").ToDateTime(_companyFile.Culture.CultureInfo) ?? VALNEVIK.Huxley.Utilities.DateUtility.TodayForServices();
                entity.DocumentActionIntended =
                    GetDocumentAction(GetPropertyValueFromBuffer(nameof(IPurchaseQuote.DeliveryStatus), 0, ""), entity.CardId);
            }

            return entity;
        }

        protected override T SetPropertyValue<T>(string propertyName, T entity, object line, string value, bool headerProcessed)
        {
            // nameof gives the plain string "ShippingDate", so this check also matches order and
            // quote entities.
            if (propertyName == nameof(IPurchaseEvent.ShippingDate) &&
                !headerProcessed
                && !string.IsNullOrEmpty(value))
            {
                // Before the header is processed, a non-empty shipping date is stored in
                // "PromisedDate" and the base setter is skipped. Empty values, other properties
                // and calls after the header go to the base setter.
                entity.SetPropertyValue("PromisedDate", value.ToDateTime(_companyFile.Culture.CultureInfo));
            }
            else
            {
                base.SetPropertyValue(propertyName, entity, line, value, headerProcessed);
            }
            return entity;
        }
    }
}
