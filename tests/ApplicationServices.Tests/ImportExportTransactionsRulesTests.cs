/*
 * Checks the rules that transaction imports enforce, plus one accountant import and one sale
 * export. Most tests open a test company file and store the cards, accounts and records a rule
 * depends on. Each then passes a tab-separated file to an import service: a "{}" first row, a
 * header row naming the columns, then data rows, with an empty row between separate transactions.
 * Finally the test compares the returned validation codes, and what the service stored, against
 * the expected outcome. Rejected and Codes reduce import results to codes, and FileWithAccounts
 * and FileWithABill build the fixtures that several theories share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.API.Services.TimeBilling;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using Xunit;

namespace ApplicationServices.Tests;

/// <summary>
/// Each theory case is one input row, or one row fragment, that breaks exactly one rule; the
/// expected code and the stored count are traced from that row.
/// </summary>
public class ImportExportTransactionsRulesTests
{
    /// <summary>The one rejected block's result: its lines as the file gave them, and its error codes.</summary>
    private static (IEnumerable<IEnumerable<string>> Lines, IEnumerable<ValidationCodes> Errors) Rejected(IEnumerable<IImportResult> results)
    {
        // Single throws unless exactly one result has errors, so any test using this helper also
        // asserts that just one block was rejected.
        var rejected = results.Single(r => r.Type == ImportResultType.HasErrors);
        // Warnings are dropped, and Distinct keeps a code raised on several lines of the block
        // from appearing more than once.
        return (rejected.RecordLines, rejected.ValidationResults.Where(v => v.Severity == Severity.Error).Select(v => v.Code).Distinct());
    }

    private static CompanyFile FileWithAccounts()
    {
        // Two posting accounts and one header account; the header 4-0000 lets the transaction
        // journal test post to an account that cannot take postings.
        var file = TestCompanyFile.Open();
        ImportExportTests.StoredAccount(file, "1-1110", "Cheque account");
        ImportExportTests.StoredAccount(file, "4-1000", "Sales");
        ImportExportTests.StoredAccount(file, "4-0000", "Income", isHeader: true);
        return file;
    }

    /// <summary>
    /// In the first case the debit of 100.00 meets a credit of only 90.00, and in the second the
    /// credit names 4-9999, which was never stored.
    /// </summary>
    [Theory]
    [InlineData("1-1110\t100.00\tN", "4-1000\t90.00\tY", ValidationCodes.LineTotalAmountsNotBalanced)]
    [InlineData("1-1110\t100.00\tN", "4-9999\t100.00\tY", ValidationCodes.InvalidAccountNumber)]
    public void AGeneralJournalEntryThatDoesNotBalanceOrNamesAnUnknownAccountIsReportedAndNotStored(string debit, string credit, ValidationCodes expected)
    {
        var file = FileWithAccounts();

        // The empty row ends GJ1, so GJ2 is a separate, balanced entry of 5.00 against 5.00 that
        // should import whatever happens to GJ1.
        var results = file.Service<IGeneralJournalImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "EventId\tAccountId\tAmount\tIsCredit",
            "GJ1\t" + debit,
            "GJ1\t" + credit,
            "",
            "GJ2\t1-1110\t5.00\tN",
            "GJ2\t4-1000\t5.00\tY"), DuplicateCheckMode.AllowDuplicate, IdentifyBy.AccountName);

        var (lines, errors) = Rejected(results);
        // The first field of each rejected line is its EventId, so both GJ1 rows come back
        // together: the whole entry is rejected, not only the faulty line.
        Assert.Equal(new[] { "GJ1", "GJ1" }, lines.Select(l => l.First()));
        Assert.Equal(new[] { expected }, errors);
        // Only GJ2 is stored, which shows that one rejected entry does not stop the entries after
        // it.
        Assert.Equal("GJ2", file.Service<IGeneralAccountingService>().GetAllItems().Single().EventId);
    }

    /// <summary>
    /// The same imbalance as the general journal test yields a different code from this service,
    /// and a posting to header 4-0000 is refused.
    /// </summary>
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
        // No events at all are stored, because the file holds only the rejected TJ1 entry.
        Assert.Empty(file.Service<IGeneralAccountingService>().GetAllItems());
    }

    /// <summary>The codes of every result, warnings and errors, in order.</summary>
    private static IEnumerable<ValidationCodes> Codes(IEnumerable<IImportResult> results)
    {
        // ToList keeps every code, warnings included, in result order, so callers comparing
        // against an array fail on any extra, missing or reordered code.
        return results.SelectMany(r => r.ValidationResults).Select(v => v.Code).ToList();
    }

    /// <summary>
    /// The good total is 3 units × 20.00 = 60.00, less the 10% line discount = 54.00. So 60.00 is a
    /// wrong total, and a 120% discount is invalid and also makes 54.00 wrong.
    /// </summary>
    [Theory]
    [InlineData("Nobody\tW-1\t3\t20.00\t10\t54.00", new[] { ValidationCodes.CustomerContributionDoesNotExist })]
    [InlineData("Acme Pty Ltd\tW-9\t3\t20.00\t10\t54.00", new[] { ValidationCodes.SaleItemNumberNotExist })]
    [InlineData("Acme Pty Ltd\tW-1\t3\t20.00\t10\t60.00", new[] { ValidationCodes.SaleItemLineTotalInvalid })]
    [InlineData("Acme Pty Ltd\tW-1\t3\t20.00\t120\t54.00", new[] { ValidationCodes.SaleItemLineDiscountIsInvalid, ValidationCodes.SaleItemLineTotalInvalid })]
    public void AnItemSaleForAnUnknownCustomerOrItemOrWhoseLineTotalIsNotItsUnitsAtThePriceLessTheDiscountIsNotStored(string row, ValidationCodes[] expected)
    {
        var file = TestCompanyFile.Open();
        ImportExportTransactionsTests.StoredCustomer(file, "Acme Pty Ltd");
        // Item W-1 is the only stored item, so W-9 has nothing to match.
        ImportExportTransactionsTests.StoredItem(file, "W-1", ImportExportTests.StoredAccount(file, "4-2000", "Sales of goods"));

        var results = file.Service<ISalesItemImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "Name\tItemNumber\tQuantity\tPrice\tItemLineDiscount\tAmount",
            row), DuplicateCheckMode.UpdateDuplicates, IdentifyBy.InvoiceNumber);

        // In the 120 case the discount code comes before the total code, and the array comparison
        // holds that order.
        Assert.Equal(expected, Codes(results));
        Assert.Empty(file.Service<ISaleEventService>().GetAllItems());
    }

    [Fact]
    public void APurchaseForAnUnknownSupplierIsNotStoredWhileAnUnknownAccountOnlyWarns()
    {
        var file = TestCompanyFile.Open();
        ImportExportTransactionsTests.StoredSupplier(file, "Paper Co");
        ImportExportTests.StoredAccount(file, "6-2000", "Stationery");

        // The first block names a supplier that does not exist, and the second names account
        // 6-9999, which was never stored.
        var results = file.Service<IPurchaseServiceImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "Name\tPoNumber\tDescription\tAccountNo\tAmount",
            "Nobody\t00000201\tPaper\t6-2000\t100.00",
            "",
            "Paper Co\t00000202\tToner\t6-9999\t60.00"), DuplicateCheckMode.Update, IdentifyBy.Id);

        // The unknown supplier gives an error and the unknown account gives only a warning, so
        // just the second bill survives.
        Assert.Equal(new[] { ValidationCodes.Import_SupplierSearchFail, ValidationCodes.AccountDoesNotExist }, Codes(results));
        var bill = file.Service<IPurchaseEventService>().GetAllItems().Single();
        // The surviving bill keeps its line description but has no account, since 6-9999 could not
        // be resolved.
        Assert.Equal(("00000202", "Toner", (int?)null), (bill.EventId, bill.Lines.First().Description, bill.Lines.First().AccountId));
    }

    /// <summary>
    /// Builds one unpaid bill 00000201 of 160 from Paper Co. Bank account 1-1110 and two non-bank
    /// accounts, payables 2-2000 and loan 2-2100, are also stored. The bill is dated one day before
    /// the BillDate used in the third pay-bill case.
    /// </summary>
    private static CompanyFile FileWithABill()
    {
        var file = TestCompanyFile.Open();
        var supplier = ImportExportTransactionsTests.StoredSupplier(file, "Paper Co");
        ImportExportTransactionsTests.StoredBankAccount(file, "1-1110", "Cheque account");
        var payables = ImportExportTests.StoredAccount(file, "2-2000", "Trade creditors");
        ImportExportTests.StoredAccount(file, "2-2100", "Loan");
        // Two linked-account settings are stored: PayBill points at payables 2-2000, and
        // PayBillAccount points at bank account 1-1110.
        foreach (var setting in new[] { DefaultAccountSettingType.PayBill, DefaultAccountSettingType.PayBillAccount })
        {
            var linked = file.Stored<IDefaultAccountSetting>();
            linked.SettingType = setting;
            linked.AccountId = setting == DefaultAccountSettingType.PayBill ? payables.Id : file.Service<IAccountService>().GetAccountByIdentifier("1-1110").Id;
        }
        var bills = file.Service<IPurchaseEventService>();
        var bill = bills.GetNewItem();
        bill.EventId = "00000201";
        bill.CardId = supplier.Id;
        bill.DateOccurred = new DateTime(2026, 7, 10);
        bill.Amount.Value = 160m;
        bills.InsertItem(bill);
        return file;
    }

    /// <summary>
    /// Account numbers appear without the hyphen. 22100 is the loan account 2-2100, which is not a
    /// bank account, and 00000299 is a purchase number no bill carries.
    /// </summary>
    [Theory]
    [InlineData("22100\t00000201\t\t160.00", ValidationCodes.ImportEntityPayBillPurchaseEventAccountNotBank)]
    [InlineData("11110\t00000299\t\t160.00", ValidationCodes.ImportEntityPayBillPurchaseEventBillNotExistsSupplierAndPurchaseNumbers)]
    [InlineData("11110\t00000201\t2026-07-11\t160.00", ValidationCodes.ImportEntityPayBillPurchaseEventBillNoMatchWithBillDate)]
    public void ABillPaymentFromAnAccountNotABankOrOfABillNotFoundByNumberAndDateIsNotStored(string row, ValidationCodes expected)
    {
        var file = FileWithABill();

        // Every row gets Paper Co prepended as LastName, so only the account, purchase number,
        // date and amount vary.
        var results = file.Service<IPayBillImportService>().Import(file, ImportExportFile.Tab(
            "{}", "LastName\tAccountId\tPurchaseNumber\tBillDate\tAmount", "Paper Co\t" + row), DuplicateCheckMode.Reject, IdentifyBy.LastName);

        Assert.Equal(new[] { expected }, Codes(results));
        Assert.Empty(file.Service<IPayBillEventService>().GetAllItems());
    }

    /// <summary>
    /// An empty AccountId falls back to the linked pay-bill account. A payment of 200.00 against
    /// the 160 balance due is kept at 200, with a warning.
    /// </summary>
    [Theory]
    [InlineData("\t160.00", ValidationCodes.ImportEntityPayBillPurchaseEventAccountDefault, 160)]
    [InlineData("11110\t200.00", ValidationCodes.ImportEntityPayBillPurchaseEventLineAmountExceedsBillBalanceDue, 200)]
    public void ABillPaymentWithoutAnAccountIsMadeFromTheLinkedOneAndOneOverTheBalanceDueOnlyWarns(string row, ValidationCodes warning, decimal amount)
    {
        var file = FileWithABill();

        var results = file.Service<IPayBillImportService>().Import(file, ImportExportFile.Tab(
            "{}", "LastName\tPurchaseNumber\tAccountId\tAmount", "Paper Co\t00000201\t" + row), DuplicateCheckMode.Reject, IdentifyBy.LastName);

        Assert.Equal(new[] { warning }, Codes(results));
        var payment = file.Service<IPayBillEventService>().GetAllItems().Single();
        // In both cases the payment is drawn on 1-1110, either from the linked setting or from the
        // 11110 given in the row.
        Assert.Equal(("1-1110", amount), (file.Service<IAccountService>().GetItemById(payment.AccountId.Value).Identifier, payment.Lines.Single().Amount.Value));
    }

    /// <summary>
    /// 111100 has one digit too many to match an account, 10000 is header 1-0000, and 22000 is the
    /// non-bank account 2-2000. Invoice 00000199 does not exist, and 2000.00 exceeds the invoice's
    /// 1320.
    /// </summary>
    [Theory]
    [InlineData("111100\t00000101\t1320.00", ValidationCodes.ErrorInvalidAccount)]
    [InlineData("10000\t00000101\t1320.00", ValidationCodes.ErrorHeaderAccount)]
    [InlineData("22000\t00000101\t1320.00", ValidationCodes.ErrorNonBankDepositAccount)]
    [InlineData("11110\t00000199\t1320.00", ValidationCodes.ErrorCustomerInvoiceNotFound)]
    [InlineData("11110\t00000101\t2000.00", ValidationCodes.WarningAmountAppliedExceedsBalanceDue)]
    public void ACustomerPaymentIsDepositedToAPostingBankAccountAndPaysAnInvoiceOfTheCustomers(string row, ValidationCodes expected)
    {
        var file = TestCompanyFile.Open();
        var customer = ImportExportTransactionsTests.StoredCustomer(file, "Acme Pty Ltd");
        ImportExportTransactionsTests.StoredBankAccount(file, "1-1110", "Cheque account");
        ImportExportTests.StoredAccount(file, "1-0000", "Assets", isHeader: true);
        ImportExportTests.StoredAccount(file, "2-2000", "Trade creditors");
        var sales = file.Service<ISaleEventService>();
        var invoice = sales.GetNewItem();
        invoice.EventId = "00000101";
        invoice.CardId = customer.Id;
        // The invoice total of 1320 is the balance due that the 2000.00 case overpays.
        invoice.Amount.Value = 1320m;
        sales.InsertItem(invoice);

        var results = file.Service<IReceivePaymentImportService>().Import(file, ImportExportFile.Tab(
            "{}", "LastName\tEventId\tAccountId\tInvoiceNo\tAmount", "Acme Pty Ltd\tCR1\t" + row), DuplicateCheckMode.AllowDuplicates, IdentifyBy.LastNameFirstName);

        Assert.Equal(new[] { expected }, Codes(results));
        // Only the overpayment case produces a warning rather than an error, so it alone stores a
        // receipt.
        Assert.Equal(expected == ValidationCodes.WarningAmountAppliedExceedsBalanceDue ? 1 : 0, file.Service<IReceivePaymentEventService>().GetAllItems().Count());
    }

    [Fact]
    public void ASpendMoneyWhoseAllocationsDoNotAddUpToItsTotalIsStoredWithAWarningOnTheTotal()
    {
        var file = TestCompanyFile.Open();
        ImportExportTransactionsTests.StoredSupplier(file, "Paper Co");
        ImportExportTransactionsTests.StoredBankAccount(file, "1-1110", "Cheque account");
        ImportExportTests.StoredAccount(file, "6-2000", "Stationery");

        // The first row, with no allocation account, carries the transaction total of 100.00. The
        // second allocates only 80.00 to 6-2000, leaving the two amounts unequal.
        var results = file.Service<ICashPaymentImportService>().Import(file, ImportExportFile.Tab(
            "{}",
            "AccountId\tEventId\tLastName\tFirstName\tCardId\tRecordId\tAllocationAccountId\tAmount",
            "11110\t501\tPaper Co\t\t\t\t\t100.00",
            "11110\t501\tPaper Co\t\t\t\t62000\t80.00"), DuplicateCheckMode.Update, IdentifyBy.LastNameAndFirstName);

        // Single asserts that exactly one validation result comes back across all results, the
        // warning itself.
        var warning = results.SelectMany(r => r.ValidationResults).Single();
        Assert.Equal((ValidationCodes.SourceTransactionAmountIsNotEqualsToDetailAmount, "Amount", Severity.Warning), (warning.Code, warning.PropertyName, warning.Severity));
        // The transaction is still stored, with its one allocation line at 80.
        Assert.Equal(80m, file.Service<ICashPaymentService>().GetAllItems().Single().Lines.Single().Amount.Value);
    }

    /// <summary>
    /// Jones is not a stored employee and NOPE is not a stored activity. An empty SlipId raises its
    /// code yet the slip is still stored, as the count of 1 shows.
    /// </summary>
    [Theory]
    [InlineData("SL000001\tJones\tJohn\tCONSULT", ValidationCodes.ImportEmployeeStrNameAndIdEmpty, 0)]
    [InlineData("SL000001\tSmith\tJohn\tNOPE", ValidationCodes.ImportActivitySlipInvalidActivityId, 0)]
    [InlineData("\tSmith\tJohn\tCONSULT", ValidationCodes.ImportActivitySlipIDMissing, 1)]
    public void AnActivitySlipNeedsAKnownEmployeeAndActivityButNotASlipId(string row, ValidationCodes expected, int stored)
    {
        var file = TestCompanyFile.Open();
        ImportExportTransactionsTests.StoredEmployee(file, "Smith", "John");
        ImportExportTransactionsTests.StoredActivity(file, "CONSULT", ImportExportTests.StoredAccount(file, "4-4000", "Consulting income"));

        // Each row gets a units value of 2 appended as its last column.
        var results = file.Service<IActivitySlipImportService>().Import(file, ImportExportFile.Tab(
            "{}", "SlipId\tName\tName2\tActivityId\tUnits", row + "\t2"), DuplicateCheckMode.Reject, IdentifyBy.GetRecordByContactNameExactMatch);

        Assert.Equal(new[] { expected }, Codes(results));
        Assert.Equal(stored, file.Service<IActivitySlipService>().GetAllItems().Count());
    }

    /// <summary>
    /// Overtime exists as a category but only Base Hourly was stored for Smith, and Jones has no
    /// card. The last two cases name a customer record id and a customer card id that no customer
    /// has.
    /// </summary>
    [Theory]
    [InlineData("Smith\tJohn\tOvertime\t\t", ValidationCodes.TimesheetPayrollCategoryNotFoundForEmployee)]
    [InlineData("Jones\tJohn\tBase Hourly\t\t", ValidationCodes.TimesheetEmployeeCardIdGreaterThanMax)]
    [InlineData("Smith\tJohn\tBase Hourly\t999\t", ValidationCodes.TimesheetCustomerRecordIdNotFound)]
    [InlineData("Smith\tJohn\tBase Hourly\t\tCUS999", ValidationCodes.TimesheetCustomerCardNotFound)]
    public void ATimesheetEntryForAnUnknownEmployeeOrAPayrollCategoryNotInTheirStandardPayIsNotStored(string row, ValidationCodes expected)
    {
        var file = TestCompanyFile.Open();
        var employee = ImportExportTransactionsTests.StoredEmployee(file, "Smith", "John");
        ImportExportTransactionsTests.StoredHourlyCategory(file, employee, "Base Hourly");
        // Overtime is stored on its own, not through StoredHourlyCategory, so it stays outside the
        // employee's standard pay.
        var overtime = file.New<IWagesPayrollCategory>();
        overtime.Description = "Overtime";
        file.Stored(overtime);

        // A date and 7.5 units are appended to every row, so each case varies only the employee,
        // category and customer columns.
        var results = file.Service<ITimesheetImportService>().Import(file, ImportExportFile.Tab(
            "{}", "LastName\tFirstName\tPayrollCategory\tCustomerRecordId\tCustomerCardId\tDate\tUnits", row + "\t2026-07-08\t7.5"), DuplicateCheckMode.CardIdentifier, IdentifyBy.Name);

        Assert.Equal(new[] { expected }, Codes(results));
        Assert.Empty(file.Service<ITimesheetEntryService>().GetAllItems());
    }

    [Fact]
    public void AnAccountFromTheAccountantMarkedOtherThanAHeaderIsImportedAsADetailAccountWithAWarning()
    {
        var file = TestCompanyFile.Open();

        // The single row gives account 61100, Rent, and the type letter "D", which is not a header
        // marker.
        var results = file.Service<IReceiveFromAccountantService>().ImportData(new[]
        {
            new[] { "61100", "Rent", "D", "", "", "", "", "" }
        }, false).ToList();

        Assert.Equal(new[] { ValidationCodes.ReceiveFromAccountantIncorrectHeader }, Codes(results));
        // The account is found under the hyphenated number 6-1100 and is stored as a detail
        // account, not a header.
        Assert.False(file.Service<IAccountService>().GetAccountByIdentifier("6-1100").IsHeader);
    }

    /// <summary>
    /// Each DocumentAction value maps to a single letter in the DeliveryIntention column.
    /// </summary>
    [Theory]
    [InlineData(DocumentAction.None, "A")]
    [InlineData(DocumentAction.Print, "P")]
    [InlineData(DocumentAction.Email, "E")]
    [InlineData(DocumentAction.PrintAndEmail, "B")]
    public void ASaleIsExportedWithALineOfItsAddressInEachAddressColumnAndItsDeliveryStatusAsALetter(DocumentAction action, string status)
    {
        var file = TestCompanyFile.Open();
        var customer = ImportExportTransactionsTests.StoredCustomer(file, "Acme Pty Ltd");
        var sales = file.Service<ISaleEventService>();
        var sale = sales.GetNewItem();
        sale.EventId = "00000101";
        sale.CardId = customer.Id;
        // A three-line address, so the fourth address column should come out empty.
        sale.Address = "Acme Pty Ltd\r\n1 Main St\r\nSpringfield NSW 2000";
        sale.DocumentActionIntended = action;
        var line = sales.GetNewLine();
        line.Description = "Consulting";
        sale.Lines.Add(line);
        sales.InsertItem(sale);

        // Stripping \r before splitting on \n handles CRLF line endings. Row 0 precedes the header
        // row, the same layout as the import files' first row, so row 1 names the columns and row
        // 2 holds the sale.
        var lines = file.Service<ISaleExportService>().Export("Sales_").Replace("\r", "").Split('\n');

        // Columns are looked up by header name, so this assertion does not depend on the exported
        // column order.
        var columns = lines[1].Split('\t').ToList();
        var fields = lines[2].Split('\t');
        Assert.Equal(new[] { "Acme Pty Ltd", "1 Main St", "Springfield NSW 2000", "", status },
            new[] { "Address1", "Address2", "Address3", "Address4", "DeliveryIntention" }.Select(c => fields[columns.IndexOf(c)]));
    }
}
