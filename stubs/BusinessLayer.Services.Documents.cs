// Stand-in for the business layer's rules of documents (VALNEVIK.Huxley.BusinessLayer.Services): sales, purchases, orders, quotes, spend and
// receive money, their templates, settlements and numbers, each rule in its plainest form, computed from the store and what is handed in.
// The generic service asks Documents.Answers first; the rules it holds:
// - a document stored (Insert/Update/Save) with lines that carry an amount totals them: its Amount is the sum of the lines' amounts and its
//   EffectiveTaxAmount the sum of their tax (spend and receive money, which keep no tax total, have both in their Amount); one without such lines
//   keeps what it is given;
// - SetTax(document, line, code, amount), the tax-inclusive form: the line's tax is the code's share of the amount (amount x rate / (100 + rate))
//   and its Amount what is left; with no code the line has the whole amount and no tax;
// - Get<Document>(a document of another kind) (GetSaleEvent(quote), GetSaleOrder(quote), GetPurchaseEvent(order)): a new document with the other's
//   values, amounts and lines (each line of its kind in the new document: a quote's item line an invoice's item line), which remembers where it came from;
// - UpdateSourceOrder(document), UpdatingOriginatingQuote(session, document): the order the document came from is closed, the quote it came from
//   kept as it is; the document itself is left to whoever saves it;
// - CreateTemplateFromEvent(event): a template that keeps the event's values and lines; CreateEventFromTemplate(template): a new event with them;
// - IsDuplicateChequeExists(payment): whether another stored payment of its kind (bill payment, spend money) has its cheque number, of its account
//   where it names one;
// - GetNextEventId(...): the number after the highest stored one of the service's kind (of the account handed in, where one is), its prefix and
//   width kept; 00000001 for the first; a kind that keeps its number as Identifier (an activity slip) is numbered by it;
// - PreviewEvent(event): the journal transaction the event would post, in a list, stored nowhere (the event totalled as storing it would):
//   a cash receipt debits its account with the total and credits each line's account with its amount before tax and each tax code's collected
//   account with its tax; a cash payment, a bill and a bill payment credit their account (a bill's is the payables account it is linked to, a bill
//   payment's the account it pays from) with the total and debit each line's account (a bill payment's: the payables account of the bill) with its
//   amount before tax and each tax code's paid account with its tax.
// The services of this file: the tax service (CreateTaxTransaction: the tax of an amount at a code, its share where the amount includes the tax),
// the identifier sequences (a number set is kept; the sales numbering reads the number each kind of sale takes next), the settlements of supplier
// debits and customer credits (a new settlement raises each bill's, invoice's or order's paid to date by what it applies and lowers the debit's or
// credit's by the total), the bank feed import (stores the transactions it is handed and answers how many; a statement file imported into an
// account is kept as an import of the account and file name, with its statement lines as the account's feed lines, listed in the account's import
// history, found by the import's id and deleted with it) and the store of selected items (keeps each key's ids).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.BankFeeds.Import;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Utilities.Sequences;
using SourceJournalType = VALNEVIK.Huxley.API.SourceJournalType;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    /// <summary>The rules of documents that the generic service asks first (this file's header lists them).</summary>
    public static class Documents
    {
        /// <summary>The bag entry in which a document made from another keeps where it came from (copies of it keep it too).</summary>
        private const string Source = "(made from)";

        public static bool Answers(CompanyFile companyFile, MethodInfo method, object[] args, out object result)
        {
            var name = method.Name;
            var parameters = method.GetParameters();
            var entities = args.OfType<IEntity>().ToList();
            result = null;
            if (name.StartsWith("Insert", StringComparison.Ordinal) || name.StartsWith("Update", StringComparison.Ordinal) || name.StartsWith("Save", StringComparison.Ordinal))
            {
                foreach (var document in entities.Concat(args.OfType<IEnumerable>().Where(a => !(a is string)).SelectMany(a => a.OfType<IEntity>())))
                {
                    Total(document);
                }
            }
            if (name == "SetTax" && args.Length == 4 && args[0] is IEntity && args[1] is int && args[3] is decimal)
            {
                var code = args[2] as ITaxCode;
                if (code != null)
                {
                    LineTax.Set(args[0], (int)args[1], code, id => companyFile.Entities(typeof(ITaxCode)).Cast<ITaxCode>().First(c => c.Id == id), (decimal)args[3]);
                }
                else
                {
                    var line = ((IList)Property(args[0], "Lines").GetValue(args[0]))[(int)args[1]];
                    ((IMutableAmount)Property(line, "Amount").GetValue(line)).Value = (decimal)args[3];
                }
                result = args[0];
                return true;
            }
            if (name == "IsDuplicateChequeExists" && entities.Count == 1)
            {
                result = IsDuplicateCheque(companyFile, parameters[0].ParameterType, entities[0]);
                return true;
            }
            if ((name == "UpdateSourceOrder" || name == "UpdatingOriginatingQuote") && entities.Count == 1)
            {
                var source = SourceOf(entities[0]);
                var status = source == null ? null : Property(source, "Status");
                if (status != null && name == "UpdateSourceOrder")
                {
                    status.SetValue(source, Enum.Parse(status.PropertyType, "Closed"));
                }
                return true;
            }
            if (name == "CreateTemplateFromEvent" && entities.Count == 1 && entities[0] is GenericEntity)
            {
                var template = (GenericEntity)GenericEntity.Create(method.ReturnType);
                foreach (var value in ((GenericEntity)(object)entities[0]).Values.Where(v => v.Key != "Id" && v.Key != "IsNew"))
                {
                    template.Values[value.Key] = CopyAs(value.Value, null, null, null);
                }
                result = template;
                return true;
            }
            if (name == "CreateEventFromTemplate" && entities.Count == 1 && entities[0] is GenericEntity)
            {
                var eventType = method.ReturnType != typeof(IAggregateRoot) ? method.ReturnType
                    : parameters[0].ParameterType.Assembly.GetType(parameters[0].ParameterType.FullName.Replace("Template", string.Empty));
                result = Made(entities[0], eventType, null, null);
                Total((IEntity)result);
                return true;
            }
            if (name == "Get" + method.ReturnType.Name.Substring(1) && args.Length == 1 && entities.Count == 1 && entities[0] is GenericEntity && method.ReturnType.IsInterface &&
                typeof(IEntity).IsAssignableFrom(method.ReturnType) && !method.ReturnType.IsInstanceOfType(entities[0]) && Property(entities[0], "Lines") != null)
            {
                result = Made(entities[0], method.ReturnType, parameters[0].ParameterType.Name.Substring(1), method.ReturnType.Name.Substring(1));
                ((GenericEntity)result).Values[Source] = entities[0];
                Total((IEntity)result);
                return true;
            }
            if (name == "PreviewEvent" && entities.Count == 1)
            {
                Total(entities[0]);
                result = new List<IJournalTransaction> { Journal(companyFile, entities[0]) };
                return true;
            }
            var kind = name == "GetNextEventId" ? ServiceEntityType(method) : null;
            if (kind != null)
            {
                result = NextNumber(companyFile.Entities(kind).Where(e => parameters.Select((p, i) => Tuple.Create(Property(e, p.Name), args[i])).All(m => m.Item1 == null || Equals(m.Item1.GetValue(e), m.Item2))));
                return true;
            }
            return false;
        }

        /// <summary>Whether a stored payment of the kind, other than the one given, has its cheque number (EventId), of its account where it names one.</summary>
        private static bool IsDuplicateCheque(CompanyFile companyFile, Type kind, IEntity payment)
        {
            var number = Property(payment, "EventId").GetValue(payment) as string;
            var account = Property(payment, "AccountId").GetValue(payment);
            return !string.IsNullOrEmpty(number) && companyFile.Entities(kind).Any(p => p != payment && Equals(Property(p, "EventId").GetValue(p), number) &&
                                                                                      (account == null || Equals(Property(p, "AccountId").GetValue(p), account)));
        }

        /// <summary>The number after the highest of the documents' numbers, its prefix and width kept; 00000001 where none has one.</summary>
        internal static string NextNumber(IEnumerable<IEntity> documents)
        {
            var highest = documents.Select(Number).Where(n => !string.IsNullOrEmpty(n)).OrderBy(n => EventIdentifier.From(n).SequenceNumber).LastOrDefault();
            return Following(highest ?? "00000000");
        }

        /// <summary>A document's number: its EventId, or its Identifier where its kind keeps the number so (an activity slip).</summary>
        private static string Number(IEntity document)
        {
            var number = Property(document, "EventId") ?? Property(document, "Identifier");
            return number == null ? null : number.GetValue(document) as string;
        }

        /// <summary>The number after the one given (INV00012 after INV00011).</summary>
        internal static string Following(string number)
        {
            var identifier = EventIdentifier.From(number);
            return identifier.EventPrefix + (identifier.SequenceNumber + 1).ToString(identifier.FormatSpecifier);
        }

        /// <summary>A document's totals from its lines, where it has lines that carry an amount.</summary>
        private static void Total(IEntity document)
        {
            var linesProperty = Property(document, "Lines");
            var amount = Property(document, "Amount");
            if (linesProperty == null || amount == null || amount.PropertyType != typeof(IMutableAmount))
            {
                return;
            }
            var lines = ((IEnumerable)linesProperty.GetValue(document)).Cast<object>().Where(l => Property(l, "Amount") != null && Property(l, "Amount").PropertyType == typeof(IMutableAmount)).ToList();
            if (lines.Count == 0)
            {
                return;
            }
            var net = lines.Sum(l => ((IMutableAmount)Property(l, "Amount").GetValue(l)).Value);
            var tax = lines.Select(l => Property(l, "TaxTransaction") == null ? null : (ITaxTransaction)Property(l, "TaxTransaction").GetValue(l)).Where(t => t != null).Sum(t => t.EffectiveTaxAmount.Value);
            var taxTotal = Property(document, "EffectiveTaxAmount");
            if (taxTotal != null && taxTotal.PropertyType == typeof(IMutableAmount))
            {
                ((IMutableAmount)amount.GetValue(document)).Value = net;
                ((IMutableAmount)taxTotal.GetValue(document)).Value = tax;
            }
            else
            {
                ((IMutableAmount)amount.GetValue(document)).Value = net + tax;
            }
        }

        /// <summary>
        /// The journal transaction an event would post (this file's header says how); it is not stored. The event's account takes the total on
        /// one side, its lines' accounts their amounts before tax and each tax code's account its tax on the other.
        /// </summary>
        private static IJournalTransaction Journal(CompanyFile companyFile, IEntity document)
        {
            var received = document is ICashReceiptEvent;
            var journal = GenericEntity.Create<IJournalTransaction>();
            journal.EventIdentifier = Property(document, "EventId").GetValue(document) as string;
            journal.DateOccurred = Property(document, "DateOccurred").GetValue(document) as DateTime?;
            journal.Memo = Property(document, "Memo").GetValue(document) as string;
            journal.SourceJournalType = received ? SourceJournalType.CR : document is IPurchaseEvent ? SourceJournalType.PJ : SourceJournalType.CP;
            var taxes = new List<Tuple<int?, decimal>>();
            foreach (var line in ((IEnumerable)Property(document, "Lines").GetValue(document)).Cast<object>())
            {
                var job = Property(line, "JobId");
                Post(journal, Property(line, "AccountId").GetValue(line) as int?, job == null ? null : job.GetValue(line) as int?, ((IMutableAmount)Property(line, "Amount").GetValue(line)).Value, received);
                var tax = Property(line, "TaxTransaction") == null ? null : (ITaxTransaction)Property(line, "TaxTransaction").GetValue(line);
                foreach (var component in tax == null ? Enumerable.Empty<ITaxTransactionComponent>() : tax.Component)
                {
                    var code = companyFile.Entities(typeof(ITaxCode)).Cast<ITaxCode>().FirstOrDefault(c => c.Id == component.TaxCodeId);
                    taxes.Add(Tuple.Create(code == null ? null : received ? code.CollectedAccountId : code.PaidAccountId, component.Amount.Value));
                }
            }
            foreach (var tax in taxes.GroupBy(t => t.Item1).Where(t => t.Sum(a => a.Item2) != 0))
            {
                Post(journal, tax.Key, null, tax.Sum(t => t.Item2), received);
            }
            Post(journal, Property(document, "AccountId").GetValue(document) as int?, null, journal.JournalLines.Sum(l => l.Amount.Value), !received, 0);
            return journal;
        }

        /// <summary>Adds a journal line of the account, job and amount, a credit or a debit (at the end, or at the place given).</summary>
        private static void Post(IJournalTransaction journal, int? accountId, int? jobId, decimal amount, bool credit, int? at = null)
        {
            var line = GenericEntity.Create<IJournalLine>();
            (line.AccountId, line.JobId, line.IsCredit, line.Amount.Value) = (accountId, jobId, credit, amount);
            journal.JournalLines.Insert(at ?? journal.JournalLines.Count, line);
        }

        /// <summary>The document the given one was made from, if it was made from one.</summary>
        private static object SourceOf(IEntity document)
        {
            var made = document as GenericEntity;
            object source;
            return made != null && made.Values.TryGetValue(Source, out source) ? source : null;
        }

        /// <summary>A new entity of the contract with the given one's values of the properties it has (copied; its lines made of its kind where the kind changes from one to the other).</summary>
        private static GenericEntity Made(object from, Type contract, string fromKind, string toKind)
        {
            var made = (GenericEntity)GenericEntity.Create(contract);
            var properties = made.GetType().GetInterfaces().SelectMany(t => t.GetProperties()).ToList();
            foreach (var value in ((GenericEntity)from).Values.Where(v => v.Key != "Id" && v.Key != "IsNew"))
            {
                var property = properties.FirstOrDefault(p => p.Name == value.Key && p.CanRead);
                var copy = property == null ? null : CopyAs(value.Value, property.PropertyType, fromKind, toKind);
                if (copy != null && property.PropertyType.IsInstanceOfType(copy))
                {
                    made.Values[value.Key] = copy;
                }
            }
            return made;
        }

        /// <summary>
        /// A copy of a value of an entity as the type given (where a type is given): a part (a line, an amount, a tax) with its own values, of the
        /// matching kind where the kind changes; a list or dictionary item by item; a stored entity or anything else as it is.
        /// </summary>
        private static object CopyAs(object value, Type type, string fromKind, string toKind)
        {
            var part = value as GenericEntity;
            if (part != null && !(value is IAggregateRoot))
            {
                if (type != null && !type.IsInstanceOfType(value))
                {
                    var contract = KindOf(value, type, fromKind, toKind);
                    return contract == null ? null : Made(part, contract, fromKind, toKind);
                }
                var copy = part.Copy();
                foreach (var key in copy.Values.Keys.ToList())
                {
                    copy.Values[key] = CopyAs(copy.Values[key], null, null, null);
                }
                return copy;
            }
            var dictionary = value as IDictionary;
            if (dictionary != null)
            {
                var copy = (IDictionary)Activator.CreateInstance(value.GetType());
                foreach (DictionaryEntry entry in dictionary)
                {
                    copy[entry.Key] = entry.Value;
                }
                return copy;
            }
            var list = value as IList;
            var elementType = type == null ? null : type.IsGenericType ? type.GetGenericArguments()[0] : null;
            if (list != null && !value.GetType().IsArray)
            {
                elementType = elementType ?? (value.GetType().IsGenericType ? value.GetType().GetGenericArguments()[0] : typeof(object));
                var copy = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                foreach (var item in list.Cast<object>().Select(i => CopyAs(i, elementType, fromKind, toKind)).Where(elementType.IsInstanceOfType))
                {
                    copy.Add(item);
                }
                return copy;
            }
            return value;
        }

        /// <summary>The contract of the new kind that matches a part's (ISaleQuoteItemLine as ISaleOrderItemLine), of the type asked for.</summary>
        private static Type KindOf(object part, Type type, string fromKind, string toKind)
        {
            return fromKind == null ? null : part.GetType().GetInterfaces().Where(i => i.Name.Contains(fromKind))
                .Select(i => i.Assembly.GetType(i.Namespace + "." + i.Name.Replace(fromKind, toKind)))
                .Where(t => t != null && type.IsAssignableFrom(t)).OrderByDescending(t => t.GetInterfaces().Length).FirstOrDefault();
        }

        /// <summary>The entity of the service that declares the method (ISaleEventService: ISaleEvent), where it is the service of an entity.</summary>
        private static Type ServiceEntityType(MethodInfo method)
        {
            return method.DeclaringType.GetInterfaces().Append(method.DeclaringType)
                .Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(VALNEVIK.Huxley.API.Services.Core.IBusinessObjectService<>))
                .Select(t => t.GetGenericArguments()[0]).FirstOrDefault();
        }

        /// <summary>The property of the object's contracts of the name given, in any case; null where it has none.</summary>
        internal static PropertyInfo Property(object instance, string name)
        {
            return instance.GetType().GetInterfaces().SelectMany(i => i.GetProperties()).FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>The tax service: the tax of an amount at a tax code (its share, where the amount includes the tax), as a line of a document carries it.</summary>
    public class TaxService : GenericService
    {
        protected override object Invoke(MethodInfo method, object[] args)
        {
            var taxCode = method.Name == "CreateTaxTransaction" ? args[0] as ITaxCode : null;
            if (taxCode == null)
            {
                return base.Invoke(method, args);
            }
            return LineTax.Of(taxCode, (decimal)args[2], !(bool)args[3], id => CompanyFile.Entities(typeof(ITaxCode)).Cast<ITaxCode>().First(c => c.Id == id));
        }
    }

    /// <summary>
    /// The identifier sequences: the number set for a sequence is kept (the last one used; IncrementAndReturnFormattedValue moves it on); the sales
    /// numbering reads, for each kind of sale, the number it takes next: the one after the number kept, else after the highest stored one of its kind.
    /// </summary>
    public class IdentifierSequenceService : GenericService
    {
        private static readonly ConditionalWeakTable<CompanyFile, Dictionary<IdentifierSequenceEventType, string>> Kept =
            new ConditionalWeakTable<CompanyFile, Dictionary<IdentifierSequenceEventType, string>>();

        private static readonly Dictionary<IdentifierSequenceEventType, Type> Sales = new Dictionary<IdentifierSequenceEventType, Type>
        {
            { IdentifierSequenceEventType.SaleInvoice, typeof(ISaleEvent) },
            { IdentifierSequenceEventType.SaleOrder, typeof(ISaleOrder) },
            { IdentifierSequenceEventType.SaleQuote, typeof(ISaleQuote) }
        };

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var kept = Kept.GetOrCreateValue(CompanyFile);
            string last;
            switch (method.Name)
            {
                case "SetSequenceValue":
                    kept[(IdentifierSequenceEventType)args[1]] = (string)args[2];
                    return null;
                case "IncrementAndReturnFormattedValue":
                    var type = (IdentifierSequenceEventType)args[0];
                    return kept[type] = Documents.Following(kept.TryGetValue(type, out last) && !string.IsNullOrEmpty(last) ? last : "00000000");
                case "GetCurrentSalesSequenceNumbers":
                case "GetNextSalesSequenceNumbers":
                    return Sales.Select(s => new KeyValuePair<IdentifierSequenceEventType, string>(s.Key, kept.TryGetValue(s.Key, out last) && !string.IsNullOrEmpty(last)
                        ? Documents.Following(last) : Documents.NextNumber(CompanyFile.Entities(s.Value)))).ToList();
            }
            return base.Invoke(method, args);
        }

        /// <summary>The number a sequence gives next (the one after the number kept, 00000001 where none is), leaving it where it is.</summary>
        internal static string Next(CompanyFile companyFile, IdentifierSequenceEventType type)
        {
            string last;
            return Documents.Following(Kept.GetOrCreateValue(companyFile).TryGetValue(type, out last) && !string.IsNullOrEmpty(last) ? last : "00000000");
        }
    }

    /// <summary>What a new settlement (InsertItem, InsertItems, an update of a new one) applies: each bill's, invoice's or order's paid to date rises by its line, the debit's or credit's falls by the total.</summary>
    public abstract class SettlementService<TSettlement> : GenericService where TSettlement : class
    {
        protected override object Invoke(MethodInfo method, object[] args)
        {
            var settling = method.Name.StartsWith("Insert", StringComparison.Ordinal) || method.Name.StartsWith("Update", StringComparison.Ordinal)
                ? args.OfType<TSettlement>().Concat(args.OfType<IEnumerable<TSettlement>>().SelectMany(s => s)).Where(s => ((IBusinessObject)s).IsNew).ToList()
                : new List<TSettlement>();
            var result = base.Invoke(method, args);
            if (method.Name == "GetNewItem" && args.Length == 1 && args[0] is IEntity)
            {
                // a new settlement of the debit or credit handed in, for its card
                Documents.Property(result, Settled).SetValue(result, ((IEntity)args[0]).Id);
                Documents.Property(result, "CardId").SetValue(result, Documents.Property(args[0], "CardId").GetValue(args[0]));
            }
            foreach (var settlement in settling.Where(s => !((IBusinessObject)s).IsNew))
            {
                var lines = ((IEnumerable)Documents.Property(settlement, "Lines").GetValue(settlement)).Cast<object>().ToList();
                foreach (var line in lines)
                {
                    var paid = Documents.Property(line, "SaleEventId") ?? Documents.Property(line, "SaleOrderId") ?? Documents.Property(line, "PurchaseEventId") ?? Documents.Property(line, "PurchaseOrderId");
                    Pay(paid == null ? null : paid.GetValue(line), Amount(line));
                }
                Pay(Documents.Property(settlement, Settled).GetValue(settlement), -lines.Sum(Amount));
            }
            return result;
        }

        /// <summary>The property of the settlement that names the debit or credit it settles.</summary>
        protected abstract string Settled { get; }

        private static decimal Amount(object line)
        {
            return ((IMutableAmount)Documents.Property(line, "Amount").GetValue(line)).Value;
        }

        /// <summary>Raises the paid to date of the stored document of the id (a bill, invoice or order) by the amount.</summary>
        private void Pay(object id, decimal amount)
        {
            var document = CompanyFile.Entities(typeof(IEntity)).FirstOrDefault(e => Equals(e.Id, id) && Documents.Property(e, "PaidToDate") != null);
            if (document != null)
            {
                ((IMutableAmount)Documents.Property(document, "PaidToDate").GetValue(document)).Value += amount;
            }
        }
    }

    /// <summary>A supplier's debit applied to bills.</summary>
    public class SettlePurchaseReturnEventService : SettlementService<ISettlePurchaseReturnEvent>
    {
        protected override string Settled
        {
            get { return "PurchaseEventId"; }
        }
    }

    /// <summary>A customer's credit applied to invoices and orders.</summary>
    public class SettleSaleReturnEventService : SettlementService<ISettleSaleReturnEvent>
    {
        protected override string Settled
        {
            get { return "SaleEventId"; }
        }
    }

    /// <summary>
    /// The bank feed import: the transactions of the feed handed in are stored; it answers how many. A statement file imported into an account
    /// (Import(accountId, fileName, file, dateFormat)) is stored as an import of the account and file name, its statement lines as the account's
    /// feed lines of that import; the import history lists an account's imports, an import's lines are found by its id, and deleting an import
    /// deletes it with its lines.
    /// </summary>
    public class BankFeedImportService : GenericService
    {
        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name == "Import" && args.Length == 4 && args[2] is IBankFeedFileImportObject)
            {
                return ImportFile((int)args[0], (string)args[1], (IBankFeedFileImportObject)args[2]);
            }
            switch (method.Name)
            {
                case "GetBankFeedImportInformation":
                    return CompanyFile.Entities(typeof(IBankFeedImportInformation)).Cast<IBankFeedImportInformation>().Where(i => i.AccountId == (int)args[0]).ToList();
                case "GetBankFeedImportTransactions":
                    return LinesOf((int)args[0]);
                case "DeleteImportInformationAndTransactions":
                    foreach (var imported in LinesOf((int)args[0]).Cast<IEntity>().Concat(CompanyFile.Entities(typeof(IBankFeedImportInformation)).Where(i => i.Id == (int)args[0])).ToList())
                    {
                        CompanyFile.Delete(imported);
                    }
                    return null;
            }
            var feed = method.Name == "Import" && args.Length == 1 ? args[0] as IBankFeedImportObject : null;
            if (feed == null)
            {
                return base.Invoke(method, args);
            }
            var transactions = (feed.BankFeedTransactionLines ?? Enumerable.Empty<IBankFeedTransactionLine>()).ToList();
            transactions.ForEach(t => CompanyFile.Insert(t));
            return transactions.Count;
        }

        /// <summary>Stores the file's import and its statement lines as the account's feed lines of it (money out less than nothing); answers how many lines.</summary>
        private int ImportFile(int accountId, string fileName, IBankFeedFileImportObject file)
        {
            var import = GenericEntity.Create<IBankFeedImportInformation>();
            (import.AccountId, import.FileName) = (accountId, fileName);
            CompanyFile.Insert(import);
            var lines = (file.BankStatementLines ?? Enumerable.Empty<VALNEVIK.Huxley.API.Services.Banking.IBankStatementLine>()).ToList();
            foreach (var statementLine in lines)
            {
                var line = GenericEntity.Create<IBankFeedTransactionLine>();
                (line.AccountId, line.BankFeedEventId, line.Date, line.Description) = (accountId, import.Id, statementLine.Date, statementLine.Description);
                line.Amount = statementLine.IsCredit ? statementLine.Amount : -statementLine.Amount;
                CompanyFile.Insert(line);
            }
            return lines.Count;
        }

        /// <summary>The feed lines imported with the import of the id.</summary>
        private List<IBankFeedTransactionLine> LinesOf(int importId)
        {
            return CompanyFile.Entities(typeof(IBankFeedTransactionLine)).Cast<IBankFeedTransactionLine>().Where(l => l.BankFeedEventId == importId).ToList();
        }
    }

    /// <summary>The store of the ids a user selected on a screen: each key's ids are kept until the key is deleted.</summary>
    public class SelectedItemStoreService : GenericService
    {
        private static readonly ConditionalWeakTable<CompanyFile, Dictionary<string, List<int>>> Kept = new ConditionalWeakTable<CompanyFile, Dictionary<string, List<int>>>();

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var kept = Kept.GetOrCreateValue(CompanyFile);
            List<int> ids;
            switch (method.Name)
            {
                case "GetSelectedItemIdByKey":
                    return kept.TryGetValue((string)args[0], out ids) ? ids.ToList() : new List<int>();
                case "DeleteSelectedItemIdByKey":
                    kept.Remove((string)args[0]);
                    return null;
                case "InsertSelectedItemId":
                    if (!kept.TryGetValue((string)args[0], out ids))
                    {
                        kept[(string)args[0]] = ids = new List<int>();
                    }
                    ids.AddRange((IEnumerable<int>)args[1] ?? Enumerable.Empty<int>());
                    return null;
            }
            return base.Invoke(method, args);
        }
    }
}
