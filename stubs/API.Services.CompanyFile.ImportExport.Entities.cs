// Stand-in for the product's API model (VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities): the contracts of the import
// and export services of each kind of data (the master import creates the import services by these contracts).
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;

namespace VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities
{
    public interface ITaxCodeImportService : IIntImportService
    {
        bool IsConsolidated { get; set; }
    }

    public interface IAccountImportService : IIntImportService { }
    public interface IAccountBudgetImportService : IIntImportService { }
    public interface IItemImportService : IIntImportService { }
    public interface IJobImportService : IIntImportService { }
    public interface ICustomListValueImportService : IIntImportService { }
    public interface IActivityImportService : IIntImportService { }
    public interface IActivitySlipImportService : IIntImportService { }
    public interface ITimesheetImportService : IIntImportService { }
    public interface IGeneralJournalImportService : IIntImportService { }
    public interface IPayBillImportService : IIntImportService { }
    public interface ICashPaymentImportService : IIntImportService { }
    public interface IReceivePaymentImportService : IIntImportService { }
    public interface ICashReceiptImportService : IIntImportService { }
    public interface IInventoryAdjustmentImportService : IIntImportService { }
    public interface ITransactionJournalImportService : IIntImportService { }
    public interface ICardImportService : IIntImportService { }
    public interface ICardSupplierImportServices : IIntImportService { }
    public interface ICardEmployeeImportServices : IIntImportService { }
    public interface ICardPersonalImportServices : IIntImportService { }
    public interface IContactLogImportService : IIntImportService { }
    public interface ISalesServiceImportService : IIntImportService { }
    public interface ISalesItemImportService : IIntImportService { }
    public interface ISalesProImportService : IIntImportService { }
    public interface ISalesTimebillingImportService : IIntImportService { }
    public interface ISalesMiscImportService : IIntImportService { }
    public interface IPurchaseServiceImportService : IIntImportService { }
    public interface IPurchaseItemImportService : IIntImportService { }
    public interface IPurchaseProImportService : IIntImportService { }
    public interface IPurchaseMiscImportService : IIntImportService { }

    public interface IAccountExportService : IExportService { }
    public interface IAccountBudgetExportService : IExportService { }
    public interface IActivityExportService : IExportService { }
    public interface ICustomListValueExportService : IExportService { }
    public interface IInventoryAdjustmentExportService : IExportService { }
    public interface IItemExportService : IExportService { }
    public interface IJobExportService : IExportService { }
    public interface IGeneralJournalExportService : IExportService { }
    public interface IPurchaseExportService : IExportService { }
    public interface ITimeSheetExportService : IExportService { }
    public interface IActivitySlipExportService : IExportService { }
    public interface ICashPaymentExportService : IExportService { }
    public interface ICashReceiptExportService : IExportService { }
    public interface ISaleExportService : IExportService { }
    public interface ITransactionJournalExportService : IExportService { }
    public interface ICardExportService : IExportService { }
    public interface IContactLogExportService : IExportService { }
    public interface ITaxCodeExportService : IExportService
    {
        bool IsConsolidated { get; set; }
    }
}
