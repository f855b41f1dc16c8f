/*
 * Tests the normal path of each card import, the card export, and contact log import and export.
 * Each test opens a fresh company file, imports tab-delimited text or stores records through the
 * services, and reads the stored entities or exported rows. Export writes every field an export
 * service offers, and Rows turns that text back into one label-to-value map per card or log. The
 * export test feeds one export straight into a second file's import to show the layouts line up.
 * StoredCard is also used by ImportExportCardsRulesTests to give imports a card to find.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using Xunit;

namespace ApplicationServices.Tests;

// The card validation helpers fill their identifier rules in a static list on first use, with no lock: card imports run one at a time.
[Collection("Card imports")]
public class ImportExportCardsTests
{
    [Fact]
    public void CustomerCardImportStoresEachCardWithItsNameAddressAndSellingDetails()
    {
        var file = TestCompanyFile.Open();
        // Stores both tax codes. Acme names FRE, and Jane's blank tax code should become GST.
        var gst = ImportExportTransactionsTests.StoredTaxCode(file, "GST", 10);
        var fre = ImportExportTransactionsTests.StoredTaxCode(file, "FRE", 0);

        // The IsVisible column works opposite to the property: "N" stores IsVisible true and "Y"
        // stores false.
        var results = file.Service<ICardImportService>().Import(file, ImportExportFile.Tab(
            "Name\tName2\tCardId\tIsVisible\tAddress1Line1\tAddress1City\tAddress1Postcode\tABNNumber\tTaxCodeId\tMemo",
            "Acme Pty Ltd\t\tCUS001\tN\t1 Main St\tSydney\t2000\t51824753556\tFRE\tPays on time",
            "Smith\tJane\tCUS002\tY\t2 High St\tPerth\t6000\t\t\t"), DuplicateCheckMode.UpdateDuplicate, IdentifyBy.CardId);

        ImportExportFile.AssertNoErrors(results);
        var cards = file.Service<ICardService>();
        var acme = (ICustomer)cards.GetCardByIdentifier("CUS001");
        var jane = (ICustomer)cards.GetCardByIdentifier("CUS002");
        // An empty Name2 makes Acme a company whose name goes to CompanyName, so IsIndividual is
        // false.
        Assert.Equal((CardType.Customer, "Acme Pty Ltd", false, true), (acme.Type, acme.CompanyName, acme.IsIndividual, acme.IsVisible));
        // The Address1 columns fill Addresses[1], with Line1 stored as Street.
        Assert.Equal(("1 Main St", "Sydney", "2000"), (acme.Addresses[1].Street, acme.Addresses[1].City, acme.Addresses[1].PostalCode));
        // The eleven digits "51824753556" are stored grouped 2-3-3-3 as "51 824 753 556".
        Assert.Equal(("51 824 753 556", (int?)fre.Id, "Pays on time"), (acme.SellingDetails.ABN.Number, acme.SellingDetails.TaxCodeId, acme.SellingDetails.Memo));
        // A Name2 value makes Jane an individual, with the surname in Name.
        Assert.Equal(("Smith", "Jane", true, false), (jane.Name, jane.Name2, jane.IsIndividual, jane.IsVisible));
        // Jane's blank TaxCodeId falls back to the stored GST code.
        Assert.Equal(((int?)gst.Id, "Perth"), (jane.SellingDetails.TaxCodeId, jane.Addresses[1].City));
    }

    [Fact]
    public void SupplierCardImportStoresTheSupplierWithItsRemittanceAndBuyingDetails()
    {
        var file = TestCompanyFile.Open();
        var gst = ImportExportTransactionsTests.StoredTaxCode(file, "GST", 10);

        // RemittanceMethod "E" and ReportTaxablePayments "Y" are codes the import turns into typed
        // values.
        var results = file.Service<ICardSupplierImportServices>().Import(file, ImportExportFile.Tab(
            "Name\tName2\tCardId\tIsVisible\tAddress1Line1\tAddress1City\tABNNumber\tTaxCodeId\tRemittanceMethod\tRemittanceAddress\tReportTaxablePayments\tCostPerHour",
            "Paper Supplies\t\tSUP001\tN\t9 Mill Rd\tMelbourne\t51824753556\tGST\tE\taccounts@paper.example\tY\t45.50"), DuplicateCheckMode.Error, IdentifyBy.Name);

        ImportExportFile.AssertNoErrors(results);
        var supplier = (ISupplier)file.Service<ICardService>().GetCardByIdentifier("SUP001");
        Assert.Equal((CardType.Supplier, "Paper Supplies", "9 Mill Rd", "Melbourne"), (supplier.Type, supplier.CompanyName, supplier.Addresses[1].Street, supplier.Addresses[1].City));
        // "E" becomes DocumentAction.Email, and the remittance address is kept as the payment
        // email.
        Assert.Equal((DocumentAction.Email, "accounts@paper.example"), (supplier.PaymentDetails.RemittanceMethod, supplier.PaymentDetails.Email));
        // "Y" sets TaxablePaymentsReporting, and "45.50" is read as 45.5.
        Assert.Equal(("51 824 753 556", (int?)gst.Id, true, 45.5m), (supplier.BuyingDetails.ABN.Number, supplier.BuyingDetails.TaxCodeId, supplier.BuyingDetails.TaxablePaymentsReporting, supplier.BuyingDetails.CostPerHour.Value));
    }

    [Fact]
    public void SupplierCardImportByCardIdUpdatesTheStoredSupplier()
    {
        var file = TestCompanyFile.Open();
        var cards = file.Service<ICardService>();
        // Stores SUP001 first, so the UID-identified import below has a supplier to update.
        var stored = cards.GetNewSupplier();
        (stored.Type, stored.Name, stored.CompanyName, stored.Identifier) = (CardType.Supplier, "Paper Supplies", "Paper Supplies", "SUP001");
        cards.InsertItem(stored);

        // DuplicateCheckMode.Update with IdentifyBy.UID finds the stored supplier from this row.
        var results = file.Service<ICardSupplierImportServices>().Import(file, ImportExportFile.Tab(
            "Name\tName2\tCardId\tAddress1Line1\tAddress1City",
            "Paper Supplies\t\tSUP001\t9 Mill Rd\tGeelong"), DuplicateCheckMode.Update, IdentifyBy.UID);

        ImportExportFile.AssertNoErrors(results);
        // Single shows that no second supplier was added.
        var supplier = (ISupplier)Assert.Single(cards.GetAllItems());
        // The supplier keeps its Id, and only its address fields change.
        Assert.Equal((stored.Id, "9 Mill Rd", "Geelong"), (supplier.Id, supplier.Addresses[1].Street, supplier.Addresses[1].City));
    }

    [Fact]
    public void EmployeeCardImportStoresTheEmployeeWithItsPaymentMethod()
    {
        var file = TestCompanyFile.Open();

        // The RecordId field is empty, and "2" is the payment method code.
        var results = file.Service<ICardEmployeeImportServices>().Import(file, ImportExportFile.Tab(
            "Name\tName2\tCardId\tRecordId\tIsVisible\tAddress1Line1\tAddress1City\tEmployeePaymentMethod",
            "Nguyen\tAnh\tEMP001\t\tN\t3 Park Ave\tBrisbane\t2"), DuplicateCheckMode.Update, IdentifyBy.RecordId);

        ImportExportFile.AssertNoErrors(results);
        var employee = (IEmployee)file.Service<ICardService>().GetCardByIdentifier("EMP001");
        Assert.Equal((CardType.Employee, "Nguyen", "Anh", true), (employee.Type, employee.Name, employee.Name2, employee.IsIndividual));
        // Payment method code 2 gives PayMethod.Cheque.
        Assert.Equal(("3 Park Ave", "Brisbane", PayMethod.Cheque), (employee.Addresses[1].Street, employee.Addresses[1].City, employee.PaymentMethod));
    }

    [Fact]
    public void PersonalCardImportAddsTheCardAndAnImportOfTheSameCardIdUpdatesIt()
    {
        var file = TestCompanyFile.Open();
        var import = file.Service<ICardPersonalImportServices>();
        const string header = "Name\tName2\tCardId\tIsVisible\tAddress1Line1\tAddress1City\tNotes";

        // The first import adds PER001 with city Hobart.
        ImportExportFile.AssertNoErrors(import.Import(file, ImportExportFile.Tab(header, "Citizen\tJohn\tPER001\tN\t4 Bay St\tHobart\tNeighbour"), DuplicateCheckMode.ByName, IdentifyBy.CardId));
        // The second row names the same CardId and leaves IsVisible and Address1Line1 empty, so it
        // updates the card rather than adding one.
        ImportExportFile.AssertNoErrors(import.Import(file, ImportExportFile.Tab(header, "Citizen\tJohn\tPER001\t\t\tLaunceston\tMoved north"), DuplicateCheckMode.ByName, IdentifyBy.CardId));

        var card = file.Service<ICardService>().GetAllItems().Single();
        Assert.Equal((CardType.Personal, "Citizen", "John", "PER001"), (card.Type, card.Name, card.Name2, card.Identifier));
        // The city and notes come from the second row.
        Assert.Equal(("Launceston", "Moved north"), (card.Addresses[1].City, card.Notes));
    }

    [Fact]
    public void CardExportWritesEachCardInTheLayoutTheCardImportsRead()
    {
        var file = TestCompanyFile.Open();
        ImportExportTransactionsTests.StoredTaxCode(file, "GST", 10);
        // Stores one customer with a two-line address and a GST code, so the export has values in
        // each column checked below.
        ImportExportFile.AssertNoErrors(file.Service<ICardImportService>().Import(file, ImportExportFile.Tab(
            "Name\tName2\tCardId\tIsVisible\tAddress1Line1\tAddress1Line2\tAddress1City\tABNNumber\tTaxCodeId",
            "Acme Pty Ltd\t\tCUS001\tY\t1 Main St\tLevel 2\tSydney\t51824753556\tGST"), DuplicateCheckMode.UpdateDuplicate, IdentifyBy.CardId));

        // Export reads the whole file through the export service, and Rows maps each data row by
        // its header label.
        var rows = Rows(Export(file.Service<ICardExportService>()));

        var acme = rows.Single();
        Assert.Equal(("Acme Pty Ltd", "CUS001", "Y", "Sydney"), (acme["Name"], acme["CardId"], acme["IsVisible"], acme["Address1City"]));
        // Line1 and Line2 come out as separate columns, and the unused Line3 comes out empty.
        Assert.Equal(("1 Main St", "Level 2", ""), (acme["Address1Line1"], acme["Address1Line2"], acme["Address1Line3"]));
        // The ABN is written without spaces, and the tax code is written by its code.
        Assert.Equal(("51824753556", "GST"), (acme["ABNNumber"], acme["TaxCodeId"]));

        // A second fresh file stores GST too, so the exported "GST" resolves to a tax code there.
        var copy = TestCompanyFile.Open();
        ImportExportTransactionsTests.StoredTaxCode(copy, "GST", 10);
        // Runs the export again and imports its text unchanged, which shows the import reads the
        // export's layout.
        ImportExportFile.AssertNoErrors(copy.Service<ICardImportService>().Import(copy, Export(file.Service<ICardExportService>()), DuplicateCheckMode.UpdateDuplicate, IdentifyBy.CardId));
        var copied = (ICustomer)copy.Service<ICardService>().GetCardByIdentifier("CUS001");
        // The two address lines come back joined by a newline in Street. The exported "Y" restores
        // IsVisible false.
        Assert.Equal(("Acme Pty Ltd", false, "1 Main St" + Environment.NewLine + "Level 2", "51 824 753 556"), (copied.CompanyName, copied.IsVisible, copied.Addresses[1].Street, copied.SellingDetails.ABN.Number));
    }

    [Fact]
    public void ContactLogImportStoresEachEntryAgainstTheCardItNames()
    {
        var file = TestCompanyFile.Open();
        // Both cards come from StoredCard, and the log rows find them by Name and Name2.
        var supplier = StoredCard(file, "Paper Supplies", null, "SUP001");
        var person = StoredCard(file, "Citizen", "John", "PER001");

        var results = file.Service<IContactLogImportService>().Import(file, ImportExportFile.Tab(
            "Name\tName2\tContactName\tDate\tNotes\tElapsedTime\tReContactDate",
            "Paper Supplies\t\tMary\t2026-03-01\tOrdered paper\t1:30\t2026-04-01",
            "Citizen\tJohn\tJohn\t2026-03-02\tChat\t15\t"), DuplicateCheckMode.AddOnly, IdentifyBy.Name);

        ImportExportFile.AssertNoErrors(results);
        var logs = file.Service<IContactLogService>().GetAllItems().ToList();
        // "1:30" is read as hours and minutes and stored as 90. ReContactDate becomes
        // NextContactDate.
        Assert.Equal((supplier.Id, "Mary", new DateTime(2026, 3, 1), "Ordered paper", 90, (DateTime?)new DateTime(2026, 4, 1)),
            (logs[0].CardId, logs[0].ContactName, logs[0].ContactDate, logs[0].Notes, logs[0].ElapseTime, logs[0].NextContactDate));
        // A bare "15" is taken as 15 minutes, and an empty ReContactDate leaves NextContactDate
        // null.
        Assert.Equal((person.Id, "John", 15, (DateTime?)null), (logs[1].CardId, logs[1].ContactName, logs[1].ElapseTime, logs[1].NextContactDate));
    }

    [Fact]
    public void ContactLogExportWritesEachEntryWithItsCardAndTheTimeInHoursAndMinutes()
    {
        var file = TestCompanyFile.Open();
        var card = StoredCard(file, "Citizen", "John", "PER001");
        var log = file.Service<IContactLogService>().GetNewItem(card.Id);
        (log.ContactName, log.ContactDate, log.Notes, log.ElapseTime, log.NextContactDate) = ("John", new DateTime(2026, 3, 2), "Chat", 135, new DateTime(2026, 5, 4));
        file.Service<IContactLogService>().InsertItem(log);

        var row = Rows(Export(file.Service<IContactLogExportService>())).Single();

        Assert.Equal(("Citizen", "John", "PER001", "John", "Chat"), (row["Name"], row["Name2"], row["CardId"], row["ContactName"], row["Notes"]));
        // 135 minutes is two hours and fifteen minutes, written "02:15". The dates are parsed
        // back, so their text format does not matter.
        Assert.Equal(("02:15", new DateTime(2026, 3, 2), new DateTime(2026, 5, 4)), (row["ElapseTime"], DateTime.Parse(row["ContactDate"]), DateTime.Parse(row["NextContactDate"])));
    }

    /// <summary>
    /// Stores a personal card and returns what InsertItem gives back. With a first name, the card
    /// is an individual with the surname in Name and the first name in Name2. Without one, the name
    /// goes to CompanyName, Name stays null and Name2 is empty.
    /// </summary>
    internal static ICard StoredCard(CompanyFile file, string name, string firstName, string cardId)
    {
        var cards = file.Service<ICardService>();
        var card = cards.GetNewPersonal();
        card.IsIndividual = firstName != null;
        (card.Name, card.CompanyName, card.Name2, card.Identifier) = (firstName != null ? name : null, firstName == null ? name : null, firstName ?? string.Empty, cardId);
        return cards.InsertItem(card);
    }

    /// <summary>Exports every field the service offers, each label once, as tab-delimited text.</summary>
    private static string Export(IExportService service)
    {
        // Labels repeated across properties are kept once, because Rows builds a dictionary by
        // label and would throw on a repeat. Select's index numbers the columns from 0 in order of
        // first appearance.
        var mappings = service.GetProperties().Select(p => p.Label).Distinct().Select((label, column) => new PropertyMapping { ColumnNumber = column, Property = label }).ToList();
        // Requests the tab format with the mapped labels as the fields, and leaves the three
        // optional arguments null.
        using (var stream = service.ExportData("TAB", mappings, null, null, null, mappings.Select(m => m.Property).ToList()))
        {
            // Reads the whole stream into one string, and the using block disposes the stream
            // afterwards.
            return new StreamReader(stream).ReadToEnd();
        }
    }

    /// <summary>The data rows of an exported file, each field by its header label.</summary>
    private static List<Dictionary<string, string>> Rows(string text)
    {
        // Splits on either line ending and drops blank lines, then skips the first line, which
        // comes before the header.
        var lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(l => l.Split('\t')).ToList();
        // The first remaining line is the header, and each later line becomes one dictionary. Zip
        // stops at the shorter list, so a row with fewer fields lacks the last labels. For header
        // "Name\tCardId" and row "Acme\tCUS001", the row becomes {Name: Acme, CardId: CUS001}.
        return lines.Skip(1).Select(fields => lines[0].Zip(fields, (label, field) => (label, field)).ToDictionary(f => f.label, f => f.field)).ToList();
    }
}
