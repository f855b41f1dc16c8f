/*
 * Tests that core container services refuse a container without its record by throwing an
 * ArgumentException on the container parameter. They also check that a stored template is not
 * copied again and that the quick account insert refuses a bad number without saving. Smaller
 * branches of the preferences, form appendix and validation services are covered as well. Each
 * test opens its own test company file.
 */
using System;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.ApplicationServices.FormAppendix;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.EasyAdd;
using VALNEVIK.Huxley.ApplicationServices.Payroll;
using Xunit;

namespace ApplicationServices.Tests;

/// <summary>The checks and branches of the core services: refused containers, number formats, records left alone.</summary>
public class CoreRulesTests
{
    [Fact]
    public void ContainersWithoutTheirRecordAreRefusedWithTheirOwnMessage()
    {
        var file = TestCompanyFile.Open();
        var shipping = file.Service<IShippingMethodContainerService>();
        var referral = file.Service<IReferralSourceContainerService>();
        var comment = file.Service<ICommentContainerService>();
        var preferences = file.Service<IPreferencesContainerService>();
        var lists = file.Service<ICustomListFieldsAndNamesContainerService>();
        var copy = file.Service<ICreateCopySaleEventContainerService>();

        // No record 99 exists, and each service refuses the container it returns with its own
        // wording.
        AssertRefused("You must provide an Shipping Method to process", () => shipping.ProcessContainer(shipping.GetContainerObjectById(99)));
        AssertRefused("You must provide an ReferralSource to process", () => referral.ProcessContainer(referral.GetContainerObjectById(99)));
        AssertRefused("You must provide an Comment to process", () => comment.ProcessContainer(comment.GetContainerObjectById(99)));
        // A new, unfilled container is refused in the same way.
        AssertRefused("You must provide a company preferences to process", () => preferences.ProcessContainer(preferences.GetNewContainer()));
        AssertRefused("You must provide at least 1 item to process.", () => lists.ProcessContainer(lists.GetCompositeObject().ObjectContainer));
        AssertRefused("You must provide an Template to process", () => copy.ProcessContainer(copy.GetNewContainer()));
    }

    [Fact]
    public void CreateCopyLeavesATemplateThatIsAlreadyStoredAlone()
    {
        var file = TestCompanyFile.Open();
        // NewCopy returns the copy container with its template, action and schedule, and the
        // template is then stored before processing.
        var container = CoreTests.NewCopy(file, typeof(ICreateCopySaleEventContainerService), out var template, out var action, out var schedule);
        file.Stored((ISaleEventTemplate)template);

        // Because the template is already stored, no schedule id comes back and the action and
        // schedule stay new.
        file.Service<ICreateCopyContainerService>().ProcessContainer(container, out int lastSavedScheduleId);

        Assert.Equal((0, true, true), (lastSavedScheduleId, action.IsNew, schedule.IsNew));
    }

    [Theory]
    [InlineData("", ValidationCodes.AccountMissing)]
    [InlineData("7-1000", ValidationCodes.AccountInvalidFormat)]
    public void EasyAddAccountRefusesAMissingOrMalformedNumber(string number, ValidationCodes code)
    {
        var file = TestCompanyFile.Open();

        // The insert is refused before saving, so the result is fatal, points at Identifier,
        // carries the unsaved account, and leaves no account stored.
        var error = Assert.Throws<HuxleyValidationException>(() => file.Service<IEasyAddAccountService>().InsertNewAccount(number, "Sundry"));

        var result = Assert.Single(error.ValidationResults);
        Assert.Equal((code, Severity.Fatal, "Identifier"), (result.Code, result.Severity, result.PropertyName));
        Assert.IsAssignableFrom<IAccount>(result.BusinessObject);
        Assert.Empty(file.Service<IAccountService>().GetAllItems());
    }

    [Fact]
    public void PreferencesContainerRefusesAnUnknownPreferenceName()
    {
        var service = TestCompanyFile.Open().Service<IPreferencesContainerService>();

        // An unknown preference name has no feature service, and the name appears quoted in the
        // message.
        var error = Assert.Throws<HuxleyApplicationException>(() => service.SetCompanyPreference("NoSuchPreference", true));

        Assert.Equal(ExceptionCodes.Validation_NoFeatureService, error.Code);
        Assert.Contains("'NoSuchPreference'", error.Message);
    }

    [Fact]
    public void MultiCurrencyCanBeTurnedOffWhenNothingUsesAForeignCurrency()
    {
        var file = TestCompanyFile.Open();
        file.Stored<ICard>();
        file.Stored<IAccount>();
        var service = file.Service<IPreferencesContainerService>();
        var container = service.GetCompositeObject().ObjectContainer;

        // With a card and an account stored and no foreign currency in use, nothing blocks turning
        // multi-currency off, so no reasons come back.
        Assert.Empty(service.CanMulticurrencyBeTurnedOff(container, null));
    }

    [Theory]
    [InlineData(false, true, true)]
    [InlineData(true, false, true)]
    [InlineData(true, true, false)]
    public void FormAppendixDataIsIneligibleWithoutASaleOfTheOnlineFile(bool saleId, bool onlineFile, bool saleUid)
    {
        var file = TestCompanyFile.Open(ProductCode.Premier, ComplianceRegion.Australia);
        file.IsOnlineFile = onlineFile;
        var sale = file.New<ISaleEvent>();
        sale.UID = Guid.NewGuid();
        file.Stored(sale);

        // Each row breaks one condition (no sale id, not an online file, or a UID other than the
        // sale's), and any one of them makes the data ineligible.
        var data = file.Service<IFormAppendixDataService>().CreateAppendixData(saleId ? sale.Id : 0, "Invoice", saleUid ? sale.UID.Value : Guid.NewGuid());

        Assert.False(data.IsEligible);
    }

    [Fact]
    public void ValidationServiceRefusesSomethingThatIsNotADomainObject()
    {
        var service = TestCompanyFile.Open().Service<IValidationService>();

        // A plain string is not a domain object, and the service throws NullReferenceException
        // with the parameter name as its message.
        Assert.Equal("entity", Assert.Throws<NullReferenceException>(() => service.Validate("text")).Message);
    }

    private static void AssertRefused(string message, Action process)
    {
        var error = Assert.Throws<ArgumentException>(process);
        // ArgumentException appends the parameter name to its message, so the expected text ends
        // with " (Parameter 'container')".
        Assert.Equal((message + " (Parameter 'container')", "container"), (error.Message, error.ParamName));
    }
}
