// Stand-in for the presentation layer's sale registers (VALNEVIK.Huxley.Presentation.API, its sales service): the orders, quotes, invoices and
// customer returns stored in the company file, listed as the registers show them, and the back order and build-or-buy rows a sale's stock check
// fills in, and the discount row of a stored invoice or order by its id. An invoice's balance due is its amount and tax less what is paid; a return
// is an invoice with a balance below zero. Orders are listed while open (one an invoice was made from is closed). The total paid towards an order is
// its customer payment lines, in local currency, with no migrated gain or loss; the discount those took is 0 (no payment line keeps a discount). That is the presentation layer's query logic, rebuilt only as far as the sale services show it; its other
// queries are the generic service's.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.Presentation.API
{
    [RegisterProfiledType(typeof(IPresentationSalesService))]
    public class PresentationSalesService : IPresentationSalesService
    {
        private readonly IPresentationSalesService _generic;

        public PresentationSalesService(ICompanyFile companyFile)
        {
            CompanyFile = companyFile;
            _generic = (IPresentationSalesService)GenericService.Create(typeof(IPresentationSalesService), (CompanyFile)companyFile);
        }

        public ICompanyFile CompanyFile { get; private set; }

        public IApplication Application
        {
            get { return CompanyFile.Application; }
        }

        public IEnumerable<ISaleRegisterSummary> GetSaleOrderSummary(int? customerId, DateTime fromDate, DateTime toDate)
        {
            return Summaries<ISaleOrder>(o => o.CardId, o => o.DateOccurred, o => o.EventId, customerId, fromDate, toDate, open: o => o.Status == SaleOrderStatus.Open).Select(s => s.Item1).ToList();
        }

        public IEnumerable<ISaleRegisterSummary> GetSaleOrderAndQuoteSummary(int? cardId, DateTime? from, DateTime? to)
        {
            return Summaries<ISaleOrder>(o => o.CardId, o => o.DateOccurred, o => o.EventId, cardId, from, to, open: o => o.Status == SaleOrderStatus.Open)
                .Concat(Summaries<ISaleQuote>(q => q.CardId, q => q.DateOccurred, q => q.EventId, cardId, from, to))
                .Select(s => s.Item1).ToList();
        }

        public IEnumerable<ISaleRegisterSummary> GetSaleInvoiceSummary(int? customerId, DateTime? fromDate, DateTime? toDate, InvoiceStatus invoiceStatus = InvoiceStatus.All)
        {
            return Invoices(customerId, fromDate, toDate).Where(s => s.Item2 >= 0 && (invoiceStatus == InvoiceStatus.All || s.Item2 > 0)).Select(s => s.Item1).ToList();
        }

        public IEnumerable<ISaleRegisterSummary> GetSaleReturnsSummary(int? customerId)
        {
            return Invoices(customerId, null, null).Where(s => s.Item2 < 0).Select(s => s.Item1).ToList();
        }

        public IBackOrderListSummary GetBackOrderListSummary()
        {
            return GenericEntity.Create<IBackOrderListSummary>();
        }

        public IBuildOrBuySummary GetBuildOrBuySummary(int itemId, int? locationId, decimal quantity)
        {
            var summary = GenericEntity.Create<IBuildOrBuySummary>();
            summary.ItemId = itemId;
            summary.LocationId = locationId;
            summary.Quantity = quantity;
            return summary;
        }

        public ISaleDiscountSummary GetSaleEventDiscountById(int saleEventId)
        {
            return Discount<ISaleEvent>(saleEventId);
        }

        public ISaleDiscountSummary GetSaleOrderDiscountById(int saleOrderId)
        {
            return Discount<ISaleOrder>(saleOrderId);
        }

        /// <summary>The discount row of the stored sale (order) of the id, where one is stored.</summary>
        private ISaleDiscountSummary Discount<T>(int id) where T : IEntity
        {
            if (!((CompanyFile)CompanyFile).Entities(typeof(T)).Any(e => e.Id == id))
            {
                return null;
            }
            var row = GenericEntity.Create<ISaleDiscountSummary>();
            row.Id = id;
            return row;
        }

        public ICardSaleSummary GetCardSaleSummary(int cardId, DateTime? from, DateTime? to, InvoiceStatus invoiceStatus)
        {
            return _generic.GetCardSaleSummary(cardId, from, to, invoiceStatus);
        }

        public decimal GetDiscountOrderTotal(int saleOrderId)
        {
            return 0m;
        }

        public IOrderPaymentTotal GetTotalPaymentTowardsOrderInLocalWithOptionalMigratedGainLoss(int saleOrderId)
        {
            var total = GenericEntity.Create<IOrderPaymentTotal>();
            var order = ((CompanyFile)CompanyFile).Entities(typeof(ISaleOrder)).Cast<ISaleOrder>().FirstOrDefault(o => o.Id == saleOrderId);
            ((GenericEntity)(object)total).Values["Amount"] = order == null ? 0m : BusinessLayer.Services.Figures.PaidTowards((CompanyFile)CompanyFile, order);
            return total;
        }

        private IEnumerable<Tuple<ISaleRegisterSummary, decimal>> Invoices(int? cardId, DateTime? from, DateTime? to)
        {
            return Summaries<ISaleEvent>(e => e.CardId, e => e.DateOccurred, e => e.EventId, cardId, from, to,
                e => e.Amount.Value + e.EffectiveTaxAmount.Value - e.PaidToDate.Value);
        }

        private List<Tuple<ISaleRegisterSummary, decimal>> Summaries<T>(Func<T, int?> card, Func<T, DateTime> date, Func<T, string> eventId,
            int? cardId, DateTime? from, DateTime? to, Func<T, decimal> balanceDue = null, Func<T, bool> open = null) where T : IEntity
        {
            var companyFile = (CompanyFile)CompanyFile;
            var cards = companyFile.Entities(typeof(ICard)).Cast<ICard>().ToList();
            return companyFile.Entities(typeof(T)).Cast<T>()
                .Where(e => (cardId == null || card(e) == cardId) && (from == null || date(e) >= from) && (to == null || date(e) <= to) && (open == null || open(e)))
                .Select(e =>
                {
                    var summary = GenericEntity.Create<ISaleRegisterSummary>();
                    summary.Id = e.Id;
                    summary.EventId = eventId(e);
                    summary.DateOccurred = date(e);
                    summary.CustomerName = cards.Where(c => c.Id == card(e)).Select(c => c.Name).FirstOrDefault() ?? "";
                    return Tuple.Create(summary, balanceDue == null ? 0m : balanceDue(e));
                })
                .ToList();
        }
    }
}
