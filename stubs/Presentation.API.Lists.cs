// Stand-in for the presentation layer's list queries (VALNEVIK.Huxley.Presentation.API): its lists, banking and to do list, print and email, time
// billing, inventory, accounts, card file and lookup services. Each is the generic service, but for the queries below, which project the company
// file's stored entities by what their names and parameters say: a row is a stored entity's summary (its id, and its properties of the same names),
// found by the filters handed in; the figures (balances due, due dates, stock, account balances) are the business layer's
// (BusinessLayer.Services.Figures.cs). The rules:
// - lists: the categories, tax codes, jobs, comments, payment methods, referral sources, shipping methods and activities are the stored ones of their
//   kind; the accounts (of the type asked, all for All; of the balance sheet: asset to equity; of profit and loss: income on) each with its current
//   balance, and an account is on the credit side when it is a liability, equity or income account; a customer's jobs are those of its card;
// - banking: an account's bank register is the transactions with lines on it within the dates; a template's schedules are those with an action that
//   creates from it; an account's unreconciled lines are its stored journal lines not cleared, of transactions dated up to the statement date (within
//   the dates of a bank feed's filter); a business event is reconciled when a line of its journal transaction is cleared; the transaction journal
//   finds the lines by account, dates, journal type, event numbers, amounts and memo;
// - recurring transactions: a schedule is of sales or of purchases as the transactions its actions create (or prompt for) are;
// - to do list: the open sales and bills are those with a balance due, at their due dates; the expiring discounts are the open bills whose early
//   payment discount has not ended yet, at the day it ends; the open sale and purchase orders at their promised dates; the stock alerts are the
//   inventoried items with less on hand than their restocking level; the contact alerts are the contact logs whose recontact date has come;
// - print and email: a document is to be printed (emailed) when the action intended for it prints (emails) it; the purchase type All lists every
//   purchase of the list, Print and Email only those also intended to be printed or emailed; a sale is of the type of its lines (item, professional,
//   time billing, else service); statements go to the customers with open sales (of invoices) or with any sales (of activities); receipts are the
//   cash receipts and customer payments, to print those not yet printed, to email those not yet emailed (printing and emailing records it on the
//   stored documents: Services.API.EntityServices.cs), so each list follows the stored state; advices are the stored payments (bill payments,
//   refunds, spend money of the screen named) found by card, cheque numbers, the card's custom list values, dates and whether printed (cards keep no
//   identifiers here: that filter finds every card);
// - time billing: an activity slip is in progress while it has units left to bill (its units and adjustment less those billed), else completed;
// - inventory: on hand and value are the item's stock movements (to the day given), which the item register lists; set item prices lists the sold
//   items at their selling price; auto-build lists the items that have a build list, and the lines of a build are the build list lines of the
//   items handed in, going out (negative quantities) each at its item's average cost, and the item built coming in (one unit at the cost of its
//   components), each from its item's default sell location; the count sheet is the inventoried items; the item list finds
//   items by name or description, supplier item number and primary supplier's name (each a part, in any case; the item type names no kinds to filter
//   by); an item's locations are the stored locations; on order (committed) is the units of the item's lines on open purchase (sale) orders; an item
//   has sales (purchases) where a stored sale (bill) has an item line of it;
// - reportable payments: the bills and purchase orders of the suppliers who report taxable payments;
// - card file: the aged analysis is the customer's sales (the supplier's bills) dated up to the day with a balance due, by the days past their due
//   date (past their date, without transaction terms); the card summaries are the stored cards; a customer's selling details are its card's;
// - lookups: the card lookups (all, by id, the suppliers', the employees', those of contacts and employee cards) are the stored cards; the contact
//   log, payment method, employment classification, location, item, account (the detail accounts of the sub types asked, or linked to a bank feed)
//   and currency lookups are the stored ones of their kind; those of another set type are the stored lookups named after it; the customers' total
//   balance is their sales' balance due.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Events;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Presentation.PresentationEntities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Services;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.PresentationDomain.PresentationEntities;

