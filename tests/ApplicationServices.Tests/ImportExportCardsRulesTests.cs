/*
 * Tests the rules the card imports apply row by row to customers, suppliers, employees, personal
 * cards and contact logs. Each test opens a fresh company file, feeds tab-delimited text built by
 * ImportExportFile.Tab to one import service, and reads the returned results by row position. It
 * then asks the card or contact log service what was stored. AssertRejected checks a row that
 * failed, and CardIds shows which rows got in. The tests share the "Card imports" collection with
 * ImportExportCardsTests.
 */
using System;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using Xunit;

namespace ApplicationServices.Tests;

/// <summary>
/// xUnit runs the test classes of one collection one after another, so these tests never overlap
/// with those in ImportExportCardsTests.
/// </summary>
[Collection("Card imports")]
public class ImportExportCardsRulesTests
{
    /// <summary>
    /// Checks a row the import turned away. The result must hold exactly one error-severity entry,
    /// though warnings may sit beside it. Its type must be HasErrors and its code the given one.
    /// propertyOrRule must match the property name or one of the parameters. When no row values are
    /// passed, params gives an empty array, so the recorded line must have no fields.
    /// </summary>
    private static void AssertRejected(IImportResult result, ValidationCodes code, string propertyOrRule, params string[] row)
    {
        var error = result.ValidationResults.Single(v => v.Severity == Severity.Error);
        Assert.Equal((ImportResultType.HasErrors, code), (result.Type, error.Code));
        // Rule numbers such as "027.b.3" reach the error through its parameters rather than its
        // property name, so both are searched. A null parameter array counts as none, and a null
        // parameter becomes a null string.
        Assert.Contains(propertyOrRule, new[] { error.PropertyName }.Concat((error.Parameters ?? new object[0]).Select(p => p?.ToString())));
        // The recorded line is the row as the import holds it, which can differ from the input.
        // The supplier test gets back a rejected cost as empty, and the New Zealand test gets a
        // value cut to twelve characters.
        Assert.Equal(row, result.RecordLines.Single());
    }

    /// <summary>
    /// Lists the identifiers of all stored cards, so a test can show that rejected rows left
    /// nothing behind.
    /// </summary>
    private static string[] CardIds(CompanyFile file)
    {
        return file.Service<ICardService>().GetAllItems().Select(c => c.Identifier).ToArray();
    }

    [Fact]
    public void ACustomerWithoutANameOrWithTooLongACardIdIsReportedWithItsRowAndNotStored()
    {
        // Three rows give three results in row order: one good row, one with no name and one whose
        // card id is too long.
        var file = TestCompanyFile.Open();

        var results = file.Service<ICardImportService>().Import(file, ImportExportFile.Tab(
            "Name\tName2\tCardId",
            "Acme Pty Ltd\t\tCUS001",
            "\t\tCUS002",
            "Beta Ltd\t\tCUS0012345678901"), DuplicateCheckMode.UpdateDuplicate, IdentifyBy.CardId);

        Assert.Equal(ImportResultType.Success, results[0].Type);
        // The row with both name fields empty is refused under rule 027.b.3, and the result
        // carries the code for the new record id.
        AssertRejected(results[1], ValidationCodes.IMP_NEW_RECORDID_ERROR, "027.b.3", "", "", "CUS002");
        // "CUS0012345678901" has sixteen characters. It fails on the CardId property, and the
        // recorded row keeps the full value.
        AssertRejected(results[2], ValidationCodes.CardIdLengthTooLong, "CardId", "Beta Ltd", "", "CUS0012345678901");
        Assert.Equal(new[] { "CUS001" }, CardIds(file));
    }

