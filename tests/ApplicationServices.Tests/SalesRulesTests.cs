using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using Xunit;

namespace ApplicationServices.Tests;

/// <summary>The checks and branches of the sales containers: refused containers, numbering, conversions.</summary>
public class SalesRulesTests
{
    [Fact]
    public void ContainersWithoutTheirRecordAreRefusedWithTheirOwnMessage()
    {
        var file = TestCompanyFile.Open();
        var defaultForm = file.Service<ICompanyDefaultFormContainerService>();
        var sendEmailProfile = file.Service<ICompanySendEmailProfileContainerService>();

        var refund = file.Service<ICustomerRefundContainerService>();
        var historicalSale = TestCompanyFile.Open(ProductCode.MobileRegister, ComplianceRegion.Global).Service<IHistoricalSaleContainerService>();
        var balances = file.Service<IBalancesCustomerContainerService>();
        var payment = file.Service<IReceivePaymentContainerService>();
        var settle = TestCompanyFile.Open(ProductCode.Accounting, ComplianceRegion.Australia).Service<ISettleReturnsAndDebitsContainerService>();
        var advices = file.Service<IPrintAdvicesEmailContainerService>();
        var printAdvices = advices.GetNewContainer();
        printAdvices.PrintingDocumentAction = DocumentAction.PrintAdvice;
        var printCheques = advices.GetNewContainer();
        printCheques.PrintingDocumentAction = DocumentAction.PrintCheque;

        AssertRefused("You must provide an CompanyDefaultFormContainer to process", () => defaultForm.ProcessContainer(defaultForm.GetNewContainer()));
        AssertRefused("You must provide a company preferences to process", () => sendEmailProfile.ProcessContainer(sendEmailProfile.GetNewContainer()));
        AssertRefused("You must provide a PayRefund to process", () => refund.ProcessContainer(refund.GetNewContainer()));
        AssertRefused("You must provide an Historical Sale to process", () => historicalSale.ProcessContainer(historicalSale.GetContainerObjectById(99)));
        AssertRefused("You must provide either SalesOrders, Open Invoices or SaleReturnsSummary list to process", () => balances.ProcessContainer(new BalancesCustomerContainer()));
        AssertRefused("You must provide an Receive Payment to process", () => payment.ProcessContainer(new ReceivePaymentContainer()));
        AssertRefused("You must provide an Receive Refund Event to process", () => settle.ProcessContainer(new SettleReturnsAndDebitsContainer()));
        AssertRefused("You must provide an PrintAdvicesEmailList to process", () => advices.ProcessContainer(printAdvices));
        AssertRefused("You must provide an PrintAdvicesSummaryList to process", () => advices.ProcessContainer(printCheques));
    }

    [Theory]
    [InlineData("INV00012", "INV00011")]
    [InlineData("00000100", "00000099")]
    [InlineData("INV00000", "INV00000")]
    [InlineData("", "")]
    public void SalesNumberingStepsANumberBackKeepingItsPrefixAndWidth(string number, string before)
    {
        Assert.Equal(before, SalesNumberingContainerService.DecrementSequence(new SalesSequence { DisplayID = number }).DisplayID);
    }

    [Fact]
    public void SalesNumberingRefusesANumberThatDoesNotEndInDigits()
    {
        var file = TestCompanyFile.Open(ProductCode.Sage50UK, ComplianceRegion.Sage50UK);
        var service = file.Service<ISalesNumberingContainerService>();
        var container = service.GetCompositeObject().ObjectContainer;
        var sequence = new SalesSequence { DisplayID = "INV-A" };
        container.Sequences = new[] { new SalesSequence { DisplayID = "" }, sequence };
        container.UseSeparateNumbering = true;

        Assert.False(service.ProcessContainer(container, out var results));

        var result = Assert.Single(results);
        Assert.Equal((ValidationCodes.InvalidValue, Severity.Error, "DisplayID", (object)sequence), (result.Code, result.Severity, result.PropertyName, result.BusinessObject));
        Assert.False(file.Service<ICompanyPreferencesService>().GetPreferences().SeparateSalesIdentifiers);
    }

