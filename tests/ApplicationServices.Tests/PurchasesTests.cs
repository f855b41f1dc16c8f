/*
 * Exercises each purchase container service end to end on a shared fixture, Purchases. The fixture
 * opens a test company file holding a bank account, an expense account, a supplier and a stored
 * bill owing 100 + 10 tax = 110. A test asks the fixture for a service by interface, builds or
 * loads a container and processes it. It then checks balances due, the entities stored in the
 * file, or the calls RunNewStack recorded for the file. Fixture helpers make a second bill
 * (NewBill), default account settings (Default) and order deposits (Deposit), so each test adds
 * only what its case needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.EventTemplates;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.ApplicationServices.ImportExport;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using Xunit;

namespace ApplicationServices.Tests;

/// <summary>The purchase services, each through Application.CreateService on a company file with a supplier, accounts and a bill.</summary>
public class PurchasesTests
{
    /// <summary>A company file with a bank account, an expense account, a supplier and a bill of 110 owed to it.</summary>
    internal sealed class Purchases
    {
        /// <summary>
        /// One company file per fixture. Every service and entity of a test comes from it, and
        /// RunNewStack.CallsFor looks up recorded calls by it.
        /// </summary>
        public readonly CompanyFile File = TestCompanyFile.Open();
        public readonly IAccount Bank;
        public readonly IAccount Expense;
        public readonly ISupplier Supplier;
        public readonly IPurchaseEvent Bill;

        public Purchases()
        {
            Bank = File.Stored<IAccount>();
            Expense = File.Stored<IAccount>();
            // The supplier is inserted through the card service rather than File.Stored, then
            // given the supplier type and the company name that memos and lookups in the tests
            // expect.
            Supplier = (ISupplier)File.Service<IBusinessObjectService<ICard>>().InsertItem(File.New<ISupplier>());
            Supplier.Type = CardType.Supplier;
            Supplier.CompanyName = "Paper Supplies";
            Bill = File.New<IPurchaseEvent>();
            Bill.EventId = "B0001";
            Bill.CardId = Supplier.Id;
            // Amount and tax are held apart: 100 + 10 makes the 110 that pay-bill and register
            // tests read as the balance due.
            Bill.Amount.Value = 100m;
            Bill.EffectiveTaxAmount.Value = 10m;
            Bill.DateOccurred = new DateTime(2026, 3, 2);
            // Stored only once its fields are set; tests use it as the existing, non-new bill.
            File.Stored(Bill);
        }

        /// <summary>A new bill of the supplier for two boxes of paper at 10 each, with 10% tax on the line.</summary>
        public IPurchaseEvent NewBill(out IPurchaseEventItemLine line)
        {
            // Taken from the purchase-event service and not stored here, so the bill stays new
            // until a test stores or processes it.
            var bill = Service<ISAPIPurchaseEventService>().GetNewItem();
            bill.CardId = Supplier.Id;
            bill.EventId = "B0002";
            bill.DateOccurred = new DateTime(2026, 3, 9);
            line = File.New<IPurchaseEventItemLine>();
            // The line's item is a separate stored item with nothing else set; tests that need an
            // inventoried item make their own.
            line.ItemId = File.Stored<IItem>().Id;
            line.UnitCount = 2m;
            line.UnitAmount.Value = 10m;
            line.Amount.Value = 20m;
            line.TaxTransaction = File.New<ITaxTransaction>();
            line.TaxTransaction.TaxCodeId = File.Stored<ITaxCode>().Id;
            // Tax sits both on the line's tax transaction and on the bill (2 on 20), so the bill's
            // 22 total matches its one line.
            line.TaxTransaction.EffectiveTaxAmount.Value = 2m;
            bill.Lines.Add(line);
            bill.Amount.Value = 20m;
            bill.EffectiveTaxAmount.Value = 2m;
            return bill;
        }

        public IDefaultAccountSetting Default(DefaultAccountSettingType type, IAccount account)
        {
            // Each call stores a further setting; a test calls this once for each setting type it
            // relies on.
            var setting = File.Stored<IDefaultAccountSetting>();
            setting.SettingType = type;
            setting.AccountId = account.Id;
            return setting;
        }

        /// <summary>A stored bill payment that pays the amount towards the order.</summary>
        public IPayBillEvent Deposit(IPurchaseOrder order, decimal amount)
        {
            var deposit = File.New<IPayBillEvent>();
            var toOrder = File.New<IPayBillToPurchaseOrderLine>();
            (toOrder.PurchaseOrderId, toOrder.Amount.Value) = (order.Id, amount);
            deposit.Lines.Add(toOrder);
            return File.Stored(deposit);
        }

        public T Service<T>()
        {
            return File.Service<T>();
        }
    }

    [Fact]
    public void ESAAccountsContainerSetsTheOpeningBalances()
    {
        var purchases = new Purchases();
        var service = purchases.Service<IESAAccountsContainerService>();
        var container = service.GetNewContainer();
        // Balances are keyed by account id; the negative -250 is stored as given.
        container.AccountBalance = new Dictionary<int, decimal> { { purchases.Bank.Id, 1500m }, { purchases.Expense.Id, -250m } };

        service.ProcessContainer(container);

        Assert.Equal((1500m, -250m), (purchases.Bank.OpeningBalance.Value, purchases.Expense.OpeningBalance.Value));
    }

    [Fact]
    public void HistoricalPurchaseContainerStartsOnTheBankingAccountAndSavesThePurchase()
    {
        var purchases = new Purchases();
        // A new historical-purchase container starts on the CoreBanking default account and with
        // one line.
        purchases.Default(DefaultAccountSettingType.CoreBanking, purchases.Bank);
        var service = purchases.Service<IHistoricalPurchaseContainerService>();

        var container = service.GetNewContainer();
        Assert.Equal(purchases.Bank.Id, container.HistoricalPurchase.AccountId);
        Assert.Single(container.HistoricalPurchase.Lines);
        container.HistoricalPurchase.Memo = "Owed at start";
        service.ProcessContainer(container);

        // Reloading by id through the service shows the purchase was saved: the memo survives and
        // the entity is no longer new.
        var loaded = service.GetContainerObjectById(container.HistoricalPurchase.Id).HistoricalPurchase;
        Assert.Equal(("Owed at start", false), (loaded.Memo, loaded.IsNew));
    }

    [Fact]
    public void PayBillContainerPaysTheBillWhoseBalanceDueFallsByTheAmountAndSavesTheFinanceCharge()
    {
        var purchases = new Purchases();
        var service = purchases.Service<IPayBillContainerService>();
        // The amount owed before payment is read through the same summary call used after it: 110
        // from the fixture bill.
        service.InitBaseBusinessEventSummary(false, purchases.Supplier.Id, false, purchases.Bank.Id, out _, out var owedBefore, out _, out _);
        var container = service.GetNewContainer();
        var payBill = container.PayBill;
        payBill.CardId = purchases.Supplier.Id;
        payBill.AccountId = purchases.Bank.Id;
        var payment = purchases.Service<IPayBillEventService>().GetNewEventLine();
        payment.PurchaseEventId = purchases.Bill.Id;
        payment.Amount.Value = 60m;
        payBill.Lines.Add(payment);
        // The container's own FinanceChargeLine is both filled and added to the pay-bill lines.
        // With isFinanceChargeRequired set, processing saves a separate finance charge for
        // LineAmount on LineAccountId and points this line at it.
        container.FinanceChargeLine.Amount.Value = 12.5m;
        payBill.Lines.Add(container.FinanceChargeLine);
        container.isFinanceChargeRequired = true;
        container.LineAccountId = purchases.Expense.Id;
        container.LineAmount = 12.5m;
        container.Memo = "Late fee";
        // The time of day is dropped: the saved finance charge is dated at midnight of the same
        // day.
        container.DateOccured = new DateTime(2026, 3, 14, 9, 30, 0);
        container.CreatedByScreen = new KeyValuePair<string, PropertyObject>("CreatedByScreen", new PropertyObject(3));
        container.IsTaxInclusiveOnScreen = new KeyValuePair<string, PropertyObject>("IsTaxInclusiveOnScreen", new PropertyObject(true));

        service.ProcessContainerPayBill(container, out var processed);

        service.InitBaseBusinessEventSummary(false, purchases.Supplier.Id, false, purchases.Bank.Id, out _, out var owedAfter, out _, out _);
        // Paying 60 on the 110 bill leaves 50, seen both in the supplier summary and in the bill's
        // own balance due.
        Assert.Equal((110m, 50m, 50m), (owedBefore, owedAfter, purchases.Bill.GetBalanceDue()));

        var charge = processed.FinanceCharge;
        Assert.False(charge.IsNew);
        Assert.Equal(("Late fee", purchases.Supplier.Id, new DateTime(2026, 3, 14)), (charge.Memo, charge.CardId.Value, charge.DateOccurred));
        var chargeLine = Assert.Single(charge.Lines);
        Assert.Equal((purchases.Expense.Id, 12.5m), (chargeLine.AccountId.Value, chargeLine.Amount.Value));
        // The reloaded pay bill keeps both lines in order: 60 to the bill, then 12.5 to the
        // finance charge just saved.
        var loaded = service.GetContainerObjectById(payBill.Id).PayBill;
        Assert.Equal(new[] { ((int?)purchases.Bill.Id, 60m), (charge.Id, 12.5m) },
            loaded.Lines.Cast<IPayBillToPurchaseEventLine>().Select(l => (l.PurchaseEventId, l.Amount.Value)));
    }

    [Fact]
    public void ApplyToPurchaseContainerAppliesADebitToTwoBillsLoweringTheirBalancesDueAndLoadsItWithTheDebit()
    {
        var purchases = new Purchases();
        var secondBill = purchases.File.New<IPurchaseEvent>();
        secondBill.CardId = purchases.Supplier.Id;
        secondBill.Amount.Value = 40m;
        purchases.File.Stored(secondBill);
        var debit = purchases.File.New<IPurchaseEvent>();
        debit.CardId = purchases.Supplier.Id;
        debit.Amount.Value = -50m;
        purchases.File.Stored(debit);
        var service = purchases.Service<IApplyToPurchaseContainerService>();
        // Loading the composite by the debit's id links that debit and sets the settle event's
        // card to the debit's supplier.
        var container = service.GetNewCompositeObjectById(null, debit.Id).ObjectContainer;
        Assert.Equal((debit, (int?)purchases.Supplier.Id), (container.LinkedPurchase, container.SettleEvent.CardId));
        // The -50 debit is split 30 to the fixture bill and 20 to the second bill, which uses it
        // up exactly.
        foreach (var (bill, amount) in new[] { (purchases.Bill, 30m), (secondBill, 20m) })
        {
            var applied = purchases.Service<ISAPISettlePurchaseReturnEventService>().GetNewPurchaseEventLine();
            applied.PurchaseEventId = bill.Id;
            applied.Amount.Value = amount;
            container.SettleEvent.Lines.Add(applied);
        }

        Assert.True(service.ProcessContainerApplyToPurchase(container, out var results, out var processed));

        Assert.Empty(results);
        // After applying, the balances are 110 - 30 = 80, 40 - 20 = 20, and the debit's -50 + 50 =
        // 0; no result messages come back.
        Assert.Equal((80m, 20m, 0m), (purchases.Bill.GetBalanceDue(), secondBill.GetBalanceDue(), debit.GetBalanceDue()));
        // Loading the saved settle event by its own id brings back the same debit object as
        // LinkedPurchase and both line amounts in their order.
        var loaded = service.GetCompositeObjectById(null, processed.SettleEvent.Id).ObjectContainer;
        Assert.Same(debit, loaded.LinkedPurchase);
        Assert.Equal(new[] { 30m, 20m }, loaded.SettleEvent.Lines.Select(l => l.Amount.Value));
    }

    [Fact]
    public void PrintPurchasesContainerRemembersTheLastPurchaseTypeChosen()
    {
        var purchases = new Purchases();
        var service = purchases.Service<IPrintPurchasesContainerService>();

        // The print filter asks for Email; the email filter is blank, so the email type falls back
        // to All.
        var first = service.GetPrintPurchasesContainer(null, new PurchaseSummaryFilterDTO { PurchaseType = PurchaseType.Email },
            new PurchaseSummaryFilterDTO { IsBlankType = true }).ObjectContainer;
        // A second call with both filters blank gets Email back for printing, read from the stored
        // user property.
        var again = service.GetPrintPurchasesContainer(null, new PurchaseSummaryFilterDTO { IsBlankType = true },
            new PurchaseSummaryFilterDTO { IsBlankType = true }).ObjectContainer;

        Assert.Equal((PurchaseType.Email, PurchaseType.All), (first.CurrentPrintPurchaseType, first.CurrentEmailPurchaseType));
        Assert.Equal((PurchaseType.Email, PurchaseType.All), (again.CurrentPrintPurchaseType, again.CurrentEmailPurchaseType));
        // Only the print choice is stored, as an int user property named 'LastPurchaseType.Print';
        // the blank email filter stores nothing.
        var stored = (IUserPropertyInt)Assert.Single(purchases.File.Entities(typeof(IUserProperty)));
        Assert.Equal(("LastPurchaseType.Print", (int?)PurchaseType.Email), (stored.Name, stored.Value));
    }

    [Fact]
    public void InTrayContainerHandsDocumentLinksToTheNewStack()
    {
        var purchases = new Purchases();
        var service = purchases.Service<IInTrayContainerService>();
        var document = purchases.File.New<ILinkedDocument>();
        document.DocumentId = Guid.NewGuid();

        // Each in-tray call is forwarded to the new stack, whose recorded answers here are empty
        // lists and null metadata.
        Assert.Empty(service.LinkDocument(document));
        Assert.Empty(service.UnlinkDocument(document));
        Assert.Null(service.GetDocumentMetadata(document.DocumentId.ToString()));
        service.DeleteDocument(document.DocumentId.ToString());

        var calls = RunNewStack.CallsFor(purchases.File);
        // Linking and unlinking go through the same InvokeUpdateLinkedDocument call, told apart by
        // the container's Unlinking flag. Index 1 of each recorded call holds what the service
        // handed over: a container for link, unlink and delete, and a list of document id strings
        // for metadata.
        Assert.Equal(new[] { "InvokeUpdateLinkedDocument", "InvokeUpdateLinkedDocument", "InvokeGetDocumentMetadata", "InvokeDeleteLinkedDocument" }, calls.Select(c => c.Key));
        var links = calls.Take(2).Select(c => (ILinkedDocumentContainer)c.Value[1]).ToList();
        Assert.Equal(new[] { (document, false), (document, true) }, links.Select(l => (l.LinkedDocument, l.Unlinking)));
        Assert.Equal(new[] { document.DocumentId.ToString() }, (IEnumerable<string>)calls[2].Value[1]);
        Assert.Equal(document.DocumentId, ((ILinkedDocumentContainer)calls[3].Value[1]).LinkedDocument.DocumentId);
    }

    [Fact]
    public void LinkExistingBillContainerLinksADocumentTheNewStackAccepts()
    {
        var purchases = new Purchases();
        var service = purchases.Service<ILinkExistingBillContainerService>();
        var document = purchases.File.New<ILinkedDocument>();

        // The new stack accepts the link (true); GetPurchaseEvents is forwarded as a second,
        // separate call.
        Assert.True(service.LinkDocument(document));
        service.GetPurchaseEvents(null, null);

        var calls = RunNewStack.CallsFor(purchases.File);
        Assert.Equal(new[] { "InvokeUpdateLinkedDocument", "InvokeGetPurchaseEvents" }, calls.Select(c => c.Key));
        Assert.Same(document, ((ILinkedDocumentContainer)calls[0].Value[1]).LinkedDocument);
    }

    [Fact]
    public void PurchaseEventContainerAsksTheNewStackHowToPayABillOnline()
    {
        var purchases = new Purchases();
        var service = purchases.Service<IPurchaseEventContainerService>();

        // The online payment data comes from the new stack, which here returns no URL; the
        // document id reaches it unchanged inside a container.
        Assert.Null(service.GetPayBillOnlineData("doc-1").Url);

        var call = Assert.Single(RunNewStack.CallsFor(purchases.File));
        Assert.Equal(("InvokeGetPayBillOnlineData", "doc-1"), (call.Key, ((IPayBillOnlineDataContainer)call.Value[1]).DocumentId));
    }

    [Fact]
    public void PurchaseBillContainerSavesABillAndPutsWhatIsNotYetDeliveredOnBackOrderWithItsOwnTax()
    {
        var purchases = new Purchases();
        var bill = purchases.NewBill(out var line);
        // A 10% GST code given to the line container, whose prices are tax-inclusive
        // (IsTaxExclusive false).
        var gst = purchases.File.Stored<ITaxCode>();
        gst.CodeType = TaxCodeType.Gst;
        gst.Rate = 10;
        var service = purchases.Service<IPurchaseBillContainerService>();
        var container = service.GetNewContainer();
        container.PurchaseEvent = bill;
        // 2 units are billed now, and 3 more go on back order at a tax-inclusive 11 each.
        container.PurchaseEventItemLines = new List<PurchaseEventItemLineContainer>
        {
            new PurchaseEventItemLineContainer { ItemLine = line, UnitCount = 2m, UnitBackOrder = 3m, UnitAmount = 11m, TaxCode = gst, IsTaxExclusive = false }
        };

        service.ProcessContainer(container);

        var saved = Assert.Single(purchases.File.Entities(typeof(IPurchaseEvent)).Cast<IPurchaseEvent>(), e => e.EventId == "B0002");
        // The saved bill keeps its 2 billed units and its 20 + 2 = 22.
        Assert.Equal((22m, 2m), (saved.Amount.Value + saved.EffectiveTaxAmount.Value, saved.EffectiveTaxAmount.Value));
        Assert.Equal(2m, Assert.IsAssignableFrom<IPurchaseEventItemLine>(Assert.Single(saved.Lines)).UnitCount);
        var order = (IPurchaseOrder)Assert.Single(purchases.File.Entities(typeof(IPurchaseOrder)));
        // The back order is a purchase order for the same supplier, pointing at the saved bill
        // through BackOrderedEventId. Its line is 3 units at 11 inclusive = 33, of which 10% GST
        // is 3 and the amount is 30.
        Assert.Equal(((int?)saved.Id, (int?)purchases.Supplier.Id), (order.BackOrderedEventId, order.CardId));
        var backOrdered = Assert.IsAssignableFrom<IPurchaseOrderItemLine>(Assert.Single(order.Lines));
        Assert.Equal((line.ItemId, 3m, 30m, 3m), (backOrdered.ItemId, backOrdered.UnitCount, backOrdered.Amount.Value, backOrdered.TaxTransaction.EffectiveTaxAmount.Value));
    }

    [Fact]
    public void ABillsTaxExclusiveBackOrderKeepsItsUnitPriceSoTheBillMadeFromItComesToUnitsTimesPrice()
    {
        var purchases = new Purchases();
        var bill = purchases.NewBill(out var line);
        var gst = purchases.File.Stored<ITaxCode>();
        (gst.CodeType, gst.Rate) = (TaxCodeType.Gst, 10);
        var service = purchases.Service<IPurchaseContainerService>();
        var container = service.GetCompositeObjectNewPurchaseBillContainer(null, new PurchaseEventResetParameters { CardId = purchases.Supplier.Id }).ObjectContainer;
        container.PurchaseEvent = bill;
        container.PurchaseEventItemLines = new List<PurchaseEventItemLineContainer>
        {
            new PurchaseEventItemLineContainer { ItemLine = line, UnitCount = 2m, UnitBackOrder = 3m, UnitAmount = 10m, TaxCode = gst, IsTaxExclusive = true }
        };
        service.ProcessContainer(container, out _, out _, out _, out _, out _);
        var backOrder = (IPurchaseOrder)Assert.Single(purchases.File.Entities(typeof(IPurchaseOrder)));
        // Changing the original line's unit price after saving must not reach the back order; the
        // bill made from it uses the 10 kept on the order line.
        line.UnitAmount.Value = 12m;

        // A new bill loaded from the back order (PurchaseOrder load action with its id) comes to 3
        // × 10 = 30, plus 10% tax, 33 in all.
        var fromBackOrder = service.GetCompositeObjectNewPurchaseBillContainer(null,
            new PurchaseEventResetParameters { PurchaseBillLoadAction = PurchaseBillLoadAction.PurchaseOrder, ReferenceId = backOrder.Id }).ObjectContainer.PurchaseEvent;

        var billed = Assert.IsAssignableFrom<IPurchaseEventItemLine>(Assert.Single(fromBackOrder.Lines));
        Assert.Equal((3m, 10m, 30m, 33m), (billed.UnitCount, billed.UnitAmount.Value, billed.Amount.Value, fromBackOrder.Amount.Value + fromBackOrder.EffectiveTaxAmount.Value));
    }

    [Fact]
    public void ReceiveItemsContainerRecordsTheInventoriedItemsReceivedOnTheOrder()
    {
        var purchases = new Purchases();
        // The received items post against the ReceiveItemDefaultLiability account, checked below
        // as the receipt's account.
        var liability = purchases.Default(DefaultAccountSettingType.ReceiveItemDefaultLiability, purchases.Expense);
        var paper = purchases.File.Stored<IItem>();
        paper.IsInventoried = true;
        var service = purchases.Service<IReceiveItemsContainerService>();
        var orders = purchases.Service<ISAPIPurchaseOrderService>();
        var order = orders.GetNewItem();
        order.CardId = purchases.Supplier.Id;
        order.EventId = "PO0001";
        order.DateOccurred = new DateTime(2026, 3, 5);
        var ordered = orders.GetNewItemLine();
        ordered.ItemId = paper.Id;
        ordered.UnitCount = 5m;
        ordered.UnitAmount.Value = 10m;
        ordered.Amount.Value = 50m;
        order.Lines.Add(ordered);
        var container = service.GetNewContainer();
        container.PurchaseOrder = order;
        container.SelectedSupplier = purchases.Supplier;
        // Receiving exactly the 5 ordered leaves no surplus; the receipt line carries 5 × 10 = 50.
        container.PurchaseOrderReceiveItems = new List<PurchaseOrderReceiveItemLineContainer>
        {
            new PurchaseOrderReceiveItemLineContainer { PurchaseOrderLine = ordered, IsInventory = true, Quantity = 5m, PurchaseOrderUnitCount = 5m, UnitAmount = 10m, IsTaxExclusive = true }
        };

        service.ProcessContainer(container);

        var received = (IReceiveItemEvent)Assert.Single(purchases.File.Entities(typeof(IReceiveItemEvent)));
        // The receipt points back at the order, takes the supplier and reuses the order's number
        // as its own; the order is saved along with it.
        Assert.Equal((order.Id, liability.AccountId, purchases.Supplier.Id, "PO0001"), (received.SourcePurchaseOrderId.Value, received.AccountId, received.CardId.Value, received.EventId));
        var receivedLine = Assert.Single(received.Lines);
        Assert.Equal((paper.Id, 5m, 50m, 10m), (receivedLine.ItemId.Value, receivedLine.UnitCount, receivedLine.Amount.Value, receivedLine.UnitAmount.Value));
        Assert.False(order.IsNew);
    }

    [Fact]
    public void PurchaseRegisterContainerListsTheSuppliersOrdersAndBillsAndItsDebitsApart()
    {
        var purchases = new Purchases();
        // This supplier's order and bill are listed, while the -40 debit goes to
        // PurchaseReturnsSummary instead. The bill for another card id is left out.
        var order = purchases.File.Stored<IPurchaseOrder>();
        order.CardId = purchases.Supplier.Id;
        order.DateOccurred = new DateTime(2026, 3, 1);
        var debit = purchases.File.Stored<IPurchaseEvent>();
        debit.CardId = purchases.Supplier.Id;
        debit.Amount.Value = -40m;
        var otherSuppliers = purchases.File.Stored<IPurchaseEvent>();
        otherSuppliers.CardId = purchases.Supplier.Id + 100;
        var service = purchases.Service<IPurchaseRegisterContainerService>();

        var container = service.GetAllPurchaseRegisterSummary(null, purchases.Supplier.Id, new DateTime(2026, 3, 1), new DateTime(2026, 3, 31)).ObjectContainer;

        // The order comes before the bill. The order is dated on the range's first day and is
        // still included.
        Assert.Equal(new[] { (order.Id, PurchaseRegisterType.PurchaseOrder), (purchases.Bill.Id, PurchaseRegisterType.PurchaseEvent) },
            container.PurchaseRegisters.Select(r => (r.Id, r.PurchaseType)));
        Assert.Equal((debit.Id, -40m), (Assert.Single(container.PurchaseReturnsSummary).Id, container.PurchaseReturnsSummary.Single().BalanceDue));
    }

    [Fact]
    public void PurchaseRegisterShowsATaxExclusiveOrdersTotalLessItsDepositAsItsBalanceDue()
    {
        var purchases = new Purchases();
        var order = purchases.File.New<IPurchaseOrder>();
        (order.EventId, order.CardId, order.DateOccurred) = ("PO-7001", purchases.Supplier.Id, new DateTime(2026, 3, 4));
        // The order is marked tax-exclusive on screen, so its total is its amounts plus their tax.
        order.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen] = new PropertyObject(false);
        foreach (var (amount, tax) in new[] { (100m, 10m), (118m, 11.80m) })
        {
            var line = purchases.File.New<IPurchaseOrderItemLine>();
            line.Amount.Value = amount;
            line.TaxTransaction = purchases.File.New<ITaxTransaction>();
            line.TaxTransaction.EffectiveTaxAmount.Value = tax;
            order.Lines.Add(line);
        }
        purchases.File.Stored(order);
        // Balance due: (100 + 10) + (118 + 11.80) = 239.80 ordered, less the 50 deposit, gives
        // 189.80.
        purchases.Deposit(order, 50m);

        var container = purchases.Service<IPurchaseRegisterContainerService>().GetAllPurchaseRegisterSummary(null, purchases.Supplier.Id, null, null).ObjectContainer;

        Assert.Equal(189.80m, container.PurchaseRegisters.Single(r => r.Id == order.Id).BalanceDue);
    }

    [Fact]
    public void PrintPurchasesListsThePurchasesToPrintAndThoseToEmail()
    {
        var purchases = new Purchases();
        // Stores an order with a number, a day of the month and the document action it is meant
        // for.
        IPurchaseOrder Order(string number, int day, DocumentAction action)
        {
            var order = purchases.File.New<IPurchaseOrder>();
            (order.EventId, order.DateOccurred, order.DocumentActionIntended) = (number, new DateTime(2026, 3, day), action);
            return purchases.File.Stored(order);
        }
        // The orders are made out of date order, so the assertion shows the print list is sorted
        // by date, not by creation.
        var later = Order("PO0002", 9, DocumentAction.Print);
        var earlier = Order("PO0001", 2, DocumentAction.Print);
        var emailed = Order("PO0003", 3, DocumentAction.Email);
        var filter = new PurchaseSummaryFilterDTO { PurchaseType = PurchaseType.All };

        var container = purchases.Service<IPrintPurchasesContainerService>().GetPrintPurchasesContainer(null, filter, new PurchaseSummaryFilterDTO { PurchaseType = PurchaseType.All }).ObjectContainer;

        // Print-intended orders fill PrintSummaryForPurchaseOrders, earliest first; the
        // email-intended one goes only to EmailSummaryForPurchaseOrders.
        Assert.Equal(new[] { (earlier.Id, PrintSource.PurchaseOrder, "PO0001"), (later.Id, PrintSource.PurchaseOrder, "PO0002") },
            container.PrintSummaryForPurchaseOrders.Select(p => (p.Id, p.Type, p.PurchaseNumber)));
        Assert.Equal(new[] { emailed.Id }, container.EmailSummaryForPurchaseOrders.Select(p => p.Id));
    }

    [Fact]
    public void BalancesSupplierContainerListsWhatIsOwedInDateOrderWithThePayablesBalance()
    {
        var purchases = new Purchases();
        var order = purchases.File.Stored<IPurchaseOrder>();
        order.DateOccurred = new DateTime(2026, 2, 20);
        // A bill paid in full (30 of 30) owes nothing and does not appear in the list.
        var paid = purchases.File.Stored<IPurchaseEvent>();
        paid.Amount.Value = 30m;
        paid.PaidToDate.Value = 30m;
        var service = purchases.Service<IBalancesSupplierContainerService>();

        var container = service.GetBalancesSupplierContainer(null).ObjectContainer;

        // The order, dated before the fixture bill, is listed first; the bill's balance due is its
        // whole 110.
        Assert.Equal(new[] { order.Id, purchases.Bill.Id }, container.PurchaseRegisterSummary.Select(r => r.Id));
        Assert.Equal(110m, container.PurchaseRegisterSummary.Last().BalanceDue);
    }

    [Fact]
    public void FindPurchasesListsEachBillWithItsSuppliersName()
    {
        var purchases = new Purchases();
        // A bill with no supplier card set is still listed, with an empty card name.
        var cashBill = purchases.File.Stored<IPurchaseEvent>();
        cashBill.EventId = "B0003";
        cashBill.Amount.Value = 15m;
        purchases.Supplier.Name = "Paper Supplies";

        var found = purchases.Service<IFindPurchasesHelperService>().GetAllPurchasesList();

        // Amount is the bill's amount without tax: 100, not 110.
        Assert.Equal(new[] { (purchases.Bill.Id, "B0001", (decimal?)100m, "Paper Supplies"), (cashBill.Id, "B0003", 15m, "") },
            found.Select(f => (f.PurchaseId, f.PurchaseEventId, f.Amount, f.CardName)));
    }

    [Fact]
    public void PurchaseBillTemplateContainerSavesARecurringBillThatKeepsItsChanges()
    {
        var purchases = new Purchases();
        var service = purchases.Service<IPurchaseBillTemplateContainerService>();
        var container = service.GetNewContainer();
        // A new template that is recorded automatically and keeps changes made to bills created
        // from it.
        container.IsNew = true;
        container.SubPeriodicSchedule = purchases.File.New<ISubPeriodicSchedule>();
        container.SaveMyChanges = container.IsAutomaticallyRecorded = true;
        container.Entity = purchases.NewBill(out _);
        container.CreateAction = purchases.File.New<ICreatePurchaseEventFromTemplateAction>();

        // True with no result messages means the template was saved. The create action is then
        // linked to it by TemplateId, and SaveChanges stays true.
        Assert.True(service.ProcessContainer(container, out var results));

        Assert.Empty(results);
        var template = Assert.Single(purchases.Service<IPurchaseEventTemplateService>().GetAllItems());
        Assert.Equal((template.Id, (bool?)true), (container.CreateAction.TemplateId, template.SaveChanges));
    }

    [Fact]
    public void PurchaseContainerSavesABillAndLoadsItBackWithItsSupplierAndBackOrder()
    {
        var purchases = new Purchases();
        // An open order already exists for the supplier. After the bill is saved with one
        // back-ordered unit, the supplier has two orders: this one and the new back order.
        var openOrder = purchases.File.Stored<IPurchaseOrder>();
        openOrder.CardId = purchases.Supplier.Id;
        var service = purchases.Service<IPurchaseContainerService>();
        var container = service.GetCompositeObjectNewPurchaseBillContainer(null, new PurchaseEventResetParameters { CardId = purchases.Supplier.Id }).ObjectContainer;
        Assert.True(container.PurchaseEvent.IsNew);
        container.PurchaseEvent = purchases.NewBill(out var line);
        container.PurchaseEventItemLines = new List<PurchaseEventItemLineContainer> { new PurchaseEventItemLineContainer { ItemLine = line, UnitBackOrder = 1m, IsTaxExclusive = true } };

        // The out values report the saved bill's id, supplier and number; the id is used to load
        // the bill back.
        service.ProcessContainer(container, out var savedId, out var savedCardId, out var savedEventId, out _, out _);

        Assert.Equal((purchases.Supplier.Id, "B0002"), (savedCardId, savedEventId));
        // The loaded bill still totals 22 on one line of 20, carries the same supplier object and
        // has a back-order link.
        var loaded = service.GetPurchaseBillContainerById(null, savedId, false, false, 0).ObjectContainer;
        Assert.Equal((22m, 20m, 1), (loaded.PurchaseEvent.Amount.Value + loaded.PurchaseEvent.EffectiveTaxAmount.Value, loaded.PurchaseEvent.Lines.Single().Amount.Value, loaded.PurchaseEvent.Lines.Count));
        Assert.Same(purchases.Supplier, loaded.SelectedSupplier);
        Assert.True(loaded.HasBackOrderLink);
        Assert.Equal(2, loaded.OrderAndQuoteSummaries.Count(s => s.PurchaseType == PurchaseRegisterType.PurchaseOrder));
    }

    [Fact]
    public void PayBillOffersTheSuppliersOpenBillsAndThePaidOnesWhenAsked()
    {
        var purchases = new Purchases();
        // Of the two extra bills, the first stays open at 22 and the second is paid in full (22 of
        // 22); a -40 debit is added as well.
        var second = purchases.File.Stored(purchases.NewBill(out _));
        var paid = purchases.File.Stored(purchases.NewBill(out _));
        paid.PaidToDate.Value = 22m;
        var debit = purchases.File.New<IPurchaseEvent>();
        (debit.CardId, debit.Amount.Value) = (purchases.Supplier.Id, -40m);
        purchases.File.Stored(debit);
        var service = purchases.Service<IPayBillContainerService>();

        // Open bills are the fixture bill at 110 and the second bill at 22. The paid bill and the
        // debit are not offered, and no order lines come back because the supplier has no orders.
        service.InjectPayBillLine(false, purchases.Supplier.Id, out var open, out var lines, out var orderLines);
        // With its first argument true, the summary also lists the paid bill, while the debit
        // still stays out.
        service.InitBaseBusinessEventSummary(true, purchases.Supplier.Id, false, purchases.Bank.Id, out var all, out _, out _, out _);

        Assert.Equal(new[] { (purchases.Bill.Id, PurchaseRegisterType.PurchaseEvent, 110m), (second.Id, PurchaseRegisterType.PurchaseEvent, 22m) }, open.Select(d => (d.Id, d.PurchaseType, d.BalanceDue)));
        Assert.Equal((2, 0), (lines.Count(), orderLines.Count()));
        Assert.Equal(new[] { purchases.Bill.Id, second.Id, paid.Id }, all.Select(e => e.Id));
    }

    [Fact]
    public void PayBillAutoAppliesASuppliersDebitToItsOpenBill()
    {
        var purchases = new Purchases();
        (purchases.Bill.Amount.Value, purchases.Bill.EffectiveTaxAmount.Value) = (120m, 12m);
        var debit = purchases.File.New<IPurchaseEvent>();
        (debit.CardId, debit.Amount.Value, debit.EffectiveTaxAmount.Value) = (purchases.Supplier.Id, -50m, -5m);
        purchases.File.Stored(debit);

        // One settlement applies the whole 55 of the debit to the bill, leaving 132 - 55 = 77 and
        // using the debit up.
        Assert.True(purchases.Service<IPayBillContainerService>().AutoApplyToPurchaseDebit(purchases.Supplier.Id, new DateTime(2026, 3, 20)));

        var settlement = (ISettlePurchaseReturnEvent)Assert.Single(purchases.File.Entities(typeof(ISettlePurchaseReturnEvent)));
        var line = (ISettlePurchaseReturnToPurchaseEventLine)Assert.Single(settlement.Lines);
        Assert.Equal((purchases.Bill.Id, 55m), (line.PurchaseEventId, line.Amount.Value));
        Assert.Equal((77m, 0m), (purchases.Bill.GetBalanceDue(), debit.GetBalanceDue()));
    }

    [Fact]
    public void BalancesSupplierContainerOffersTheStoredSupplierCards()
    {
        var purchases = new Purchases();
        var ink = purchases.File.Stored<ICard>();
        (ink.Type, ink.CompanyName) = (CardType.Supplier, "Ink Co");
        // A customer card is stored too, so the lookup must list only supplier cards, in the order
        // asserted.
        purchases.File.Stored<ICard>().Type = CardType.Customer;

        var container = purchases.Service<IBalancesSupplierContainerService>().GetBalancesSupplierContainer(null).ObjectContainer;

        Assert.Equal(new[] { (purchases.Supplier.Id, "Paper Supplies"), (ink.Id, "Ink Co") }, container.SupplierLookups.Select(s => (s.Id, s.CompanyName)));
    }

    [Fact]
    public void ItemRegisterCountsTheItemsReceivedOnAnOrderOnHand()
    {
        var purchases = new Purchases();
        var drill = purchases.File.Stored<IItem>();
        // A receipt of 4 units worth 360 for the item, dated inside the queried range.
        var received = purchases.File.New<IReceiveItemEvent>();
        received.DateOccurred = new DateTime(2026, 3, 6);
        var line = purchases.File.New<IReceiveItemEventLine>();
        (line.ItemId, line.UnitCount, line.Amount.Value) = (drill.Id, 4m, 360m);
        received.Lines.Add(line);
        purchases.File.Stored(received);

        var container = purchases.Service<IItemRegisterContainerService>().GetItemRegisterList(null, DateTime.Today, new DateTime(2026, 3, 1), new DateTime(2026, 3, 31), drill.Id).ObjectContainer;

        // On-hand quantity comes back as a double and value as a decimal: 4 and 360 after the one
        // receipt, which is also the only register row.
        Assert.Equal((4d, 360m), (container.LastOnHandQuantity, container.LastCurrentValue));
        Assert.Equal(new[] { (received.Id, 4m, 360m) }, container.ItemRegisterList.Select(r => (r.Id, r.Quantity, r.Amount)));
    }

    [Fact]
    public void PurchaseOrderMadeFromItemsToBuyIsDueWithItsTax()
    {
        var purchases = new Purchases();
        var gst = purchases.File.Stored<ITaxCode>();
        (gst.CodeType, gst.Rate) = (TaxCodeType.Gst, 10);
        var paper = purchases.File.Stored<IItem>();
        (paper.PurchasedItem.SupplierId, paper.PurchasedItem.LastPurchasedPrice, paper.PurchasedItem.BuyTaxCodeId) = (purchases.Supplier.Id, 132m, gst.Id);
        var shortfall = purchases.File.New<IBuildOrBuySummary>();
        (shortfall.ItemId, shortfall.Quantity) = (paper.Id, 4m);
        // Reset parameters that build a new order from items to buy: 4 units of the item.
        var reset = new PurchaseOrderResetParameters { PurchaseOrderLoadAction = PurchaseOrderLoadAction.NewFromItem, ItemSummary = new[] { shortfall } };

        var container = purchases.Service<IPurchaseContainerService>().GetCompositeObjectNewPurchaseOrderContainer(null, reset).ObjectContainer;
        Assert.True(purchases.Service<IPurchaseOrderContainerService>().ProcessContainer(container, out _));

        var register = purchases.Service<IPurchaseRegisterContainerService>().GetAllPurchaseRegisterSummary(null, purchases.Supplier.Id, null, null).ObjectContainer;
        // The new order's balance due is four units at the last purchased price, 4 × 132 = 528.
        Assert.Equal(528m, register.PurchaseRegisters.Single(r => r.Id == container.PurchaseOrder.Id).BalanceDue);
    }

    [Fact]
    public void BillMadeFromAForeignCurrencyOrderTakesItsDepositAndTheOrderLeavesTheRegisterAndPayBill()
    {
        var purchases = new Purchases();
        var order = purchases.File.New<IPurchaseOrder>();
        (order.EventId, order.CardId, order.DateOccurred, order.ForeignCurrencyId) = ("PO-8120", purchases.Supplier.Id, new DateTime(2026, 3, 4), purchases.File.Stored<ICurrency>().Id);
        var line = purchases.File.New<IPurchaseOrderItemLine>();
        (line.ItemId, line.UnitCount, line.Amount.Value) = (purchases.File.Stored<IItem>().Id, 4m, 400m);
        order.Lines.Add(line);
        purchases.File.Stored(order);
        purchases.Deposit(order, 50m);
        var payBill = purchases.Service<IPayBillContainerService>();
        payBill.InjectPayBillLine(false, purchases.Supplier.Id, out _, out _, out var offeredOrders);
        Assert.Single(offeredOrders);
        var service = purchases.Service<IPurchaseContainerService>();
        var reset = new PurchaseEventResetParameters { CardId = purchases.Supplier.Id, PurchaseBillLoadAction = PurchaseBillLoadAction.PurchaseOrder, ReferenceId = order.Id };

        // A new bill loaded from the order brings in its deposit: 50 in local currency toward the
        // order.
        var container = service.GetCompositeObjectNewPurchaseBillContainer(null, reset).ObjectContainer;
        Assert.Equal(50m, container.TotalPaymentTowardsOrderInLocal);
        service.ProcessContainer(container, out _, out _, out _, out _, out _);

        // Saving the bill closes the order, which then leaves the purchase register, pay bill's
        // offered orders and its open list.
        Assert.Equal(PurchaseOrderStatus.Closed, order.Status);
        var register = purchases.Service<IPurchaseRegisterContainerService>().GetAllPurchaseRegisterSummary(null, purchases.Supplier.Id, null, null).ObjectContainer;
        Assert.DoesNotContain(register.PurchaseRegisters, r => r.PurchaseType == PurchaseRegisterType.PurchaseOrder);
        payBill.InjectPayBillLine(false, purchases.Supplier.Id, out var open, out _, out offeredOrders);
        Assert.Empty(offeredOrders);
        Assert.DoesNotContain(open, d => d.PurchaseType == PurchaseRegisterType.PurchaseOrder);
    }
}
