// Stand-in for the business layer's services (VALNEVIK.Huxley.BusinessLayer.Services), its figures: what the presentation layer's lists, balances
// and reports, the inventory pool and the account budgets answer, computed from the company file's store in their plainest form:
// - a sale's or bill's balance due is its amount and tax less what is paid; a purchase order's is its lines' amounts and their tax (SetTax leaves
//   a line's amount before tax, whatever the order's IsTaxInclusiveOnScreen says) less the bill payment and settled debit lines paid towards it;
//   what was paid towards a sale order is its customer payment lines (all in local currency);
// - a document falls due on its own due date (a sale's, where set), else its date plus its credit terms' days to pay; its early payment discount
//   (where its terms give one) ends its date plus the terms' discount days;
// - an account's activity is the stored journal lines on it, each counted on the account's side (a debit adds to an asset, cost of sales or
//   expense account, a credit to the others); its balance is its opening balance and all its activity; its reconciled total the activity of its
//   cleared lines;
// - an item's stock moves by its inventory adjustments, builds, bill item lines and items received (their units and amounts come in) and its sale
//   item lines (their units go out at the average cost of what came in); the inventory pool's figures "for purchases and adjustments" count those
//   two only (items received among the purchases);
// - the account budgets of a date range are those of its months.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    /// <summary>The figures of the company file's store that lists, balances and reports show.</summary>
    public static class Figures
    {
        public static decimal BalanceDue(ISaleEvent sale)
        {
            return sale.Amount.Value + sale.EffectiveTaxAmount.Value - sale.PaidToDate.Value;
        }

        public static decimal BalanceDue(IPurchaseEvent bill)
        {
            return bill.Amount.Value + bill.EffectiveTaxAmount.Value - bill.PaidToDate.Value;
        }

        public static decimal BalanceDue(CompanyFile file, IPurchaseOrder order)
        {
            return order.Lines.Sum(l => l.Amount.Value + (l.TaxTransaction == null ? 0m : l.TaxTransaction.EffectiveTaxAmount.Value)) - PaidTowards(file, order);
        }

        /// <summary>What the stored bill payments and settled debits paid towards the order, in local currency.</summary>
        public static decimal PaidTowards(CompanyFile file, IPurchaseOrder order)
        {
            return Stored<IPayBillEvent>(file).SelectMany(p => p.Lines).OfType<IPayBillToPurchaseOrderLine>().Where(l => l.PurchaseOrderId == order.Id).Sum(l => l.Amount.Value) +
                   Stored<ISettlePurchaseReturnEvent>(file).SelectMany(s => s.Lines).OfType<ISettlePurchaseReturnToPurchaseOrderLine>().Where(l => l.PurchaseOrderId == order.Id).Sum(l => l.Amount.Value);
        }

        /// <summary>What the stored customer payments paid towards the sale order, in local currency.</summary>
        public static decimal PaidTowards(CompanyFile file, ISaleOrder order)
        {
            return Stored<IReceivePaymentEvent>(file).SelectMany(p => p.Lines).OfType<IReceivePaymentToSaleOrderLine>().Where(l => l.SaleOrderId == order.Id).Sum(l => l.Amount.Value);
        }

        /// <summary>A line's total: an item line's TotalAmount (what the item imports write), else its Amount.</summary>
        public static decimal LineAmount(object line)
        {
            var total = Property(line, "TotalAmount") as IMutableAmount;
            return total != null && total.Value != 0m ? total.Value : ((IMutableAmount)Property(line, "Amount")).Value;
        }

        public static DateTime DueDate(DateTime occurred, ITerm terms, DateTime? own = null)
        {
            var credit = terms as ICreditTerms;
            return own.HasValue && own.Value != default(DateTime) ? own.Value : occurred.AddDays(credit == null ? 0 : credit.NumberOfDaysForBalanceDue);
        }

        public static DateTime? DiscountEnds(DateTime occurred, ITerm terms)
        {
            var credit = terms as ICreditTerms;
            return credit != null && credit.DiscountForEarlyPayment > 0 ? occurred.AddDays(credit.NumberOfDaysForDiscount) : (DateTime?)null;
        }

        /// <summary>Whether a date falls on or between the days given (either may be open).</summary>
        public static bool Within(DateTime? date, DateTime? from, DateTime? to)
        {
            return (from == null || date?.Date >= from.Value.Date) && (to == null || date?.Date <= to.Value.Date);
        }

        /// <summary>The stored journal lines (with their transactions) on the account (any, when none is given) of transactions dated within the days given.</summary>
        public static IEnumerable<Tuple<IJournalTransaction, IJournalLine>> JournalLines(CompanyFile file, int? accountId, DateTime? from = null, DateTime? to = null)
        {
            return Stored<IJournalTransaction>(file).Where(t => Within(t.DateOccurred, from, to))
                .SelectMany(t => t.JournalLines.Where(l => accountId == null || l.AccountId == accountId).Select(l => Tuple.Create(t, l))).ToList();
        }

        public static decimal AccountActivity(CompanyFile file, int accountId, DateTime? from = null, DateTime? to = null, bool clearedOnly = false)
        {
            var creditSide = CreditSide(Stored<IAccount>(file).FirstOrDefault(a => a.Id == accountId));
            return JournalLines(file, accountId, from, to).Where(l => !clearedOnly || l.Item2.Cleared).Sum(l => l.Item2.IsCredit == creditSide ? l.Item2.Amount.Value : -l.Item2.Amount.Value);
        }

        /// <summary>Whether the account keeps its balance on the credit side: a liability, equity or income account.</summary>
        public static bool CreditSide(IAccount account)
        {
            return account != null && (account.AccountType == AccountType.Liability || account.AccountType == AccountType.Equity ||
                                       account.AccountType == AccountType.Income || account.AccountType == AccountType.OtherIncome);
        }

        public static decimal AccountBalance(CompanyFile file, int accountId)
        {
            var account = Stored<IAccount>(file).FirstOrDefault(a => a.Id == accountId);
            return (account == null ? 0m : account.OpeningBalance.Value) + AccountActivity(file, accountId);
        }

        /// <summary>
        /// The movements of an item's stock (at a location, where one is given: a movement that names none is at any) up to a day (all, when none is): adjustments, builds and bill item lines bring their
        /// units and amounts in, sale item lines take their units out (their value is the average cost of what came in, see <see cref="Valued"/>).
        /// </summary>
        public static List<StockMovement> Movements(CompanyFile file, int itemId, DateTime? upTo = null, int? locationId = null)
        {
            var movements = Stored<IInventoryAdjustmentEvent>(file).SelectMany(e => e.Lines.Select(l => new StockMovement(StockMovementKind.Adjustment, e.Id, e.DateOccurred, l.ItemId, l.LocationId, l.UnitCount ?? 0m, l.TotalAmount ?? 0m)))
                .Concat(Stored<IBuildItemEvent>(file).SelectMany(e => e.Lines.Select(l => new StockMovement(StockMovementKind.Build, e.Id, e.DateOccurred, l.ItemId, l.LocationId, l.UnitCount ?? 0m, l.Amount ?? 0m))))
                .Concat(Stored<IPurchaseEvent>(file).SelectMany(e => e.Lines.OfType<IPurchaseEventItemLine>().Select(l => new StockMovement(StockMovementKind.Purchase, e.Id, e.DateOccurred, l.ItemId, l.LocationId, l.UnitCount, LineAmount(l)))))
                .Concat(Stored<IReceiveItemEvent>(file).SelectMany(e => e.Lines.Select(l => new StockMovement(StockMovementKind.Purchase, e.Id, e.DateOccurred, l.ItemId, l.LocationId, l.UnitCount, l.Amount.Value))))
                .Concat(Stored<ISaleEvent>(file).SelectMany(e => e.Lines.OfType<ISaleEventItemLine>().Select(l => new StockMovement(StockMovementKind.Sale, e.Id, e.DateOccurred, l.ItemId, l.LocationId, -l.UnitCount, null))));
            return movements.Where(m => m.ItemId == itemId && (locationId == null || m.LocationId == null || m.LocationId == locationId) && Within(m.Date, null, upTo)).OrderBy(m => m.Date).ToList();
        }

        /// <summary>The movements with the value of each sale: its units at the average cost of all that came in.</summary>
        public static List<StockMovement> Valued(List<StockMovement> movements)
        {
            var cameIn = movements.Where(m => m.Amount != null).ToList();
            var units = cameIn.Sum(m => m.Units);
            var averageCost = units == 0m ? 0m : cameIn.Sum(m => m.Amount.Value) / units;
            return movements.Select(m => m.Amount != null ? m : new StockMovement(m.Kind, m.EventId, m.Date, m.ItemId, m.LocationId, m.Units, decimal.Round(m.Units * averageCost, 2))).ToList();
        }

        public static double OnHand(List<StockMovement> movements)
        {
            return (double)movements.Sum(m => m.Units);
        }

        public static decimal Value(List<StockMovement> movements)
        {
            return Valued(movements).Sum(m => m.Amount.Value);
        }

        public static IEnumerable<T> Stored<T>(CompanyFile file)
        {
            return file.Entities(typeof(T)).Cast<T>();
        }

        private static object Property(object instance, string name)
        {
            var property = instance.GetType().GetInterfaces().Select(i => i.GetProperty(name)).FirstOrDefault(p => p != null);
            return property == null ? null : property.GetValue(instance);
        }
    }

    public enum StockMovementKind
    {
        Adjustment,
        Build,
        Purchase,
        Sale
    }

    /// <summary>A movement of an item's stock: the transaction, its date, the units (negative going out) and their value (none yet for a sale).</summary>
    public class StockMovement
    {
        public StockMovement(StockMovementKind kind, int eventId, DateTime date, int? itemId, int? locationId, decimal units, decimal? amount)
        {
            Kind = kind;
            EventId = eventId;
            Date = date;
            ItemId = itemId;
            LocationId = locationId;
            Units = units;
            Amount = amount;
        }

        public StockMovementKind Kind { get; private set; }
        public int EventId { get; private set; }
        public DateTime Date { get; private set; }
        public int? ItemId { get; private set; }
        public int? LocationId { get; private set; }
        public decimal Units { get; private set; }
        public decimal? Amount { get; private set; }
    }

    /// <summary>An item's quantity and value on hand, from its stored movements; its other members are the generic service's.</summary>
    public class InventoryPoolService : GenericService
    {
        protected override object Invoke(MethodInfo method, object[] args)
        {
            switch (method.Name)
            {
                case "GetQuantityOnHandForPurchasesAndAdjustments":
                    return Figures.OnHand(PurchasesAndAdjustments((int)args[0]));
                case "GetCurrentValueOnHandForPurchasesAndAdjustments":
                    return Figures.Value(PurchasesAndAdjustments((int)args[0]));
                case "GetQuantityOnHandByItemAndLocation":
                    return (decimal)Figures.OnHand(Figures.Movements(CompanyFile, (int)args[0], null, (int?)args[1]));
                default:
                    return base.Invoke(method, args);
            }
        }

        private List<StockMovement> PurchasesAndAdjustments(int itemId)
        {
            return Figures.Movements(CompanyFile, itemId).Where(m => m.Kind == StockMovementKind.Purchase || m.Kind == StockMovementKind.Adjustment).ToList();
        }
    }

    /// <summary>The account budgets of the months of a date range (GetAll...ItemsByDateRange(fromYear, fromMonth, toYear, toMonth)); its other members are the generic service's.</summary>
    public class AccountBudgetService : GenericService
    {
        protected override object Invoke(MethodInfo method, object[] args)
        {
            var found = base.Invoke(method, args);
            if (!method.Name.EndsWith("ByDateRange", StringComparison.Ordinal) || args.Length != 4)
            {
                return found;
            }
            var from = (int)args[0] * 12 + (int)args[1];
            var to = (int)args[2] * 12 + (int)args[3];
            return ((IEnumerable)found).Cast<IAccountBudget>().Where(b => b.Key != null && b.Key.Year * 12 + b.Key.Month >= from && b.Key.Year * 12 + b.Key.Month <= to).ToList();
        }
    }
}
