using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using Xunit;

namespace ApplicationServices.Tests;

/// <summary>The purchase jobs, each through Application.CreateService on a company file with a supplier, accounts and a bill.</summary>
public class PurchasesTests
{
    /// <summary>A company file with a bank account, an expense account, a supplier and a bill of 110 owed to it.</summary>
    internal sealed class Purchases
    {
        public readonly CompanyFile File = TestCompanyFile.Open();
        public readonly IAccount Bank;
        public readonly IAccount Expense;
        public readonly ISupplier Supplier;
        public readonly IPurchaseEvent Bill;

        public Purchases()
        {
            Bank = File.Stored<IAccount>();
            Expense = File.Stored<IAccount>();
            Supplier = (ISupplier)File.Service<IBusinessObjectService<ICard>>().InsertItem(File.New<ISupplier>());
            Supplier.Type = CardType.Supplier;
            Supplier.CompanyName = "Paper Supplies";
            Bill = File.New<IPurchaseEvent>();
            Bill.EventId = "B0001";
            Bill.CardId = Supplier.Id;
            Bill.Amount.Value = 110m;
            File.Stored(Bill);
        }

        public IDefaultAccountSetting Default(DefaultAccountSettingType type, IAccount account)
        {
            var setting = File.Stored<IDefaultAccountSetting>();
            setting.SettingType = type;
            setting.AccountId = account.Id;
            return setting;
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
        container.AccountBalance = new Dictionary<int, decimal> { { purchases.Bank.Id, 1500m }, { purchases.Expense.Id, -250m } };

        service.ProcessContainer(container);

        Assert.Equal((1500m, -250m), (purchases.Bank.OpeningBalance.Value, purchases.Expense.OpeningBalance.Value));
    }

    [Fact]
    public void HistoricalPurchaseContainerStartsOnTheBankingAccountAndSavesThePurchase()
    {
        var purchases = new Purchases();
        purchases.Default(DefaultAccountSettingType.CoreBanking, purchases.Bank);
        var service = purchases.Service<IHistoricalPurchaseContainerService>();

        var container = service.GetNewContainer();
        Assert.Equal(purchases.Bank.Id, container.HistoricalPurchase.AccountId);
        Assert.Single(container.HistoricalPurchase.Lines);
        container.HistoricalPurchase.Memo = "Owed at start";
        service.ProcessContainer(container);

        var loaded = service.GetContainerObjectById(container.HistoricalPurchase.Id).HistoricalPurchase;
        Assert.Equal(("Owed at start", false), (loaded.Memo, loaded.IsNew));
    }

    [Fact]
    public void PayBillContainerSavesThePaymentWithItsFinanceCharge()
    {
        var purchases = new Purchases();
        var service = purchases.Service<IPayBillContainerService>();
        var container = service.GetNewContainer();
        var payBill = container.PayBill;
        payBill.CardId = purchases.Supplier.Id;
        payBill.AccountId = purchases.Bank.Id;
        var payment = purchases.Service<IPayBillEventService>().GetNewEventLine();
        payment.PurchaseEventId = purchases.Bill.Id;
        payment.Amount.Value = 110m;
        payBill.Lines.Add(payment);
        container.FinanceChargeLine.Amount.Value = 12.5m;
        payBill.Lines.Add(container.FinanceChargeLine);
        container.isFinanceChargeRequired = true;
        container.LineAccountId = purchases.Expense.Id;
        container.LineAmount = 12.5m;
        container.Memo = "Late fee";
        container.DateOccured = new DateTime(2026, 3, 14, 9, 30, 0);
        container.CreatedByScreen = new KeyValuePair<string, PropertyObject>("CreatedByScreen", new PropertyObject(3));
        container.IsTaxInclusiveOnScreen = new KeyValuePair<string, PropertyObject>("IsTaxInclusiveOnScreen", new PropertyObject(true));

        service.ProcessContainerPayBill(container, out var processed);

        var charge = processed.FinanceCharge;
        Assert.False(charge.IsNew);
        Assert.Equal(("Late fee", purchases.Supplier.Id, new DateTime(2026, 3, 14)), (charge.Memo, charge.CardId.Value, charge.DateOccurred));
        var chargeLine = Assert.Single(charge.Lines);
        Assert.Equal((purchases.Expense.Id, 12.5m), (chargeLine.AccountId.Value, chargeLine.Amount.Value));
        var loaded = service.GetContainerObjectById(payBill.Id).PayBill;
        Assert.Equal(new[] { ((int?)purchases.Bill.Id, 110m), (charge.Id, 12.5m) },
            loaded.Lines.Cast<IPayBillToPurchaseEventLine>().Select(l => (l.PurchaseEventId, l.Amount.Value)));
    }

