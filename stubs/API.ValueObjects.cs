// Stand-in for the product's API model (VALNEVIK.Huxley.API.ValueObjects): banking details.
namespace VALNEVIK.Huxley.API.ValueObjects
{
    public interface IBankingDetails
    {
        string AccountName { get; set; }
        string AccountNumber { get; set; }
        string ABAAccountNumber { get; set; }
        string BankNumber { get; set; }
        string Detail1 { get; set; }
        string Detail2 { get; set; }
        string Detail3 { get; set; }
    }

    /// <summary>The bank account behind a ledger account, and how its bank files are made.</summary>
    public interface IAccountBankingDetails
    {
        IBankingDetails BankDetails { get; set; }
        string CompanyTradingName { get; set; }
        string BankCode { get; set; }
        string DirectEntryUserId { get; set; }
        bool IncludeSelfBalancingTransaction { get; set; }
        bool CreateBankFile { get; set; }
    }

    public class BatchPaymentDetails
    {
    }

    public interface IAddress
    {
        string Street { get; set; }
        string City { get; set; }
        string State { get; set; }
        string PostalCode { get; set; }
        string Country { get; set; }
        string Email { get; set; }
        string Phone01 { get; set; }
        string Phone02 { get; set; }
        string Phone03 { get; set; }
        string Fax { get; set; }
        string WebAddress { get; set; }
        string Salutation { get; set; }
        string ContactName { get; set; }
    }
}

namespace VALNEVIK.Huxley.API.ValueObjects
{
    /// <summary>Points at a payroll category of a kind (a basis, a limit, an exemption).</summary>
    public interface IPayrollCategoryRef<TTypeEnum>
    {
        int PayrollCategoryId { get; set; }
        TTypeEnum PayrollCategoryTypeEnum { get; set; }
    }

    /// <summary>Points at a payroll category of any kind, as linking employees to it names it (GetNewBasicPayrollCategoryRefVO(id, type)).</summary>
    public interface IBasicPayrollCategoryRef
    {
        int PayrollCategoryId { get; set; }
        VALNEVIK.Huxley.API.Enums.PayrollCategoryType PayrollCategoryType { get; set; }
        bool IsUserDefined { get; set; }
    }

    public interface IDeductionExemptPayrollCategoryRef { }
    public interface IEntitlementExemptPayrollCategoryRef : IPayrollCategoryRef<VALNEVIK.Huxley.API.Enums.EntitlementExemptPayrollCategoryType> { }
    public interface IExpenseExemptPayrollCategoryRef : IPayrollCategoryRef<VALNEVIK.Huxley.API.Enums.ExpenseExemptPayrollCategoryType> { }

    public interface IStatePayrollTaxPayrollCategoryRef : IPayrollCategoryRef<VALNEVIK.Huxley.API.Enums.PayrollCategoryType> { }
    public interface IStandardPaymentSummaryFieldPayrollCategoryRef { }
    public interface ISuperannuationPaymentSummaryFieldPayrollCategoryRef { }
}
