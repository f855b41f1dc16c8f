/*
 * Tests the main paths of the Popeye link service, the form appendix, the receive payment helper,
 * job detail, and the print invoice and print receipt containers. Every Popeye test begins with
 * PopeyeFile, which points the file's Popeye API URL at a local PopeyeServer. InvoicePaidOnline
 * then stores an invoice together with the online-payment settings and appendix preference the
 * appendix needs, and BrivodexRulesTests reuses both helpers. The print tests check their outcomes
 * in two ways: through the name and argument pairs that GenericService.CallsFor returns, and by
 * reopening the containers afterwards.
 */
using System;
using System.Linq;
using VALNEVIK.Huxley.API.ApplicationServices.FormAppendix;
using VALNEVIK.Huxley.API.ApplicationServices.OnlinePayments;
using VALNEVIK.Huxley.API.ApplicationServices.Popeye;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Enums.OnlinePayments;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Banking.Helpers;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.PresentationDomain.PresentationEntities;
using VALNEVIK.Huxley.ReplacementServers;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using Xunit;

namespace ApplicationServices.Tests;

/// <summary>The classes from another version: Popeye, job detail, print invoices, print receipt and the receive payment helper.</summary>
public class BrivodexTests
{
    /// <summary>
    /// The form name goes in as "Tax%20Invoice" and comes back as "Tax Invoice" when the link is
    /// opened on the server. The QR code's first four bytes are the PNG file signature.
    /// </summary>
    [Fact]
    public void PopeyeGetsTheViewLinkAndQRCodeOfAnInvoiceFromTheServer()
    {
        using var popeye = new PopeyeServer("75556");
        var file = PopeyeFile(popeye);

        var url = file.Service<IPopeyeService>().GetOnlineInvoiceURL(new PopeyeAPIInvoiceUrlInfo { InvoiceId = "42", CompanyId = "cf-1", FormName = "Tax%20Invoice", Source = "arl-pdf" });

        var opened = popeye.Open(url.EncryptedUrl);
        Assert.Equal(("cf-1", "42", "Tax Invoice", "arl-pdf"), (opened.Business, opened.Invoice, opened.FormName, opened.Source));
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, url.QRCode.Take(4));
    }

    [Fact]
    public void FormAppendixOfAnInvoicePaidOnlineCarriesItsLinkAndBPayReference()
    {
        using var popeye = new PopeyeServer("75556");
        var file = PopeyeFile(popeye);
        var sale = InvoicePaidOnline(file);

        var data = file.Service<IFormAppendixDataService>().CreateAppendixData(sale.Id, "Tax Invoice", sale.UID.Value);

        // The 89.50 balance matches 100 plus 10 tax less 20.50 paid, and the invoice number is the
        // sale's event id.
        Assert.True(data.IsEligible && data.ShowHowToPaySection && data.ShowBPayDetails);
        Assert.Equal((89.5m, "00000042", new DateTime(2026, 12, 31)), (data.BalanceDue, data.InvoiceNumber, data.DueDate));
        // The view link names the invoice by its numeric id, while the BPay CRN resolves on the
        // server to the sale's UID. AmountInCents 8950 is the 89.50 balance times 100, and the
        // biller code is the value the server was started with.
        Assert.Equal((sale.Id.ToString(), "Tax Invoice"), (popeye.Open(data.OnlineInvoiceUrl).Invoice, popeye.Open(data.OnlineInvoiceUrl).FormName));
        Assert.NotEmpty(data.OnlineInvoiceQRCode);
        var paying = popeye.Paying(data.CRN);
        Assert.Equal(("75556", sale.UID.ToString(), "00000042", 8950L, new DateTime(2026, 12, 31)),
            (data.BillerCode, paying.Invoice, paying.InvoiceNumber, paying.AmountInCents, paying.DueDate));
    }

    [Fact]
    public void ReceivePaymentHelperRecordsTheCustomersPaymentAsACashReceiptWithItsTax()
    {
        var file = TestCompanyFile.Open();
        var customer = file.Stored<ICard>();
        var taxCode = file.Stored<ITaxCode>();
        var service = file.Service<IReceivePaymentHelperService>();
        var helper = service.GetNewItem();
        helper.EventAccountId = 11;
        helper.EventId = "CR000007";
        helper.DateOccurred = new DateTime(2026, 3, 2);
        helper.CardId = customer.Id;
        helper.Memo = "Payment; Clearwater";
        helper.LineAccountId = 41;
        helper.EventAmount = 110m;
        helper.TaxCodeId = taxCode.Id;
        helper.JobId = 5;

        Assert.True(service.Process(helper, out var results));

        Assert.Empty(results);
        // Each header field set on the helper lands unchanged on the single stored receipt. Its
        // one line takes LineAccountId, the full 110 as its amount, and the JobId. An empty
        // results list goes with success.
        var receipt = (ICashReceiptEvent)Assert.Single(file.Entities(typeof(ICashReceiptEvent)));
        Assert.Equal(((int?)11, "CR000007", new DateTime(2026, 3, 2), (int?)customer.Id, "Payment; Clearwater"),
            (receipt.AccountId, receipt.EventId, receipt.DateOccurred, receipt.CardId, receipt.Memo));
        var line = Assert.Single(receipt.Lines);
        Assert.Equal(((int?)41, 110m, (int?)5), (line.AccountId, line.Amount.Value, line.JobId));
    }

    [Fact]
    public void ReceivePaymentHelperPreviewsTheJournalOfTheReceiptWithItsTaxAndStoresNothing()
    {
        var file = TestCompanyFile.Open();
        // Three separate stored accounts act as bank, income and GST collected, and the tax code
        // is made a 10 percent GST code posting to the third.
        var (bank, income, gstCollected) = (file.Stored<IAccount>(), file.Stored<IAccount>(), file.Stored<IAccount>());
        var gst = file.Stored<ITaxCode>();
        (gst.CodeType, gst.Rate, gst.CollectedAccountId) = (TaxCodeType.Gst, 10, gstCollected.Id);
        var service = file.Service<IReceivePaymentHelperService>();
        var helper = service.GetNewItem();
        (helper.EventAccountId, helper.LineAccountId, helper.EventAmount, helper.TaxCodeId) = (bank.Id, income.Id, 132m, gst.Id);

        // The preview yields one journal. It debits 132 to the bank and credits 120 to income and
        // 12 to GST collected, since 120 times 1.10 is 132. Nothing is stored.
        var journal = Assert.Single(service.PreviewJournal(helper));

        Assert.Equal(new[] { (bank.Id, false, 132m), (income.Id, true, 120m), (gstCollected.Id, true, 12m) },
            journal.JournalLines.Select(l => (l.AccountId.Value, l.IsCredit, l.Amount.Value)));
        Assert.Empty(file.Entities(typeof(ICashReceiptEvent)));
    }

    [Fact]
    public void JobDetailLoadsTheJobWithItsCustomerAndParentAndSavesItsChanges()
    {
        var file = TestCompanyFile.Open();
        var customer = file.Stored<ICard>();
        // The job is linked to a stored customer and a stored parent before it is stored itself,
        // so the container can load both alongside it.
        var parent = file.Stored<IJob>();
        var job = file.New<IJob>();
        job.CustomerCardId = customer.Id;
        job.ParentJobId = parent.Id;
        file.Stored(job);
        var service = file.Service<IJobDetailContainerService>();

        var container = service.GetContainerObjectById(job.Id);
        var created = service.GetNewContainer();
        created.Job.Name = "Fit-out, level 2";
        Assert.True(service.ProcessContainer(created, out _));

        Assert.Equal((job, customer, parent), (container.Job, container.CustomerCard, container.ParentJob));
        // Processing a new container stores its job, which is then no longer new.
        Assert.False(created.Job.IsNew);
        Assert.Contains(created.Job, file.Entities(typeof(IJob)));
    }

    [Fact]
    public void PrintInvoicesRemembersTheSaleTypesChosenAndFillsTheEmailsOfTheSales()
    {
        var file = TestCompanyFile.Open();
        var preferences = (IIntCompanyPreferences)file.Service<ICompanyPreferencesService>().GetPreferences();
        preferences.DefaultSaleInvoiceEmailSubject = "Invoice {{invoice_number}}";
        preferences.DefaultSaleInvoiceEmailBody = "Please find it attached.";
        var invoice = SalesTests.Sale(file, "00000042", 100m, null);
        invoice.DateOccurred = new DateTime(2026, 3, 9);
        invoice.DocumentActionIntended = DocumentAction.PrintAndEmail;
        invoice.Lines.Add(file.New<ISaleEventItemLine>());
        var order = file.New<ISaleOrder>();
        order.DateOccurred = new DateTime(2026, 3, 1);
        order.DocumentActionIntended = DocumentAction.Email;
        order.Lines.Add(file.New<ISaleOrderItemLine>());
        file.Stored(order);
        var professional = SalesTests.Sale(file, "00000043", 50m, null);
        professional.DocumentActionIntended = DocumentAction.PrintAndEmail;
        professional.Lines.Add(file.New<ISaleEventProfessionalLine>());
        var service = file.Service<IPrintInvoicesContainerService>();

        // The first call, whose result is dropped, chooses PropertyValue 2 for printing and
        // ItemOnly for emailing. The second call passes blank sale types and gets those choices
        // written back into its filters, with printing shown as ProfessionalOnly.
        service.GetPrintInvoicesBothContainer(null, new InvoiceSummaryFilterDTO { PropertyValue = 2 }, new InvoiceSummaryFilterDTO { SaleType = SaleType.ItemOnly });
        var print = new InvoiceSummaryFilterDTO { IsSaleTypeBlank = true };
        var emailed = new InvoiceSummaryFilterDTO { IsSaleTypeBlank = true };
        var container = service.GetPrintInvoicesBothContainer(null, print, emailed).ObjectContainer;

        Assert.Equal((2, SaleType.ProfessionalOnly, 1, SaleType.ItemOnly), (container.CurrentSalesTypesDetailed, print.SaleType, container.CurrentSalesTypes, emailed.SaleType));
        // Under ProfessionalOnly, only the professional sale is on the print list. The item-only
        // email list holds the order dated 1 March ahead of the invoice dated 9 March and leaves
        // out the professional sale. The invoice's subject fills {{invoice_number}} with its event
        // id.
        Assert.Equal(new[] { (professional.Id, PrintSource.SaleInvoice) }, container.PrintInvoicesSummaryList.Select(s => (s.Id, s.Type)));
        Assert.Equal(new[] { (order.Id, PrintSource.SaleOrder), (invoice.Id, PrintSource.SaleInvoice) }, container.EmailSummaryForInvoicesList.Select(s => (s.Id, s.Type)));
        Assert.Equal("Invoice 00000042", ((PrintInvoicesEmailSummary)container.EmailSummaryForInvoicesList[1]).EmailSubject);
    }

    [Fact]
    public void PrintReceiptListsTheReceiptsInOrderAndMarksEachKindPrinted()
    {
        var file = TestCompanyFile.Open();
        var customer = file.Stored<ICard>();
        customer.Type = CardType.Customer;
        customer.Name2 = "Jo";
        var payment = file.New<IReceivePaymentEvent>();
        (payment.EventId, payment.DateOccurred, payment.CardId) = ("CR000009", new DateTime(2026, 3, 5), customer.Id);
        file.Stored(payment);
        var cashReceipt = file.New<ICashReceiptEvent>();
        (cashReceipt.EventId, cashReceipt.DateOccurred) = ("CR000002", new DateTime(2026, 3, 1));
        file.Stored(cashReceipt);
        var service = file.Service<IPrintReceiptContainerService>();

        var container = service.GetPrintReceiptContainer(null, null, null).ObjectContainer;
        // Both receipt kinds appear on both lists, the cash receipt of 1 March ahead of the
        // payment of 5 March, and the payment's email body greets the customer by Name2.
        Assert.Equal(new[] { (cashReceipt.Id, PrintingReceiptType.CashReceipt), (payment.Id, PrintingReceiptType.ReceivePayment) }, container.PrintSummaryList.Select(r => (r.Id, r.ReceiptType)));
        Assert.Equal(new[] { cashReceipt.Id, payment.Id }, container.EmailSummaryList.Select(r => r.Id));
        Assert.Equal("Hi Jo, Your receipt is ready", ((PrintReceiptsEmailSummary)container.EmailSummaryList[1]).EmailBody);

        container.CurrentDocumentAction = DocumentAction.PrintDocument;
        Assert.True(service.ProcessContainer(container, out _));
        // UpdateDocumentAction carries its ids at argument 1 and UpdateReceiptAlreadyPrinted
        // carries them at argument 0, so the index is chosen by call name before the ids are
        // joined.
        var calls = GenericService.CallsFor(file).Where(c => c.Key.StartsWith("Update")).Select(c => (c.Key, string.Join(",", ((System.Collections.IEnumerable)c.Value[c.Key == "UpdateDocumentAction" ? 1 : 0]).Cast<object>()))).ToList();
        // Each receipt gets its own pair of calls, document action first and then already-printed,
        // with the cash receipt before the payment.
        Assert.Equal(new[] { ("UpdateDocumentAction", cashReceipt.Id.ToString()), ("UpdateReceiptAlreadyPrinted", cashReceipt.Id.ToString()), ("UpdateDocumentAction", payment.Id.ToString()), ("UpdateReceiptAlreadyPrinted", payment.Id.ToString()) }, calls);
        // After printing, reopening shows both receipts off the print list but still on the email
        // list.
        var reopened = service.GetPrintReceiptContainer(null, null, null).ObjectContainer;
        Assert.Equal((0, 2), (reopened.PrintSummaryList.Count, reopened.EmailSummaryList.Count));
    }

    /// <summary>
    /// Opens a Premier company file for Australia and points its Popeye API URL at the given
    /// server's URL with a trailing slash added.
    /// </summary>
    internal static CompanyFile PopeyeFile(PopeyeServer popeye)
    {
        var file = TestCompanyFile.Open(ProductCode.Premier, ComplianceRegion.Australia);
        ((ConfigurationSettings)file.Application.ConfigurationSettings).PopeyeApiUrl = popeye.Url + "/";
        return file;
    }

    /// <summary>An invoice of an online file registered for online payments, with 89.50 owing by the end of 2026, payable by BPay.</summary>
    internal static ISaleEvent InvoicePaidOnline(CompanyFile file)
    {
        // The file is marked online and RunNewStack is given a RegisteredForOnlinePayments result
        // for InvokeGetOnlinePaymentSettings. The invoice PDF appendix preference is switched on
        // before the sale is stored.
        file.IsOnlineFile = true;
        RunNewStack.Holds(file, "InvokeGetOnlinePaymentSettings", new RegisteredForOnlinePayments());
        ((IIntCompanyPreferences)file.Service<ICompanyPreferencesService>().GetPreferences()).PrintOnlinePaymentInvoicePdfAppendix = true;
        var sale = file.New<ISaleEvent>();
        // A fresh UID is set because the BPay reference that the appendix creates resolves to this
        // UID on the server.
        sale.UID = Guid.NewGuid();
        sale.EventId = "00000042";
        // An amount of 100, tax of 10 and 20.50 paid are the figures behind the 89.50 balance that
        // the appendix tests expect.
        sale.Amount.Value = 100m;
        sale.EffectiveTaxAmount.Value = 10m;
        sale.PaidToDate.Value = 20.5m;
        sale.DueDate = new DateTime(2026, 12, 31);
        sale.CanApplyBPay = true;
        return file.Stored(sale);
    }

    /// <summary>
    /// Settings for an active online-payments registration, with the BPay and merchant defaults on,
    /// no surcharging status and a default T2p status.
    /// </summary>
    private sealed class RegisteredForOnlinePayments : IOnlinePaymentSettingsResult
    {
        public OnlinePaymentsRegistrationStatus? OnlinePaymentsRegistrationStatus => VALNEVIK.Huxley.API.Enums.OnlinePayments.OnlinePaymentsRegistrationStatus.Active;
        public bool? OipBpayMerchantDefault => true;
        public bool? OipMerchantDefault => true;
        public CustomerPaymentSurchargingRegistrationStatus? SurchargeDefault => null;
        public T2pApplicationStatusType T2pApplicationStatus => default;
    }

    [Fact]
    public void PrintInvoicesTakesAPrintedInvoiceOffThePrintListAndLeavesItToEmail()
    {
        var file = TestCompanyFile.Open();
        var invoice = SalesTests.Sale(file, "00000042", 100m, null);
        invoice.DocumentActionIntended = DocumentAction.PrintAndEmail;
        var service = file.Service<IPrintInvoicesContainerService>();
        // Both filters leave the sale type blank, and each call to open builds a new container
        // from the stored sales.
        Func<IPrintInvoicesContainer> open = () => service.GetPrintInvoicesBothContainer(null, new InvoiceSummaryFilterDTO { IsSaleTypeBlank = true }, new InvoiceSummaryFilterDTO { IsSaleTypeBlank = true }).ObjectContainer;
        var container = open();
        Assert.Equal(new[] { invoice.Id }, container.PrintInvoicesSummaryList.Select(s => s.Id));
        container.PrintingDocumentAction = DocumentAction.Print;

        // After printing, reopening drops the invoice from the print list while the email list
        // still holds it.
        Assert.True(service.ProcessContainer(container, out _));

        var reopened = open();
        Assert.Empty(reopened.PrintInvoicesSummaryList);
        Assert.Equal(new[] { invoice.Id }, reopened.EmailSummaryForInvoicesList.Select(s => s.Id));
    }
}