    [Fact]
    public void ApplyToPurchaseContainerSettlesADebitAndLoadsItWithTheDebit()
    {
        var purchases = new Purchases();
        var debit = purchases.File.Stored<IPurchaseEvent>();
        var service = purchases.Service<IApplyToPurchaseContainerService>();
        var container = service.GetNewCompositeObjectById(null, debit.Id).ObjectContainer;
        container.SettleEvent.PurchaseEventId = debit.Id;
        container.SettleEvent.CardId = purchases.Supplier.Id;
        var applied = purchases.Service<VALNEVIK.Huxley.Services.API.EntityServices.ISAPISettlePurchaseReturnEventService>().GetNewPurchaseEventLine();
        applied.PurchaseEventId = purchases.Bill.Id;
        applied.Amount.Value = 30m;
        container.SettleEvent.Lines.Add(applied);

        Assert.True(service.ProcessContainerApplyToPurchase(container, out var results, out var processed));

        Assert.Empty(results);
        var loaded = service.GetCompositeObjectById(null, processed.SettleEvent.Id).ObjectContainer;
        Assert.Same(debit, loaded.LinkedPurchase);
        Assert.Equal(30m, Assert.Single(loaded.SettleEvent.Lines).Amount.Value);
    }

    [Fact]
    public void PrintPurchasesContainerRemembersTheLastPurchaseTypeChosen()
    {
        var purchases = new Purchases();
        var service = purchases.Service<IPrintPurchasesContainerService>();

        var first = service.GetPrintPurchasesContainer(null, new PurchaseSummaryFilterDTO { PurchaseType = PurchaseType.Email },
            new PurchaseSummaryFilterDTO { IsBlankType = true }).ObjectContainer;
        var again = service.GetPrintPurchasesContainer(null, new PurchaseSummaryFilterDTO { IsBlankType = true },
            new PurchaseSummaryFilterDTO { IsBlankType = true }).ObjectContainer;

        Assert.Equal((PurchaseType.Email, PurchaseType.All), (first.CurrentPrintPurchaseType, first.CurrentEmailPurchaseType));
        Assert.Equal((PurchaseType.Email, PurchaseType.All), (again.CurrentPrintPurchaseType, again.CurrentEmailPurchaseType));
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

        Assert.Empty(service.LinkDocument(document));
        Assert.Empty(service.UnlinkDocument(document));
        Assert.Null(service.GetDocumentMetadata(document.DocumentId.ToString()));
        service.DeleteDocument(document.DocumentId.ToString());
        Assert.Equal(0, service.GetInTrayDocumentsCount());
    }

    [Fact]
    public void LinkExistingBillContainerLinksADocumentTheNewStackAccepts()
    {
        var purchases = new Purchases();
        var service = purchases.Service<ILinkExistingBillContainerService>();

        Assert.False(service.LinkDocument(purchases.File.New<ILinkedDocument>()));
        Assert.Null(service.GetPurchaseEvents(null, null).ObjectContainer.PurchaseEvents);
    }

    [Fact]
    public void PurchaseEventContainerAsksTheNewStackHowToPayABillOnline()
    {
        var purchases = new Purchases();
        var service = purchases.Service<IPurchaseEventContainerService>();

        Assert.Null(service.GetPayBillOnlineData("doc-1"));
        Assert.Null(service.GetNewContainer().PurchaseEvent);
    }
}
