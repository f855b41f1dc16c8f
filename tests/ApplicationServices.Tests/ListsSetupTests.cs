/*
 * Drives each list and setup container service through its ordinary path: make or load a
 * container, process it, then load it again or read what was recorded. Tests open their own
 * company file with TestCompanyFile.Open and put records into it with Stored and New. They assert
 * on the container the service builds, on the file's stored entities, or on calls that RunNewStack
 * and GenericService recorded for the file. BuildList, ToBuild and Expense are internal and are
 * also used by ListsSetupRulesTests, while Slip is private. ImportExportTests.Adjusted puts units
 * on hand before registers are read or items built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.ApplicationServices.OnlinePayments;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Entities.ProfitSplit;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Enums.OnlinePayments;
using VALNEVIK.Huxley.API.Presentation.PresentationEntities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.EasyAdd;
using VALNEVIK.Huxley.BusinessLayer.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.Services.API.Entities;
using VALNEVIK.Huxley.Services.Entities.ProfitSplitService;
using Xunit;

namespace ApplicationServices.Tests;

/// <summary>One test a service of the accounts, items, inventory, tax codes, lists and setup screens.</summary>
public class ListsSetupTests
{
    [Fact]
    public void TaxCodeContainerSavesANewTaxCodeAndLoadsItBack()
    {
        var service = TestCompanyFile.Open().Service<ITaxCodeContainerService>();
        var container = service.GetNewContainer();
        // A new container's tax code starts flagged as new.
        Assert.True(container.TaxCode.IsNew);

        service.ProcessContainer(container);

        // After saving, loading by id returns the very same object, and it is no longer flagged as
        // new.
        Assert.Same(container.TaxCode, service.GetContainerObjectById(container.TaxCode.Id).TaxCode);
        Assert.False(container.TaxCode.IsNew);
    }

    [Fact]
    public void TaxCodeListContainerListsTheTaxCodesSaved()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<ITaxCodeContainerService>();
        // Two tax codes are saved in turn, and the list is expected in that saving order.
        var gst = service.GetNewContainer();
        service.ProcessContainer(gst);
        var fre = service.GetNewContainer();
        service.ProcessContainer(fre);

        var container = file.Service<ITaxCodeListContainerService>().GetCompositeObject().ObjectContainer;

        Assert.Equal(new[] { gst.TaxCode.Id, fre.TaxCode.Id }, container.TaxCodeList.Select(c => c.Id));
    }

    [Fact]
    public void PaymentMethodContainerSavesANewPaymentMethodAndLoadsItBack()
    {
        var service = TestCompanyFile.Open().Service<IPaymentMethodContainerService>();
        var container = service.GetNewContainer();

        // Success with an empty result list means processing raised no messages.
        Assert.True(service.ProcessContainer(container, out var results));

        Assert.Empty(results);
        Assert.Same(container.PaymentMethod, service.GetContainerObjectById(container.PaymentMethod.Id).PaymentMethod);
    }

    [Fact]
    public void ContactLogContainerLogsAContactOfTheCard()
    {
        var file = TestCompanyFile.Open();
        var card = file.Stored<ICard>();
        var service = file.Service<IContactLogContainerService>();
        // The new container is built for the given card id, which the loaded log is expected to
        // keep.
        var container = service.GetCompositeObjectNewContainer(null, card.Id).ObjectContainer;

        service.ProcessContainer(container);

        var loaded = service.GetContainerObjectById(container.ContactLog.Id).ContactLog;
        Assert.Equal((card.Id, false), (loaded.CardId, loaded.IsNew));
    }

    [Fact]
    public void ContactLogListContainerListsTheStoredContactLogs()
    {
        var file = TestCompanyFile.Open();
        var call = file.Stored<IContactLog>();
        (call.CardId, call.ContactName) = (4, "Ada");
        var visit = file.Stored<IContactLog>();
        (visit.CardId, visit.ContactName) = (5, "Grace");

        var composite = file.Service<IContactLogListContainerService>().GetCompositeObject();

        // The list is read from lookup data under SetType.ContactLog rather than from the
        // container, in storing order.
        Assert.Equal(new[] { (call.Id, 4, "Ada"), (visit.Id, 5, "Grace") }, composite.LookupData[SetType.ContactLog].Cast<IContactLogLookup>().Select(l => (l.Id, l.CardId, l.ContactName)));
    }

    [Fact]
    public void ActivityListContainerListsTheStoredActivities()
    {
        var file = TestCompanyFile.Open();
        var consulting = file.Stored<IActivity>();
        var travel = file.Stored<IActivity>();

        var container = file.Service<IActivityListContainerService>().GetCompositeObject().ObjectContainer;

        Assert.Equal(new[] { consulting.Id, travel.Id }, container.Activities.Select(a => a.Id));
    }

    [Fact]
    public void ActivityLogContainerListsTheSlipsByDate()
    {
        var file = TestCompanyFile.Open();
        // Slip stores a slip with a provider card and date; four slips follow so that card, date
        // range and order each have a case.
        IActivitySlip Slip(int provider, DateTime date)
        {
            var slip = file.Stored<IActivitySlip>();
            (slip.ProviderCardId, slip.Date) = (provider, date);
            return slip;
        }
        // The March slips are stored later-first. Provider 2's slip and the April slip fall
        // outside the filter.
        var later = Slip(1, new DateTime(2025, 3, 2));
        var earlier = Slip(1, new DateTime(2025, 3, 1));
        Slip(2, new DateTime(2025, 3, 1));
        Slip(1, new DateTime(2025, 4, 1));

        // Asks for card 1 from 1 to 31 March 2025.
        var container = file.Service<IActivityLogContainerService>().GetActivityLogContainer(1, new DateTime(2025, 3, 1), new DateTime(2025, 3, 31)).ObjectContainer;

        // Expected sorted by date, earlier first, whatever the storing order.
        Assert.Equal(new[] { (earlier.Id, earlier.Date), (later.Id, later.Date) }, container.ActivityLogSummary.Select(s => (s.Id, s.ActivitySlipDate)));
    }

    [Fact]
    public void CountInventoryContainerCountsTheInventoriedItemsAndProcessesTheSheet()
    {
        var file = TestCompanyFile.Open();
        // Three items are stored, and only the first and third are marked inventoried.
        var items = Enumerable.Range(0, 3).Select(i => file.Stored<IItem>()).ToList();
        (items[0].IsInventoried, items[2].IsInventoried) = (true, true);
        var service = file.Service<ICountInventoryContainerService>();

        var container = service.GetCompositeObject().ObjectContainer;

        // The uninventoried middle item is left out of the count sheet.
        Assert.Equal(new[] { items[0].Id, items[2].Id }, container.CountInventorySummary.Select(l => l.Id));
        Assert.True(service.ProcessContainer(container, out _));
    }

    [Fact]
    public void AutoBuildItemContainerListsTheItemsToBuild()
    {
        var file = TestCompanyFile.Open();
        // BuildList makes an item with a build list for component 99; the plain stored item has no
        // build list.
        var built = BuildList(file, 99, 1m);
        var bought = file.Stored<IItem>();
        var service = file.Service<IAutoBuildItemContainerService>();

        // Without ids the list holds only items that have a build list; asking for the bought item
        // alone gives an empty list.
        Assert.Equal(new[] { built.Id }, service.GetAutoBuildItemCompositeObject(null).ObjectContainer.AutoBuildItemList.Select(i => i.Id));
        Assert.Empty(service.GetAutoBuildItemCompositeObject(null, new List<int> { bought.Id }).ObjectContainer.AutoBuildItemList);
    }

    [Fact]
    public void OnlinePaymentSettingsContainerIsNotRegisteredWhenTheNewStackHasNoSettings()
    {
        // No settings are held for the new stack, so the container is expected not registered with
        // surcharging not set.
        var container = TestCompanyFile.Open().Service<IOnlinePaymentSettingsContainerService>().GetOnlinePaymentSettingsContainer();

        Assert.Equal(OnlinePaymentsRegistrationStatus.NotRegistered, container.OnlinePaymentsRegistrationStatus);
        Assert.Equal(CustomerPaymentSurchargingRegistrationStatus.NotSet, container.OipSurchargeToggle);
    }

    [Fact]
    public void LinkedAccountsContainerResolvesTheLinkedAccountsAndSavesTheSettings()
    {
        var file = TestCompanyFile.Open();
        var account = file.Stored<IAccount>();
        // The stored setting points at the account, and loading the container is expected to
        // resolve that into AccountList.
        var setting = (DefaultAccountSetting)file.Stored<IDefaultAccountSetting>(new DefaultAccountSetting { AccountId = account.Id });
        var service = file.Service<ILinkedAccountsContainerService>();

        var container = service.GetLinkedAccountContainerObject(null).ObjectContainer;
        Assert.Equal(new[] { account }, container.AccountList);

        // A setting marked new is added to the loaded list and is expected to be saved after the
        // existing one.
        var added = new DefaultAccountSetting { IsNew = true };
        container.DefaultAccountSetting.Add(added);
        Assert.True(service.ProcessContainer(container, out _));

        var settings = file.Service<IDefaultAccountSettingsService>().GetDefaultAccounts().ToList();
        // The first and last of the saved settings are the stored one and the added one.
        Assert.Equal((setting, added), (settings.First(), settings.Last()));
    }

    [Fact]
    public void BASInformationContainerSavesTheBASLinkOptions()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IBASInformationContainerService>();
        var container = service.GetNewContainer();

        service.ProcessContainer(container);

        // Processing stores exactly one BAS link options entity, the container's own, and clears
        // IsNewOption.
        Assert.Same(Assert.Single(file.Entities(typeof(IBASLinkOptions))), container.Options);
        Assert.False(container.IsNewOption);
    }

    [Fact]
    public void CombinedCardsContainerCombinesANewCardPair()
    {
        // Combined cards are used from a file opened as InfoHub for Australia.
        var service = TestCompanyFile.Open(ProductCode.InfoHub, ComplianceRegion.Australia).Service<ICombinedCardsContainerService>();
        var container = service.GetNewContainer();

        Assert.NotNull(container.CardPair);
        Assert.True(service.ProcessContainer(container, out var results));
        Assert.Empty(results);
    }

    [Fact]
    public void BalancesJobContainerSavesTheJobBudgets()
    {
        var file = TestCompanyFile.Open(ProductCode.InfoHub, ComplianceRegion.Australia);
        var service = file.Service<IBalancesJobContainerService>();
        var container = service.GetNewContainer();
        // Two new budgets are set, and processing is expected to store both, in order, as the
        // file's only job budgets.
        container.JobBudgets = new List<IJobBudget> { file.New<IJobBudget>(), file.New<IJobBudget>() };

        service.ProcessContainer(container);

        Assert.Equal(container.JobBudgets, file.Entities(typeof(IJobBudget)));
    }

    [Fact]
    public void PersonalisedLettersSearchContainerOffersTheCustomListsOfEachCardType()
    {
        var file = TestCompanyFile.Open();
        // One custom list is stored for each type, in the order Customer, Employee, Supplier,
        // Personal.
        var lists = new[] { CustomListType.Customer, CustomListType.Employee, CustomListType.Supplier, CustomListType.Personal }.Select(type =>
        {
            var list = file.Stored<ICustomList>();
            list.Type = type;
            return list;
        }).ToList();

        var container = file.Service<ICreatePersonalisedLettersAdvancedSearchContainerService>().GetCompositeObject().ObjectContainer;

        // The container's four lists are read in that same order, and each is expected to hold
        // exactly its one list.
        Assert.Equal(lists, new[] { container.CustomerCustomLists, container.EmployeeCustomLists, container.SupplierCustomLists, container.PersonalCustomLists }.Select(Enumerable.Single));
    }

    [Fact]
    public void RollbackFinancialYearContainerHandsACopyOfTheRollbackToTheNewStack()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IRollbackFinancialYearContainerService>();
        var container = service.GetNewContainer();

        Assert.True(service.ProcessContainer(container, out var results));

        Assert.Empty(results);
        // The last call is the rollback. Its second argument is a rollback container but not the
        // one passed in, unlike the profit split and account calls, which hand on the container
        // itself.
        var call = RunNewStack.CallsFor(file).Last();
        Assert.Equal("InvokeProcessRollbackFinancialYear", call.Key);
        Assert.IsAssignableFrom<IRollbackFinancialYearContainer>(call.Value[1]);
        Assert.NotSame(container, call.Value[1]);
    }

    [Fact]
    public void ProfitSplitContainerHandsTheProfitSplitToTheNewStack()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IProfitSplitContainerService>();
        // Loading for the current fiscal year gives a new profit split, which is then replaced by
        // one made in the file.
        var container = service.GetCompositeObjectForCurrentFiscalYear(null).ObjectContainer;
        Assert.True(container.ProfitSplit.IsNew);
        container.ProfitSplit = file.New<IProfitSplit>();

        Assert.True(service.ProcessContainer(container, out var results));

        Assert.Empty(results);
        // Loading asks the new stack for the profit split and processing hands it back: two calls
        // in that order, the second carrying the container itself.
        Assert.Equal(new[] { "InvokeGetProfitSplit", "InvokeProcessProfitSplit" }, RunNewStack.CallsFor(file).Select(c => c.Key));
        Assert.Same(container, RunNewStack.CallsFor(file).Last().Value[1]);
    }

    [Fact]
    public void AccountBudgetContainerReadsTheBalanceSheetAndProfitAndLossBudgets()
    {
        var file = TestCompanyFile.Open();
        var bank = file.Stored<IAccount>();
        bank.AccountType = AccountType.Asset;
        var sales = file.Stored<IAccount>();
        sales.AccountType = AccountType.Income;
        // Both budgets belong to the income account and are profit and loss budgets, one for June
        // 2026 and one for July 2026.
        var budget = file.Stored<IAccountBudget>();
        budget.IsProfitAndLoss = true;
        budget.Key = new AccountBudgetKey(sales.Id, 2026, 6);
        var later = file.Stored<IAccountBudget>();
        later.IsProfitAndLoss = true;
        later.Key = new AccountBudgetKey(sales.Id, 2026, 7);
        var service = file.Service<IAccountBudgetContainerService>();

        // Both containers span July 2025 to June 2026, which puts the July 2026 budget outside the
        // range.
        var balanceSheet = service.GetBalanceSheetContainer(null, 2025, 7, 2026, 6).ObjectContainer;
        var profitAndLoss = service.GetProfitAndLossContainer(null, 2025, 7, 2026, 6).ObjectContainer;

        // The balance sheet side takes the asset account and no budgets, as both budgets are
        // profit and loss. The profit and loss side takes the income account and only the June
        // budget.
        Assert.Equal(new[] { bank.Id }, balanceSheet.Accounts.Select(a => a.Id));
        Assert.Empty(balanceSheet.AccountBudgets);
        Assert.Equal(new[] { sales.Id }, profitAndLoss.Accounts.Select(a => a.Id));
        Assert.Equal(new[] { budget }, profitAndLoss.AccountBudgets);
    }

    [Fact]
    public void AccountListContainerListsTheAccountsWithTheirBalances()
    {
        var file = TestCompanyFile.Open();
        // The bank account is an asset with an opening balance of 250; the fee account is an
        // expense with no balance set.
        var bank = file.Stored<IAccount>();
        (bank.Identifier, bank.AccountType, bank.OpeningBalance.Value) = ("1-1180", AccountType.Asset, 250m);
        var fees = file.Stored<IAccount>();
        (fees.Identifier, fees.AccountType) = ("6-2150", AccountType.Expense);

        var container = file.Service<IAccountListContainerService>().GetCompositeObject().ObjectContainer;

        // The asset account is expected as a balance sheet account whose current balance shows the
        // opening 250, and the expense account as not one, with 0.
        Assert.Equal(new[] { (bank.Id, true, 250m), (fees.Id, false, 0m) }, container.Accounts.Select(a => (a.AccountRecordId, a.IsBalanceSheet, a.CurrentBalance.Value)));
    }

    [Fact]
    public void ItemRegisterContainerReadsTheRegisterAndLastValuesOfTheItem()
    {
        var file = TestCompanyFile.Open();
        var item = file.Stored<IItem>();
        // Adjusted puts 8 units worth 80 on hand in December 2024, which is 10 a unit.
        ImportExportTests.Adjusted(file, item.Id, new DateTime(2024, 12, 1), 8m, 80m);
        // A sale of 3 units in March 2025 falls inside the range.
        var sale = file.New<ISaleEvent>();
        sale.DateOccurred = new DateTime(2025, 3, 1);
        sale.Lines.Add(file.New<VALNEVIK.Huxley.API.Entities.Lines.ISaleEventItemLine>());
        ((VALNEVIK.Huxley.API.Entities.Lines.ISaleEventItemLine)sale.Lines[0]).ItemId = item.Id;
        ((VALNEVIK.Huxley.API.Entities.Lines.ISaleEventItemLine)sale.Lines[0]).UnitCount = 3m;
        file.Stored(sale);
        // A further adjustment in January 2026 falls after the range end.
        ImportExportTests.Adjusted(file, item.Id, new DateTime(2026, 1, 5), 10m, 100m);
        var service = file.Service<IItemRegisterContainerService>();

        // The range is the year 2025, so the December 2024 adjustment sets only the starting
        // position.
        var container = service.GetItemRegisterList(null, DateTime.Today, new DateTime(2025, 1, 1), new DateTime(2025, 12, 31), item.Id).ObjectContainer;

        // Only the sale is listed, as -3 units and -30: three units at 10.
        Assert.Equal(new[] { (sale.Id, -3m, -30m) }, container.ItemRegisterList.Select(r => (r.Id, r.Quantity, r.Amount)));
        // Last values: 8 − 3 = 5 units worth 80 − 30 = 50, without the 2026 adjustment.
        Assert.Equal((50m, 5d), (container.LastCurrentValue, container.LastOnHandQuantity));
    }

    [Fact]
    public void ReviewReportableTransactionsContainerListsTheReportableTransactions()
    {
        var file = TestCompanyFile.Open();
        // Only the first supplier reports taxable payments, and a bill is stored for each
        // supplier.
        var (reporting, other) = (file.Stored<ISupplier>(), file.Stored<ISupplier>());
        reporting.BuyingDetails.TaxablePaymentsReporting = true;
        IPurchaseEvent Bill(ISupplier supplier)
        {
            var bill = file.New<IPurchaseEvent>();
            bill.CardId = supplier.Id;
            return file.Stored(bill);
        }
        var reported = Bill(reporting);
        Bill(other);
        var service = file.Service<IReviewReportableTransactionsContainerService>();
        var container = service.GetReportableTransactionsContainer(null, null).ObjectContainer;
        // Only the reporting supplier's bill is listed.
        Assert.Equal(new[] { reported.Id }, container.ReportableTransactionsList.Select(t => t.Id));

        // An empty change list is set before processing.
        container.ChangedTransactionList = new List<VALNEVIK.Huxley.API.Compliance.IReportablePaymentDTO>();
        Assert.True(service.ProcessContainer(container, out _));
    }

    [Fact]
    public void ToDoListContainerGathersTheRecordsDueInDateOrder()
    {
        var file = TestCompanyFile.Open();
        // Sale orders are stored later-first; a third sale order is closed and has no promised
        // date set.
        var laterOrder = file.Stored<ISaleOrder>();
        laterOrder.PromisedDate = new DateTime(2025, 6, 2);
        var earlierOrder = file.Stored<ISaleOrder>();
        earlierOrder.PromisedDate = new DateTime(2025, 6, 1);
        file.Stored<ISaleOrder>().Status = SaleOrderStatus.Closed;
        // The one purchase order promised on 3 June 2025 is expected in its own list.
        file.Stored<IPurchaseOrder>().PromisedDate = new DateTime(2025, 6, 3);
        var dueLog = file.Stored<IContactLog>();
        // One log is due today and another tomorrow; only today's is expected as a contact alert.
        dueLog.NextContactDate = DateTime.Today;
        file.Stored<IContactLog>().NextContactDate = DateTime.Today.AddDays(1);
        // The item alerts below 5 units and Adjusted leaves 4 on hand, so it is expected as a
        // stock alert under its name.
        var low = file.Stored<IItem>();
        (low.IsInventoried, low.ItemName, low.InventoriedItem.MinimumLevelForReinventoryAlert) = (true, "Widget", 5d);
        ImportExportTests.Adjusted(file, low.Id, new DateTime(2025, 1, 1), 4m, 40m);

        var container = file.Service<IToDoListContainerService>().GetCompositeObject().ObjectContainer;

        // Sale orders come sorted by promised date, earlier first, with the closed one left out.
        Assert.Equal(new[] { earlierOrder.Id, laterOrder.Id }, container.SaleOrders.Select(o => o.Id));
        Assert.Equal(new DateTime(2025, 6, 3), Assert.Single(container.PurchaseOrders).PromisedDate);
        // The alert's recontact date is the log's next contact date.
        Assert.Equal((dueLog.Id, (DateTime?)DateTime.Today), container.ContactAlerts.Select(a => (a.Id, a.RecontactDate)).Single());
        Assert.Equal("Widget", Assert.Single(container.StockAlerts).Name);
    }

    [Fact]
    public void ToDoListShowsTheOpenSalesByDueDateAndTheRecurringSalesApart()
    {
        var file = TestCompanyFile.Open();
        // Sale stores a sale dated 1 June 2025 with the amount owed and its days of credit.
        ISaleEvent Sale(decimal owed, int termsDays)
        {
            var sale = file.New<ISaleEvent>();
            (sale.DateOccurred, sale.Amount.Value, sale.CreditTerms.NumberOfDaysForBalanceDue) = (new DateTime(2025, 6, 1), owed, termsDays);
            return file.Stored(sale);
        }
        var open = Sale(110m, 30);
        // A sale with nothing owed is expected to be left out of open sales.
        Sale(0m, 30);
        var action = file.Stored<ICreateSaleEventFromTemplateAction>();
        var recurringSale = file.Stored<IPeriodicSchedule>();
        // One schedule runs a create-sale action and the other a create-journal action, and each
        // is expected in a different list.
        recurringSale.Actions.Add(action.Id);
        var recurringJournal = file.Stored<IPeriodicSchedule>();
        recurringJournal.Actions.Add(file.Stored<ICreateGeneralAccountingEventFromTemplateAction>().Id);

        var container = file.Service<IToDoListContainerService>().GetCompositeObject().ObjectContainer;

        // The due date is the sale date plus the terms: 1 June 2025 + 30 days = 1 July 2025.
        Assert.Equal(new[] { (open.Id, (DateTime?)new DateTime(2025, 7, 1)) }, container.OpenSales.Select(s => (s.Id, s.DueDate)));
        // Recurring sales carry their schedule id with the id of their sale action.
        Assert.Equal(new[] { (recurringSale.Id, action.Id) }, container.RecurringSales.Select(s => (s.Id, s.ActionId)));
        Assert.Equal(new[] { recurringJournal.Id }, container.RecurringTransactions.Select(s => s.Id));
    }

    [Fact]
    public void AgedTransactionsAnalysisContainerAgesACustomersBalance()
    {
        var file = TestCompanyFile.Open();
        // Card 3 has two sales, 40 on 20 April and 100 on 25 February, and card 4 has one of 70;
        // all are on 14 days' terms.
        foreach (var (day, owed, card) in new[] { (new DateTime(2025, 4, 20), 40m, 3), (new DateTime(2025, 2, 25), 100m, 3), (new DateTime(2025, 1, 2), 70m, 4) })
        {
            var sale = file.New<ISaleEvent>();
            (sale.DateOccurred, sale.Amount.Value, sale.CardId, sale.CreditTerms.NumberOfDaysForBalanceDue) = (day, owed, card, 14);
            file.Stored(sale);
        }
        var service = file.Service<IAgedTransactionsAnalysisContainerService>();

        // Ages the balance as at 30 April 2025, first with true and then with false; the names
        // read these as by terms and by date.
        var byTerms = service.GetCardAgedTransactionsAnalysis(null, 3, CardType.Customer, new DateTime(2025, 4, 30), true).ObjectContainer.AgedAnalysis;
        var byDate = service.GetCardAgedTransactionsAnalysis(null, 3, CardType.Customer, new DateTime(2025, 4, 30), false).ObjectContainer.AgedAnalysis;

        // By terms, the 40 is due 4 May and still current. The 100 was due 11 March, 50 days
        // before 30 April, so it falls in 31–60. Card 4's 70 stays out of the 140 total.
        Assert.Equal((40m, 0m, 100m, 0m, 140m), (byTerms.Current, byTerms.Overdue1To30, byTerms.Overdue31To60, byTerms.Overdue61To90, byTerms.Total));
        // By date, the 40 is 10 days old and falls in 1–30; the 100 is 64 days old and falls in
        // 61–90.
        Assert.Equal((40m, 0m, 100m), (byDate.Overdue1To30, byDate.Overdue31To60, byDate.Overdue61To90));
    }

    [Fact]
    public void CategoryContainerOfInfoHubSavesACategoryAndFindsIt()
    {
        var service = TestCompanyFile.Open(ProductCode.InfoHub, ComplianceRegion.Australia).Service<ICategoryContainerService>();
        var container = service.GetNewContainer();
        // The category entity is made through a second, default file; the InfoHub service still
        // saves it and finds it by id.
        container.Category = TestCompanyFile.Open().New<ICategory>();
        container.Category.Name = "Retail";

        service.ProcessContainer(container);

        Assert.Equal("Retail", service.GetContainerObjectById(container.Category.Id).Category.Name);
        Assert.True(service.IsCategoryExists(container.Category.Id));
    }

    [Fact]
    public void EasyAddSuperannuationFundNamesANewFundAndInsertsIt()
    {
        var file = TestCompanyFile.Open(ProductCode.Core);
        var easyAdd = file.Service<IEasyAddSuperannuationFundService>();

        // GetNewItem puts the given text in the fund's description, and Insert stores the fund and
        // returns it no longer flagged as new.
        var fund = easyAdd.Insert(easyAdd.GetNewItem("Hostplus"));

        Assert.Equal(("Hostplus", false), (fund.Description, fund.IsNew));
        Assert.Same(fund, Assert.Single(file.Entities(typeof(ISuperannuationFund))));
    }

    [Fact]
    public void AccountContainerLoadsAnAccountWithItsBalanceAndTwoYearsOfRegistersAndHandsItsSaveToTheNewStack()
    {
        var file = TestCompanyFile.Open();
        // The file is converted in July 2024 and its financial year starts in July 2025.
        var properties = file.Service<IAccountingPropertiesService>().GetAccountingProperties();
        (properties.StartOfFinancialYear, properties.ConvertDate) = (new DateTime(2025, 7, 1), new DateTime(2024, 7, 1));
        var account = file.Stored<IAccount>();
        account.Identifier = "1-1100";
        account.AccountName = "Cheque Account";
        var balance = file.Stored<IAccountBalance>();
        balance.AccountId = account.Id;
        // A register is stored for August 2024; the loaded list is expected to place this very
        // object second.
        var august = file.Stored<IAccountRegister>();
        (august.AccountId, august.Year, august.Month) = (account.Id, 2024, 8);
        var service = file.Service<IAccountContainerService>();

        var container = service.GetContainerObjectById(account.Id);

        Assert.Equal(("1-1100", "Cheque Account"), (container.Account.Identifier, container.Account.AccountName));
        Assert.Same(balance, container.AccountBalance);
        // Twenty-four monthly registers run from the conversion month, July 2024 through June
        // 2026.
        Assert.Equal(24, container.AccountRegisters.Count);
        // July 2024 has no stored register yet is expected first, so months without one are filled
        // in.
        Assert.Equal((2024, 7), (container.AccountRegisters[0].Year, container.AccountRegisters[0].Month));
        Assert.Same(august, container.AccountRegisters[1]);
        // No profit split is held, so the account is not allocated.
        Assert.Equal(ProfitSplitStatus.IsNotAllocated, container.ProfitSplitStatus);

        Assert.True(service.ProcessContainer(container, out var results));
        Assert.Empty(results);
        var call = RunNewStack.CallsFor(file).Last();
        // Processing hands the container itself to InvokeAccountProcess as its second argument.
        Assert.Equal(("InvokeAccountProcess", (object)container), (call.Key, call.Value[1]));
    }

    [Fact]
    public void AccountContainerOpensAnEquityAccountOfTheAccountsSummaryWithItsOwnBalanceAndItsPlaceInTheProfitSplit()
    {
        var file = TestCompanyFile.Open();
        // Fiscal year 2026 ending in month 6 matches the profit split set up below.
        var properties = file.Service<IAccountingPropertiesService>().GetAccountingProperties();
        (properties.StartOfFinancialYear, properties.ConvertDate, properties.CurrentFiscalYear, properties.LastFiscalMonth) = (new DateTime(2025, 7, 1), new DateTime(2024, 7, 1), 2026, 6);
        var retained = file.Stored<IAccount>();
        retained.AccountType = AccountType.Equity;
        var balance = file.Stored<IAccountBalance>();
        (balance.AccountId, balance.CurrentBalance.Value) = (retained.Id, 5000m);
        // The split for fiscal year 2026, month 6, names the equity account as retained earnings
        // in its one allocation.
        var split = file.New<IProfitSplit>();
        (split.FiscalYear, split.LastFiscalMonth, split.CompanyType) = (2026, 6, ProfitSplitCompanyType.Default);
        split.ProfitSplitAllocations.Add(GenericEntity.Create<IProfitSplitAllocation>());
        split.ProfitSplitAllocations[0].RetainedEarningsAccountRecordId = retained.Id;
        // Holds makes the new stack answer InvokeGetAllProfitSplits with this split, which is how
        // the load finds it.
        RunNewStack.Holds(file, "InvokeGetAllProfitSplits", new ProfitSplitGetReturn { ProfitSplitList = new[] { split } });

        var container = file.Service<IAccountContainerService>().GetContainerObjectById(retained.Id);

        Assert.Same(retained, container.Account);
        Assert.Same(balance, container.AccountBalance);
        // With that split, the account's status is IsRetainedEarnings.
        Assert.Equal(ProfitSplitStatus.IsRetainedEarnings, container.ProfitSplitStatus);
    }

    [Fact]
    public void ItemContainerSavesANewItemWithSevenYearsOfMonthlyRegistersAndLoadsThemBack()
    {
        var file = TestCompanyFile.Open();
        file.Service<IAccountingPropertiesService>().GetAccountingProperties().StartOfFinancialYear = new DateTime(2025, 7, 1);
        var service = file.Service<IItemContainerService>();
        var container = service.GetNewContainer();
        // Eighty-four monthly registers run from July 2020 to June 2027: five years before the
        // July 2025 start and two years from it.
        Assert.Equal(84, container.ItemRegisters.Count);
        Assert.Equal((2020, 7, 2027, 6), (container.ItemRegisters[0].Year, container.ItemRegisters[0].Month, container.ItemRegisters[83].Year, container.ItemRegisters[83].Month));

        service.ProcessContainer(container);

        var loaded = service.GetContainerObjectById(container.Item.Id);
        Assert.Same(container.Item, loaded.Item);
        // The loaded registers equal the new ones and each carries the saved item's id.
        Assert.Equal(container.ItemRegisters, loaded.ItemRegisters);
        Assert.All(loaded.ItemRegisters, register => Assert.Equal(container.Item.Id, register.ItemId));
        // A freshly saved item is not in use.
        Assert.False(loaded.ItemIsInUse);
    }

    [Fact]
    public void BuildItemsContainerTakesTheComponentsOutAndBringsTheBuiltItemInAtTheirCost()
    {
        var file = TestCompanyFile.Open(ProductCode.Accounting, ComplianceRegion.Global);
        var flour = file.Stored<IItem>();
        // Flour's inventory account is 12, and Adjusted gives it 4 units worth 10.02.
        flour.InventoriedAcctId = 12;
        ImportExportTests.Adjusted(file, flour.Id, new DateTime(2025, 1, 1), 4m, 10.02m);
        // Bread needs 3 flour and uses inventory account 13. A second item needing 9 flour is
        // stored but not built.
        var bread = BuildList(file, flour.Id, 3m);
        bread.InventoriedAcctId = 13;
        BuildList(file, flour.Id, 9m);
        var service = file.Service<IBuildItemsContainerService>();

        // An empty summary list gives a build with no lines.
        Assert.Empty(service.GetAutoBuildItemCompositeObject(null, new List<IAutoBuildItemSummary>()).ObjectContainer.BuildItem.Lines);
        var container = service.GetAutoBuildItemCompositeObject(null, ToBuild(file, bread)).ObjectContainer;

        // Flour line: -3 units; 3 of the 4 units worth 10.02 is 7.515, expected as 7.52, and the
        // unit amount is 7.52 / 3 = 2.506667. Bread line: 1 unit at the same 7.52. Each line takes
        // its item's inventory account, and both take location 1.
        Assert.Equal(new[] { (1, flour.Id, -3m, -7.52m, 2.506667m, 12), (1, bread.Id, 1m, 7.52m, 7.52m, 13) },
            container.BuildItem.Lines.Select(l => (l.LocationId.Value, l.ItemId.Value, l.UnitCount.Value, l.Amount.Value, l.UnitAmount.Value, l.AccountId.Value)));
        Assert.Equal(new int?[] { 12, 13 }, container.BuildItemLineContainers.Select(c => c.InventoryAccountId));

        service.ProcessContainer(container);
        Assert.Same(container.BuildItem, service.GetBuildItemCompositeObjectById(null, container.BuildItem.Id).ObjectContainer.BuildItem);
        var register = file.Service<IItemRegisterContainerService>();
        // After processing, flour has 4 − 3 = 1 unit on hand and bread has 1.
        Assert.Equal(new[] { 1d, 1d }, new[] { flour, bread }.Select(i => register.GetItemRegisterList(null, DateTime.Today, new DateTime(2025, 1, 1), DateTime.Today, i.Id).ObjectContainer.LastOnHandQuantity));
    }

    [Fact]
    public void AdjustInventoryContainerStartsAnAdjustmentOfTheCountedItemsAndSavesIt()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IAdjustInventoryContainerService>();

        // Starting an adjustment for items 4 and 9 gives one line each and both value dictionaries
        // keyed by those ids.
        var container = service.GetCompositeObjectNewContainer(null, new[] { 4, 9 }).ObjectContainer;

        Assert.Equal(2, container.InventoryAdjustmentEventLineList.Count);
        Assert.Equal(new[] { 4, 9 }, container.CurrentValueDictionary.Keys);
        Assert.Equal(new[] { 4, 9 }, container.OnHandQuantityDictionary.Keys);
        Assert.True(service.ProcessContainer(container, out _));
        // The saved adjustment is the file's only adjustment event.
        Assert.Same(container.InventoryAdjustmentEvent, Assert.Single(file.Entities(typeof(IInventoryAdjustmentEvent))));
    }

    [Fact]
    public void ActivityDetailContainerSavesANonChargeableActivityWithItsRegisters()
    {
        var file = TestCompanyFile.Open();
        // Fiscal year 2026 gives current registers for 2026 and previous registers for 2025.
        file.Service<IAccountingPropertiesService>().GetAccountingProperties().CurrentFiscalYear = 2026;
        var service = file.Service<IActivityDetailContainerService>();
        var container = service.GetNewContainerObject(null, 0, -1).ObjectContainer;
        Assert.Equal((2026, 2025), (container.CurrentYearTimeBillingTaskRegisters.Year, container.PreviousYearTimeBillingTaskRegisters.Year));
        // An income account is set, yet after processing it is expected null; the unit description
        // is expected to be copied from the container onto the activity.
        container.Activity.IncomeAccountId = 5;
        container.UnitDescription = "Visit";
        container.TimeBillingTaskRegistersList = new[] { container.CurrentYearTimeBillingTaskRegisters };

        Assert.True(service.ProcessContainer(container, out _, out var activityId));

        Assert.Equal((container.Activity.Id, null, "Visit"), (activityId, container.Activity.IncomeAccountId, container.Activity.UnitDescription));
        // Only the current year's registers are in the list, so one registers record is stored,
        // linked to the new activity's id.
        Assert.Equal(activityId, Assert.Single(file.Entities(typeof(ITimeBillingTaskRegisters)).Cast<ITimeBillingTaskRegisters>()).TimeBillingTaskId);
    }

    [Fact]
    public void ActivitySlipContainerSavesASlipAndLoadsItWithItsActivity()
    {
        var file = TestCompanyFile.Open();
        var activity = file.Stored<IActivity>();
        var service = file.Service<IActivitySlipContainerService>();
        var container = service.GetNewContainer();
        container.ActivitySlip.ActivityId = activity.Id;

        service.ProcessContainer(container);

        var loaded = service.GetContainerObjectById(container.ActivitySlip.Id);
        // The loaded slip comes with the activity it names.
        Assert.Equal((container.ActivitySlip, activity), (loaded.ActivitySlip, loaded.Activity));
    }

    [Fact]
    public void MultipleActivitySlipContainerListsACardsSlipsByDateWithTheirActivities()
    {
        var file = TestCompanyFile.Open();
        var activity = file.Stored<IActivity>();
        // Card 8 has two slips stored later-first, and card 9's slip on the same day must not
        // appear.
        var later = Slip(file, 8, activity.Id, new DateTime(2025, 4, 2));
        var earlier = Slip(file, 8, activity.Id, new DateTime(2025, 4, 1));
        Slip(file, 9, activity.Id, new DateTime(2025, 4, 1));
        var service = file.Service<IMultipleActivitySlipContainerService>();

        var container = service.GetContainerObjectById(8);
        Assert.Equal(new[] { earlier, later }, container.ActivitySlipSummary);
        Assert.Equal(new[] { activity }, container.ActivityInfoList);

        // GetCompositeOject over April 2025 gives the same activity list.
        Assert.Equal(new[] { activity }, service.GetCompositeOject(null, 8, new DateTime(2025, 4, 1), new DateTime(2025, 4, 30)).ObjectContainer.ActivityInfoList);
        Assert.True(service.ProcessContainer(container, out _));
    }

    [Fact]
    public void BalancesAccountContainerJoinsTheDetailAccountsWithTheirOpeningBalances()
    {
        var file = TestCompanyFile.Open(ProductCode.AccountRight, ComplianceRegion.Australia);
        var bank = file.Stored<IAccount>();
        bank.IsDetail = true;
        // An account not marked detail and a balance for account 99 are stored; neither is
        // expected in the container.
        file.Stored<IAccount>();
        var bankBalance = file.Stored<IAccountBalance>();
        bankBalance.AccountId = bank.Id;
        file.Stored<IAccountBalance>().AccountId = 99;
        var service = file.Service<IBalancesAccountContainerService>();

        var container = service.GetBalancesAccountContainer(null, false).ObjectContainer;

        // Only the detail account is joined, and its id is listed.
        Assert.Equal(new[] { bank }, container.Accounts);
        Assert.Equal(new[] { bank.Id }, container.AccountIdList);
        Assert.True(service.ProcessContainer(container, out _));
    }

    [Fact]
    public void CardContainerSavesANewCustomerWithSevenYearsOfRegistersAndLoadsItBack()
    {
        var file = TestCompanyFile.Open();
        file.Service<IAccountingPropertiesService>().GetAccountingProperties().StartOfFinancialYear = new DateTime(2025, 7, 1);
        var service = file.Service<ICardContainerService>();
        var container = service.GetCompositeObjectNewContainerByType(null, CardType.Customer).ObjectContainer;
        Assert.IsAssignableFrom<ICustomer>(container.Card);
        // The new card has UseSuppliedUid turned on.
        Assert.True(((ISAPICard)container.Card).UseSuppliedUid);
        // Eighty-four registers, as for items, dated from July 2020.
        Assert.Equal(84, container.CardRegisters.Count);
        container.Card.Name = "Ada Lovelace";

        // cardId comes back through the out parameter and is expected to equal the saved card's
        // id.
        service.ProcessContainer(container, out int cardId);

        var loaded = service.GetContainerObjectByType(null, CardType.Customer, cardId).ObjectContainer;
        Assert.Equal(("Ada Lovelace", cardId), (loaded.Card.Name, container.Card.Id));
        Assert.Equal(container.CardRegisters, loaded.CardRegisters);
        Assert.Equal((2020, MonthsOfYear.July, cardId), (loaded.CardRegisters[0].Year, loaded.CardRegisters[0].Month, loaded.CardRegisters[0].CardId));
    }

    [Fact]
    public void JobReimburseContainerHandsEachExpenseLineToItsEventsServiceToReimburse()
    {
        var file = TestCompanyFile.Open();
        var card = file.Stored<ICard>();
        Expense(file, typeof(ICashPaymentEvent), 5, 6);
        Expense(file, typeof(IPurchaseEvent), 7, 8);
        // Only the employee payment summary carries job 3.
        Expense(file, typeof(IEmployeePaymentEvent), 9, 10).JobId = 3;
        var service = file.Service<IJobReimburseContainerService>();
        // Job 3 is loaded with the stored card.
        var container = service.GetCompositeObjectById(null, 3, card.Id).ObjectContainer;
        Assert.Same(card, container.Card);

        service.ProcessContainer(container);

        var reimbursed = GenericService.CallsFor(file).Where(c => c.Key == "ReimburseExpenses").Select(c => c.Value);
        // ReimburseExpenses is called once per expense, in storing order, with the event and line
        // ids; the expense carrying a job id also gets it as a third argument.
        Assert.Equal(new[] { new object[] { 5, 6 }, new object[] { 7, 8 }, new object[] { 9, 10, 3 } }, reimbursed);
    }

    [Fact]
    public void JobBalancesContainerLoadsAJobsOpeningBalancesAndSavesTheChangedOnes()
    {
        var file = TestCompanyFile.Open();
        var job = file.Stored<IJob>();
        var balance = file.Stored<IJobBalance>();
        (balance.JobId, balance.AccountId) = (job.Id, 4);
        // A balance for job 99 is stored and is not expected in the stored job's list.
        file.Stored<IJobBalance>().JobId = 99;
        var service = file.Service<IJobBalancesContainerService>();

        var container = service.GetContainerObjectById(job.Id);
        Assert.Equal(new[] { balance }, container.JobBalanceList);

        // Sets an updated value of 250 for the loaded balance.
        container.JobBalancesUpdatedList = new Dictionary<IJobBalance, decimal> { { balance, 250m } };
        Assert.True(service.ProcessContainer(container, out var results));
        Assert.Empty(results);
    }

    [Fact]
    public void ItemContainerShowsTheUnitsOnOpenPurchaseOrdersAndCommittedToOpenSaleOrders()
    {
        var file = TestCompanyFile.Open();
        file.Service<IAccountingPropertiesService>().GetAccountingProperties().StartOfFinancialYear = new DateTime(2025, 7, 1);
        var item = file.Stored<IItem>();
        // Bought stores a purchase order with the given status and one line for the item.
        IPurchaseOrderItemLine Bought(decimal units, PurchaseOrderStatus status)
        {
            var order = file.Stored<IPurchaseOrder>();
            order.Status = status;
            order.Lines.Add(file.New<IPurchaseOrderItemLine>());
            var line = (IPurchaseOrderItemLine)order.Lines[0];
            (line.ItemId, line.UnitCount) = (item.Id, units);
            return line;
        }
        Bought(5m, PurchaseOrderStatus.Open);
        // The closed order's 7 units are not expected on order.
        Bought(7m, PurchaseOrderStatus.Closed);
        var sold = file.New<ISaleOrderItemLine>();
        (sold.ItemId, sold.UnitCount) = (item.Id, 2m);
        // A sale order line commits 2 units of the item.
        file.Stored<ISaleOrder>().Lines.Add(sold);

        var (store, warehouse) = (file.Stored<ILocation>(), file.Stored<ILocation>());

        var container = file.Service<IItemContainerService>().GetContainerObjectById(item.Id);

        // On order counts only the open purchase order's 5; committed is the sale order's 2.
        Assert.Equal((5m, 2m), (container.OnOrderQuantity, container.OnCommittedQuantity));
        // The location summary lists both stored locations in storing order.
        Assert.Equal(new[] { store.Id, warehouse.Id }, container.ItemLocationSummary.Select(l => l.LocationId));
    }

    [Fact]
    public void CardContainerListsTheCustomersJobs()
    {
        var file = TestCompanyFile.Open();
        file.Service<IAccountingPropertiesService>().GetAccountingProperties().StartOfFinancialYear = new DateTime(2025, 7, 1);
        var service = file.Service<ICardContainerService>();
        // A customer is saved through the service, then one job is stored for it and one for
        // cardId + 1.
        service.ProcessContainer(service.GetCompositeObjectNewContainerByType(null, CardType.Customer).ObjectContainer, out int cardId);
        var job = file.Stored<IJob>();
        job.CustomerCardId = cardId;
        file.Stored<IJob>().CustomerCardId = cardId + 1;

        var container = service.GetContainerObjectByType(null, CardType.Customer, cardId).ObjectContainer;

        Assert.Equal(new[] { job.Id }, container.CardJobs.Select(j => j.Id));
    }

    internal static IJobReimburseSummary Expense(CompanyFile file, Type eventType, int eventId, int lineId)
    {
        // Stores a reimbursement summary naming the event type and the event and line ids that
        // ReimburseExpenses is expected to receive.
        var expense = file.Stored<IJobReimburseSummary>();
        (expense.DomainType, expense.EventId, expense.LineId) = (eventType, eventId, lineId);
        return expense;
    }

    /// <summary>A stored item whose build list takes the quantity of the component.</summary>
    internal static IItem BuildList(CompanyFile file, int componentId, decimal quantity)
    {
        // The built item is stored first; its build list line then names the component and
        // quantity.
        var built = file.Stored<IItem>();
        var line = GenericEntity.Create<IItemAutoBuildLine>();
        (line.ItemId, line.Quantity) = (componentId, quantity);
        built.InventoriedItem.ItemAutoBuild.ItemAutoBuildLine.Add(line);
        return built;
    }

    /// <summary>The items to build, as the auto-build screen hands them on.</summary>
    internal static List<IAutoBuildItemSummary> ToBuild(CompanyFile file, IItem item)
    {
        // Asks the auto-build service for just this item, which yields its summary as the build
        // container takes it.
        return file.Service<IAutoBuildItemContainerService>().GetAutoBuildItemCompositeObject(null, new List<int> { item.Id }).ObjectContainer.AutoBuildItemList.ToList();
    }

    private static IActivitySlip Slip(CompanyFile file, int cardId, int activityId, DateTime date)
    {
        // Stores a slip for a card, an activity and a date; used to test filtering by card and
        // sorting by date.
        var slip = file.Stored<IActivitySlip>();
        (slip.CardId, slip.ActivityId, slip.Date) = (cardId, activityId, date);
        return slip;
    }

    [Fact]
    public void AdjustInventoryReversalTakesTheAdjustedUnitsBack()
    {
        var file = TestCompanyFile.Open();
        // Items 4 and 9 get 10 and 4 units on hand on 1 July 2026.
        ImportExportTests.Adjusted(file, 4, new DateTime(2026, 7, 1), 10m, 100m);
        ImportExportTests.Adjusted(file, 9, new DateTime(2026, 7, 1), 4m, 40m);
        var adjustment = file.New<IInventoryAdjustmentEvent>();
        adjustment.DateOccurred = new DateTime(2026, 7, 2);
        // The lines are priced at 10 a unit: item 4 takes out 3 and item 9 adds 2.
        foreach (var (item, units) in new[] { (4, -3m), (9, 2m) })
        {
            var line = file.New<IInventoryAdjustmentEventLine>();
            (line.ItemId, line.UnitCount, line.UnitAmount, line.TotalAmount) = (item, units, 10m, units * 10m);
            adjustment.Lines.Add(line);
        }
        // The adjustment is stored directly, not processed through the service.
        file.Stored(adjustment);
        var service = file.Service<IAdjustInventoryContainerService>();

        var reversal = service.GetReversalCompositeObjectById(null, adjustment.Id).ObjectContainer;
        Assert.True(service.ProcessContainer(reversal, out _));

        // The reversal flips unit counts and totals but keeps the unit amount: (-3, 10, -30)
        // becomes (3, 10, 30), and (2, 10, 20) becomes (-2, 10, -20).
        Assert.Equal(new[] { (3m, 10m, 30m), (-2m, 10m, -20m) }, reversal.InventoryAdjustmentEvent.Lines.Select(l => (l.UnitCount.Value, l.UnitAmount.Value, l.TotalAmount.Value)));
        var onHand = service.GetCompositeObjectById(null, reversal.InventoryAdjustmentEvent.Id).ObjectContainer.OnHandQuantityDictionary;
        // On hand is back to the starting units: 10 − 3 + 3 = 10 and 4 + 2 − 2 = 4.
        Assert.Equal((10d, 4d), (onHand[4], onHand[9]));
    }

    [Fact]
    public void ToDoListRecordsARecurringTransactionFromItsTemplateAtTheDate()
    {
        var file = TestCompanyFile.Open();
        var rent = file.New<ICashPaymentEvent>();
        rent.Memo = "Office rent";
        // A template made from a cash payment with a memo is stored, then linked through an action
        // to a schedule.
        var template = file.Stored(file.Service<VALNEVIK.Huxley.API.Services.EventTemplates.ICashPaymentEventTemplateService>().CreateTemplateFromEvent(rent));
        var action = file.Stored<ICreateCashPaymentEventFromTemplateAction>();
        action.TemplateId = template.Id;
        var schedule = file.Stored<IPeriodicSchedule>();
        schedule.Actions.Add(action.Id);
        var service = file.Service<IToDoListContainerService>();
        // The container is set for recurring transactions, with the one schedule and a recording
        // date of 1 April 2026.
        var container = service.GetNewContainer();
        (container.ContainerType, container.RecurringTransactionScheduleIds, container.RecurringTransactionDate) = (ToDoContainerType.RecurringTransaction, new[] { schedule.Id }, new DateTime(2026, 4, 1));

        service.ProcessRecurringTransactions(container, out var recorded);

        // The schedule is reported as recorded.
        Assert.Equal(new[] { schedule.Id }, recorded);
        var payment = Assert.Single(file.Service<VALNEVIK.Huxley.API.Services.Accounting.ICashPaymentService>().GetAllItems());
        // The single cash payment takes the template's memo and the recording date, and its event
        // id is expected as "00000001".
        Assert.Equal(("Office rent", new DateTime(2026, 4, 1), "00000001"), (payment.Memo, payment.DateOccurred, payment.EventId));
    }
}
