/*
 * Tests the refusal and failure paths of the Popeye invoice-link service, the form appendix built
 * on it, and the receive payment, job detail and print container services. Each test opens its own
 * company file. The Popeye tests start a local PopeyeServer, and BrivodexTests.PopeyeFile points
 * that file's Popeye API URL at it. The print tests read the calls returned by
 * GenericService.CallsFor to see which document actions were sent. AssertRefused pins both the
 * message and the parameter name of each refused container.
 */
using System;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.ApplicationServices.FormAppendix;
using VALNEVIK.Huxley.API.ApplicationServices.Popeye;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.ApplicationServices.Banking.Helpers;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.PresentationDomain.PresentationEntities;
using VALNEVIK.Huxley.ReplacementServers;
using Xunit;

namespace ApplicationServices.Tests;

/// <summary>The checks and error paths of Popeye, the form appendix it serves, the job detail, print and receive payment helper services.</summary>
public class BrivodexRulesTests
{
    /// <summary>
    /// The link request has an empty form name and the BPay request a zero amount, and both Popeye
    /// calls return null rather than throwing, so callers have to handle a missing answer.
    /// </summary>
    [Fact]
    public void PopeyeAnswersNothingWhenTheServerRefusesTheRequest()
    {
        using var popeye = new PopeyeServer("75556");
        var service = BrivodexTests.PopeyeFile(popeye).Service<IPopeyeService>();

        var url = service.GetOnlineInvoiceURL(new PopeyeAPIInvoiceUrlInfo { InvoiceId = "42", CompanyId = "cf-1", FormName = "", Source = "arl-pdf" });
        var bpay = service.GetBPayDetails(new PopeyeAPIBPayInfo { InvoiceId = "42", CompanyId = "cf-1", Amount = "0", DueDate = "2026-12-31", InvoiceNumber = "00000042" });

        Assert.Null(url);
        Assert.Null(bpay);
    }

    [Fact]
    public void FormAppendixOfAnInvoiceWithoutABPayReferenceStillCarriesItsLink()
    {
        using var popeye = new PopeyeServer("75556");
        var file = BrivodexTests.PopeyeFile(popeye);
        var sale = BrivodexTests.InvoicePaidOnline(file);
        // With no event id, the appendix shows no BPay details and leaves the biller code and CRN
        // null, yet the online link it still carries opens on the server.
        sale.EventId = null;

        var data = file.Service<IFormAppendixDataService>().CreateAppendixData(sale.Id, "Tax Invoice", sale.UID.Value);

        Assert.True(data.IsEligible);
        Assert.NotNull(popeye.Open(data.OnlineInvoiceUrl));
        Assert.Equal((false, null, null), (data.ShowBPayDetails, data.BillerCode, data.CRN));
    }

    [Fact]
    public void FormAppendixStaysEligibleWithoutALinkWhenPopeyeCannotBeReached()
    {
        // There is no using here because the server is disposed as soon as the file points at it,
        // so the Popeye calls the appendix service makes later cannot reach it.
        var popeye = new PopeyeServer("75556");
        var file = BrivodexTests.PopeyeFile(popeye);
        popeye.Dispose();
        var sale = BrivodexTests.InvoicePaidOnline(file);

        var data = file.Service<IFormAppendixDataService>().CreateAppendixData(sale.Id, "Tax Invoice", sale.UID.Value);

        // The appendix stays eligible and still reports the 89.50 balance, which matches the
        // sale's 100 plus 10 tax less 20.50 paid; only the link, the QR code and the BPay section
        // are lost.
        Assert.Equal((true, 89.5m), (data.IsEligible, data.BalanceDue));
        Assert.Equal((null, null, false), (data.OnlineInvoiceUrl, data.OnlineInvoiceQRCode, data.ShowBPayDetails));
    }

    [Fact]
    public void ReceivePaymentHelperRefusesAMissingHelper()
    {
        var file = TestCompanyFile.Open();

        // A null helper raises HuxleyApplicationException instead of returning false, and no cash
        // receipt is stored.
        Assert.Throws<HuxleyApplicationException>(() => file.Service<IReceivePaymentHelperService>().Process(null, out _));

        Assert.Empty(file.Entities(typeof(ICashReceiptEvent)));
    }

    [Fact]
    public void JobDetailOfAMissingJobHasNothingToSave()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IJobDetailContainerService>();

        // For an id with no stored job, the container comes back with job, customer card and
        // parent all null instead of throwing; processing it still succeeds, gives no results and
        // stores no job.
        var container = service.GetContainerObjectById(404);

