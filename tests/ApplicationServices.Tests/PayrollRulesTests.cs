using System;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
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

    internal static void AssertRefused(string message, Action process)
    {
        var error = Assert.Throws<ArgumentException>(process);
        Assert.Equal((message + " (Parameter 'container')", "container"), (error.Message, error.ParamName));
    }
}
