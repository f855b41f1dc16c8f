/*
 * Checks the rules behind the list and setup container services rather than their plain saves. It
 * covers the message each ProcessContainer throws when its container lacks the record it works on,
 * which calls reach the new stack, and how loads pick locations, balances, lookups and accruals.
 * Each test opens its own company file through TestCompanyFile.Open and takes services from it. It
 * then reads back what was stored, or what RunNewStack and GenericService recorded against that
 * same file, so no state crosses tests. AssertRefused holds the shared form of the refusals, and
 * CardFile sets a financial year start before any card container is asked for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.ApplicationServices.OnlinePayments;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums.OnlinePayments;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.BusinessLayer.Entities.PayrollAU;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Payroll;
using Xunit;

namespace ApplicationServices.Tests;

/// <summary>The checks and branches of the accounts, items, inventory, tax code, list and setup containers.</summary>
public class ListsSetupRulesTests
{
    [Fact]
    public void ContainersWithoutTheirRecordsAreRefusedWithTheirOwnMessage()
    {
        // The combined cards, job budget and category services are taken from a second file opened
        // as InfoHub for Australia; every other service here comes from the default file.
        var file = TestCompanyFile.Open();
        var infoHub = TestCompanyFile.Open(ProductCode.InfoHub, ComplianceRegion.Australia);
        var taxCode = file.Service<ITaxCodeContainerService>();
        var paymentMethod = file.Service<IPaymentMethodContainerService>();
        var count = file.Service<ICountInventoryContainerService>();
        var bas = file.Service<IBASInformationContainerService>();
        var combine = infoHub.Service<ICombinedCardsContainerService>();
        var jobBudgets = infoHub.Service<IBalancesJobContainerService>();
        var category = infoHub.Service<ICategoryContainerService>();
        // A new BAS container and a new combined cards container come with their record filled, so
        // the record is nulled by hand to reach the refusal; the other containers are refused as
        // loaded for id 99 or as new.
        var basOptions = bas.GetNewContainer();
        basOptions.Options = null;
        var cardPair = combine.GetNewContainer();
        cardPair.CardPair = null;

        // Loading id 99 is expected to give a container without its tax code or payment method, so
        // processing it must throw; each message is compared word for word through AssertRefused,
        // which also checks the parameter name.
        AssertRefused("You must provide an taxCode to process", () => taxCode.ProcessContainer(taxCode.GetContainerObjectById(99)));
        AssertRefused("You must provide an paymentMethod to process", () => paymentMethod.ProcessContainer(paymentMethod.GetContainerObjectById(99)));
        // A new count, job budget or category container holds nothing to process, so
        // ProcessContainer on it is expected to be refused straight away.
        AssertRefused("You must provide CountInventorySummary list to process", () => count.ProcessContainer(count.GetNewContainer()));
        AssertRefused("You must provide an BASLink Options to process", () => bas.ProcessContainer(basOptions));
        AssertRefused("You must provide an card pair to process", () => combine.ProcessContainer(cardPair));
        AssertRefused("You must provide Job budget list to process", () => jobBudgets.ProcessContainer(jobBudgets.GetNewContainer()));
        AssertRefused("You must provide an CategoryContainer to process", () => category.ProcessContainer(category.GetNewContainer()));
    }

    [Fact]
    public void AccountItemInventoryAndActivityContainersWithoutTheirRecordsAreRefusedWithTheirOwnMessage()
    {
        var file = TestCompanyFile.Open();
        var account = file.Service<IAccountContainerService>();
        var item = file.Service<IItemContainerService>();
        var build = file.Service<IBuildItemsContainerService>();
        var adjust = file.Service<IAdjustInventoryContainerService>();
        var activity = file.Service<IActivityDetailContainerService>();
        var slips = file.Service<IMultipleActivitySlipContainerService>();
        var balances = file.Service<IBalancesAccountContainerService>();
        // Only the balances container has its list nulled by hand. The account, item and build
        // containers are loaded for id 99, and the adjustment, activity and slip containers are
        // new; each is expected to be refused with its own text.
        var noAccounts = balances.GetNewContainer();
        noAccounts.Accounts = null;

        // The account is loaded through GetAccountContainerWithAccountInfo rather than
        // GetContainerObjectById, so that load path is also expected to leave the account out for
        // id 99.
        AssertRefused("You must provide an account to process", () => account.ProcessContainer(account.GetAccountContainerWithAccountInfo(99)));
        AssertRefused("You must provide an item to process", () => item.ProcessContainer(item.GetContainerObjectById(99)));
        AssertRefused("You must provide an BuildItem to process", () => build.ProcessContainer(build.GetContainerObjectById(99)));
        AssertRefused("You must provide a InventoryAdjustmentEvent to process", () => adjust.ProcessContainer(adjust.GetNewContainer()));
        AssertRefused("You must provide an Activity to process", () => activity.ProcessContainer(activity.GetNewContainer()));
        AssertRefused("You must provide an activity slip summary to process", () => slips.ProcessContainer(slips.GetNewContainer()));
        AssertRefused("You must provide Accounts list to process", () => balances.ProcessContainer(noAccounts));
    }

    [Fact]
    public void AccountDeletionsAreHandedToTheNewStackAskingForWarningsOnlyForASingleCheckedDelete()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IAccountContainerService>();

        // DeleteItem reports success for id 7; its out value is discarded and not checked.
        Assert.True(service.DeleteItem(7, out _));
        service.DeleteItems(new[] { 8, 9 }, out _, true);

        // Calls are read in the order they were made: the single delete first, then the bulk
        // delete, and every one of them must be InvokeBulkDeleteAccount.
        var calls = RunNewStack.CallsFor(file);
        Assert.All(calls, call => Assert.Equal("InvokeBulkDeleteAccount", call.Key));
        // Each recorded call carries the file, the ids as an array, then two flags. The single
        // DeleteItem shows false in both places, while the DeleteItems call made with true shows
        // true in both.
        Assert.Equal(new object[] { file, new[] { 7 }, false, false }, calls[0].Value);
        Assert.Equal(new object[] { file, new[] { 8, 9 }, true, true }, calls[1].Value);
    }

    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void AnItemThatStopsBeingBoughtOrSoldLosesThoseFiguresFromItsRegisters(bool stopsBeingBought, bool stopsBeingSold)
    {
        var file = TestCompanyFile.Open();
        // The new item container's registers are dated from the financial year start, so the start
        // is set before the container is made.
        file.Service<IAccountingPropertiesService>().GetAccountingProperties().StartOfFinancialYear = new DateTime(2025, 7, 1);
        var service = file.Service<IItemContainerService>();
        var container = service.GetNewContainer();
        (container.Item.IsPurchased, container.Item.IsSold) = (true, true);
        // The first register gets purchase, sale and cost figures so there is something to clear;
        // this same register object is read again by the final assertion.
        var register = container.ItemRegisters[0];
        (register.PurchaseUnits, register.SoldUnits, register.CostOfSales) = (2m, 1m, 5m);
        // The first save stores the item as both bought and sold.
        service.ProcessContainer(container);

        // The edit turns one flag off and marks that state as changed, while the other flag stays
        // on and unchanged, so only the matching figures should be cleared.
        var edit = service.GetContainerObjectById(container.Item.Id);
        (edit.Item.IsPurchased, edit.IsPurchasedStateChanged) = (!stopsBeingBought, stopsBeingBought);
        (edit.Item.IsSold, edit.IsSoldStateChanged) = (!stopsBeingSold, stopsBeingSold);
        service.ProcessContainer(edit);

        // With stopsBeingBought the expected tuple is (null, 1, 5): purchase units cleared, sale
        // figures kept. With stopsBeingSold it is (2, null, null), with cost of sales cleared
        // along with the sold units. The register is taken from the first container, so this
        // relies on the edit holding that same object.
        Assert.Equal((stopsBeingBought ? null : 2m, stopsBeingSold ? null : 1m, stopsBeingSold ? null : 5m), (register.PurchaseUnits, register.SoldUnits, register.CostOfSales));
    }

    [Theory]
    [InlineData(1, null, 1)]
    [InlineData(2, null, 0)]
    [InlineData(2, 3, 3)]
    public void BuildLinesTakeTheComponentsLocationElseTheOnlyLocationElseNone(int locations, int? componentLocation, int lineLocation)
    {
        // The Accounting product in the Global region is used, as in the main build items test.
        var file = TestCompanyFile.Open(ProductCode.Accounting, ComplianceRegion.Global);
        // Stores the given number of locations before the component and the built item.
        for (var i = 0; i < locations; i++)
        {
            file.Stored<ILocation>();
        }
        var component = file.Stored<IItem>();
        // A null default sell location leaves the line's location to be chosen from the count of
        // locations.
        component.InventoriedItem.DefaultSellLocationId = componentLocation;
        // BuildList stores an item whose build list uses one unit of the component; ToBuild turns
        // it into the summaries the build container takes.
        var built = ListsSetupTests.BuildList(file, component.Id, 1m);

        var container = file.Service<IBuildItemsContainerService>().GetAutoBuildItemCompositeObject(null, ListsSetupTests.ToBuild(file, built)).ObjectContainer;

        // Cases: one location and no default gives location 1; two locations and no default give
        // 0; a default of 3 wins over the two locations. Only the component's own line is checked.
        Assert.Equal(lineLocation, container.BuildItem.Lines.First(l => l.ItemId == component.Id).LocationId);
    }

    [Fact]
    public void AnAdjustmentLoadsWithItsCategoryAndTheValuesOfItsLinesItems()
    {
        var file = TestCompanyFile.Open();
        var category = file.Stored<ICategory>();
        var adjustment = file.Stored<IInventoryAdjustmentEvent>();
        adjustment.CategoryId = category.Id;
        // The line's item id, 6, is the key the on-hand dictionary is expected to hold, so the
        // keys follow the lines' item ids.
        var line = file.New<IInventoryAdjustmentEventLine>();
        line.ItemId = 6;
        adjustment.Lines.Add(line);

        var container = file.Service<IAdjustInventoryContainerService>().GetCompositeObjectById(null, adjustment.Id).ObjectContainer;

        // Assert.Same shows the container holds the stored category object itself, found through
        // the adjustment's CategoryId.
        Assert.Same(category, container.Category);
        Assert.Equal(new[] { 6 }, container.OnHandQuantityDictionary.Keys);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void OpeningBalancesAreEnteredForBalanceSheetAccountsWhenTheConversionMonthStartsTheYear(bool conversionMonthStartsTheYear)
    {
        // Opened as the AccountRight product for Australia, as the other balances account test is.
        var file = TestCompanyFile.Open(ProductCode.AccountRight, ComplianceRegion.Australia);
        // One account is only a detail account and the other only a balance sheet account, so the
        // single expected account shows which filter the flag selects.
        var detail = file.Stored<IAccount>();
        detail.IsDetail = true;
        var balanceSheet = file.Stored<IAccount>();
        balanceSheet.IsBalanceSheet = true;
        var service = file.Service<IBalancesAccountContainerService>();

        var container = service.GetBalancesAccountContainer(null, conversionMonthStartsTheYear).ObjectContainer;

        // False selects the detail account and true the balance sheet account; neither case
        // returns both.
        Assert.Same(conversionMonthStartsTheYear ? balanceSheet : detail, Assert.Single(container.Accounts));
        // Loading by id gives no accounts, even when given the balance sheet account's own id.
        Assert.Empty(service.GetContainerObjectById(balanceSheet.Id).Accounts);
    }

    [Fact]
    public void LinkedAccountsContainerWithoutItsSettingsIsRefusedInTheServicesName()
    {
        var service = TestCompanyFile.Open().Service<ILinkedAccountsContainerService>();
        var container = service.GetNewContainer();
        container.DefaultAccountSetting = null;

        // This refusal names the service rather than 'container', so AssertRefused cannot check
        // it.
        var error = Assert.Throws<ArgumentException>(() => service.ProcessContainer(container));

        // ArgumentException appends the parameter name to its message in the form shown, here
        // LinkedAccountsContainerService.
        Assert.Equal(("You must provide a list of DefaultAccountSettings to process (Parameter 'LinkedAccountsContainerService')", "LinkedAccountsContainerService"), (error.Message, error.ParamName));
    }

    [Fact]
    public void ToDoListRemovesTheContactAlertsOfTheLogsThatExist()
    {
        var file = TestCompanyFile.Open();
        var log = file.Stored<IContactLog>();
        log.NextContactDate = new DateTime(2025, 5, 1);
        var service = file.Service<IToDoListContainerService>();
        var container = service.GetNewContainer();
        container.ContainerType = ToDoContainerType.ContactAlert;
        // Id 99 sits beside the stored log's id; only the id that matches a stored log is expected
        // back in removed.
        container.ContactLogIdsToRemove = new[] { 99, log.Id };

        Assert.True(service.RemoveContactAlerts(container, out var removed, out _));

        Assert.Equal(new[] { log.Id }, removed);
        // Removing the alert clears the log's next contact date.
        Assert.Null(log.NextContactDate);
    }

    [Fact]
    public void ToDoListReportsOnlyTheSchedulesWhoseActionRecordedAnEvent()
    {
        var service = TestCompanyFile.Open().Service<IToDoListContainerService>();
        var container = service.GetNewContainer();
        container.ContainerType = ToDoContainerType.RecurringSales;
        // No schedules with ids 4 or 5 are stored by the test, and all three outputs are expected
        // empty.
        container.RecurringTransactionScheduleIds = new[] { 4, 5 };

        service.ProcessRecurringSales(container, out var scheduleIds, out var createdEvents, out var emailContents);

        Assert.Empty(scheduleIds);
        Assert.Empty(createdEvents);
        Assert.Empty(emailContents);
    }

    [Theory]
    [InlineData(CardType.Customer, true)]
    [InlineData(CardType.Supplier, true)]
    [InlineData(CardType.Employee, false)]
    [InlineData(CardType.Personal, false)]
    public void AgedTransactionsAreAnalysedForCustomersAndSuppliersOnly(CardType cardType, bool analysed)
    {
        var service = TestCompanyFile.Open().Service<IAgedTransactionsAnalysisContainerService>();

        // Card id 3, today's date and false are held fixed, so only the card type decides whether
        // AgedAnalysis is filled.
        var container = service.GetCardAgedTransactionsAnalysis(null, 3, cardType, DateTime.Today, false).ObjectContainer;

        Assert.Equal(analysed, container.AgedAnalysis != null);
    }

    [Fact]
    public void OnlinePaymentSettingsTheNewStackLeavesUnsetTakeTheirDefaults()
    {
        // The result is created with no settings filled.
        var result = GenericEntity.Create<IOnlinePaymentSettingsResult>();

        var container = new OnlinePaymentSettingsContainer(result);

        // Expected values for an empty result: not registered, OipBpayMerchantDefault false,
        // OipMerchantDefault true, and surcharging NotSet.
        Assert.Equal((OnlinePaymentsRegistrationStatus.NotRegistered, false, true, CustomerPaymentSurchargingRegistrationStatus.NotSet),
            (container.OnlinePaymentsRegistrationStatus, container.OipBpayMerchantDefault, container.OipMerchantDefault, container.OipSurchargeToggle));
    }

    [Fact]
    public void ProfitSplitContainerWithoutAProfitSplitIsNotHandedToTheNewStack()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IProfitSplitContainerService>();

        // Processing a bare new container reports success, while nothing is recorded for the new
        // stack.
        Assert.True(service.ProcessContainer(service.GetNewContainer(), out _));

        Assert.Empty(RunNewStack.CallsFor(file));
    }

    [Fact]
    public void CategoryContainerHandsANewCategoryToTheNewStackWhenItRuns()
    {
        var file = TestCompanyFile.Open(ProductCode.InfoHub, ComplianceRegion.Australia);
        ((ConfigurationSettings)file.Application.ConfigurationSettings).RunNewStack = true;
        var service = file.Service<ICategoryContainerService>();
        var container = service.GetNewContainer();
        container.Category = file.New<ICategory>();

        Assert.True(service.ProcessContainer(container, out _));

        Assert.Equal("InvokeCategoryProcess", Assert.Single(RunNewStack.CallsFor(file)).Key);
        // With the flag on, exactly one InvokeCategoryProcess call is recorded and no category is
        // stored in the file itself.
        Assert.Empty(file.Entities(typeof(ICategory)));
    }

    [Fact]
    public void ANewEmployeeCardIsPaidWholeIntoItsFirstOfThreeAllocations()
    {
        // CardFile sets the financial year start before the employee container is made.
        var container = CardFile().Service<ICardContainerService>().GetCompositeObjectNewContainerByType(null, CardType.Employee).ObjectContainer;

        var allocations = ((IEmployee)container.Card).PayAllocations;

        // The keys are sorted before comparing, so their order in the dictionary does not matter.
        Assert.Equal(new[] { 1, 2, 3 }, allocations.Keys.OrderBy(k => k));
        // The first allocation is of type Amount with 100 and the second holds 0; the third is
        // present but not checked.
        Assert.Equal((AllocationType.Amount, 100m), (allocations[1].AllocationType, allocations[1].AllocationAmount));
        Assert.Equal(0m, allocations[2].AllocationAmount);
    }

    [Theory]
    [InlineData(null, null, 10, 10)]
    [InlineData(4, null, 10, 10)]
    [InlineData(null, false, 0, 0)]
    public void AnEmployeesEntitlementBalanceIsCarriedFromTheEarliestYearIntoTheCurrentOne(int? earlierCarryOver, bool? carriesOver, int earlierYear, int currentYear)
    {
        var file = CardFile();
        // Payroll year 2026 is the current year; the expected accruals also cover 2025, the year
        // before.
        file.Service<IPayrollSettingsService>().GetPayrollSettings().CurrentYear = 2026;
        var service = file.Service<ICardContainerService>();
        var container = service.GetCompositeObjectNewContainerByType(null, CardType.Employee).ObjectContainer;
        // The entitlement has a balance adjustment of 10, and EndYearCarryOverEntitlement takes
        // carriesOver, which is null in two of the cases.
        var entitlement = file.Stored<IEntitlementsPayrollCategorySummary>();
        (entitlement.BalanceAdjustment, entitlement.EndYearCarryOverEntitlement) = (10m, carriesOver);
        container.CurrentPayrollYearEntitlementsWithAccrualsSummary = new[] { entitlement };
        // The middle case seeds a 2025 accrual of 4 for the entitlement to show what happens to an
        // earlier value.
        if (earlierCarryOver.HasValue)
        {
            container.EmployeePayrollDetails.EntitlementAccruals.Add(new EmployeePayrollDetailsEntitlementAccrual { EntitlementPayrollCategoryId = entitlement.Id, PayrollYear = 2025, CarryOver = earlierCarryOver.Value });
        }

        service.ProcessContainer(container, out int _);

        var accruals = container.EmployeePayrollDetails.EntitlementAccruals.Where(a => a.EntitlementPayrollCategoryId == entitlement.Id).ToDictionary(a => a.PayrollYear, a => a.CarryOver);
        // With no earlier accrual and carriesOver null, both 2025 and 2026 are expected at 10.
        // With an earlier 4, 2025 is still expected at 10, so the balance adjustment replaces the
        // seeded value. With carriesOver false the entitlement keeps no accruals at all.
        Assert.Equal(carriesOver == false ? new Dictionary<int, decimal>() : new Dictionary<int, decimal> { { 2025, earlierYear }, { 2026, currentYear } }, accruals);
        // Processing also sets the payroll details' employee id to the saved card's id.
        Assert.Equal(container.Card.Id, container.EmployeePayrollDetails.EmployeeId);
    }

    [Fact]
    public void AnEmployeesEntitlementAccrualsAreKeptWhenTheScreenSummarisesNoEntitlement()
    {
        var service = CardFile().Service<ICardContainerService>();
        var container = service.GetCompositeObjectNewContainerByType(null, CardType.Employee).ObjectContainer;
        // The entitlements summary is left as the new container has it, and the 2025 accrual of 4
        // for category 5 is expected to come through processing unchanged.
        container.EmployeePayrollDetails.EntitlementAccruals.Add(new EmployeePayrollDetailsEntitlementAccrual { EntitlementPayrollCategoryId = 5, PayrollYear = 2025, CarryOver = 4 });

        service.ProcessContainer(container, out int _);

        var accrual = Assert.Single(container.EmployeePayrollDetails.EntitlementAccruals);
        Assert.Equal((5, 2025, 4m), (accrual.EntitlementPayrollCategoryId, accrual.PayrollYear, accrual.CarryOver));
    }

    [Theory]
    [InlineData(CardType.Customer, new[] { SetType.CustomList, SetType.Account, SetType.TaxCode, SetType.PriceLevel })]
    [InlineData(CardType.Supplier, new[] { SetType.CustomList, SetType.Account, SetType.TaxCode })]
    [InlineData(CardType.Employee, new[] { SetType.CustomList, SetType.WagesPayrollCategory })]
    [InlineData(CardType.Personal, new[] { SetType.CustomList })]
    public void EachTypeOfCardOffersItsOwnLookups(CardType cardType, SetType[] lookups)
    {
        var composite = CardFile().Service<ICardContainerService>().GetCompositeObjectNewContainerByType(null, cardType);

        // Both sides are sorted, so only the set of keys matters. Every card type offers custom
        // lists; customers and suppliers add accounts and tax codes, customers also add price
        // levels, and employees add wages payroll categories.
        Assert.Equal(lookups.OrderBy(l => l), composite.LookupData.Keys.OrderBy(l => l));
    }

    [Fact]
    public void ReimbursedExpensesAreUnreimbursedAndAJobWithoutThemIsRefused()
    {
        var file = TestCompanyFile.Open();
        ListsSetupTests.Expense(file, typeof(IPurchaseEvent), 7, 8);
        var service = file.Service<IJobReimburseContainerService>();
        // Loads job 3 with card id 0.
        var container = service.GetCompositeObjectById(null, 3, 0).ObjectContainer;
        // With the container marked reimbursed, processing is expected to undo the reimbursement.
        container.IsReimbursed = true;

        service.ProcessContainer(container);
        container.JobsReimbursed = null;
        // With JobsReimbursed null the second process is refused under the container's own name,
        // not under 'container'.
        var error = Assert.Throws<ArgumentException>(() => service.ProcessContainer(container));

        // Single shows one reimbursement call in all, so the refused process added none; its key
        // and arguments read as UnReimburseExpenses with 7 and 8.
        var call = GenericService.CallsFor(file).Single(c => c.Key.Contains("ReimburseExpenses"));
        Assert.Equal(new object[] { "UnReimburseExpenses", 7, 8 }, call.Value.Prepend(call.Key));
        Assert.Equal(("You must provide a list of JobsReimbursed to process (Parameter 'JobReimburseContainer')", "JobReimburseContainer"), (error.Message, error.ParamName));
    }

    [Fact]
    public void OnlyTheOpeningBalancesOfJobsThatStillExistTakeTheirNewValue()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IJobBalancesContainerService>();
        var ofMissingJob = file.New<IJobBalance>();
        ofMissingJob.JobId = 99;
        var ofJob = file.New<IJobBalance>();
        ofJob.JobId = file.Stored<IJob>().Id;
        var container = service.GetNewContainer();
        // The updated-values dictionary is empty, so any balance looked up in it is missing.
        container.JobBalancesUpdatedList = new Dictionary<IJobBalance, decimal>();

        container.JobBalanceList.Add(ofMissingJob);
        // The balance for job 99 is expected to be passed over before any lookup, so processing
        // succeeds.
        Assert.True(service.ProcessContainer(container, out _));
        container.JobBalanceList.Add(ofJob);
        // Once a balance of a stored job is in the list, its missing entry in
        // JobBalancesUpdatedList makes processing throw KeyNotFoundException. The updated value is
        // therefore read by indexer for balances whose job exists.
        Assert.Throws<KeyNotFoundException>(() => service.ProcessContainer(container, out _));
        container.JobBalanceList = null;
        // A null balance list is refused with its own message.
        AssertRefused("You must provide an jobBalanceList to process", () => service.ProcessContainer(container));
    }

    private static CompanyFile CardFile()
    {
        var file = TestCompanyFile.Open();
        // Sets the financial year start from which the card containers' registers are dated.
        file.Service<IAccountingPropertiesService>().GetAccountingProperties().StartOfFinancialYear = new DateTime(2025, 7, 1);
        return file;
    }

    internal static void AssertRefused(string message, Action process)
    {
        var error = Assert.Throws<ArgumentException>(process);
        // ArgumentException given a parameter name appends " (Parameter 'name')" to its message,
        // so the expected text adds that suffix for 'container'.
        Assert.Equal((message + " (Parameter 'container')", "container"), (error.Message, error.ParamName));
    }
}
