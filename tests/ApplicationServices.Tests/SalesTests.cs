using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.SendEmail;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using Xunit;

namespace ApplicationServices.Tests;

public class SalesTests
{
    [Fact]
    public void EmailContainerHandsACopyOfTheMessageToTheEmailService()
    {
        var file = TestCompanyFile.Open();
        var container = new EmailContainer { EmailMessage = GenericEntity.Create<IEmailMessage>(), ContentDelivery = (ContentDelivery)1 };

        var result = file.Service<IEmailContainerService>().SendEmail(container);

        var call = Assert.Single(RunNewStack.CallsFor(file));
        var handed = Assert.IsType<EmailContainer>(call.Value[1]);
        Assert.Equal("InvokeSendEmail", call.Key);
        Assert.NotSame(container, handed);
        Assert.NotSame(container.EmailMessage, handed.EmailMessage);
        Assert.Equal((ContentDelivery)1, handed.ContentDelivery);
        Assert.False(result.IsAccepted);
    }

    [Fact]
    public void EmailInvoiceContainerHandsACopyOfTheInvoicesToTheEmailService()
    {
        var file = TestCompanyFile.Open();
        var container = new EmailInvoiceContainer { CompanyName = "Clearwater", EmailInvoiceDetails = new List<IEmailDetails> { GenericEntity.Create<IEmailDetails>() } };

        var result = file.Service<IEmailInvoiceContainerService>().EmailInvoice(container);

        var call = Assert.Single(RunNewStack.CallsFor(file));
        var handed = Assert.IsType<EmailInvoiceContainer>(call.Value[1]);
        Assert.Equal(("InvokeEmailInvoice", "Clearwater", 1), (call.Key, handed.CompanyName, handed.EmailInvoiceDetails.Count));
        Assert.NotSame(container.EmailInvoiceDetails, handed.EmailInvoiceDetails);
        Assert.False(result.WasSent);
    }

    [Fact]
    public void InvoiceControlsContainerAllowsEverythingWhenTheMerchantHasNoControls()
    {
        var file = TestCompanyFile.Open(ProductCode.Sage50UK, ComplianceRegion.Sage50UK);

        var container = file.Service<IInvoiceControlsContainerService>().GetInvoiceControlsContainer();

        Assert.Equal("InvokeGetInvoiceControls", Assert.Single(RunNewStack.CallsFor(file)).Key);
        Assert.False(container.IsSuccess);
        Assert.Null(container.Status);
        Assert.True(container.Controls.ShareLink && container.Controls.ShareEmail && container.Controls.ExportPdf && container.Controls.ExportDownload);
        Assert.True(container.Controls.OfflinePayments && container.Controls.AllowUnverifiedBankAccount);
    }

    [Fact]
    public void CompanyDefaultFormContainerHandsTheFormToTheNewStack()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<ICompanyDefaultFormContainerService>();
        var container = service.GetNewContainer();
        container.CompanyDefaultForm = file.New<ICompanyDefaultForm>();

        Assert.True(service.ProcessContainer(container, out var results));
        service.SetStoredLastUsedFormsValue(CompanyDefaultFormType.InvoiceItem, "Plain Paper Invoice");

        Assert.Empty(results);
        var calls = RunNewStack.CallsFor(file);
        Assert.Equal(new[] { "InvokeCompanyDefaultFormProcess", "InvokeSetCompanyDefaultFormByFormType" }, calls.Select(c => c.Key));
        Assert.Same(container, calls[0].Value[1]);
        Assert.Equal(new object[] { file, CompanyDefaultFormType.InvoiceItem, "Plain Paper Invoice" }, calls[1].Value);
    }

    [Fact]
    public void CompanySendEmailProfileContainerSavesTheDefaultInvoiceFormsAsUserProperties()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<ICompanySendEmailProfileContainerService>();
        var container = service.GetCompositeObject().ObjectContainer;
        Assert.True(container.CompanyPreferences.DefaultSendEmailProfile.IsNew);

        container.DefaultInvoiceFormValues = new Dictionary<string, string> { { "INV_Item", "Item Invoice" }, { "INV_Service", "Service Invoice" } };
        Assert.True(service.ProcessContainer(container, out _));
        container.DefaultInvoiceFormValues = new Dictionary<string, string> { { "INV_Item", "Packing Slip" } };
        Assert.True(service.ProcessContainer(container, out _));

        var properties = file.Entities(typeof(IUserPropertyString)).Cast<IUserPropertyString>().ToDictionary(p => p.Name, p => p.Value);
        Assert.Equal(new Dictionary<string, string> { { "INV_Item", "Packing Slip" }, { "INV_Service", "Service Invoice" } }, properties);
        var formsSet = RunNewStack.CallsFor(file).Where(c => c.Key == "InvokeSetCompanyDefaultFormByFormType").Select(c => ((CompanyDefaultFormType)c.Value[1], (string)c.Value[2]));
        Assert.Equal(new[] { (CompanyDefaultFormType.InvoiceItem, "Item Invoice"), (CompanyDefaultFormType.InvoiceService, "Service Invoice"), (CompanyDefaultFormType.InvoiceItem, "Packing Slip") }, formsSet);
        var preferences = (IPreferencesContainer)RunNewStack.CallsFor(file).Last(c => c.Key == "InvokeProcessPreferences").Value[1];
        Assert.Same(container.CompanyPreferences, preferences.CompanyPreferences);
    }

    [Fact]
    public void SalesNumberingContainerSavesTheSeparateNumberingPreference()
    {
        var file = TestCompanyFile.Open(ProductCode.Sage50UK, ComplianceRegion.Sage50UK);
        var service = file.Service<ISalesNumberingContainerService>();
        var container = service.GetCompositeObject().ObjectContainer;
        Assert.False(container.UseSeparateNumbering);

        container.UseSeparateNumbering = true;
        container.Sequences = new[] { new SalesSequence { DisplayID = "INV00012" } };
        Assert.True(service.ProcessContainer(container, out var results));

        Assert.Empty(results);
        Assert.True(file.Service<ICompanyPreferencesService>().GetPreferences().SeparateSalesIdentifiers);
        Assert.True(service.GetCompositeObject().ObjectContainer.UseSeparateNumbering);
    }
}
