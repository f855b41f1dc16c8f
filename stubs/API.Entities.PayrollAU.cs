// Stand-in for the product's API model (VALNEVIK.Huxley.API.Entities.PayrollAU).
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.API.Entities.PayrollAU
{
    public interface IPayrollSettings : IAggregateRoot
    {
        int? ActiveStatePayrollTaxRecordId { get; set; }
        int? ActivePayRunId { get; set; }
        int CurrentYear { get; set; }
        SuperRateAssistantState SuperRateAssistantExecutionState { get; set; }
        int? DefaultSuperannuationFundId { get; set; }
        decimal HoursInWorkWeek { get; set; }
    }

    /// <summary>A PAYG withholding tax table (by its description).</summary>
    public interface ITaxTable : IAggregateRoot
    {
        string Description { get; set; }
    }

    /// <summary>An employee's basis of employment, status, pay basis, payslip delivery and how the employment ended (numbered as the card import codes them).</summary>
    public enum EmploymentType
    {
        Individual,
        LabourHire,
        Other,
        Contractor
    }

    public enum EmploymentStatus
    {
        FullTime,
        PartTime,
        Other,
        Casual
    }

    public enum EmployeePayBasis
    {
        Salary,
        Hourly
    }

    public enum PaySlipDeliveryOptions
    {
        ToBePrinted,
        ToBeEmailed,
        ToBePrintedAndEmailed,
        AlreadyPrintedOrSent
    }

    public enum EmployeeTerminationMethod
    {
        Contract,
        NotSpecified,
        Salary,
        Other
    }

    /// <summary>How and by whom an employee's employment was ended, and why.</summary>
    public interface IEmployeeTerminationDetailsVO
    {
        string TerminatedBy { get; set; }
        string TerminationReason { get; set; }
        EmployeeTerminationMethod TerminationMethod { get; set; }
    }

    /// <summary>A standard pay line whose amount is set directly.</summary>
    public interface IEmployeePayrollDetailsSettableFinancialLine
    {
        decimal Amount { get; set; }
    }

    /// <summary>How often an employee is paid (numbered as the card import codes W, F, T, M and Q).</summary>
    public enum FrequencyOfPay
    {
        Weekly,
        Fortnightly,
        TwiceMonthly,
        Monthly,
        Quarterly
    }

    public interface IEmploymentClassification : IAggregateRoot
    {
        string Description { get; set; }
    }

    public interface ISuperannuationFund : IAggregateRoot
    {
        string Description { get; set; }
        string SuperProductId { get; set; }
    }

    public interface ISuperannuationProduct
    {
        string SuperannuationProductName { get; }
    }

    public interface IElectronicServiceAddress
    {
        string Alias { get; }
    }

    /// <summary>What every payroll category has; a payroll category may stand in for another's basis or limit.</summary>
    public interface IPayrollCategoryBase : IAggregateRoot
    {
        string Description { get; set; }
    }

    /// <summary>A payroll category that posts to an account.</summary>
    public interface IPayrollCategory : IPayrollCategoryBase
    {
        int? AccountId { get; set; }
    }

    public interface IWagesPayrollCategory : IPayrollCategory
    {
        WagePayrollCategoryType WageType { get; set; }
    }
    public interface IWagesGroupPayrollCategory : IPayrollCategoryBase { }
    public interface IHourlyGroupPayrollCategory : IPayrollCategoryBase { }
    public interface ITaxPayrollCategory : IPayrollCategory { }

    public interface IEntitlementPayrollCategory : IPayrollCategoryBase
    {
        IPayrollCategoryRef<EntitlementCalculationBasisPayrollCategoryType> CalculationBasisPayrollCategory { get; }
        IList<IEntitlementExemptPayrollCategoryRef> ExemptPayrollCategories { get; }
    }

    public interface IDeductionPayrollCategory : IPayrollCategory
    {
        IPayrollCategoryRef<DeductionCalculationBasisPayrollCategoryType> CalculationBasisPayrollCategory { get; }
        IPayrollCategoryRef<DeductionLimitPayrollCategoryType> LimitPayrollCategory { get; }
    }

    public interface IDeductionExemptPayrollCategorySummary { }

    public interface IExpensePayrollCategory : IPayrollCategoryBase
    {
        IPayrollCategoryRef<ExpenseCalculationBasisPayrollCategoryType> CalculationBasisPayrollCategory { get; }
        IPayrollCategoryRef<ExpenseLimitPayrollCategoryType> LimitPayrollCategory { get; }
        IList<IExpenseExemptPayrollCategoryRef> ExemptWagesPayrollCategories { get; }
    }

    public interface ISuperannuationPayrollCategory : IPayrollCategory
    {
        SuperannuationCalculationBasis CalculationBasis { get; set; }
        IPayrollCategoryRef<SuperCalculationBasisPayrollCategoryType> CalculationBasisPayrollCategory { get; }
        IPayrollCategoryRef<SuperLimitPayrollCategoryType> LimitPayrollCategory { get; }
    }

    public interface ISuperannuationExpensePayrollCategory : ISuperannuationPayrollCategory { }
    public interface ISuperannuationDeductionBeforeTaxPayrollCategory : ISuperannuationPayrollCategory { }
    public interface ISuperannuationDeductionAfterTaxPayrollCategory : ISuperannuationPayrollCategory { }

    /// <summary>The entitlement payroll category screen's container.</summary>
    public interface IEntitlementPayrollCategoryContainer : IObjectContainer
    {
        IEntitlementPayrollCategory PayrollCategory { get; set; }
        IEntitlementExemptPayrollCategoryRef NewExemptionPayrollCategoryRef { get; }
        IEnumerable<int> RemoveLinkedEmployees { get; set; }
        IEnumerable<int> AddLinkedEmployees { get; set; }
        IEnumerable<Tuple<int, int>> ExemptList { get; set; }
        IEnumerable<int> SelectedEmployees { get; }
        IWagesPayrollCategory WagesPayrollCategory { get; }
        IHourlyGroupPayrollCategory HourlyGroupPayrollCategory { get; }
        IEnumerable<IBusinessRuleDescriptor> EntitlementPayrollCategoryRules { get; }
    }

    public interface IEmployeePaymentTemplate : IAggregateRoot
    {
        IList<IPayRunTimeAllocationData> TimeAllocationData { get; }
        int PayRunId { get; set; }
        int EmployeeId { get; set; }
        IList<IEmployeePaymentTemplateLineBase> Lines { get; }
    }

    public interface IEmployeePaymentTemplateHourlyWagesLine : IEmployeePaymentTemplateLineBase
    {
        int HourlyWagesPayrollCategoryId { get; set; }
        int? EntitlementPayrollCategoryId { get; set; }
        decimal Hours { get; set; }
    }

    /// <summary>Hours of a timesheet or an activity slip that a pay run pays.</summary>
    public interface IPayRunTimeAllocationData
    {
        int? TimeSheetId { get; set; }
        int? ActivitySlipId { get; set; }
        decimal Hours { get; set; }
    }

    public interface IStpBusinessDetails
    {
        bool IsStpPreviousBmsIdReady { get; }
    }

    public interface IEmployeePaymentTemplateLineBase
    {
    }

    public interface IEmployeePaymentTemplateFinancialLine : IEmployeePaymentTemplateLineBase
    {
    }

    public interface IEmployeePaymentTemplateHourlyLine : IEmployeePaymentTemplateLineBase
    {
    }

    /// <summary>An employee payment of a pay run, as single touch payroll reports it.</summary>
    public interface IEmployeePayEvent : IEntity
    {
        Guid PayrunId { get; set; }
        int EmployeePaymentEventId { get; set; }
    }

    public interface IPayrunValidationError
    {
        string ErrorCode { get; set; }
        string Text { get; set; }
        string Concept { get; set; }
    }

    public interface IPayrunValidationErrorGroup
    {
        string Id { get; set; }
        string Name { get; set; }
        IEnumerable<IPayrunValidationError> Errors { get; set; }
    }

    public interface ISingleTouchPayrollDataValidationResult
    {
        IPayrunValidationErrorGroup BusinessErrors { get; set; }
        IPayrunValidationErrorGroup PayrunErrors { get; set; }
        IEnumerable<IPayrunValidationErrorGroup> EmployeeErrors { get; set; }
    }

    /// <summary>A share of a template's pay: how much, and to which bank account.</summary>
    public interface IEmployeePaymentTemplateAllocation
    {
        IBankingDetails BankingDetails { get; set; }
        AllocationType AllocationType { get; set; }
        decimal AllocationAmount { get; set; }
    }

    /// <summary>How far single touch payroll has taken an employee payment.</summary>
    public interface IEmployeePaymentStatus
    {
        VALNEVIK.Huxley.API.Enums.Payroll.StpPayRunStatus StpPayRunStatus { get; }
    }

    /// <summary>The ATO's payment summary specification of a payroll year and the template of its data.</summary>
    public interface IElectronicReportingSpecification : IAggregateRoot
    {
        int ElectronicReportingSpecificationDataTemplateId { get; set; }
    }

    public interface IElectronicReportingSpecificationDataTemplate : IAggregateRoot
    {
        IPaymentSummaryCompanyDetails CompanyDetails { get; }
        IPaymentSummaryCompanyContactDetails ContactDetails { get; }
        IPaymentSummaryProviderDetails ProviderDetails { get; set; }
        IPaymentSummaryProviderContactDetails ProviderContactDetails { get; set; }
    }

    public interface IPaymentSummaryCompanyDetails
    {
        string StreetAddress1 { get; set; }
        string StreetAddress2 { get; set; }
        string Postcode { get; set; }
    }

    public interface IPaymentSummaryCompanyContactDetails
    {
        string AbnOrWpn { get; set; }
    }

    public interface IPaymentSummaryProviderDetails { }
    public interface IPaymentSummaryProviderContactDetails { }

    /// <summary>A run of the payment summary assistant for a payroll year.</summary>
    public interface IPaymentSummarySession : IAggregateRoot
    {
        int PayrollYear { get; set; }
        int ElectronicReportingSpecificationId { get; set; }
    }

    public interface IEmployeePaymentSummary : IAggregateRoot
    {
        int PaymentSummarySessionId { get; set; }
    }

    public interface IReportableEmployerPaymentSummary { }
    public interface IReportableEmployeePaymentSummaryField { }

    /// <summary>A state's payroll tax: which payroll categories it taxes.</summary>
    public interface IStatePayrollTax : IAggregateRoot
    {
        AustralianState State { get; set; }
        IList<IStatePayrollTaxPayrollCategoryRef> TaxablePayrollCategories { get; }
    }

    /// <summary>A payroll category that a state's payroll tax may tax.</summary>
    public interface ITaxablePayrollCategory
    {
        int PayrollCategoryId { get; set; }
        PayrollCategoryType PayrollCategoryType { get; set; }
    }

    public interface INZEmployeePaymentEvent : IAggregateRoot
    {
        int ExternalId { get; set; }
    }

    /// <summary>An employee's pay history of a payroll category for a payroll year: one register a month.</summary>
    public interface IEmployeePayrollCategoryRegisters : IAggregateRoot
    {
        int EmployeePayrollDetailsId { get; set; }
        int PayrollCategoryId { get; set; }
        int? WageType { get; set; }
    }

    /// <summary>Names the pay history registers of an employee's payroll category for a payroll year.</summary>
    public class EmployeePayrollCategoryRegistersKey
    {
        public EmployeePayrollCategoryRegistersKey(int payrollYear, int employeePayrollDetailsId, int payrollCategoryId, PayrollCategoryType payrollCategoryType)
        {
            PayrollYear = payrollYear;
            EmployeePayrollDetailsId = employeePayrollDetailsId;
            PayrollCategoryId = payrollCategoryId;
            PayrollCategoryType = payrollCategoryType;
        }

        public int PayrollYear { get; private set; }
        public int EmployeePayrollDetailsId { get; private set; }
        public int PayrollCategoryId { get; private set; }
        public PayrollCategoryType PayrollCategoryType { get; private set; }
    }

    /// <summary>An entitlement's balance carried over into a payroll year.</summary>
    public interface IEmployeePayrollDetailsEntitlementAccrual
    {
        int EntitlementPayrollCategoryId { get; set; }
        int PayrollYear { get; set; }
        decimal CarryOver { get; set; }
    }

    /// <summary>A line of an employee's standard pay.</summary>
    public interface IEmployeePayrollDetailsLineBase
    {
        bool IsNew { get; set; }
    }

    public interface IEmployeePayrollDetailsLine : IEmployeePayrollDetailsLineBase
    {
        int SalaryWagesPayrollCategoryId { get; set; }
    }

    public interface IEmployeePayrollDetailsHourlyWagesLine : IEmployeePayrollDetailsLineBase
    {
        int HourlyWagesPayrollCategoryId { get; set; }
        decimal Hours { get; set; }
    }

    public interface IEmployeePayrollDetailsTaxLine : IEmployeePayrollDetailsLineBase
    {
        int TaxPayrollCategoryId { get; set; }
    }

    public interface IEmployeePayrollDetailsDeductionLine : IEmployeePayrollDetailsLineBase
    {
        int DeductionPayrollCategoryId { get; set; }
    }

    public interface IEmployeePayrollDetailsUserDefinedDeductionLine : IEmployeePayrollDetailsLineBase
    {
        int DeductionPayrollCategoryId { get; set; }
    }

    public interface IEmployeePayrollDetailsEntitlementLine : IEmployeePayrollDetailsLineBase
    {
        int EntitlementPayrollCategoryId { get; set; }
    }

    public interface IEmployeePayrollDetailsUserDefinedEntitlementLine : IEmployeePayrollDetailsLineBase
    {
        int EntitlementPayrollCategoryId { get; set; }
    }

    public interface IEmployeePayrollDetailsExpenseLine : IEmployeePayrollDetailsLineBase
    {
        int ExpensePayrollCategoryId { get; set; }
    }

    public interface IEmployeePayrollDetailsSuperannuationExpenseLine : IEmployeePayrollDetailsLineBase
    {
        int SuperannuationExpensePayrollCategoryId { get; set; }
    }

    public interface IEmployeePayrollDetailsUserDefinedSuperannuationExpenseLine : IEmployeePayrollDetailsLineBase
    {
        int SuperannuationExpensePayrollCategoryId { get; set; }
    }

    public interface IEmployeePayrollDetailsSuperannuationDeductionBeforeTaxLine : IEmployeePayrollDetailsLineBase
    {
        int SuperannuationDeductionBeforeTaxPayrollCategoryId { get; set; }
    }

    public interface IEmployeePayrollDetailsUserDefinedSuperannuationDeductionBeforeTaxLine : IEmployeePayrollDetailsLineBase
    {
        int SuperannuationDeductionBeforeTaxPayrollCategoryId { get; set; }
    }

    public interface IEmployeePayrollDetailsSuperannuationDeductionAfterTaxLine : IEmployeePayrollDetailsLineBase
    {
        int SuperannuationDeductionAfterTaxPayrollCategoryId { get; set; }
    }

    public interface IEmployeePayrollDetailsUserDefinedSuperannuationDeductionAfterTaxLine : IEmployeePayrollDetailsLineBase
    {
        int SuperannuationDeductionAfterTaxPayrollCategoryId { get; set; }
    }

    /// <summary>A payment of superannuation to the funds; a reversal points at the payment it reverses.</summary>
    public interface IPaySuperannuationEvent : IAggregateRoot
    {
        string EventId { get; set; }
        DateTime DateOccurred { get; set; }
        string Memo { get; set; }
        bool IsReversal { get; set; }
        int? ReversalBusinessEventId { get; set; }
        int? ReversedPaySuperannuationEventId { get; set; }
    }

    /// <summary>Hours an employee worked on a day, that a pay run pays (HoursPaid of them are paid already).</summary>
    public partial interface ITimesheetEntry : IAggregateRoot
    {
        DateTime Date { get; set; }
        int EmployeeId { get; set; }
        int? CustomerId { get; set; }
        int? JobId { get; set; }
        int? HourlyWagesPayrollCategoryId { get; set; }
        decimal Hours { get; set; }
        decimal HoursPaid { get; set; }
        string StartStopDescription { get; set; }
        string Notes { get; set; }
    }
}