namespace VALNEVIK.Huxley.Presentation.API
{
    /// <summary>A presentation service whose public members answer the contract's members of the same name and parameters; its other members are the generic service's.</summary>
    public abstract class PresentationQueryService : GenericService
    {
        protected override object Invoke(MethodInfo method, object[] args)
        {
            var own = GetType().BaseType.GetMethod(method.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly, null,
                method.GetParameters().Select(p => p.ParameterType).ToArray(), null);
            return own == null ? base.Invoke(method, args) : own.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        protected IEnumerable<T> Stored<T>()
        {
            return Figures.Stored<T>(CompanyFile);
        }

        protected DateTime Today
        {
            get { return (CompanyFile.Application.ClientTime ?? DateTime.Now).Date; }
        }

        /// <summary>A summary of the stored entity: its id and its properties of the same names.</summary>
        protected static T Summary<T>(IEntity source) where T : IEntity
        {
            var summary = GenericEntity.Create<T>();
            var sources = source.GetType().GetInterfaces().SelectMany(t => t.GetProperties()).ToList();
            foreach (var property in typeof(T).GetInterfaces().Append(typeof(T)).SelectMany(t => t.GetProperties()).Where(p => p.CanWrite))
            {
                var from = sources.FirstOrDefault(p => p.Name == property.Name && property.PropertyType.IsAssignableFrom(p.PropertyType));
                if (from != null)
                {
                    property.SetValue(summary, from.GetValue(source));
                }
            }
            summary.Id = source.Id;
            return summary;
        }

        /// <summary>The stored entities of a kind, each as a row of the list: its summary.</summary>
        protected List<TRow> Rows<TEntity, TRow>() where TEntity : IEntity where TRow : IEntity
        {
            return Stored<TEntity>().Select(e => Summary<TRow>(e)).ToList();
        }

        /// <summary>Whether a text holds the part asked for, in any case (any text, where none is asked for).</summary>
        protected static bool Has(string text, string part)
        {
            return string.IsNullOrEmpty(part) || (text ?? string.Empty).IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>A card's name as the lists show it: an individual's last and first names, else the company's name.</summary>
        protected static string CardName(ICard card)
        {
            return card.IsIndividual ? card.Name + ", " + card.Name2 : card.CompanyName;
        }

        /// <summary>Whether a number (an event's, a cheque's) is from one number to another (either may be open).</summary>
        protected static bool InRange(string number, string from, string to)
        {
            return (string.IsNullOrEmpty(from) || string.CompareOrdinal(number ?? string.Empty, from) >= 0) && (string.IsNullOrEmpty(to) || string.CompareOrdinal(number ?? string.Empty, to) <= 0);
        }
    }

    public class PresentationService : PresentationQueryService
    {
        public IEnumerable<IReconcileTransactionJournalLineSummary> GetUnreconciledJournalTransactions(IReconcileAccountsFilter filter)
        {
            return Unreconciled(filter.AccountId, null, filter.StatementDate).Select(l =>
            {
                var summary = Summary<IReconcileTransactionJournalLineSummary>(l.Item2);
                summary.JournalLineId = l.Item2.Id;
                summary.JournalParent.JournalTransactionId = l.Item1.Id;
                return summary;
            }).ToList();
        }

        public IEnumerable<IBankFeedsFindTransactionJournalLineSummary> GetUnreconciledJournalTransactions(IBankFeedsFindTransactionFilter filter)
        {
            return Unreconciled(filter?.AccountId, filter?.DateFrom, filter?.DateTo).Select(l =>
            {
                var summary = Summary<IBankFeedsFindTransactionJournalLineSummary>(l.Item2);
                summary.JournalTransactionId = l.Item1.Id;
                summary.DateOccurred = l.Item1.DateOccurred;
                summary.Amount = l.Item2.Amount.Value;
                return summary;
            }).ToList();
        }

        public IEnumerable<IFindTransactionDebitCredit> FindTransactionsByAccount(int? accountId, DateTime? dateFrom, DateTime? dateTo, SourceJournalType? sourceJournalType,
            string eventIdFrom, string eventIdTo, decimal? amountFrom, decimal? amountTo, string memo, Period13Options period13Options)
        {
            return Figures.JournalLines(CompanyFile, accountId, dateFrom, dateTo)
                .Where(l => (sourceJournalType == null || l.Item1.SourceJournalType == sourceJournalType) && InRange(l.Item1.EventIdentifier, eventIdFrom, eventIdTo) &&
                            (amountFrom == null || l.Item2.Amount.Value >= amountFrom) && (amountTo == null || l.Item2.Amount.Value <= amountTo) &&
                            (string.IsNullOrEmpty(memo) || (l.Item1.Memo ?? string.Empty).IndexOf(memo, StringComparison.OrdinalIgnoreCase) >= 0))
                .Select(l =>
                {
                    var row = Summary<IFindTransactionDebitCredit>(l.Item1);
                    row.Id = l.Item2.Id;
                    row.JournalTransactionId = l.Item1.Id;
                    row.AccountId = l.Item2.AccountId;
                    row.EventId = l.Item1.EventIdentifier;
                    row.Debit = l.Item2.IsCredit ? 0m : l.Item2.Amount.Value;
                    row.Credit = l.Item2.IsCredit ? l.Item2.Amount.Value : 0m;
                    return row;
                }).ToList();
        }

        public BusinessEventApprovedReconciledStatus GetBusinessEventApprovedReconciledStatus(int businessEventId)
        {
            return Stored<IJournalTransaction>().Any(t => t.EventId == businessEventId && t.JournalLines.Any(l => l.Cleared))
                ? BusinessEventApprovedReconciledStatus.Reconciled : BusinessEventApprovedReconciledStatus.None;
        }

        public IEnumerable<IScheduleList> GetRecurringTransactions()
        {
            return Schedules(kind => true);
        }

        public IEnumerable<IScheduleList> GetRecurringTransactionsExceptSalesPurchases()
        {
            return Schedules(kind => kind == null);
        }

        public IEnumerable<IScheduleList> GetRecurringSales()
        {
            return Schedules(kind => kind == "Sale");
        }

        public IEnumerable<IScheduleList> GetRecurringPurchases()
        {
            return Schedules(kind => kind == "Purchase");
        }

        public IEnumerable<IOpenSaleList> GetOpenSaleEvents()
        {
            return Stored<ISaleEvent>().Where(s => Figures.BalanceDue(s) != 0m).Select(s =>
            {
                var row = Summary<IOpenSaleList>(s);
                row.DueDate = Figures.DueDate(s.DateOccurred, s.CreditTerms, s.DueDate);
                return row;
            }).ToList();
        }

        public IEnumerable<IOpenPurchaseList> GetOpenPurchaseEvents()
        {
            return OpenBills(b => Figures.DueDate(b.DateOccurred, b.CreditTerms));
        }

        public IEnumerable<IOpenPurchaseList> GetExpiringDiscounts()
        {
            return OpenBills(b => Figures.DiscountEnds(b.DateOccurred, b.CreditTerms)).Where(b => b.DueDate >= Today).ToList();
        }

        public IEnumerable<ISaleOrderList> GetSaleOrders()
        {
            return Stored<ISaleOrder>().Where(o => o.Status == SaleOrderStatus.Open).Select(Summary<ISaleOrderList>).ToList();
        }

        public IEnumerable<IPurchaseOrderList> GetPurchaseOrders()
        {
            return Stored<IPurchaseOrder>().Where(o => o.Status == PurchaseOrderStatus.Open).Select(Summary<IPurchaseOrderList>).ToList();
        }

        public IEnumerable<IStockAlertList> GetStockAlert()
        {
            return Stored<IItem>().Where(i => i.IsInventoried && Figures.OnHand(Figures.Movements(CompanyFile, i.Id)) < i.InventoriedItem.MinimumLevelForReinventoryAlert).Select(i =>
            {
                var row = Summary<IStockAlertList>(i);
                row.Name = i.ItemName;
                return row;
            }).ToList();
        }

        public IEnumerable<IContactAlertList> GetContactAlert()
        {
            return Stored<IContactLog>().Where(l => l.NextContactDate.HasValue && l.NextContactDate.Value.Date <= Today).Select(l =>
            {
                var row = Summary<IContactAlertList>(l);
                row.RecontactDate = l.NextContactDate;
                return row;
            }).ToList();
        }

        public IEnumerable<ICategorySummary> GetCategorySummary()
        {
            return Rows<ICategory, ICategorySummary>();
        }

        public IEnumerable<ITaxCodeSummary> GetTaxCodeSummary()
        {
            return Rows<ITaxCode, ITaxCodeSummary>();
        }

        public IEnumerable<IJobSummary> GetJobSummary()
        {
            return Rows<IJob, IJobSummary>();
        }

        public IEnumerable<ICommentSummary> GetCommentSummary()
        {
            return Rows<IComment, ICommentSummary>();
        }

        public IEnumerable<IPaymentMethodSummary> GetPaymentMethodSummary()
        {
            return Rows<IPaymentMethod, IPaymentMethodSummary>();
        }

        public IEnumerable<IReferralSourceSummary> GetReferralSourceSummary()
        {
            return Rows<IReferralSource, IReferralSourceSummary>();
        }

        public IEnumerable<IShippingMethodSummary> GetShippingMethodSummary()
        {
            return Rows<IShippingMethod, IShippingMethodSummary>();
        }

        public IEnumerable<ICardJobSummary> GetCardJobs(int cardId)
        {
            return Stored<IJob>().Where(j => j.CustomerCardId == cardId).Select(Summary<ICardJobSummary>).ToList();
        }

        public IEnumerable<IAccountSummary> GetAccountSummary()
        {
            return Stored<IAccount>().Select(a =>
            {
                var row = Summary<IAccountSummary>(a);
                row.IsCredit = Figures.CreditSide(a);
                return row;
            }).ToList();
        }

        public IEnumerable<IBankRegisterSummary> GetBankRegisterSummary(int accountId, DateTime fromDate, DateTime toDate)
        {
            return Figures.JournalLines(CompanyFile, accountId, fromDate, toDate).Select(l => l.Item1).Distinct().Select(t =>
            {
                var row = Summary<IBankRegisterSummary>(t);
                row.AccountId = accountId;
                return row;
            }).ToList();
        }

        public IEnumerable<IScheduleSummary> GetSchedulesByEventTemplateId(int templateId)
        {
            return SchedulesOf(templateId);
        }

        public IEnumerable<IScheduleSummary> GetSchedulesByPurchaseOrderTemplateId(int templateId)
        {
            return SchedulesOf(templateId);
        }

        public IEnumerable<IScheduleSummary> GetSchedulesByPurchaseQuoteTemplateId(int templateId)
        {
            return SchedulesOf(templateId);
        }

        public IEnumerable<IScheduleSummary> GetSchedulesBySaleOrderTemplateId(int templateId)
        {
            return SchedulesOf(templateId);
        }

        public IEnumerable<IScheduleSummary> GetSchedulesBySaleQuoteTemplateId(int templateId)
        {
            return SchedulesOf(templateId);
        }

        public IEnumerable<IScheduleSummary> GetSchedulesByTransferMoneyTemplateId(int templateId)
        {
            return SchedulesOf(templateId);
        }

        /// <summary>The stored schedules with an action that creates a transaction from the template (of whatever kind: ids are the file's own).</summary>
        private List<IScheduleSummary> SchedulesOf(int templateId)
        {
            var actions = Stored<ICreateFromTemplateAction>().Where(a => a.TemplateId == templateId).Select(a => a.Id).ToList();
            return Stored<ISchedule>().Where(s => s.Actions.Any(actions.Contains)).Select(s =>
            {
                var row = Summary<IScheduleSummary>(s);
                row.TemplateId = templateId;
                return row;
            }).ToList();
        }

        private IEnumerable<Tuple<IJournalTransaction, IJournalLine>> Unreconciled(int? accountId, DateTime? from, DateTime? to)
        {
            return Figures.JournalLines(CompanyFile, accountId, from, to).Where(l => !l.Item2.Cleared);
        }

        private List<IOpenPurchaseList> OpenBills(Func<IPurchaseEvent, DateTime?> dueDate)
        {
            return Stored<IPurchaseEvent>().Where(b => Figures.BalanceDue(b) != 0m && dueDate(b) != null).Select(b =>
            {
                var row = Summary<IOpenPurchaseList>(b);
                row.DueDate = dueDate(b);
                return row;
            }).ToList();
        }

        private List<IScheduleList> Schedules(Func<string, bool> ofKind)
        {
            var actions = Stored<IAction>().ToList();
            return Stored<ISchedule>().Where(s => ofKind(Kind(actions.Where(a => s.Actions.Contains(a.Id))))).Select(s =>
            {
                var row = Summary<IScheduleList>(s);
                row.ActionId = s.Actions.FirstOrDefault();
                return row;
            }).ToList();
        }

        /// <summary>Sale or Purchase, where the actions create (or prompt to create) sales or purchases; else none.</summary>
        private static string Kind(IEnumerable<IAction> actions)
        {
            var names = actions.SelectMany(a => a.GetType().GetInterfaces()).Select(t => t.Name).ToList();
            return new[] { "Sale", "Purchase" }.FirstOrDefault(kind => names.Any(n => n.Contains("Create" + kind, StringComparison.Ordinal)));
        }
    }

    public class PresentationPrintEmailService : PresentationQueryService
    {
        public IEnumerable<IPrintPurchasesSummary> GetPrintSummaryForPurchaseOrders(IPurchaseSummaryFilter filter)
        {
            return Purchases<IPrintPurchasesSummary>(filter, DocumentAction.Print);
        }

        public IEnumerable<IPrintPurchasesEmailSummary> GetEmailSummaryForPurchaseOrders(IPurchaseSummaryFilter filter)
        {
            return Purchases<IPrintPurchasesEmailSummary>(filter, DocumentAction.Email);
        }

        public IEnumerable<IPrintInvoicesSummary> GetPrintSummaryForInvoices(IInvoiceSummaryFilter filter)
        {
            return Sales(filter, DocumentAction.Print);
        }

        public IEnumerable<IPrintInvoicesEmailSummary> GetEmailSummaryForInvoices(IInvoiceSummaryFilter filter)
        {
            return Sales(filter, DocumentAction.Email);
        }

        public IEnumerable<IPrintReceiptsSummary> GetPrintReceipts(IReceiptSummaryFilter filter)
        {
            return Receipts(true);
        }

        public IEnumerable<IPrintReceiptsEmailSummary> GetEmailReceipts(IReceiptSummaryFilter filter)
        {
            return Receipts(false);
        }

        public IEnumerable<IPrintStatementsSummary> GetPrintStatementSummaryForInvoices(IStatementSummaryFilter filter)
        {
            return Customers(true).Select(Summary<IPrintStatementsSummary>).ToList();
        }

        public IEnumerable<IPrintStatementsSummary> GetPrintStatementSummaryForActivities(IStatementSummaryFilter filter)
        {
            return Customers(false).Select(Summary<IPrintStatementsSummary>).ToList();
        }

        public IEnumerable<IPrintStatementsEmailSummary> GetPrintStatementEmailSummaryForInvoices(IStatementSummaryFilter filter)
        {
            return Customers(true).Select(EmailTo).ToList();
        }

        public IEnumerable<IPrintStatementsEmailSummary> GetPrintStatementEmailSummaryForActivities(IStatementSummaryFilter filter)
        {
            return Customers(false).Select(EmailTo).ToList();
        }

        public IEnumerable<IPrintAdvicesSummary> GetPrintAdviceSummaryForPayBills(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2,
            int? customListValue3, DateTime? fromDate, DateTime? toDate, string identifiers, bool selectUnprintedOnly)
        {
            return Advices<IPrintAdvicesSummary>(PayBills(), cardId, chequeFromId, chequeToId, new[] { customListValue1, customListValue2, customListValue3 }, fromDate, toDate, selectUnprintedOnly);
        }

        public IEnumerable<IPrintAdvicesEmailSummary> GetPrintAdviceEmailSummaryForPayBills(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2,
            int? customListValue3, DateTime? fromDate, DateTime? toDate, string identifiers, bool selectUnprintedOnly)
        {
            return Advices<IPrintAdvicesEmailSummary>(PayBills(), cardId, chequeFromId, chequeToId, new[] { customListValue1, customListValue2, customListValue3 }, fromDate, toDate, selectUnprintedOnly);
        }

        public IEnumerable<IPrintAdvicesSummary> GetPrintAdviceSummaryForRefunds(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2,
            int? customListValue3, DateTime? fromDate, DateTime? toDate, string identifiers, bool selectUnprintedOnly)
        {
            return Advices<IPrintAdvicesSummary>(Refunds(), cardId, chequeFromId, chequeToId, new[] { customListValue1, customListValue2, customListValue3 }, fromDate, toDate, selectUnprintedOnly);
        }

        public IEnumerable<IPrintAdvicesEmailSummary> GetPrintAdviceEmailSummaryForRefunds(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2,
            int? customListValue3, DateTime? fromDate, DateTime? toDate, string identifiers, bool selectUnprintedOnly)
        {
            return Advices<IPrintAdvicesEmailSummary>(Refunds(), cardId, chequeFromId, chequeToId, new[] { customListValue1, customListValue2, customListValue3 }, fromDate, toDate, selectUnprintedOnly);
        }

        public IEnumerable<IPrintAdvicesSummary> GetPrintAdviceSummaryForCashPayments(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2,
            int? customListValue3, DateTime? fromDate, DateTime? toDate, string identifiers, bool selectUnprintedOnly, string propertyKey, string propertyValue)
        {
            return Advices<IPrintAdvicesSummary>(CashPayments(propertyKey, propertyValue), cardId, chequeFromId, chequeToId, new[] { customListValue1, customListValue2, customListValue3 }, fromDate, toDate, selectUnprintedOnly);
        }

        public IEnumerable<IPrintAdvicesEmailSummary> GetPrintAdviceEmailSummaryForCashPayments(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2,
            int? customListValue3, DateTime? fromDate, DateTime? toDate, string identifiers, bool selectUnprintedOnly, string propertyKey, string propertyValue)
        {
            return Advices<IPrintAdvicesEmailSummary>(CashPayments(propertyKey, propertyValue), cardId, chequeFromId, chequeToId, new[] { customListValue1, customListValue2, customListValue3 }, fromDate, toDate, selectUnprintedOnly);
        }

        /// <summary>Whether the action intended for a document prints it (emails it), as the one asked for does.</summary>
        private static bool Intends(DocumentAction intended, DocumentAction asked)
        {
            return intended == asked || intended == DocumentAction.PrintAndEmail || intended == DocumentAction.Both;
        }

        private List<T> Purchases<T>(IPurchaseSummaryFilter filter, DocumentAction action) where T : IPrintPurchasesSummary
        {
            var type = filter == null ? PurchaseType.All : filter.PurchaseType;
            var also = type == PurchaseType.Print ? DocumentAction.Print : type == PurchaseType.Email ? DocumentAction.Email : action;
            return Stored<IPurchaseEvent>().Select(b => Tuple.Create((IEntity)b, PrintSource.PurchaseInvoice, b.DocumentActionIntended, b.EventId, b.DateOccurred))
                .Concat(Stored<IPurchaseOrder>().Select(o => Tuple.Create((IEntity)o, PrintSource.PurchaseOrder, o.DocumentActionIntended, o.EventId, o.DateOccurred)))
                .Concat(Stored<IPurchaseQuote>().Select(q => Tuple.Create((IEntity)q, PrintSource.PurchaseQuote, q.DocumentActionIntended, q.EventId, q.DateOccurred)))
                .Where(p => Intends(p.Item3, action) && Intends(p.Item3, also))
                .Select(p =>
                {
                    var row = GenericEntity.Create<T>();
                    row.Id = p.Item1.Id;
                    row.Type = p.Item2;
                    row.PurchaseNumber = p.Item4;
                    row.DateOccurred = p.Item5;
                    return row;
                }).ToList();
        }

        private List<PrintInvoicesEmailSummary> Sales(IInvoiceSummaryFilter filter, DocumentAction action)
        {
            return Stored<ISaleEvent>().Select(s => Tuple.Create((IEntity)s, PrintSource.SaleInvoice, s.DocumentActionIntended, (IEnumerable)s.Lines, s.DateOccurred))
                .Concat(Stored<ISaleOrder>().Select(o => Tuple.Create((IEntity)o, PrintSource.SaleOrder, o.DocumentActionIntended, (IEnumerable)o.Lines, o.DateOccurred)))
                .Concat(Stored<ISaleQuote>().Select(q => Tuple.Create((IEntity)q, PrintSource.SaleQuote, q.DocumentActionIntended, (IEnumerable)q.Lines, q.DateOccurred)))
                .Where(s => Intends(s.Item3, action) && (filter == null || filter.SaleType == SaleType.Ask || SaleTypeOf(s.Item4) == filter.SaleType))
                .Select(s => new PrintInvoicesEmailSummary { Id = s.Item1.Id, Type = s.Item2, DateOccurred = s.Item5 }).ToList();
        }

        /// <summary>A sale's type, as its lines are: item, professional or time billing lines, else service.</summary>
        private static SaleType SaleTypeOf(IEnumerable lines)
        {
            var names = lines.Cast<object>().SelectMany(l => l.GetType().GetInterfaces()).Select(t => t.Name).ToList();
            return names.Any(n => n.EndsWith("ItemLine", StringComparison.Ordinal)) ? SaleType.ItemOnly :
                   names.Any(n => n.EndsWith("ProfessionalLine", StringComparison.Ordinal)) ? SaleType.ProfessionalOnly :
                   names.Any(n => n.EndsWith("TimeBillingLine", StringComparison.Ordinal)) ? SaleType.TimeBillingOnly : SaleType.ServiceOnly;
        }

        /// <summary>The receipts not yet printed (to print), or not yet emailed.</summary>
        private List<PrintReceiptsEmailSummary> Receipts(bool toPrint)
        {
            return Stored<ICashReceiptEvent>().Where(r => !(toPrint ? r.ReceiptAlreadyPrinted : r.ReceiptAlreadyEmailed))
                .Select(r => new PrintReceiptsEmailSummary { Id = r.Id, CardId = r.CardId, ReceiptType = PrintingReceiptType.CashReceipt, ReceiptNumber = r.EventId, ReceiptDate = r.DateOccurred })
                .Concat(Stored<IReceivePaymentEvent>().Where(p => !(toPrint ? p.ReceiptAlreadyPrinted : p.ReceiptAlreadyEmailed))
                .Select(p => new PrintReceiptsEmailSummary { Id = p.Id, CardId = p.CardId, ReceiptType = PrintingReceiptType.ReceivePayment, ReceiptNumber = p.EventId, ReceiptDate = p.DateOccurred }))
                .ToList();
        }

        /// <summary>The customers with open sales (any sales, when not only open ones).</summary>
        private List<ICard> Customers(bool open)
        {
            var sales = Stored<ISaleEvent>().Where(s => !open || Figures.BalanceDue(s) != 0m).ToList();
            return Stored<ICard>().Where(c => sales.Any(s => s.CardId == c.Id)).ToList();
        }

        private static IPrintStatementsEmailSummary EmailTo(ICard customer)
        {
            return new PrintStatementsEmailSummary { Id = customer.Id, FirstName = customer.Name2, LastName = customer.Name, CompanyName = customer.CompanyName };
        }

        private IEnumerable<Tuple<IEntity, int?, string, DateTime, bool>> PayBills()
        {
            return Stored<IPayBillEvent>().Select(p => Tuple.Create((IEntity)p, p.CardId, p.EventId, p.DateOccurred, p.ChequeAlreadyPrinted));
        }

        private IEnumerable<Tuple<IEntity, int?, string, DateTime, bool>> Refunds()
        {
            return Stored<IPayRefundEvent>().Select(p => Tuple.Create((IEntity)p, p.CardId, p.EventId, p.DateOccurred, p.ChequeAlreadyPrinted));
        }

        /// <summary>The spend money payments whose property of the key (the screen that made them) has the value given.</summary>
        private IEnumerable<Tuple<IEntity, int?, string, DateTime, bool>> CashPayments(string propertyKey, string propertyValue)
        {
            return Stored<ICashPaymentEvent>()
                .Where(p => propertyKey == null || (p.Properties.TryGetValue(propertyKey, out var property) && property != null && Convert.ToString(property.Value) == propertyValue))
                .Select(p => Tuple.Create((IEntity)p, p.CardId, p.EventId, p.DateOccurred, p.ChequeAlreadyPrinted));
        }

        /// <summary>The payments (each: the payment, its card, cheque number, date and whether printed) found by the filters, as advice rows.</summary>
        private List<T> Advices<T>(IEnumerable<Tuple<IEntity, int?, string, DateTime, bool>> payments, int? cardId, string chequeFromId, string chequeToId,
            int?[] customListValues, DateTime? fromDate, DateTime? toDate, bool selectUnprintedOnly) where T : IEntity
        {
            var cards = Stored<ICard>().ToList();
            return payments.Where(p => (cardId == null || p.Item2 == cardId) && InRange(p.Item3, chequeFromId, chequeToId) && Figures.Within(p.Item4, fromDate, toDate) &&
                                       !(selectUnprintedOnly && p.Item5) &&
                                       customListValues.Where(v => v != null).All(v => cards.Any(c => c.Id == p.Item2 && c.CustomListValues.Contains(v.Value))))
                .Select(p => Summary<T>(p.Item1)).ToList();
        }
    }

    public class PresentationTimeBillingService : PresentationQueryService
    {
        public IEnumerable<IActivitySummary> GetActivitySummary()
        {
            return Rows<IActivity, IActivitySummary>();
        }

        public IEnumerable<IActivityLogSummary> GetActivityLogSummary(int providerCardId, DateTime fromDate, DateTime toDate)
        {
            return Stored<IActivitySlip>().Where(s => s.ProviderCardId == providerCardId && Figures.Within(s.Date, fromDate, toDate)).Select(s =>
            {
                var row = Summary<IActivityLogSummary>(s);
                row.ActivitySlipDate = s.Date;
                return row;
            }).ToList();
        }

        public IEnumerable<IActivitySlipSummary> GetWorkProgActivitySlipSummary(int customerId, int? providerCardId, int? jobId, bool allJobs, bool allEmployees)
        {
            return Slips(customerId, providerCardId, jobId, allJobs, allEmployees, true);
        }

        public IEnumerable<IActivitySlipSummary> GetCompletedActivitySlipSummary(int customerId, int? providerCardId, int? jobId, bool allJobs, bool allEmployees)
        {
            return Slips(customerId, providerCardId, jobId, allJobs, allEmployees, false);
        }

        private List<IActivitySlipSummary> Slips(int customerId, int? providerCardId, int? jobId, bool allJobs, bool allEmployees, bool inProgress)
        {
            return Stored<IActivitySlip>()
                .Where(s => s.CustomerId == customerId && (allEmployees || providerCardId == null || s.ProviderCardId == providerCardId) && (allJobs || s.JobId == jobId) &&
                            s.UnitCount + s.AdjustmentCount - s.AlreadyBilledCount > 0m == inProgress)
                .Select(s =>
                {
                    var row = Summary<IActivitySlipSummary>(s);
                    row.CustomerId = customerId;
                    return row;
                }).ToList();
        }
    }

    public class PresentationInventoryService : PresentationQueryService
    {
        public IEnumerable<IItemLocationSummary> GetItemLocationSummary(int itemId)
        {
            return Stored<ILocation>().Select(l =>
            {
                var row = Summary<IItemLocationSummary>(l);
                row.LocationId = l.Id;
                return row;
            }).ToList();
        }

        public double GetOnHandQuantity(int itemId)
        {
            return Figures.OnHand(Figures.Movements(CompanyFile, itemId));
        }

        public decimal GetCurrentValue(int itemId)
        {
            return Figures.Value(Figures.Movements(CompanyFile, itemId));
        }

        public double GetOnHandOfLastSelectedDate(DateTime date, int itemId)
        {
            return Figures.OnHand(Figures.Movements(CompanyFile, itemId, date));
        }

        public decimal GetCurrentValueOfLastSelectedDate(DateTime date, int itemId)
        {
            return Figures.Value(Figures.Movements(CompanyFile, itemId, date));
        }

        public IEnumerable<IItemRegisterSummary> GetItemRegisterItemList(DateTime fromDate, DateTime toDate, int? itemId)
        {
            var items = itemId.HasValue ? new List<int> { itemId.Value } : Stored<IItem>().Select(i => i.Id).ToList();
            return items.SelectMany(id => Figures.Valued(Figures.Movements(CompanyFile, id, toDate)).Where(m => Figures.Within(m.Date, fromDate, toDate)).Select(m =>
            {
                var row = GenericEntity.Create<IItemRegisterSummary>();
                row.Id = m.EventId;
                row.ItemId = id;
                row.DateOccurred = m.Date;
                row.Quantity = m.Units;
                row.Amount = m.Amount.Value;
                return row;
            })).ToList();
        }

        public IEnumerable<ISetItemPriceSummary> GetSetItemPricesList()
        {
            return Stored<IItem>().Where(i => i.IsSold).Select(i =>
            {
                var row = Summary<ISetItemPriceSummary>(i);
                row.SellPrice = i.SoldItem.BaseSellingPrice ?? 0m;
                return row;
            }).ToList();
        }

        public IEnumerable<IAutoBuildItemSummary> GetAutoBuildItemSummary()
        {
            return Stored<IItem>().Where(i => i.InventoriedItem.ItemAutoBuild.ItemAutoBuildLine.Count > 0).Select(Summary<IAutoBuildItemSummary>).ToList();
        }

        public IEnumerable<IAutoBuildItemSummary> GetAutoBuildItemSummary(IList<int> itemIdList)
        {
            return GetAutoBuildItemSummary().Where(s => itemIdList.Contains(s.Id)).ToList();
        }

        public IEnumerable<IAutoBuildItemComponent> GetAutoBuildItemComponent(IList<IAutoBuildItemSummary> autoBuildItems)
        {
            var items = Stored<IItem>().ToList();
            return items.Where(i => autoBuildItems.Any(s => s.Id == i.Id)).SelectMany(i =>
            {
                var components = i.InventoriedItem.ItemAutoBuild.ItemAutoBuildLine.Select(l =>
                {
                    var movements = Figures.Movements(CompanyFile, l.ItemId);
                    var onHand = (decimal)Figures.OnHand(movements);
                    return Component(items, l.ItemId, -l.Quantity, onHand == 0m ? 0m : Figures.Value(movements) / onHand);
                }).ToList();
                return components.Append(Component(items, i.Id, 1m, -components.Sum(c => Math.Round(c.UnitCost * c.ComponentQty.Value, 2))));
            }).ToList();
        }

        /// <summary>A line of a build: the item (at its default location), how many come in (out, where negative) and the cost of one.</summary>
        private static IAutoBuildItemComponent Component(List<IItem> items, int itemId, decimal quantity, decimal unitCost)
        {
            var component = GenericEntity.Create<IAutoBuildItemComponent>();
            (component.ItemId, component.ComponentQty, component.UnitCost) = (itemId, quantity, unitCost);
            component.LocationId = items.Where(i => i.Id == itemId).Select(i => i.InventoriedItem.DefaultSellLocationId).FirstOrDefault();
            return component;
        }

        public IEnumerable<ICountInventorySummary> GetCountInventorySummary()
        {
            return Stored<IItem>().Where(i => i.IsInventoried).Select(Summary<ICountInventorySummary>).ToList();
        }

        public IEnumerable<IItemSummary> GetItemList(ItemType itemType, string itemDescription, string primarySupplier, string supplierItemNo)
        {
            var cards = Stored<ICard>().ToList();
            return Stored<IItem>().Where(i => (Has(i.ItemName, itemDescription) || Has(i.ItemDescription, itemDescription)) && Has(i.PurchasedItem.SupplierItemNumber, supplierItemNo) &&
                                              (string.IsNullOrEmpty(primarySupplier) || cards.Any(c => c.Id == i.PurchasedItem.SupplierId && Has(CardName(c), primarySupplier))))
                .Select(Summary<IItemSummary>).ToList();
        }

        public decimal GetOnOrderQuantity(int itemId)
        {
            return Stored<IPurchaseOrder>().Where(o => o.Status == PurchaseOrderStatus.Open).SelectMany(o => o.Lines.OfType<IPurchaseOrderItemLine>()).Where(l => l.ItemId == itemId).Sum(l => l.UnitCount);
        }

        public decimal GetCommittedQuantity(int itemId)
        {
            return Stored<ISaleOrder>().Where(o => o.Status == SaleOrderStatus.Open).SelectMany(o => o.Lines.OfType<ISaleOrderItemLine>()).Where(l => l.ItemId == itemId).Sum(l => l.UnitCount);
        }

        public bool HasSaleTransactionsByItem(int itemId)
        {
            return Stored<ISaleEvent>().Any(s => s.Lines.OfType<ISaleEventItemLine>().Any(l => l.ItemId == itemId));
        }

        public bool HasPurchaseTransactionsByItem(int itemId)
        {
            return Stored<IPurchaseEvent>().Any(b => b.Lines.OfType<IPurchaseEventItemLine>().Any(l => l.ItemId == itemId));
        }
    }

    public class PresentationAccountsService : PresentationQueryService
    {
        public IEnumerable<IAccountsSummary> GetAccountsSummary(AccountType accountType)
        {
            return Accounts(a => accountType == AccountType.All || a.AccountType == accountType);
        }

        public IEnumerable<IAccountsSummary> GetBalanceSheetAccountsSummary()
        {
            return Accounts(a => !a.IsProfitAndLossAccount);
        }

        public IEnumerable<IAccountsSummary> GetProfitAndLossAccountsSummary()
        {
            return Accounts(a => a.IsProfitAndLossAccount);
        }

        /// <summary>The stored accounts found, each with its side of the reports (profit and loss from income on) and its current balance.</summary>
        private List<IAccountsSummary> Accounts(Func<IAccount, bool> found)
        {
            return Stored<IAccount>().Where(found).Select(a =>
            {
                var row = Summary<IAccountsSummary>(a);
                (row.IsProfitAndLoss, row.IsBalanceSheet) = (a.IsProfitAndLossAccount, !a.IsProfitAndLossAccount);
                (row.AccountRecordId, row.CurrentBalance) = (a.Id, Figures.AccountBalance(CompanyFile, a.Id));
                return row;
            }).ToList();
        }
    }

    public class PresentationReportablePaymentsService : PresentationQueryService
    {
        public IEnumerable<IReportableTransactionsSummary> GetReportableTransactions(VALNEVIK.Huxley.API.Compliance.IReviewReportableTransactionsFilter filter)
        {
            var reporting = Stored<ISupplier>().Where(s => s.BuyingDetails.TaxablePaymentsReporting).Select(s => s.Id).ToList();
            return Stored<IPurchaseEvent>().Select(b => Tuple.Create((IEntity)b, b.CardId)).Concat(Stored<IPurchaseOrder>().Select(o => Tuple.Create((IEntity)o, o.CardId)))
                .Where(p => p.Item2.HasValue && reporting.Contains(p.Item2.Value)).Select(p => Summary<IReportableTransactionsSummary>(p.Item1)).ToList();
        }
    }

    public class PresentationCardFileService : PresentationQueryService
    {
        public ICustomerSellingDetailsSummary GetCustomerSellingDetailsSummary(int cardId)
        {
            var customer = Stored<ICustomer>().FirstOrDefault(c => c.Id == cardId);
            if (customer == null)
            {
                return null;
            }
            var row = Summary<ICustomerSellingDetailsSummary>(customer);
            row.BillingRate = customer.SellingDetails.BillingRate;
            return row;
        }

        public IAgedAnalysis GetAgedReceivableAnalysis(int cardId, DateTime asOfDate, bool isUseTransactionTerms)
        {
            return Aged(Stored<ISaleEvent>().Where(s => s.CardId == cardId && s.DateOccurred.Date <= asOfDate.Date)
                .Select(s => Tuple.Create(Figures.BalanceDue(s), isUseTransactionTerms ? Figures.DueDate(s.DateOccurred, s.CreditTerms, s.DueDate) : s.DateOccurred)), asOfDate);
        }

        public IAgedAnalysis GetAgedPayableAnalysis(int cardId, DateTime asOfDate, bool isUseTransactionTerms)
        {
            return Aged(Stored<IPurchaseEvent>().Where(b => b.CardId == cardId && b.DateOccurred.Date <= asOfDate.Date)
                .Select(b => Tuple.Create(Figures.BalanceDue(b), isUseTransactionTerms ? Figures.DueDate(b.DateOccurred, b.CreditTerms) : b.DateOccurred)), asOfDate);
        }

        public IEnumerable<ICardSummary> GetCardSummary()
        {
            return Stored<ICard>().Select(Summary<ICardSummary>).ToList();
        }

        public IEnumerable<ICardSummary> GetCardSummary(DateTime clientTime)
        {
            return GetCardSummary();
        }

        /// <summary>The balances due, each by the days from the date it is aged from to the day of the analysis.</summary>
        private static IAgedAnalysis Aged(IEnumerable<Tuple<decimal, DateTime>> balances, DateTime asOfDate)
        {
            var analysis = GenericEntity.Create<IAgedAnalysis>();
            foreach (var balance in balances.Where(b => b.Item1 != 0m))
            {
                var days = (asOfDate.Date - balance.Item2.Date).Days;
                if (days <= 0)
                {
                    analysis.Current += balance.Item1;
                }
                else if (days <= 30)
                {
                    analysis.Overdue1To30 += balance.Item1;
                }
                else if (days <= 60)
                {
                    analysis.Overdue31To60 += balance.Item1;
                }
                else if (days <= 90)
                {
                    analysis.Overdue61To90 += balance.Item1;
                }
                else
                {
                    analysis.OverdueOver90 += balance.Item1;
                }
                analysis.Total += balance.Item1;
            }
            return analysis;
        }
    }

    public class PresentationLookupService : PresentationQueryService
    {
        public decimal GetCustomerCardTotalBalance()
        {
            return Stored<ISaleEvent>().Sum(Figures.BalanceDue);
        }

        public IEnumerable<ILookupKey> GetAllLookups(SetType setType, LookupRangeFilter rangeFilter)
        {
            switch (setType)
            {
                case SetType.Contact:
                    return Cards(c => true);
                case SetType.EmployeeCard:
                    return GetAllEmployeeLookups().ToList();
                case SetType.ContactLog:
                    return Rows<IContactLog, IContactLogLookup>();
                case SetType.PaymentMethod:
                    return GetAllPaymentMethodLookups().ToList();
                case SetType.Account:
                    return Accounts(a => true);
                case SetType.Currency:
                    return Rows<ICurrency, ICurrencyLookup>();
                case SetType.Location:
                    return GetAllLocationLookups().Cast<ILookupKey>().ToList();
            }
            var contract = "I" + setType + "Lookup";
            return Stored<ILookupKey>().Where(l => l.GetType().GetInterfaces().Any(t => t.Name == contract)).ToList();
        }

        public IEnumerable<ICardLookup> GetAllCardLookups()
        {
            return Cards(c => true);
        }

        public ICardLookup GetCardLookupById(int id)
        {
            return Cards(c => c.Id == id).FirstOrDefault();
        }

        public IEnumerable<ICardLookup> GetAllSupplierLookups()
        {
            return Cards(c => c.Type == CardType.Supplier);
        }

        public IEnumerable<ICardLookup> GetAllEmployeeLookups()
        {
            return Cards(c => c.Type == CardType.Employee);
        }

        public IEnumerable<IPaymentMethodLookup> GetAllPaymentMethodLookups()
        {
            return Rows<IPaymentMethod, IPaymentMethodLookup>();
        }

        public IEnumerable<IEmploymentClassificationLookup> GetAllEmploymentClassificationLookups()
        {
            return Rows<IEmploymentClassification, IEmploymentClassificationLookup>();
        }

        public ICurrencyLookup GetCurrencyLookupById(int id)
        {
            return Rows<ICurrency, ICurrencyLookup>().FirstOrDefault(c => c.Id == id);
        }

        public IItemLookup GetItemLookupById(int itemId)
        {
            return Rows<IItem, IItemLookup>().FirstOrDefault(i => i.Id == itemId);
        }

        public IEnumerable<IAccountLookup> GetDetailAccountLookupsForAssociatedBankFeeds()
        {
            var linked = Stored<IBankFeedAccount>().Select(f => f.AccountId).ToList();
            return Accounts(a => !a.IsHeader && linked.Contains(a.Id));
        }

        public IList<ILocationLookup> GetAllLocationLookups()
        {
            return Rows<ILocation, ILocationLookup>();
        }

        public ILocationLookup GetLocationLookupById(int locationId)
        {
            return GetAllLocationLookups().FirstOrDefault(l => l.Id == locationId);
        }

        public IList<IAccountLookup> GetDetailAccountLookupsBySubAccountTypes(IEnumerable<SubAccountType> subAccountTypes)
        {
            return Accounts(a => !a.IsHeader && subAccountTypes.Contains(a.SubType));
        }

        /// <summary>The stored accounts found, as lookups: their id, number, name, type, sub type and whether a header.</summary>
        private List<IAccountLookup> Accounts(Func<IAccount, bool> found)
        {
            return Stored<IAccount>().Where(found).Select(a =>
            {
                var row = Summary<IAccountLookup>(a);
                (row.IsHeader, row.SubAccountType) = (a.IsHeader, a.SubType);
                var values = ((GenericEntity)(object)row).Values;
                (values["Identifier"], values["AccountName"], values["AccountType"]) = (a.Identifier, a.AccountName, (int)a.AccountType);
                return row;
            }).ToList();
        }

        private List<ICardLookup> Cards(Func<ICard, bool> found)
        {
            return Stored<ICard>().Where(found).Select(Summary<ICardLookup>).ToList();
        }
    }
}
