// Stand-in for the presentation layer's purchase registers (VALNEVIK.Huxley.Presentation.API, its purchases service): the orders, quotes, bills and
// supplier debits stored in the company file, listed as the registers show them. A bill's balance due is its amount and tax less what is paid, an
// order's its lines' amounts and tax less what is paid towards it (BusinessLayer.Services.Figures.cs); a debit is a bill with a balance below zero.
// Orders are listed and offered while open (one a bill was made from is closed). The total paid towards an order is the bill payment and settled
// debit lines of it, in local currency, with no migrated gain or loss; the discount those took is 0 (no payment line keeps a discount).
// The discount summaries (what pay bill offers and a supplier debit is applied to) are the card's bills and orders with a balance due (open)
// or none left (closed), debits left out, each with its id, type, date and balance due (and a bill's in its currency; an order's is not
// rebuilt); the event summaries for purchases are the open ones, and the closed ones where asked; by ids, the bills (orders) of those ids.
// That is the presentation layer's query logic, rebuilt only as far as the purchase services show it.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.Presentation.API
{
    [RegisterProfiledType(typeof(IPresentationPurchasesService))]
    public class PresentationPurchasesService : IPresentationPurchasesService
    {
        public PresentationPurchasesService(ICompanyFile companyFile)
        {
            CompanyFile = companyFile;
        }

        public ICompanyFile CompanyFile { get; private set; }

        public IApplication Application
        {
            get { return CompanyFile.Application; }
        }

        public IEnumerable<IPurchaseRegisterSummary> GetPurchaseOrderAndQuoteSummary(int cardId, DateTime? from = null, DateTime? to = null)
        {
            return GetPurchaseOrderSummary(cardId, from, to).Concat(GetPurchaseQuoteSummary(cardId, from, to)).ToList();
        }

        public IEnumerable<IPurchaseRegisterSummary> GetPurchaseOrderSummary(int? cardId, DateTime? from, DateTime? to)
        {
            return Summaries<IPurchaseOrder>(PurchaseRegisterType.PurchaseOrder, o => o.CardId, o => o.DateOccurred, o => BusinessLayer.Services.Figures.BalanceDue((CompanyFile)CompanyFile, o), cardId, from, to,
                o => o.Status == PurchaseOrderStatus.Open);
        }

        public IEnumerable<IPurchaseRegisterSummary> GetPurchaseQuoteSummary(int? cardId, DateTime? from, DateTime? to)
        {
            return Summaries<IPurchaseQuote>(PurchaseRegisterType.PurchaseQuote, q => q.CardId, q => q.DateOccurred, q => 0m, cardId, from, to);
        }

        public IEnumerable<IPurchaseRegisterSummary> GetPurchaseInvoiceSummary(int? cardId, DateTime? from, DateTime? to, InvoiceStatus status = InvoiceStatus.All)
        {
            return Bills(cardId, from, to).Where(b => b.BalanceDue >= 0 && (status == InvoiceStatus.All || b.BalanceDue > 0)).ToList();
        }

        public IEnumerable<IPurchaseRegisterSummary> GetPurchaseReturnsSummary(int? cardId = null)
        {
            return Bills(cardId, null, null).Where(b => b.BalanceDue < 0).ToList();
        }

        public IOrderPaymentTotal GetTotalPaymentTowardsOrderInLocalWithOptionalMigratedGainLoss(int orderId)
        {
            var total = GenericEntity.Create<IOrderPaymentTotal>();
            var order = ((CompanyFile)CompanyFile).Entities(typeof(IPurchaseOrder)).Cast<IPurchaseOrder>().FirstOrDefault(o => o.Id == orderId);
            ((GenericEntity)(object)total).Values["Amount"] = order == null ? 0m : BusinessLayer.Services.Figures.PaidTowards((CompanyFile)CompanyFile, order);
            return total;
        }

        public decimal GetDiscountOrderTotal(int orderId)
        {
            return 0m;
        }

        public IEnumerable<IBaseBusinessEventSummary> GetEventSummariesForPurchases(int cardId, bool includeClosedLines)
        {
            return GetPurchaseOpenDiscount(cardId).Concat(includeClosedLines ? GetPurchaseClosedDiscount(cardId) : new List<IPurchaseDiscountSummary>()).ToList();
        }

        public decimal GetOutStandingAmount(int cardId)
        {
            return GetPurchaseInvoiceSummary(cardId, null, null).Sum(b => b.BalanceDue);
        }

        public decimal GetAmountDue(int cardId)
        {
            return GetOutStandingAmount(cardId);
        }

        public IEnumerable<IPurchaseDiscountSummary> GetPurchaseOpenDiscount(int cardId)
        {
            return Discounts().Where(d => d.Item1 == cardId && d.Item2.BalanceDue > 0m).Select(d => d.Item2).ToList();
        }

        public IEnumerable<IPurchaseDiscountSummary> GetPurchaseClosedDiscount(int cardId)
        {
            return Discounts().Where(d => d.Item1 == cardId && d.Item2.BalanceDue == 0m).Select(d => d.Item2).ToList();
        }

        public IEnumerable<IPurchaseDiscountSummary> GetPurchaseOpenDiscountEvents(int cardId)
        {
            return GetPurchaseOpenDiscount(cardId).Where(d => d.PurchaseType == PurchaseRegisterType.PurchaseEvent).ToList();
        }

        public IPurchaseDiscountSummary GetPurchaseEventDiscountById(int id)
        {
            return GetPurchaseEventDiscountByIds(new List<int?> { id }).FirstOrDefault();
        }

        public IEnumerable<IPurchaseDiscountSummary> GetPurchaseEventDiscountByIds(List<int?> ids)
        {
            return Discounts().Select(d => d.Item2).Where(d => d.PurchaseType == PurchaseRegisterType.PurchaseEvent && ids.Contains(d.Id)).ToList();
        }

        public IEnumerable<IPurchaseDiscountSummary> GetPurchaseOrderDiscountByIds(List<int?> ids)
        {
            return Discounts().Select(d => d.Item2).Where(d => d.PurchaseType == PurchaseRegisterType.PurchaseOrder && ids.Contains(d.Id)).ToList();
        }

        /// <summary>The stored bills (debits left out) and orders, each with its card and its discount summary: id, type, date and balance due.</summary>
        private List<Tuple<int?, IPurchaseDiscountSummary>> Discounts()
        {
            var file = (CompanyFile)CompanyFile;
            return file.Entities(typeof(IPurchaseEvent)).Cast<IPurchaseEvent>().Where(b => BusinessLayer.Services.Figures.BalanceDue(b) >= 0m)
                .Select(b => Tuple.Create(b.CardId, Discount(b, PurchaseRegisterType.PurchaseEvent, b.DateOccurred, BusinessLayer.Services.Figures.BalanceDue(b),
                    b.AmountForeign.GetValueOrDefault() + b.EffectiveTaxAmountForeign - b.PaidToDateForeign)))
                .Concat(file.Entities(typeof(IPurchaseOrder)).Cast<IPurchaseOrder>().Where(o => o.Status == PurchaseOrderStatus.Open)
                    .Select(o => Tuple.Create(o.CardId, Discount(o, PurchaseRegisterType.PurchaseOrder, o.DateOccurred, BusinessLayer.Services.Figures.BalanceDue(file, o), 0m))))
                .ToList();
        }

        private static IPurchaseDiscountSummary Discount(IEntity purchase, PurchaseRegisterType type, DateTime date, decimal balanceDue, decimal balanceDueForeign)
        {
            var summary = GenericEntity.Create<IPurchaseDiscountSummary>();
            (summary.Id, summary.PurchaseType, summary.DateOccurred, summary.BalanceDue, summary.BalanceDueForeign) = (purchase.Id, type, date, balanceDue, balanceDueForeign);
            return summary;
        }

        private IEnumerable<IPurchaseRegisterSummary> Bills(int? cardId, DateTime? from, DateTime? to)
        {
            return Summaries<IPurchaseEvent>(PurchaseRegisterType.PurchaseEvent, b => b.CardId, b => b.DateOccurred,
                b => b.Amount.Value + b.EffectiveTaxAmount.Value - b.PaidToDate.Value, cardId, from, to);
        }

        private List<IPurchaseRegisterSummary> Summaries<T>(PurchaseRegisterType type, Func<T, int?> card, Func<T, DateTime> date, Func<T, decimal> balanceDue,
            int? cardId, DateTime? from, DateTime? to, Func<T, bool> open = null) where T : IEntity
        {
            return ((CompanyFile)CompanyFile).Entities(typeof(T)).Cast<T>()
                .Where(e => (cardId == null || card(e) == cardId) && (from == null || date(e) >= from) && (to == null || date(e) <= to) && (open == null || open(e)))
                .Select(e =>
                {
                    var summary = GenericEntity.Create<IPurchaseRegisterSummary>();
                    summary.Id = e.Id;
                    summary.PurchaseType = type;
                    summary.CardId = card(e);
                    summary.DateOccurred = date(e);
                    summary.BalanceDue = balanceDue(e);
                    return summary;
                })
                .ToList();
        }
    }
}
