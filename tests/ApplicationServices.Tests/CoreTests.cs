/*
 * Tests the container, easy-add, preferences, validation and form-appendix services against a
 * fresh test company file that each test opens for itself. Each test gets a service from the file,
 * builds or edits a container or item, saves it through that service, then reads it back through
 * the same service or a related one to check what was stored. The create-copy theories share
 * NewCopy, which reflects over the copy service's base type to find its template and action
 * services. It then builds a container holding one new template, one action and one schedule.
 */
using System;
using System.Linq;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.ApplicationServices.FormAppendix;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.EasyAdd;
using VALNEVIK.Huxley.ApplicationServices.Payroll;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Services.API.Entities;
using Xunit;

namespace ApplicationServices.Tests;

public class CoreTests
{
    [Fact]
    public void ShippingMethodContainerSavesANameAndReadsItBackById()
    {
        var file = TestCompanyFile.Open();
        // The same service both saves the container and reloads it, so this test covers the
        // service's whole insert-and-fetch path.
        var service = file.Service<IShippingMethodContainerService>();

        var container = service.GetNewContainer();
        container.ShippingMethod.Description = "Courier";
        // ProcessContainer assigns the Id that the lookup below uses; reading
        // container.ShippingMethod.Id before this call would not find the stored record.
        service.ProcessContainer(container);

        var loaded = service.GetContainerObjectById(container.ShippingMethod.Id);
        Assert.Equal("Courier", loaded.ShippingMethod.Description);
        // IsNew being false on the loaded object shows that it came from storage and is not the
        // unsaved instance.
        Assert.False(loaded.ShippingMethod.IsNew);
    }

    [Fact]
    public void ReferralSourceContainerInsertsThenUpdatesTheSameRecord()
    {
        var service = TestCompanyFile.Open().Service<IReferralSourceContainerService>();
        var container = service.GetNewContainer();
        container.ReferralSource.Description = "Radio";
        service.ProcessContainer(container);
        // The Id is captured after the first save so the second save can be checked as an update
        // of this record and not as a second insert.
        var id = container.ReferralSource.Id;

        var edit = service.GetContainerObjectById(id);
        edit.ReferralSource.Description = "Podcast";
        // The boolean overload returns whether processing succeeded; the out parameter is
        // discarded here.
        Assert.True(service.ProcessContainer(edit, out _));

        // Comparing both values as one tuple checks that the Id did not change and that the stored
        // description now reads "Podcast".
        Assert.Equal((id, "Podcast"), (edit.ReferralSource.Id, service.GetContainerObjectById(id).ReferralSource.Description));
    }

    [Fact]
    public void CommentContainerTakesTheTitleFromTheDescription()
    {
        var service = TestCompanyFile.Open().Service<ICommentContainerService>();
        var container = service.GetNewContainer();
        container.Comment.Description = "Thank you";
        // Only Description is set before the save, so a Title on the reloaded comment must come
        // from the service.
        service.ProcessContainer(container);

        Assert.Equal("Thank you", service.GetContainerObjectById(container.Comment.Id).Comment.Title);
    }

    [Fact]
    public void CategoryListContainerListsTheStoredCategories()
    {
        var file = TestCompanyFile.Open();
        var north = file.Stored<ICategory>();
        (north.Identifier, north.Name) = ("N", "North");
        var south = file.Stored<ICategory>();
        (south.Identifier, south.Name) = ("S", "South");

        var container = file.Service<ICategoryListContainerService>().GetCompositeObject().ObjectContainer;

        // The expected array fixes the order as well as the contents, so the container must list
        // the categories in the order they were stored.
        Assert.Equal(new[] { (north.Id, "N", "North"), (south.Id, "S", "South") }, container.Categories.Select(c => (c.Id, c.Identifier, c.Name)));
    }

    [Fact]
    public void EasyAddCustomListValueAddsAValueTheListsContainerShows()
    {
        var file = TestCompanyFile.Open();
        var list = file.Stored<ICustomList>();
        var easyAdd = file.Service<IEasyAddCustomListValueService>();
        // GetNewItem takes the list's Id and the value text, and Insert returns the stored value
        // used in the assertions.
        var value = easyAdd.Insert(easyAdd.GetNewItem(list.Id, "Gold"));

        var container = file.Service<ICustomListsValueContainerService>().GetCompositeObject().ObjectContainer;

        Assert.Equal((list.Id, "Gold"), (value.CustomListId, value.Value));
        // The container shows the one custom list in the file and the one value added to it.
        Assert.Equal(new[] { list }, container.CustomList);
        Assert.Equal(new[] { value }, container.CustomListValue);
    }

