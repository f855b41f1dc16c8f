/*
 * Tests the general import and export rules that are not tied to cards. ImportData is read
 * directly to show that tab and CSV text give the same fields, and that a blank line ends a block
 * of multiline records. The other tests go through account, job, budget and item imports to check
 * rejected rows, corrected warnings and duplicate modes. They also cover header checks, refused
 * options, the imports each product offers, export refusals and the header rule for accounts with
 * bank transactions. Each test opens its own company file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import;
using Xunit;

namespace ApplicationServices.Tests;

public class ImportExportRulesTests
{
    /// <summary>
    /// Wraps the UTF-8 bytes of the text in a memory stream and reads the first line as a header.
    /// Each record is one line unless another format is given.
    /// </summary>
    private static ImportData Open(string text, ImportExportFormat format, ImportExportRecordFormat recordFormat = ImportExportRecordFormat.SingleRecord)
    {
        return new ImportData(new MemoryStream(Encoding.UTF8.GetBytes(text)), format, ImportExportFirstLine.Header, recordFormat);
    }

    [Fact]
    public void ACsvFileReadsLikeItsTabDelimitedTwin()
    {
        // Both files start with a "{}" line before the header and report AtLeast12_1. The
        // multiline test's file has no such line and reports LessThan12_1.
        var tab = Open("{}\r\nIdentifier\tName\r\nJ1\tSmith, Jones\r\nJ2\tPlain\r\n", ImportExportFormat.Tab);
        // The quoted CSV field keeps its comma, so it matches the tab field "Smith, Jones".
        var csv = Open("{}\r\nIdentifier,Name\r\nJ1,\"Smith, Jones\"\r\nJ2,Plain\r\n", ImportExportFormat.CSV);

        foreach (var data in new[] { tab, csv })
        {
            Assert.Equal(ImportFileVersion.AtLeast12_1, data.FileVersion);
            Assert.Equal(new[] { "Identifier", "Name" }, data.GetHeader().Fields);
            // In single-record format, each call to GetNextRecords returns exactly one record.
            Assert.Equal(new[] { "J1", "Smith, Jones" }, data.GetNextRecords().Single().Fields);
            Assert.Equal(new[] { "J2", "Plain" }, data.GetNextRecords().Single().Fields);
            // EndOfData is set once the second and last record has been read.
            Assert.True(data.EndOfData);
        }
    }

    [Fact]
    public void ABlankLineEndsABlockOfMultilineRecords()
    {
        // The row of empty fields between the A rows and the B row ends the first block.
        var data = Open("Number\tLine\r\nA\t1\r\nA\t2\r\n\t\r\nB\t1\r\n", ImportExportFormat.Tab, ImportExportRecordFormat.MultipleRecordBlock);

        Assert.Equal(ImportFileVersion.LessThan12_1, data.FileVersion);
        // The first call returns both A lines as one block, and the next call returns the B line
        // alone.
        Assert.Equal(new[] { "1", "2" }, data.GetNextRecords().Select(r => r.Fields[1]));
        Assert.Equal(new[] { "1" }, data.GetNextRecords().Select(r => r.Fields[1]));
    }

    [Fact]
    public void ARecordThatBreaksAnImportRuleIsReportedWithItsRowAndMessageAndIsNotStored()
    {
        var file = TestCompanyFile.Open();

        // "71000" of type Bank breaks a prefix rule. "61000" of type Expense passes.
        var results = file.Service<IAccountImportService>().Import(file, ImportExportFile.Tab(
            "AccountNumber\tAccountName\tAccountType",
            "71000\tSuspense\tBank",
            "61000\tRent\tExpense"), DuplicateCheckMode.Update, IdentifyBy.Identifier);

        var rejected = results[0];
        Assert.Equal(ImportResultType.HasErrors, rejected.Type);
        // The error names AccountNumber as its property.
        Assert.Equal((ValidationCodes.ImportRecordAccountNumberUnexpectedPrefix, "AccountNumber"), (rejected.ValidationResults.Single(v => v.Severity == Severity.Error).Code, rejected.ValidationResults.Single(v => v.Severity == Severity.Error).PropertyName));
        Assert.Equal(new[] { "71000", "Suspense", "Bank" }, rejected.RecordLines.Single());
        // NotEqual allows the good row to end as Success or HasWarnings.
        Assert.NotEqual(ImportResultType.HasErrors, results[1].Type);
        // Only the good row was stored, and its five-digit number was stored as "6-1000".
        Assert.Equal(new[] { "6-1000" }, file.Service<IAccountService>().GetAllItems().Select(a => a.Identifier));
    }

    [Fact]
    public void AValueThatBreaksAWarningRuleIsCorrectedReportedAndTheRecordStored()
    {
        var file = TestCompanyFile.Open();

        // IsHeader "X" and "150%" each break a warning rule, and DuplicateCheckMode.Add with
        // IdentifyBy.None adds the job.
        var result = file.Service<IJobImportService>().Import(file, ImportExportFile.Tab(
            "Identifier\tName\tIsHeader\tPercentCompleted",
            "400\tFencing\tX\t150%"), DuplicateCheckMode.Add, IdentifyBy.None).Single();

        Assert.Equal(ImportResultType.HasWarnings, result.Type);
        // The header warning comes before the percentage warning.
        Assert.Equal(new[] { ValidationCodes.ImportJobHeaderError, ValidationCodes.ImportJobPercentageAbove100 }, result.ValidationResults.Select(v => v.Code));
        var job = file.Service<IJobService>().GetJobByIdentifier("400");
        // The bad flag becomes false and the percentage becomes 0, and the job is still stored.
        Assert.Equal((false, 0m), (job.IsHeader, job.PercentCompleted));
    }

    [Fact]
    public void UpdateModeChangesTheStoredRecordAndSkipModeLeavesItAlone()
    {
        var file = TestCompanyFile.Open();
        // rent is read directly after each import, so the checks rely on the service changing this
        // same instance.
        var rent = ImportExportTests.StoredAccount(file, "6-1000", "Rent");
        rent.SubType = SubAccountType.Expense;
        var import = file.Service<IAccountImportService>();

        import.Import(file, ImportExportFile.Tab("AccountNumber\tAccountName", "61000\tOffice rent"), DuplicateCheckMode.Skip, IdentifyBy.Identifier);
        Assert.Equal("Rent", rent.AccountName);
        import.Import(file, ImportExportFile.Tab("AccountNumber\tAccountName", "61000\tOffice rent"), DuplicateCheckMode.Update, IdentifyBy.Identifier);

        // Update renamed the account, and the count of 1 shows it added none.
        Assert.Equal(("Office rent", 1), (rent.AccountName, file.Service<IAccountService>().GetAllItems().Count()));
    }

    [Fact]
    public void AnAustralianAccountImportFormatsTheBsbAndTypesAnAccountWithNoTypeByItsNumber()
    {
        var file = TestCompanyFile.Open();

        var results = file.Service<IAccountImportService>().Import(file, ImportExportFile.Tab(
            "AccountNumber\tAccountName\tAccountType\tBankingDetails.BankDetails.BankNumber\tBankingDetails.BankDetails.BankAccountNumber",
            "11110\tCheque Account\tBank\t062001\t12345678",
            "31000\tOwner's Capital\t\t\t",
            "81000\tInterest Income\t\t\t"), DuplicateCheckMode.Update, IdentifyBy.Identifier);

        ImportExportFile.AssertNoErrors(results);
        var accounts = file.Service<IAccountService>();
        // The six-digit "062001" is stored as "062-001".
        Assert.Equal("062-001", accounts.GetAccountByIdentifier("1-1110").BankingDetails.BankDetails.BankNumber);
        // With no AccountType, "31000" becomes Equity and "81000" becomes OtherIncome.
        Assert.Equal((SubAccountType.Equity, SubAccountType.OtherIncome), (accounts.GetAccountByIdentifier("3-1000").SubType, accounts.GetAccountByIdentifier("8-1000").SubType));
    }

    [Fact]
    public void ASecondBudgetImportChangesTheMonthItNames()
    {
        var file = TestCompanyFile.Open();
        // With the year starting in July 2026, ThisYearPeriod1 is July 2026 and ThisYearPeriod2 is
        // August, the months read at the end.
        file.AccountingProperties.StartOfFinancialYear = new DateTime(2026, 7, 1);
        var rent = ImportExportTests.StoredAccount(file, "6-1100", "Rent");
        var import = file.Service<IAccountBudgetImportService>();

        import.Import(file, ImportExportFile.Tab("AccountNumber\tBudgets.ThisYearPeriod1\tBudgets.ThisYearPeriod2", "61100\t100.00\t100.00"), DuplicateCheckMode.Update, IdentifyBy.Identifier);
        // Names only period 1, so only July should change.
        ImportExportFile.AssertNoErrors(import.Import(file, ImportExportFile.Tab("AccountNumber\tBudgets.ThisYearPeriod1", "61100\t250.00"), DuplicateCheckMode.Update, IdentifyBy.Identifier));

        var budgets = file.Service<IAccountBudgetService>();
        // July holds the new 250, and August keeps the 100 from the first import.
        Assert.Equal((250m, 100m), (budgets.GetItemByKey(new AccountBudgetKey(rent.Id, 2026, 7)).Amount, budgets.GetItemByKey(new AccountBudgetKey(rent.Id, 2026, 8)).Amount));
    }

    [Fact]
    public void RejectModeReportsTheDuplicateWithTheImportsOwnCodeAndKeepsTheStoredRecord()
    {
        var file = TestCompanyFile.Open();
        var items = file.Service<IItemService>();
        var widget = items.GetNewItem();
        (widget.ItemNumber, widget.ItemName) = ("WIDGET", "Widget");
        items.InsertItem(widget);

        // A row whose ItemNumber is already stored meets RejectWithCode.
        var results = file.Service<IItemImportService>().Import(file, ImportExportFile.Tab("ItemNumber\tItemName", "WIDGET\tGadget"), DuplicateCheckMode.RejectWithCode, IdentifyBy.Identifier);

        // The duplicate is reported with ItemCodeInUse.
        Assert.Equal(ValidationCodes.ItemCodeInUse, results.Single().ValidationResults.Single(v => v.Severity == Severity.Error).Code);
        // The stored item keeps its name, and no second item was added.
        Assert.Equal(("Widget", 1), (widget.ItemName, items.GetAllItems().Count()));
    }

    [Fact]
    public void HeadersWithoutAMandatoryFieldAreRefusedAndThoseTheLayoutLacksLeftOut()
    {
        var helper = TestCompanyFile.Open().Service<IImportHelperService>();
        // The settings for the general job layout, used for both header checks.
        var jobs = new ImportSettings { Type = ImportExportTypes.Job, SubType = ImportExportSubTypes.Job_General, IdentifyBy = IdentifyBy.None, DuplicateCheckMode = DuplicateCheckMode.Add };

        // Headers without Identifier give one problem.
        var missing = helper.ValidateHeaders(jobs, new[] { "Name", "IsHeader" }).Single();

        // The problem names the missing Identifier field.
        Assert.Equal((ValidationCodes.IntImportMissingMandatoryField, "Identifier"), (missing.Code, missing.PropertyName));
        // "Colour" is not in the job layout, yet it raises no problem: it is left out, not
        // refused.
        Assert.Empty(helper.ValidateHeaders(jobs, new[] { "Identifier", "Name", "Colour" }));
    }

    [Fact]
    public void AnImportRefusesAModeOrIdentifierItDoesNotAccept()
    {
        var file = TestCompanyFile.Open();
        var text = ImportExportFile.Tab("AccountNumber\tAccountName", "61000\tRent");

        // Delete is a mode the account import refuses, and Import throws.
        Assert.Throws<HuxleyApplicationException>(() => file.Service<IAccountImportService>().Import(file, text, DuplicateCheckMode.Delete, IdentifyBy.Identifier));
        // Name is an identifier the account import refuses, and Import throws.
        Assert.Throws<HuxleyApplicationException>(() => file.Service<IAccountImportService>().Import(file, text, DuplicateCheckMode.Update, IdentifyBy.Name));
        // Neither refused import stored an account.
        Assert.Empty(file.Service<IAccountService>().GetAllItems());
    }

    [Fact]
    public void TheImportsOfferedLeaveOutThoseTheProductLacks()
    {
        // AccountingLite offers a smaller set of import types than the default product.
        var lite = TestCompanyFile.Open(ProductCode.AccountingLite).Service<IImportMetadataService>().GetMetadata().TypeMetadata.Select(t => t.Type).ToList();
        var full = TestCompanyFile.Open().Service<IImportMetadataService>().GetMetadata().TypeMetadata.Select(t => t.Type).ToList();

        Assert.Contains(ImportExportTypes.Account, lite);
        Assert.DoesNotContain(ImportExportTypes.Job, lite);
        Assert.DoesNotContain(ImportExportTypes.InventoryAdjustment, lite);
        Assert.DoesNotContain(ImportExportTypes.Activity, lite);
        Assert.Contains(ImportExportTypes.Activity, full);
        Assert.Contains(ImportExportTypes.Job, full);
    }

    /// <summary>
    /// With no jobs stored, ExportData returns null. That check has to come before a job is
    /// inserted.
    /// </summary>
    [Fact]
    public void AnExportRefusesAFieldItsLayoutLacksOrAFormatItCannotWriteAndWritesNoFileWithoutRecords()
    {
        var file = TestCompanyFile.Open();
        var export = file.Service<IJobExportService>();
        var identifier = new[] { new PropertyMapping { ColumnNumber = 0, Property = "Identifier" } };

        Assert.Null(export.ExportData("TAB", identifier, null));
        file.Service<IJobService>().InsertItem(file.Service<IJobService>().GetNewItem());
        // Once a job exists, a field missing from the job layout makes ExportData throw, whereas
        // the header check above only leaves such a field out.
        Assert.Throws<HuxleyApplicationException>(() => export.ExportData("TAB", new[] { new PropertyMapping { ColumnNumber = 0, Property = "Colour" } }, null));
        // "XLS" is a format the export refuses.
        Assert.Throws<HuxleyApplicationException>(() => export.ExportData("XLS", identifier, null));
    }

    [Fact]
    public void AnAccountWithTransactionsInItsBankRegisterStaysADetailAccount()
    {
        var file = TestCompanyFile.Open();
        var bank = ImportExportTests.StoredAccount(file, "1-1180", "Bank");
        // Holds the transaction that puts entries against the bank account.
        var transfer = file.Stored<IJournalTransaction>();
        transfer.DateOccurred = new DateTime(2025, 3, 1);
        // One debit line and one credit line of 50 each, both against the bank account.
        foreach (var isCredit in new[] { false, true })
        {
            var line = file.New<IJournalLine>();
            (line.AccountId, line.IsCredit, line.Amount.Value) = (bank.Id, isCredit, 50m);
            transfer.JournalLines.Add(line);
        }

        // "11180" is the stored 1-1180, and the "H" asks for it to become a header.
        var result = file.Service<IAccountImportService>().Import(file, ImportExportFile.Tab("AccountNumber\tAccountName\tIsHeader", "11180\tBank\tH"),
            DuplicateCheckMode.Update, IdentifyBy.Identifier).Single();

        // Contains is used because this code may not be the only result.
        Assert.Contains(ValidationCodes.ImportRecordAccountHeaderBankRegisterUseNotPermitted, result.ValidationResults.Select(v => v.Code));
        // The account was not turned into a header.
        Assert.False(bank.IsHeader);
    }
}
