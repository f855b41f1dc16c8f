using System.IO;
using System.Linq;
using System.Text;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import;
using Xunit;

namespace ApplicationServices.Tests;

public class ImportExportRulesTests
{
    private static ImportData Open(string text, ImportExportFormat format, ImportExportRecordFormat recordFormat = ImportExportRecordFormat.SingleRecord)
    {
        return new ImportData(new MemoryStream(Encoding.UTF8.GetBytes(text)), format, ImportExportFirstLine.Header, recordFormat);
    }

    [Fact]
    public void ACsvFileReadsLikeItsTabDelimitedTwin()
    {
        var tab = Open("{}\r\nIdentifier\tName\r\nJ1\tSmith, Jones\r\nJ2\tPlain\r\n", ImportExportFormat.Tab);
        var csv = Open("{}\r\nIdentifier,Name\r\nJ1,\"Smith, Jones\"\r\nJ2,Plain\r\n", ImportExportFormat.CSV);

        foreach (var data in new[] { tab, csv })
        {
            Assert.Equal(ImportFileVersion.AtLeast12_1, data.FileVersion);
            Assert.Equal(new[] { "Identifier", "Name" }, data.GetHeader().Fields);
            Assert.Equal(new[] { "J1", "Smith, Jones" }, data.GetNextRecords().Single().Fields);
            Assert.Equal(new[] { "J2", "Plain" }, data.GetNextRecords().Single().Fields);
            Assert.True(data.EndOfData);
        }
    }

    [Fact]
    public void ABlankLineEndsABlockOfMultilineRecords()
    {
        var data = Open("Number\tLine\r\nA\t1\r\nA\t2\r\n\t\r\nB\t1\r\n", ImportExportFormat.Tab, ImportExportRecordFormat.MultipleRecordBlock);

        Assert.Equal(ImportFileVersion.LessThan12_1, data.FileVersion);
        Assert.Equal(new[] { "1", "2" }, data.GetNextRecords().Select(r => r.Fields[1]));
        Assert.Equal(new[] { "1" }, data.GetNextRecords().Select(r => r.Fields[1]));
    }
}
