// Stand-in for the product's API model (VALNEVIK.Huxley.API.Services.Helpers.ImportExportService): the kinds of data file an import reads,
// the import service contracts the import screens drive, and the metadata they show.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using VALNEVIK.Huxley.API.AuditHistory;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Helpers.ImportExportService
{
    /// <summary>
    /// How a file's lines make records: one line each, or blocks of lines separated by a blank line (the formatters name the formats
    /// by their lines, the file reader by its records).
    /// </summary>
    public enum ImportExportRecordFormat
    {
        Unknown,
        SingleLine,
        Multiline,
        SingleRecord = SingleLine,
        MultipleRecordBlock = Multiline,
        Name
    }

    public enum ImportExportFirstLine
    {
        Header,
        DataRecord
    }

    public enum ImportExportFormat
    {
        Tab,
        CSV,
        Csv = CSV
    }

    public enum ImportExportTypes
    {
        TaxCode,
        Account,
        Item,
        Job,
        CustomListValue,
        Activity,
        ActivitySlip,
        Timesheet,
        GeneralJournal,
        PayBill,
        CashPayment,
        ReceivePayment,
        CashReceipt,
        InventoryAdjustment,
        TransactionJournal,
        Card,
        ContactLog,
        Sales,
        Purchase,
        TimesheetJob,
        Data
    }

    public enum ImportExportSubTypes
    {
        TaxCode_General,
        TaxCode_GeneralShortFormat,
        Account_General,
        AccountBudget_Amounts,
        Item_General,
        Job_General,
        CustomListValue_Value,
        Activity_General,
        ActivitySlip_General,
        Timesheet_General,
        GeneralJournal_General,
        PayBill_General,
        CashPayment_General,
        ReceivePayment_General,
        CashReceipt_General,
        InventoryAdjustment_General,
        TransactionJournal_General,
        Card_General,
        Card_Supplier,
        Card_Employee,
        Card_Personal,
        ContactLog_General,
        Sales_Service,
        Sales_Item,
        Sales_Pro,
        Sales_Timebilling,
        Sales_Misc,
        Purchase_Service,
        Purchase_Item,
        Purchase_Pro,
        Purchase_Misc,
        TimesheetJob_General,
        ReceiveFromAccountant,
        PurchasesTimeBilling
    }

    /// <summary>The import of one kind of data, as the import screens and the master import drive it.</summary>
    public interface IIntImportService : IImportService
    {
        ImportExportTypes MainType { get; set; }
        ImportExportSubTypes SubType { get; set; }
        ImportExportRecordFormat RecordFormat { get; }
        bool IsSameType(ImportExportTypes mainType, ImportExportSubTypes subType);
        IEnumerable<IImportExportPropertyInfo> GetProperties();
        IEnumerable<ImportTypeIdentifier> GetTypeIdentifiers();
        void VerifyPropertyMappings(ImportSettings settings, IEnumerable<PropertyMapping> mappings);
    }

    /// <summary>One way of identifying records, the fields it needs and the duplicate modes it allows.</summary>
    public class ImportTypeIdentifier
    {
        public IdentifyBy IdentifyBy { get; set; }
        public IEnumerable<string> RequiredProperties { get; set; }
        public IList<DuplicateCheckMode> DuplicateCheckModes { get; set; }
    }

    public class ImportTypeMetadata
    {
        public ImportExportTypes Type { get; set; }
        public ImportExportSubTypes SubType { get; set; }
        public ImportExportRecordFormat RecordFormat { get; set; }
        public IEnumerable<ImportTypeIdentifier> Identifiers { get; set; }
        public IList<IImportExportPropertyInfo> Properties { get; set; }
    }

    public class ImportMetadata
    {
        public IEnumerable<ImportFileVersion> FileVersions { get; set; }
        public IEnumerable<ImportExportFormat> FileFormats { get; set; }
        public IList<ImportTypeMetadata> TypeMetadata { get; set; }
    }

    public class ImportFileHeaders
    {
        public ImportFileVersion Version { get; set; }
        public int LinesCount { get; set; }
        public IList<string> Headers { get; set; }
    }

    /// <summary>The rows of one record (or block) of a file, and the line it starts on.</summary>
    public class RecordGroup
    {
        public int StartLine { get; set; }
        public List<List<string>> Rows { get; set; }
    }

    public class RecordResult
    {
        public int StartLine { get; set; }
        public IEnumerable<IImportResult> Result { get; set; }
    }

    public interface IImportMetadataService : IService
    {
        ImportMetadata GetMetadata();
    }

    public interface IMasterImportService : IService
    {
        void SetCache(IDataCache cache);
        void SetCulture(CultureInfo culture);
        IEnumerable<IValidationResult> ValidateHeaders(ImportSettings settings, IEnumerable<string> headers);
        IEnumerable<IImportResult> Import(ImportSettings settings, IEnumerable<string> headers, IEnumerable<IEnumerable<string>> rows);
        IEnumerable<IImportResult> Import(ImportSettings settings, IEnumerable<string> headers, IEnumerable<IEnumerable<string>> rows, out List<IAuditHistoryDetails> changes);
    }

    /// <summary>Reads a data file and imports it, record group by record group, through the master import.</summary>
    public interface IImportHelperService : IService
    {
        ImportMetadata ImportMetadata { get; }
        ImportFileHeaders GetFileHeaders(string filename, ImportExportFormat format, ImportExportFirstLine firstLine);
        ImportFileHeaders GetFileHeaders(Stream stream, ImportExportFormat format, ImportExportFirstLine firstLine);
        IEnumerable<IValidationResult> ValidateHeaders(ImportSettings settings, IEnumerable<string> headers);
        IEnumerable<RecordResult> Import(string filename, ImportExportFormat format, ImportExportFirstLine firstLine, ImportSettings settings, IEnumerable<string> headers, IDataCache dataCache = null, CultureInfo cultureInfo = null);
        IEnumerable<RecordResult> Import(Stream stream, ImportExportFormat format, ImportExportFirstLine firstLine, ImportSettings settings, IEnumerable<string> headers = null, IDataCache dataCache = null, CultureInfo cultureInfo = null);
    }
}
