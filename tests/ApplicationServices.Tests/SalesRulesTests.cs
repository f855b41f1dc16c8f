/*
 * Tests for the sales and purchase container services. Most tests open an in-memory company file,
 * get a service by its interface, and seed entities with Stored (kept in the file) or New (not yet
 * kept). They then check the return values, out parameters, thrown exceptions and what the file
 * holds afterward. Some tests read call recorders such as RunNewStack.CallsFor and
 * GenericService.CallsFor to see which side calls were made. The helpers at the end build the seed
 * objects and the refusal check used by the first test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using Xunit;

namespace ApplicationServices.Tests;

/// <summary>The checks and branches of the sales containers: refused containers, numbering, conversions.</summary>
public class SalesRulesTests
{
    [Fact]
    public void ContainersWithoutTheirRecordAreRefusedWithTheirOwnMessage()
    {
        // Most services here come from this default file; the historical sale and settle-returns
        // services come from files opened with other product codes and compliance regions.
        var file = TestCompanyFile.Open();
        var defaultForm = file.Service<ICompanyDefaultFormContainerService>();
        var sendEmailProfile = file.Service<ICompanySendEmailProfileContainerService>();

        var refund = file.Service<ICustomerRefundContainerService>();
        var historicalSale = TestCompanyFile.Open(ProductCode.MobileRegister, ComplianceRegion.Global).Service<IHistoricalSaleContainerService>();
        var balances = file.Service<IBalancesCustomerContainerService>();
        var payment = file.Service<IReceivePaymentContainerService>();
        var settle = TestCompanyFile.Open(ProductCode.Accounting, ComplianceRegion.Australia).Service<ISettleReturnsAndDebitsContainerService>();
        var advices = file.Service<IPrintAdvicesEmailContainerService>();
        // Both print containers come from the same service and differ only in
        // PrintingDocumentAction. The two refusals below show the action chooses which list is
        // demanded: PrintAdvice needs PrintAdvicesEmailList, and PrintCheque needs
        // PrintAdvicesSummaryList.
        var printAdvices = advices.GetNewContainer();
        printAdvices.PrintingDocumentAction = DocumentAction.PrintAdvice;
        var printCheques = advices.GetNewContainer();
        printCheques.PrintingDocumentAction = DocumentAction.PrintCheque;

        // Each message is compared word for word, including the services' own grammar such as "an
        // Receive Payment", so any change in a service's wording fails here.
        AssertRefused("You must provide an CompanyDefaultFormContainer to process", () => defaultForm.ProcessContainer(defaultForm.GetNewContainer()));
        AssertRefused("You must provide a company preferences to process", () => sendEmailProfile.ProcessContainer(sendEmailProfile.GetNewContainer()));
        AssertRefused("You must provide a PayRefund to process", () => refund.ProcessContainer(refund.GetNewContainer()));
        // The historical sale container is fetched by an id the test never stores, rather than
        // made with GetNewContainer.
        AssertRefused("You must provide an Historical Sale to process", () => historicalSale.ProcessContainer(historicalSale.GetContainerObjectById(99)));
        AssertRefused("You must provide either SalesOrders, Open Invoices or SaleReturnsSummary list to process", () => balances.ProcessContainer(new BalancesCustomerContainer()));
        AssertRefused("You must provide an Receive Payment to process", () => payment.ProcessContainer(new ReceivePaymentContainer()));
        AssertRefused("You must provide an Receive Refund Event to process", () => settle.ProcessContainer(new SettleReturnsAndDebitsContainer()));
        AssertRefused("You must provide an PrintAdvicesEmailList to process", () => advices.ProcessContainer(printAdvices));
        AssertRefused("You must provide an PrintAdvicesSummaryList to process", () => advices.ProcessContainer(printCheques));
        // One sale service refuses three different empty containers, each with its own message, so
        // ProcessContainer picks its check by the concrete container type.
        var sale = file.Service<ISaleContainerService>();
        AssertRefused("You must provide an saleevent to process", () => sale.ProcessContainer(new SaleEventContainer()));
        AssertRefused("You must provide an Sale Order entity to process", () => sale.ProcessContainer(new SaleOrderContainer()));
        AssertRefused("You must provide an Sale Quote entity to process", () => sale.ProcessContainer(new SaleQuoteContainer()));
        AssertRefused("You must provide an Purchase Order entity to process", () => file.Service<IPurchaseOrderContainerService>().ProcessContainer(new PurchaseOrderContainer()));
        AssertRefused("You must provide an Purchase Quote entity to process", () => file.Service<IPurchaseQuoteContainerService>().ProcessContainer(new PurchaseQuoteContainer()));
    }

    [Fact]
    public void SaleContainerRefusesToLinkNoDocumentAndAttachmentsOfAnUnknownSale()
    {
        var service = TestCompanyFile.Open().Service<ISaleContainerService>();

        // Linking and unlinking a null document both throw ArgumentException, and the parameter is
        // named "document".
        Assert.Equal("document", Assert.Throws<ArgumentException>(() => service.LinkDocument(null)).ParamName);
        Assert.Equal("document", Assert.Throws<ArgumentException>(() => service.UnlinkDocument(null)).ParamName);
        // A plain SaleContainer is not one of the concrete sale container types, so AddAttachments
        // throws HuxleyApplicationException with code UnExpected.
        var error = Assert.Throws<HuxleyApplicationException>(() => service.AddAttachments(new SaleContainer()));
        Assert.Equal((ExceptionCodes.UnExpected, "Unsupported SaleContainer type for AddAttachments."), (error.Code, error.Message));
    }

    [Fact]
    public void SaleOfMoreThanIsOnHandIsNotSavedAndTheShortfallIsListedToBuyFromTheSupplier()
    {
        // The item is inventoried and bought from a stored supplier card, and no stock is placed
        // at the location, so all 3 units sold are short.
        var file = TestCompanyFile.Open();
        var item = file.Stored<IItem>();
        item.ItemName = "Espresso beans";
        item.ItemNumber = "BEAN-1";
        item.IsInventoried = true;
        item.IsPurchased = true;
        item.PurchasedItem.SupplierId = file.Stored<ICard>().Id;
        var location = file.Stored<ILocation>();
        location.Identifier = "STORE";
        var service = file.Service<ISaleContainerService>();
        var container = service.GetCompositeObjectNewSaleEventContainer(null, new SaleEventResetParameters()).ObjectContainer;
        var line = file.New<ISaleEventItemLine>();
        line.ItemId = item.Id;
        line.UnitCount = 3m;
        container.SaleEvent.Lines.Add(line);
        // The item-line list handed to the inventory check pairs the line with the location, which
        // is where the shortfall's location id and identifier come from.
        var lines = new List<SaleEventItemLineObject> { new SaleEventItemLineObject { ItemLine = line, Location = location, IsItemInventoried = true } };

        // The call returns false, meaning the sale was refused because of the shortfall.
        Assert.False(service.ProcessContainerWithNegativeInventoryCheck(container, 0, true, lines, out var results, out var savedId, out _, out _, out var savedEventId, out var backOrders));

        // The shortfall is a single Warning on the sale event itself, yet the sale is still not
        // saved.
        var warning = Assert.Single(results);
        Assert.Equal((ValidationCodes.NotEnoughStockForDocument, Severity.Warning, (object)container.SaleEvent), (warning.Code, warning.Severity, warning.BusinessObject));
        // A saved id of 0 and a saved event id of "-1" are what come back when nothing was saved.
        Assert.Equal((0, "-1"), (savedId, savedEventId));
        var shortfall = Assert.Single(backOrders);
        Assert.Equal((item.Id, "Espresso beans", "BEAN-1", location.Id, "STORE", 3m), (shortfall.ItemId, shortfall.ItemName, shortfall.ItemNumber, shortfall.LocationId, shortfall.LocationIdentifier, shortfall.Quantity));
        // A purchased item without a build setup gives CanBuy and CanBackOrder true and CanBuild
        // false, and the chosen action is Buy.
        Assert.Equal((true, false, true, BackOrderListAction.Buy), (shortfall.CanBuy, shortfall.CanBuild, shortfall.CanBackOrder, shortfall.Action));
        // No new-stack call was recorded and no sale event entity exists in the file, so neither
        // save path ran.
        Assert.Empty(RunNewStack.CallsFor(file));
        Assert.Empty(file.Entities(typeof(ISaleEvent)));
    }

    [Theory]
    [InlineData("service", true)]
    [InlineData("stock sold", true)]
    [InlineData("no lines", false)]
    [InlineData("saved", false)]
    [InlineData("reversal", false)]
    [InlineData("time billing", false)]
    [InlineData("back order", false)]
    [InlineData("stock returned", false)]
    public void TheNewStackTakesOnlyNewSalesWithoutTimeBillingBackOrdersOrStockReturned(string sale, bool newStack)
    {
        // Each case starts from an unsaved sale holding one inventoried item line of 1 unit, then
        // changes one thing. Only "service" and "stock sold" are accepted by the new stack.
        var file = TestCompanyFile.Open();
        var container = new SaleEventContainer { SaleEvent = file.New<ISaleEvent>() };
        var item = file.Stored<IItem>();
        item.IsInventoried = true;
        var line = file.New<ISaleEventItemLine>();
        line.ItemId = item.Id;
        // "stock returned" differs only in the negative unit count of -1.
        line.UnitCount = sale == "stock returned" ? -1m : 1m;
        // In the "service" case the item line is built but never added, so the sale holds only a
        // plain line.
        container.SaleEvent.Lines.Add(sale == "service" ? file.New<ISaleEventLine>() : line);
        switch (sale)
        {
            case "no lines": container.SaleEvent.Lines.Clear(); break;
            // Storing the sale makes it no longer new.
            case "saved": file.Stored(container.SaleEvent); break;
            case "reversal": container.SaleEvent.IsReversal = true; break;
            case "time billing": container.SaleEvent.Lines.Add(file.New<ISaleEventTimeBillingLine>()); break;
            // Back orders are read from the container's ItemLines, not from the sale's lines, so
            // this case sets UnitBackOrder there for the same line.
            case "back order": container.ItemLines = new List<SaleEventItemLineObject> { new SaleEventItemLineObject { ItemLine = line, UnitBackOrder = 1m } }; break;
        }

        Assert.Equal(newStack, SaleEventContainerService.IsValidContainerForNewStack(file.Service<IItemService>(), container));
    }

    [Theory]
    [InlineData(2, 0, 2)]
    [InlineData(-1, 0, 0)]
    [InlineData(-1, -1, 1)]
    public void ANewOrderForACustomerIsPaidByTheLastMethodUsedElseTheSessionsDefaultElseCash(int last, int sessionDefault, int chosen)
    {
        var file = TestCompanyFile.Open();
        SalesTests.Default(file, DefaultAccountSettingType.DefaultBankAccount);
        SalesTests.Default(file, DefaultAccountSettingType.UndepositedFundsAccount);
        // The stored methods, by index, are 0 CreditCard, 1 Cash and 2 CreditCard, so index 1 is
        // the only Cash method.
        var methods = new[] { PaymentType.CreditCard, PaymentType.Cash, PaymentType.CreditCard }.Select(type =>
        {
            var method = file.Stored<IPaymentMethod>();
            method.Type = type;
            return method.Id;
        }).ToArray();
        // Index -1 maps to id 404, which no stored method has. Traced cases: (2,0,2) takes the
        // valid last method; (-1,0,0) falls back to the session default at index 0; (-1,-1,1)
        // falls back to the Cash method at index 1.
        Func<int, int> id = i => i < 0 ? 404 : methods[i];
        var reset = new SaleOrderResetParameters { CardId = file.Stored<ICard>().Id, LastPaymentMethodId = id(last), DefaultPaymentMethodId = id(sessionDefault) };

        var container = file.Service<ISaleContainerService>().GetCompositeObjectNewSaleOrderContainer(null, reset).ObjectContainer;

        Assert.Equal(methods[chosen], container.PaymentMethodId);
    }

    [Fact]
    public void EditingARecurringOrdersTemplateSavesTheTemplateAndNoOrder()
    {
        var file = TestCompanyFile.Open();
        var template = file.Stored<ISaleOrderTemplate>();
        template.CardId = file.Stored<ICard>().Id;
        var container = new SaleOrderContainer { SaleOrder = file.New<ISaleOrder>(), TemplateSource = template, IsInEditTemplateMode = true };

        // In edit-template mode, ProcessContainer succeeds and reports the template's id and card
        // as the saved id and saved card.
        Assert.True(file.Service<ISaleContainerService>().ProcessContainer(container, out _, out var savedId, out _, out var savedCardId, out _));

        Assert.Equal((template.Id, template.CardId.Value), (savedId, savedCardId));
        // No order is stored; the order's data goes to the template through a recorded
        // CopyEventToTemplate call, with the order first and the template second.
        Assert.Empty(file.Entities(typeof(ISaleOrder)));
        Assert.Contains(GenericService.CallsFor(file), c => c.Key == "CopyEventToTemplate" && c.Value[0] == container.SaleOrder && c.Value[1] == template);
    }

    [Fact]
    public void PurchaseOrderFromItemsToReorderBuysWholeReorderQuantitiesFromTheFirstItemsSupplier()
    {
        var purchases = new PurchasesTests.Purchases();
        var file = purchases.File;
        file.Stored<IDefaultAccountSetting>().SettingType = DefaultAccountSettingType.BankingAccount;
        file.Stored<IDefaultAccountSetting>().SettingType = DefaultAccountSettingType.ElectronicPaymentAccount;
        // Beans need 5 and are reordered in lots of 4, so 8 units are ordered at 2.5, giving 20.
        // Cups need 3 in lots of 10, so 10 units at 1.2 give 12.
        var beans = Reorder(file, purchases.Supplier.Id, 4, 2.5m);
        var cups = Reorder(file, purchases.Supplier.Id, 10, 1.2m);
        // This item belongs to another supplier and has no reorder quantity; it does not appear on
        // the order, whose card is the first item's supplier.
        var otherSuppliers = Reorder(file, purchases.Supplier.Id + 1, null, 9m);
        var reset = new PurchaseOrderResetParameters
        {
            PurchaseOrderLoadAction = PurchaseOrderLoadAction.NewFromItem,
            ItemSummary = new[] { Shortfall(file, beans, 5m), Shortfall(file, cups, 3m), Shortfall(file, otherSuppliers, 1m) }
        };
        var service = (PurchaseOrderContainerService)purchases.Service<IPurchaseOrderContainerService>();

        var order = service.GetCompositeObjectNewContainer(null, reset).ObjectContainer.PurchaseOrder;

        Assert.Equal(purchases.Supplier.Id, order.CardId);
        Assert.Equal(new[] { (beans.Id, 8m, 20m, 2.5m), (cups.Id, 10m, 12m, 1.2m) },
            order.Lines.Cast<IPurchaseOrderItemLine>().Select(l => (l.ItemId.Value, l.UnitCount, l.Amount.Value, l.UnitAmount.Value)));
    }

    [Fact]
    public void PurchaseOrderStartsOnANewFilesLinkedAccountsAndNeedsAKnownWayToStart()
    {
        var file = TestCompanyFile.Open();
        var service = (PurchaseOrderContainerService)file.Service<IPurchaseOrderContainerService>();
        var reset = new PurchaseOrderResetParameters { PurchaseOrderLoadAction = PurchaseOrderLoadAction.GetNew };

        // GetNew gives an order that is still new, taken from a freshly opened file.
        Assert.True(service.GetCompositeObjectNewContainer(null, reset).ObjectContainer.PurchaseOrder.IsNew);
        // An action value the service has no case for is refused with
        // CannotFullFillRequestOfPurchaseOrder.
        reset.PurchaseOrderLoadAction = (PurchaseOrderLoadAction)99;
        var unknown = Assert.Throws<HuxleyApplicationException>(() => service.GetCompositeObjectNewContainer(null, reset));

        Assert.Equal(ExceptionCodes.CannotFullFillRequestOfPurchaseOrder, unknown.Code);
    }

    /// <summary>
    /// Stores an item with its supplier, its reorder quantity (null means none is set) and its last
    /// purchased price; the purchase order's unit amount comes from that price.
    /// </summary>
    private static IItem Reorder(CompanyFile file, int supplierId, double? reorderQuantity, decimal lastPrice)
    {
        var item = file.Stored<IItem>();
        item.PurchasedItem.SupplierId = supplierId;
        item.PurchasedItem.DefaultReorderQuantity = reorderQuantity;
        item.PurchasedItem.LastPurchasedPrice = lastPrice;
        return item;
    }

    /// <summary>
    /// Builds an unsaved shortfall summary with the quantity still needed for one item.
    /// </summary>
    private static IBuildOrBuySummary Shortfall(CompanyFile file, IItem item, decimal quantity)
    {
        var summary = file.New<IBuildOrBuySummary>();
        summary.ItemId = item.Id;
        summary.Quantity = quantity;
        return summary;
    }

    [Theory]
    [InlineData("INV00012", "INV00011")]
    [InlineData("00000100", "00000099")]
    [InlineData("INV00000", "INV00000")]
    [InlineData("", "")]
    public void SalesNumberingStepsANumberBackKeepingItsPrefixAndWidth(string number, string before)
    {
        // Traced cases: "INV00012" becomes "INV00011", keeping the prefix; "00000100" becomes
        // "00000099", keeping the width of 8; "INV00000" stays unchanged instead of going below
        // zero; an empty number stays empty.
        Assert.Equal(before, SalesNumberingContainerService.DecrementSequence(new SalesSequence { DisplayID = number }).DisplayID);
    }

    [Fact]
    public void SalesNumberingRefusesANumberThatDoesNotEndInDigits()
    {
        var file = TestCompanyFile.Open(ProductCode.Sage50UK, ComplianceRegion.Sage50UK);
        var service = file.Service<ISalesNumberingContainerService>();
        var container = service.GetCompositeObject().ObjectContainer;
        var sequence = new SalesSequence { DisplayID = "INV-A" };
        // Only "INV-A" is reported. The empty number is not reported, so the error only concerns a
        // number that does not end in digits.
        container.Sequences = new[] { new SalesSequence { DisplayID = "" }, sequence };
        container.UseSeparateNumbering = true;

        Assert.False(service.ProcessContainer(container, out var results));

        var result = Assert.Single(results);
        Assert.Equal((ValidationCodes.InvalidValue, Severity.Error, "DisplayID", (object)sequence), (result.Code, result.Severity, result.PropertyName, result.BusinessObject));
        // After the refusal, the separate-numbering preference is still false, so no part of the
        // container was saved.
        Assert.False(file.Service<ICompanyPreferencesService>().GetPreferences().SeparateSalesIdentifiers);
    }

    [Fact]
    public void FindSalesRefusesASaleWhoseCardIsGone()
    {
        var file = TestCompanyFile.Open();
        // The stored sale refers to card 404, which the file does not hold. Listing all sales
        // throws instead of skipping that sale, and the message names the missing id.
        SalesTests.Sale(file, "00000014", 5m, 404);

        var error = Assert.Throws<HuxleyServiceException>(() => file.Service<IFindSalesHelperService>().GetAllSalesList());

        Assert.Equal((ExceptionCodes.EntityDataInvalid, "Card not found with given CardId: 404"), (error.Code, error.Message));
    }

    [Fact]
    public void TimeBillingInvoiceBillsInTheGivenOrderWithoutJobsAndLeavesUnadjustedSlipsAlone()
    {
        var file = TestCompanyFile.Open();
        // The stored slip carries an adjustment of 1.234 and 80 already billed, and the test
        // checks these survive processing unchanged.
        var slip = file.Stored<IActivitySlip>();
        slip.AdjustmentCount = 1.234m;
        slip.AlreadyBilledAmount = 80m;
        var service = file.Service<ITimeBillingInvoiceContainerService>();
        var container = service.GetCompositeObject().ObjectContainer;
        // The slip to save has no job; it is given as a summary that points at the stored slip by
        // id.
        container.ActivitySlipsToSave = new[] { new TimeBillingInvoiceActivitySlipsContainer { ActivitySlip = Summary(file, slip.Id, null, 7) } };
        // The slips are billed in the given order, 21 then 22, even though their job ids are 2
        // then 1 and their customers are 7 then 8.
        container.ActivitySlipsToInvoice = new[] { Bill(file, 21, 2, 7), Bill(file, 22, 1, 8) };

        service.ProcessContainer(container, out IActivitySlipTransaction transaction);

        Assert.Equal((1.234m, 80m), (slip.AdjustmentCount, slip.AlreadyBilledAmount));
        Assert.Equal(new[] { 21, 22 }, transaction.Lines.Select(l => l.ActivitySlipId));
        // The transaction's customer is 7, the customer of the first slip billed.
        Assert.Equal(7, transaction.CustomerId);
    }

    [Fact]
    public void ReceivePaymentLoadsTheDiscountsOfTheInvoicesAndOrdersItPays()
    {
        var file = TestCompanyFile.Open();
        var (invoice, order) = (file.Stored<ISaleEvent>(), file.Stored<ISaleOrder>());
        var payment = file.New<IReceivePaymentEvent>();
        var invoiceLine = file.New<IReceivePaymentToSaleEventLine>();
        invoiceLine.SaleEventId = invoice.Id;
        var orderLine = file.New<IReceivePaymentToSaleOrderLine>();
        orderLine.SaleOrderId = order.Id;
        payment.Lines.Add(invoiceLine);
        payment.Lines.Add(orderLine);
        // This third line names no sale event, and it adds nothing to either discount summary.
        payment.Lines.Add(file.New<IReceivePaymentToSaleEventLine>());
        file.Stored(payment);

        var container = file.Service<IReceivePaymentContainerService>().GetContainerObjectById(payment.Id);

        // Each discount summary holds exactly one entry, keyed by the id of the invoice or order
        // it pays and holding that same record.
        Assert.Equal(new[] { (invoice.Id, invoice.Id) }, container.SaleEventDiscountSummaries.Select(d => (d.Key, d.Value.Id)));
        Assert.Equal(new[] { (order.Id, order.Id) }, container.SaleOrderDiscountSummaries.Select(d => (d.Key, d.Value.Id)));
    }

    [Fact]
    public void ReceivePaymentAppliesEachSettledReturnThroughApplyToSale()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IReceivePaymentContainerService>();
        var container = service.GetNewContainer();
        var first = file.New<ISettleSaleReturnEvent>();
        var second = file.New<ISettleSaleReturnEvent>();
        container.SettleSaleReturnEventList = new[] { first, second };

        // Applying to sale succeeds, and both settled returns are then stored in the file, in the
        // order they were listed.
        Assert.True(service.ProcessContainerApplyToSale(container, out _));

        Assert.Equal(new IEntity[] { first, second }, file.Entities(typeof(ISettleSaleReturnEvent)));
    }

    private static ITimeBillingInvoiceActivitySlipsContainer Bill(CompanyFile file, int slipId, int? jobId, int customerId)
    {
        // Each billed slip carries 10 as its dollar amount and 1 as its temporary unit.
        return new TimeBillingInvoiceActivitySlipsContainer { ActivitySlip = Summary(file, slipId, jobId, customerId), BillInDollar = 10m, TemporaryUnit = 1m };
    }

    /// <summary>
    /// Builds an unsaved slip summary whose id, job and customer are set by hand rather than taken
    /// from a stored slip.
    /// </summary>
    private static IActivitySlipSummary Summary(CompanyFile file, int slipId, int? jobId, int customerId)
    {
        var summary = file.New<IActivitySlipSummary>();
        summary.Id = slipId;
        summary.JobId = jobId;
        summary.CustomerId = customerId;
        return summary;
    }

    private static void AssertRefused(string message, Action process)
    {
        var error = Assert.Throws<ArgumentException>(process);
        // ArgumentException adds " (Parameter 'container')" to the message when a parameter name
        // is given, so the expected text has that suffix appended before comparing.
        Assert.Equal((message + " (Parameter 'container')", "container"), (error.Message, error.ParamName));
    }
}
