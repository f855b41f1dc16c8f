using System;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.ApplicationServices.OnlinePayments;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums.OnlinePayments;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using Xunit;

namespace ApplicationServices.Tests;

/// <summary>The checks and branches of the accounts, items, inventory, tax code, list and setup containers.</summary>
public class ListsSetupRulesTests
{
    [Fact]
    public void ContainersWithoutTheirRecordsAreRefusedWithTheirOwnMessage()
    {
        var file = TestCompanyFile.Open();
        var infoHub = TestCompanyFile.Open(ProductCode.InfoHub, ComplianceRegion.Australia);
        var taxCode = file.Service<ITaxCodeContainerService>();
        var paymentMethod = file.Service<IPaymentMethodContainerService>();
        var count = file.Service<ICountInventoryContainerService>();
        var bas = file.Service<IBASInformationContainerService>();
        var combine = infoHub.Service<ICombinedCardsContainerService>();
        var jobBudgets = infoHub.Service<IBalancesJobContainerService>();
        var category = infoHub.Service<ICategoryContainerService>();
        var basOptions = bas.GetNewContainer();
        basOptions.Options = null;
        var cardPair = combine.GetNewContainer();
        cardPair.CardPair = null;

        AssertRefused("You must provide an taxCode to process", () => taxCode.ProcessContainer(taxCode.GetContainerObjectById(99)));
        AssertRefused("You must provide an paymentMethod to process", () => paymentMethod.ProcessContainer(paymentMethod.GetContainerObjectById(99)));
        AssertRefused("You must provide CountInventorySummary list to process", () => count.ProcessContainer(count.GetNewContainer()));
        AssertRefused("You must provide an BASLink Options to process", () => bas.ProcessContainer(basOptions));
        AssertRefused("You must provide an card pair to process", () => combine.ProcessContainer(cardPair));
        AssertRefused("You must provide Job budget list to process", () => jobBudgets.ProcessContainer(jobBudgets.GetNewContainer()));
        AssertRefused("You must provide an CategoryContainer to process", () => category.ProcessContainer(category.GetNewContainer()));
    }

    [Fact]
    public void LinkedAccountsContainerWithoutItsSettingsIsRefusedInTheServicesName()
    {
        var service = TestCompanyFile.Open().Service<ILinkedAccountsContainerService>();
        var container = service.GetNewContainer();
        container.DefaultAccountSetting = null;

        var error = Assert.Throws<ArgumentException>(() => service.ProcessContainer(container));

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
        container.ContactLogIdsToRemove = new[] { 99, log.Id };

        Assert.True(service.RemoveContactAlerts(container, out var removed, out _));

        Assert.Equal(new[] { log.Id }, removed);
        Assert.Null(log.NextContactDate);
    }

    [Fact]
    public void ToDoListReportsOnlyTheSchedulesWhoseActionRecordedAnEvent()
    {
        var service = TestCompanyFile.Open().Service<IToDoListContainerService>();
        var container = service.GetNewContainer();
        container.ContainerType = ToDoContainerType.RecurringSales;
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

        var container = service.GetCardAgedTransactionsAnalysis(null, 3, cardType, DateTime.Today, false).ObjectContainer;

        Assert.Equal(analysed, container.AgedAnalysis != null);
    }

    [Fact]
    public void OnlinePaymentSettingsTheNewStackLeavesUnsetTakeTheirDefaults()
    {
        var result = GenericEntity.Create<IOnlinePaymentSettingsResult>();

        var container = new OnlinePaymentSettingsContainer(result);

        Assert.Equal((OnlinePaymentsRegistrationStatus.NotRegistered, false, true, CustomerPaymentSurchargingRegistrationStatus.NotSet),
            (container.OnlinePaymentsRegistrationStatus, container.OipBpayMerchantDefault, container.OipMerchantDefault, container.OipSurchargeToggle));
    }

    [Fact]
    public void ProfitSplitContainerWithoutAProfitSplitIsNotHandedToTheNewStack()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IProfitSplitContainerService>();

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
        Assert.Empty(file.Entities(typeof(ICategory)));
    }

    internal static void AssertRefused(string message, Action process)
    {
        var error = Assert.Throws<ArgumentException>(process);
        Assert.Equal((message + " (Parameter 'container')", "container"), (error.Message, error.ParamName));
    }
}