    [Fact]
    public void ACustomerWhoseNameIsStoredIsADuplicateInSkipModeAndIsUpdatedInUpdateMode()
    {
        var file = TestCompanyFile.Open();
        var import = file.Service<ICardImportService>();
        // The first import must succeed, so the later rows have a stored card to collide with.
        ImportExportFile.AssertNoErrors(import.Import(file, ImportExportFile.Tab("Name\tName2\tCardId\tMemo", "Acme Pty Ltd\t\tCUS001\tFirst"), DuplicateCheckMode.UpdateDuplicate, IdentifyBy.CardId));

        // The CardId field is empty, so only the stored name can tie this row to CUS001.
        var skipped = import.Import(file, ImportExportFile.Tab("Name\tName2\tCardId\tMemo", "Acme Pty Ltd\t\t\tSecond"), DuplicateCheckMode.SkipRecord, IdentifyBy.CardId).Single();
        var updated = import.Import(file, ImportExportFile.Tab("Name\tName2\tCardId\tMemo", "Acme Pty Ltd\t\t\tThird"), DuplicateCheckMode.UpdateDuplicate, IdentifyBy.CardId).Single();

        // The skipped row fails under rule 023.a.1. Its four recorded fields include the empty
        // Name2 and CardId.
        AssertRejected(skipped, ValidationCodes.IMP_DUPLICATE_ERROR, "023.a.1", "Acme Pty Ltd", "", "", "Second");
        Assert.Equal(ImportResultType.Success, updated.Type);
        // Single shows that the update changed the one card rather than adding another. The cast
        // holds because this import makes customers.
        var card = (ICustomer)file.Service<ICardService>().GetAllItems().Single();
        // The updating row's empty CardId did not clear the stored identifier, while its memo
        // replaced the old one.
        Assert.Equal(("CUS001", "Third"), (card.Identifier, card.SellingDetails.Memo));
    }

    [Fact]
    public void AnUnknownTaxCodeFallsBackToGstAndAMalformedAbnIsDroppedWithoutStoppingTheCustomer()
    {
        var file = TestCompanyFile.Open();
        // A stored GST code is needed for the unknown code to fall back to.
        var gst = ImportExportTransactionsTests.StoredTaxCode(file, "GST", 10);

        // "51 824 753 55" holds ten digits against the eleven of a valid ABN, and "XYZ" names no
        // stored tax code.
        var result = file.Service<ICardImportService>().Import(file, ImportExportFile.Tab(
            "Name\tName2\tCardId\tABNNumber\tTaxCodeId",
            "Acme Pty Ltd\t\tCUS001\t51 824 753 55\tXYZ"), DuplicateCheckMode.UpdateDuplicate, IdentifyBy.CardId).Single();

        // Both problems are corrected rather than fatal, so the type stays Success even though
        // validation results are present.
        Assert.Equal(ImportResultType.Success, result.Type);
        // The ABN entry comes before the tax code entry.
        Assert.Equal(new[] { ValidationCodes.IMP_ABNNBR_VAL, ValidationCodes.IMP_TAXCODE_VAL }, result.ValidationResults.Select(v => v.Code));
        var card = (ICustomer)file.Service<ICardService>().GetCardByIdentifier("CUS001");
        // The customer takes GST's id as its tax code, and its ABN number is left null.
        Assert.Equal(((int?)gst.Id, null), (card.SellingDetails.TaxCodeId, card.SellingDetails.ABN.Number));
    }

    [Fact]
    public void CustomersIdentifiedByNameUpdateTheCardOfThatNameAndAddTheOthers()
    {
        var file = TestCompanyFile.Open();
        var import = file.Service<ICardImportService>();
        // Stores CUS001 with memo First, which the name-identified import below should find.
        ImportExportFile.AssertNoErrors(import.Import(file, ImportExportFile.Tab("Name\tName2\tCardId\tMemo", "Acme Pty Ltd\t\tCUS001\tFirst"), DuplicateCheckMode.UpdateDuplicate, IdentifyBy.CardId));

        // IdentifyBy.Name matches "Acme Pty Ltd" to the stored card. "Beta Ltd" matches nothing
        // and is added.
        var results = import.Import(file, ImportExportFile.Tab("Name\tName2\tCardId\tMemo", "Acme Pty Ltd\t\t\tSecond", "Beta Ltd\t\t\tNew"), DuplicateCheckMode.UpdateDuplicate, IdentifyBy.Name);

        Assert.All(results, r => Assert.Equal(ImportResultType.Success, r.Type));
        var memos = file.Service<ICardService>().GetAllItems().Cast<ICustomer>().Select(c => (c.Identifier, c.SellingDetails.Memo)).ToList();
        // Two cards prove that Acme was updated in place rather than duplicated.
        Assert.Equal(2, memos.Count);
        Assert.Contains(("CUS001", "Second"), memos);
    }

