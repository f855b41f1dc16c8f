using System;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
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

        AssertRefused("You must provide an CompanyDefaultFormContainer to process", () => defaultForm.ProcessContainer(defaultForm.GetNewContainer()));
        AssertRefused("You must provide a company preferences to process", () => sendEmailProfile.ProcessContainer(sendEmailProfile.GetNewContainer()));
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

    private static void AssertRefused(string message, Action process)
    {
        var error = Assert.Throws<ArgumentException>(process);
        Assert.Equal((message + " (Parameter 'container')", "container"), (error.Message, error.ParamName));
    }
}