    [Fact]
    public void FindSalesRefusesASaleWhoseCardIsGone()
    {
        var file = TestCompanyFile.Open();
        SalesTests.Sale(file, "00000014", 5m, 404);

        var error = Assert.Throws<HuxleyServiceException>(() => file.Service<IFindSalesHelperService>().GetAllSalesList());

        Assert.Equal((ExceptionCodes.EntityDataInvalid, "Card not found with given CardId: 404"), (error.Code, error.Message));
    }

    [Fact]
    public void TimeBillingInvoiceBillsInTheGivenOrderWithoutJobsAndLeavesUnadjustedSlipsAlone()
    {
        var file = TestCompanyFile.Open();
        var slip = file.Stored<IActivitySlip>();
        slip.AdjustmentCount = 1.234m;
        slip.AlreadyBilledAmount = 80m;
        var service = file.Service<ITimeBillingInvoiceContainerService>();
        var container = service.GetCompositeObject().ObjectContainer;
        container.ActivitySlipsToSave = new[] { new TimeBillingInvoiceActivitySlipsContainer { ActivitySlip = Summary(file, slip.Id, null, 7) } };
        container.ActivitySlipsToInvoice = new[] { Bill(file, 21, 2, 7), Bill(file, 22, 1, 8) };

        service.ProcessContainer(container, out IActivitySlipTransaction transaction);

        Assert.Equal((1.234m, 80m), (slip.AdjustmentCount, slip.AlreadyBilledAmount));
        Assert.Equal(new[] { 21, 22 }, transaction.Lines.Select(l => l.ActivitySlipId));
        Assert.Equal(7, transaction.CustomerId);
    }

    [Fact]
    public void ReceivePaymentLoadsTheDiscountsOfTheInvoicesAndOrdersItPays()
    {
        var file = TestCompanyFile.Open();
        var payment = file.New<IReceivePaymentEvent>();
        var invoiceLine = file.New<IReceivePaymentToSaleEventLine>();
        invoiceLine.SaleEventId = 31;
        var orderLine = file.New<IReceivePaymentToSaleOrderLine>();
        orderLine.SaleOrderId = 32;
        payment.Lines.Add(invoiceLine);
        payment.Lines.Add(orderLine);
        payment.Lines.Add(file.New<IReceivePaymentToSaleEventLine>());
        file.Stored(payment);
        var invoiceDiscount = file.Stored<ISaleDiscountSummary>();
        invoiceDiscount.Id = 31;
        var orderDiscount = file.Stored<ISaleDiscountSummary>();
        orderDiscount.Id = 32;

        var container = file.Service<IReceivePaymentContainerService>().GetContainerObjectById(payment.Id);

        Assert.Equal(new Dictionary<int, ISaleDiscountSummary> { { 31, invoiceDiscount } }, container.SaleEventDiscountSummaries);
        Assert.Equal(new Dictionary<int, ISaleDiscountSummary> { { 32, orderDiscount } }, container.SaleOrderDiscountSummaries);
    }

    [Fact]
    public void ReceivePaymentAppliesEachSettledReturnThroughApplyToSale()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IReceivePaymentContainerService>();
        var container = service.GetNewContainer();
        var first = file.New<ISettleSaleReturnEvent>();
        var second = file.New<ISettleSaleReturnEvent>();
        container.SettleSaleReturnEventList = new[] { first, second };

        Assert.True(service.ProcessContainerApplyToSale(container, out _));

        Assert.Equal(new IEntity[] { first, second }, file.Entities(typeof(ISettleSaleReturnEvent)));
    }

    private static ITimeBillingInvoiceActivitySlipsContainer Bill(CompanyFile file, int slipId, int? jobId, int customerId)
    {
        return new TimeBillingInvoiceActivitySlipsContainer { ActivitySlip = Summary(file, slipId, jobId, customerId), BillInDollar = 10m, TemporaryUnit = 1m };
    }

    private static IActivitySlipSummary Summary(CompanyFile file, int slipId, int? jobId, int customerId)
    {
        var summary = file.New<IActivitySlipSummary>();
        summary.Id = slipId;
        summary.JobId = jobId;
        summary.CustomerId = customerId;
        return summary;
    }

    private static void AssertRefused(string message, Action process)
    {
        var error = Assert.Throws<ArgumentException>(process);
        Assert.Equal((message + " (Parameter 'container')", "container"), (error.Message, error.ParamName));
    }
}
