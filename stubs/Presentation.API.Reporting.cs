// Stand-in for the presentation layer's reports (VALNEVIK.Huxley.Presentation.API.Reporting): the reports the BAS link service runs, summed from the
// company file's store over the period asked for (the accounting basis and 13th period aside): the GST report sums the stored sales' and bills'
// lines by the tax codes of their tax (each code a consolidated one includes) and rates: their value without the tax (a line's amount, which SetTax
// leaves before tax; an imported item line's total holds the tax where the document's IsTaxInclusiveOnScreen is true, and it is taken out), and the
// tax collected or paid;
// account activity sums the journal lines on the account (BusinessLayer.Services.Figures.cs); payroll category activity is the stored pays' lines
// of the category.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.BusinessLayer.Services;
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
    public class ReportRunnerService : ServiceBase, IReportRunnerService
    {
        public ReportRunnerService(ICompanyFile companyFile)
            : base(companyFile.Application)
        {
            CompanyFile = companyFile;
        }

        public ICompanyFile CompanyFile { get; private set; }

        public IGSTReport GetGSTReport(DateTime fromDate, DateTime toDate, bool is13PeriodUsed, bool isAccrual)
        {
            return new GSTReport((CompanyFile)CompanyFile, fromDate, toDate);
        }

        public IPayrollCategoriesReport GetPayrollCategoriesReport(DateTime fromDate, DateTime toDate)
        {
            return new PayrollCategoriesReport((CompanyFile)CompanyFile, fromDate, toDate);
        }

        public IAccountTransactionsReport GetAccountTransactionsReport(DateTime fromDate, DateTime toDate, bool is13PeriodUsed, bool isAccrual, bool useSmallBusinessEntityConcessions, DateTime? smallBusinessEntityConcessionDate)
        {
            return new AccountTransactionsReport((CompanyFile)CompanyFile, fromDate, toDate);
        }
    }

    /// <summary>The sales' and bills' lines of a period by tax code and rate: their value without the tax and the tax on them.</summary>
    public class GSTReport : IGSTReport
    {
        private readonly Dictionary<int, Dictionary<double, decimal>> _saleValues = new Dictionary<int, Dictionary<double, decimal>>();
        private readonly Dictionary<int, Dictionary<double, decimal>> _purchaseValues = new Dictionary<int, Dictionary<double, decimal>>();
        private readonly Dictionary<int, Dictionary<double, decimal>> _taxCollected = new Dictionary<int, Dictionary<double, decimal>>();
        private readonly Dictionary<int, Dictionary<double, decimal>> _taxPaid = new Dictionary<int, Dictionary<double, decimal>>();

        public GSTReport(CompanyFile file, DateTime fromDate, DateTime toDate)
        {
            foreach (var sale in Figures.Stored<ISaleEvent>(file).Where(s => Figures.Within(s.DateOccurred, fromDate, toDate)))
            {
                Add(sale.Properties, sale.Lines.OfType<VALNEVIK.Huxley.API.Entities.Lines.ISaleEventFinancialLine>().Select(l => Tuple.Create((object)l, l.TaxTransaction)), _saleValues, _taxCollected);
            }
            foreach (var bill in Figures.Stored<IPurchaseEvent>(file).Where(b => Figures.Within(b.DateOccurred, fromDate, toDate)))
            {
                Add(bill.Properties, bill.Lines.Select(l => Tuple.Create((object)l, l.TaxTransaction)), _purchaseValues, _taxPaid);
            }
        }

        public bool HasSaleValue(int taxCodeId) { return _saleValues.ContainsKey(taxCodeId); }
        public bool HasPurchaseValue(int taxCodeId) { return _purchaseValues.ContainsKey(taxCodeId); }
        public bool HasTaxCollected(int taxCodeId) { return _taxCollected.ContainsKey(taxCodeId); }
        public bool HasTaxPaid(int taxCodeId) { return _taxPaid.ContainsKey(taxCodeId); }
        public decimal GetSaleValue(int taxCodeId) { return GetSaleValueGroupedByTaxRate(taxCodeId).Values.Sum(); }
        public decimal GetTaxCollected(int taxCodeId) { return GetTaxCollectedGroupedByTaxRate(taxCodeId).Values.Sum(); }
        public IDictionary<double, decimal> GetSaleValueGroupedByTaxRate(int taxCodeId) { return ByRate(_saleValues, taxCodeId); }
        public IDictionary<double, decimal> GetPurchaseValueGroupedByTaxRate(int taxCodeId) { return ByRate(_purchaseValues, taxCodeId); }
        public IDictionary<double, decimal> GetTaxCollectedGroupedByTaxRate(int taxCodeId) { return ByRate(_taxCollected, taxCodeId); }
        public IDictionary<double, decimal> GetTaxPaidGroupedByTaxRate(int taxCodeId) { return ByRate(_taxPaid, taxCodeId); }

        /// <summary>Each taxed line's value (its amount before tax; an item line's total less its tax where the document shows amounts tax inclusive) and tax, under each code of its tax.</summary>
        private static void Add(IDictionary<string, PropertyObject> properties, IEnumerable<Tuple<object, ITaxTransaction>> lines,
            Dictionary<int, Dictionary<double, decimal>> values, Dictionary<int, Dictionary<double, decimal>> taxes)
        {
            PropertyObject shown;
            var inclusive = properties.TryGetValue(EventPropertyKeys.IsTaxInclusiveOnScreen, out shown) && shown != null && shown.ToBool();
            foreach (var line in lines.Where(l => l.Item2 != null))
            {
                var tax = line.Item2;
                var total = ((line.Item1 as VALNEVIK.Huxley.API.Entities.Lines.ISaleEventItemLine)?.TotalAmount ?? (line.Item1 as VALNEVIK.Huxley.API.Entities.Lines.IPurchaseEventItemLine)?.TotalAmount)?.Value ?? 0m;
                var value = Figures.LineAmount(line.Item1) - (inclusive && total != 0m ? tax.EffectiveTaxAmount.Value : 0m);
                var components = tax.Component.Count > 0
                    ? tax.Component.Select(c => Tuple.Create(c.TaxCodeId, (double)c.Rate, c.Amount.Value))
                    : new[] { Tuple.Create(tax.TaxCodeId, 0d, tax.EffectiveTaxAmount.Value) };
                foreach (var component in components)
                {
                    Sum(values, component.Item1, component.Item2, value);
                    Sum(taxes, component.Item1, component.Item2, component.Item3);
                }
            }
        }

        private static void Sum(Dictionary<int, Dictionary<double, decimal>> sums, int taxCodeId, double rate, decimal amount)
        {
            if (!sums.TryGetValue(taxCodeId, out var byRate))
            {
                sums[taxCodeId] = byRate = new Dictionary<double, decimal>();
            }
            byRate[rate] = (byRate.TryGetValue(rate, out var sum) ? sum : 0m) + amount;
        }

        private static IDictionary<double, decimal> ByRate(Dictionary<int, Dictionary<double, decimal>> sums, int taxCodeId)
        {
            return sums.TryGetValue(taxCodeId, out var byRate) ? new Dictionary<double, decimal>(byRate) : new Dictionary<double, decimal>();
        }
    }

    /// <summary>The activity of each account over a period: its journal lines of the period.</summary>
    public class AccountTransactionsReport : IAccountTransactionsReport
    {
        private readonly CompanyFile _file;
        private readonly DateTime _fromDate;
        private readonly DateTime _toDate;

        public AccountTransactionsReport(CompanyFile file, DateTime fromDate, DateTime toDate)
        {
            _file = file;
            _fromDate = fromDate;
            _toDate = toDate;
        }

        public decimal GetAccountActivity(int accountId)
        {
            return Figures.AccountActivity(_file, accountId, _fromDate, _toDate);
        }
    }

    /// <summary>What the pays of a period paid under each payroll category: a line of a pay each.</summary>
    public class PayrollCategoriesReport : IPayrollCategoriesReport
    {
        private readonly List<IEmployeePaymentEvent> _pays;

        public PayrollCategoriesReport(CompanyFile file, DateTime fromDate, DateTime toDate)
        {
            _pays = Figures.Stored<IEmployeePaymentEvent>(file).Where(p => Figures.Within(p.DateOccurred, fromDate, toDate)).ToList();
        }

        public IEnumerable<IPayrollCategoryReportActivity> GetActivity(int payrollCategoryId)
        {
            return _pays.SelectMany(p => p.Lines).Where(l => l.PayrollCategoryId == payrollCategoryId).Select(l => new PayrollCategoryReportActivity(payrollCategoryId, l.Amount.Value)).ToList();
        }
    }

    public class PayrollCategoryReportActivity : IPayrollCategoryReportActivity
    {
        public PayrollCategoryReportActivity(int payrollCategoryId, decimal amount)
        {
            PayrollCategoryId = payrollCategoryId;
            Amount = amount;
        }

        public int PayrollCategoryId { get; private set; }
        public decimal Amount { get; private set; }
    }
}