    [Fact]
    public void ASupplierWithABadRemittanceMethodReportablePaymentsFlagOrCostPerHourIsReportedAndNotStored()
    {
        var file = TestCompanyFile.Open();

        // Each later row breaks one rule: remittance method "X", taxable payments flag "Q", and a
        // cost per hour of -5.
        var results = file.Service<ICardSupplierImportServices>().Import(file, ImportExportFile.Tab(
            "Name\tName2\tCardId\tRemittanceMethod\tReportTaxablePayments\tCostPerHour",
            "Paper Supplies\t\tSUP001\tP\tN\t10",
            "Ink Supplies\t\tSUP002\tX\tN\t10",
            "Toner Supplies\t\tSUP003\tP\tQ\t10",
            "Desk Supplies\t\tSUP004\tP\tP\t-5"), DuplicateCheckMode.Error, IdentifyBy.Name);

        Assert.Equal(ImportResultType.Success, results[0].Type);
        AssertRejected(results[1], ValidationCodes.InvalidRemittanceMethod, "RemittanceMethod", "Ink Supplies", "", "SUP002", "P", "N", "10");
        AssertRejected(results[2], ValidationCodes.ReportTaxablePaymentsInvalid, "ReportTaxablePayments", "Toner Supplies", "", "SUP003", "P", "Q", "10");
        // The "P" in ReportTaxablePayments passes on this row, and the recorded line shows the
        // rejected -5 as an empty field.
        AssertRejected(results[3], ValidationCodes.InvalidCostPerHour, "CostPerHour", "Desk Supplies", "", "SUP004", "P", "P", "");
        // Only the first supplier, which broke no rule, was stored.
        Assert.Equal(new[] { "SUP001" }, CardIds(file));
    }

    [Fact]
    public void ANewZealandSupplierWhoseBankParticularsPassTwelveCharactersIsReportedAndNotStored()
    {
        // The company file is opened for New Zealand, where supplier bank particulars have a
        // length limit.
        var file = TestCompanyFile.Open(ProductCode.Accounting, ComplianceRegion.NewZealand);

        var result = file.Service<ICardSupplierImportServices>().Import(file, ImportExportFile.Tab(
            "Name\tName2\tCardId\tDetail1",
            "Paper Supplies\t\tSUP001\tINVOICE PAYMENTS"), DuplicateCheckMode.Error, IdentifyBy.Name).Single();

        // "INVOICE PAYMENTS" has sixteen characters. The error is reported on Detail1, and the
        // recorded value is its first twelve, "INVOICE PAYM".
        AssertRejected(result, ValidationCodes.SupplierParticularTooLong, "Detail1", "Paper Supplies", "", "SUP001", "INVOICE PAYM");
        Assert.Empty(CardIds(file));
    }

    [Fact]
    public void AnEmployeeWithATaxFileNumberBeforeTaxTablesAreLoadedOrAnUnknownPaymentMethodIsReportedAndNotStored()
    {
        var file = TestCompanyFile.Open();

        // Rows are identified by RecordId, which is left empty on every row. Each row gets one
        // result, in row order.
        var results = file.Service<ICardEmployeeImportServices>().Import(file, ImportExportFile.Tab(
            "Name\tName2\tCardId\tRecordId\tEmployeePaymentMethod\tTaxFileNumber",
            "Lee\tSam\tEMP001\t\t1\t123456782",
            "Lee\tKim\tEMP002\t\t9\t",
            "Lee\tAsh\tEMP003\t\t1\t"), DuplicateCheckMode.Error, IdentifyBy.RecordId);

        // A tax file number in a file whose tax tables are not loaded is refused, and the recorded
        // line shows that field as empty.
        AssertRejected(results[0], ValidationCodes.ErrorTaxFileNumberTaxTableNotLoaded, "TaxFileNumber", "Lee", "Sam", "EMP001", "", "1", "");
        // Payment method 9 is reported as the row's one error. The recorded line carries 2 in its
        // place and has five fields rather than six.
        AssertRejected(results[1], ValidationCodes.WarningInvalidPaymentMethod, "EmployeePaymentMethod", "Lee", "Kim", "EMP002", "", "2");
        // EMP003 carries a valid payment method and no tax file number, so only it is stored.
        Assert.Equal(new[] { "EMP003" }, CardIds(file));
    }

    [Fact]
    public void AnEmployeeImportThatSkipsTheDuplicateCheckIsRefusedUnlessItIdentifiesByRecordId()
    {
        var file = TestCompanyFile.Open();

        // DontCheck paired with DataFileId makes Import throw before any row is handled.
        var refused = Assert.Throws<HuxleyApplicationException>(() => file.Service<ICardEmployeeImportServices>().Import(file, ImportExportFile.Tab(
            "Name\tName2\tCardId\tRecordId", "Lee\tSam\tEMP001\t"), DuplicateCheckMode.DontCheck, IdentifyBy.DataFileId));

        Assert.StartsWith("Invalid Import Option", refused.Message);
        // The refusal stored no card.
        Assert.Empty(CardIds(file));
    }

