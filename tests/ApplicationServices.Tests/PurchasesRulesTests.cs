/*
 * Exercises the rules of the purchase container services on a fresh PurchasesTests.Purchases
 * company file per test. The tests cover which incomplete containers each service refuses, which
 * bills qualify for the new stack, and what a save records beside the bill: payments, surplus
 * orders, discount settlements and user properties. Each test takes services from the fixture by
 * interface, fills a container and processes it. It then reads either the entities stored in the
 * file or the calls RunNewStack recorded for it. AssertRefused at the end holds the shared check
 * that a refusal is an ArgumentException naming the container parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using Xunit;

namespace ApplicationServices.Tests;

/// <summary>The checks and branches of the purchase containers: what they refuse, where a bill is saved, what they record beside it.</summary>
public class PurchasesRulesTests
{
    [Fact]
    public void ContainersWithoutTheirTransactionAreRefusedWithTheirOwnMessage()
    {
        // Every container handed in below lacks its transaction, either loaded by an arbitrary id
        // (99) or freshly made, so each service must refuse it with its own message before
        // anything is saved.
        var purchases = new PurchasesTests.Purchases();
        var payBill = purchases.Service<IPayBillContainerService>();
        var apply = purchases.Service<IApplyToPurchaseContainerService>();
        var historical = purchases.Service<IHistoricalPurchaseContainerService>();
        var bill = purchases.Service<IPurchaseBillContainerService>();
        var receive = purchases.Service<IReceiveItemsContainerService>();
        var print = purchases.Service<IPrintPurchasesContainerService>();
        // The print service is tried twice because the summary list it demands depends on the
        // container's document action: printing wants PrintSummaryForPurchaseOrders and emailing
        // wants EmailSummaryForPurchaseOrders, and neither is filled here.
        var printing = print.GetNewContainer();
        printing.CurrentDocumentAction = DocumentAction.PrintForm;
        var emailing = print.GetNewContainer();
        emailing.CurrentDocumentAction = DocumentAction.Email;

        // AssertRefused compares the whole message text, so any rewording of these service
        // messages breaks this test.
        AssertRefused("You must provide an PayBill to process", () => payBill.ProcessContainer(payBill.GetContainerObjectById(99)));
        AssertRefused("You must provide an Settle Purchase Event to process", () => apply.ProcessContainer(apply.GetNewContainer()));
        AssertRefused("You must provide an Historical Purchase to process", () => historical.ProcessContainer(historical.GetContainerObjectById(99)));
        AssertRefused("You must provide an PurchaseEvent entity to process", () => bill.ProcessContainer(bill.GetNewContainer()));
        AssertRefused("You must provide an Purchase Order entity to process", () => receive.ProcessContainer(receive.GetNewContainer()));
        AssertRefused("You must provide an PrintSummaryForPurchaseOrders to process", () => print.ProcessContainer(printing));
        AssertRefused("You must provide an EmailSummaryForPurchaseOrders to process", () => print.ProcessContainer(emailing));
    }

    [Fact]
    public void OnlyANewPlainBillIsSavedInTheNewStack()
    {
        var purchases = new PurchasesTests.Purchases();
        var items = purchases.Service<IItemService>();
        var paper = purchases.File.Stored<IItem>();
        paper.IsInventoried = true;
        // Wraps a fresh unsaved bill in a container and lets the caller change the bill or its
        // single item line first, so each case below differs from the passing one by one change.
        PurchaseBillContainer Container(Action<IPurchaseEvent, IPurchaseEventItemLine> change)
        {
            var container = new PurchaseBillContainer { PurchaseEvent = purchases.NewBill(out var line) };
            change(container.PurchaseEvent, line);
            return container;
        }

        // Cases traced: the plain new bill passes; the stored fixture bill fails because it is not
        // new; a reversal fails; a negative count (a return) fails on the inventoried item but
        // passes on the line's own item, whose inventoried flag is left unset; back-ordered units
        // fail.
        Assert.True(PurchaseBillContainerService.IsValidContainerForNewStack(items, Container((b, l) => { })));
        Assert.False(PurchaseBillContainerService.IsValidContainerForNewStack(items, new PurchaseBillContainer { PurchaseEvent = purchases.Bill }));
        Assert.False(PurchaseBillContainerService.IsValidContainerForNewStack(items, Container((b, l) => b.IsReversal = true)));
        Assert.False(PurchaseBillContainerService.IsValidContainerForNewStack(items, Container((b, l) => { l.ItemId = paper.Id; l.UnitCount = -1m; })));
        Assert.True(PurchaseBillContainerService.IsValidContainerForNewStack(items, Container((b, l) => l.UnitCount = -1m)));
        var backOrdered = Container((b, l) => { });
        // Only UnitBackOrder is set on this line container, with no item line, and that alone
        // keeps the bill off the new stack.
        backOrdered.PurchaseEventItemLines = new List<PurchaseEventItemLineContainer> { new PurchaseEventItemLineContainer { UnitBackOrder = 1m } };
        Assert.False(PurchaseBillContainerService.IsValidContainerForNewStack(items, backOrdered));
    }

    [Fact]
    public void ANewPlainBillIsHandedToTheNewStackAsACopy()
    {
        var purchases = new PurchasesTests.Purchases();
        var bill = purchases.NewBill(out _);
        var service = purchases.Service<IPurchaseBillContainerService>();
        var container = service.GetNewContainer();
        container.PurchaseEvent = bill;

        // A qualifying bill is handed to the new stack, and exactly one InvokePurchaseEventProcess
        // call must be recorded for this file.
        service.ProcessContainer(container);

        var call = Assert.Single(RunNewStack.CallsFor(purchases.File), c => c.Key == "InvokePurchaseEventProcess");
        // The recorded call's second argument is the container itself, but its PurchaseEvent has
        // been swapped for a copy. The copy still totals 20 + 2 tax = 22 on one line, while the
        // caller's original bill stays new (unsaved).
        Assert.Same(container, call.Value[1]);
        Assert.NotSame(bill, container.PurchaseEvent);
        Assert.Equal((22m, 1), (container.PurchaseEvent.Amount.Value + container.PurchaseEvent.EffectiveTaxAmount.Value, container.PurchaseEvent.Lines.Count));
        Assert.True(bill.IsNew);
    }

    /// <summary>
    /// Each row traces one memo rule for the payment made from PaidToday. With no supplier memo, a
    /// company supplier gives its company name plus ' for B0002', and an individual gives Name, a
    /// comma and Name2 plus the same suffix. A supplier memo, when present, is used unchanged. The
    /// address starts with the company name, or for an individual with Name2 then Name.
    /// </summary>
    [Theory]
    [InlineData("", false, "Paper Supplies for B0002")]
    [InlineData("", true, "Jones, Ann for B0002")]
    [InlineData("Monthly stationery", true, "Monthly stationery")]
    public void ABillPaidTodayIsPaidFromTheBankAccountWithTheSuppliersMemo(string supplierMemo, bool individual, string memo)
    {
        var purchases = new PurchasesTests.Purchases();
        // The tax-funds default points at the expense account, the same account the bill is posted
        // to, so the payment line's asserted account holds under either source.
        purchases.Default(DefaultAccountSettingType.TaxFundsAccountForBill, purchases.Expense);
        var supplier = purchases.Supplier;
        supplier.BuyingDetails.Memo = supplierMemo;
        supplier.IsIndividual = individual;
        supplier.Name = "Jones";
        supplier.Name2 = "Ann";
        var service = purchases.Service<IPurchaseBillContainerService>();
        var container = service.GetNewContainer();
        container.PurchaseEvent = purchases.NewBill(out var line);
        container.PurchaseEvent.AccountId = purchases.Expense.Id;
        container.SelectedSupplier = supplier;
        // UnitBackOrder 1 means this save also writes a back order; the assertions below look only
        // at the payment.
        container.PurchaseEventItemLines = new List<PurchaseEventItemLineContainer> { new PurchaseEventItemLineContainer { ItemLine = line, UnitBackOrder = 1m, IsTaxExclusive = true } };
        container.IsBankAccount = true;
        container.BankAccountId = purchases.Bank.Id;
        // Paying 22 today covers the whole bill: 2 units at 10 = 20, plus 2 tax.
        container.PaidToday = 22m;

        service.ProcessContainer(container);

        // Exactly one pay-bill event is stored, drawn on the bank account for the supplier, with
        // one line paying 22 against the bill just saved.
        var paid = (IPayBillEvent)Assert.Single(purchases.File.Entities(typeof(IPayBillEvent)));
        var payment = Assert.IsAssignableFrom<IPayBillToPurchaseEventLine>(Assert.Single(paid.Lines));
        Assert.Equal((purchases.Bank.Id, supplier.Id, memo), (paid.AccountId.Value, paid.CardId.Value, paid.Memo));
        Assert.Equal((container.PurchaseEvent.Id, purchases.Expense.Id, 22m), (payment.PurchaseEventId.Value, payment.AccountId.Value, payment.Amount.Value));
        Assert.StartsWith(individual ? "Ann Jones" : "Paper Supplies", paid.Address);
    }

    [Fact]
    public void ReceivingMoreThanWasOrderedPutsTheRestOnANewOrder()
    {
        var purchases = new PurchasesTests.Purchases();
        purchases.Default(DefaultAccountSettingType.ReceiveItemDefaultLiability, purchases.Expense);
        var paper = purchases.File.Stored<IItem>();
        paper.IsInventoried = true;
        var orders = purchases.Service<ISAPIPurchaseOrderService>();
        var order = orders.GetNewItem();
        order.CardId = purchases.Supplier.Id;
        var ordered = orders.GetNewItemLine();
        ordered.ItemId = paper.Id;
        ordered.UnitCount = 5m;
        ordered.UnitAmount.Value = 10m;
        ordered.Amount.Value = 50m;
        order.Lines.Add(ordered);
        var service = purchases.Service<IReceiveItemsContainerService>();
        var container = service.GetNewContainer();
        container.PurchaseOrder = order;
        container.SelectedSupplier = purchases.Supplier;
        container.SavePurchaseOrderReceiveItem = SavePurchaseOrderReceiveItem.True;
        // Receiving 7 against a line ordered at 5 (PurchaseOrderUnitCount) leaves 2 units beyond
        // the order.
        container.PurchaseOrderReceiveItems = new List<PurchaseOrderReceiveItemLineContainer>
        {
            new PurchaseOrderReceiveItemLineContainer { PurchaseOrderLine = ordered, IsInventory = true, Quantity = 7m, PurchaseOrderUnitCount = 5m, UnitAmount = 10m, IsTaxExclusive = true }
        };

        service.ProcessContainer(container);

        // Two orders are stored. The original keeps its 5 units, and a new one holds the surplus:
        // 7 - 5 = 2 units at the line's unit price of 10, so 20.
        var stored = purchases.File.Entities(typeof(IPurchaseOrder)).Cast<IPurchaseOrder>().ToList();
        Assert.Equal(2, stored.Count);
        var extra = Assert.IsAssignableFrom<IPurchaseOrderItemLine>(Assert.Single(stored.Single(o => o != order).Lines));
        Assert.Equal((paper.Id, 2m, 20m, 10m), (extra.ItemId.Value, extra.UnitCount, extra.Amount.Value, extra.UnitAmount.Value));
        Assert.Equal(5m, ((IPurchaseOrderItemLine)order.Lines.Single()).UnitCount);
    }

    [Fact]
    public void PayBillAndApplyToPurchaseRecordTheDiscountsTakenAsSettledDebits()
    {
        var purchases = new PurchasesTests.Purchases();
        var payBill = purchases.Service<IPayBillContainerService>();
        var paying = payBill.GetNewContainer();
        paying.PayBill.CardId = purchases.Supplier.Id;
        paying.CardName = "Paper Supplies";
        paying.DateOccured = new DateTime(2026, 3, 20);
        // DiscountList maps a bill id to the discount taken on it (5) and the register type of
        // that id. The same map is reused for the apply-to-purchase container, so both paths
        // discount the same bill.
        paying.DiscountList = new Dictionary<int, KeyValuePair<decimal, PurchaseRegisterType>> { { purchases.Bill.Id, new KeyValuePair<decimal, PurchaseRegisterType>(5m, PurchaseRegisterType.PurchaseEvent) } };
        paying.DiscountCreatedByScreen = new KeyValuePair<string, PropertyObject>("CreatedByScreen", new PropertyObject(7));
        // TransactionsAutoIncrement supplies the number each path gives its recorded debit; it
        // reappears in the settled debit's memo as 'Debit from D0001' and 'Debit from D0002'.
        paying.TransactionsAutoIncrement = "D0001";
        var apply = purchases.Service<IApplyToPurchaseContainerService>();
        var applying = apply.GetNewCompositeObjectById(null, purchases.Bill.Id).ObjectContainer;
        applying.CardName = "Paper Supplies";
        applying.DiscountList = paying.DiscountList;
        applying.CreatedByScreen = paying.DiscountCreatedByScreen;
        applying.IsTaxInclusiveOnScreen = new KeyValuePair<string, PropertyObject>("IsTaxInclusiveOnScreen", new PropertyObject(true));
        applying.DiscountCreatedByScreen = paying.DiscountCreatedByScreen;
        applying.TransactionsAutoIncrement = "D0002";

        // Both services run in turn on the same file. Each adds one discount print entry and one
        // settle-purchase-return event tagged with an IsDiscount property.
        payBill.ProcessContainerPayBill(paying, out var paid);
        apply.ProcessContainerApplyToPurchase(applying, out var applied);

        // The print memos join the supplier's card name and the discounted bill's number (B0001).
        // The settlements are picked out by their IsDiscount property, and each must have a single
        // line pointing back at the bill.
        Assert.Equal(new[] { "Paper Supplies: Discounts on B0001", "Paper Supplies: Discounts on B0001" },
            paid.DiscountPrintList.Concat(applied.DiscountPrintList).Select(d => d.Memo));
        var settled = purchases.File.Entities(typeof(ISettlePurchaseReturnEvent)).Cast<ISettlePurchaseReturnEvent>().Where(s => s.Properties.ContainsKey("IsDiscount")).ToList();
        Assert.Equal(new[] { "Paper Supplies: Debit from D0001", "Paper Supplies: Debit from D0002" }, settled.Select(s => s.Memo));
        Assert.All(settled, s => Assert.Equal(purchases.Bill.Id, Assert.IsAssignableFrom<ISettlePurchaseReturnToPurchaseEventLine>(Assert.Single(s.Lines)).PurchaseEventId));
        // The discount print entry takes the container's DateOccured as its date.
        Assert.Equal(new DateTime(2026, 3, 20), paid.DiscountPrintList.Single().DateOccurred);
    }

    [Fact]
    public void PayBillAppliesASuppliersDebitsOnlyWhenThereIsOneToApply()
    {
        var purchases = new PurchasesTests.Purchases();
        var service = purchases.Service<IPayBillContainerService>();

        // Card id 0 gives false, while the supplier with only its open 110 bill gives true.
        Assert.False(service.AutoApplyToPurchaseDebit(0, DateTime.Today));
        Assert.True(service.AutoApplyToPurchaseDebit(purchases.Supplier.Id, DateTime.Today));
        // Paying the bill in full (110 of 110) and adding a -40 debit leaves a debit but no open
        // bill to take it, so the call gives false. No settlement is stored by any of the three
        // calls.
        purchases.Bill.PaidToDate.Value = 110m;
        var debit = purchases.File.Stored<IPurchaseEvent>();
        debit.CardId = purchases.Supplier.Id;
        debit.Amount.Value = -40m;
        Assert.False(service.AutoApplyToPurchaseDebit(purchases.Supplier.Id, DateTime.Today));
        Assert.Empty(purchases.File.Entities(typeof(ISettlePurchaseReturnEvent)));
    }

    [Fact]
    public void PrintPurchasesContainerSavesTheUsersPropertiesItIsGiven()
    {
        var purchases = new PurchasesTests.Purchases();
        var service = purchases.Service<IPrintPurchasesContainerService>();
        var container = service.GetNewContainer();
        // With IsUpdateUserProperty set, each UserPropertyUpdateList entry is written as a user
        // property of the file's current user.
        container.IsUpdateUserProperty = true;
        container.UserPropertyUpdateList = new Dictionary<string, string> { { "PO_Item", "Layout A" } };

        service.ProcessContainer(container);
        // Processing again with a new value under the same name updates the one stored property
        // instead of adding a second, so a single 'PO_Item' ends up holding 'Layout B'.
        container.UserPropertyUpdateList["PO_Item"] = "Layout B";
        service.ProcessContainer(container);

        var stored = (IUserPropertyString)Assert.Single(purchases.File.Entities(typeof(IUserProperty)));
        Assert.Equal(("PO_Item", purchases.File.CurrentUser.Id, "Layout B"), (stored.Name, stored.UserId, stored.Value));
    }

    [Fact]
    public void FindPurchasesRefusesABillWhoseSupplierIsGone()
    {
        var purchases = new PurchasesTests.Purchases();
        // The bill is pointed at card 999, and listing purchases must raise EntityDataInvalid with
        // a 'Card not found' message rather than skip the bill.
        purchases.Bill.CardId = 999;

        var error = Assert.Throws<HuxleyServiceException>(() => purchases.Service<IFindPurchasesHelperService>().GetAllPurchasesList());

        Assert.Equal(ExceptionCodes.EntityDataInvalid, error.Code);
        Assert.StartsWith("Card not found with given CardId", error.Message);
    }

    [Fact]
    public void PurchaseContainerRefusesAContainerItHasNoScreenForAndADocumentThatIsNotThere()
    {
        var purchases = new PurchasesTests.Purchases();
        var service = purchases.Service<IPurchaseContainerService>();

        // A bare PurchaseContainer with null reset parameters is refused with
        // PurchaseService_ContainerNotProvided. LinkDocument and UnlinkDocument refuse null with
        // an ArgumentException naming the 'document' parameter.
        var error = Assert.Throws<HuxleyApplicationException>(() => service.ProcessContainerWithReset(new PurchaseContainer(), null, out _, out _, out _, out _, out _));
        var link = Assert.Throws<ArgumentException>(() => service.LinkDocument(null));
        var unlink = Assert.Throws<ArgumentException>(() => service.UnlinkDocument(null));

        Assert.Equal((ExceptionCodes.PurchaseService_ContainerNotProvided, "Do not invoke ProcessContainer-WithReset without providing the required ResetParameters."), (error.Code, error.Message));
        Assert.Equal(("Can not link without a Document reference (Parameter 'document')", "Can not unlink without a Document reference (Parameter 'document')"), (link.Message, unlink.Message));
    }

    /// <summary>
    /// The expected text includes the ' (Parameter 'container')' suffix because .NET appends the
    /// parameter name to an ArgumentException's Message; ParamName must also be 'container'.
    /// </summary>
    private static void AssertRefused(string message, Action process)
    {
        var error = Assert.Throws<ArgumentException>(process);
        Assert.Equal((message + " (Parameter 'container')", "container"), (error.Message, error.ParamName));
    }
}
