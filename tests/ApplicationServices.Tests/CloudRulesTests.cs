/*
 * Tests that the online-service clients refuse incomplete input with their own messages and report
 * failures from local test servers. They cover electronic invoicing, employee onboarding
 * invitations, online payment, BAS Link reporting, custom email templates, live currency rates and
 * the online data cache. Each test opens a fresh test company file, takes a service from it and
 * drives it against in-process servers that record what they receive. Each test then checks both
 * the returned result and what the server stored. The tests share the "Online services"
 * collection, so xUnit runs them one at a time rather than in parallel. The Response, Options and
 * BasCompany helpers build the input that several tests share.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.BASLink;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import;
using VALNEVIK.Huxley.ApplicationServices.Multicurrency;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ReplacementServers;
using VALNEVIK.Huxley.Utilities.RestClient;
using Xunit;
using static ApplicationServices.Tests.CloudTests;

namespace ApplicationServices.Tests;

/// <summary>The checks of the online services' clients and the errors they report: refused containers, servers that answer an error, untrusted certificates, missing tokens.</summary>
[Collection("Online services")]
public class CloudRulesTests
{
    /// <summary>
    /// Builds a response container aimed at the access point's URL and respond path, with the
    /// shared client certificate and the access point's own thumbprint as the single trusted one,
    /// so that callers vary only the status and response codes.
    /// </summary>
    private static EInvoiceRespondContainer Response(EInvoiceAccessPoint accessPoint, string statusCode, string responseCode)
    {
        return new EInvoiceRespondContainer
        {
            BusinessNumber = "53004085616",
            InvoiceNumber = "INV-7",
            StatusCode = statusCode,
            ResponseCode = responseCode,
            APPEinvoiceApiUrlBase = accessPoint.Url,
            APPEinvoiceRespondApiUrlPath = EInvoiceAccessPoint.RespondPath,
            ClientCertificate = ClientCertificate,
            TrustedAPPThumbprints = new[] { accessPoint.CertificateThumbprint }
        };
    }

    [Fact]
    public void EInvoiceContainersWithoutWhatTheyNeedAreRefusedWithTheirOwnMessages()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IEInvoiceContainerService>();

        // With only a sale id, the URL base, the thumbprint list and the certificate are all
        // missing, and all three problems come back together in one context.
        var empty = service.SendEInvoice(new EInvoiceContainer { SaleEventId = 5 });
        // Connection details without a sale id are refused with InvoiceIdInvalid before the sale
        // is looked at.
        var noSale = service.SendEInvoice(new EInvoiceContainer { APPEinvoiceApiUrlBase = "https://127.0.0.1:1", ClientCertificate = ClientCertificate, TrustedAPPThumbprints = new[] { "AB" } });
        // With a sale id and connection details, the send path and the developer key are checked
        // next.
        var noPaths = service.SendEInvoice(new EInvoiceContainer { SaleEventId = 5, APPEinvoiceApiUrlBase = "https://127.0.0.1:1", ClientCertificate = ClientCertificate, TrustedAPPThumbprints = new[] { "AB" } });
        // Everything is given, but sale 99 is not stored, so loading it fails and the result
        // reports that the invoice does not exist.
        var missing = service.SendEInvoice(new EInvoiceContainer { SaleEventId = 99, APPEinvoiceApiUrlBase = "https://127.0.0.1:1", APPEinvoiceSendApiUrlPath = "/invoices", APPDevKey = "dev", ClientCertificate = ClientCertificate, TrustedAPPThumbprints = new[] { "AB" } });

        Assert.Equal(SendEInvoiceResultCodes.InvoiceContainerInvalid, empty.ResultCode);
        // The context holds one line per problem, with a trailing line break, so
        // RemoveEmptyEntries is needed before the ordered lists can be compared.
        Assert.Equal(new[] { "APPEinvoiceApiUrlBase (passed as '') must have a value", "Trusted APP thumbprint lists must not be empty", "A client certificate must be provided" }, empty.Context.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        Assert.Equal(SendEInvoiceResultCodes.InvoiceIdInvalid, noSale.ResultCode);
        Assert.Equal(new[] { "APPEInvoiceSendApiUrlPath (passed as '') must have a value", "APPDevKey (passed as '') must have a value" }, noPaths.Context.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        Assert.Equal((SendEInvoiceResultCodes.InvoiceDoesNotExist, "Error loading Invoice with RecordId = 99 - assuming Invoice does not exist"), (missing.ResultCode, missing.Context));
    }

    [Fact]
    public void EInvoiceResponseNeedsAKnownStatusAndAReasonForARejectionOrQuery()
    {
        using var accessPoint = new EInvoiceAccessPoint();
        var service = TestCompanyFile.Open().Service<IEInvoiceContainerService>();
        // A registration for the same business number that the responses carry is sent before any
        // response.
        service.SendEInvoiceRegistration(Registration(accessPoint, "53004085616"), "api-key-1");

        // A rejection with no response code is refused.
        var rejectedWithoutReason = service.SendEInvoiceResponse(Response(accessPoint, "RE", null));
        // A query status with a response code outside the accepted set is refused.
        var unknownReason = service.SendEInvoiceResponse(Response(accessPoint, "UQ", "WHY"));
        // OK is not an accepted status code.
        var unknownStatus = service.SendEInvoiceResponse(Response(accessPoint, "OK", "NON"));
        // PD needs no response code and is the only one of the four that reaches the server, which
        // the single recorded response below confirms.
        var paid = service.SendEInvoiceResponse(Response(accessPoint, "PD", null));

        // The whole message is compared verbatim, including its trailing line break.
        Assert.Equal("StatusCode (passed as 'RE') and ResponseCode (passed as '' must have a valid value" + Environment.NewLine, rejectedWithoutReason.Context);
        Assert.Equal(SendEInvoiceResultCodes.InvoiceContainerInvalid, unknownReason.ResultCode);
        Assert.Equal(SendEInvoiceResultCodes.InvoiceContainerInvalid, unknownStatus.ResultCode);
        Assert.Equal(SendEInvoiceResultCodes.Success, paid.ResultCode);
        Assert.Equal("PD", (string)Assert.Single(accessPoint.Responses)["StatusCode"]);
    }

    [Fact]
    public void EInvoiceAccessPointAnsweringAnErrorIsReportedWithItsStatus()
    {
        using var accessPoint = new EInvoiceAccessPoint();

        // The access point answers this reject with Forbidden, and the result carries the full
        // URL, the HTTP status name and the reason phrase.
        var result = TestCompanyFile.Open().Service<IEInvoiceContainerService>().RejectEInvoice(Response(accessPoint, "RE", "PRI"));

        Assert.Equal(SendEInvoiceResultCodes.RaydiantUnableToProcess, result.ResultCode);
        Assert.Equal("Could not send EInvoice payload to APP API; url = '" + accessPoint.Url + "/invoice-responses', StatusCode = 'Forbidden', ReasonPhrase = 'Forbidden'", result.Context);
    }

    [Fact]
    public void EInvoiceAccessPointWhoseCertificateIsNotTrustedIsNotSentTo()
    {
        using var accessPoint = new EInvoiceAccessPoint();
        var registration = Registration(accessPoint, "53004085616");
        // The only trusted thumbprint does not match the access point's certificate, so the POST
        // fails with an exception and nothing is registered.
        registration.TrustedAPPThumbprints = new[] { "0000000000000000000000000000000000000000" };

        var result = TestCompanyFile.Open().Service<IEInvoiceContainerService>().SendEInvoiceRegistration(registration, "api-key-1");

        Assert.False(result.IsSuccessful);
        // StartsWith is used because the rest of the context is the text of the wrapped exception.
        Assert.StartsWith("Exception POSTing to APP API; url = '" + accessPoint.Url + "/registrations' - System.AggregateException", result.Context);
        Assert.Empty(accessPoint.Registrations);
    }

    [Fact]
    public void EInvoiceRegistrationWithoutTheBusinessesDetailsOrAnApiKeyIsRefused()
    {
        using var accessPoint = new EInvoiceAccessPoint();
        var service = TestCompanyFile.Open().Service<IEInvoiceContainerService>();
        // The registration has no business number and no name, and its location has a state but no
        // postcode.
        var registration = Registration(accessPoint, null);
        registration.BusinessName = null;
        registration.Location = new Location { State = "VIC" };

        // A null API key fails without putting any message in the context.
        var noKey = service.SendEInvoiceRegistration(Registration(accessPoint, "53004085616"), null);
        var refused = service.SendEInvoiceRegistration(registration, "api-key-1");

        Assert.Equal((false, null), (noKey.IsSuccessful, noKey.Context));
        // All three problems are reported together, in this order, and nothing reaches the server.
        Assert.Equal(new[] { "A business name must be provided", "Either Abn (passed as ''), or Nzbn (passed as '') must have a value", "Both state and postcode must be provided" }, refused.Context.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        Assert.Empty(accessPoint.Registrations);
    }

    [Fact]
    public void OnboardingInvitationChecksTheEmployeesNamesEmailAndPhone()
    {
        var service = TestCompanyFile.Open().Service<IEmployeeSelfOnboardingContainerService>();
        // Every checked field is broken in its own way: a digit in the first name, a 31-character
        // family name, a landline-style phone number, no user token, and an email with no dot
        // after the at sign.
        var invitation = Invitation(7, "ada@example");
        invitation.FirstName = "Ada2";
        invitation.FamilyName = new string('L', 31);
        invitation.MobilePhone = "03 9999 9999";
        invitation.UserToken = null;

        // Validate returns every problem at once, and the codes are compared in the order it
        // reports them.
        var codes = service.Validate(invitation).Select(r => r.Code).ToList();

        Assert.Equal(new[]
        {
            ValidationCodes.EmployeeSelfOnboardingUserTokenRequired, ValidationCodes.EmployeeSelfOnboardingLastNameMaxLength,
            ValidationCodes.EmployeeSelfOnboardingFirstNameFormatInvalid, ValidationCodes.EmployeeSelfOnboardingEmailAddressFormatInvalid,
            ValidationCodes.EmployeeSelfOnboardingMobilePhoneFormatInvalid
        }, codes);
        // Both send methods validate first and throw the same results, in the same order.
        var error = Assert.Throws<HuxleyValidationException>(() => service.ReviewAndSendInvitation(invitation));
        Assert.Equal(codes, error.ValidationResults.Select(r => r.Code));
        error = Assert.Throws<HuxleyValidationException>(() => service.SendInvitationV2(invitation));
        Assert.Equal(codes, error.ValidationResults.Select(r => r.Code));
        // A null email has its own code, and it is the only problem in an otherwise valid
        // invitation.
        Assert.Equal(ValidationCodes.EmployeeSelfOnboardingEmailAddressNull, Assert.Single(service.Validate(Invitation(7, null))).Code);
    }

    [Fact]
    public void OnboardingServerAnsweringAnErrorIsReportedWithItsMessage()
    {
        using var flare = new FlareOnboardingServer();
        var file = SignedIn();
        Settings(file).FlareOnboardingServiceUrl = flare.Url;
        var service = file.Service<IEmployeeSelfOnboardingContainerService>();
        // The first invitation succeeds and the test server records employee 7, so it refuses the
        // second one.
        service.ReviewAndSendInvitation(Invitation(7, "ada@example.com"));

        // The server's error message is passed into Errors unchanged.
        var again = service.ReviewAndSendInvitation(Invitation(7, "ada@example.com"));

        Assert.False(again.Success);
        Assert.Equal(new[] { "Employee 7 is already invited." }, again.Errors);
    }

    [Fact]
    public void OnboardingWithoutASignInTokenCallsNoServerAndAnswersTheDefault()
    {
        using var flare = new FlareOnboardingServer();
        var file = SignedIn();
        Settings(file).FlareOnboardingServiceUrl = flare.Url;
        // Clearing the client secret leaves the service without a sign-in token.
        Settings(file).HuxleyServerValnevikIdClientSecret = null;

        // Without a token, the service answers not successful with the Legacy flow type, and the
        // server records no invite.
        var status = file.Service<IEmployeeSelfOnboardingContainerService>().RetrieveOnboardingInviteStatus(new EmployeeSelfOnboardedContainer { EmployeeId = 7 });

        Assert.Equal((false, FlareOnboardingInvitationFlowType.Legacy), (status.Success, status.InviteStatusType));
        Assert.Empty(flare.Invites);
    }

    [Fact]
    public void OnlinePaymentRefusedByTheServerAnswersItsStatusWithoutALink()
    {
        using var purplePay = new PurplePayServer();
        // A payment with nothing owed is refused by the test server.
        var payment = new OnlinePayment(purplePay, owed: 0m);

        var response = payment.Process();

        // When no batch is created, the batch URL is an empty string rather than null.
        Assert.Equal((HttpStatusCode.BadRequest, ""), (response.StatusCode, response.BatchUrl));
        Assert.Empty(purplePay.Batches);
    }

    /// <summary>
    /// Builds BAS Link options for a month of 2026 with the given GST frequency, while withholding
    /// and instalments default to Never.
    /// </summary>
    private static IBASLinkOptions Options(short month, BASGSTReportinFreq gst, BASPAYGWithholdingFreq withholding = BASPAYGWithholdingFreq.Never, BASPAYGInstallmentRepFreq instalments = BASPAYGInstallmentRepFreq.Never)
    {
        return New<IBASLinkOptions>(o =>
        {
            o.ReportingMonth = month;
            o.ReportingYear = 2026;
            o.GSTReportingFreq = gst;
            o.PAYGWithholdingFreq = withholding;
            o.PAYGInstallmentRepFreq = instalments;
        });
    }

    [Fact]
    public void BASLinkTakesTheTaxOutOfATaxInclusiveTotalButNotOutOfAnAmountAlreadyBeforeTax()
    {
        var file = BasCompany();
        var gst = file.Stored(New<ITaxCode>(t => { t.Code = "GST"; t.Description = "Goods and services tax"; t.CodeType = TaxCodeType.GSTVAT; t.Rate = 10; }));
        var sales = file.Service<IIntSaleEventService>();
        var sale = sales.GetNewItem();
        sale.DateOccurred = new DateTime(2026, 3, 9);
        sale.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen] = new PropertyObject(true);
        sale.Lines.Add(file.New<ISaleEventLine>());
        // On a tax-inclusive sale, the 110 passed to SetTax includes the tax, so at a rate of 10
        // it splits into 100 before tax and 10 of tax.
        sales.SetTax(sale, 0, gst, 110m);
        var imported = file.New<ISaleEventItemLine>();
        imported.Amount.Value = imported.TotalAmount.Value = 220m;
        sale.Lines.Add(imported);
        // No amount is passed here, so SetTax works from the 220 already stored on the line.
        sales.SetTax(sale, 1, gst);
        sales.InsertItem(sale);
        var options = Options(3, BASGSTReportinFreq.Monthly);
        // The accrual basis counts the sale by the date it occurred, which falls in reporting
        // month 3.
        options.GSTAccountingBasis = BASAccountingBasis.Accrual;

        var stream = new MemoryStream();
        // -1 is the only form choice that a monthly March report offers, as the next test shows,
        // and the file is written into the stream as text that is decoded as UTF-8 below.
        file.Service<IBASLinkService>().CreateBASLinkFile(options, -1, null, stream);

        // 100 before tax and 220 with its tax of 20: a sale value of 300 and 30 of tax collected.
        Assert.Contains("\t10.0000\t300.00\t0.00\t30.00\t0.00", System.Text.Encoding.UTF8.GetString(stream.ToArray()));
    }

    /// <summary>
    /// The company uses the Plus product, has a fiscal year whose last month is 6, and has an ABN.
    /// A blank ABN can be passed to test the refusal of a missing business number.
    /// </summary>
    private static CompanyFile BasCompany(string abn = "53004085616")
    {
        var file = TestCompanyFile.Open(ProductCode.Plus);
        file.AccountingProperties.LastFiscalMonth = 6;
        file.Company.ABN = abn;
        return file;
    }

    [Fact]
    public void BASLinkFormChoicesFollowTheReportingMonthAndRefuseWhatHasNothingToReport()
    {
        var service = BasCompany().Service<IBASLinkService>();

        // Month 6 with the regular GST frequency offers forms 1 and 2.
        Assert.Equal(new[] { 1, 2 }, service.GetFormSelectionChoices(Options(6, BASGSTReportinFreq.Regular)));
        Assert.Equal(new[] { -1 }, service.GetFormSelectionChoices(Options(3, BASGSTReportinFreq.Monthly)));
        // Selection 3 is an annual form, and selection 4 is not.
        Assert.True(service.IsFormAnnual(3) && !service.IsFormAnnual(4));
        // With every frequency set to Never there is nothing to report, which is refused with
        // BASLinkNoActivity.
        var nothing = Assert.Throws<HuxleyValidationException>(() => service.GetFormSelectionChoices(Options(4, BASGSTReportinFreq.Never)));
        Assert.Equal(ValidationCodes.BASLinkNoActivity, Assert.Single(nothing.ValidationResults).Code);
        // An ABN of a single space counts as missing.
        var noAbn = Assert.Throws<HuxleyValidationException>(() => BasCompany(" ").Service<IBASLinkService>().GetFormSelectionChoices(Options(3, BASGSTReportinFreq.Monthly)));
        Assert.Equal(ValidationCodes.BusinessNumberIsRequired, Assert.Single(noAbn.ValidationResults).Code);
    }

    [Fact]
    public void BASLinkFileIsRefusedForPurgedPeriodsLongBranchNumbersAndUnknownProducts()
    {
        // This company's purge date falls in the middle of March, which puts the reported period
        // out of range.
        var purged = BasCompany();
        ((IIntCompanySettings)purged.Service<ICompanySettingsService>().GetSettings()).PurgeDate = new DateTime(2026, 3, 15);
        var longBranch = BasCompany();
        // The dashes are dropped before the length check, leaving 12 digits, which is still more
        // than 11.
        longBranch.Company.ABNBranch = "001-002-003-004";
        // A company opened with the default product code, which the error message shows as
        // Accounting, is not recognised by BAS Link.
        var unknownProduct = TestCompanyFile.Open();

        var dates = Assert.Throws<HuxleyValidationException>(() => purged.Service<IBASLinkService>().CreateBASLinkFile(Options(3, BASGSTReportinFreq.Monthly), -1, null, new MemoryStream()));
        var branch = Assert.Throws<HuxleyServiceException>(() => longBranch.Service<IBASLinkService>().CreateBASLinkFile(Options(3, BASGSTReportinFreq.Monthly), -1, null, new MemoryStream()));
        var product = Assert.Throws<HuxleyServiceException>(() => unknownProduct.Service<IBASLinkService>().CreateBASLinkFile(Options(3, BASGSTReportinFreq.Monthly), -1, null, new MemoryStream()));

        Assert.Equal(ValidationCodes.BASLinkDatesOutOfRange, Assert.Single(dates.ValidationResults).Code);
        // The length failure is wrapped: the code is on the outer exception and the detail is on
        // the inner one.
        Assert.Equal((ExceptionCodes.CannotExportToBASLink, "Company ABN Branch field longer than 11: 001002003004"), (branch.Code, branch.InnerException.Message));
        Assert.Equal((ExceptionCodes.Exception, "Unknown Product code: Accounting"), (product.Code, product.Message));
    }

    [Fact]
    public void BASLinkContainerTakesTheWholeYearForAnAnnualFormAndNoPayrollOutsideAQuarterEnd()
    {
        var file = BasCompany();
        var options = Options(6, BASGSTReportinFreq.Every3Months, BASPAYGWithholdingFreq.EveryQuarterly, BASPAYGInstallmentRepFreq.Annually);
        options.GSTOption = BASGSTOption.StandardOption;
        var service = file.Service<IBASLinkContainerService>();

        // Selection 1 is an annual form, so GST, WetLct and account activity all start on the
        // first day of the fiscal year, the month after LastFiscalMonth 6.
        var annual = service.GetRequiredData(options, 1);
        options.ReportingMonth = 5;
        // May is not a quarter end, so no GST or account activity period is taken and no payroll
        // categories report is built.
        var may = service.GetRequiredData(options, -1);

        Assert.Equal((new DateTime(2025, 7, 1), new DateTime(2025, 7, 1), new DateTime(2025, 7, 1)), (annual.GSTFromDate.Value, annual.WetLctFromDate.Value, annual.AccountActivityFromDate.Value));
        // Quarterly withholding gets no start date on the annual form.
        Assert.Null(annual.WithholdingFromDate);
        Assert.Equal((true, (DateTime?)null, (DateTime?)null), (may.AllPayrollCategoriesProducedWithZeroActivity, may.GSTFromDate, may.AccountActivityFromDate));
        Assert.Null(may.D2PayrollCategoriesReport);
    }

    [Fact]
    public void CustomEmailContentChoosesThePartPaymentAndReceiptTemplates()
    {
        var file = TestCompanyFile.Open(ProductCode.Accounting, ComplianceRegion.NewZealand);
        file.Company.CompanyName = "Acme Ltd";
        file.Company.TradingName = "Acme";
        var sale = file.Stored(New<ISaleEvent>(s => { s.EventId = "00000042"; s.OnlinePaymentMethod = (int)OnlinePaymentMethod.EFTPOS; }));
        // The two instalments are 50 each, and only the first has a due date, ten days ahead.
        sale.PaymentSchedules.Add(New<IInvoicePaymentSchedule>(p => { p.InstallmentNumber = 1; p.ReceivableAmount = 50m; p.DueDate = DateTime.Today.AddDays(10); }));
        sale.PaymentSchedules.Add(New<IInvoicePaymentSchedule>(p => { p.InstallmentNumber = 2; p.ReceivableAmount = 50m; }));
        var service = file.Service<ICustomEmailContentService>();

        // With an instalment still to come, the part-payment template is chosen, and its subject
        // shows the amount in the current culture's currency format.
        var partPayment = service.GetCustomEmailContent(EmailType.NewInvoiceEmail, sale.Id);
        // Moving the first due date to yesterday switches the same invoice to the overdue
        // template.
        sale.PaymentSchedules[0].DueDate = DateTime.Today.AddDays(-1);
        var overdue = service.GetCustomEmailContent(EmailType.NewInvoiceEmail, sale.Id);
        // The receipt for id 0 has no sale: its subject uses the company name rather than the
        // trading name, and the name after "Hi" is empty.
        var receipt = service.GetCustomEmailContent(EmailType.Receipt, 0);

        Assert.Equal("A payment of " + 50m.ToString("C2") + " for 00000042 is due", partPayment.Subject);
        Assert.Contains("is due by " + DateTime.Today.AddDays(10).ToString("dd/MM/yyyy") + " and the total invoice amount is", partPayment.Body);
        Assert.Equal("Invoice 00000042 from Acme is overdue", overdue.Subject);
        Assert.Equal(("From Acme Ltd", "Hi , Your receipt is ready"), (receipt.Subject, receipt.Body));
        // The quote variables include the quote number but not the invoice number.
        var quoteVariables = service.GetVariables(EmailType.QuoteEmail).Select(v => v.Code).ToList();
        Assert.Contains("{{quote_number}}", quoteVariables);
        Assert.DoesNotContain("{{invoice_number}}", quoteVariables);
    }

    [Fact]
    public void LiveCurrencyRatesAreFetchedForAnOnlineMultiCurrencyFileAndSanitised()
    {
        // The test server accepts key-1 with base AUD and returns four rates: an ordinary one, a
        // non-numeric one, a zero and a very large one.
        using var server = new LiveCurrencyRatesServer("key-1", "AUD", new Dictionary<string, string> { { "USD", "0.654321987654" }, { "XAU", "abc" }, { "JPY", "0" }, { "VND", "2000000" } });
        var file = TestCompanyFile.Open();
        ((ICompanySettings)file.Service<ICompanySettingsService>().GetSettings()).CurrencyFormatCode = "AUD";
        // Multi-currency and live rates are both switched on, and the file's currency is set to
        // AUD just above.
        var preferences = (IIntCompanyPreferences)file.Service<ICompanyPreferencesService>().GetPreferences();
        preferences.UseMultiCurrency = true;
        preferences.UseLiveCurrencyRates = true;
        var helper = new LiveCurrencyRatesHelper(file, new HttpRestClient(server.Url, new StringDictionary()));

        // The file is not online yet, so GetRates returns null without using the rates.
        var offline = helper.GetRates("/latest?access_key={0}&base={1}", "key-1");
        file.IsOnlineFile = true;
        var rates = helper.GetRates("/latest?access_key={0}&base={1}", "key-1").Rates;

        Assert.Null(offline);
        // USD is rounded to 8 places (0.654321987654 becomes 0.65432199), the non-numeric and zero
        // rates become 1, and 2000000 is capped at 999999.99999999.
        Assert.Equal(new Dictionary<string, decimal> { { "USD", 0.65432199m }, { "XAU", 1m }, { "JPY", 1m }, { "VND", 999999.99999999m } }, rates);
        // A key that the server does not accept gives null.
        Assert.Null(helper.GetRates("/latest?access_key={0}&base={1}", "wrong-key"));
        var culture = CultureInfo.CurrentCulture;
        // Under de-DE, where the comma is the decimal separator, the rate still comes out as
        // 0.65432199, so parsing does not follow the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal(0.65432199m, helper.GetRates("/latest?access_key={0}&base={1}", "key-1").Rates["USD"]);
        }
        finally
        {
            // Restoring the culture in finally keeps de-DE from leaking into later tests on this
            // thread.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void OnlineDataCacheReplacesAnUpdatedItemInItsListAndMap()
    {
        var file = TestCompanyFile.Open();
        var stored = file.Stored<IAccount>();
        var cache = new OnlineDataCache(file);
        // The new object shares the stored account's Id but is a different instance.
        var updated = New<IAccount>(a => { a.Id = stored.Id; a.AccountName = "Sales"; });

        cache.AddOrUpdateItem(updated);

        // The list still holds a single entry, which is the new instance itself, so the old entry
        // was replaced rather than added to.
        Assert.Same(updated, Assert.Single(cache.GetItemList<IAccount>()));
        Assert.Same(updated, cache.GetItemMap<IAccount>()[stored.Id]);
    }
}