    [Fact]
    public void APersonalCardWithNoIdentifierIsRejectedAndOneWithAnotherCardsIdGoesInWithTheDefaultId()
    {
        var file = TestCompanyFile.Open();
        // Holds CUS001 so the second personal row can reuse another card's id.
        ImportExportCardsTests.StoredCard(file, "Acme Pty Ltd", null, "CUS001");

        var results = file.Service<ICardPersonalImportServices>().Import(file, ImportExportFile.Tab(
            "Name\tName2\tCardId",
            "\t\t",
            "Doe\tJo\tCUS001"), DuplicateCheckMode.ByName, IdentifyBy.CardId);

        // A row with all three fields empty fails under rule "032", and its recorded line has no
        // fields.
        AssertRejected(results[0], ValidationCodes.InvalidNewCardIdProcess, "032");
        // The clashing card id brings a warning, not an error, and the row is still stored.
        Assert.Equal((ImportResultType.HasWarnings, ValidationCodes.DefaultCardIdWarning), (results[1].Type, results[1].ValidationResults.Single().Code));
        // GetCardsByName takes the first name and then the surname, which are Name2 and Name in
        // the row.
        var person = file.Service<ICardService>().GetCardsByName("Jo", "Doe").Single();
        // The personal card went in with the identifier "*None" instead of CUS001.
        Assert.Equal((CardType.Personal, "*None"), (person.Type, person.Identifier));
    }

    [Fact]
    public void AContactLogForAnUnknownCardIsReportedAndNotStoredAndABadDateOrTimeIsReplaced()
    {
        var file = TestCompanyFile.Open();
        var card = ImportExportCardsTests.StoredCard(file, "Acme Pty Ltd", null, "CUS001");

        // AddOnly with IdentifyBy.Name ties each log to a card through its Name and Name2 fields.
        var results = file.Service<IContactLogImportService>().Import(file, ImportExportFile.Tab(
            "Name\tName2\tContactName\tDate\tElapsedTime",
            "Nobody\t\tX\t2026-01-01\t5",
            "Acme Pty Ltd\t\tMary\tsoon\t99:99"), DuplicateCheckMode.AddOnly, IdentifyBy.Name);

        // A name that matches no card gives a warning, not an error. That row is still left out of
        // the store.
        Assert.Equal((ImportResultType.HasWarnings, ValidationCodes.ImportCardNotFoundByCardId), (results[0].Type, results[0].ValidationResults.Single().Code));
        // The recorded line keeps the five fields exactly as given.
        Assert.Equal(new[] { "Nobody", "", "X", "2026-01-01", "5" }, results[0].RecordLines.Single());
        var log = file.Service<IContactLogService>().GetAllItems().Single();
        // "soon" gives today's date, and "99:99" gives an elapsed time of 0. Only the date part is
        // compared, because the time of day is not fixed.
        Assert.Equal((card.Id, "Mary", DateTime.Today, 0), (log.CardId, log.ContactName, log.ContactDate.Date, log.ElapseTime));
    }

    [Fact]
    public void EditingOnlyAContactLogByItsRecordIdEditsTheStoredLogAndRefusesTheRecordThatNamesNone()
    {
        var file = TestCompanyFile.Open();
        var card = ImportExportCardsTests.StoredCard(file, "Acme Pty Ltd", null, "CUS001");
        // Stores one log for Acme so its id can be written into the import text.
        var log = file.Service<IContactLogService>().GetNewItem(card.Id);
        log.ContactName = "Mary";
        file.Service<IContactLogService>().InsertItem(log);

        // EditOnly with IdentifyBy.RecordID matches rows to stored logs through the
        // ContactLogRecordId column, and never adds a log.
        var results = file.Service<IContactLogImportService>().Import(file, ImportExportFile.Tab(
            "Name\tName2\tContactName\tDate\tContactLogRecordId",
            "Acme Pty Ltd\t\tJoan\t2026-03-01\t" + log.Id,
            "Acme Pty Ltd\t\tJill\t2026-03-02\t999"), DuplicateCheckMode.EditOnly, IdentifyBy.RecordID);

        // The edit of the existing log raises no validation result at all.
        Assert.Empty(results[0].ValidationResults);
        // Id 999 names no stored log, so that row is refused with this code.
        Assert.Equal(ValidationCodes.ContactLogImportCantFindMatchingItem, results[1].ValidationResults.Single().Code);
        // The same instance comes back, so the edit shows up on the object inserted at the start.
        Assert.Same(log, file.Service<IContactLogService>().GetAllItems().Single());
        Assert.Equal("Joan", log.ContactName);
    }
}
