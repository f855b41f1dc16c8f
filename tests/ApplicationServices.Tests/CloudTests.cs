/*
 * Exercises the company file's online services end to end: each test opens a fresh company file,
 * points its configuration settings at a local server object or relies on the recorded
 * online-stack calls, runs one service, and asserts both the service's result and what the server
 * received. SignedIn, Settings and New are the shared helpers: SignedIn fills in the sign-in and
 * IDAM settings that the token-based services read, Settings exposes the writable configuration,
 * and New creates an entity and fills it in one expression. Server objects are created with using
 * so each test disposes of its own. The nested OnlinePayment class assembles the bill and employee
 * payment data that the payment test sends.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.ApplicationServices.CloudQueue;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent;
using VALNEVIK.Huxley.API.ApplicationServices.Notification;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Entities.Notification;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.Flare;
using VALNEVIK.Huxley.API.Services.InvoiceFinance;
using VALNEVIK.Huxley.ApplicationServices.BASLink;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;
using VALNEVIK.Huxley.ReplacementServers;
using VALNEVIK.Huxley.Services.API.Entities;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.Utilities.AzureQueue;
using Xunit;

namespace ApplicationServices.Tests;

/// <summary>The online services, each service run against the replacement of the server it talks to.</summary>
[Collection("Online services")]
public class CloudTests
{
    /// <summary>A company file whose application signs in to the online services (the sign-in stand-in gives a token for a known client).</summary>
    internal static CompanyFile SignedIn(ProductCode productCode = ProductCode.Accounting, ComplianceRegion region = ComplianceRegion.Australia)
    {
        // Each call opens its own company file; the two-file tests below call this twice and
        // expect the files' requests to be told apart.
        var file = TestCompanyFile.Open(productCode, region);
        // The values below are fixed test values; the IDAM host is the issuer that
        // OnlinePayment.Process later puts into its session token, with a trailing slash added.
        var settings = Settings(file);
        settings.ValnevikIdDomain = "id.valnevik.test";
        settings.HuxleyServerValnevikIdClientId = "huxley-server";
        settings.HuxleyServerValnevikIdClientSecret = "secret";
        settings.FlareOnboardingServiceResourceId = "flare-onboarding";
        // Cast to the concrete settings type to set the host and the secondary client; an explicit
        // cast throws InvalidCastException if another type is held.
        var idam = (IdamConfigurationSettings)settings.IdamConfigurationSettings;
        idam.AuthorizationServerHost = "https://idam.test";
        idam.SecondaryClientId = "huxley-secondary";
        idam.SecondaryClientSecret = "secret";
        return file;
    }

    /// <summary>The certificate the company's e-invoicing client shows the access point.</summary>
    internal static readonly X509Certificate2 ClientCertificate = ReplacementServer.CreateCertificate("CN=Acme");

    /// <summary>
    /// Casts the application's settings to the concrete ConfigurationSettings so tests can assign
    /// service URLs and queue names; every test that points a service at a local server goes
    /// through this.
    /// </summary>
    internal static ConfigurationSettings Settings(CompanyFile file)
    {
        return (ConfigurationSettings)file.Application.ConfigurationSettings;
    }

    /// <summary>
    /// Creates the entity through GenericEntity.Create and runs fill on it before returning it, so
    /// entities can be built and filled inside a single expression, including nested ones such as a
    /// line's tax transaction.
    /// </summary>
    internal static T New<T>(Action<T> fill)
    {
        var item = GenericEntity.Create<T>();
        fill(item);
        return item;
    }

    /// <summary>
    /// The user token and user id match those passed to the status, cancel and benefits calls in
    /// the tests; only the employee id, email and first name vary between callers.
    /// </summary>
    internal static IEmployeeDetailReviewAndSendInvitationContainer Invitation(int employeeId, string email, string firstName = "Ada")
    {
        return New<IEmployeeDetailReviewAndSendInvitationContainer>(c =>
        {
            c.EmployeeId = employeeId;
            c.FirstName = firstName;
            c.FamilyName = "Lovelace";
            c.EmailAddress = email;
            c.MobilePhone = "0412 345 678";
            c.UserToken = "user-token";
            c.UserId = "user-1";
            c.IsBenefitEnabled = true;
        });
    }

    /// <summary>
    /// The base URL and registration path come from the given access point, its certificate
    /// thumbprint is the only trusted one, and the shared ClientCertificate is presented; each call
    /// gets a new BusinessFileGuid.
    /// </summary>
    internal static EInvoiceRegistrationContainer Registration(EInvoiceAccessPoint accessPoint, string abn)
    {
        return new EInvoiceRegistrationContainer
        {
            APPEinvoiceApiUrlBase = accessPoint.Url,
            APPEinvoiceRegistrationApiUrlPath = EInvoiceAccessPoint.RegistrationPath,
            BusinessFileGuid = Guid.NewGuid(),
            BusinessName = "Acme Pty Ltd",
            Abn = abn,
            CountryCode = "AU",
            Location = new Location { State = "VIC", Postcode = "3000" },
            ClientCertificate = ClientCertificate,
            TrustedAPPThumbprints = new[] { accessPoint.CertificateThumbprint }
        };
    }

    [Fact]
    public void EInvoiceRegistrationIsPostedToTheAccessPointAndKeptInThePreferences()
    {
        using var accessPoint = new EInvoiceAccessPoint();
        var file = TestCompanyFile.Open();

        // The API key is passed beside the container and is expected to end up in the
        // EInvoiceAPPInfo company preference, read back below through the internal preferences
        // interface.
        var result = file.Service<IEInvoiceContainerService>().SendEInvoiceRegistration(Registration(accessPoint, "53004085616"), "api-key-1");

        // result.Context is the assertion message, so a failure shows the service's own
        // explanation.
        Assert.True(result.IsSuccessful, result.Context);
        // The access point keeps each posted registration as a keyed document; Single also proves
        // there was exactly one post.
        Assert.Equal("53004085616", (string)Assert.Single(accessPoint.Registrations)["Abn"]);
        Assert.Equal("api-key-1", ((IIntCompanyPreferences)file.Service<ICompanyPreferencesService>().GetPreferences()).EInvoiceAPPInfo);
    }

    [Fact]
    public void EInvoiceOfAStoredSaleReachesTheAccessPointFromTheFileItsLicenceNames()
    {
        using var accessPoint = new EInvoiceAccessPoint();
        // The buyer's ABN is registered from a separately opened file; the file that sends the
        // invoice is opened afterwards and never registers itself.
        TestCompanyFile.Open().Service<IEInvoiceContainerService>().SendEInvoiceRegistration(Registration(accessPoint, "51824753556"), "api-key-2");
        var file = TestCompanyFile.Open();
        file.Company.CompanyName = "Acme Pty Ltd";
        file.Company.ABN = "53004085616";
        // The GST code with a rate of 10 is stored first so each line's tax transaction can refer
        // to its id.
        var gst = file.Stored(New<ITaxCode>(t => { t.Code = "GST"; t.Rate = 10; }));
        var customer = file.Service<ICardService>().GetNewCustomer();
        customer.CompanyName = "Clearwater Pty Ltd";
        customer.UID = Guid.NewGuid();
        customer.SellingDetails.ABN.Number = "51824753556";
        customer.Addresses.Add(1, new AddressVO { Street = "2 Bay Rd", Country = "Australia" });
        file.Stored<ICard>(customer);
        var sale = file.Stored(New<ISaleEvent>(s => { s.EventId = "00000042"; s.UID = Guid.NewGuid(); s.CardId = customer.Id; s.DateOccurred = new DateTime(2026, 3, 2); s.DueDate = new DateTime(2026, 4, 1); }));
        foreach (var (description, amount) in new[] { ("Design", 100m), ("Printing", 50m) })
        {
            // Each line's tax is set by hand to a tenth of its amount: 100 gives 10 and 50 gives
            // 5, which add up to the 15 set on the sale below.
            var line = New<ISaleEventLine>(l => { l.Description = description; l.TaxTransaction = New<ITaxTransaction>(t => t.TaxCodeId = gst.Id); });
            line.Amount.Value = amount;
            line.TaxTransaction.EffectiveTaxAmount.Value = amount / 10;
            sale.Lines.Add(line);
        }
        // Sale totals are set directly rather than worked out: 150 of lines and 15 of tax, which
        // the invoice is asserted to carry as a total of 165, the two added together.
        sale.Amount.Value = 150m;
        sale.EffectiveTaxAmount.Value = 15m;

        var result = file.Service<IEInvoiceContainerService>().SendEInvoice(new EInvoiceContainer
        {
            SaleEventId = sale.Id,
            APPEinvoiceApiUrlBase = accessPoint.Url,
            APPEinvoiceSendApiUrlPath = EInvoiceAccessPoint.SendPath,
            APPDevKey = "dev-key",
            ClientCertificate = ClientCertificate,
            TrustedAPPThumbprints = new[] { accessPoint.CertificateThumbprint }
        });

        Assert.Equal((SendEInvoiceResultCodes.Success, null), (result.ResultCode, result.Context));
        var invoice = Assert.Single(accessPoint.Invoices);
        // The seller ID is the sending file's CloudDataFileGuid; the seller ABN comes from the
        // company record and the buyer ABN from the customer's selling details.
        Assert.Equal((file.CloudDataFileGuid, "53004085616", "51824753556"), ((Guid)invoice["SellerDetails"]["ID"], (string)invoice["SellerDetails"]["ABN"], (string)invoice["BuyerDetails"]["ABN"]));
        // Lines keep their order, and each carries its tax code's Code and its amount before tax
        // as Total.
        Assert.Equal(new[] { ("Design", "GST", 100m), ("Printing", "GST", 50m) }, invoice["Lines"].Select(l => ((string)l["Description"], (string)l["TaxCode"], (decimal)l["Total"])));
        Assert.Equal(("00000042", 165m, 15m), ((string)invoice["InvoiceNumber"], (decimal)invoice["TotalAmount"], (decimal)invoice["TotalTax"]));
    }

    [Fact]
    public void EInvoiceRejectionFromARegisteredBusinessReachesTheAccessPoint()
    {
        using var accessPoint = new EInvoiceAccessPoint();
        var service = TestCompanyFile.Open().Service<IEInvoiceContainerService>();
        // The business number used for the rejection is the one registered just before through the
        // same service.
        service.SendEInvoiceRegistration(Registration(accessPoint, "53004085616"), "api-key-1");

        var result = service.RejectEInvoice(new EInvoiceRespondContainer
        {
            BusinessNumber = "53004085616",
            InvoiceNumber = "INV-7",
            StatusCode = "RE",
            ResponseCode = "PRI",
            ResponseReason = "Prices incorrect",
            APPEinvoiceApiUrlBase = accessPoint.Url,
            APPEinvoiceRespondApiUrlPath = EInvoiceAccessPoint.RespondPath,
            ClientCertificate = ClientCertificate,
            TrustedAPPThumbprints = new[] { accessPoint.CertificateThumbprint }
        });

        Assert.Equal((SendEInvoiceResultCodes.Success, null), (result.ResultCode, result.Context));
        var response = Assert.Single(accessPoint.Responses);
        // The ABN, invoice number, status code and response code are passed through unchanged; the
        // reason text is not checked.
        Assert.Equal(("53004085616", "INV-7", "RE", "PRI"), ((string)response["ABN"], (string)response["InvoiceNumber"], (string)response["StatusCode"], (string)response["ResponseCode"]));
    }

    [Fact]
    public void EmployeeSelfOnboardingSendsTheInviteAndReportsItsStatus()
    {
        using var flare = new FlareOnboardingServer();
        var file = SignedIn();
        // The onboarding URL is set after SignedIn and before the service is fetched from the
        // file.
        Settings(file).FlareOnboardingServiceUrl = flare.Url;
        var service = file.Service<IEmployeeSelfOnboardingContainerService>();

        var sent = service.ReviewAndSendInvitation(Invitation(7, "ada@example.com"));
        // The status is asked for with the same employee id, user token and user id that the
        // invitation carried.
        var status = service.RetrieveOnboardingInviteStatus(new EmployeeSelfOnboardedContainer { EmployeeId = 7, UserToken = "user-token", UserId = "user-1" });

        Assert.Equal((true, 7), (sent.Success, sent.EmployeeId));
        Assert.Equal(("Ada", "ada@example.com"), (Assert.Single(flare.Invites).FirstName, flare.Invites.Single().EmailAddress));
        Assert.Equal((true, FlareOnboardingInviteStatus.User_Invited), (status.Success, status.InviteStatus));
    }

    [Fact]
    public void EmployeeSelfOnboardingOfTwoCompanyFilesKeepsEachFilesInvites()
    {
        using var flare = new FlareOnboardingServer();
        // Both files share one onboarding server, and each gets its own service over its own file.
        var services = new[] { SignedIn(), SignedIn() }.Select(f => { Settings(f).FlareOnboardingServiceUrl = flare.Url; return f.Service<IEmployeeSelfOnboardingContainerService>(); }).ToList();
        var employee7 = new EmployeeSelfOnboardedContainer { EmployeeId = 7, UserToken = "user-token", UserId = "user-1" };

        // Both files invite employee 7 with the same email, and both sends are expected to
        // succeed.
        var sent = services.Select(s => s.ReviewAndSendInvitation(Invitation(7, "ada@example.com")).Success).ToList();
        var invite = services[0].RetrieveOnboardingInvite(employee7);
        // Only the first file's invite is fetched and then cancelled, using its ProfileId and
        // InstanceId; InstanceId.Value throws if the fetched invite has no instance.
        var cancelled = services[0].CancelInvite(new EmployeeSelfOnboardedInviteContainer { ProfileId = invite.ProfileId, InstanceId = invite.InstanceId.Value, UserToken = "user-token", UserId = "user-1" });

        Assert.Equal(new[] { true, true }, sent);
        Assert.True(cancelled.Success);
        // After the cancel, the status fails only for the first file and the server still holds
        // one invite, the second file's, so invites are kept per file even for the same employee
        // id.
        Assert.Equal(new[] { false, true }, services.Select(s => s.RetrieveOnboardingInviteStatus(employee7).Success));
        Assert.Single(flare.Invites);
    }

    [Fact]
    public void EmployeeBenefitsReportTheConsentAndTheEmployeesToCheck()
    {
        using var flare = new FlareOnboardingServer();
        var file = SignedIn();
        Settings(file).FlareOnboardingServiceUrl = flare.Url;
        var onboarding = file.Service<IEmployeeSelfOnboardingContainerService>();
        onboarding.ReviewAndSendInvitation(Invitation(7, "ada@example.com"));
        // The two invites differ only in the case of the email's local part and in the first name;
        // the check expects them reported as duplicates, so the comparison ignores case.
        onboarding.ReviewAndSendInvitation(Invitation(8, "ADA@example.com", "Augusta"));
        var benefits = file.Service<IEmployeeBenefitsService>();

        var consent = benefits.GetEmployeeBenefitsConsentState("user-token", "user-1");
        var check = benefits.GetEmployeeBenefitsEmployeeCheck("user-token", "user-1");

        Assert.Equal((true, true), (consent.BenefitsEnabled, consent.Success));
        // DuplicateEmails is a list of dictionaries keyed by the employee id as text; flattening
        // the keys gives 7 and 8, the two employees sharing an address.
        Assert.Equal(new[] { "7", "8" }, check.DuplicateEmails.SelectMany(d => d.Keys));
        Assert.Empty(check.InvalidEmails);
    }

    [Fact]
    public void InvoiceFinanceAnswersEachBusinessesEligibility()
    {
        using var finance = new InvoiceFinanceServer();
        var files = new[] { SignedIn(), SignedIn() };
        var services = files.Select(f => { Settings(f).InvoiceFinanceApi = finance.Url; return f.Service<IInvoiceFinanceService>(); }).ToList();

        var before = services[0].GetInvoiceFinancialState("user-token", "user-1");
        // Only the first file's CloudDataFileGuid is offered, between the first query and the
        // second round of queries.
        finance.Offer(files[0].CloudDataFileGuid.ToString());
        var after = services.Select(s => s.GetInvoiceFinancialState("user-token", "user-1")).ToList();

        Assert.Equal((false, "The business is not eligible for invoice finance."), (before.Eligible, before.Message));
        // The redirect link is built from the server URL, then /apply/, then the offered file's
        // guid.
        Assert.Equal((true, finance.Url + "/apply/" + files[0].CloudDataFileGuid), (after[0].Eligible, after[0].RedirectLink));
        // The second file was never offered, so it stays ineligible and gets no link.
        Assert.Equal((false, null), (after[1].Eligible, after[1].RedirectLink));
    }

    [Fact]
    public void OnlinePaymentPostsTheBatchOfTheBillsPaidAndReturnsItsLink()
    {
        using var purplePay = new PurplePayServer();
        // The default OnlinePayment pays one bill of 150.25 to the supplier from an Australian
        // file.
        var payment = new OnlinePayment(purplePay);

        var response = payment.Process();

        var batch = Assert.Single(purplePay.Batches);
        var line = Assert.Single(batch["Lines"]);
        // A created batch is answered with a link built from the server URL, the file's guid and
        // the batch number, here 1 for the first batch.
        Assert.Equal((HttpStatusCode.Created, purplePay.Url + "/company/" + payment.File.CloudDataFileGuid + "/batch/1"), (response.StatusCode, response.BatchUrl));
        // Amounts reach the batch multiplied by 100, so 150.25 becomes 15025; the Bsb field
        // carries the bank number set on the supplier's card.
        Assert.Equal(("Paper Supplies", 15025m, "063-001"), ((string)line["PayeeName"], (decimal)line["Amount"], (string)line["Bsb"]));
        Assert.Equal(15025m, (decimal)batch["Amount"]);
        // A second payment, from a payroll-region file, adds 80 of employee pay; its batch is the
        // last one posted, with the bill line first and the pay line, 8000, after it.
        var payroll = new OnlinePayment(purplePay, ComplianceRegion.AustralianPayroll);
        payroll.AddEmployeePay(80m);
        Assert.Equal(HttpStatusCode.Created, payroll.Process().StatusCode);
        Assert.Equal(new[] { ("Paper Supplies", 15025m), ("Ada Lovelace", 8000m) }, purplePay.Batches.Last()["Lines"].Select(l => ((string)l["PayeeName"], (decimal)l["Amount"])));
    }

    /// <summary>A bill of 150.25 owed to a supplier with bank details, paid online from a bank account with a session token of the IDAM sign-in.</summary>
    internal sealed class OnlinePayment
    {
        /// <summary>
        /// The signed-in file that every record is stored in; its settings point at the payment
        /// server.
        /// </summary>
        private readonly CompanyFile _file;
        /// <summary>
        /// The cash payment being built; it is never stored, and Process hands this in-memory item
        /// to the service.
        /// </summary>
        private readonly ICashPaymentEvent _payment;

        public CompanyFile File => _file;

        public OnlinePayment(PurplePayServer server, ComplianceRegion region = ComplianceRegion.Australia, decimal owed = 150.25m)
        {
            _file = SignedIn(region: region);
            Settings(_file).PurplePayApi = server.Url;
            // The account is created as the ISAPIAccount entity type and stored as an IAccount;
            // its banking details carry the trading name.
            var account = _file.Stored<IAccount>(GenericEntity.Create<ISAPIAccount>());
            account.BankingDetails.CompanyTradingName = "Acme Pty Ltd";
            var supplier = _file.Service<ICardService>().GetNewSupplier();
            supplier.Type = CardType.Supplier;
            supplier.CompanyName = "Paper Supplies";
            supplier.PaymentDetails.BankDetails.AccountName = "Paper Supplies";
            supplier.PaymentDetails.BankDetails.AccountNumber = "98765432";
            supplier.PaymentDetails.BankDetails.BankNumber = "063-001";
            _file.Stored<ICard>(supplier);
            // The bill links the paying account and the supplier, while the amount owed is held on
            // a separate journal transaction whose EventId is the bill's id, with one credit line
            // on the account.
            var bill = _file.Stored(New<IPayBillEvent>(b => { b.AccountId = account.Id; b.CardId = supplier.Id; }));
            var journal = _file.New<IJournalTransaction>();
            journal.EventId = bill.Id;
            journal.JournalLines.Add(New<IJournalLine>(l => { l.AccountId = account.Id; l.IsCredit = true; l.Amount.Value = owed; }));
            _file.Stored(journal);
            var payments = _file.Service<ICashPaymentService>();
            // The payment draws on the same account, with the amount owed and a reference, and
            // gets one electronic payment line that settles the bill in full.
            _payment = payments.GetNewItem();
            _payment.AccountId = account.Id;
            _payment.Text01 = "REF-1";
            _payment.Amount.Value = owed;
            var paymentLine = payments.GetNewElectronicPaymentFromPayBillLine();
            paymentLine.PayBillEventId = bill.Id;
            paymentLine.Amount.Value = owed;
            _payment.Lines.Add(paymentLine);
        }

        /// <summary>Adds the electronic pay of employees, recorded with no card, paid in full to one bank account.</summary>
        public void AddEmployeePay(decimal amount)
        {
            // The employee payment uses the payment's own account and the electronic payment
            // method.
            var pay = _file.Stored(New<IEmployeePaymentEvent>(p => { p.AccountId = _payment.AccountId; p.PaymentMethod = PaymentMethodEmployee.ElectronicPayment; }));
            var bank = _file.Service<ICardService>().GetNewEmployeePayAllocation();
            (bank.AllocationType, bank.AllocationAmount) = (AllocationType.Percentage, 100m);
            (bank.BankingDetails.AccountName, bank.BankingDetails.AccountNumber, bank.BankingDetails.BankNumber) = ("Ada Lovelace", "11112222", "062-000");
            // A single allocation under key 1 sends 100 percent of the pay to one bank account.
            pay.EmployeePaymentEventAllocations[1] = bank;
            // The amount is recorded the same way as the bill's: a journal transaction tied to the
            // pay event with one credit line on the account.
            var journal = _file.New<IJournalTransaction>();
            journal.EventId = pay.Id;
            journal.JournalLines.Add(New<IJournalLine>(l => { l.AccountId = _payment.AccountId; l.IsCredit = true; l.Amount.Value = amount; }));
            _file.Stored(journal);
            var line = _file.Service<ICashPaymentService>().GetNewElectronicPaymentFromEmployeePaymentLine();
            (line.EmployeePaymentEventId, line.Amount.Value) = (pay.Id, amount);
            _payment.Lines.Add(line);
            // The new line and the payment total both grow by amount, so the default 150.25 bill
            // plus 80 of pay totals 230.25; call this before Process.
            _payment.Amount.Value += amount;
        }

        public PurplePayResponse Process()
        {
            // Builds an unsigned JWT whose issuer is the IDAM host set in SignedIn, with a
            // trailing slash, and whose audience is huxley; no further claims are added.
            var sessionToken = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken("https://idam.test/", "huxley"));
            // The payment date passed is today's date, and the last argument is the current time.
            return _file.Service<IPrepareElectronicPaymentsContainerService>().OnlineProcess(sessionToken, _payment, DateTime.Today, DateTime.Now);
        }
    }

    [Fact]
    public void BASLinkContainerWorksOutTheReportingPeriodsAndRunsTheirReports()
    {
        var file = TestCompanyFile.Open();
        // With the fiscal year ending in month 6, March 2026 falls in the January to March quarter
        // of the year ending June 2026.
        file.AccountingProperties.LastFiscalMonth = 6;
        var options = New<IBASLinkOptions>(o =>
        {
            o.ReportingMonth = 3;
            o.ReportingYear = 2026;
            o.GSTReportingFreq = BASGSTReportinFreq.Every1Month;
            o.PAYGWithholdingFreq = BASPAYGWithholdingFreq.EveryQuarterly;
            o.PAYGInstallmentRepFreq = BASPAYGInstallmentRepFreq.Quarterly;
        });

        var container = file.Service<IBASLinkContainerService>().GetRequiredData(options, -1);

        // The report date is the last day of the reporting month.
        Assert.Equal(new DateTime(2026, 3, 31), container.ReportDate);
        // Monthly GST starts its period on 1 March, while the WetLct period starts on 1 January,
        // the quarter's start.
        Assert.Equal((new DateTime(2026, 3, 1), new DateTime(2026, 1, 1)), (container.GSTFromDate.Value, container.WetLctFromDate.Value));
        // Quarterly withholding and account activity also start at the quarter's first day, 1
        // January.
        Assert.Equal((new DateTime(2026, 1, 1), new DateTime(2026, 1, 1)), (container.WithholdingFromDate.Value, container.AccountActivityFromDate.Value));
        // For these options the D0 and D2 reports are built and D4 is not.
        Assert.NotNull(container.D0GSTReport);
        Assert.NotNull(container.D2PayrollCategoriesReport);
        Assert.Null(container.D4GSTReport);
    }

    [Fact]
    public void BASLinkServiceWritesTheBASLinkFileOfTheCompanyAndItsTaxCodes()
    {
        var file = TestCompanyFile.Open(ProductCode.Premier);
        file.AccountingProperties.LastFiscalMonth = 6;
        file.Company.CompanyName = "Acme Pty Ltd";
        file.Company.ABN = "53 004 085 616";
        file.Company.ABNBranch = "001";
        file.Company.Address = "1 Main St\r\nMelbourne VIC 3000";
        file.Stored(New<ITaxCode>(t => { t.Code = "GST"; t.Description = "Goods and services tax"; t.CodeType = TaxCodeType.GSTVAT; t.Rate = 10; }));
        // Two tax codes are stored, but the output is expected to hold a single D5 line, the GST
        // one; the exempt code adds none.
        file.Stored(New<ITaxCode>(t => { t.Code = "EXP"; t.CodeType = TaxCodeType.Exempt; }));
        var options = New<IBASLinkOptions>(o =>
        {
            o.ReportingMonth = 3;
            o.ReportingYear = 2026;
            o.GSTReportingFreq = BASGSTReportinFreq.Monthly;
            o.GSTAccountingBasis = BASAccountingBasis.Cash;
            o.PAYGWithholdingFreq = BASPAYGWithholdingFreq.Never;
            o.PAYGInstallmentRepFreq = BASPAYGInstallmentRepFreq.Never;
        });
        var service = file.Service<IBASLinkService>();
        var steps = new List<int>();
        // Records each progress event's Step; the export is expected to report steps 1 to 13 in
        // order.
        service.BASLinkExportProgress += (sender, e) => steps.Add(e.Step);

        var stream = new MemoryStream();
        // Writes into the MemoryStream, which is read back whole with ToArray, so the stream's
        // position after writing does not matter.
        service.CreateBASLinkFile(options, -1, null, stream);

        // The output is UTF-8 text with CRLF line ends and tab-separated fields; empty lines are
        // dropped before indexing.
        var lines = Encoding.UTF8.GetString(stream.ToArray()).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(Enumerable.Range(1, 13), steps);
        Assert.StartsWith("H0\tVALNEVIK BASLink V5.0.0\tPREMIER\t", lines[0]);
        // H1 carries the name, the ABN with its spaces, the branch, the period's end date as
        // dd/MM/yyyy, the fiscal year's last month by name (6 gives June), and the company address
        // split at its CRLF into two fields.
        Assert.Equal("H1\tAcme Pty Ltd\t53 004 085 616\t001\t31/03/2026\tJune\tBAS\tPOST\t\t1 Main St\tMelbourne VIC 3000", lines[1]);
        Assert.Equal("H2\tMONTHLY\tCASH\tDERIVED FROM ACCOUNTS\tFALSE\t0.000\t0.000\t1\t0\tFALSE", lines[2]);
        // The three lines after H2 are H3, H4 and H7, so no H5 or H6 line is written for these
        // options.
        Assert.Equal(new[] { "H3\tNEVER\tCASH", "H4\tNEVER\tCASH\t1\t0.00\t0", "H7\tNEVER\t0" }, lines.Skip(3).Take(3));
        // With no sales, the GST line shows its rate to four places and zero in every amount.
        Assert.Equal("D5\tGST\tGoods and services tax\tGoods & Services Tax\t\t\t10.0000\t0.00\t0.00\t0.00\t0.00", Assert.Single(lines.Where(l => l.StartsWith("D5"))));
    }

    [Fact]
    public void BASLinkFileReportsTheSalesOfTheMonthUnderTheirTaxCode()
    {
        var file = TestCompanyFile.Open(ProductCode.Premier);
        file.AccountingProperties.LastFiscalMonth = 6;
        file.Company.ABN = "53 004 085 616";
        var gst = file.Stored(New<ITaxCode>(t => { t.Code = "GST"; t.Description = "Goods and services tax"; t.CodeType = TaxCodeType.GSTVAT; t.Rate = 10; }));
        var sales = file.Service<IIntSaleEventService>();
        // Sales on 2 and 31 March fall in the March period and the one on 1 April does not, so
        // both ends of the month are tested.
        foreach (var (day, amount) in new[] { (new DateTime(2026, 3, 2), 100m), (new DateTime(2026, 3, 31), 200m), (new DateTime(2026, 4, 1), 400m) })
        {
            var sale = sales.GetNewItem();
            sale.DateOccurred = day;
            var line = file.New<ISaleEventLine>();
            line.Amount.Value = amount;
            sale.Lines.Add(line);
            sales.SetTax(sale, 0, gst);
            (sale.Amount.Value, sale.EffectiveTaxAmount.Value) = (amount, line.TaxTransaction.EffectiveTaxAmount.Value);
            // Each sale is inserted through the sale service rather than stored directly.
            sales.InsertItem(sale);
        }
        var options = New<IBASLinkOptions>(o =>
        {
            (o.ReportingMonth, o.ReportingYear, o.GSTReportingFreq, o.GSTAccountingBasis) = (3, 2026, BASGSTReportinFreq.Monthly, BASAccountingBasis.Accrual);
            (o.PAYGWithholdingFreq, o.PAYGInstallmentRepFreq) = (BASPAYGWithholdingFreq.Never, BASPAYGInstallmentRepFreq.Quarterly);
        });
        // The accounts are stored before the file is written, so they appear among the D3 lines.
        file.Stored(New<IAccount>(a => (a.Identifier, a.AccountName, a.AccountType, a.IsPostable) = ("1-1200", "Deposits", AccountType.Asset, true)));
        file.Stored(New<IAccount>(a => (a.Identifier, a.AccountName, a.AccountType, a.IsPostable) = ("6-1000", "Rent", AccountType.Expense, true)));

        var stream = new MemoryStream();
        file.Service<IBASLinkService>().CreateBASLinkFile(options, -1, null, stream);

        // D3, at the quarter's end: the accounts in tax return line order, expenses before assets.
        Assert.Equal(new[] { "D3\t6-1000\tRent\t0.00", "D3\t1-1200\tDeposits\t0.00" }, Encoding.UTF8.GetString(stream.ToArray()).Split("\r\n").Where(l => l.StartsWith("D3")));
        // G1, March's sales of 330 with their tax: a sale value of 300 and 30 of tax collected at 10%.
        var lines = Encoding.UTF8.GetString(stream.ToArray()).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
        // The April sale's 400 is absent from every figure on the line.
        Assert.Equal("D0\tGST\tGoods and services tax\tGoods & Services Tax\t\t\t10.0000\t300.00\t0.00\t30.00\t0.00", Assert.Single(lines.Where(l => l.StartsWith("D0"))));
    }

    [Fact]
    public void CustomEmailContentFillsTheInvoiceEmailFromTheSaleAndItsCustomer()
    {
        var file = TestCompanyFile.Open();
        file.Company.CompanyName = "Acme Pty Ltd";
        var preferences = (IIntCompanyPreferences)file.Service<ICompanyPreferencesService>().GetPreferences();
        preferences.DefaultSaleInvoiceEmailSubject = "Invoice {{invoice_number}} from {{your_business_name}}";
        // The body ends with the quote_number placeholder, which the expected body shows replaced
        // by nothing for a sale.
        preferences.DefaultSaleInvoiceEmailBody = "Hi {{customer_first_name}}, your order {{purchase_order}} is due {{invoice_due_date}}.{{quote_number}}";
        var customer = file.Service<ICardService>().GetNewCustomer();
        customer.Type = CardType.Customer;
        // Name2 is the value that fills customer_first_name, going by the expected body.
        customer.Name2 = "Grace";
        customer.Name = "Hopper";
        file.Stored<ICard>(customer);
        // ReferenceForCard fills purchase_order, and the due date is rendered as dd/MM/yyyy.
        var sale = file.Stored(New<ISaleEvent>(s => { s.EventId = "00000042"; s.CardId = customer.Id; s.ReferenceForCard = "PO-9"; s.DueDate = new DateTime(2026, 4, 30); }));

        var content = file.Service<ICustomEmailContentService>().GetCustomEmailContent(EmailType.NewInvoiceEmail, sale.Id);

        Assert.Equal("Invoice 00000042 from Acme Pty Ltd", content.Subject);
        Assert.Equal("Hi Grace, your order PO-9 is due 30/04/2026.", content.Body);
    }

    [Fact]
    public void NotificationToTwoRecipientsIsHandedOnToTheNewStackAsACopy()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<INotificationContainerService>();
        var recipients = new[] { "ada@example.com", "grace@example.com" }.Select(e => New<IEmailRecipient>(r => r.ToEmail = e)).ToList();
        // Written with its full namespace to choose between the two imported Notification
        // namespaces.
        var container = new VALNEVIK.Huxley.ApplicationServices.Notification.NotificationContainer
        {
            NotificationDetails = new List<INotificationDetails>
            {
                New<INotificationDetails>(d => { d.ResourceType = NotificationResourceType.Invoice; d.EmailMessage = New<IEmailMessage>(m => { m.Subject = "Invoice 00000042"; m.To = recipients; }); })
            }
        };

        service.SendNotification(container);

        // RunNewStack records each online-stack call of a file as a name paired with its
        // arguments; index 1 is the argument checked here.
        var call = Assert.Single(RunNewStack.CallsFor(file));
        var handedOn = Assert.IsAssignableFrom<INotificationContainer>(call.Value[1]);
        Assert.Equal("InvokeSendNotification", call.Key);
        // NotSame shows the service hands on a copy rather than the container it was given, while
        // the recipients still come through in their order.
        Assert.NotSame(container, handedOn);
        Assert.Equal(new[] { "ada@example.com", "grace@example.com" }, Assert.Single(handedOn.NotificationDetails).EmailMessage.To.Select(r => r.ToEmail));
    }

    [Fact]
    public void AuditNotificationGoesOnTheQueueTheSettingsName()
    {
        var file = TestCompanyFile.Open();
        Settings(file).AuditNotificationServiceBusQueueConnectionString = "Endpoint=sb://audit.test/";
        // A new guid in the queue name gives each run a queue of its own, so messages left by
        // earlier runs cannot be received.
        Settings(file).AuditNotificationServiceBusQueueName = "audit-" + Guid.NewGuid();

        file.Service<IAuditNotificationQueueService>().EnqueueMessage("{\"card\":7}");

        // A second provider over the same name and connection string reads the message back; the
        // null read after it shows exactly one was queued.
        var queue = new ServiceBusQueueProvider(Settings(file).AuditNotificationServiceBusQueueName, "Endpoint=sb://audit.test/");
        Assert.Equal("{\"card\":7}", queue.ReceiveMessage());
        Assert.Null(queue.ReceiveMessage());
    }

    [Fact]
    public void AttachmentContainerListsTheDocumentsOfARecordFromTheOnlineStore()
    {
        var file = TestCompanyFile.Open();
        var relationship = new AttachmentRelationship { Key = "SaleUID", Value = Guid.NewGuid().ToString() };

        // With no documents stored for the new sale guid, the container comes back empty and
        // without the metadata error flag.
        var container = file.Service<IAttachmentContainerService>().Documents(null, relationship).ObjectContainer;

        Assert.Empty(container.Documents);
        Assert.False(container.ErrorGettingDocumentMetadata);
        // Contains allows other recorded calls besides the documents call, which must carry the
        // relationship handed in.
        Assert.Contains(RunNewStack.CallsFor(file), c => c.Key == "InvokeDocuments" && c.Value[1] == relationship);
    }

    [Fact]
    public void FeatureToggleAsksTheOnlineStackForTheFeaturesSettings()
    {
        var file = TestCompanyFile.Open();
        var feature = new FeatureToggleContainer { Feature = "arl-payroll-final-pay-lsl-enabled" };

        // The online stack answers with no settings, and the container handed in is recorded as
        // the call's argument.
        var settings = file.Service<IFeatureToggleContainerService>().GetFeatureSettings(feature);

        Assert.Empty(settings);
        var call = Assert.Single(RunNewStack.CallsFor(file));
        Assert.Equal(("InvokeGetFeatureSettings", (object)feature), (call.Key, call.Value[1]));
    }

    [Fact]
    public void PostLoginDoesNotPromptForUserRolesWithOnlyOneUser()
    {
        var file = TestCompanyFile.Open();
        // Both post-login tests store the same true boolean user property; only the number of
        // users differs, and this test adds none.
        file.Stored<IUserProperty>(New<IUserPropertyBool>(p => { p.Name = "PromptAssignUserRoles"; p.Value = true; }));

        var container = file.Service<IPostLoginContainerService>().GetCompositeObject().ObjectContainer;

        Assert.False(container.PromptAssignUserRoles);
    }

    [Fact]
    public void PostLoginPromptsForUserRolesWithThreeUsers()
    {
        var file = TestCompanyFile.Open();
        // Two users are stored on top of what the opened file holds, which turns the prompt on
        // with the same property.
        file.Stored<IUser>();
        file.Stored<IUser>();
        file.Stored<IUserProperty>(New<IUserPropertyBool>(p => { p.Name = "PromptAssignUserRoles"; p.Value = true; }));

        var container = file.Service<IPostLoginContainerService>().GetCompositeObject().ObjectContainer;

        Assert.True(container.PromptAssignUserRoles);
    }
}
