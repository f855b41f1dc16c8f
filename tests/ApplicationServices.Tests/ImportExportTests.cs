/*
 * Tests the import and export services by feeding them delimited text and by exporting stored
 * records into a second, fresh company file. ImportExportFile wraps a service's header-driven
 * import and all-fields export, so a test can round-trip data: it seeds records in one file,
 * exports them, then imports the text into a new file that holds the records the rows refer to.
 * Import maps each header label to an offered property, sets the service's data cache, and imports
 * one record group at a time. AssertNoErrors allows warnings but fails on any error-severity
 * validation. The retail import manager tests pass row arrays directly instead of text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.API.Services.TimeBilling;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using Xunit;

namespace ApplicationServices.Tests;

/// <summary>Reads and writes data files as the import and export screens do: the file's header row names the fields.</summary>
internal static class ImportExportFile
{
    /// <summary>
    /// Imports tab-delimited text (header row first) through the service as the import helper does, record group by record group, each
    /// column mapped to the property its label offers (columns no property offers are left out); one that only checks stores nothing.
    /// </summary>
    public static List<IImportResult> Import(this IIntImportService service, CompanyFile file, string text, DuplicateCheckMode mode, IdentifyBy identifyBy, ImportExportFormat format = ImportExportFormat.Tab, bool checkOnly = false)
    {
        // The service is given a data cache over this file before any records are read.
        service.Cache = new OnlineDataCache(file);
        // The text is encoded as UTF-8 and read with a header first line, in the record format the
        // service declares, which decides how rows are grouped.
        using (var data = new ImportData(new MemoryStream(Encoding.UTF8.GetBytes(text)), format, ImportExportFirstLine.Header, service.RecordFormat))
        {
            // The offered properties are listed once, so each header label is matched against the
            // same list.
            var properties = service.GetProperties().ToList();
            // The Select index is the column's position in the header; a label that matches no
            // property gives a null Property, and the Where below drops that column.
            var mappings = data.GetHeader().Fields
                .Select((label, column) => new PropertyMapping { ColumnNumber = column, Property = properties.FirstOrDefault(p => p.Label == label)?.Label })
                .Where(m => m.Property != null)
                .ToList();
            // The file version comes from the data reader; checkOnly is passed as SuppressChanges
            // so that a check-only import stores nothing.
            var settings = new ImportSettings { DuplicateCheckMode = mode, IdentifyBy = identifyBy, FileVersion = data.FileVersion, SuppressChanges = checkOnly };
            var results = new List<IImportResult>();
            // GetNextRecords returns the next record group, one line for a single-line format or a
            // block of lines for a multiline one, and each group is imported on its own.
            while (!data.EndOfData)
            {
                results.AddRange(service.ImportData(settings, mappings, data.GetNextRecords().Select(r => r.Fields).ToList()));
            }
            return results;
        }
    }

    /// <summary>Exports every field the service offers (of the layout named, if given), in the order it offers them, as tab-delimited text.</summary>
    public static string Export(this IExportService service, string layout = "")
    {
        // Fields are kept when their attribute's text starts with the layout; the default empty
        // layout keeps every field, while a prefix such as "ConTaxCode_" keeps only that layout's
        // fields.
        var mappings = service.GetProperties().Where(p => p.Attribute.ToString().StartsWith(layout, StringComparison.Ordinal))
            .Select((p, column) => new PropertyMapping { ColumnNumber = column, Property = p.Label }).ToList();
        // The same labels passed as the mapping are also passed as the list of fields to write.
        using (var stream = service.ExportData("TAB", mappings, null, null, null, mappings.Select(m => m.Property).ToList()))
        {
            // The whole exported stream is read as text while the using block still holds it open.
            return new StreamReader(stream).ReadToEnd();
        }
    }

    /// <summary>
    /// Exported text with its header row in the import's labels (each column the import's field of the same attribute), as a user maps the
    /// columns, leaving unmapped those named.
    /// </summary>
    public static string InImportLabels(string exported, IExportService export, IIntImportService import, params string[] unmapped)
    {
        // A label can occur more than once, so each label keeps the attribute of its first field,
        // and each attribute keeps the import label of its first field.
        var attributes = export.GetProperties().GroupBy(p => p.Label).ToDictionary(g => g.Key, g => g.First().Attribute);
        var labels = import.GetProperties().GroupBy(p => p.Attribute).ToDictionary(g => g.Key, g => g.First().Label);
        // Carriage returns are stripped before splitting on line feeds, so lines ending in CRLF
        // and in LF both split cleanly.
        var lines = exported.Replace("\r", "").Split('\n');
        // Only the second line, the header row, is rewritten. A column is left with an empty label
        // when its export label has no attribute, when the attribute has no import label, or when
        // the label is in unmapped.
        lines[1] = string.Join("\t", lines[1].Split('\t').Select(l => attributes.TryGetValue(l, out var a) && labels.TryGetValue(a, out var label) && !unmapped.Contains(label) ? label : ""));
        // The lines are joined again with CRLF, and the line before the header and the data rows
        // stay as they were exported.
        return string.Join("\r\n", lines);
    }

    public static string Tab(params string[] lines)
    {
        // The last line also ends with CRLF, so the text ends with a line break.
        return string.Join("\r\n", lines) + "\r\n";
    }

    public static void AssertNoErrors(IEnumerable<IImportResult> results)
    {
        // Only Severity.Error fails this check; results with warnings still pass.
        Assert.All(results, r => Assert.DoesNotContain(r.ValidationResults, v => v.Severity == Severity.Error));
    }
}

public class ImportExportTests
{
    [Fact]
    public void JobImportStoresEachJobWithItsParentCustomerAndProgress()
    {
        var file = TestCompanyFile.Open();
        var customer = file.Service<ICardService>().GetNewCustomer();
        customer.CompanyName = "Acme Pty Ltd";
        file.Service<ICardService>().InsertItem(customer);

        // Rows are marked H for header or D for detail; the detail job names its parent by
        // identifier and its customer by company name, and gives its progress as "45%".
        var results = file.Service<IJobImportService>().Import(file, ImportExportFile.Tab(
            "Identifier\tName\tIsHeader\tParentJobId\tIsInActive\tPercentCompleted\tStartDate\tCustomerCardId",
            "100\tFit-outs\tH\t\tN\t\t\t",
            "110\tShop fit-out\tD\t100\tN\t45%\t2026-07-01\tAcme Pty Ltd"), DuplicateCheckMode.Add, IdentifyBy.None);

        // All later assertions read back through the job service by identifier, so the import must
        // have stored both jobs.
        ImportExportFile.AssertNoErrors(results);
        var jobs = file.Service<IJobService>();
        var parent = jobs.GetJobByIdentifier("100");
        var job = jobs.GetJobByIdentifier("110");
        Assert.True(parent.IsHeader);
        Assert.Equal(("Shop fit-out", false, true), (job.Name, job.IsHeader, job.IsVisible));
        Assert.Equal((parent.Id, customer.Id), (job.ParentJobId, job.CustomerCardId));
        // The "45%" text is stored as 45m, and the date text as a DateTime.
        Assert.Equal((45m, new DateTime(2026, 7, 1)), (job.PercentCompleted, job.StartDate));
    }

    [Fact]
    public void JobExportWritesTheStoredJobsInTheLayoutTheImportReads()
    {
        var file = TestCompanyFile.Open();
        var jobs = file.Service<IJobService>();
        // New marks the job visible before the callback runs, so the callback can override any
        // field New set.
        var parent = jobs.InsertItem(New(jobs, "200", "Civil works", j => j.IsHeader = true));
        jobs.InsertItem(New(jobs, "210", "Drainage", j => { j.ParentJobId = parent.Id; j.PercentCompleted = 60m; j.StartDate = new DateTime(2026, 3, 2); }));

        // The export uses the default layout, so every field the service offers is written.
        var text = file.Service<IJobExportService>().Export();

        // A separate, empty company file receives the text, so the parent job link must be rebuilt
        // from the exported identifiers.
        var copy = TestCompanyFile.Open();
        ImportExportFile.AssertNoErrors(copy.Service<IJobImportService>().Import(copy, text, DuplicateCheckMode.Add, IdentifyBy.None));
        var copied = copy.Service<IJobService>();
        var job = copied.GetJobByIdentifier("210");
        Assert.True(copied.GetJobByIdentifier("200").IsHeader);
        Assert.Equal(("Drainage", copied.GetJobByIdentifier("200").Id), (job.Name, job.ParentJobId));
        Assert.Equal((60m, new DateTime(2026, 3, 2), true), (job.PercentCompleted, job.StartDate, job.IsVisible));
    }

    [Fact]
    public void CustomListValueImportAddsEachValueToTheListItsTypeAndNumberName()
    {
        var file = TestCompanyFile.Open();
        // The lists are stored with Index 0 and 1, but the import's ListIndex column names them as
        // 1 and 2.
        var colours = StoredList(file, CustomListType.Inventory, 0);
        var regions = StoredList(file, CustomListType.Card, 1);

        var results = file.Service<ICustomListValueImportService>().Import(file, ImportExportFile.Tab(
            "Value\tType\tListIndex",
            "Red\tI\t1",
            "North\tC\t2"), DuplicateCheckMode.CreateNew, IdentifyBy.Identifier);

        ImportExportFile.AssertNoErrors(results);
        var values = file.Service<ICustomListValueService>();
        Assert.Equal(new[] { "Red" }, values.GetValuesByList(colours.Id).Select(v => v.Value));
        Assert.Equal(new[] { "North" }, values.GetValuesByList(regions.Id).Select(v => v.Value));
    }

    [Theory]
    [InlineData(ComplianceRegion.Australia)]
    [InlineData(ComplianceRegion.NewZealand)]
    public void CustomListExportWritesTheStoredValuesInTheLayoutTheImportReads(ComplianceRegion region)
    {
        // The theory runs the same round trip for two regions, with the export file and the import
        // file in the same region.
        var file = TestCompanyFile.Open(ProductCode.Accounting, region);
        var values = file.Service<ICustomListValueService>();
        // Each value is written to a list made on the spot: a sale list with Index 2 and an
        // inventory list with Index 0.
        foreach (var (list, text) in new[] { (StoredList(file, CustomListType.Sale, 2), "Walk-in"), (StoredList(file, CustomListType.Inventory, 0), "Blue") })
        {
            var value = values.GetNewItem();
            value.CustomListId = list.Id;
            value.Value = text;
            values.InsertItem(value);
        }

        var exported = file.Service<ICustomListValueExportService>().Export();

        var copy = TestCompanyFile.Open(ProductCode.Accounting, region);
        // The import finds each value's list by type and index, so the copy needs matching lists
        // stored before it imports.
        var sales = StoredList(copy, CustomListType.Sale, 2);
        var items = StoredList(copy, CustomListType.Inventory, 0);
        ImportExportFile.AssertNoErrors(copy.Service<ICustomListValueImportService>().Import(copy, exported, DuplicateCheckMode.CreateNew, IdentifyBy.Identifier));
        var copied = copy.Service<ICustomListValueService>();
        Assert.Equal(("Walk-in", "Blue"), (copied.GetValuesByList(sales.Id).Single().Value, copied.GetValuesByList(items.Id).Single().Value));
    }

    [Fact]
    public void TaxCodeImportStoresEachCodeWithItsAccountsByNumber()
    {
        var file = TestCompanyFile.Open();
        var collected = StoredAccount(file, "2-1310", "GST Collected");
        var paid = StoredAccount(file, "2-1330", "GST Paid");

        // CollectedAccountId is given without a dash and PaidAccountId with one, and both must
        // resolve to the stored accounts.
        var results = file.Service<ITaxCodeImportService>().Import(file, ImportExportFile.Tab(
            "Code\tDescription\tCodeType\tRate\tCollectedAccountId\tPaidAccountId",
            "GST\tGoods and services tax\t1\t10\t21310\t2-1330"), DuplicateCheckMode.Full, IdentifyBy.Code);

        ImportExportFile.AssertNoErrors(results);
        var code = file.Service<ITaxCodeService>().GetAllItems().Single();
        // CodeType "1" is expected to become TaxCodeType.Gst, and the rate text "10" the double
        // 10.
        Assert.Equal(("GST", "Goods and services tax", TaxCodeType.Gst, 10d), (code.Code, code.Description, code.CodeType, code.Rate));
        Assert.Equal((collected.Id, paid.Id), (code.CollectedAccountId, code.PaidAccountId));
    }

    [Fact]
    public void ConsolidatedTaxCodeExportWritesABlockPerCodeThatTheImportReadsBack()
    {
        var file = TestCompanyFile.Open();
        var codes = file.Service<ITaxCodeService>();
        var gst = codes.InsertItem(NewTaxCode(codes, "GST", TaxCodeType.Gst));
        var lct = codes.InsertItem(NewTaxCode(codes, "LCT", TaxCodeType.Sales));
        var both = NewTaxCode(codes, "GL", TaxCodeType.Consolidated);
        // The consolidated code lists its child codes by their stored Ids, so both children are
        // inserted first.
        both.Children.Add(gst.Id);
        both.Children.Add(lct.Id);
        codes.InsertItem(both);
        var export = file.Service<ITaxCodeExportService>();
        // With IsConsolidated set, this export service writes the consolidated layout, and the
        // "ConTaxCode_" prefix then keeps only that layout's fields.
        export.IsConsolidated = true;

        var text = export.Export("ConTaxCode_");

        var copy = TestCompanyFile.Open();
        var copied = copy.Service<ITaxCodeService>();
        // The children are re-created in the copy so the consolidated block can find them by code,
        // as its Ids there differ.
        var copiedGst = copied.InsertItem(NewTaxCode(copied, "GST", TaxCodeType.Gst));
        var copiedLct = copied.InsertItem(NewTaxCode(copied, "LCT", TaxCodeType.Sales));
        var import = copy.Service<ITaxCodeImportService>();
        import.IsConsolidated = true;
        // The import also has IsConsolidated set, which makes it read the multiline blocks that
        // the consolidated export wrote.
        ImportExportFile.AssertNoErrors(import.Import(copy, text, DuplicateCheckMode.Full, IdentifyBy.Code));
        var consolidated = copied.GetAllItems().Single(c => c.Code == "GL");
        Assert.Equal(TaxCodeType.Consolidated, consolidated.CodeType);
        // The children are matched in the order they were exported: first GST, then LCT.
        Assert.Equal(new[] { copiedGst.Id, copiedLct.Id }, consolidated.Children);
    }

    [Fact]
    public void AccountImportStoresEachAccountWithItsTypeBalanceAndTaxCode()
    {
        var file = TestCompanyFile.Open();
        var gst = file.Service<ITaxCodeService>().InsertItem(NewTaxCode(file.Service<ITaxCodeService>(), "GST", TaxCodeType.Gst));

        // Account numbers are given as five digits without a dash; the test expects "11000" to be
        // stored as "1-1000", the first digit followed by a dash and the other four.
        var results = file.Service<IAccountImportService>().Import(file, ImportExportFile.Tab(
            "AccountNumber\tAccountName\tIsHeader\tAccountType\tOpeningBalance\tTaxCodeId\tClassificationForStatementOfCashFlow",
            "11000\tCurrent Assets\tH\t\t\t\t",
            "11110\tCheque Account\t\tBank\t1500.00\tGST\t",
            "41000\tSales\t\tIncome\t\tGST\tO",
            "12100\tDeposits paid\t\tOtherAsset\t\t\t"), DuplicateCheckMode.Update, IdentifyBy.Identifier);

        ImportExportFile.AssertNoErrors(results);
        var accounts = file.Service<IAccountService>();
        var header = accounts.GetAccountByIdentifier("1-1000");
        var bank = accounts.GetAccountByIdentifier("1-1110");
        var sales = accounts.GetAccountByIdentifier("4-1000");
        Assert.Equal(("Current Assets", true), (header.AccountName, header.IsHeader));
        // "Bank" sets the sub-type, "1500.00" the opening balance, and the tax code "GST" is
        // resolved to the stored code's Id.
        Assert.Equal((SubAccountType.Bank, 1500m, (int?)gst.Id), (bank.SubType, bank.OpeningBalance.Value, bank.TaxCodeId));
        // The code "O" stands for operating activities, and the imported account is visible
        // although the row has no visibility column.
        Assert.Equal((SubAccountType.Income, CashFlowClassification.OperatingActivities, true), (sales.SubType, sales.ClassificationForStatementOfCashFlow, sales.IsVisible));
        // An account that isn't revenue or expense, imported without a classification, is excluded from the statement of cash flows.
        Assert.Equal(CashFlowClassification.Excluded, accounts.GetAccountByIdentifier("1-2100").ClassificationForStatementOfCashFlow);
    }

    [Fact]
    public void AccountImportRefusesAnOpeningBalanceForTheCurrentEarningsAccountLinkedUnderAnotherName()
    {
        var file = TestCompanyFile.Open();
        // The account's name matches the row, but what counts is the default-account link made
        // below, which names it as the current earnings account.
        var earnings = StoredAccount(file, "3-9000", "Current Year Earnings");
        earnings.SubType = SubAccountType.Equity;
        // The link is stored directly as a default account setting, with its type and account Id
        // set in one assignment.
        var link = file.Stored<IDefaultAccountSetting>();
        (link.SettingType, link.AccountId) = (DefaultAccountSettingType.CurrentEarningsAccount, earnings.Id);

        // The row sets an opening balance of 7250.00 on that account, and Single expects exactly
        // one result.
        var result = file.Service<IAccountImportService>().Import(file, ImportExportFile.Tab(
            "AccountNumber\tAccountName\tAccountType\tOpeningBalance",
            "39000\tCurrent Year Earnings\tEquity\t7250.00"), DuplicateCheckMode.Update, IdentifyBy.Identifier).Single();

        Assert.Contains(result.ValidationResults, v => v.Code == ValidationCodes.ImportRecordAccountOpeningBalanceForCurrentEarningsAccountNotPermitted);
        // The refused balance leaves the stored account's opening balance at 0.
        Assert.Equal(0m, earnings.OpeningBalance.Value);
    }

    [Fact]
    public void AccountExportWritesTheStoredAccountsInTheLayoutTheImportReads()
    {
        var file = TestCompanyFile.Open();
        // A header account is exported along with the detail account, so the import must rebuild
        // the header flag.
        StoredAccount(file, "6-0000", "Expenses", true);
        var rent = StoredAccount(file, "6-1100", "Rent");
        rent.SubType = SubAccountType.Expense;
        rent.OpeningBalance.Value = 250m;
        rent.ClassificationForStatementOfCashFlow = CashFlowClassification.OperatingActivities;
        rent.IsVisible = true;

        var text = file.Service<IAccountExportService>().Export();

        var copy = TestCompanyFile.Open();
        // Identifying by Identifier with Update mode lets the rows create the accounts in the
        // empty copy.
        ImportExportFile.AssertNoErrors(copy.Service<IAccountImportService>().Import(copy, text, DuplicateCheckMode.Update, IdentifyBy.Identifier));
        var copied = copy.Service<IAccountService>();
        var copiedRent = copied.GetAccountByIdentifier("6-1100");
        Assert.True(copied.GetAccountByIdentifier("6-0000").IsHeader);
        Assert.Equal(("Rent", SubAccountType.Expense, 250m, true), (copiedRent.AccountName, copiedRent.SubType, copiedRent.OpeningBalance.Value, copiedRent.IsVisible));
        Assert.Equal(CashFlowClassification.OperatingActivities, copiedRent.ClassificationForStatementOfCashFlow);
    }

    [Fact]
    public void ImportHelperReadsAFileAndImportsEachRecordThroughTheMasterImport()
    {
        var file = TestCompanyFile.Open();
        var helper = file.Service<IImportHelperService>();
        var text = ImportExportFile.Tab("{}", "Identifier,Name,IsHeader", "300,Landscaping,H", "310,Paving,D");
        var settings = new ImportSettings { Type = ImportExportTypes.Job, SubType = ImportExportSubTypes.Job_General, DuplicateCheckMode = DuplicateCheckMode.Add, IdentifyBy = IdentifyBy.None };

        var headers = helper.GetFileHeaders(new MemoryStream(Encoding.UTF8.GetBytes(text)), ImportExportFormat.CSV, ImportExportFirstLine.Header);
        var results = helper.Import(new MemoryStream(Encoding.UTF8.GetBytes(text)), ImportExportFormat.CSV, ImportExportFirstLine.Header, settings).ToList();

        Assert.Equal((ImportFileVersion.AtLeast12_1, 4), (headers.Version, headers.LinesCount));
        Assert.Equal(new[] { "Identifier", "Name", "IsHeader" }, headers.Headers);
        Assert.Equal(new[] { 2, 3 }, results.Select(r => r.StartLine));
        ImportExportFile.AssertNoErrors(results.SelectMany(r => r.Result));
        var jobs = file.Service<IJobService>();
        Assert.Equal(("Landscaping", true, "Paving", false), (jobs.GetJobByIdentifier("300").Name, jobs.GetJobByIdentifier("300").IsHeader, jobs.GetJobByIdentifier("310").Name, jobs.GetJobByIdentifier("310").IsHeader));
    }

    [Fact]
    public void ImportMetadataListsEachImportWithItsRecordFormatFieldsAndModes()
    {
        var metadata = TestCompanyFile.Open().Service<IImportMetadataService>().GetMetadata();

        var accounts = metadata.TypeMetadata.Single(t => t.SubType == ImportExportSubTypes.Account_General);
        var consolidated = metadata.TypeMetadata.Single(t => t.SubType == ImportExportSubTypes.TaxCode_GeneralShortFormat);
        Assert.Equal(ImportExportRecordFormat.SingleLine, accounts.RecordFormat);
        Assert.Equal("AccountNumber", accounts.Properties.First().Label);
        Assert.Equal(new[] { DuplicateCheckMode.Update, DuplicateCheckMode.Skip }, accounts.Identifiers.Single().DuplicateCheckModes);
        // each mode offered is one mode (no composite of two that an import taking one of them refuses)
        Assert.All(metadata.TypeMetadata.SelectMany(t => t.Identifiers).SelectMany(i => i.DuplicateCheckModes), m => Assert.Equal(0, (int)m & ((int)m - 1)));
        Assert.Equal(ImportExportRecordFormat.Multiline, consolidated.RecordFormat);
        Assert.Equal(new[] { "Code", "Description", "Children" }, consolidated.Properties.Select(p => p.Label));
    }

    [Fact]
    public void AccountBudgetImportStoresEachPeriodsBudgetInTheMonthOfItsFinancialYear()
    {
        var file = TestCompanyFile.Open();
        // The start of the financial year decides which calendar month each budget period falls
        // in.
        file.AccountingProperties.StartOfFinancialYear = new DateTime(2026, 7, 1);
        var rent = StoredAccount(file, "6-1100", "Rent");

        // Periods count from the start of the financial year. With a start in month 7,
        // ThisYearPeriod1 is month 7 of that year, ThisYearPeriod7 rolls over to month 1 of the
        // next year, and NextYearPeriod1 is month 7 of the next year.
        var results = file.Service<IAccountBudgetImportService>().Import(file, ImportExportFile.Tab(
            "AccountNumber\tBudgets.ThisYearPeriod1\tBudgets.ThisYearPeriod7\tBudgets.NextYearPeriod1",
            "61100\t100.00\t110.00\t120.00"), DuplicateCheckMode.Update, IdentifyBy.Identifier);

        ImportExportFile.AssertNoErrors(results);
        var budgets = file.Service<IAccountBudgetService>();
        // AccountBudgetKey takes an account Id, a calendar year and a month.
        Assert.Equal((100m, 110m, 120m), (budgets.GetItemByKey(new AccountBudgetKey(rent.Id, 2026, 7)).Amount,
            budgets.GetItemByKey(new AccountBudgetKey(rent.Id, 2027, 1)).Amount, budgets.GetItemByKey(new AccountBudgetKey(rent.Id, 2027, 7)).Amount));
    }

    [Fact]
    public void AccountBudgetExportWritesEachAccountsBudgetsInTheLayoutTheImportReads()
    {
        var file = TestCompanyFile.Open();
        file.AccountingProperties.StartOfFinancialYear = new DateTime(2026, 7, 1);
        StoredAccount(file, "6-0000", "Expenses", true);
        var rent = StoredAccount(file, "6-1100", "Rent");
        var budgets = file.Service<IAccountBudgetService>();
        // Month 3 of the following calendar year is the ninth period of this financial year.
        var march = budgets.GetItemByKey(new AccountBudgetKey(rent.Id, 2027, 3));
        march.Amount = 75m;
        // The budget is changed through Update, and the change must appear in the export.
        budgets.Update(march);

        var text = file.Service<IAccountBudgetExportService>().Export();

        var copy = TestCompanyFile.Open();
        // The copy needs the same financial year start, or the exported periods would fall in
        // other months.
        copy.AccountingProperties.StartOfFinancialYear = new DateTime(2026, 7, 1);
        StoredAccount(copy, "6-0000", "Expenses", true);
        var copiedRent = StoredAccount(copy, "6-1100", "Rent");
        ImportExportFile.AssertNoErrors(copy.Service<IAccountBudgetImportService>().Import(copy, text, DuplicateCheckMode.Update, IdentifyBy.Identifier));
        Assert.Equal(75m, copy.Service<IAccountBudgetService>().GetItemByKey(new AccountBudgetKey(copiedRent.Id, 2027, 3)).Amount);
    }

    [Fact]
    public void ActivityImportStoresEachActivityWithItsRateIncomeAccountAndTaxCode()
    {
        var file = TestCompanyFile.Open();
        var income = StoredAccount(file, "4-1000", "Fees");
        var gst = file.Service<ITaxCodeService>().InsertItem(NewTaxCode(file.Service<ITaxCodeService>(), "GST", TaxCodeType.Gst));

        // IdentifyBy.DataId is passed here; both rows name the income account by number and the
        // tax code by its code.
        var results = file.Service<IActivityImportService>().Import(file, ImportExportFile.Tab(
            "Identifier\tName\tUnitType\tChargeable\tRateToUse\tRate\tIncomeAccountId\tSoldTaxCodeId\tUnitDescription\tIsVisible",
            "CONSULT\tConsulting\t\t\tA\t120.00\t4-1000\tGST\t\tN",
            "ADMIN\tAdministration\t\t\tA\t60.00\t4-1000\tGST\t\t"), DuplicateCheckMode.Update, IdentifyBy.DataId);

        ImportExportFile.AssertNoErrors(results);
        var activity = file.Service<IActivityService>().GetActivityByIdentifier("CONSULT");
        // A blank UnitType is expected to give Hourly and a blank Chargeable to give true, while
        // "A" in RateToUse gives ActivityRateSource.Activity.
        Assert.Equal(("Consulting", ActivityUnit.Hourly, true, ActivityRateSource.Activity, 120m), (activity.Name, activity.ActivityUnitType, activity.Chargeable, activity.ActivityRateType, activity.Rate));
        // A blank UnitDescription is expected to become "Hour".
        Assert.Equal((income.Id, gst.Id, "Hour", true), (activity.IncomeAccountId, activity.SoldTaxCodeId, activity.UnitDescription, activity.IsVisible));
        Assert.True(file.Service<IActivityService>().GetActivityByIdentifier("ADMIN").IsVisible);
    }

    [Fact]
    public void ActivityExportWritesTheStoredActivitiesInTheLayoutTheImportReads()
    {
        var file = TestCompanyFile.Open();
        var income = StoredAccount(file, "4-2000", "Labour");
        var gst = file.Service<ITaxCodeService>().InsertItem(NewTaxCode(file.Service<ITaxCodeService>(), "GST", TaxCodeType.Gst));
        var activities = file.Service<IActivityService>();
        var labour = activities.GetNewItem();
        (labour.Identifier, labour.Name, labour.ActivityUnitType, labour.Chargeable, labour.ActivityRateType, labour.Rate) = ("LAB", "Labour", ActivityUnit.Hourly, true, ActivityRateSource.Activity, 85m);
        (labour.IncomeAccountId, labour.SoldTaxCodeId, labour.UnitDescription, labour.IsVisible) = (income.Id, gst.Id, "Hour", true);
        // The activity is stored through the service with every field set, so the export has
        // values to write for each column checked.
        activities.InsertItem(labour);

        var text = file.Service<IActivityExportService>().Export();

        var copy = TestCompanyFile.Open();
        // The copy needs the income account and tax code, under the same number and code, for the
        // imported activity to resolve them.
        var copiedIncome = StoredAccount(copy, "4-2000", "Labour");
        copy.Service<ITaxCodeService>().InsertItem(NewTaxCode(copy.Service<ITaxCodeService>(), "GST", TaxCodeType.Gst));
        ImportExportFile.AssertNoErrors(copy.Service<IActivityImportService>().Import(copy, text, DuplicateCheckMode.Update, IdentifyBy.DataId));
        var copied = copy.Service<IActivityService>().GetActivityByIdentifier("LAB");
        Assert.Equal(("Labour", ActivityRateSource.Activity, 85m, copiedIncome.Id, true), (copied.Name, copied.ActivityRateType, copied.Rate, copied.IncomeAccountId, copied.IsVisible));
    }

    [Fact]
    public void ItemImportStoresEachItemAsBoughtSoldAndInventoriedWithItsAccountsAndPrices()
    {
        var file = TestCompanyFile.Open();
        var (asset, income, costOfSales, gst) = ItemSetup(file);

        // The accounts are named by five-digit numbers and the tax codes by code; "Y" marks the
        // item as purchased, sold and inventoried.
        var results = file.Service<IItemImportService>().Import(file, ImportExportFile.Tab(
            "ItemNumber\tItemName\tIsPurchased\tIsSold\tIsInventoried\tAssetAccountId\tIncomeAccountId\tCostOfSalesAccountId\tStandardCost\tBuyTaxCodeId\tBaseSellingPrice\tSellTaxCodeId",
            "WIDGET\tWidget\tY\tY\tY\t11300\t41000\t51000\t12.50\tGST\t25.00\tGST"), DuplicateCheckMode.RejectWithCode, IdentifyBy.Identifier);

        ImportExportFile.AssertNoErrors(results);
        var item = file.Service<IItemService>().GetItemByNumber("WIDGET");
        Assert.Equal(("Widget", true, true, true), (item.ItemName, item.IsPurchased, item.IsSold, item.IsInventoried));
        // The three numbers map to the inventory asset, income and cost of sales accounts, stored
        // on the item as InventoriedAcctId, SellAcctId and BuyAcctId.
        Assert.Equal(((int?)asset.Id, (int?)income.Id, (int?)costOfSales.Id), (item.InventoriedAcctId, item.SellAcctId, item.BuyAcctId));
        Assert.Equal((12.50m, (int?)gst.Id, (decimal?)25.00m, (int?)gst.Id), (item.PurchasedItem.StandardCost, item.PurchasedItem.BuyTaxCodeId, item.SoldItem.BaseSellingPrice, item.SoldItem.SellTaxCodeId));
        // The test expects the base selling price to fill six price matrix lines.
        Assert.Equal(6, item.SoldItem.PriceMatrix.Count(line => line.PriceForQuantity == 25.00m));
    }

    [Fact]
    public void ItemExportWritesTheStoredItemsInTheLayoutTheImportReads()
    {
        var file = TestCompanyFile.Open();
        var (asset, income, costOfSales, gst) = ItemSetup(file);
        var items = file.Service<IItemService>();
        // Only sale fields are set, so the exported item is not purchased.
        var item = items.GetNewItem();
        (item.ItemNumber, item.ItemName, item.IsSold, item.SellAcctId) = ("BOLT", "Bolt", true, income.Id);
        (item.SoldItem.BaseSellingPrice, item.SoldItem.SellTaxCodeId) = (1.20m, gst.Id);
        items.InsertItem(item);

        var text = file.Service<IItemExportService>().Export();

        var copy = TestCompanyFile.Open();
        // The copy's asset and cost of sales accounts are discarded, since the exported item
        // refers only to the income account and the tax code.
        var (_, copiedIncome, _, copiedGst) = ItemSetup(copy);
        ImportExportFile.AssertNoErrors(copy.Service<IItemImportService>().Import(copy, text, DuplicateCheckMode.RejectWithCode, IdentifyBy.Identifier));
        var copied = copy.Service<IItemService>().GetItemByNumber("BOLT");
        // IsPurchased is expected to stay false after the round trip.
        Assert.Equal(("Bolt", true, false, (int?)copiedIncome.Id), (copied.ItemName, copied.IsSold, copied.IsPurchased, copied.SellAcctId));
        Assert.Equal(((decimal?)1.20m, (int?)copiedGst.Id), (copied.SoldItem.BaseSellingPrice, copied.SoldItem.SellTaxCodeId));
    }

    [Fact]
    public void InventoryAdjustmentImportStoresEachBlockAsAnAdjustmentWithALinePerRow()
    {
        var file = TestCompanyFile.Open();
        var (widget, bolt, account) = AdjustmentSetup(file);

        // A row with an empty EventId continues the adjustment above it, and an empty line ends
        // the block; so IA1 gets two lines and IA2 gets one.
        var results = file.Service<IInventoryAdjustmentImportService>().Import(file, ImportExportFile.Tab(
            "EventId\tDateOccurred\tMemo\tItemId\tQuantity\tUnitAmount\tAmount\tAccountId",
            "IA1\t2026-07-05\tStocktake\tWIDGET\t10\t2.50\t25.00\t51000",
            "\t\t\tBOLT\t4\t\t2.00\t51000",
            "",
            "IA2\t2026-07-06\tFound\tBOLT\t5\t1.00\t\t51000"), DuplicateCheckMode.Individual, IdentifyBy.AllMatch);

        ImportExportFile.AssertNoErrors(results);
        var adjustments = file.Service<IInventoryAdjustmentEventService>().GetAllItems().ToList();
        Assert.Equal(new[] { "IA1", "IA2" }, adjustments.Select(a => a.EventId));
        Assert.Equal(("Stocktake", new DateTime(2026, 7, 5)), (adjustments[0].Memo, adjustments[0].DateOccurred));
        Assert.Equal(new[] { ((int?)widget.Id, 10m, 25.00m), (bolt.Id, 4m, 2.00m) }, adjustments[0].Lines.Select(l => (l.ItemId, l.UnitCount.Value, l.TotalAmount.Value)));
        // The BOLT row gives no unit amount, so it comes from amount divided by quantity: 2.00 / 4
        // = 0.5.
        Assert.Equal((0.5m, (int?)account.Id), (adjustments[0].Lines[1].UnitAmount.Value, adjustments[0].Lines[1].AccountId));
        // IA2 gives no amount, so the total comes from quantity times unit amount: 5 × 1.00 =
        // 5.00.
        Assert.Equal(5.00m, adjustments[1].Lines.Single().TotalAmount);
    }

    [Fact]
    public void InventoryAdjustmentImportWritesDownWhatIsOnHandButNoMore()
    {
        var file = TestCompanyFile.Open();
        var (widget, _, _) = AdjustmentSetup(file);
        // The stored adjustment puts 8 units of the item on hand before either import.
        Adjusted(file, widget.Id, new DateTime(2026, 7, 1), 8m, 20.00m);

        // Writing down 3 of the 8 units leaves 5 on hand, so this import passes.
        var writeDown = file.Service<IInventoryAdjustmentImportService>().Import(file, ImportExportFile.Tab("EventId\tDateOccurred\tItemId\tQuantity\tUnitAmount\tAmount\tAccountId", "IA2\t2026-07-05\tWIDGET\t-3\t2.50\t-7.50\t51000"),
            DuplicateCheckMode.Individual, IdentifyBy.AllMatch);
        // Writing down 6 more would take the 5 units left below zero, so this import is refused.
        var tooMany = file.Service<IInventoryAdjustmentImportService>().Import(file, ImportExportFile.Tab("EventId\tDateOccurred\tItemId\tQuantity\tUnitAmount\tAmount\tAccountId", "IA3\t2026-07-06\tWIDGET\t-6\t2.50\t-15.00\t51000"),
            DuplicateCheckMode.Individual, IdentifyBy.AllMatch);

        ImportExportFile.AssertNoErrors(writeDown);
        Assert.Contains(tooMany.SelectMany(r => r.ValidationResults), v => v.Code == ValidationCodes.NegativeQuantityOnHand);
        // The refused IA3 is not stored; only the adjustment made by Adjusted and IA2 remain.
        Assert.Equal(new[] { "", "IA2" }, file.Service<IInventoryAdjustmentEventService>().GetAllItems().Select(a => a.EventId));
        Assert.Contains(tooMany.SelectMany(r => r.ValidationResults), v => v.Code == ValidationCodes.NegativeQuantityOnHand);
    }

    /// <summary>An inventory adjustment of the item's stock stored on the day: the units and their value.</summary>
    internal static IInventoryAdjustmentEvent Adjusted(CompanyFile file, int itemId, DateTime date, decimal units, decimal amount)
    {
        // The adjustment is stored directly in the file, without the adjustment service or an
        // import, and only the date and one line are set.
        var adjustment = file.New<IInventoryAdjustmentEvent>();
        adjustment.DateOccurred = date;
        var line = file.New<IInventoryAdjustmentEventLine>();
        (line.ItemId, line.UnitCount, line.TotalAmount) = (itemId, units, amount);
        adjustment.Lines.Add(line);
        // The stored adjustment is returned so callers can refer to it.
        return file.Stored(adjustment);
    }

    [Fact]
    public void InventoryAdjustmentExportWritesEachAdjustmentAsABlockTheImportReadsBack()
    {
        var file = TestCompanyFile.Open();
        var (widget, bolt, account) = AdjustmentSetup(file);
        var adjustments = file.Service<IInventoryAdjustmentEventService>();
        List<IInventoryAdjustmentEvent> copied;
        // Each adjustment gets one line of its item at a unit amount of 2, so its total is
        // quantity × 2: 6.00 for IA7 and 12.00 for IA8.
        foreach (var (number, item, quantity) in new[] { ("IA7", widget, 3m), ("IA8", bolt, 6m) })
        {
            var adjustment = adjustments.GetNewItem();
            (adjustment.EventId, adjustment.DateOccurred, adjustment.Memo) = (number, new DateTime(2026, 8, 1), "Count " + number);
            var line = adjustments.GetNewLine();
            (line.ItemId, line.UnitCount, line.UnitAmount, line.TotalAmount, line.AccountId) = (item.Id, quantity, 2m, quantity * 2m, account.Id);
            adjustment.Lines.Add(line);
            adjustments.InsertItem(adjustment);
        }

        // The current culture is saved so the finally block can restore it for later tests in the
        // same process.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("en-AU");
        try
        {
            // The export writes amounts in dollars, as the Australian file's culture reads them back.
            var text = file.Service<IInventoryAdjustmentExportService>().Export();

            var copy = TestCompanyFile.Open();
            // The copy needs the same item numbers and account for the exported rows to resolve.
            AdjustmentSetup(copy);
            ImportExportFile.AssertNoErrors(copy.Service<IInventoryAdjustmentImportService>().Import(copy, text, DuplicateCheckMode.Individual, IdentifyBy.AllMatch));
            // The copies are read inside the try, while the culture is still set, and checked
            // after it is restored.
            copied = copy.Service<IInventoryAdjustmentEventService>().GetAllItems().ToList();
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        Assert.Equal(new[] { ("IA7", "Count IA7", 3m, 6.00m), ("IA8", "Count IA8", 6m, 12.00m) },
            copied.Select(a => (a.EventId, a.Memo, a.Lines.Single().UnitCount.Value, a.Lines.Single().TotalAmount.Value)));
    }

    [Fact]
    public void RetailImportManagerReportsEachTaxCodeRowTheCompanyFileDoesNotHave()
    {
        var file = TestCompanyFile.Open();
        file.Service<ITaxCodeService>().InsertItem(NewTaxCode(file.Service<ITaxCodeService>(), "GST", TaxCodeType.Gst));

        // The rows are passed as arrays of fields: a known code, an empty row, then a code the
        // file does not have.
        var results = file.Service<IRetailImportManagerContainerService>().ImportData(new[]
        {
            new[] { "0", "GST" },
            new[] { "", "" },
            new[] { "0", "VAT" },
        }, false, ImportFileVersion.AtLeast12_1).ToList();

        // Only the VAT row gives a result; the GST row and the empty row give none.
        var result = Assert.Single(results);
        Assert.Equal((ImportResultType.HasErrors, ValidationCodes.TaxCodeInvalid), (result.Type, result.ValidationResults.Single().Code));
        // The result carries the row that failed, so its fields can be shown back to the user.
        Assert.Equal(new[] { "0", "VAT" }, result.RecordLines.Single());
    }

    [Fact]
    public void RetailImportManagerStoresEachJournalInTurnAndReportsARowItCannotRead()
    {
        var file = TestCompanyFile.Open();
        file.Service<ITaxCodeService>().InsertItem(NewTaxCode(file.Service<ITaxCodeService>(), "FRE", TaxCodeType.ExemptOut));
        StoredAccount(file, "1-1110", "Cheque account");
        StoredAccount(file, "4-1000", "Sales");
        // The first row of each journal holds the id; the second row has one field fewer than the
        // first.
        var journal = new Func<string, string[][]>(id => new[]
        {
            new[] { "3", id, "03/08/2026", "Takings", "1-1110", "", "100.00", "", "FRE" },
            new[] { "", "03/08/2026", "Takings", "4-1000", "100.00", "", "", "FRE" },
        });

        // ToList runs the whole enumeration, so both journals are processed before they are read
        // back.
        file.Service<IRetailImportManagerContainerService>().ImportData(journal("GJ1").Concat(journal("GJ2")).ToArray(), false, ImportFileVersion.AtLeast12_1).ToList();

        Assert.Equal(new[] { "GJ1", "GJ2" }, file.Service<IGeneralAccountingService>().GetAllItems().Select(j => j.EventId));
        // A null second row must give a result with an error and not throw; Assert.Single runs the
        // enumeration.
        var unread = Assert.Single(file.Service<IRetailImportManagerContainerService>().ImportData(new[] { journal("GJ3")[0], null }, false, ImportFileVersion.AtLeast12_1));
        Assert.Equal((ImportResultType.HasErrors, ValidationCodes.HuxleyImportOutOfBoundException), (unread.Type, unread.ValidationResults.Single().Code));
    }

    /// <summary>
    /// The rows in these tests refer to the items as WIDGET and BOLT and to the account as 51000,
    /// which matches the "5-1000" stored here.
    /// </summary>
    private static (IItem, IItem, IAccount) AdjustmentSetup(CompanyFile file)
    {
        var items = file.Service<IItemService>();
        var widget = items.GetNewItem();
        widget.ItemNumber = "WIDGET";
        var bolt = items.GetNewItem();
        bolt.ItemNumber = "BOLT";
        // The items are inserted in the order of the tuple, widget first, and the inserted items
        // are returned.
        return (items.InsertItem(widget), items.InsertItem(bolt), StoredAccount(file, "5-1000", "Cost of sales"));
    }

    private static (IAccount, IAccount, IAccount, ITaxCode) ItemSetup(CompanyFile file)
    {
        // The tax code and accounts are stored under the code and numbers that the item rows use.
        var gst = file.Service<ITaxCodeService>().InsertItem(NewTaxCode(file.Service<ITaxCodeService>(), "GST", TaxCodeType.Gst));
        return (StoredAccount(file, "1-1300", "Inventory"), StoredAccount(file, "4-1000", "Sales"), StoredAccount(file, "5-1000", "Cost of sales"), gst);
    }

    /// <summary>
    /// The account is inserted with only its number, name and header flag set; callers change other
    /// fields on the returned instance.
    /// </summary>
    internal static IAccount StoredAccount(CompanyFile file, string number, string name, bool isHeader = false)
    {
        var accounts = file.Service<IAccountService>();
        var account = accounts.GetNewItem();
        account.Identifier = number;
        account.AccountName = name;
        account.IsHeader = isHeader;
        return accounts.InsertItem(account);
    }

    /// <summary>
    /// The tax code is built but not inserted; callers insert it or add it to a parent first.
    /// </summary>
    private static ITaxCode NewTaxCode(ITaxCodeService codes, string code, TaxCodeType type)
    {
        var taxCode = codes.GetNewItem();
        taxCode.Code = code;
        taxCode.Description = code + " code";
        taxCode.CodeType = type;
        return taxCode;
    }

    /// <summary>
    /// Import rows name a list by its type and index, so those two fields are the ones set here.
    /// </summary>
    internal static ICustomList StoredList(CompanyFile file, CustomListType type, int index)
    {
        var lists = file.Service<ICustomListService>();
        var list = lists.GetNewItem();
        list.Type = type;
        list.Index = index;
        return lists.InsertItem(list);
    }

    private static IJob New(IJobService jobs, string number, string name, Action<IJob> set)
    {
        var job = jobs.GetNewItem();
        job.Identifier = number;
        job.Name = name;
        // The job is made visible before the callback runs, so a callback can set IsVisible back
        // to false.
        job.IsVisible = true;
        set(job);
        return job;
    }

    [Fact]
    public void ItemImportLinksTheItemToTheStoredSupplierItNames()
    {
        var file = TestCompanyFile.Open();
        // The supplier is stored as a card of supplier type, and the import must find it by its
        // company name.
        var supplier = file.Stored<ICard>();
        (supplier.Type, supplier.CompanyName) = (CardType.Supplier, "Acme Parts");

        // The SupplierId column holds the supplier's company name; the import must turn it into
        // that card's Id.
        var results = file.Service<IItemImportService>().Import(file, ImportExportFile.Tab("ItemNumber\tItemName\tIsPurchased\tSupplierId", "BOLT\tBolt\tY\tAcme Parts"),
            DuplicateCheckMode.RejectWithCode, IdentifyBy.Identifier);

        ImportExportFile.AssertNoErrors(results);
        Assert.Equal(supplier.Id, file.Service<IItemService>().GetItemByNumber("BOLT").PurchasedItem.SupplierId);
    }
}
