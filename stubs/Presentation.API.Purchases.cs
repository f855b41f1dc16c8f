// Stand-in for the presentation layer's purchase registers (VALNEVIK.Huxley.Presentation.API, its purchases service): the orders, quotes, bills and
// supplier debits stored in the company file, listed as the registers show them. A bill's balance due is its amount and tax less what is paid, an
// order's its lines' amounts and tax less what is paid towards it (BusinessLayer.Services.Figures.cs); a debit is a bill with a balance below zero.
// That is the presentation layer's query logic, rebuilt only as far as the purchase jobs show it; the discount and event summaries are not rebuilt
// and are empty.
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
            return Summaries<IPurchaseOrder>(PurchaseRegisterType.PurchaseOrder, o => o.CardId, o => o.DateOccurred, o => BusinessLayer.Services.Figures.BalanceDue((CompanyFile)CompanyFile, o), cardId, from, to);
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
            return GenericEntity.Create<IOrderPaymentTotal>();
        }

        public decimal GetDiscountOrderTotal(int orderId)
        {
            return 0m;
        }

        public IEnumerable<IBaseBusinessEventSummary> GetEventSummariesForPurchases(int cardId, bool includeClosedLines)
        {
            return new List<IBaseBusinessEventSummary>();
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
            return new List<IPurchaseDiscountSummary>();
        }

        public IEnumerable<IPurchaseDiscountSummary> GetPurchaseClosedDiscount(int cardId)
        {
            return new List<IPurchaseDiscountSummary>();
        }

        public IEnumerable<IPurchaseDiscountSummary> GetPurchaseOpenDiscountEvents(int cardId)
        {
            return new List<IPurchaseDiscountSummary>();
        }

        public IPurchaseDiscountSummary GetPurchaseEventDiscountById(int id)
        {
            return null;
        }

        public IEnumerable<IPurchaseDiscountSummary> GetPurchaseEventDiscountByIds(List<int?> ids)
        {
            return new List<IPurchaseDiscountSummary>();
        }

        public IEnumerable<IPurchaseDiscountSummary> GetPurchaseOrderDiscountByIds(List<int?> ids)
        {
            return new List<IPurchaseDiscountSummary>();
        }

        private IEnumerable<IPurchaseRegisterSummary> Bills(int? cardId, DateTime? from, DateTime? to)
        {
            return Summaries<IPurchaseEvent>(PurchaseRegisterType.PurchaseEvent, b => b.CardId, b => b.DateOccurred,
                b => b.Amount.Value + b.EffectiveTaxAmount.Value - b.PaidToDate.Value, cardId, from, to);
        }

        private List<IPurchaseRegisterSummary> Summaries<T>(PurchaseRegisterType type, Func<T, int?> card, Func<T, DateTime> date, Func<T, decimal> balanceDue,
            int? cardId, DateTime? from, DateTime? to) where T : IEntity
        {
            return ((CompanyFile)CompanyFile).Entities(typeof(T)).Cast<T>()
                .Where(e => (cardId == null || card(e) == cardId) && (from == null || date(e) >= from) && (to == null || date(e) <= to))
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