    [Fact]
    public void CustomListFieldsAndNamesContainerLoadsAndSavesTheRecords()
    {
        var file = TestCompanyFile.Open();
        var field = file.Stored<ICustomField>();
        var service = file.Service<ICustomListFieldsAndNamesContainerService>();
        var container = service.GetCompositeObject().ObjectContainer;
        // The field stored directly in the file must show up when the container loads.
        Assert.Equal(new[] { field }, container.CustomFields);

        // The container's price levels are replaced by one unsaved price level, and
        // ProcessContainer is expected to insert it.
        container.PriceLevels = new[] { file.New<IPriceLevel>() };
        Assert.True(service.ProcessContainer(container, out _));

        // Single also checks that the save left exactly one price level in the container.
        Assert.False(container.PriceLevels.Single().IsNew);
        Assert.Equal(container.PriceLevels, service.GetCompositeObject().ObjectContainer.PriceLevels);
    }

    [Fact]
    public void IdentifierContainerOffersTheSystemTagsAndSavesThem()
    {
        // This file is opened with a specific product code and region in place of the defaults.
        var file = TestCompanyFile.Open(ProductCode.MobileRegister, ComplianceRegion.Global);
        var system = file.Stored<ITag>();
        system.IsSystem = true;
        // A second tag is stored without IsSystem; the assertion below expects the container to
        // leave it out.
        file.Stored<ITag>();
        var service = file.Service<IIdentifierContainerService>();

        var container = service.GetIdentifierContainerObject().ObjectContainer;
        // Only the tag marked IsSystem is offered in IdentifierList.
        Assert.Equal(new[] { system }, container.IdentifierList);

        var added = file.New<ITag>();
        container.IdentifierList.Add(added);
        service.ProcessContainer(container);
        // ProcessContainer must store a tag that was added to IdentifierList, which is checked by
        // its Id through the generic business object service.
        Assert.True(file.Service<IBusinessObjectService<ITag>>().ItemExists(added.Id));
    }

    [Fact]
    public void PreferencesContainerTurningOnMultiCurrencyInANewFileCreatesTheGainLossAccountAndTheCurrencyList()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IPreferencesContainerService>();
        var container = service.GetCompositeObject().ObjectContainer;

        // The preference is set through the service after the container was fetched, yet the next
        // line expects the container's CompanyPreferences to show it already.
        service.SetCompanyPreference("UseMultiCurrency", true);
        Assert.True(container.CompanyPreferences.UseMultiCurrency);
        service.ProcessContainer(container);

