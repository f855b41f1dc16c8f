using System;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.ApplicationServices.Payroll;
using Xunit;

namespace ApplicationServices.Tests;

/// <summary>The checks, branches and error paths of the payroll containers, grouped by container.</summary>
public class PayrollRulesTests
{
    [Fact]
    public void SuperannuationFundContainerWithoutAFundIsRefused()
    {
        var service = TestCompanyFile.Open().Service<ISuperannuationFundContainerService>();

        AssertRefused("You must provide a SuperannuationFund to process", () => service.ProcessContainer(service.GetNewContainer()));
    }

    [Fact]
    public void PayRunValidationRefusesSomethingThatIsNotADomainObject()
    {
        var service = TestCompanyFile.Open().Service<IPayRunValidationService>();

        Assert.Equal("entity", Assert.Throws<NullReferenceException>(() => service.Validate("text", (VALNEVIK.Huxley.API.Projections.IPayRunValidationReferenceData)null)).Message);
    }

    [Fact]
    public void PayrollCategoryContainersWithoutTheirCategoryAreRefused()
    {
        var file = TestCompanyFile.Open();
        var deduction = file.Service<IDeductionPayrollCategoryContainerService>();
        var superannuation = file.Service<ISuperannuationPayrollCategoryContainerService>();

        AssertRefused("You must provide an deduction payroll category to process", () => deduction.ProcessContainer(deduction.GetContainerObjectById(99)));
        AssertRefused("You must provide an superannuation payroll category to process", () => superannuation.ProcessContainer(superannuation.GetNewContainer()));
    }

    [Fact]
    public void ExpensePayrollCategoryTakesItsBasisAndLimitFromTheCategoryOfTheirKind()
    {
        var file = TestCompanyFile.Open();
        var deduction = file.Stored<IDeductionPayrollCategory>();
        var afterTax = file.Stored<ISuperannuationDeductionAfterTaxPayrollCategory>();
        var expense = file.Stored<IExpensePayrollCategory>();
        expense.CalculationBasisPayrollCategory.PayrollCategoryTypeEnum = ExpenseCalculationBasisPayrollCategoryType.Deduction;
        expense.CalculationBasisPayrollCategory.PayrollCategoryId = deduction.Id;
        expense.LimitPayrollCategory.PayrollCategoryTypeEnum = ExpenseLimitPayrollCategoryType.SuperannuationDeductionAfterTax;
        expense.LimitPayrollCategory.PayrollCategoryId = afterTax.Id;

        var loaded = file.Service<IExpensePayrollCategoryContainerService>().GetContainerObjectById(expense.Id);

        Assert.Equal((deduction, afterTax), (loaded.WagesPayrollCategory, loaded.LimitPayrollCategory));
    }

    [Fact]
    public void SuperannuationPayrollCategorySavesADeductionThroughItsOwnServiceAndRefusesOtherKinds()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<ISuperannuationPayrollCategoryContainerService>();
        var container = service.GetNewSuperannuationDeductionAfterTaxServiceContainerObject(null).ObjectContainer;

        service.ProcessContainer(container);
        Assert.Same(container.SuperannuationPayrollCategory, file.Service<ISuperannuationDeductionAfterTaxPayrollCategoryService>().GetItemById(container.SuperannuationPayrollCategory.Id));

        container.SuperannuationPayrollCategory = file.New<ISuperannuationPayrollCategory>();
        Assert.StartsWith("By design this method does not support saving", Assert.Throws<Exception>(() => service.ProcessContainer(container)).Message);
    }

    [Fact]
    public void PayRunContainerStartsNothingWithoutParameters()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IPayRunContainerService>();

        Assert.Null(service.StartPayRun(null, null));
        Assert.Null(service.EnhancePayrunCalculateStartPayrun(null, null));
        Assert.Empty(RunNewStack.CallsFor(file));
    }

    [Fact]
    public void ProcessEmployeePaymentsWithinTheCurrentPayrollYearClosesNoYear()
    {
        var file = TestCompanyFile.Open();
        file.Service<IPayrollSettingsService>().GetPayrollSettings().CurrentYear = 2026;
        var service = file.Service<IProcessEmployeePaymentsContainerService>();
        var container = service.GetNewContainer();
        container.PayRun = GenericEntity.Create<VALNEVIK.Huxley.API.DTO.IPayRun>();
        container.PayRun.PaymentDate = new DateTime(2026, 6, 30);

        service.ProcessEmployeePayments(container);

        Assert.Equal("InvokeExecutePayRunProcess", Assert.Single(RunNewStack.CallsFor(file)).Key);
    }

    internal static void AssertRefused(string message, Action process)
    {
        var error = Assert.Throws<ArgumentException>(process);
        Assert.Equal((message + " (Parameter 'container')", "container"), (error.Message, error.ParamName));
    }
}
