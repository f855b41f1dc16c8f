// Stand-in for the presentation layer's reports (VALNEVIK.Huxley.Presentation.API.Reporting). The report runner is not rebuilt: the BAS link
// job needs its reports to run, so this stand-in registers a runner whose reports show no activity for any tax code, account or payroll category.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.Huxley.Presentation.API.Reporting
{
    public interface IReportRunnerService : IService
    {
        IGSTReport GetGSTReport(DateTime fromDate, DateTime toDate, bool is13PeriodUsed, bool isAccrual);
        IPayrollCategoriesReport GetPayrollCategoriesReport(DateTime fromDate, DateTime toDate);
        IAccountTransactionsReport GetAccountTransactionsReport(DateTime fromDate, DateTime toDate, bool is13PeriodUsed, bool isAccrual, bool useSmallBusinessEntityConcessions, DateTime? smallBusinessEntityConcessionDate);
    }

    /// <summary>Sales, purchases and tax collected and paid per tax code, over a period.</summary>
    public interface IGSTReport
    {
        bool HasSaleValue(int taxCodeId);
        bool HasPurchaseValue(int taxCodeId);
        bool HasTaxCollected(int taxCodeId);
        bool HasTaxPaid(int taxCodeId);
        decimal GetSaleValue(int taxCodeId);
        decimal GetTaxCollected(int taxCodeId);
        IDictionary<double, decimal> GetSaleValueGroupedByTaxRate(int taxCodeId);
        IDictionary<double, decimal> GetPurchaseValueGroupedByTaxRate(int taxCodeId);
        IDictionary<double, decimal> GetTaxCollectedGroupedByTaxRate(int taxCodeId);
        IDictionary<double, decimal> GetTaxPaidGroupedByTaxRate(int taxCodeId);
    }

    /// <summary>The activity of each account over a period.</summary>
    public interface IAccountTransactionsReport
    {
        decimal GetAccountActivity(int accountId);
    }

    /// <summary>What was paid under each payroll category over a period.</summary>
    public interface IPayrollCategoriesReport
    {
        IEnumerable<IPayrollCategoryReportActivity> GetActivity(int payrollCategoryId);
    }

    public interface IPayrollCategoryReportActivity
    {
        int PayrollCategoryId { get; }
        decimal Amount { get; }
    }

    [RegisterProfiledType(typeof(IReportRunnerService))]
    public class ReportRunnerService : ServiceBase, IReportRunnerService, IGSTReport, IAccountTransactionsReport, IPayrollCategoriesReport
    {
        public ReportRunnerService(ICompanyFile companyFile)
            : base(companyFile.Application)
        {
            CompanyFile = companyFile;
        }

        public ICompanyFile CompanyFile { get; private set; }

        public IGSTReport GetGSTReport(DateTime fromDate, DateTime toDate, bool is13PeriodUsed, bool isAccrual) { return this; }
        public IPayrollCategoriesReport GetPayrollCategoriesReport(DateTime fromDate, DateTime toDate) { return this; }
        public IAccountTransactionsReport GetAccountTransactionsReport(DateTime fromDate, DateTime toDate, bool is13PeriodUsed, bool isAccrual, bool useSmallBusinessEntityConcessions, DateTime? smallBusinessEntityConcessionDate) { return this; }

        public bool HasSaleValue(int taxCodeId) { return false; }
        public bool HasPurchaseValue(int taxCodeId) { return false; }
        public bool HasTaxCollected(int taxCodeId) { return false; }
        public bool HasTaxPaid(int taxCodeId) { return false; }
        public decimal GetSaleValue(int taxCodeId) { return 0m; }
        public decimal GetTaxCollected(int taxCodeId) { return 0m; }
        public IDictionary<double, decimal> GetSaleValueGroupedByTaxRate(int taxCodeId) { return new Dictionary<double, decimal>(); }
        public IDictionary<double, decimal> GetPurchaseValueGroupedByTaxRate(int taxCodeId) { return new Dictionary<double, decimal>(); }
        public IDictionary<double, decimal> GetTaxCollectedGroupedByTaxRate(int taxCodeId) { return new Dictionary<double, decimal>(); }
        public IDictionary<double, decimal> GetTaxPaidGroupedByTaxRate(int taxCodeId) { return new Dictionary<double, decimal>(); }
        public decimal GetAccountActivity(int accountId) { return 0m; }
        public IEnumerable<IPayrollCategoryReportActivity> GetActivity(int payrollCategoryId) { return new IPayrollCategoryReportActivity[0]; }
    }
}
