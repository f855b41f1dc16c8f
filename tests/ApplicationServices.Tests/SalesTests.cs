/*
 * Tests the sales-side container services of a company file opened through TestCompanyFile.Open.
 * Each test builds containers or stored entities, runs a load or ProcessContainer step on the
 * service, and then checks the saved entities, the values returned, or the calls recorded against
 * the file. Calls made to the other stack are read back with RunNewStack.CallsFor, and in one test
 * with GenericService.CallsFor. Each call is a key naming the operation plus an argument array;
 * where an array is checked whole, its first slot holds the file. The helpers at the end
 * (Recurring, Default, StatementFilter, Sale, SlipToBill) build the fixtures that several tests
 * share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Events;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Entities.SendEmail;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.EventTemplates;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Services.API.Events;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using Xunit;

namespace ApplicationServices.Tests;

/// <summary>
/// Each test opens its own file through TestCompanyFile.Open. It passes a product code and
/// compliance region only where the test needs a particular one.
/// </summary>
public class SalesTests
{
    /// <summary>
    /// The email container handed on must be a copy: the handed container and its EmailMessage are
    /// different instances from the caller's, and ContentDelivery keeps the cast value 1 across the
    /// copy.
    /// </summary>
    [Fact]
    public void EmailContainerHandsACopyOfTheMessageToTheEmailService()
    {
        var file = TestCompanyFile.Open();
        var container = new EmailContainer { EmailMessage = GenericEntity.Create<IEmailMessage>(), ContentDelivery = (ContentDelivery)1 };

        var result = file.Service<IEmailContainerService>().SendEmail(container);

        // Exactly one call is expected. Value[1] is the container passed, because slot 0 of the
        // argument array holds the file, as the CompanyDefaultForm test shows when it compares a
        // whole array.
        var call = Assert.Single(RunNewStack.CallsFor(file));
        var handed = Assert.IsType<EmailContainer>(call.Value[1]);
        Assert.Equal("InvokeSendEmail", call.Key);
        Assert.NotSame(container, handed);
        Assert.NotSame(container.EmailMessage, handed.EmailMessage);
        Assert.Equal((ContentDelivery)1, handed.ContentDelivery);
        // The result read back reports IsAccepted false.
        Assert.False(result.IsAccepted);
    }

    /// <summary>
    /// Follows the same copy rule as the single email. The company name and the one-entry detail
    /// list carry over, but the handed list is a different instance from the caller's, and WasSent
    /// comes back false.
    /// </summary>
    [Fact]
    public void EmailInvoiceContainerHandsACopyOfTheInvoicesToTheEmailService()
    {
        var file = TestCompanyFile.Open();
        var container = new EmailInvoiceContainer { CompanyName = "Clearwater", EmailInvoiceDetails = new List<IEmailDetails> { GenericEntity.Create<IEmailDetails>() } };

        var result = file.Service<IEmailInvoiceContainerService>().EmailInvoice(container);

        var call = Assert.Single(RunNewStack.CallsFor(file));
        var handed = Assert.IsType<EmailInvoiceContainer>(call.Value[1]);
        // One tuple assertion covers three checks: the operation key, the copied company name, and
        // a detail count of 1.
        Assert.Equal(("InvokeEmailInvoice", "Clearwater", 1), (call.Key, handed.CompanyName, handed.EmailInvoiceDetails.Count));
        Assert.NotSame(container.EmailInvoiceDetails, handed.EmailInvoiceDetails);
        Assert.False(result.WasSent);
    }

    /// <summary>
    /// With the controls request answered by null, the container reports IsSuccess false and a null
    /// Status, and every control flag comes out allowed.
    /// </summary>
    [Fact]
    public void InvoiceControlsContainerAllowsEverythingWhenTheMerchantHasNoControls()
    {
        var file = TestCompanyFile.Open(ProductCode.Sage50UK, ComplianceRegion.Sage50UK);
        // Primes RunNewStack with the null answer for this key on this file; it has to happen
        // before the service asks for the controls.
        RunNewStack.Holds(file, "InvokeGetInvoiceControls", null);

        var container = file.Service<IInvoiceControlsContainerService>().GetInvoiceControlsContainer();

        Assert.Equal("InvokeGetInvoiceControls", Assert.Single(RunNewStack.CallsFor(file)).Key);
        Assert.False(container.IsSuccess);
        Assert.Null(container.Status);
        // All six flags, checked over these two lines, must be true, so a missing answer is never
        // read as every control denied.
        Assert.True(container.Controls.ShareLink && container.Controls.ShareEmail && container.Controls.ExportPdf && container.Controls.ExportDownload);
        Assert.True(container.Controls.OfflinePayments && container.Controls.AllowUnverifiedBankAccount);
    }

    /// <summary>
    /// ProcessContainer hands on the very container it received (Assert.Same), unlike the email
    /// services above, which hand on copies.
    /// </summary>
    [Fact]
    public void CompanyDefaultFormContainerHandsTheFormToTheNewStack()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<ICompanyDefaultFormContainerService>();
        var container = service.GetNewContainer();
        container.CompanyDefaultForm = file.New<ICompanyDefaultForm>();

        // Processing has to succeed with no results. Setting the last-used form then records a
        // second call, so the two keys appear in this order.
        Assert.True(service.ProcessContainer(container, out var results));
        service.SetStoredLastUsedFormsValue(CompanyDefaultFormType.InvoiceItem, "Plain Paper Invoice");

        Assert.Empty(results);
        var calls = RunNewStack.CallsFor(file);
        Assert.Equal(new[] { "InvokeCompanyDefaultFormProcess", "InvokeSetCompanyDefaultFormByFormType" }, calls.Select(c => c.Key));
        Assert.Same(container, calls[0].Value[1]);
        // The whole argument array is compared: the file, then the form type, then the form name,
        // in that order.
        Assert.Equal(new object[] { file, CompanyDefaultFormType.InvoiceItem, "Plain Paper Invoice" }, calls[1].Value);
    }

    /// <summary>
    /// Two saves of one container show how default invoice forms are merged into string user
    /// properties named by form code. The second save overwrites INV_Item and leaves INV_Service
    /// alone.
    /// </summary>
    [Fact]
    public void CompanySendEmailProfileContainerSavesTheDefaultInvoiceFormsAsUserProperties()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<ICompanySendEmailProfileContainerService>();
        var container = service.GetCompositeObject().ObjectContainer;
        // The loaded preferences hold a default send-email profile that has not been saved yet.
        Assert.True(container.CompanyPreferences.DefaultSendEmailProfile.IsNew);

        container.DefaultInvoiceFormValues = new Dictionary<string, string> { { "INV_Item", "Item Invoice" }, { "INV_Service", "Service Invoice" } };
        Assert.True(service.ProcessContainer(container, out _));
        // The second dictionary leaves out INV_Service. The final dictionary shows that key keeps
        // its earlier value instead of being removed.
        container.DefaultInvoiceFormValues = new Dictionary<string, string> { { "INV_Item", "Packing Slip" } };
        Assert.True(service.ProcessContainer(container, out _));

        var properties = file.Entities(typeof(IUserPropertyString)).Cast<IUserPropertyString>().ToDictionary(p => p.Name, p => p.Value);
        Assert.Equal(new Dictionary<string, string> { { "INV_Item", "Packing Slip" }, { "INV_Service", "Service Invoice" } }, properties);
        // Each save makes one set-form call per dictionary entry, so two entries plus one entry
        // give three calls. INV_Item maps to InvoiceItem and INV_Service to InvoiceService, in the
        // order the entries were added.
        var formsSet = RunNewStack.CallsFor(file).Where(c => c.Key == "InvokeSetCompanyDefaultFormByFormType").Select(c => ((CompanyDefaultFormType)c.Value[1], (string)c.Value[2]));
        Assert.Equal(new[] { (CompanyDefaultFormType.InvoiceItem, "Item Invoice"), (CompanyDefaultFormType.InvoiceService, "Service Invoice"), (CompanyDefaultFormType.InvoiceItem, "Packing Slip") }, formsSet);
        // Only the last preferences call is inspected. It must carry the container's own
        // CompanyPreferences instance, not a copy.
        var preferences = (IPreferencesContainer)RunNewStack.CallsFor(file).Last(c => c.Key == "InvokeProcessPreferences").Value[1];
        Assert.Same(container.CompanyPreferences, preferences.CompanyPreferences);
    }

    /// <summary>
    /// Turning on separate numbering is checked in two places: in the company preferences service
    /// and on a freshly loaded container. The invoice sequence's display number given here is read
    /// back from that reload.
    /// </summary>
    [Fact]
    public void SalesNumberingContainerSavesTheSeparateNumberingPreferenceAndShowsTheNumberSet()
    {
        // The file is opened as the UK product and region, and the first assertion shows that
        // separate numbering starts off.
        var file = TestCompanyFile.Open(ProductCode.Sage50UK, ComplianceRegion.Sage50UK);
        var service = file.Service<ISalesNumberingContainerService>();
        var container = service.GetCompositeObject().ObjectContainer;
        Assert.False(container.UseSeparateNumbering);

        container.UseSeparateNumbering = true;
        container.Sequences = new[] { new SalesSequence { Type = IdentifierSequenceEventType.SaleInvoice, DisplayID = "INV00012" } };
        Assert.True(service.ProcessContainer(container, out var results));

        Assert.Empty(results);
        Assert.True(file.Service<ICompanyPreferencesService>().GetPreferences().SeparateSalesIdentifiers);
        var reopened = service.GetCompositeObject().ObjectContainer;
        Assert.True(reopened.UseSeparateNumbering);
        Assert.Equal("INV00012", reopened.Sequences.Single(s => s.Type == IdentifierSequenceEventType.SaleInvoice).DisplayID);
    }

    /// <summary>
    /// Sales are listed with their Id, number, amount and card name, in the order they were stored.
    /// A sale without a card gets an empty name, not null.
    /// </summary>
    [Fact]
    public void FindSalesHelperListsEachSaleWithItsCustomersName()
    {
        var file = TestCompanyFile.Open();
        var customer = file.Stored<ICard>();
        customer.Name = "Clearwater Cafe";
        // Sale stores a sale event with the given number, amount and card. Passing null leaves the
        // sale with no customer card.
        var invoice = Sale(file, "00000012", 110m, customer.Id);
        var cashSale = Sale(file, "00000013", 25m, null);

        var sales = file.Service<IFindSalesHelperService>().GetAllSalesList();

        // Amount is compared as a nullable decimal because that is the type the list's Amount
        // carries.
        Assert.Equal(new[] { (invoice.Id, "00000012", (decimal?)110m, "Clearwater Cafe"), (cashSale.Id, "00000013", (decimal?)25m, "") },
            sales.Select(s => (s.SaleId, s.SaleEventId, s.Amount, s.CardName)));
    }

    /// <summary>
    /// The refund's number drives the numbers of its children. The receipt and the plain card
    /// charge take the refund number plus S. The payment whose memo is the merchant-fee text takes
    /// the number plus F, and its memo gets " on " and the refund number appended.
    /// </summary>
    [Fact]
    public void CustomerRefundNumbersItsReceiptsAndMerchantFeesAfterTheRefund()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<ICustomerRefundContainerService>();
        var container = service.GetNewContainer();
        container.PayRefund = file.New<IPayRefundEvent>();
        container.PayRefund.EventId = "CR000031";
        var receipt = file.New<ICashReceiptEvent>();
        // This non-null CustomerPaymentId is expected to be null after processing, with
        // LinkedRefundId pointing at the refund instead.
        receipt.CustomerPaymentId = 4;
        var fee = file.New<ICashPaymentEvent>();
        fee.Memo = "Online Payment Merchant Fees";
        var charge = file.New<ICashPaymentEvent>();
        charge.Memo = "Card surcharge";
        container.CashReceipts = new[] { receipt };
        container.CashPayments = new[] { fee, charge };

        Assert.True(service.ProcessContainer(container, out _));

        // The refund gets a positive Id by being saved. That Id becomes the LinkedRefundId of both
        // the receipt and the merchant-fee payment.
        var refundId = container.PayRefund.Id;
        Assert.True(refundId > 0);
        Assert.Equal(("CR000031S", (int?)null, (int?)refundId), (receipt.EventId, receipt.CustomerPaymentId, receipt.LinkedRefundId));
        Assert.Equal(("CR000031F", "Online Payment Merchant Fees on CR000031", (int?)refundId), (fee.EventId, fee.Memo, fee.LinkedRefundId));
        // The card charge keeps its memo unchanged and takes the S suffix; in this test only the
        // merchant-fee payment gets F.
        Assert.Equal(("CR000031S", "Card surcharge"), (charge.EventId, charge.Memo));
        // All three children end up stored. Receipts are enumerated before payments, and the
        // payments appear in the order the array gave them.
        Assert.Equal(new IEntity[] { receipt, fee, charge }, file.Entities(typeof(ICashReceiptEvent)).Concat(file.Entities(typeof(ICashPaymentEvent))));
    }

    /// <summary>
    /// Under the MobileRegister product, a new historical sale starts with one line and takes the
    /// account of the stored cost-of-sale default. A reload by Id returns it saved.
    /// </summary>
    [Fact]
    public void HistoricalSaleStartsWithALineOnTheCostOfSaleAccountAndIsSaved()
    {
        var file = TestCompanyFile.Open(ProductCode.MobileRegister, ComplianceRegion.Global);
        var costOfSale = file.Stored<IDefaultAccountSetting>();
        costOfSale.SettingType = DefaultAccountSettingType.CostOfSale;
        // The default points at account Id 41. The reload must return 41 as the sale's AccountId,
        // and the sale must have exactly one line.
        costOfSale.AccountId = 41;
        var service = file.Service<IHistoricalSaleContainerService>();

        var container = service.GetNewContainer();
        container.HistoricalSale.EventId = "H0001";
        Assert.True(service.ProcessContainer(container, out _));

        var loaded = service.GetContainerObjectById(container.HistoricalSale.Id).HistoricalSale;
        Assert.Equal(("H0001", (int?)41, 1), (loaded.EventId, loaded.AccountId, loaded.Lines.Count));
        Assert.False(loaded.IsNew);
    }

    /// <summary>
    /// Saving adjusts the stored slip and bills the slips to invoice ordered by job, not in the
    /// order they arrive.
    /// </summary>
    [Fact]
    public void TimeBillingInvoiceAdjustsTheSlipsAndBillsThemInJobOrder()
    {
        var file = TestCompanyFile.Open();
        var slip = file.Stored<IActivitySlip>();
        // Worked numbers for the assertion below. AdjustmentCount 1.234 plus the adjustment of 2
        // makes 3.234, which is expected as 3.23. AdjustmentAmount 10.5 plus the 50 that
        // SlipToBill sets for a non-zero adjustment makes 60.5. AlreadyBilledAmount 80 is expected
        // back as 0.
        slip.AdjustmentCount = 1.234m;
        slip.AdjustmentAmount = 10.5m;
        slip.AlreadyBilledAmount = 80m;
        var service = file.Service<ITimeBillingInvoiceContainerService>();
        var container = service.GetCompositeObject().ObjectContainer;
        container.ActivitySlipsToSave = new[] { SlipToBill(file, slip.Id, null, 7, adjustment: 2m) };
        var secondJob = SlipToBill(file, 21, 2, 7);
        var firstJob = SlipToBill(file, 22, 1, 8);
        // The slips are passed second job first: slip 21 on job 2, then slip 22 on job 1. The
        // transaction must list slip 22 first, and its CustomerId of 8 matches that first-job
        // slip.
        container.ActivitySlipsToInvoice = new[] { secondJob, firstJob };
        container.CheckJob = true;

        // This overload also hands back the activity slip transaction. Each of its lines takes the
        // slip's BillInDollar of 55 as Amount and TemporaryUnit of 1.5 as Units.
        Assert.True(service.ProcessContainer(container, out _, out IActivitySlipTransaction transaction));

        Assert.Equal((3.23m, 60.5m, 0m), (slip.AdjustmentCount, slip.AdjustmentAmount, slip.AlreadyBilledAmount));
        Assert.Equal(new[] { (22, 55m, 1.5m), (21, 55m, 1.5m) }, transaction.Lines.Select(l => (l.ActivitySlipId, l.Amount, l.Units)));
        Assert.Equal(8, transaction.CustomerId);
    }

    /// <summary>
    /// Only items listed in ItemPriceList change. The listed item takes 12.5 as its base selling
    /// price, while the unlisted one keeps 4.
    /// </summary>
    [Fact]
    public void SetItemPricesListSavesTheNewSellingPriceOnEachItem()
    {
        var file = TestCompanyFile.Open();
        var item = file.Stored<IItem>();
        var other = file.Stored<IItem>();
        other.SoldItem.BaseSellingPrice = 4m;
        var service = file.Service<ISetItemPricesListContainerService>();
        var container = service.GetCompositeObject().ObjectContainer;
        var price = file.New<ISetItemPriceSummary>();
        // The price summary is matched to its item by Id alone.
        price.Id = item.Id;
        price.SellPrice = 12.5m;
        container.ItemPriceList.Add(price);

        Assert.True(service.ProcessContainer(container, out _));

        Assert.Equal((12.5m, 4m), (item.SoldItem.BaseSellingPrice, other.SoldItem.BaseSellingPrice));
    }

    /// <summary>
    /// Worked numbers: the invoice of 110 and the return of -20 give a CustomerTotalBalance of 90.
    /// The debtors account opens at 100, takes a 110 debit and a 20 credit, and so gives a
    /// LinkedAccountBalance of 190.
    /// </summary>
    [Fact]
    public void BalancesCustomerContainerGathersTheCustomersOrdersInvoicesAndReturns()
    {
        var file = TestCompanyFile.Open(ProductCode.InfoHub, ComplianceRegion.Australia);
        var owing = Sale(file, "00000001", 110m, null);
        var credit = Sale(file, "00000002", -20m, null);
        owing.DateOccurred = credit.DateOccurred = new DateTime(2026, 3, 2);
        // The debtors account is an asset opening at 100. The customer card account default set
        // next points at it.
        var debtors = file.Stored<IAccount>();
        (debtors.AccountType, debtors.OpeningBalance.Value) = (AccountType.Asset, 100m);
        var setting = file.Stored<IDefaultAccountSetting>();
        (setting.SettingType, setting.AccountId) = (DefaultAccountSettingType.CustomerCardAccount, debtors.Id);
        var posted = file.New<IJournalTransaction>();
        // Posts a 110 debit and a 20 credit to the debtors account in one journal, which is stored
        // only after both lines are added.
        foreach (var (amount, isCredit) in new[] { (110m, false), (20m, true) })
        {
            var line = file.New<IJournalLine>();
            (line.AccountId, line.Amount.Value, line.IsCredit) = (debtors.Id, amount, isCredit);
            posted.JournalLines.Add(line);
        }
        file.Stored(posted);
        var service = file.Service<IBalancesCustomerContainerService>();

        // A null argument still yields a container. The positive sale lands in OpenInvoices and
        // the negative one in Returns.
        var container = service.GetBalancesCustomerContainer(null).ObjectContainer;

        Assert.Equal((owing.Id, credit.Id), (Assert.Single(container.OpenInvoices).Id, Assert.Single(container.Returns).Id));
        Assert.Equal((90m, 190m), (container.CustomerTotalBalance, container.LinkedAccountBalance));
        // The gathered container can also be processed back successfully.
        Assert.True(service.ProcessContainer(container, out _));
    }

    /// <summary>
    /// A credit is applied both to an existing sale and to a new finance charge. The line with no
    /// sale takes the finance charge's Id once it is saved, and the line on sale 17 keeps 17. Each
    /// discount sale is saved, and its settlement points at it.
    /// </summary>
    [Fact]
    public void ApplyToSaleAppliesACreditToAFinanceChargeAndSettlesDiscounts()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IApplyToSaleContainerService>();
        var container = service.GetNewContainer();
        var settle = file.New<ISettleSaleReturnEvent>();
        var invoiceLine = file.New<ISettleSaleReturnToSaleEventLine>();
        invoiceLine.SaleEventId = 17;
        var financeChargeLine = file.New<ISettleSaleReturnToSaleEventLine>();
        settle.Lines.Add(invoiceLine);
        settle.Lines.Add(financeChargeLine);
        // The settlement has two lines. The first names sale 17; the second names no sale, and the
        // processing step fills it in.
        container.SettleSaleReturnEvent = settle;
        container.FinanceCharge = file.New<ISaleEvent>();
        var discount = file.New<ISaleEvent>();
        var discountSettle = file.New<ISettleSaleReturnEvent>();
        container.Discounts = new Dictionary<ISaleEvent, ISettleSaleReturnEvent> { { discount, discountSettle } };

        Assert.True(service.ProcessContainer(container, out _));

        // The finance charge, the discount, the discount's settlement and the main settlement all
        // have to be saved.
        Assert.False(container.FinanceCharge.IsNew || discount.IsNew || discountSettle.IsNew || container.SettleSaleReturnEvent.IsNew);
        Assert.Equal((17, container.FinanceCharge.Id), (invoiceLine.SaleEventId, financeChargeLine.SaleEventId));
        // SaleEventId is read through a cast to ISAPISettleSaleReturnEvent, so the entity created
        // by file.New must implement that interface or the cast throws.
        Assert.Equal(discount.Id, ((ISAPISettleSaleReturnEvent)discountSettle).SaleEventId);
    }

    /// <summary>
    /// Each of the three document lookups becomes one call under its own operation key, with the
    /// document id as the first argument after the file.
    /// </summary>
    [Fact]
    public void PdfViewerAsksTheDocumentStoresForTheDocumentsAddress()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IPdfViewerContainerService>();

        // Only the bill-flow lookup's return value is checked for non-null. The other two lookups
        // are checked only through the calls they record.
        Assert.NotNull(service.GetCompositeObjectByDocumentIdViaBillFlow("bill-7"));
        service.GetCompositeObjectByDocumentIdViaAlexandria("doc-8");
        service.GetCompositeObjectByDocumentIdViaAlexandriaOriginal("doc-9");

        var calls = RunNewStack.CallsFor(file);
        Assert.Equal(new[] { ("InvokeGetIntrayDocumentUrl", "bill-7"), ("InvokeGetUri", "doc-8"), ("InvokeGetOriginalFileUri", "doc-9") }, calls.Select(c => (c.Key, (string)c.Value[1])));
        // The second lookup also passes the string Download as its next argument.
        Assert.Equal("Download", calls[1].Value[2]);
    }

    /// <summary>
    /// The statement type chosen for printing is kept as an int user property. A later request with
    /// a blank print filter takes its type from that property.
    /// </summary>
    [Fact]
    public void PrintStatementRemembersTheStatementTypeLastChosenForPrinting()
    {
        var file = TestCompanyFile.Open(ProductCode.AccountRight, ComplianceRegion.Australia);
        var service = file.Service<IPrintStatementContainerService>();
        var activity = StatementFilter(file, 1, false);
        var blank = StatementFilter(file, null, true);

        // First call: the activity filter of type 1 gives print type 1 and email type 0. Second
        // call: the blank print filter, created with a null type, comes back with type 1 filled
        // in.
        var first = service.GetPrintEmailStatement(null, activity, StatementFilter(file, null, true)).ObjectContainer;
        var second = service.GetPrintEmailStatement(null, blank, StatementFilter(file, null, true)).ObjectContainer;

        Assert.Equal(((int?)1, (int?)0), (first.CurrentPrintStatementType, first.CurrentEmailStatementType));
        Assert.Equal(((int?)1, (int?)1), (second.CurrentPrintStatementType, blank.CurrentFilterType));
        // After both calls exactly one user property exists, so the second call did not add
        // another one.
        var stored = (IUserPropertyInt)Assert.Single(file.Entities(typeof(IUserProperty)));
        Assert.Equal(("LastStatementType.Print", (int?)1), (stored.Name, stored.Value));
    }

    /// <summary>
    /// Saving an email address twice on one card leaves a single address entry, keyed 1, holding
    /// the later address. An unknown card Id of 404 makes the call return false.
    /// </summary>
    [Fact]
    public void PrintStatementSavesTheEmailAddressOnTheCustomersCard()
    {
        var file = TestCompanyFile.Open(ProductCode.AccountRight, ComplianceRegion.Australia);
        var card = file.Stored<ICard>();
        var service = file.Service<IPrintStatementContainerService>();

        // The middle argument is 0 in every call and is not varied in this test.
        Assert.True(service.UpdateEmailAddressOnCard("accounts@clearwater.example", 0, card.Id));
        Assert.True(service.UpdateEmailAddressOnCard("billing@clearwater.example", 0, card.Id));

        Assert.Equal("billing@clearwater.example", Assert.Single(card.Addresses).Value.Email);
        Assert.Equal(1, card.Addresses.Keys.Single());
        Assert.False(service.UpdateEmailAddressOnCard("nobody@example.com", 0, 404));
    }

    /// <summary>
    /// Placeholders in the company's default statement subject and body are filled in for each
    /// customer. The first name comes from Name2, the full name is Name2 then Name, and the
    /// business name comes from CompanyName.
    /// </summary>
    [Fact]
    public void PrintStatementEmailsEachCustomerTheCompanysStatementEmail()
    {
        var file = TestCompanyFile.Open(ProductCode.AccountRight, ComplianceRegion.Australia);
        // The preferences are cast to IIntCompanyPreferences to reach the default statement
        // subject and body.
        var preferences = (IIntCompanyPreferences)file.Service<ICompanyPreferencesService>().GetPreferences();
        preferences.DefaultStatementEmailSubject = "Your statement, {{customer_first_name}}";
        preferences.DefaultStatementEmailBody = "Dear {{customer_full_name}} of {{customer_business_name}}, your statement is attached.";
        var customer = file.Stored<ICard>();
        (customer.Name, customer.Name2, customer.CompanyName) = ("Lee", "Jo", "Clearwater Pty Ltd");
        Sale(file, "00000031", 120m, customer.Id);

        var container = file.Service<IPrintStatementContainerService>().GetPrintEmailStatement(null, StatementFilter(file, 0, false), StatementFilter(file, 0, false)).ObjectContainer;

        // The single email summary is cast to the presentation-domain PrintStatementsEmailSummary
        // type so its filled subject and body can be read.
        var email = (VALNEVIK.Huxley.PresentationDomain.PresentationEntities.PrintStatementsEmailSummary)Assert.Single(container.EmailStatementList);
        Assert.Equal(("Your statement, Jo", "Dear Jo Lee of Clearwater Pty Ltd, your statement is attached."), (email.EmailSubject, email.EmailBody));
    }

    /// <summary>
    /// One ProcessContainerRecPayment call saves the payment together with its finance charge, its
    /// discount settlement, the surcharge receipt and the merchant expense. It also fills in the
    /// links between them and the result ids.
    /// </summary>
    [Fact]
    public void ReceivePaymentSavesTheFinanceChargeDiscountsSurchargeAndMerchantFeeWithThePayment()
    {
        var file = TestCompanyFile.Open();
        var invoice = Sale(file, "00000020", 100m, null);
        var service = file.Service<IReceivePaymentContainerService>();
        var container = service.GetNewContainer();
        var payment = container.ReceivePayment;
        payment.EventId = "CR000012";
        var invoiceLine = file.New<IReceivePaymentToSaleEventLine>();
        invoiceLine.SaleEventId = invoice.Id;
        var financeChargeLine = file.New<IReceivePaymentToSaleEventLine>();
        payment.Lines.Add(invoiceLine);
        payment.Lines.Add(financeChargeLine);
        // The finance charge's CategoryId of 3 is expected to end up on the payment itself.
        container.financeCharge = file.New<ISaleEvent>();
        container.financeCharge.CategoryId = 3;
        var discount = file.New<ISaleEvent>();
        discount.EventId = "00000021";
        discount.AllocatedAmount.Value = 12m;
        discount.Amount.Value = 10m;
        // Each discount sale maps to the invoice Id it settles and a flag, false here. Worked
        // number: allocated 12 less amount 10 gives the settled line amount of 2.
        container.SaleDiscount = new Dictionary<ISaleEvent, KeyValuePair<int, bool>> { { discount, new KeyValuePair<int, bool>(invoice.Id, false) } };
        // In this format string, {0} takes CardName and {1} takes the discount sale's EventId,
        // which produces the settlement memo checked below.
        container.SettleMemoText = "Discount for {0} on {1}";
        container.CardName = "Clearwater Cafe";
        // This names the property key under which the settlement stores
        // SettleReturnsandCreditsWindowID, which is 9 here and is read back as an object.
        container.BUSINESSEVENTPROPERTY_CREATEDBYSCREEN = "CreatedByScreen";
        container.SettleReturnsandCreditsWindowID = 9;
        container.Surcharge = file.New<ICashReceiptEvent>();
        container.Surcharge.Memo = "Card surcharge";
        container.MerchantExpense = file.New<ICashPaymentEvent>();
        // The merchant expense starts with EventId F. Its expected id after saving is the payment
        // number without its two leading letters followed by F, while the surcharge's id is the
        // full payment number plus S.
        container.MerchantExpense.EventId = "F";
        container.MerchantExpense.Memo = "Merchant fee";

        Assert.True(service.ProcessContainerRecPayment(container, out IReceivePaymentContainerResultWithValidation result));

        var financeCharge = container.financeCharge;
        Assert.Equal(((int?)invoice.Id, (int?)financeCharge.Id, (int?)3), (invoiceLine.SaleEventId, financeChargeLine.SaleEventId, payment.CategoryId));
        var settled = (ISettleSaleReturnEvent)Assert.Single(file.Entities(typeof(ISettleSaleReturnEvent)));
        var settledLine = (ISettleSaleReturnToSaleEventLine)Assert.Single(settled.Lines);
        Assert.Equal(("Discount for Clearwater Cafe on 00000021", invoice.Id, 2m, (object)9), (settled.Memo, settledLine.SaleEventId, settledLine.Amount.Value, settled.Properties["CreatedByScreen"].Value));
        // The surcharge memo gets " on " plus the payment number. Both the surcharge and the
        // merchant expense link back to the payment through CustomerPaymentId.
        Assert.Equal(("CR000012S", "Card surcharge on CR000012", (int?)payment.Id), (container.Surcharge.EventId, container.Surcharge.Memo, container.Surcharge.CustomerPaymentId));
        // The merchant memo gets only a space plus the payment number, not " on ".
        Assert.Equal(("000012F", "Merchant fee CR000012", (int?)payment.Id), (container.MerchantExpense.EventId, container.MerchantExpense.Memo, container.MerchantExpense.CustomerPaymentId));
        // The sales to print come out in this order: the finance charge, then the discount.
        Assert.Equal(new[] { financeCharge.Id, discount.Id }, result.ListOfSaleEventToPrint);
        Assert.Equal(((int?)payment.Id, "CR000012", (int?)container.Surcharge.Id, (int?)container.MerchantExpense.Id),
            (result.SavedReceivePaymentId, result.SavedReceivePaymentEventId, result.SurchargeCashReceiptEventId, result.MerchantExpenseEventId));
    }

    /// <summary>
    /// A refund started from a purchase links that purchase and its supplier. Loading the saved
    /// refund returns its number as NextEventId, along with its payment method and supplier.
    /// </summary>
    [Fact]
    public void SettleReturnsAndDebitsStartsFromThePurchaseAndLoadsTheRefundsPaymentMethod()
    {
        var file = TestCompanyFile.Open(ProductCode.Accounting, ComplianceRegion.Australia);
        var supplier = file.Stored<ICard>();
        var purchase = file.New<IPurchaseEvent>();
        purchase.CardId = supplier.Id;
        file.Stored(purchase);
        var method = file.Stored<IPaymentMethod>();
        var service = file.Service<ISettleReturnsAndDebitsContainerService>();

        // The first argument is null; the second is the Id of the purchase the new refund is built
        // from.
        var container = service.GetNewCompositeObjectById(null, purchase.Id).ObjectContainer;
        Assert.Equal((purchase, supplier), (container.LinkedPurchase, container.PurchaseCard));
        container.ReceiveRefundEvent.EventId = "DR000004";
        container.ReceiveRefundEvent.CardId = supplier.Id;
        container.ReceiveRefundEvent.PaymentBankingDetails.PaymentMethodId = method.Id;
        Assert.True(service.ProcessContainer(container, out _));

        var loaded = service.GetContainerObjectById(container.ReceiveRefundEvent.Id);
        Assert.Equal(("DR000004", method, supplier), (loaded.NextEventId, loaded.PaymentMethod, loaded.PurchaseCard));
    }

    /// <summary>
    /// Opened under the Esa region. Cards are split by CardType, with customers going to the sales
    /// container and suppliers to the purchase container.
    /// </summary>
    [Fact]
    public void ESASalesListsTheCustomersAndSavesThePreferencesAndDefaultAccounts()
    {
        var file = TestCompanyFile.Open(ProductCode.Huxley, ComplianceRegion.Esa);
        var customer = file.Stored<ICard>();
        customer.Type = CardType.Customer;
        var supplier = file.Stored<ICard>();
        supplier.Type = CardType.Supplier;
        var service = file.Service<IESASalesContainerService>();

        var sales = service.GetEsaSalesContainerObject(null).ObjectContainer;
        var purchases = service.GetEsaPurchaseContainerObject(null).ObjectContainer;
        Assert.Equal((customer.Id, supplier.Id), (Assert.Single(sales.Customers).Id, Assert.Single(purchases.Suppliers).Id));

        var setting = file.New<IDefaultAccountSetting>();
        setting.SettingType = DefaultAccountSettingType.TradeDebtorsControlAccount;
        sales.DefaultAccountSettingList.Add(setting);
        // The preferences are fetched from the service, changed, and saved through the ESA
        // container. The fetch at the end shows the change was stored.
        sales.CompanyPreferences = file.Service<ICompanyPreferencesService>().GetPreferences();
        sales.CompanyPreferences.SeparateSalesIdentifiers = true;
        Assert.True(service.ProcessContainer(sales, out _));

        Assert.False(setting.IsNew);
        Assert.Contains(setting, service.GetEsaSalesContainerObject(null).ObjectContainer.DefaultAccountSettingList);
        Assert.True(file.Service<ICompanyPreferencesService>().GetPreferences().SeparateSalesIdentifiers);
    }

    /// <summary>
    /// Two saves with IsUpdateUserProperty set write one string user property by name, and the
    /// second save overwrites the first value.
    /// </summary>
    [Fact]
    public void PrintAdvicesEmailKeepsTheUsersChoiceAndListsBothTabs()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IPrintAdvicesEmailContainerService>();
        // Both tabs are loaded at once from new email and print filters, and each summary must be
        // present.
        var container = service.GetPrintAdvicesBothContainer(null, file.New<IPrintAdvicesEmailFilter>(), file.New<IPrintAdvicesFilter>()).ObjectContainer;
        Assert.NotNull(container.PrintAdvicesEmail);
        Assert.NotNull(container.PrintAdvicesSummary);

        container.IsUpdateUserProperty = true;
        container.CurrentUserPropertyName = "PrintAdvices.Form";
        container.CurrentUserPropertyValue = "Plain Remittance";
        Assert.True(service.ProcessContainer(container, out _));
        container.CurrentUserPropertyValue = "Remittance with Logo";
        Assert.True(service.ProcessContainer(container, out _));

        Assert.Equal("Remittance with Logo", service.GetStringUserProperty("PrintAdvices.Form"));
        Assert.Single(file.Entities(typeof(IUserPropertyString)));
    }

    /// <summary>
    /// Here the new invoice carries one generic sale line. It is handed on as a copy in a single
    /// InvokeSaleEventProcess call, its payments are moved to that copy, and no ISaleEvent ends up
    /// stored in the file.
    /// </summary>
    [Fact]
    public void SaleContainerHandsANewServiceInvoiceToTheNewStackAsACopyAndMovesTheOrdersPaymentsToIt()
    {
        var file = TestCompanyFile.Open();
        var customer = file.Stored<ICard>();
        var service = file.Service<ISaleContainerService>();
        var container = service.GetCompositeObjectNewSaleEventContainer(null, new SaleEventResetParameters { CardId = customer.Id }).ObjectContainer;
        var invoice = container.SaleEvent;
        invoice.CardId = customer.Id;
        invoice.Lines.Add(file.New<ISaleEventLine>());

        // The extra outs of this overload are the saved Id, an unused value, the saved card Id and
        // the saved number, as the next test reads them.
        Assert.True(service.ProcessContainer(container, out var results, out _, out _, out _, out _));

        var call = Assert.Single(RunNewStack.CallsFor(file));
        var handed = Assert.IsType<SaleEventContainer>(call.Value[1]);
        Assert.Equal(("InvokeSaleEventProcess", (int?)customer.Id), (call.Key, container.SelectedCardId));
        Assert.NotSame(invoice, handed.SaleEvent);
        Assert.Single(handed.SaleEvent.Lines);
        // Among GenericService's calls for the file, each MovePaymentsAgainstSale call must carry
        // the handed copy, not the caller's invoice.
        Assert.Equal(new[] { handed.SaleEvent }, GenericService.CallsFor(file).Where(c => c.Key == "MovePaymentsAgainstSale").Select(c => c.Value.OfType<ISaleEvent>().Single()));
        Assert.Empty(file.Entities(typeof(ISaleEvent)));
    }

    /// <summary>
    /// With an item line and a back order, the invoice is saved in the file with no call to the
    /// other stack. The back-ordered units go onto a new sale order, and the amount paid today goes
    /// onto a receive payment.
    /// </summary>
    [Fact]
    public void SaleContainerSavesAnInvoiceWithABackOrderPuttingTheBackOrderOnAnOrderAndThePaymentOnAReceivePayment()
    {
        var file = TestCompanyFile.Open();
        var customer = file.Stored<ICard>();
        var bank = file.Stored<IAccount>();
        var service = file.Service<ISaleContainerService>();
        var container = (ISaleEventContainer)service.GetCompositeObjectNewSaleEventContainer(null, new SaleEventResetParameters()).ObjectContainer;
        var invoice = container.SaleEvent;
        invoice.EventId = "00000041";
        invoice.CardId = customer.Id;
        var line = file.New<ISaleEventItemLine>();
        line.ItemId = file.Stored<IItem>().Id;
        line.UnitCount = 2m;
        line.UnitAmount.Value = 10m;
        line.Amount.Value = 20m;
        line.TaxTransaction = file.New<ITaxTransaction>();
        line.TaxTransaction.TaxCodeId = file.Stored<ITaxCode>().Id;
        invoice.Lines.Add(line);
        // Worked numbers: a UnitBackOrder of 3 at a unit amount of 10 gives the back-order line
        // its 3 units and an amount of 30.
        container.ItemLines = new List<SaleEventItemLineObject> { new SaleEventItemLineObject { ItemLine = line, UnitBackOrder = 3m, IsTaxExclusive = true } };
        container.HasPayment = true;
        container.PaidToday = 5m;
        container.AccountId = bank.Id;
        // The invoice number is appended to this memo prefix, which gives the payment memo checked
        // below.
        container.PaymentMemo = "Payment; ";

        Assert.True(service.ProcessContainer(container, out var results, out var savedId, out _, out var savedCardId, out var savedEventId));

        // No call to the other stack is recorded in this case, unlike the test above.
        Assert.Empty(RunNewStack.CallsFor(file));
        Assert.Equal((invoice.Id, customer.Id, "00000041"), (savedId, savedCardId, savedEventId));
        var backOrder = (ISaleOrder)Assert.Single(file.Entities(typeof(ISaleOrder)));
        var backOrderLine = Assert.IsAssignableFrom<ISaleOrderItemLine>(Assert.Single(backOrder.Lines));
        Assert.Equal(((int?)invoice.Id, (int?)customer.Id, 3m, 30m), (backOrder.BackOrderedEventId, backOrder.CardId, backOrderLine.UnitCount, backOrderLine.Amount.Value));
        var payment = (IReceivePaymentEvent)Assert.Single(file.Entities(typeof(IReceivePaymentEvent)));
        var paymentLine = Assert.IsAssignableFrom<IReceivePaymentEventLine>(Assert.Single(payment.Lines));
        Assert.Equal(((int?)bank.Id, "Payment; 00000041", (int?)invoice.Id, 5m), (payment.AccountId, payment.Memo, paymentLine.SaleEventId, paymentLine.Amount.Value));
    }

    /// <summary>
    /// A new order picks up the default bank and undeposited-funds accounts. Paying 40 today into
    /// the bank account saves a deposit whose line points at the order and at the default sales
    /// history account.
    /// </summary>
    [Fact]
    public void SaleContainerSavesANewOrderAndTheDepositPaidTodayIntoTheDefaultBankAccount()
    {
        var file = TestCompanyFile.Open();
        var customer = file.Stored<ICard>();
        customer.CompanyName = "Clearwater Cafe";
        // Each Default call stores a fresh bank-type account and a setting of the given type, and
        // returns the account Id compared below.
        var bank = Default(file, DefaultAccountSettingType.DefaultBankAccount);
        var undeposited = Default(file, DefaultAccountSettingType.UndepositedFundsAccount);
        var salesHistory = Default(file, DefaultAccountSettingType.DefaultSalesHistoryAccount);
        var service = file.Service<ISaleContainerService>();
        var container = service.GetCompositeObjectNewSaleOrderContainer(null, new SaleOrderResetParameters()).ObjectContainer;
        Assert.Equal((bank, undeposited), (container.BankAccount.Id, container.UndepositedFundsAccount.Id));
        var order = container.SaleOrder;
        order.EventId = "00000052";
        order.CardId = customer.Id;
        container.PaidToday = 40m;
        container.IsPaymentBankAccount = true;

        Assert.True(service.ProcessContainer(container, out var results, out var savedId, out _, out _, out var savedEventId));

        Assert.Equal((order.Id, "00000052"), (savedId, savedEventId));
        var deposit = (IReceivePaymentEvent)Assert.Single(file.Entities(typeof(IReceivePaymentEvent)));
        var depositLine = Assert.IsAssignableFrom<IReceivePaymentToSaleOrderLine>(Assert.Single(deposit.Lines));
        // The deposit memo is the customer's CompanyName, then " for ", then the order number.
        Assert.Equal(((int?)bank, (int?)customer.Id, "Clearwater Cafe for 00000052"), (deposit.AccountId, deposit.CardId, deposit.Memo));
        Assert.Equal(((int?)order.Id, 40m, (int?)salesHistory), (depositLine.SaleOrderId, depositLine.Amount.Value, depositLine.AccountId));
    }

    /// <summary>
    /// The quote created for the chosen customer is stored as the same instance and loads back as
    /// the same instance.
    /// </summary>
    [Fact]
    public void SaleContainerSavesANewQuoteForTheCustomerChosen()
    {
        var file = TestCompanyFile.Open();
        var customer = file.Stored<ICard>();
        var service = file.Service<ISaleContainerService>();
        var container = service.GetCompositeObjectNewSaleQuoteContainer(null, new SaleQuoteResetParameters { CardId = customer.Id }).ObjectContainer;
        var quote = container.SaleQuote;
        quote.EventId = "00000063";
        // SelectedCardId already holds the CardId given in the reset parameters.
        quote.CardId = container.SelectedCardId;

        Assert.True(service.ProcessContainer(container, out var results, out var savedId, out _, out var savedCardId, out _));

        Assert.Same(quote, Assert.Single(file.Entities(typeof(ISaleQuote))));
        Assert.Equal((quote.Id, customer.Id), (savedId, savedCardId));
        Assert.Same(quote, service.GetSaleQuoteContainerByid(null, quote.Id, false, 0).ObjectContainer.SaleQuote);
    }

    /// <summary>
    /// When saved through ISaleEventContainerService, a time billing invoice records no stack call.
    /// It reloads with its line, its tax and the default SaleSales account.
    /// </summary>
    [Fact]
    public void SaleEventContainerSavesATimeBillingInvoiceWhoseLinesTaxAndTotalComeBackOnLoad()
    {
        var file = TestCompanyFile.Open();
        var customer = file.Stored<ICard>();
        var salesAccount = Default(file, DefaultAccountSettingType.SaleSales);
        var service = file.Service<ISaleEventContainerService>();
        var container = service.GetNewContainer();
        var invoice = container.SaleEvent = file.New<ISaleEvent>();
        invoice.EventId = "00000090";
        invoice.CardId = customer.Id;
        var line = file.New<ISaleEventTimeBillingLine>();
        line.UnitCount = 2m;
        line.UnitAmount.Value = 60m;
        line.Amount.Value = 120m;
        line.TaxTransaction = file.New<ITaxTransaction>();
        line.TaxTransaction.TaxCodeId = file.Stored<ITaxCode>().Id;
        line.TaxTransaction.EffectiveTaxAmount.Value = 12m;
        invoice.Lines.Add(line);
        invoice.Amount.Value = 120m;
        invoice.EffectiveTaxAmount.Value = 12m;

        Assert.True(service.ProcessContainer(container, out var results));

        // This is the same local path as the item invoice with a back order: nothing is sent to
        // the other stack.
        Assert.Empty(RunNewStack.CallsFor(file));
        var loaded = file.Service<ISaleContainerService>().GetSaleEventContainerById(null, invoice.Id, false).ObjectContainer;
        Assert.Equal((invoice.Id, false, (int?)customer.Id, salesAccount), (loaded.SaleEvent.Id, loaded.SaleEvent.IsNew, loaded.SelectedCardId, loaded.SaleEventAccount.Id));
        var loadedLine = Assert.IsAssignableFrom<ISaleEventTimeBillingLine>(Assert.Single(loaded.SaleEvent.Lines));
        Assert.Equal((2m, 120m, 12m), (loadedLine.UnitCount, loadedLine.Amount.Value, loadedLine.TaxTransaction.EffectiveTaxAmount.Value));
        // Worked number: the amount of 120 plus tax of 12 gives a total of 132.
        Assert.Equal(132m, loaded.SaleEvent.Amount.Value + loaded.SaleEvent.EffectiveTaxAmount.Value);
    }

    /// <summary>
    /// Loading a new order with SaleId set to a quote's Id converts that quote. The order is built
    /// new, for the quote's customer, with the stored cash payment method selected.
    /// </summary>
    [Fact]
    public void SaleOrderContainerSavesTheOrderAQuoteConvertsToForTheQuotesCustomer()
    {
        var file = TestCompanyFile.Open();
        Default(file, DefaultAccountSettingType.DefaultBankAccount);
        Default(file, DefaultAccountSettingType.UndepositedFundsAccount);
        var cash = file.Stored<IPaymentMethod>();
        cash.Type = PaymentType.Cash;
        var customer = file.Stored<ICard>();
        var quote = file.New<ISaleQuote>();
        quote.CardId = customer.Id;
        file.Stored(quote);
        var sales = file.Service<ISaleContainerService>();
        var container = sales.GetCompositeObjectNewSaleOrderContainer(null, new SaleOrderResetParameters { SaleId = quote.Id }).ObjectContainer;
        var order = container.SaleOrder;
        // ConvertedSaleQuote is the stored quote, the customer comes from the quote's card,
        // PaymentMethodId is the cash method, and the order is still unsaved.
        Assert.Equal((quote, (int?)customer.Id, cash.Id, true), (container.ConvertedSaleQuote, container.SelectedCardId, container.PaymentMethodId, order.IsNew));
        order.EventId = "00000094";

        // The container is built by ISaleContainerService but saved through
        // ISaleOrderContainerService, and the stored order is that same instance.
        Assert.True(file.Service<ISaleOrderContainerService>().ProcessContainer(container, out var results));

        Assert.Same(order, Assert.Single(file.Entities(typeof(ISaleOrder))));
        var loaded = sales.GetSaleOrderContainerById(null, order.Id, false, 0).ObjectContainer;
        Assert.Equal((order, (int?)customer.Id), (loaded.SaleOrder, loaded.SelectedCardId));
    }

    /// <summary>
    /// The quote's one item line (4 units for 48) and its total of 48 come back when it is
    /// reloaded.
    /// </summary>
    [Fact]
    public void SaleQuoteContainerSavesAQuoteWhoseLineAndTotalComeBackOnLoad()
    {
        var file = TestCompanyFile.Open();
        var customer = file.Stored<ICard>();
        var service = file.Service<ISaleQuoteContainerService>();
        var container = service.GetNewContainer();
        var quote = container.SaleQuote = file.New<ISaleQuote>();
        quote.EventId = "00000095";
        quote.CardId = customer.Id;
        var line = file.New<ISaleQuoteItemLine>();
        line.ItemId = file.Stored<IItem>().Id;
        line.UnitCount = 4m;
        line.Amount.Value = 48m;
        quote.Lines.Add(line);
        quote.Amount.Value = 48m;

        Assert.True(service.ProcessContainer(container, out var results));

        // A successful save with a plain item quote leaves no results.
        Assert.Empty(results);
        var loaded = file.Service<ISaleContainerService>().GetSaleQuoteContainerByid(null, quote.Id, false, 0).ObjectContainer;
        Assert.Equal((quote.Id, false, (int?)customer.Id, 48m), (loaded.SaleQuote.Id, loaded.SaleQuote.IsNew, loaded.SelectedCardId, loaded.SaleQuote.Amount.Value));
        var loadedLine = Assert.IsAssignableFrom<ISaleQuoteItemLine>(Assert.Single(loaded.SaleQuote.Lines));
        Assert.Equal((4m, 48m), (loadedLine.UnitCount, loadedLine.Amount.Value));
    }

    /// <summary>
    /// ConvertFromQuote builds a new unsaved invoice from the quote's line and tax. On processing,
    /// the quote goes along on the handed container and nothing new is stored.
    /// </summary>
    [Fact]
    public void SaleContainerConvertsAQuoteToANewInvoiceWithItsLinesAndTotalForTheQuotesCustomerAndHandsTheQuoteOnWithIt()
    {
        var file = TestCompanyFile.Open();
        var customer = file.Stored<ICard>();
        var quote = file.New<ISaleQuote>();
        quote.CardId = customer.Id;
        var quoteLine = file.New<ISaleQuoteItemLine>();
        quoteLine.UnitCount = 2m;
        quoteLine.Amount.Value = 100m;
        quoteLine.TaxTransaction = file.New<ITaxTransaction>();
        quoteLine.TaxTransaction.EffectiveTaxAmount.Value = 10m;
        quote.Lines.Add(quoteLine);
        file.Stored(quote);
        // An earlier invoice for the same customer must not be picked up as the converted invoice.
        var earlierInvoice = Sale(file, "00000096", 80m, customer.Id);
        var service = file.Service<ISaleContainerService>();
        var reset = new SaleEventResetParameters { LoadingAction = SaleEventContainerLoadingAction.ConvertFromQuote, SaleId = quote.Id };

        var container = service.GetCompositeObjectNewSaleEventContainer(null, reset).ObjectContainer;

        var invoice = container.SaleEvent;
        Assert.NotSame(earlierInvoice, invoice);
        Assert.Equal((quote, (int?)customer.Id, true), (container.ConvertedSaleQuote, container.SelectedCardId, invoice.IsNew));
        var invoiceLine = Assert.IsAssignableFrom<ISaleEventItemLine>(Assert.Single(invoice.Lines));
        // Worked numbers: the quote line's 2 units, amount of 100 and tax of 10 carry over, giving
        // a total of 110.
        Assert.Equal((2m, 100m, 10m, 110m), (invoiceLine.UnitCount, invoiceLine.Amount.Value, invoiceLine.TaxTransaction.EffectiveTaxAmount.Value, invoice.Amount.Value + invoice.EffectiveTaxAmount.Value));
        Assert.True(service.ProcessContainer(container, out _, out _, out _, out _, out _));
        var handed = Assert.IsType<SaleEventContainer>(Assert.Single(RunNewStack.CallsFor(file)).Value[1]);
        Assert.Same(quote, handed.ConvertedSaleQuote);
        // After processing, the file holds only the original quote and the earlier invoice.
        Assert.Equal(new object[] { quote, earlierInvoice }, file.Entities(typeof(ISaleQuote)).Concat(file.Entities(typeof(ISaleEvent))));
    }

    /// <summary>
    /// The register lists the customer's order, quote and invoice in that order and leaves out the
    /// negative sale. The returns summary shows that negative sale with the customer's name.
    /// </summary>
    [Fact]
    public void SalesRegisterListsTheCustomersOrdersQuotesAndInvoicesAndItsReturnsApart()
    {
        var file = TestCompanyFile.Open();
        var customer = file.Stored<ICard>();
        customer.Name = "Clearwater Cafe";
        var order = file.Stored<ISaleOrder>();
        order.CardId = customer.Id;
        var quote = file.Stored<ISaleQuote>();
        quote.CardId = customer.Id;
        var invoice = Sale(file, "00000070", 110m, customer.Id);
        var credit = Sale(file, "00000071", -20m, customer.Id);
        // This sale is on a different card Id, and neither list may include it.
        Sale(file, "00000072", 50m, customer.Id + 100);
        var service = file.Service<ISalesRegisterContainerService>();

        var all = service.GetAllSaleRegisterSummary(null, customer.Id, null, null).ObjectContainer.SaleRegisters;
        var returns = service.GetSaleReturnsSummary(customer.Id).ObjectContainer.SaleRegisters;

        Assert.Equal(new[] { order.Id, quote.Id, invoice.Id }, all.Select(r => r.Id));
        Assert.Equal(("00000071", "Clearwater Cafe"), (Assert.Single(returns).EventId, returns.Single().CustomerName));
    }

    /// <summary>
    /// Uses the purchases fixture from PurchasesTests. An order paid 30 today from the bank saves a
    /// pay bill against the order, using the accounts payable default.
    /// </summary>
    [Fact]
    public void PurchaseOrderContainerSavesTheOrderAndPaysWhatIsPaidTodayFromTheBank()
    {
        var purchases = new PurchasesTests.Purchases();
        var payable = purchases.File.Stored<IAccount>();
        purchases.Default(DefaultAccountSettingType.AccountsPayablePrincipal, payable);
        purchases.Default(DefaultAccountSettingType.ElectronicPaymentAccount, purchases.Bank);
        var service = purchases.Service<IPurchaseOrderContainerService>();
        var container = service.GetNewContainer();
        var order = container.PurchaseOrder = purchases.File.New<IPurchaseOrder>();
        order.EventId = "PO0001";
        order.CardId = purchases.Supplier.Id;
        order.DateOccurred = new DateTime(2026, 3, 9);
        container.SelectedSupplier = purchases.Supplier;
        container.PaidToday = 30m;
        container.IsBankAccount = true;
        container.BankAccountId = purchases.Bank.Id;

        Assert.True(service.ProcessContainer(container, out _));

        Assert.Same(order, Assert.Single(purchases.File.Entities(typeof(IPurchaseOrder))));
        var payment = (IPayBillEvent)Assert.Single(purchases.File.Entities(typeof(IPayBillEvent)));
        // The memo expected is the expected Address text followed by " for " and the order number,
        // and the payment takes the order's date.
        Assert.Equal(((int?)purchases.Bank.Id, (int?)purchases.Supplier.Id, "Paper Supplies for PO0001", "Paper Supplies", new DateTime(2026, 3, 9)),
            (payment.AccountId, payment.CardId, payment.Memo, payment.Address, payment.DateOccurred));
        var paymentLine = Assert.IsAssignableFrom<IPayBillToPurchaseOrderLine>(Assert.Single(payment.Lines));
        Assert.Equal((order.Id, 30m, payable.Id), (paymentLine.PurchaseOrderId, paymentLine.Amount.Value, paymentLine.AccountId));
    }

    /// <summary>
    /// The quote is saved as the same instance and reloads with the fixture's supplier.
    /// </summary>
    [Fact]
    public void PurchaseQuoteContainerSavesTheQuoteAndLoadsItWithItsSupplier()
    {
        var purchases = new PurchasesTests.Purchases();
        var service = purchases.Service<IPurchaseQuoteContainerService>();
        var container = service.GetNewContainer();
        var quote = container.PurchaseQuote = purchases.File.New<IPurchaseQuote>();
        quote.EventId = "PQ0001";
        quote.CardId = purchases.Supplier.Id;

        Assert.True(service.ProcessContainer(container, out _));

        Assert.Same(quote, Assert.Single(purchases.File.Entities(typeof(IPurchaseQuote))));
        // GetCompositeObjectById is called on the concrete PurchaseQuoteContainerService through a
        // cast.
        var loaded = ((PurchaseQuoteContainerService)service).GetCompositeObjectById(null, quote.Id, false, 0).ObjectContainer;
        Assert.Equal((quote, purchases.Supplier), (loaded.PurchaseQuote, loaded.SelectedSupplier));
    }

    /// <summary>
    /// The sent-email log request is handed the caller's own container, not a copy.
    /// </summary>
    [Fact]
    public void SentEmailLogAsksTheNewStackForTheEmailsSentInThePeriod()
    {
        var file = TestCompanyFile.Open();
        var container = new SentEmailLogContainer { FromUtcDateTime = new DateTime(2026, 3, 1), ToUtcDateTime = new DateTime(2026, 3, 31), UserName = "Administrator" };

        var log = file.Service<ISentEmailLogContainerService>().GetSentEmailLog(container);

        var call = Assert.Single(RunNewStack.CallsFor(file));
        // The container is passed through as the same object, and the log read back is empty.
        Assert.Equal(("InvokeGetSentEmailLog", (object)container), (call.Key, call.Value[1]));
        Assert.Empty(log);
    }

    /// <summary>
    /// Saving a recurring order template records the template's Id on the create action, and the
    /// template comes back with SaveChanges true.
    /// </summary>
    [Fact]
    public void SaleOrderTemplateContainerSavesARecurringOrderThatKeepsItsChanges()
    {
        var file = TestCompanyFile.Open();
        var action = file.New<ICreateSaleOrderFromTemplateAction>();
        // The lambda sets the container's entity and create action together with one tuple
        // assignment.
        Recurring(file, file.Service<ISaleOrderTemplateContainerService>(), c => (c.Entity, c.CreateAction) = (file.New<ISaleOrder>(), action));

        var template = Assert.Single(file.Service<ISaleOrderTemplateService>().GetAllItems());
        Assert.Equal((template.Id, true), (action.TemplateId, template.SaveChanges == true));
    }

    [Fact]
    public void SaleQuoteTemplateContainerSavesARecurringQuoteThatKeepsItsChanges()
    {
        var file = TestCompanyFile.Open();
        var action = file.New<ICreateSaleQuoteFromTemplateAction>();
        Recurring(file, file.Service<ISaleQuoteTemplateContainerService>(), c => (c.Entity, c.CreateAction) = (file.New<ISaleQuote>(), action));

        var template = Assert.Single(file.Service<ISaleQuoteTemplateService>().GetAllItems());
        Assert.Equal((template.Id, true), (action.TemplateId, template.SaveChanges == true));
    }

    [Fact]
    public void PurchaseOrderTemplateContainerSavesARecurringOrderThatKeepsItsChanges()
    {
        var file = TestCompanyFile.Open();
        var action = file.New<ICreatePurchaseOrderFromTemplateAction>();
        Recurring(file, file.Service<IPurchaseOrderTemplateContainerService>(), c => (c.Entity, c.CreateAction) = (file.New<IPurchaseOrder>(), action));

        var template = Assert.Single(file.Service<IPurchaseOrderTemplateService>().GetAllItems());
        Assert.Equal((template.Id, true), (action.TemplateId, template.SaveChanges == true));
    }

    [Fact]
    public void PurchaseQuoteTemplateContainerSavesARecurringQuoteThatKeepsItsChanges()
    {
        var file = TestCompanyFile.Open();
        var action = file.New<ICreatePurchaseQuoteFromTemplateAction>();
        Recurring(file, file.Service<IPurchaseQuoteTemplateContainerService>(), c => (c.Entity, c.CreateAction) = (file.New<IPurchaseQuote>(), action));

        var template = Assert.Single(file.Service<IPurchaseQuoteTemplateService>().GetAllItems());
        Assert.Equal((template.Id, true), (action.TemplateId, template.SaveChanges == true));
    }

    /// <summary>Saves a new recurring schedule through its template container: recorded automatically, keeping the changes made to it.</summary>
    private static void Recurring<TContainer>(CompanyFile file, IObjectContainerBusinessService<TContainer> service, Action<TContainer> setEntity)
        where TContainer : class, IRecurringTransactionScheduleContainerBase
    {
        // The container comes from the service itself, so the flags and schedule below are set on
        // what ProcessContainer will read.
        var container = service.GetNewContainer();
        // A chained assignment sets IsNew, IsAutomaticallyRecorded and SaveMyChanges all to true.
        container.IsNew = container.IsAutomaticallyRecorded = container.SaveMyChanges = true;
        container.SubPeriodicSchedule = file.New<ISubPeriodicSchedule>();
        // The caller's entity and action are filled in only after the schedule is attached, just
        // before processing.
        setEntity(container);
        Assert.True(service.ProcessContainer(container, out var results));
        Assert.Empty(results);
    }

    /// <summary>
    /// Every account stored here gets SubType Bank, whatever setting type it backs. The Id returned
    /// is what tests compare against container account Ids.
    /// </summary>
    internal static int Default(CompanyFile file, DefaultAccountSettingType type)
    {
        var account = file.Stored<IAccount>();
        account.SubType = SubAccountType.Bank;
        var setting = file.Stored<IDefaultAccountSetting>();
        setting.SettingType = type;
        setting.AccountId = account.Id;
        return account.Id;
    }

    /// <summary>
    /// Builds an unsaved statement filter. A null type with blank set to true is how the print
    /// tests ask for the remembered statement type.
    /// </summary>
    internal static IStatementSummaryFilter StatementFilter(CompanyFile file, int? type, bool blank)
    {
        var filter = file.New<IStatementSummaryFilter>();
        filter.CurrentFilterType = type;
        filter.IsBlankType = blank;
        return filter;
    }

    /// <summary>
    /// Returns what file.Stored gives back for the sale, so callers can read the Id it was given.
    /// </summary>
    internal static ISaleEvent Sale(CompanyFile file, string number, decimal amount, int? cardId)
    {
        var sale = file.New<ISaleEvent>();
        sale.EventId = number;
        sale.Amount.Value = amount;
        sale.CardId = cardId;
        return file.Stored(sale);
    }

    /// <summary>
    /// The adjustment amount is 50 when the adjustment is non-zero and 0 when it is zero. Every
    /// slip is billed at 55 for 1.5 temporary units.
    /// </summary>
    private static ITimeBillingInvoiceActivitySlipsContainer SlipToBill(CompanyFile file, int slipId, int? jobId, int customerId, decimal adjustment = 0m)
    {
        var summary = file.New<IActivitySlipSummary>();
        summary.Id = slipId;
        summary.JobId = jobId;
        summary.CustomerId = customerId;
        return new TimeBillingInvoiceActivitySlipsContainer { ActivitySlip = summary, BillInDollar = 55m, TemporaryUnit = 1.5m, CalculatedAdjustmentCount = adjustment, CalculatedAdjustmentAmount = adjustment == 0m ? 0m : 50m };
    }

    /// <summary>
    /// Paying the 220 invoice in full and 30 towards an order leaves a zero balance due and 30 paid
    /// to date. A tab-separated import of 10 more on the same invoice then carries the warning that
    /// the amount applied exceeds the balance due.
    /// </summary>
    [Fact]
    public void ReceivePaymentPaysTheInvoiceAndTheOrdersDepositSoAPaymentImportedOnTheInvoiceAgainIsWarned()
    {
        var file = TestCompanyFile.Open();
        var customer = ImportExportTransactionsTests.StoredCustomer(file, "Acme Pty Ltd");
        var bank = ImportExportTransactionsTests.StoredBankAccount(file, "1-1110", "Cheque account");
        var invoice = Sale(file, "INV8101", 220m, customer.Id);
        var order = file.Stored<ISaleOrder>();
        var service = file.Service<IReceivePaymentContainerService>();
        var container = service.GetNewContainer();
        (container.ReceivePayment.CardId, container.ReceivePayment.AccountId) = (customer.Id, bank.Id);
        var invoiceLine = file.New<IReceivePaymentToSaleEventLine>();
        (invoiceLine.SaleEventId, invoiceLine.Amount.Value) = (invoice.Id, 220m);
        var deposit = file.New<IReceivePaymentToSaleOrderLine>();
        (deposit.SaleOrderId, deposit.Amount.Value) = (order.Id, 30m);
        container.ReceivePayment.Lines.Add(invoiceLine);
        container.ReceivePayment.Lines.Add(deposit);

        Assert.True(service.ProcessContainerRecPayment(container, out IReceivePaymentContainerResultWithValidation _));

        Assert.Equal((0m, 30m), (invoice.GetBalanceDue(), order.PaidToDate.Value));
        // Duplicates are allowed for this import, and customers are identified by last and first
        // name.
        var again = file.Service<IReceivePaymentImportService>().Import(file, ImportExportFile.Tab(
            "{}", "LastName\tEventId\tAccountId\tInvoiceNo\tAmount", "Acme Pty Ltd\tCR2\t11110\tINV8101\t10.00"), DuplicateCheckMode.AllowDuplicates, IdentifyBy.LastNameFirstName);
        // The warning is searched for among the validation results of every row returned.
        Assert.Contains(again.SelectMany(r => r.ValidationResults), v => v.Code == VALNEVIK.Huxley.API.ValidationCodes.WarningAmountAppliedExceedsBalanceDue);
    }

    /// <summary>
    /// The number offered follows the last saved slip: 00000001 on an empty file and 00000002 after
    /// saving that slip.
    /// </summary>
    [Fact]
    public void ActivitySlipContainerOffersTheNumberAfterTheLastSlipSaved()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IActivitySlipContainerService>();
        var container = service.GetNewContainer();
        Assert.Equal("00000001", container.NextEventId);
        container.ActivitySlip.Identifier = container.NextEventId;

        Assert.True(service.ProcessContainer(container, out _));

        Assert.Equal("00000002", service.GetNewContainer().NextEventId);
    }

    /// <summary>
    /// The register shows only the open order, not the closed one. Converting the foreign-currency
    /// order to an invoice takes its 80 deposit as the local total paid towards it, with no
    /// discount lines.
    /// </summary>
    [Fact]
    public void InvoiceMadeFromAForeignCurrencyOrderTakesItsDepositAndClosedOrdersLeaveTheRegister()
    {
        var file = TestCompanyFile.Open();
        var customer = file.Stored<ICard>();
        var converted = file.Stored<ISaleOrder>();
        (converted.CardId, converted.Status) = (customer.Id, SaleOrderStatus.Closed);
        var order = file.New<ISaleOrder>();
        (order.EventId, order.CardId, order.ForeignCurrencyId) = ("00000077", customer.Id, file.Stored<ICurrency>().Id);
        var line = file.New<ISaleOrderItemLine>();
        (line.UnitCount, line.Amount.Value) = (2m, 300m);
        order.Lines.Add(line);
        file.Stored(order);
        var deposit = file.New<IReceivePaymentEvent>();
        var toOrder = file.New<IReceivePaymentToSaleOrderLine>();
        (toOrder.SaleOrderId, toOrder.Amount.Value) = (order.Id, 80m);
        deposit.Lines.Add(toOrder);
        file.Stored(deposit);

        // The register is read before the conversion, and the conversion is by the order's Id.
        var registers = file.Service<ISalesRegisterContainerService>().GetAllSaleRegisterSummary(null, customer.Id, null, null).ObjectContainer.SaleRegisters;
        var reset = new SaleEventResetParameters { LoadingAction = SaleEventContainerLoadingAction.ConvertFromSalesOrder, SaleId = order.Id };
        var container = (ISaleEventContainer)file.Service<ISaleContainerService>().GetCompositeObjectNewSaleEventContainer(null, reset).ObjectContainer;

        Assert.Equal(new[] { order.Id }, registers.Select(r => r.Id));
        // TotalPaymentTowardsOrderInLocal equals the 80 deposited against the order, and
        // DiscountLinesTotal is 0.
        Assert.Equal((order, 80m, 0m), (container.ConvertedSaleOrder, container.TotalPaymentTowardsOrderInLocal, container.DiscountLinesTotal));
    }
}