        // Saving with multi-currency turned on must create an exchange-rate variance default
        // account; its AccountId is read with .Value, so the link must not be null.
        var gainLoss = file.Service<IDefaultAccountSettingsService>().GetDefaultAccount(DefaultAccountSettingType.ExchangeRateVarianceAccountId);
        var account = file.Service<IAccountService>().GetItemById(gainLoss.AccountId.Value);
        Assert.Equal(("4-9999", "Currency Gain/Loss", AccountType.Income), (account.Identifier, account.AccountName, account.AccountType));
        // The currency list must then hold just one currency, with the code "AUD".
        Assert.Equal(new[] { "AUD" }, file.Service<ICurrencyService>().GetAllItems().Select(c => c.Code));
    }

    [Fact]
    public void SalePreferencesContainerWritesAndReadsTheSalePreferences()
    {
        var file = TestCompanyFile.Open(ProductCode.Sage50UK, ComplianceRegion.Sage50UK);
        var service = file.Service<ISalePreferencesContainerService>();

        var container = service.GetSalePreferences();
        container.LinkQuoteToInvoice = true;
        container.CreditLimitWarningPassword = "limit";
        // SetSalePreferences writes the container's values into the company preferences that are
        // read back below.
        service.SetSalePreferences(container);

        var stored = (ISAPICompanyPreferences)file.Service<ICompanyPreferencesService>().GetPreferences();
        // Only the fields set on the container change: LinkQuoteToInvoice becomes true and
        // AutoLogForSales stays false.
        Assert.True(stored.LinkQuoteToInvoice && !stored.AutoLogForSales);
        Assert.Equal("limit", stored.CreditLimitWarningPassword);
        Assert.True(service.GetSalePreferences().LinkQuoteToInvoice);
        Assert.Equal("limit", service.GetSalePreferences().CreditLimitWarningPassword);
    }

    [Fact]
    public void ViewModeContainerKeepsOneViewModePropertyForTheUser()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IViewModeContainerService>();
        var container = service.GetNewContainer();

        // The first call stores the view mode property, and the second call, after the mode
        // changes, must update that same property, so only one user property remains.
        service.SetCurrentUserViewMode(container);
        container.ViewMode = (ViewModeEnum)7;
        service.SetCurrentUserViewMode(container);

        // Assert.Single fails if the two calls left two IUserProperty records; the record is cast
        // to the int variant to read its Value.
        var stored = (IUserPropertyInt)Assert.Single(file.Entities(typeof(IUserProperty)));
        // The property is keyed by the name "ViewMode" and the current user's Id, and it holds the
        // enum's int value.
        Assert.Equal(("ViewMode", file.CurrentUser.Id, (int?)7), (stored.Name, stored.UserId, stored.Value));
        Assert.Equal("User", service.GetCurrentUserViewMode());
    }

    [Fact]
    public void ValidationServiceHandsTheEntityToTheNewStack()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IValidationService>();
        var comment = file.New<IComment>();

        // The service passes validation of a new comment on to another validator, and the test
        // expects all three calls to return empty results.
        Assert.Empty(service.Validate(comment, "Title"));
        Assert.Empty(service.ValidateAggregate(comment, null));
        Assert.Empty(service.GetValidationRules(typeof(IComment)));
    }

    [Fact]
    public void FormAppendixDataIsIneligibleForASaleNotPaidOnline()
    {
        var file = TestCompanyFile.Open(ProductCode.Premier, ComplianceRegion.Australia);
        // The file is marked as online before the sale is stored, so the online case is the one
        // being tested.
        file.IsOnlineFile = true;
        var sale = file.New<ISaleEvent>();
        sale.UID = Guid.NewGuid();
        // An OnlinePaymentMethod of 0 is what this test uses for a sale not paid online.
        sale.OnlinePaymentMethod = 0;
        file.Stored(sale);

        // The appendix data is built from the sale's Id, a form name and the sale's UID, which was
        // assigned before the sale was stored.
        var data = file.Service<IFormAppendixDataService>().CreateAppendixData(sale.Id, "Invoice", sale.UID.Value);

        Assert.False(data.IsEligible);
    }

    [Fact]
    public void EasyAddAccountInsertsAnAccountOfTheNumbersTypeWithTheDefaultTaxCode()
    {
        var file = TestCompanyFile.Open();
        // The one stored tax code is the one that the new account is expected to take as its
        // default.
        var taxCode = file.Stored<ITaxCode>();

        // The account is inserted from just a number and a name; the type, visibility and tax code
        // are filled in by the service.
        var account = file.Service<IEasyAddAccountService>().InsertNewAccount("2-1100", "Loans");

        var loaded = file.Service<IAccountService>().GetItemById(account.Id);
        // The test expects the leading "2" of the number to give SubAccountType.OtherLiability,
        // the account to be visible, and the tax code to be the stored one.
        Assert.Equal((SubAccountType.OtherLiability, "2-1100", "Loans", true, (int?)taxCode.Id),
            (loaded.SubType, loaded.Identifier, loaded.AccountName, loaded.IsVisible, loaded.TaxCodeId));
    }

    [Fact]
    public void EasyAddedIncomeAccountIsOfTheIncomeTypeOnTheProfitAndLossList()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IEasyAddAccountService>();
        // An asset account is added first so the profit and loss list has an account to leave out.
        service.InsertNewAccount("1-1190", "Cash on Hand");

        var fees = service.InsertNewAccount("4-3100", "Training Fees");

        Assert.Equal(AccountType.Income, file.Service<IAccountService>().GetItemById(fees.Id).AccountType);
        // The container covers month 7 of one year through month 6 of the next, and only the
        // income account is expected on it.
        var profitAndLoss = file.Service<IAccountBudgetContainerService>().GetProfitAndLossContainer(null, 2025, 7, 2026, 6).ObjectContainer;
        Assert.Equal(new[] { fees.Id }, profitAndLoss.Accounts.Select(a => a.Id));
    }

    [Fact]
    public void EasyAddCardMakesCustomersAndSuppliersWithTheCompanyDefaults()
    {
        var file = TestCompanyFile.Open();
        var preferences = (IIntCompanyPreferences)file.Service<ICompanyPreferencesService>().GetPreferences();
        preferences.DefaultCreditLimitCustomer = 500m;
        preferences.DefaultCreditLimitSupplier = 250m;
        ((IIntCompanySettings)file.Service<ICompanySettingsService>().GetSettings()).DefaultCustomerAccountRecordId = 9;
        var service = file.Service<IEasyAddCardService>();

        // With the second argument false, the name is taken as a company name and Name stays
        // empty.
        var customer = service.GetNewCustomer("Acme Pty Ltd", false);
        // Only the customer is inserted; the supplier is built but never stored.
        service.Insert(customer);
        var supplier = service.GetNewSupplier("Jo Smith", true);

        Assert.Equal(("Acme Pty Ltd", "", 500m, 9), (customer.CompanyName, customer.Name, customer.SellingDetails.CreditLimit.Value, customer.SellingDetails.IncomeAccountId));
        // With true, the name becomes the supplier's personal Name and IsIndividual is set, and
        // its credit limit comes from the supplier default.
        Assert.Equal(("Jo Smith", true, 250m), (supplier.Name, supplier.IsIndividual, supplier.BuyingDetails.CreditLimit.Value));
        Assert.True(file.Service<ICardService>().ItemExists(customer.Id));
    }

    [Fact]
    public void EasyAddCategoryAddsACategory()
    {
        var file = TestCompanyFile.Open();
        var easyAdd = file.Service<IEasyAddCategoryService>();
        var category = easyAdd.Insert(easyAdd.GetNewItem("RET", "Retail"));

        var loaded = file.Service<ICategoryService>().GetItemById(category.Id);
        Assert.Equal(("RET", "Retail"), (loaded.Identifier, loaded.Name));
    }

    [Fact]
    public void EasyAddCommentCutsTheTitleToTheFirst255Characters()
    {
        var file = TestCompanyFile.Open();
        var easyAdd = file.Service<IEasyAddCommentService>();
        // The description is 257 characters: 255 "x" followed by "yz".
        var comment = easyAdd.Insert(easyAdd.GetNewItem(new string('x', 255) + "yz"));

        var loaded = file.Service<ICommentContainerService>().GetContainerObjectById(comment.Id).Comment;
        // The Title keeps only the first 255 characters, while the Description keeps all 257.
        Assert.Equal((new string('x', 255), 257), (loaded.Title, loaded.Description.Length));
    }

    [Fact]
    public void EasyAddEmploymentClassificationAddsAClassification()
    {
        var file = TestCompanyFile.Open();
        var easyAdd = file.Service<IEasyAddEmploymentClassificationService>();
        var classification = easyAdd.Insert(easyAdd.GetNewItem("Casual"));

        Assert.Equal("Casual", file.Service<IBusinessObjectService<IEmploymentClassification>>().GetItemById(classification.Id).Description);
    }

    [Fact]
    public void EasyAddJobAddsAJob()
    {
        var file = TestCompanyFile.Open();
        var easyAdd = file.Service<IEasyAddJobService>();
        var job = easyAdd.Insert(easyAdd.GetNewItem("J100", "Fit-out"));

        var loaded = file.Service<IJobService>().GetItemById(job.Id);
        Assert.Equal(("J100", "Fit-out"), (loaded.Identifier, loaded.Name));
    }

    [Fact]
    public void EasyAddLocationAddsAVisibleLocationThatCanSell()
    {
        var file = TestCompanyFile.Open();
        var easyAdd = file.Service<IEasyAddLocationService>();
        var location = easyAdd.Insert(easyAdd.GetNewItem("WH1", "Warehouse"));

        var loaded = file.Service<ILocationService>().GetItemById(location.Id);
        // Besides the identifier and name, the easy-add location must be visible and able to sell.
        Assert.Equal(("WH1", "Warehouse", true, true), (loaded.Identifier, loaded.Name, loaded.IsVisible, loaded.CanSell));
    }

    [Fact]
    public void EasyAddReferralSourceAddsOneTheContainerLoads()
    {
        var file = TestCompanyFile.Open();
        var easyAdd = file.Service<IEasyAddReferralSourceService>();
        var source = easyAdd.Insert(easyAdd.GetNewItem("Trade show"));

        // Loading through the container service checks that easy-add and the container read the
        // same stored record.
        var loaded = file.Service<IReferralSourceContainerService>().GetContainerObjectById(source.Id);
        Assert.Equal("Trade show", loaded.ReferralSource.Description);
    }

    [Fact]
    public void EasyAddShippingMethodAddsOneTheContainerLoads()
    {
        var file = TestCompanyFile.Open();
        var easyAdd = file.Service<IEasyAddShippingMethodService>();
        var method = easyAdd.Insert(easyAdd.GetNewItem("Air freight"));

        var loaded = file.Service<IShippingMethodContainerService>().GetContainerObjectById(method.Id);
        Assert.Equal("Air freight", loaded.ShippingMethod.Description);
    }

    /// <summary>
    /// Nine copy-service contracts, each run through both create-copy theories below.
    /// </summary>
    public static readonly TheoryData<Type> CopyServices = new()
    {
        typeof(ICreateCopyCashReceiptContainerService), typeof(ICreateCopyGeneralAccountingEventContainerService),
        typeof(ICreateCopyPurchaseBillContainerService), typeof(ICreateCopyPurchaseOrderContainerService),
        typeof(ICreateCopyPurchaseQuoteContainerService), typeof(ICreateCopySaleEventContainerService),
        typeof(ICreateCopySaleOrderContainerService), typeof(ICreateCopySaleQuoteContainerService),
        typeof(ICreateCopyTransferMoneyContainerService)
    };

    [Theory]
    [MemberData(nameof(CopyServices))]
    public void CreateCopyServiceSavesTheTemplateItsActionAndTheSchedule(Type contract)
    {
        var file = TestCompanyFile.Open();
        // The contract is created by Type and cast to the container service shape that every
        // listed copy service is expected to implement; the cast throws if one does not.
        var service = (IObjectContainerBusinessService<ICreateCopyContainer>)file.Application.CreateService(contract);
        var container = NewCopy(file, contract, out var template, out var action, out var schedule);

        service.ProcessContainer(container);

        // After processing, neither the template nor the action may still be new, and the action
        // must point to the template's stored Id.
        Assert.False(template.IsNew || action.IsNew);
        Assert.Equal(template.Id, action.TemplateId);
        Assert.Equal(new[] { action.Id }, schedule.Actions);
        // Assert.Same expects the schedule service to return the very schedule instance that was
        // added to the container, not a copy of it.
        Assert.Same(schedule, file.Service<IPeriodicScheduleService>().GetItemById(schedule.Id));
        var item = container.CreateCopyItems.Single();
        Assert.Equal((template, action, schedule), (item.Template, item.CreateFromTemplateAction, item.PeriodicSchedule));
    }

    [Theory]
    [MemberData(nameof(CopyServices))]
    [InlineData(typeof(ICreateCopyCashPaymentContainerService))]
    public void CreateCopyContainerHandsEachTemplateKindToItsServiceAndReturnsTheScheduleId(Type copyService)
    {
        var file = TestCompanyFile.Open();
        var container = NewCopy(file, copyService, out var template, out var action, out var schedule);

        // The general container service passes each template to its own service and reports the Id
        // of the last schedule it saved.
        file.Service<ICreateCopyContainerService>().ProcessContainer(container, out int lastSavedScheduleId);

        Assert.Equal((schedule.Id, false, template.Id), (lastSavedScheduleId, schedule.IsNew, action.TemplateId));
    }

    /// <summary>A copy of a new template, made through the template and action services the copy service is declared with.</summary>
    internal static ICreateCopyContainer NewCopy(CompanyFile file, Type copyService,
        out IAggregateRoot template, out ICreateFromTemplateAction action, out IPeriodicSchedule schedule)
    {
        // The concrete service's base type is generic; this code reads its second type argument as
        // the template's service contract and its fourth as the action's, so that argument order
        // must hold.
        var services = file.Application.CreateService(copyService).GetType().BaseType.GetGenericArguments();
        template = (IAggregateRoot)NewItem(file, services[1]);
        action = (ICreateFromTemplateAction)NewItem(file, services[3]);
        // The schedule is always made as a plain IPeriodicSchedule, whatever the copy service is.
        schedule = file.New<IPeriodicSchedule>();
        var container = file.Service<ICreateCopyContainerService>().GetNewContainer();
        container.Add(template, action, schedule);
        return container;
    }

    private static object NewItem(CompanyFile file, Type serviceContract)
    {
        // Single requires the contract to implement exactly one closed IBusinessObjectService<T>,
        // and throws if there is none or more than one.
        var itemService = serviceContract.GetInterfaces().Single(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IBusinessObjectService<>));
        // GetNewItem is called without arguments on a new instance of the contract's service, so
        // the item's type comes from that service's T.
        return itemService.GetMethod("GetNewItem").Invoke(file.Application.CreateService(serviceContract), null);
    }
}
