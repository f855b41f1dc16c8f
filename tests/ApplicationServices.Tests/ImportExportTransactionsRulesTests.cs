using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using Xunit;

namespace ApplicationServices.Tests;

public class ImportExportTransactionsRulesTests
{
    /// <summary>The one rejected block's result: its lines as the file gave them, and its error codes.</summary>
    private static (IEnumerable<IEnumerable<string>> Lines, IEnumerable<ValidationCodes> Errors) Rejected(IEnumerable<IImportResult> results)
    {
        var rejected = results.Single(r => r.Type == ImportResultType.HasErrors);
        return (rejected.RecordLines, rejected.ValidationResults.Where(v => v.Severity == Severity.Error).Select(v => v.Code).Distinct());
    }

    private static CompanyFile FileWithAccounts()
    {
        var file = TestCompanyFile.Open();
        ImportExportTests.StoredAccount(file, "1-1110", "Cheque account");
        ImportExportTests.StoredAccount(file, "4-1000", "Sales");
        ImportExportTests.StoredAccount(file, "4-0000", "Income", isHeader: true);
        return file;
    }

    [Theory]
    [InlineData("1-1110\t100.00\tN", "4-1000\t90.00\tY", ValidationCodes.LineTotalAmountsNotBalanced)]
    [InlineData("1-1110\t100.00\tN", "4-9999\t100.00\tY", ValidationCodes.InvalidAccountNumber)]
    public void AGeneralJournalEntryThatDoesNotBalanceOrNamesAnUnknownAccountIsReportedAndNotStored(string debit, string credit, ValidationCodes expected)
    {
        var file = FileWithAccounts();

        var results = file.Service<IGeneralJournalImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "EventId\tAccountId\tAmount\tIsCredit",
            "GJ1\t" + debit,
            "GJ1\t" + credit,
            "",
            "GJ2\t1-1110\t5.00\tN",
            "GJ2\t4-1000\t5.00\tY"), DuplicateCheckMode.AllowDuplicate, IdentifyBy.AccountName);

        var (lines, errors) = Rejected(results);
        Assert.Equal(new[] { "GJ1", "GJ1" }, lines.Select(l => l.First()));
        Assert.Equal(new[] { expected }, errors);
        Assert.Equal("GJ2", file.Service<IGeneralAccountingService>().GetAllItems().Single().EventId);
    }

    [Theory]
    [InlineData("1-1110\t100.00\tN", "4-1000\t90.00\tY", ValidationCodes.GeneralAccountingEvent_DebitIsNotEqualToCredit)]
    [InlineData("1-1110\t100.00\tN", "4-0000\t100.00\tY", ValidationCodes.GeneralAccountingEvent_InvalidAccount)]
    public void ATransactionJournalThatDoesNotBalanceOrPostsToAHeaderAccountIsReportedAndNotStored(string debit, string credit, ValidationCodes expected)
    {
        var file = FileWithAccounts();

        var results = file.Service<ITransactionJournalImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "EventId\tAccountId\tAmount\tIsCredit",
            "TJ1\t" + debit,
            "TJ1\t" + credit), DuplicateCheckMode.ImportFileOnly, IdentifyBy.Huxley);

        Assert.Equal(new[] { expected }, Rejected(results).Errors);
        Assert.Empty(file.Service<IGeneralAccountingService>().GetAllItems());
    }
}
