// Stand-in for the business layer's entity classes (VALNEVIK.Huxley.BusinessLayer.Entities): where this code names one, it is the generic
// entity under that name (the company file's entities of that contract are instances of it), its members read through the contract.
// Its rule: an account's type follows its sub type where only the sub type is given.
using VALNEVIK.Huxley.API.Core;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Utilities;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    public class CompanyPreferences : GenericEntity
    {
        internal bool UseMultiCurrency { get { return ((IIntCompanyPreferences)this).UseMultiCurrency; } }

        internal bool UseLiveCurrencyRates { get { return ((IIntCompanyPreferences)this).UseLiveCurrencyRates; } }
    }

    /// <summary>
    /// The business layer's account: its parent and chart level under the names the business layer gives them, and whether it is a
    /// profit and loss account (income to other expense, as its type says); its type follows its sub type where only the sub type is given (this
    /// layer sets only the sub type of a new account). One made with new (an empty account) keeps its own values;
    /// the company file's accounts read and write through the contract.
    /// </summary>
    public class Account : GenericEntity, IAccount
    {
        private decimal _openingBalance;

        int IEntity.Id { get; set; }
        bool IBusinessObject.IsNew { get; set; } = true;
        int IAccount.Level { get; set; }
        int? IAccount.ParentAccountId { get; set; }
        bool IAccount.IsSystem { get; set; }
        bool IAccount.IsImmutable { get; set; }
        bool IAccount.ReportSubtotal { get; set; }
        string IAccount.AccountantLinkCode { get; set; }
        string IAccount.AccountDescription { get; set; }
        CashFlowClassification IAccount.ClassificationForStatementOfCashFlow { get; set; }
        VALNEVIK.Huxley.API.ValueObjects.IAccountBankingDetails IAccount.BankingDetails { get; set; }
        int? IAccount.ForeignCurrencyId { get; set; }
        bool IAccount.IsHeader { get; set; }
        bool IAccount.IsDetail { get; set; }
        bool IAccount.IsBalanceSheet { get; set; }
        SubAccountType IAccount.SubType { get; set; }
        string IAccount.Identifier { get; set; }
        string IAccount.AccountName { get; set; }
        bool IAccount.IsVisible { get; set; }
        int? IAccount.TaxCodeId { get; set; }
        AccountType IAccount.AccountType { get; set; }
        bool IAccount.IsPostable { get; set; }
        IMutableAmount IAccount.OpeningBalance { get { return new MutableAmount(() => _openingBalance, v => _openingBalance = v); } }
        bool IAccount.IsProfitAndLossAccount { get { return ((IAccount)this).AccountType >= AccountType.Income; } }

        protected override object Invoke(System.Reflection.MethodInfo method, object[] args)
        {
            if (method.Name == "get_IsProfitAndLossAccount")
            {
                return ((IAccount)this).AccountType >= AccountType.Income;
            }
            if (method.Name == "get_AccountType" && (AccountType)base.Invoke(method, args) == AccountType.All)
            {
                return TypeOf(((IAccount)this).SubType);
            }
            return base.Invoke(method, args);
        }

        /// <summary>The type of an account given only its sub type: Bank to OtherAsset an asset, CreditCard to OtherLiability a liability, the others their own.</summary>
        private static AccountType TypeOf(SubAccountType subType)
        {
            switch (subType)
            {
                case SubAccountType.Bank: case SubAccountType.AccountsReceivable: case SubAccountType.OtherCurrentAsset: case SubAccountType.FixedAsset: case SubAccountType.OtherAsset:
                    return AccountType.Asset;
                case SubAccountType.CreditCard: case SubAccountType.AccountsPayable: case SubAccountType.OtherCurrentLiability: case SubAccountType.LongTermLiability: case SubAccountType.OtherLiability:
                    return AccountType.Liability;
                case SubAccountType.Equity: return AccountType.Equity;
                case SubAccountType.Income: return AccountType.Income;
                case SubAccountType.CostOfSales: return AccountType.CostOfSales;
                case SubAccountType.Expense: return AccountType.Expense;
                case SubAccountType.OtherIncome: return AccountType.OtherIncome;
                case SubAccountType.OtherExpense: return AccountType.OtherExpense;
                default: return AccountType.All;
            }
        }

        public int? ParentPtr
        {
            get { return ((IAccount)this).ParentAccountId; }
            set { ((IAccount)this).ParentAccountId = value; }
        }

        public short ChartLevel
        {
            get { return (short)((IAccount)this).Level; }
            set { ((IAccount)this).Level = value; }
        }
    }

    /// <summary>An account's balance as this layer builds one (its members are its own, not read through the contract).</summary>
    public class AccountBalance : IAccountBalance
    {
        public int Id { get; set; }
        public bool IsNew { get; set; }
        public byte[] ChangeCtr { get; set; }
        public int AccountId { get; set; }
        public decimal? CurrentBalance { get; set; }

        IMutableAmount IAccountBalance.CurrentBalance
        {
            get { return new MutableAmount(() => CurrentBalance.GetValueOrDefault(), value => CurrentBalance = value); }
        }
    }

    /// <summary>A build line as the generic entity: the code casts the new line to this class and sets it through its members.</summary>
    public class BuildItemEventLine : GenericEntity, IBuildItemEventLine
    {
        public virtual int? LocationId { get { return Line.LocationId; } set { Line.LocationId = value; } }
        public virtual int? ItemId { get { return Line.ItemId; } set { Line.ItemId = value; } }
        public virtual decimal? UnitCount { get { return Line.UnitCount; } set { Line.UnitCount = value; } }
        public virtual decimal? Amount { get { return Line.Amount; } set { Line.Amount = value; } }
        public virtual decimal? UnitAmount { get { return Line.UnitAmount; } set { Line.UnitAmount = value; } }
        public virtual int? AccountId { get { return Line.AccountId; } set { Line.AccountId = value; } }

        private IBuildItemEventLine Line { get { return this; } }
    }

    /// <summary>A bill as the data layer keeps it: its record id and its stored event properties.</summary>
    public class PurchaseEvent : GenericEntity
    {
        public int RecordID { get; set; }

        public IList<PurchaseEventProperty> EventProperty { get; } = new List<PurchaseEventProperty>();
    }

    public class PurchaseEventProperty
    {
        public int RecordID { get; set; }
    }

    /// <summary>
    /// The business layer's sale: its balance due is what its amount and tax come to less what has been paid (the form appendix shows it);
    /// its record id is its Id, and it keeps its stored event properties.
    /// </summary>
    public class SaleEvent : GenericEntity
    {
        public int RecordID
        {
            get { return ((IEntity)this).Id; }
            set { ((IEntity)this).Id = value; }
        }

        public IList<SaleEventProperty> EventProperty { get; } = new List<SaleEventProperty>();

        protected override object Invoke(System.Reflection.MethodInfo method, object[] args)
        {
            if (method.Name != "GetBalanceDue")
            {
                return base.Invoke(method, args);
            }
            var sale = (ISaleEvent)this;
            return sale.Amount.Value + sale.EffectiveTaxAmount.Value - sale.PaidToDate.Value;
        }
    }

    public class ReceivePaymentToSaleEventLine : GenericEntity
    {
        internal int? SaleEventId { get { return ((IReceivePaymentToSaleEventLine)this).SaleEventId; } }
    }

    public class ReceivePaymentToSaleOrderLine : GenericEntity
    {
        internal int? SaleOrderId { get { return ((IReceivePaymentToSaleOrderLine)this).SaleOrderId; } }
    }

    /// <summary>
    /// The business layer's item: its accounts under the names the versions of this layer give them (the asset account is the
    /// inventoried account, the income account the selling account, the expense or cost of sales account the buying account).
    /// </summary>
    public class Item : GenericEntity
    {
        private static readonly System.Collections.Generic.Dictionary<string, string> Same = new System.Collections.Generic.Dictionary<string, string>
        {
            { "AssetAccountId", "InventoriedAcctId" },
            { "ExpenseAccountId", "BuyAcctId" },
            { "CostOfSalesAccountId", "BuyAcctId" },
        };

        protected override object Invoke(System.Reflection.MethodInfo method, object[] args)
        {
            string name;
            if (method.Name.Length > 4 && Same.TryGetValue(method.Name.Substring(4), out name))
            {
                method = typeof(IItem).GetProperty(name).GetAccessors().Single(a => a.Name.StartsWith(method.Name.Substring(0, 4), System.StringComparison.Ordinal));
            }
            return base.Invoke(method, args);
        }
    }

    public class SaleEventProperty
    {
        public int RecordID { get; set; }
    }

    /// <summary>A line's tax as the business layer's class (the code reads its tax code through it).</summary>
    public class TaxTransaction : GenericEntity
    {
        public int TaxCodeId { get { return ((ITaxTransaction)this).TaxCodeId; } }
    }

    // The lines of an employee's standard pay as the business layer keeps them: the timesheet and activity slip imports tell them by their classes.
    public class EmployeePayrollDetailsLine : PayrollAU.EmployeePayrollDetailsLineBase, IEmployeePayrollDetailsLine
    {
        public int SalaryWagesPayrollCategoryId { get; set; }
    }

    public class EmployeePayrollDetailsHourlyWagesLine : PayrollAU.EmployeePayrollDetailsLineBase, IEmployeePayrollDetailsHourlyWagesLine
    {
        public int HourlyWagesPayrollCategoryId { get; set; }
        public decimal Hours { get; set; }
    }

    public class EmployeePayrollDetailsTaxLine : PayrollAU.EmployeePayrollDetailsLineBase, IEmployeePayrollDetailsTaxLine
    {
        public int TaxPayrollCategoryId { get; set; }
    }

    public class EmployeePayrollDetailsSuperannuationExpenseLine : PayrollAU.EmployeePayrollDetailsLineBase, IEmployeePayrollDetailsSuperannuationExpenseLine
    {
        public int SuperannuationExpensePayrollCategoryId { get; set; }
    }

    public class EmployeePayrollDetailsSuperannuationDeductionBeforeTaxLine : PayrollAU.EmployeePayrollDetailsLineBase, IEmployeePayrollDetailsSuperannuationDeductionBeforeTaxLine
    {
        public int SuperannuationDeductionBeforeTaxPayrollCategoryId { get; set; }
    }

    public class EmployeePayrollDetailsEntitlementLine : PayrollAU.EmployeePayrollDetailsLineBase, IEmployeePayrollDetailsEntitlementLine
    {
        public int EntitlementPayrollCategoryId { get; set; }
    }

    public class EmployeePayrollDetailsDeductionLine : PayrollAU.EmployeePayrollDetailsLineBase, IEmployeePayrollDetailsDeductionLine
    {
        public int DeductionPayrollCategoryId { get; set; }
    }
}