        Assert.Equal((null, null, null), (container.Job, container.CustomerCard, container.ParentJob));
        Assert.True(service.ProcessContainer(container, out var results));
        Assert.Empty(results);
        Assert.Empty(file.Entities(typeof(IJob)));
    }

    [Fact]
    public void PrintContainersRefuseAnActionWithoutItsList()
    {
        var file = TestCompanyFile.Open();
        var receipts = file.Service<IPrintReceiptContainerService>();
        var invoices = file.Service<IPrintInvoicesContainerService>();
        var receipt = receipts.GetNewContainer();
        var invoice = invoices.GetNewContainer();

        // Each action needs its own list: email and print on receipts, email and print on
        // invoices. The fresh containers carry none of these lists, so each ProcessContainer call
        // throws with the message for the action that is set.
        receipt.CurrentDocumentAction = DocumentAction.EmailDocument;
        AssertRefused("You must provide an email receipt list to process", () => receipts.ProcessContainer(receipt));
        receipt.CurrentDocumentAction = DocumentAction.PrintDocument;
        AssertRefused("You must provide an print receipt list to process", () => receipts.ProcessContainer(receipt));
        invoice.PrintingDocumentAction = DocumentAction.Email;
        AssertRefused("You must provide an EmailSummaryForInvoicesList to process", () => invoices.ProcessContainer(invoice));
        invoice.PrintingDocumentAction = DocumentAction.Print;
        AssertRefused("You must provide an PrintInvoicesSummaryList to process", () => invoices.ProcessContainer(invoice));
    }

    [Fact]
    public void PrintInvoicesEmailsEachKindOfSaleThroughItsOwnService()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IPrintInvoicesContainerService>();
        var container = service.GetNewContainer();
        container.PrintingDocumentAction = DocumentAction.Email;
        // The ids follow the list positions: quote 1, invoice 2, order 3, invoice 4.
        container.EmailSummaryForInvoicesList = new[] { PrintSource.SaleQuote, PrintSource.SaleInvoice, PrintSource.SaleOrder, PrintSource.SaleInvoice }
            .Select((type, i) => (IPrintInvoicesEmailSummary)new PrintInvoicesEmailSummary { Type = type, Id = i + 1 }).ToList();

        Assert.True(service.ProcessContainer(container, out _));

        // Each UpdateDocumentAction call carries the ids at argument 1 and the action at argument
        // 2. The expected "2,4", "3", "1" means one call per sale type, each with all the ids of
        // that type: invoices first, then orders, then quotes.
        var calls = GenericService.CallsFor(file).Where(c => c.Key == "UpdateDocumentAction").ToList();
        Assert.Equal(new[] { "2,4", "3", "1" }, calls.Select(c => string.Join(",", (System.Collections.Generic.IEnumerable<int>)c.Value[1])));
        Assert.All(calls, c => Assert.Equal(DocumentAction.Email, c.Value[2]));
    }

    [Fact]
    public void PrintInvoicesKeepsTheUsersChoiceInsteadOfTheLists()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IPrintInvoicesContainerService>();
        var container = service.GetNewContainer();
        // With IsUpdateUserProperty set, processing stores the named user property instead of
        // acting on the invoice lists.
        container.IsUpdateUserProperty = true;
        container.CurrentUserPropertyName = "PrintInvoices.Form";

        container.CurrentUserPropertyValue = "Plain Invoice";
        Assert.True(service.ProcessContainer(container, out _));
        container.CurrentUserPropertyValue = "Invoice with Logo";
        Assert.True(service.ProcessContainer(container, out _));

        // Saving the same property name twice leaves a single IUserPropertyString holding the
        // later value, and neither run sends a document action.
        var kept = (IUserPropertyString)Assert.Single(file.Entities(typeof(IUserPropertyString)));
        Assert.Equal(("PrintInvoices.Form", "Invoice with Logo"), (kept.Name, kept.Value));
        Assert.DoesNotContain(GenericService.CallsFor(file), c => c.Key == "UpdateDocumentAction");
    }

    /// <summary>
    /// Refusals throw an ArgumentException named for the container parameter. .NET appends "
    /// (Parameter 'container')" to the message when a parameter name is given, so the expected text
    /// is the service's message plus that suffix.
    /// </summary>
    private static void AssertRefused(string message, Action process)
    {
        var error = Assert.Throws<ArgumentException>(process);
        Assert.Equal((message + " (Parameter 'container')", "container"), (error.Message, error.ParamName));
    }
}
