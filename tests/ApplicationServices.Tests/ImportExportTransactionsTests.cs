/*
 * Drives the transaction import and export services of a company file opened by
 * TestCompanyFile.Open. It covers general and transaction journals, retail takings, accountant
 * accounts, sales, purchases, bill and invoice payments, spend and receive money, activity slips
 * and timesheets. Each import test first stores the accounts, cards, tax codes, jobs, items or
 * activities the text refers to. It then passes tab-separated text built by ImportExportFile.Tab
 * to an import service, asserts no errors and reads the stored entities back. Export tests store
 * entities, call Export and compare the text by position or by header label, sometimes
 * re-importing it into a second file. The Stored* helpers are internal static, so other classes of
 * the assembly can call them, and Rows turns an export into labelled fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.API.Services.TimeBilling;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using Xunit;

namespace ApplicationServices.Tests;

/// <summary>
/// Each test opens its own company file, so no stored entity carries over from one test to another
/// and GetAllItems().Single() proves the import stored exactly one event.
/// </summary>
public class ImportExportTransactionsTests
{
    /// <summary>
    /// Two rows sharing EventId GJ000001 must become one entry of two lines, in file order, with
    /// the job and description kept per line.
    /// </summary>
    [Fact]
    public void GeneralJournalImportStoresEachEntryWithItsLinesAccountsAndJob()
    {
        var file = TestCompanyFile.Open();
        var rent = ImportExportTests.StoredAccount(file, "6-1100", "Rent");
        var accrued = ImportExportTests.StoredAccount(file, "2-1100", "Accrued expenses");
        // The job's identifier J100 is what the JobId column names; the import resolves it to this
        // job's Id.
        var job = StoredJob(file, "J100");

        // IdentifyBy.AccountName is passed, yet the AccountId column gives account numbers such as
        // 6-1100, and the test expects these to resolve to the stored accounts.
        var results = file.Service<IGeneralJournalImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "EventId\tDateOccurred\tMemo\tAccountId\tAmount\tIsCredit\tJobId\tDescription",
            "GJ000001\t2026-07-01\tAccrue rent\t6-1100\t1000.00\tN\tJ100\tJuly rent",
            "GJ000001\t2026-07-01\tAccrue rent\t2-1100\t1000.00\tY\t\tRent payable"), DuplicateCheckMode.AllowDuplicate, IdentifyBy.AccountName);

        ImportExportFile.AssertNoErrors(results);
        var entry = file.Service<IGeneralAccountingService>().GetAllItems().Single();
        Assert.Equal(("GJ000001", "Accrue rent", new DateTime(2026, 7, 1)), (entry.EventId, entry.Memo, entry.DateOccurred));
        // The credit line has an empty JobId field, so its JobId is expected to be null rather
        // than zero; the (int?) cast makes the tuple types match for Assert.Equal.
        Assert.Equal(new[] { (rent.Id, 1000m, false, (int?)job.Id, "July rent"), (accrued.Id, 1000m, true, null, "Rent payable") },
            entry.Lines.Select(l => (l.AccountId.Value, l.Amount.Value, l.IsCredit, l.JobId, l.Description)));

        // Blocks split by one or more blank lines, including a trailing one, import as separate
        // entries, so the two blank strings and the final empty string must not create entries or
        // errors. The header here lacks JobId and Description, showing those columns are optional.
        ImportExportFile.AssertNoErrors(file.Service<IGeneralJournalImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "EventId\tDateOccurred\tMemo\tAccountId\tAmount\tIsCredit",
            "GJ000002\t2026-08-01\tAccrue rent\t6-1100\t1000.00\tN",
            "GJ000002\t2026-08-01\tAccrue rent\t2-1100\t1000.00\tY",
            "", "",
            "GJ000003\t2026-09-01\tAccrue rent\t6-1100\t1000.00\tN",
            "GJ000003\t2026-09-01\tAccrue rent\t2-1100\t1000.00\tY",
            ""), DuplicateCheckMode.AllowDuplicate, IdentifyBy.AccountName));
        // The new entries come after GJ000001 in import order, so a second import adds to the
        // stored journals rather than replacing them.
        Assert.Equal(new[] { "GJ000001", "GJ000002", "GJ000003" }, file.Service<IGeneralAccountingService>().GetAllItems().Select(e => e.EventId));
    }

    /// <summary>
    /// Headers are matched to fields by label without regard to case: "eventid" still maps to
    /// EventId.
    /// </summary>
    [Fact]
    public void MasterImportImportsATransactionsLinesThroughTheImportOfItsTypeMappingHeadersByLabel()
    {
        var file = TestCompanyFile.Open();
        var rent = ImportExportTests.StoredAccount(file, "6-1100", "Rent");
        var accrued = ImportExportTests.StoredAccount(file, "2-1100", "Accrued expenses");
        var master = file.Service<IMasterImportService>();
        // Type and SubType pick which import the master service delegates to; the duplicate mode
        // and identify-by choice travel with them in the settings.
        var settings = new ImportSettings { Type = ImportExportTypes.GeneralJournal, SubType = ImportExportSubTypes.GeneralJournal_General, DuplicateCheckMode = DuplicateCheckMode.AllowDuplicate, IdentifyBy = IdentifyBy.AccountName };
        // The last header has no matching field; the test expects ValidateHeaders to report
        // nothing for it and the import to ignore its values "x" and "y".
        var headers = new[] { "eventid", "DateOccurred", "Memo", "AccountId", "Amount", "IsCredit", "Unknown column" };

        // ValidateHeaders runs separately from Import; its empty result is checked below, after
        // the rows are imported.
        var headerResults = master.ValidateHeaders(settings, headers);
        // The rows are given as arrays of fields, one per header, not as text, and ToList forces
        // the lazy result sequence so the import runs before the asserts.
        var results = master.Import(settings, headers, new[]
        {
            new[] { "GJ000009", "2026-07-31", "Accrue rent", "6-1100", "500.00", "N", "x" },
            new[] { "GJ000009", "2026-07-31", "Accrue rent", "2-1100", "500.00", "Y", "y" }
        }).ToList();

        Assert.Empty(headerResults);
        ImportExportFile.AssertNoErrors(results);
        var entry = file.Service<IGeneralAccountingService>().GetAllItems().Single();
        Assert.Equal(("GJ000009", "Accrue rent"), (entry.EventId, entry.Memo));
        Assert.Equal(new[] { (rent.Id, false), (accrued.Id, true) }, entry.Lines.Select(l => (l.AccountId.Value, l.IsCredit)));
    }

    /// <summary>
    /// Retail Manager text is comma-separated with CRLF line ends and starts with a header line
    /// naming the export; each day's takings form one journal, and a blank line separates days.
    /// </summary>
    [Fact]
    public void RetailManagerImportReadsTheFilesHeaderAndImportsTheJournalOfTakingsOfEachDay()
    {
        var file = TestCompanyFile.Open();
        var bank = ImportExportTests.StoredAccount(file, "1-1110", "Cheque account");
        var sales = ImportExportTests.StoredAccount(file, "4-1000", "Sales");
        var service = file.Service<IRetailManagerImportService>();
        // Each journal block is two rows: the first carries an event number, the second starts
        // with an empty field and continues the same journal. The leading number fields are kept
        // as the test gives them.
        var text = string.Join("\r\n", "Retail Manager Export,Version 3",
            "3,RM000001,2026-07-31,Takings,1-1110,550.00,,,,550.00,,,,",
            ",2026-07-31,Takings,4-1000,,550.00,,,,550.00,,,",
            "",
            "3,RM000002,2026-08-01,Takings,1-1110,220.00,,,,220.00,,,,",
            ",2026-08-01,Takings,4-1000,,220.00,,,,220.00,,,");

        // OpenData, GetHeader and ImportData are called in that order on the same data object;
        // GetHeader reads the first line before rows are imported.
        var data = service.OpenData(new MemoryStream(Encoding.UTF8.GetBytes(text)));
        var header = service.GetHeader(data);
        // The second argument is passed as false; ToList runs the import once so later reads see
        // what it stored.
        var results = service.ImportData(data, false).ToList();

        // Only the text before the first comma comes back as the header; the version field is not
        // part of it.
        Assert.Equal("Retail Manager Export", header);
        ImportExportFile.AssertNoErrors(results);
        var journals = file.Service<IGeneralAccountingService>().GetAllItems().ToList();
        Assert.Equal(new[] { ("RM000001", "Takings", new DateTime(2026, 7, 31)), ("RM000002", "Takings", new DateTime(2026, 8, 1)) },
            journals.Select(j => (j.EventId, j.Memo, j.DateOccurred)));
        // The bank row is the debit and the sales row the credit, each 550 with no tax code given.
        Assert.Equal(new[] { (bank.Id, 550m, false), (sales.Id, 550m, true) }, journals[0].Lines.Select(l => (l.AccountId.Value, l.Amount.Value, l.IsCredit)));
        Assert.Equal(new[] { (bank.Id, 220m, false), (sales.Id, 220m, true) }, journals[1].Lines.Select(l => (l.AccountId.Value, l.Amount.Value, l.IsCredit)));
    }

    /// <summary>
    /// A takings line with a tax code is stored net of tax, and a file holding any invalid row
    /// stores none of its journals.
    /// </summary>
    [Fact]
    public void RetailManagerImportTakesTheTaxOutOfATakingsLineAndStoresNothingOfAFileItRejects()
    {
        var file = TestCompanyFile.Open();
        var bank = ImportExportTests.StoredAccount(file, "1-1110", "Cheque account");
        var sales = ImportExportTests.StoredAccount(file, "4-1000", "Sales");
        // Two sales tax codes are stored: N-T at rate 0 and T33 at rate 33, used as a percentage.
        foreach (var (code, rate) in new[] { ("N-T", 0d), ("T33", 33d) })
        {
            // Properties are set on the object after file.Stored returns it, through a tuple
            // assignment.
            var taxCode = file.Stored<ITaxCode>();
            (taxCode.Code, taxCode.CodeType, taxCode.Rate) = (code, TaxCodeType.Sales, rate);
        }
        var service = file.Service<IRetailManagerImportService>();
        // Wraps each call: prepends the header line, reads the header, then imports and
        // materialises the results, so every call is a complete file import.
        IEnumerable<IImportResult> Import(params string[] lines)
        {
            var data = service.OpenData(new MemoryStream(Encoding.UTF8.GetBytes(string.Join("\r\n", new[] { "Retail Manager Export,Version 3" }.Concat(lines)))));
            service.GetHeader(data);
            return service.ImportData(data, false).ToList();
        }

        ImportExportFile.AssertNoErrors(Import("3,RM000001,2026-07-31,Takings,1-1110,133.00,,,N-T", ",2026-07-31,Takings,4-1000,,133.00,,T33"));
        // The second file's sales row names job J9, which no stored job has, so the file is
        // rejected with UseInvalidJob.
        var rejected = Import("3,RM000002,2026-08-31,Takings,1-1110,50.00,,,N-T", ",2026-08-31,Takings,4-1000,,50.00,J9,N-T");

        Assert.Contains(rejected.SelectMany(r => r.ValidationResults), v => v.Code == ValidationCodes.UseInvalidJob);
        // Single proves the rejected file stored nothing, not even its valid bank row.
        var journal = file.Service<IGeneralAccountingService>().GetAllItems().Single();
        Assert.Equal(new[] { (bank.Id, 133m, 0m, false), (sales.Id, 100m, 33m, true) }, journal.Lines.Select(l => (l.AccountId.Value, l.Amount.Value, l.TaxTransaction.EffectiveTaxAmount.Value, l.IsCredit)));
        // The journal balances once tax is added back: debit 133 + 0 = 133, credit 100 + 33 = 133,
        // signed sum 133 − 133 = 0.
        Assert.Equal(0m, journal.Lines.Sum(l => (l.Amount.Value + l.TaxTransaction.EffectiveTaxAmount.Value) * (l.IsCredit ? -1 : 1)));
    }

    /// <summary>
    /// Rows are eight fields each: account number without separator, name, a header flag and a type
    /// letter, with the rest empty here.
    /// </summary>
    [Fact]
    public void ReceiveFromAccountantImportsTheAccountantsAccountsAndWarnsOfATypeItCannotTake()
    {
        var file = TestCompanyFile.Open();

        // The second row is all empty; the test expects it to produce no result, so four rows give
        // three results.
        var results = file.Service<IReceiveFromAccountantService>().ImportData(new[]
        {
            new[] { "11110", "Cheque account", "", "C", "", "", "", "" },
            new[] { "", "", "", "", "", "", "", "" },
            new[] { "60000", "Expenses", "H", "", "", "", "", "" },
            new[] { "61100", "Rent", "", "X", "", "", "", "" }
        }, false).ToList();

        // Three results, one for each non-empty row, even the row whose type letter is refused.
        Assert.Equal(3, results.Count);
        // The only validation code across all results is the incorrect account type warning for
        // the row typed X.
        Assert.Equal(new[] { ValidationCodes.ReceiveFromAccountantIncorrectAccountType }, results.SelectMany(r => r.ValidationResults).Select(v => v.Code));
        var accounts = file.Service<IAccountService>();
        // Number 11110 is stored as account 1-1110, and type letter C gives the Bank subtype.
        Assert.Equal(("Cheque account", SubAccountType.Bank), (accounts.GetAccountByIdentifier("1-1110").AccountName, accounts.GetAccountByIdentifier("1-1110").SubType));
        // The H in the third field makes 60000 a header account, stored as 6-0000.
        Assert.True(accounts.GetAccountByIdentifier("6-0000").IsHeader);
        // The row with the refused type X is still stored with its name, so the warning does not
        // block the account.
        Assert.Equal("Rent", accounts.GetAccountByIdentifier("6-1100").AccountName);
    }

    /// <summary>
    /// Blank fields in the rows fall back to defaults: the second row's empty date takes the
    /// journal's date, the empty memo becomes "Imported Journal Entry" and the empty rate becomes
    /// 1.
    /// </summary>
    [Fact]
    public void TransactionJournalImportStoresEachJournalWithItsLines()
    {
        var file = TestCompanyFile.Open();
        var bank = ImportExportTests.StoredAccount(file, "1-1110", "Cheque account");
        var sales = ImportExportTests.StoredAccount(file, "4-1000", "Sales");

        // DuplicateCheckMode.ImportFileOnly with IdentifyBy.Huxley; account numbers are given with
        // the dash here.
        var results = file.Service<ITransactionJournalImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "EventId\tDateOccurred\tRate\tMemo\tAccountId\tAmount\tIsCredit",
            "TJ1\t2026-08-03\t\t\t1-1110\t250.00\tN",
            "TJ1\t\t\t\t4-1000\t250.00\tY"), DuplicateCheckMode.ImportFileOnly, IdentifyBy.Huxley);

        ImportExportFile.AssertNoErrors(results);
        var journal = file.Service<IGeneralAccountingService>().GetAllItems().Single();
        Assert.Equal(("TJ1", "Imported Journal Entry", new DateTime(2026, 8, 3), 1m), (journal.EventId, journal.Memo, journal.DateOccurred, journal.CurrencyExchangeRate));
        Assert.Equal(new[] { (bank.Id, 250m, false), (sales.Id, 250m, true) }, journal.Lines.Select(l => (l.AccountId.Value, l.Amount.Value, l.IsCredit)));
    }

    /// <summary>
    /// The export writes each entry as a block of lines that repeat the entry's fields, followed by
    /// a blank line.
    /// </summary>
    [Fact]
    public void GeneralJournalExportWritesAnEntryAsABlockOfLines()
    {
        var file = TestCompanyFile.Open();
        var rent = ImportExportTests.StoredAccount(file, "6-1100", "Rent");
        var accrued = ImportExportTests.StoredAccount(file, "2-1100", "Accrued expenses");
        var journals = file.Service<IGeneralAccountingService>();
        foreach (var (number, amount) in new[] { ("GJ000007", 1000m), ("GJ000008", 25.5m) })
        {
            // Entries are built through the service: GetNewItem for the event, GetLine for each
            // line, then InsertItem stores it with its lines.
            var entry = journals.GetNewItem();
            entry.EventId = number;
            entry.Memo = "Accrue rent";
            entry.DateOccurred = new DateTime(2026, 7, 1);
            entry.Lines.Add(JournalLine(journals, rent, amount, false));
            entry.Lines.Add(JournalLine(journals, accrued, amount, true));
            journals.InsertItem(entry);
        }

        // Export takes no arguments and returns all stored general journal entries as one string.
        var text = file.Service<IGeneralJournalExportService>().Export();

        // Dates are written as day/month/year without leading zeros (1/7/2026), amounts with a
        // dollar sign and thousands separator ($1,000.00), and the empty JobId and Description
        // leave trailing tabs. Split on '\n' after removing '\r' keeps the empty string after the
        // final newline.
        Assert.Equal(new[]
        {
            "{}",
            "EventId\tDateOccurred\tMemo\tAccountId\tAmount\tIsCredit\tJobId\tDescription",
            "GJ000007\t1/7/2026\tAccrue rent\t6-1100\t$1,000.00\tN\t\t",
            "GJ000007\t1/7/2026\tAccrue rent\t2-1100\t$1,000.00\tY\t\t",
            "",
            "GJ000008\t1/7/2026\tAccrue rent\t6-1100\t$25.50\tN\t\t",
            "GJ000008\t1/7/2026\tAccrue rent\t2-1100\t$25.50\tY\t\t",
            ""
        }, text.Replace("\r", "").Split('\n'));

        // read back by its import, the export gives the same journals
        var copy = TestCompanyFile.Open();
        // The copy needs accounts with the same numbers and names for the exported AccountId
        // values to resolve; only the Rent account's Id is compared.
        var copiedRent = ImportExportTests.StoredAccount(copy, "6-1100", "Rent");
        ImportExportTests.StoredAccount(copy, "2-1100", "Accrued expenses");
        // The export text is imported as it is, so the import must accept the export's date and
        // currency formats.
        ImportExportFile.AssertNoErrors(copy.Service<IGeneralJournalImportService>().Import(copy, text, DuplicateCheckMode.AllowDuplicate, IdentifyBy.AccountName));
        // Only the first line of each copied entry is checked, against the copy's own Rent account
        // Id, which may differ from the source file's.
        Assert.Equal(new[] { ("GJ000007", new DateTime(2026, 7, 1), "Accrue rent", 1000m, copiedRent.Id), ("GJ000008", new DateTime(2026, 7, 1), "Accrue rent", 25.5m, copiedRent.Id) },
            copy.Service<IGeneralAccountingService>().GetAllItems().Select(j => (j.EventId, j.DateOccurred, j.Memo, j.Lines[0].Amount.Value, j.Lines[0].AccountId.Value)));
    }

    /// <summary>
    /// Journal transactions are posted lines built with file.New, not general journal entries, and
    /// export with account numbers without the dash and no memo column.
    /// </summary>
    [Fact]
    public void TransactionJournalExportWritesEachJournalTransactionAsABlockOfLines()
    {
        var file = TestCompanyFile.Open();
        var bank = ImportExportTests.StoredAccount(file, "1-1110", "Cheque account");
        var sales = ImportExportTests.StoredAccount(file, "4-1000", "Sales");
        foreach (var (number, amount) in new[] { ("00000012", 99.95m), ("00000013", 10m) })
        {
            // EventIdentifier holds the number that the export writes in its EventId column.
            var transaction = file.New<IJournalTransaction>();
            transaction.EventIdentifier = number;
            transaction.DateOccurred = new DateTime(2026, 8, 3);
            transaction.JournalLines.Add(PostedLine(file, bank, amount, false));
            transaction.JournalLines.Add(PostedLine(file, sales, amount, true));
            file.Stored(transaction);
        }

        // Two transactions give two blocks, each ended by a blank line.
        var text = file.Service<ITransactionJournalExportService>().Export();

        Assert.Equal(new[]
        {
            "{}",
            "EventId\tDateOccurred\tAccountId\tAmount\tIsCredit\tJobId",
            "00000012\t3/8/2026\t11110\t$99.95\tN\t",
            "00000012\t3/8/2026\t41000\t$99.95\tY\t",
            "",
            "00000013\t3/8/2026\t11110\t$10.00\tN\t",
            "00000013\t3/8/2026\t41000\t$10.00\tY\t",
            ""
        }, text.Replace("\r", "").Split('\n'));
    }

    /// <summary>
    /// The export writes one header line, one AC line per non-header account except the one linked
    /// as capital, and one TR line per journal line dated inside the period.
    /// </summary>
    [Fact]
    public void ExportToCeeDataWritesTheAccountsButCapitalAndTheJournalLinesOfThePeriod()
    {
        // Opened with ProductCode.Huxley, unlike the other tests; the company name set next
        // appears in the CDS1 header line.
        var file = TestCompanyFile.Open(ProductCode.Huxley);
        file.Company.CompanyName = "Acme Pty Ltd";
        var bank = ImportExportTests.StoredAccount(file, "1-1110", "Cheque account");
        var capital = ImportExportTests.StoredAccount(file, "3-1000", "Owner's capital");
        // Stored as a header account; the expected output has no AC line for 4-0000.
        ImportExportTests.StoredAccount(file, "4-0000", "Income", isHeader: true);
        var sales = ImportExportTests.StoredAccount(file, "4-1000", "Sales");
        // A default account setting of type ParerosCapital pointing at the capital account keeps
        // that account out of the AC lines.
        var linked = file.Stored<IDefaultAccountSetting>();
        linked.SettingType = DefaultAccountSettingType.ParerosCapital;
        linked.AccountId = capital.Id;
        // The July transaction falls inside the 1 July to 31 July period; the August one falls
        // outside and must produce no TR lines.
        foreach (var (number, date, amount) in new[] { ("CR000012", new DateTime(2026, 7, 3), 99.95m), ("CR000013", new DateTime(2026, 8, 3), 10m) })
        {
            var transaction = file.New<IJournalTransaction>();
            transaction.EventIdentifier = number;
            transaction.DateOccurred = date;
            transaction.JournalLines.Add(PostedLine(file, bank, amount, false));
            transaction.JournalLines.Add(PostedLine(file, sales, amount, true));
            file.Stored(transaction);
        }

        // Fields are joined with '~' and lines end with CRLF; the period is written as dd/MM/yy in
        // the header.
        var text = file.Service<IExportToCeeDataService>().ExportToCeeData(new DateTime(2026, 7, 1), new DateTime(2026, 7, 31), "ALL");

        // The TR keys are built from line Ids, so the test reads the first stored transaction's
        // lines to get them.
        var lines = file.Entities(typeof(IJournalTransaction)).Cast<IJournalTransaction>().First().JournalLines;
        // Each TR line's first field is the date as yyMMdd (260703) followed by the line Id;
        // accounts keep the dash there while AC lines drop it, and the credit amount is negated
        // (-99.95).
        Assert.Equal(new[]
        {
            "CDS1~Acme Pty Ltd~01/07/26~31/07/26",
            "AC~11110~Cheque account",
            "AC~41000~Sales",
            "TR~260703" + lines[0].Id + "~03/07/26~1-1110~CR00012~99.95~~~",
            "TR~260703" + lines[1].Id + "~03/07/26~4-1000~CR00012~-99.95~~~",
            ""
        }, text.Split("\r\n"));
        // Clearing the linked account makes the capital account an ordinary account, so the second
        // export includes an AC line for 31000.
        linked.AccountId = null;
        text = file.Service<IExportToCeeDataService>().ExportToCeeData(new DateTime(2026, 7, 1), new DateTime(2026, 7, 31), "ALL");
        // Only the AC lines are compared; they are in account number order with the header account
        // still left out.
        Assert.Equal(new[] { "AC~11110~Cheque account", "AC~31000~Owner's capital", "AC~41000~Sales" }, text.Split("\r\n").Where(l => l.StartsWith("AC~")));
    }

    /// <summary>
    /// Builds an unsaved journal line for a journal transaction; the caller adds it to JournalLines
    /// before storing the transaction.
    /// </summary>
    private static IJournalLine PostedLine(CompanyFile file, IAccount account, decimal amount, bool isCredit)
    {
        var line = file.New<IJournalLine>();
        line.AccountId = account.Id;
        line.Amount.Value = amount;
        line.IsCredit = isCredit;
        return line;
    }

    /// <summary>
    /// Builds a general journal line through the service's GetLine; it is stored only when the
    /// entry it joins is inserted.
    /// </summary>
    private static IGeneralAccountingEventLine JournalLine(IGeneralAccountingService journals, IAccount account, decimal amount, bool isCredit)
    {
        var line = journals.GetLine();
        line.AccountId = account.Id;
        line.Amount.Value = amount;
        line.IsCredit = isCredit;
        return line;
    }

    /// <summary>
    /// Each line gets tax from its code: GST at 10 gives 1000 × 10% = 100 and 200 × 10% = 20.
    /// </summary>
    [Fact]
    public void ServiceSalesImportStoresAnInvoiceWithItsLinesAndTheirTax()
    {
        var file = TestCompanyFile.Open();
        var customer = StoredCustomer(file, "Acme Pty Ltd");
        var income = ImportExportTests.StoredAccount(file, "4-1000", "Sales");
        var gst = StoredTaxCode(file, "GST", 10);

        // IdentifyBy.None is passed, and the Name column still resolves the stored customer, as
        // the CardId assert shows.
        var results = file.Service<ISalesServiceImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "Name\tInvoicesNo\tDateInvoices\tDescription\tAccountNO\tAmount\tTaxCode\tSalesStatus",
            "Acme Pty Ltd\t00000101\t2026-07-15\tConsulting\t4-1000\t1000.00\tGST\tI",
            "Acme Pty Ltd\t00000101\t2026-07-15\tTravel\t4-1000\t200.00\tGST\tI"), DuplicateCheckMode.UpdateDuplicates, IdentifyBy.None);

        ImportExportFile.AssertNoErrors(results);
        var sale = file.Service<ISaleEventService>().GetAllItems().Single();
        Assert.Equal(("00000101", customer.Id, new DateTime(2026, 7, 15)), (sale.EventId, sale.CardId.Value, sale.DateOccurred));
        // OfType keeps only service lines, so only the imported lines are compared, in file order.
        Assert.Equal(new[] { ("Consulting", 1000m, gst.Id, 100m), ("Travel", 200m, gst.Id, 20m) },
            sale.Lines.OfType<ISaleEventLine>().Select(l => (l.Description, l.Amount.Value, l.TaxTransaction.TaxCodeId, l.TaxTransaction.EffectiveTaxAmount.Value)));
        Assert.All(sale.Lines.OfType<ISaleEventLine>(), l => Assert.Equal(income.Id, l.AccountId));
    }

    /// <summary>
    /// An item line stores quantity, price, percent discount and total: 3 × 20.00 = 60, less 10% =
    /// 54.00, matching the Amount given.
    /// </summary>
    [Fact]
    public void ItemSalesImportStoresAnInvoiceWithItsItemLines()
    {
        var file = TestCompanyFile.Open();
        var customer = StoredCustomer(file, "Acme Pty Ltd");
        var income = ImportExportTests.StoredAccount(file, "4-2000", "Sales of goods");
        var widget = StoredItem(file, "W-1", income);

        var results = file.Service<ISalesItemImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "Name\tInvoicesNo\tDateInvoices\tItemNumber\tQuantity\tPrice\tItemLineDiscount\tAmount\tSalesStatus",
            "Acme Pty Ltd\t00000102\t2026-07-16\tW-1\t3\t20.00\t10\t54.00\tI"), DuplicateCheckMode.UpdateDuplicates, IdentifyBy.InvoiceNumber);

        ImportExportFile.AssertNoErrors(results);
        var sale = file.Service<ISaleEventService>().GetAllItems().Single();
        Assert.Equal(("00000102", customer.Id, new DateTime(2026, 7, 16)), (sale.EventId, sale.CardId.Value, sale.DateOccurred));
        var line = sale.Lines.OfType<ISaleEventItemLine>().Single();
        // The line's account is the item's income account, 4-2000, since the row names no account.
        Assert.Equal((widget.Id, income.Id, 3m, 20m, 10m, 54m), (line.ItemId.Value, line.AccountId.Value, line.UnitCount, line.UnitAmount.Value, line.PercentDiscount, line.TotalAmount.Value));
    }

    /// <summary>
    /// Each professional line keeps its own DetailDate, separate from the invoice date 2026-07-20.
    /// </summary>
    [Fact]
    public void ProfessionalSalesImportStoresAnInvoiceWithItsDatedLines()
    {
        var file = TestCompanyFile.Open();
        var customer = StoredCustomer(file, "Acme Pty Ltd");
        var fees = ImportExportTests.StoredAccount(file, "4-3000", "Fees");

        // The RecordID column carries the customer's Id, interpolated into the text, alongside the
        // name.
        var results = file.Service<ISalesProImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "Name\tRecordID\tInvoicesNo\tDateInvoices\tDetailDate\tDescription\tAccountNO\tAmount\tSalesStatus",
            $"Acme Pty Ltd\t{customer.Id}\t00000103\t2026-07-20\t2026-07-02\tSite visit\t4-3000\t300.00\tI",
            $"Acme Pty Ltd\t{customer.Id}\t00000103\t2026-07-20\t2026-07-09\tReport\t4-3000\t450.00\tI"), DuplicateCheckMode.Overwrite, IdentifyBy.Number);

        ImportExportFile.AssertNoErrors(results);
        var sale = file.Service<ISaleEventService>().GetAllItems().Single();
        Assert.Equal(("00000103", customer.Id), (sale.EventId, sale.CardId.Value));
        Assert.Equal(new[] { (new DateTime(2026, 7, 2), "Site visit", 300m), (new DateTime(2026, 7, 9), "Report", 450m) },
            sale.Lines.OfType<ISaleEventProfessionalLine>().Select(l => (l.Date.Value, l.Description, l.Amount.Value)));
        Assert.All(sale.Lines.OfType<ISaleEventProfessionalLine>(), l => Assert.Equal(fees.Id, l.AccountId));
    }

    /// <summary>
    /// An activity line takes its account from the activity's income account: CONSULT at 2.5 units
    /// × 120.00 = 300.00.
    /// </summary>
    [Fact]
    public void TimeBillingSalesImportStoresAnInvoiceWithItsActivityLines()
    {
        var file = TestCompanyFile.Open();
        var customer = StoredCustomer(file, "Acme Pty Ltd");
        var income = ImportExportTests.StoredAccount(file, "4-4000", "Consulting income");
        var consulting = StoredActivity(file, "CONSULT", income);

        // The ActivityId column gives the activity's identifier, matched with
        // IdentifyBy.ActivityOrItemNumber.
        var results = file.Service<ISalesTimebillingImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "Name\tInvoicesNo\tDateInvoices\tDetailDate\tActivityId\tUnitCount\tUnitAmount\tAmount\tSalesStatus",
            "Acme Pty Ltd\t00000104\t2026-07-21\t2026-07-03\tCONSULT\t2.5\t120.00\t300.00\tI"), DuplicateCheckMode.UpdateDuplicates, IdentifyBy.ActivityOrItemNumber);

        ImportExportFile.AssertNoErrors(results);
        var sale = file.Service<ISaleEventService>().GetAllItems().Single();
        Assert.Equal(("00000104", customer.Id), (sale.EventId, sale.CardId.Value));
        var line = sale.Lines.OfType<ISaleEventTimeBillingLine>().Single();
        Assert.Equal((new DateTime(2026, 7, 3), consulting.Id, income.Id, 2.5m, 120m, 300m),
            (line.Date.Value, line.ActivityId.Value, line.AccountId.Value, line.UnitCount, line.UnitAmount.Value, line.Amount.Value));
    }

    /// <summary>
    /// The simplest sales layout: description, account and amount with no tax code.
    /// </summary>
    [Fact]
    public void MiscellaneousSalesImportStoresAnInvoiceWithItsLines()
    {
        var file = TestCompanyFile.Open();
        var customer = StoredCustomer(file, "Acme Pty Ltd");
        var other = ImportExportTests.StoredAccount(file, "4-9000", "Other income");

        var results = file.Service<ISalesMiscImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "Name\tInvoicesNo\tDateInvoices\tDescription\tAccountNO\tAmount\tSalesStatus",
            "Acme Pty Ltd\t00000105\t2026-07-22\tScrap sold\t4-9000\t80.00\tI"), DuplicateCheckMode.UpdateDuplicates, IdentifyBy.InvoiceNumber);

        ImportExportFile.AssertNoErrors(results);
        var sale = file.Service<ISaleEventService>().GetAllItems().Single();
        Assert.Equal(("00000105", customer.Id, new DateTime(2026, 7, 22)), (sale.EventId, sale.CardId.Value, sale.DateOccurred));
        var line = sale.Lines.OfType<ISaleEventMiscellaneousLine>().Single();
        Assert.Equal(("Scrap sold", other.Id, 80m), (line.Description, line.AccountId.Value, line.Amount.Value));
    }

    /// <summary>
    /// Purchase imports mirror the sales ones: PoNumber is the event number, SupplierInvoiceNo is
    /// kept as the supplier's reference, and status B is given on each row.
    /// </summary>
    [Fact]
    public void ServicePurchasesImportStoresABillWithItsLinesAndTheirTax()
    {
        var file = TestCompanyFile.Open();
        var supplier = StoredSupplier(file, "Paper Co");
        var stationery = ImportExportTests.StoredAccount(file, "6-2000", "Stationery");
        var gst = StoredTaxCode(file, "GST", 10);

        var results = file.Service<IPurchaseServiceImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "Name\tPoNumber\tDateInvoices\tSupplierInvoiceNo\tDescription\tAccountNo\tAmount\tTaxCode\tPurchaseStatus",
            "Paper Co\t00000201\t2026-07-10\tINV-77\tPaper\t6-2000\t100.00\tGST\tB",
            "Paper Co\t00000201\t2026-07-10\tINV-77\tToner\t6-2000\t60.00\tGST\tB"), DuplicateCheckMode.Update, IdentifyBy.Id);

        ImportExportFile.AssertNoErrors(results);
        var bill = file.Service<IPurchaseEventService>().GetAllItems().Single();
        Assert.Equal(("00000201", supplier.Id, new DateTime(2026, 7, 10)), (bill.EventId, bill.CardId.Value, bill.DateOccurred));
        // GST at 10 gives 100 × 10% = 10 and 60 × 10% = 6. The filter on non-empty Description
        // limits the check to the imported lines, leaving out any bill line without one.
        Assert.Equal(new[] { ("Paper", 100m, gst.Id, 10m), ("Toner", 60m, gst.Id, 6m) },
            bill.Lines.Where(l => !string.IsNullOrEmpty(l.Description)).Select(l => (l.Description, l.Amount.Value, l.TaxTransaction.TaxCodeId, l.TaxTransaction.EffectiveTaxAmount.Value)));
        Assert.All(bill.Lines.Where(l => !string.IsNullOrEmpty(l.Description)), l => Assert.Equal(stationery.Id, l.AccountId));
    }

    /// <summary>
    /// The CardID column gives the supplier's Identifier, set here after the card is inserted.
    /// </summary>
    [Fact]
    public void ItemPurchasesImportStoresABillWithItsItemLines()
    {
        var file = TestCompanyFile.Open();
        var supplier = StoredSupplier(file, "Paper Co");
        supplier.Identifier = "SUP-7";
        var purchases = ImportExportTests.StoredAccount(file, "5-1000", "Purchases");
        var items = file.Service<IItemService>();
        var paper = items.GetNewItem();
        paper.ItemNumber = "P-1";
        paper.ItemName = "Paper";
        paper.IsPurchased = true;
        // BuyAcctId is the account the item line is expected to post to, as the assert on
        // AccountId shows.
        paper.BuyAcctId = purchases.Id;
        // The item returned by InsertItem is kept, so paper.Id below is the stored item's Id.
        paper = items.InsertItem(paper);

        // Quantity 10 at price 4.50 with no discount gives the total 45.00.
        var results = file.Service<IPurchaseItemImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "Name\tCardID\tPoNumber\tDateInvoices\tItemNumber\tQuantity\tReceived\tPrice\tItemDiscount\tTotal\tPurchaseStatus",
            "Paper Co\tSUP-7\t00000202\t2026-07-11\tP-1\t10\t10\t4.50\t0\t45.00\tB"), DuplicateCheckMode.ValuePair, IdentifyBy.Uid);

        ImportExportFile.AssertNoErrors(results);
        var bill = file.Service<IPurchaseEventService>().GetAllItems().Single();
        Assert.Equal(("00000202", supplier.Id, new DateTime(2026, 7, 11)), (bill.EventId, bill.CardId.Value, bill.DateOccurred));
        var line = bill.Lines.OfType<IPurchaseEventItemLine>().Single();
        Assert.Equal((paper.Id, purchases.Id, 10m, 4.5m, 45m), (line.ItemId.Value, line.AccountId.Value, line.UnitCount, line.UnitAmount.Value, line.TotalAmount.Value));
    }

    /// <summary>
    /// As in the professional sales import, the line carries its own DetailDate, 2026-07-01, before
    /// the bill date.
    /// </summary>
    [Fact]
    public void ProfessionalPurchasesImportStoresABillWithItsDatedLines()
    {
        var file = TestCompanyFile.Open();
        var supplier = StoredSupplier(file, "Legal Eagles");
        var legal = ImportExportTests.StoredAccount(file, "6-3000", "Legal fees");

        var results = file.Service<IPurchaseProImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "Name\tPoNumber\tDateInvoices\tDetailDate\tDescription\tAccountNo\tAmount\tPurchaseStatus",
            "Legal Eagles\t00000203\t2026-07-12\t2026-07-01\tContract review\t6-3000\t900.00\tB"), DuplicateCheckMode.Update, IdentifyBy.Id);

        ImportExportFile.AssertNoErrors(results);
        var bill = file.Service<IPurchaseEventService>().GetAllItems().Single();
        Assert.Equal(("00000203", supplier.Id), (bill.EventId, bill.CardId.Value));
        var line = bill.Lines.OfType<IPurchaseEventProfessionalLine>().Single();
        Assert.Equal((new DateTime(2026, 7, 1), "Contract review", legal.Id, 900m), (line.Date.Value, line.Description, line.AccountId.Value, line.Amount.Value));
    }

    /// <summary>
    /// A bill with one miscellaneous line of description, account and amount, with no tax code.
    /// </summary>
    [Fact]
    public void MiscellaneousPurchasesImportStoresABillWithItsLines()
    {
        var file = TestCompanyFile.Open();
        var supplier = StoredSupplier(file, "Council");
        var rates = ImportExportTests.StoredAccount(file, "6-4000", "Rates");

        var results = file.Service<IPurchaseMiscImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "Name\tPoNumber\tDateInvoices\tDescription\tAccountNo\tAmount\tPurchaseStatus",
            "Council\t00000204\t2026-07-13\tQuarterly rates\t6-4000\t420.00\tB"), DuplicateCheckMode.Update, IdentifyBy.Id);

        ImportExportFile.AssertNoErrors(results);
        var bill = file.Service<IPurchaseEventService>().GetAllItems().Single();
        Assert.Equal(("00000204", supplier.Id, new DateTime(2026, 7, 13)), (bill.EventId, bill.CardId.Value, bill.DateOccurred));
        var line = bill.Lines.OfType<IPurchaseEventMiscellaneousLine>().Single();
        Assert.Equal(("Quarterly rates", rates.Id, 420m), (line.Description, line.AccountId.Value, line.Amount.Value));
    }

    /// <summary>
    /// The sales export repeats the invoice fields on each line and ends each invoice's block with
    /// a blank line.
    /// </summary>
    [Fact]
    public void SaleExportWritesEachSaleAsABlockOfItsLines()
    {
        var file = TestCompanyFile.Open();
        StoredCustomer(file, "Acme Pty Ltd");
        ImportExportTests.StoredAccount(file, "4-1000", "Sales");
        StoredTaxCode(file, "GST", 10);
        // The import here is only setup: two lines for invoice 00000101, a blank line, then one
        // line for 00000102.
        ImportExportFile.AssertNoErrors(file.Service<ISalesServiceImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "Name\tInvoicesNo\tDateInvoices\tDescription\tAccountNO\tAmount\tTaxCode\tSalesStatus",
            "Acme Pty Ltd\t00000101\t2026-07-15\tConsulting\t4-1000\t1000.00\tGST\tI",
            "Acme Pty Ltd\t00000101\t2026-07-15\tTravel\t4-1000\t200.00\tGST\tI",
            "",
            "Acme Pty Ltd\t00000102\t2026-07-16\tReport\t4-1000\t50.00\tGST\tI"), DuplicateCheckMode.UpdateDuplicates, IdentifyBy.None));

        // The argument "Sales_" is passed as given.
        var text = file.Service<ISaleExportService>().Export("Sales_");

        var lines = text.Replace("\r", "").Split('\n');
        // Fields are found by their header label rather than by position, so the test does not
        // depend on the export's column order.
        var columns = lines[1].Split('\t').ToList();
        // Seven pieces: "{}", header, two rows, blank, one row, and the empty string after the
        // last newline.
        Assert.Equal((7, "{}", "", ""), (lines.Length, lines[0], lines[4], lines[6]));
        // Tax is written per line: 1000 × 10% = $100.00, 200 → $20.00 and 50 → $5.00; PaidToDate
        // of zero is written as $.00.
        Assert.Equal(new[]
        {
            ("Acme Pty Ltd", "00000101", "15/7/2026", "Consulting", "4-1000", "$1,000.00", "GST", "$100.00", "$.00"),
            ("Acme Pty Ltd", "00000101", "15/7/2026", "Travel", "4-1000", "$200.00", "GST", "$20.00", "$.00"),
            ("Acme Pty Ltd", "00000102", "16/7/2026", "Report", "4-1000", "$50.00", "GST", "$5.00", "$.00")
        }, new[] { lines[2], lines[3], lines[5] }.Select(l => l.Split('\t')).Select(f => (f[columns.IndexOf("Name")], f[columns.IndexOf("EventId")],
            f[columns.IndexOf("DateOccurred")], f[columns.IndexOf("Description")], f[columns.IndexOf("AccountId")], f[columns.IndexOf("Amount")],
            f[columns.IndexOf("TaxCodeId")], f[columns.IndexOf("EffectiveTaxAmount")], f[columns.IndexOf("PaidToDate")])));
    }

    /// <summary>
    /// The purchase export writes whole-dollar amounts without cents ($100, $60) and keeps the
    /// supplier invoice number in ReferenceForCard.
    /// </summary>
    [Fact]
    public void PurchaseExportWritesEachBillAsABlockOfItsLines()
    {
        var file = TestCompanyFile.Open();
        StoredSupplier(file, "Paper Co");
        ImportExportTests.StoredAccount(file, "6-2000", "Stationery");
        ImportExportFile.AssertNoErrors(file.Service<IPurchaseServiceImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "Name\tPoNumber\tDateInvoices\tSupplierInvoiceNo\tDescription\tAccountNo\tAmount\tPurchaseStatus",
            "Paper Co\t00000201\t2026-07-10\tINV-77\tPaper\t6-2000\t100.00\tB",
            "Paper Co\t00000201\t2026-07-10\tINV-77\tToner\t6-2000\t60.00\tB"), DuplicateCheckMode.Update, IdentifyBy.Id));

        var text = file.Service<IPurchaseExportService>().Export("Purchases_");

        var lines = text.Replace("\r", "").Split('\n');
        var columns = lines[1].Split('\t').ToList();
        // Five pieces: "{}", header, the bill's two rows and the empty string after the final
        // newline.
        Assert.Equal((5, "{}", ""), (lines.Length, lines[0], lines[4]));
        Assert.Equal(new[]
        {
            ("Paper Co", "00000201", "10/7/2026", "INV-77", "Paper", "6-2000", "$100", "B"),
            ("Paper Co", "00000201", "10/7/2026", "INV-77", "Toner", "6-2000", "$60", "B")
        }, new[] { lines[2], lines[3] }.Select(l => l.Split('\t')).Select(f => (f[columns.IndexOf("Name")], f[columns.IndexOf("EventId")],
            f[columns.IndexOf("DateOccurred")], f[columns.IndexOf("ReferenceForCard")], f[columns.IndexOf("Description")], f[columns.IndexOf("AccountId")],
            f[columns.IndexOf("Amount")], f[columns.IndexOf("PurchaseStatus")])));
    }

    /// <summary>
    /// The import sets no delivery status column, so the bill gets a default
    /// DocumentActionIntended; the test expects exporting and re-importing to give the copy that
    /// same value.
    /// </summary>
    [Fact]
    public void APurchaseExportedWithTheDefaultDeliveryStatusReadsBackWithIt()
    {
        var file = TestCompanyFile.Open();
        StoredSupplier(file, "Paper Co");
        ImportExportTests.StoredAccount(file, "6-2000", "Stationery");
        var import = file.Service<IPurchaseServiceImportService>();
        ImportExportFile.AssertNoErrors(import.Import(file, ImportExportFile.Tab(
            "{}",
            "Name\tPoNumber\tDateInvoices\tDescription\tAccountNo\tAmount\tPurchaseStatus",
            "Paper Co\t00000201\t2026-07-10\tPaper\t6-2000\t100.00\tB"), DuplicateCheckMode.Update, IdentifyBy.Id));
        var export = file.Service<IPurchaseExportService>();

        // InImportLabels is given the export text, both services and the label "CurrencyCode", and
        // its output is what the copy imports.
        var text = ImportExportFile.InImportLabels(export.Export("Purchases_"), export, import, "CurrencyCode");

        // The copy needs the same supplier and account so the exported names and numbers resolve.
        var copy = TestCompanyFile.Open();
        StoredSupplier(copy, "Paper Co");
        ImportExportTests.StoredAccount(copy, "6-2000", "Stationery");
        ImportExportFile.AssertNoErrors(copy.Service<IPurchaseServiceImportService>().Import(copy, text, DuplicateCheckMode.Update, IdentifyBy.Id));
        var bill = file.Service<IPurchaseEventService>().GetAllItems().Single();
        var copied = copy.Service<IPurchaseEventService>().GetAllItems().Single();
        // The copied bill's action is PickPack and its one line gives a total of 100.
        Assert.Equal((DocumentAction.PickPack, "00000201", 100m), (copied.DocumentActionIntended, copied.EventId, copied.Lines.Sum(l => l.Amount.Value)));
        // The copied value must equal the source bill's value as well as PickPack.
        Assert.Equal(bill.DocumentActionIntended, copied.DocumentActionIntended);
    }

    /// <summary>
    /// The first import of a payment against bill 00000201 succeeds; importing the same text again
    /// with DuplicateCheckMode.Reject must report the bill's number as not unique and store nothing
    /// more.
    /// </summary>
    [Fact]
    public void PayBillsImportStoresAPaymentOfTheBillItNamesAndRefusesItsChequeNumberAgain()
    {
        var file = TestCompanyFile.Open();
        var supplier = StoredSupplier(file, "Paper Co");
        // StoredBankAccount marks 1-1110 as a bank account; the payment's AccountId column names
        // it.
        var bank = StoredBankAccount(file, "1-1110", "Cheque account");
        var payables = ImportExportTests.StoredAccount(file, "2-2000", "Trade creditors");
        // The PayBill linked account is what the payment line posts to, as the assert on
        // line.AccountId checks.
        var linked = file.Stored<IDefaultAccountSetting>();
        linked.SettingType = DefaultAccountSettingType.PayBill;
        linked.AccountId = payables.Id;
        var bills = file.Service<IPurchaseEventService>();
        var bill = bills.GetNewItem();
        bill.EventId = "00000201";
        bill.CardId = supplier.Id;
        bill.ReferenceForCard = "INV-77";
        bill.DateOccurred = new DateTime(2026, 7, 10);
        bill.Amount.Value = 160m;
        // Keeping the item returned by InsertItem gives the stored bill's Id for comparison with
        // the payment line.
        bill = bills.InsertItem(bill);

        var text = ImportExportFile.Tab(
            "{}",
            "LastName\tAccountId\tEventId\tDateOccurred\tMemo\tPurchaseNumber\tAmount",
            "Paper Co\t1-1110\tPAY-71\t2026-07-20\tPaying paper\t00000201\t160.00");
        // Both results are materialised by the asserts below; the second import runs against a
        // file that already holds PAY-71.
        var results = file.Service<IPayBillImportService>().Import(file, text, DuplicateCheckMode.Reject, IdentifyBy.LastName);
        var again = file.Service<IPayBillImportService>().Import(file, text, DuplicateCheckMode.Reject, IdentifyBy.LastName);

        ImportExportFile.AssertNoErrors(results);
        Assert.Contains(again.SelectMany(r => r.ValidationResults), v => v.Code == ValidationCodes.ImportEntityPayBillPurchaseEventIdNotUnique);
        // Single proves the rejected second import stored no payment.
        var payment = file.Service<IPayBillEventService>().GetAllItems().Single();
        Assert.Equal(("PAY-71", supplier.Id, bank.Id, new DateTime(2026, 7, 20), "Paying paper"), (payment.EventId, payment.CardId.Value, payment.AccountId.Value, payment.DateOccurred, payment.Memo));
        var line = payment.Lines.Single();
        // The line ties the payment to the bill by PurchaseEventId and carries the full 160.
        Assert.Equal((bill.Id, payables.Id, 160m), (line.PurchaseEventId.Value, line.AccountId.Value, line.Amount.Value));
    }

    /// <summary>
    /// The InvoiceNo column names the invoice paid, and the bank account is given as 11110 without
    /// the dash, which still resolves to 1-1110.
    /// </summary>
    [Fact]
    public void ReceivePaymentsImportStoresAPaymentOfTheInvoiceItNames()
    {
        var file = TestCompanyFile.Open();
        var customer = StoredCustomer(file, "Acme Pty Ltd");
        var bank = StoredBankAccount(file, "1-1110", "Cheque account");
        var sales = file.Service<ISaleEventService>();
        var invoice = sales.GetNewItem();
        invoice.EventId = "00000101";
        invoice.CardId = customer.Id;
        invoice.DateOccurred = new DateTime(2026, 7, 15);
        invoice.Amount.Value = 1320m;
        invoice = sales.InsertItem(invoice);

        var results = file.Service<IReceivePaymentImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "LastName\tAccountId\tEventId\tDateOccurred\tMemo\tInvoiceNo\tAmount",
            "Acme Pty Ltd\t11110\tCR000001\t2026-07-30\tPayment of invoice\t00000101\t1320.00"), DuplicateCheckMode.AllowDuplicates, IdentifyBy.LastNameFirstName);

        ImportExportFile.AssertNoErrors(results);
        var payment = file.Service<IReceivePaymentEventService>().GetAllItems().Single();
        Assert.Equal(("CR000001", customer.Id, bank.Id, new DateTime(2026, 7, 30), "Payment of invoice"), (payment.EventId, payment.CardId.Value, payment.AccountId.Value, payment.DateOccurred, payment.Memo));
        var line = payment.Lines.Single();
        Assert.Equal((invoice.Id, 1320m), (line.SaleEventId.Value, line.Amount.Value));
    }

    /// <summary>
    /// The first record has no allocation account and carries the payment's total of 100; the
    /// records after it become the payment's lines, 80 and 20, each with a GST tax component of 8
    /// and 2.
    /// </summary>
    [Fact]
    public void SpendMoneyImportStoresAPaymentOfThePayeeNamedByLastNameItsFirstRecordTotalsWithTheAllocationsOfTheOthers()
    {
        var file = TestCompanyFile.Open();
        var supplier = StoredSupplier(file, "Paper Co");
        var bank = StoredBankAccount(file, "1-1110", "Cheque account");
        var stationery = ImportExportTests.StoredAccount(file, "6-2000", "Stationery");
        var postage = ImportExportTests.StoredAccount(file, "6-2100", "Postage");
        var gst = StoredTaxCode(file, "GST", 10);

        var results = file.Service<ICashPaymentImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "AccountId\tEventId\tDateOccurred\tLastName\tMemo\tAllocationAccountId\tDescription\tAmount\tTaxCodeId\tEffectiveTaxAmount",
            "11110\t501\t2026-07-05\tPaper Co\tOffice supplies\t\t\t100.00\t\t",
            "11110\t501\t2026-07-05\tPaper Co\tOffice supplies\t62000\tPaper\t80.00\tGST\t8.00",
            "11110\t501\t2026-07-05\tPaper Co\tOffice supplies\t62100\tStamps\t20.00\tGST\t2.00"), DuplicateCheckMode.Update, IdentifyBy.LastNameAndFirstName);

        ImportExportFile.AssertNoErrors(results);
        var payment = file.Service<ICashPaymentService>().GetAllItems().Single();
        Assert.Equal(("501", supplier.Id, bank.Id, new DateTime(2026, 7, 5), "Office supplies"), (payment.EventId, payment.CardId.Value, payment.AccountId.Value, payment.DateOccurred, payment.Memo));
        // Only two lines are expected, so the total record does not become a line;
        // Component.Single fails if a line has more than one tax component.
        Assert.Equal(new[] { (stationery.Id, "Paper", 80m, gst.Id, 8m), (postage.Id, "Stamps", 20m, gst.Id, 2m) },
            payment.Lines.Select(l => (l.AccountId.Value, l.Description, l.Amount.Value, l.TaxTransaction.TaxCodeId, l.TaxTransaction.Component.Single().Amount.Value)));
    }

    /// <summary>
    /// As with spend money, the first record holds the total of 600 and the two records after it
    /// become the receipt's lines.
    /// </summary>
    [Fact]
    public void ReceiveMoneyImportStoresAReceiptItsFirstRecordTotalsWithTheAllocationsOfTheOthers()
    {
        var file = TestCompanyFile.Open();
        var customer = StoredCustomer(file, "Acme Pty Ltd");
        var bank = StoredBankAccount(file, "1-1110", "Cheque account");
        var interest = ImportExportTests.StoredAccount(file, "8-1000", "Interest income");
        var rent = ImportExportTests.StoredAccount(file, "8-2000", "Rent income");
        var gst = StoredTaxCode(file, "GST", 10);

        var results = file.Service<ICashReceiptImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "AccountId\tEventId\tDateOccurred\tLastName\tMemo\tAllocationAccountId\tDescription\tAmount\tTaxCodeId\tEffectiveTaxAmount",
            "11110\tCR000007\t2026-07-06\tAcme Pty Ltd\tSundry receipts\t\t\t600.00\t\t",
            "11110\tCR000007\t2026-07-06\tAcme Pty Ltd\tSundry receipts\t81000\tInterest\t50.00\t\t",
            "11110\tCR000007\t2026-07-06\tAcme Pty Ltd\tSundry receipts\t82000\tShed rent\t500.00\tGST\t50.00"), DuplicateCheckMode.UpdateExisting, IdentifyBy.Name);

        ImportExportFile.AssertNoErrors(results);
        var receipt = file.Service<ICashReceiptService>().GetAllItems().Single();
        Assert.Equal(("CR000007", customer.Id, bank.Id, new DateTime(2026, 7, 6), "Sundry receipts"), (receipt.EventId, receipt.CardId.Value, receipt.AccountId.Value, receipt.DateOccurred, receipt.Memo));
        // The untaxed line has TaxCodeId 0 and its components sum to 0; the GST line's components
        // sum to 50 on 500.
        Assert.Equal(new[] { (interest.Id, "Interest", 50m, 0, 0m), (rent.Id, "Shed rent", 500m, gst.Id, 50m) },
            receipt.Lines.Select(l => (l.AccountId.Value, l.Description, l.Amount.Value, l.TaxTransaction.TaxCodeId, l.TaxTransaction.Component.Sum(c => c.Amount.Value))));
    }

    /// <summary>
    /// The export writes each payment as a total row with the bank account, then one row per
    /// allocation with AccountId empty and AllocationAccountId set, with a blank line after each
    /// payment.
    /// </summary>
    [Fact]
    public void SpendMoneyExportWritesEachPaymentAsItsOwnRowAndItsAllocations()
    {
        var file = TestCompanyFile.Open();
        StoredSupplier(file, "Paper Co");
        StoredBankAccount(file, "1-1110", "Cheque account");
        ImportExportTests.StoredAccount(file, "6-2000", "Stationery");
        ImportExportTests.StoredAccount(file, "6-2100", "Postage");
        // FirstName, CardId and RecordId columns are present but empty, so the payee is found by
        // LastName alone.
        ImportExportFile.AssertNoErrors(file.Service<ICashPaymentImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "AccountId\tEventId\tDateOccurred\tLastName\tFirstName\tCardId\tRecordId\tMemo\tAllocationAccountId\tDescription\tAmount",
            "11110\t501\t2026-07-05\tPaper Co\t\t\t\tOffice supplies\t\t\t1100.00",
            "11110\t501\t2026-07-05\tPaper Co\t\t\t\tOffice supplies\t62000\tPaper\t1080.00",
            "11110\t501\t2026-07-05\tPaper Co\t\t\t\tOffice supplies\t62100\tStamps\t20.00",
            "",
            "11110\t502\t2026-07-06\tPaper Co\t\t\t\tStamps\t\t\t5.00",
            "11110\t502\t2026-07-06\tPaper Co\t\t\t\tStamps\t62100\tStamps\t5.00"), DuplicateCheckMode.Update, IdentifyBy.LastNameAndFirstName));

        var text = file.Service<ICashPaymentExportService>().Export();

        var lines = text.Replace("\r", "").Split('\n');
        var columns = lines[1].Split('\t').ToList();
        // Nine pieces: "{}", header, three rows of payment 501, blank, two rows of 502, and the
        // empty string after the last newline.
        Assert.Equal((9, "{}", "", ""), (lines.Length, lines[0], lines[5], lines[8]));
        // Spend money amounts carry a thousands separator but no dollar sign (1,100.00), unlike
        // the receive money export below.
        Assert.Equal(new[]
        {
            ("11110", "501", "5/7/2026", "Paper Co", "Office supplies", "", "1,100.00"),
            ("", "501", "5/7/2026", "Paper Co", "Office supplies", "62000", "1,080.00"),
            ("", "501", "5/7/2026", "Paper Co", "Office supplies", "62100", "20.00"),
            ("11110", "502", "6/7/2026", "Paper Co", "Stamps", "", "5.00"),
            ("", "502", "6/7/2026", "Paper Co", "Stamps", "62100", "5.00")
        }, new[] { lines[2], lines[3], lines[4], lines[6], lines[7] }.Select(l => l.Split('\t')).Select(f => (f[columns.IndexOf("AccountId")],
            f[columns.IndexOf("EventId")], f[columns.IndexOf("DateOccurred")], f[columns.IndexOf("LastName")], f[columns.IndexOf("Memo")],
            f[columns.IndexOf("AllocationAccountId")], f[columns.IndexOf("Amount")])));
    }

    /// <summary>
    /// A payment with ForeignCurrencyId set is exported with the currency's code in the CurrencyId
    /// column.
    /// </summary>
    [Fact]
    public void SpendMoneyExportNamesTheCurrencyOfAPaymentInAnotherCurrency()
    {
        var file = TestCompanyFile.Open();
        var bank = StoredBankAccount(file, "1-1110", "Cheque account");
        var nzd = file.Stored<ICurrency>();
        nzd.Code = "NZD";
        // Built with file.New and stored by file.Stored directly, so no import or service
        // validation runs on it; only the fields the export needs are set.
        var payment = file.New<ICashPaymentEvent>();
        (payment.EventId, payment.AccountId, payment.ForeignCurrencyId) = ("503", bank.Id, nzd.Id);
        var line = file.New<ICashPaymentEventLine>();
        line.AccountId = ImportExportTests.StoredAccount(file, "6-2100", "Postage").Id;
        line.Amount.Value = 40m;
        payment.Lines.Add(line);
        file.Stored(payment);

        var lines = file.Service<ICashPaymentExportService>().Export().Replace("\r", "").Split('\n');

        // lines[2] is the payment's first row; the CurrencyId column is located by its header
        // label.
        Assert.Equal("NZD", lines[2].Split('\t')[lines[1].Split('\t').ToList().IndexOf("CurrencyId")]);
    }

    /// <summary>
    /// The receipt's total row comes first with its bank account, then each allocation with its tax
    /// code and tax amount.
    /// </summary>
    [Fact]
    public void ReceiveMoneyExportWritesEachReceiptAsItsOwnRowWithTheTaxAndItsAllocations()
    {
        var file = TestCompanyFile.Open();
        StoredCustomer(file, "Acme Pty Ltd");
        StoredBankAccount(file, "1-1110", "Cheque account");
        ImportExportTests.StoredAccount(file, "8-1000", "Interest income");
        ImportExportTests.StoredAccount(file, "8-2000", "Rent income");
        StoredTaxCode(file, "GST", 10);
        ImportExportFile.AssertNoErrors(file.Service<ICashReceiptImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "AccountId\tEventId\tDateOccurred\tLastName\tMemo\tAllocationAccountId\tAmount\tTaxCodeId\tEffectiveTaxAmount",
            "11110\tCR000007\t2026-07-06\tAcme Pty Ltd\tSundry receipts\t\t600.00\t\t",
            "11110\tCR000007\t2026-07-06\tAcme Pty Ltd\tSundry receipts\t81000\t50.00\t\t",
            "11110\tCR000007\t2026-07-06\tAcme Pty Ltd\tSundry receipts\t82000\t500.00\tGST\t50.00"), DuplicateCheckMode.UpdateExisting, IdentifyBy.Name));

        var text = file.Service<ICashReceiptExportService>().Export();

        var lines = text.Replace("\r", "").Split('\n');
        var columns = lines[1].Split('\t').ToList();
        // Six pieces: "{}", header, the three rows of the one receipt, and the empty string after
        // the final newline.
        Assert.Equal((6, "{}", ""), (lines.Length, lines[0], lines[5]));
        // On the total row the tax fields are empty; on the untaxed allocation EffectiveTaxAmount
        // is "$0.00" and the tax code empty; the GST allocation shows $50.00 on $500.00.
        Assert.Equal(new[]
        {
            ("11110", "CR000007", "6/7/2026", "Acme Pty Ltd", "", "$600.00", "", ""),
            ("", "CR000007", "6/7/2026", "Acme Pty Ltd", "81000", "$50.00", "", "$0.00"),
            ("", "CR000007", "6/7/2026", "Acme Pty Ltd", "82000", "$500.00", "GST", "$50.00")
        }, lines.Skip(2).Take(3).Select(l => l.Split('\t')).Select(f => (f[columns.IndexOf("AccountId")], f[columns.IndexOf("EventId")],
            f[columns.IndexOf("DateOccurred")], f[columns.IndexOf("LastName")], f[columns.IndexOf("AllocationAccountId")], f[columns.IndexOf("Amount")],
            f[columns.IndexOf("TaxCodeId")], f[columns.IndexOf("EffectiveTaxAmount")])));
    }

    /// <summary>
    /// Name and Name2 give the employee's last and first names and CustName the customer; the slip
    /// stores each as an Id alongside the activity and job.
    /// </summary>
    [Fact]
    public void ActivitySlipImportStoresASlipForItsEmployeeCustomerAndActivity()
    {
        var file = TestCompanyFile.Open();
        var employee = StoredEmployee(file, "Smith", "John");
        var customer = StoredCustomer(file, "Acme Pty Ltd");
        var consulting = StoredActivity(file, "CONSULT", ImportExportTests.StoredAccount(file, "4-4000", "Consulting income"));
        var job = StoredJob(file, "J100");

        // DuplicateCheckMode.Reject with IdentifyBy.GetRecordByContactNameExactMatch, so the names
        // must match the stored cards exactly.
        var results = file.Service<IActivitySlipImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "SlipId\tDate\tName\tName2\tCustName\tActivityId\tJob\tUnits\tRate\tNotes",
            "SL000001\t2026-07-07\tSmith\tJohn\tAcme Pty Ltd\tCONSULT\tJ100\t2.5\t120.00\tSite work"), DuplicateCheckMode.Reject, IdentifyBy.GetRecordByContactNameExactMatch);

        ImportExportFile.AssertNoErrors(results);
        var slip = file.Service<IActivitySlipService>().GetAllItems().Single();
        Assert.Equal(("SL000001", new DateTime(2026, 7, 7), employee.Id, customer.Id, consulting.Id, job.Id, "Site work"),
            (slip.Identifier, slip.Date, slip.ProviderCardId, slip.CustomerId.Value, slip.ActivityId, slip.JobId.Value, slip.Notes));
        Assert.Equal((2.5m, 120m), (slip.UnitCount, slip.Rate));
    }

    /// <summary>
    /// The PayrollCategory column is matched against the categories in the employee's standard pay
    /// by description.
    /// </summary>
    [Fact]
    public void TimesheetImportStoresTheHoursAnEmployeeWorkedInAPayrollCategoryOfTheirs()
    {
        var file = TestCompanyFile.Open();
        var employee = StoredEmployee(file, "Smith", "John");
        var customer = StoredCustomer(file, "Acme Pty Ltd");
        var job = StoredJob(file, "J100");
        // The category must be in this employee's payroll details for the timesheet entry to take
        // its Id.
        var hourly = StoredHourlyCategory(file, employee, "Base Hourly");

        // CustomerFirstName is empty; the customer is found from CustomerLastName alone.
        var results = file.Service<ITimesheetImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "LastName\tFirstName\tPayrollCategory\tJob\tCustomerLastName\tCustomerFirstName\tNotes\tDate\tUnits",
            "Smith\tJohn\tBase Hourly\tJ100\tAcme Pty Ltd\t\tFit-out\t2026-07-08\t7.5"), DuplicateCheckMode.CardIdentifier, IdentifyBy.Name);

        ImportExportFile.AssertNoErrors(results);
        var entry = file.Service<ITimesheetEntryService>().GetAllItems().Single();
        Assert.Equal((employee.Id, new DateTime(2026, 7, 8), hourly.Id, job.Id, customer.Id, 7.5m, "Fit-out"),
            (entry.EmployeeId, entry.Date, entry.HourlyWagesPayrollCategoryId.Value, entry.JobId.Value, entry.CustomerId.Value, entry.Hours, entry.Notes));
    }

    /// <summary>
    /// The slip is exported with names and identifiers rather than Ids, so the same row can be read
    /// back by the import.
    /// </summary>
    [Fact]
    public void ActivitySlipExportWritesEachSlipWithItsCardsActivityAndJobByName()
    {
        var file = TestCompanyFile.Open();
        StoredEmployee(file, "Smith", "John");
        StoredCustomer(file, "Acme Pty Ltd");
        StoredActivity(file, "CONSULT", ImportExportTests.StoredAccount(file, "4-4000", "Consulting income"));
        StoredJob(file, "J100");
        ImportExportFile.AssertNoErrors(file.Service<IActivitySlipImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "SlipId\tDate\tName\tName2\tCustName\tActivityId\tJob\tUnits\tRate\tNotes",
            "SL000001\t2026-07-07\tSmith\tJohn\tAcme Pty Ltd\tCONSULT\tJ100\t2.5\t120.00\tSite work"), DuplicateCheckMode.Reject, IdentifyBy.GetRecordByContactNameExactMatch));

        // Rows drops blank lines and keys each field by header label; Assert.Single then proves
        // one slip gives one row.
        var rows = Rows(file.Service<IActivitySlipExportService>().Export());

        var row = Assert.Single(rows);
        // Units are written with two decimals (2.50) and Rate with four (120.0000); the date is
        // day/month/year without leading zeros.
        Assert.Equal(("SL000001", "7/7/2026", "Smith", "John", "Acme Pty Ltd", "CONSULT", "J100", "2.50", "120.0000", "Site work"),
            (row["SlipId"], row["Date"], row["Name"], row["Name2"], row["CustName"], row["ActivityId"], row["Job"], row["Units"], row["Rate"], row["Notes"]));
    }

    [Fact]
    public void TimeSheetExportWritesEachEntryWithItsEmployeePayrollCategoryAndJobByName()
    {
        var file = TestCompanyFile.Open();
        var employee = StoredEmployee(file, "Smith", "John");
        StoredCustomer(file, "Acme Pty Ltd");
        StoredJob(file, "J100");
        StoredHourlyCategory(file, employee, "Base Hourly");
        ImportExportFile.AssertNoErrors(file.Service<ITimesheetImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "LastName\tFirstName\tPayrollCategory\tJob\tCustomerLastName\tNotes\tDate\tUnits",
            "Smith\tJohn\tBase Hourly\tJ100\tAcme Pty Ltd\tFit-out\t2026-07-08\t7.5"), DuplicateCheckMode.CardIdentifier, IdentifyBy.Name));

        // The import's header here has no CustomerFirstName column; the export row still gives the
        // customer's last name.
        var rows = Rows(file.Service<ITimeSheetExportService>().Export());

        var row = Assert.Single(rows);
        // Hours are written with two decimals (7.5 → 7.50).
        Assert.Equal(("Smith", "John", "Base Hourly", "J100", "Acme Pty Ltd", "Fit-out", "8/7/2026", "7.50"),
            (row["LastName"], row["FirstName"], row["PayrollCategory"], row["Job"], row["CustomerLastName"], row["Notes"], row["Date"], row["Units"]));
    }

    /// <summary>The data rows of an exported file (after its {} line and header), each field by its header label.</summary>
    private static List<Dictionary<string, string>> Rows(string text)
    {
        // Empty lines are dropped, so the block separators vanish and index 1 is the header
        // whatever the number of blocks.
        var lines = text.Replace("\r", "").Split('\n').Where(l => l.Length > 0).ToList();
        // Labels come from the header line; a duplicate label would make ToDictionary throw.
        var columns = lines[1].Split('\t');
        // Each field is paired with the label at its position; a row with more fields than the
        // header throws, and a shorter row gives fewer keys.
        return lines.Skip(2).Select(l => l.Split('\t').Select((value, i) => (columns[i], value)).ToDictionary(f => f.Item1, f => f.Item2)).ToList();
    }

    /// <summary>An hourly wages payroll category stored, in the employee's standard pay.</summary>
    internal static IWagesPayrollCategory StoredHourlyCategory(CompanyFile file, IEmployee employee, string name)
    {
        // The category is stored before the payroll details that refer to it by Id.
        var category = file.New<IWagesPayrollCategory>();
        category.Description = name;
        file.Stored(category);
        var details = file.New<IEmployeePayrollDetails>();
        details.EmployeeId = employee.Id;
        // Adding the category as an hourly wages line of StandardPay is what ties it to the
        // employee for timesheet imports.
        details.StandardPay.Add(new EmployeePayrollDetailsHourlyWagesLine { HourlyWagesPayrollCategoryId = category.Id });
        file.Stored(details);
        return category;
    }

    /// <summary>
    /// Name holds the last name and Name2 the first name, matching the LastName/FirstName and
    /// Name/Name2 columns the imports use.
    /// </summary>
    internal static IEmployee StoredEmployee(CompanyFile file, string lastName, string firstName)
    {
        var cards = file.Service<ICardService>();
        var employee = cards.GetNewEmployee();
        employee.Name = lastName;
        employee.Name2 = firstName;
        employee.IsIndividual = true;
        employee.Type = CardType.Employee;
        // The card object passed to InsertItem is returned, not the value InsertItem returns.
        cards.InsertItem(employee);
        return employee;
    }

    /// <summary>
    /// Identifier and Name are both set to the identifier; activity and sales imports name the
    /// activity by this string.
    /// </summary>
    internal static IActivity StoredActivity(CompanyFile file, string identifier, IAccount income)
    {
        var activities = file.Service<IActivityService>();
        var activity = activities.GetNewItem();
        activity.Identifier = identifier;
        activity.Name = identifier;
        // The income account is what sales lines for this activity post to, as the time billing
        // test checks.
        activity.IncomeAccountId = income.Id;
        activity.Chargeable = true;
        return activities.InsertItem(activity);
    }

    /// <summary>
    /// SubType is set on the account after StoredAccount returns it; the payment and receipt
    /// imports need a bank account for their AccountId column.
    /// </summary>
    internal static IAccount StoredBankAccount(CompanyFile file, string number, string name)
    {
        var account = ImportExportTests.StoredAccount(file, number, name);
        account.SubType = SubAccountType.Bank;
        return account;
    }

    /// <summary>
    /// Name and CompanyName both hold the company name, so imports that identify by LastName or
    /// Name find the card by the same string.
    /// </summary>
    internal static ISupplier StoredSupplier(CompanyFile file, string companyName)
    {
        var cards = file.Service<ICardService>();
        var supplier = cards.GetNewSupplier();
        supplier.Name = companyName;
        supplier.CompanyName = companyName;
        supplier.Type = CardType.Supplier;
        cards.InsertItem(supplier);
        return supplier;
    }

    /// <summary>
    /// The item is sellable with income and sell accounts both set to the given account; the item
    /// name is "Item " followed by the number.
    /// </summary>
    internal static IItem StoredItem(CompanyFile file, string number, IAccount income)
    {
        var items = file.Service<IItemService>();
        var item = items.GetNewItem();
        item.ItemNumber = number;
        item.ItemName = "Item " + number;
        item.IsSold = true;
        item.IncomeAccountId = income.Id;
        // The item sales test expects the line's account to be this account.
        item.SellAcctId = income.Id;
        return items.InsertItem(item);
    }

    /// <summary>
    /// Built like StoredSupplier but as a customer card.
    /// </summary>
    internal static ICustomer StoredCustomer(CompanyFile file, string companyName)
    {
        var cards = file.Service<ICardService>();
        var customer = cards.GetNewCustomer();
        customer.Name = companyName;
        customer.CompanyName = companyName;
        customer.Type = CardType.Customer;
        cards.InsertItem(customer);
        return customer;
    }

    /// <summary>
    /// Rate is a percentage: 10 gives 100 tax on 1000. CodeType is Gst here, while the retail test
    /// stores Sales codes.
    /// </summary>
    internal static ITaxCode StoredTaxCode(CompanyFile file, string code, double rate)
    {
        var codes = file.Service<ITaxCodeService>();
        var taxCode = codes.GetNewItem();
        taxCode.Code = code;
        taxCode.CodeType = TaxCodeType.Gst;
        taxCode.Rate = rate;
        return codes.InsertItem(taxCode);
    }

    /// <summary>
    /// Identifier is the string the JobId and Job columns name; the name is "Job " followed by it.
    /// </summary>
    internal static IJob StoredJob(CompanyFile file, string number)
    {
        var jobs = file.Service<IJobService>();
        var job = jobs.GetNewItem();
        job.Identifier = number;
        job.Name = "Job " + number;
        return jobs.InsertItem(job);
    }

    /// <summary>
    /// The debit of 240 has GST with the tax given as -24.00 and stored as 24, so the entry
    /// balances: 240 + 24 = 264 against the credit of 264 + 0.
    /// </summary>
    [Fact]
    public void GeneralJournalImportTaxesTheLinesSoTheEntryBalancesAndAnImportThatOnlyChecksStoresNothing()
    {
        var file = TestCompanyFile.Open();
        var office = ImportExportTests.StoredAccount(file, "6-1200", "Office supplies");
        var bank = StoredBankAccount(file, "1-1110", "Cheque account");
        StoredTaxCode(file, "GST", 10);
        var service = file.Service<IGeneralJournalImportService>();
        // The credit line's tax code field is empty and its tax 0.00, so only the debit line
        // carries tax.
        var text = ImportExportFile.Tab("{}", "EventId\tDateOccurred\tMemo\tAccountId\tAmount\tIsCredit\tTaxCodeId\tEffectiveTaxAmount",
            "GJ-0320\t2026-07-01\tPrinter paper\t6-1200\t240.00\tN\tGST\t-24.00", "GJ-0320\t2026-07-01\tPrinter paper\t1-1110\t264.00\tY\t\t0.00");

        // With checkOnly set, the rows are validated without errors yet nothing is stored, which
        // the next line proves.
        ImportExportFile.AssertNoErrors(service.Import(file, text, DuplicateCheckMode.AllowDuplicate, IdentifyBy.AccountName, checkOnly: true));
        Assert.Empty(file.Service<IGeneralAccountingService>().GetAllItems());
        // The same text imported without checkOnly stores the entry, so the check run left no
        // state that would block it.
        ImportExportFile.AssertNoErrors(service.Import(file, text, DuplicateCheckMode.AllowDuplicate, IdentifyBy.AccountName));

        var entry = file.Service<IGeneralAccountingService>().GetAllItems().Single();
        Assert.Equal(new[] { (office.Id, 240m, 24m, false), (bank.Id, 264m, 0m, true) },
            entry.Lines.Select(l => (l.AccountId.Value, l.Amount.Value, l.TaxTransaction.EffectiveTaxAmount.Value, l.IsCredit)));
    }

    /// <summary>
    /// Rows of this layout become supplier cards, one per row, and each is stored visible.
    /// </summary>
    [Fact]
    public void RetailManagerImportStoresTheSuppliersOfItsSupplierRows()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IRetailManagerImportService>();
        // Only the header line and two rows are given; no takings rows appear in this file.
        var data = service.OpenData(new MemoryStream(Encoding.UTF8.GetBytes(string.Join("\r\n", "Retail Manager Export,Version 3", "1,Paper Co,,1 High St", "1,Toner Ltd,,2 Low St"))));
        service.GetHeader(data);

        ImportExportFile.AssertNoErrors(service.ImportData(data, false).ToList());

        // GetAllSuppliers returns the suppliers in row order, each with the row's second field as
        // its company name.
        Assert.Equal(new[] { ("Paper Co", true), ("Toner Ltd", true) }, file.Service<ICardService>().GetAllSuppliers().Select(s => (s.CompanyName, s.IsVisible)));
    }
}
