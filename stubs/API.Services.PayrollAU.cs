// Stand-in for the product's API model (VALNEVIK.Huxley.API.Services.PayrollAU).
using System;
using VALNEVIK.Huxley.API.Entities;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.API.Services.PayrollAU
{
    public interface IPayrollSettingsService : IBusinessObjectService<IPayrollSettings>
    {
        IPayrollSettings GetPayrollSettings();
    }

    public interface IIntPayrollSettingsService : IPayrollSettingsService, IIntBusinessObjectService<IPayrollSettings> { }

    public interface IElectronicReportingSpecificationService : IBusinessObjectService<IElectronicReportingSpecification>
    {
        IElectronicReportingSpecification GetElectronicReportingSpecification(DateTime date);
    }

    public interface IElectronicReportingSpecificationDataTemplateService : IBusinessObjectService<IElectronicReportingSpecificationDataTemplate> { }

    public interface IStatePayrollTaxService : IBusinessObjectService<IStatePayrollTax>
    {
        IStatePayrollTaxPayrollCategoryRef GetNewStatePayrollTaxPayrollCategoryRef();
    }

    public interface IIntStatePayrollTaxService : IStatePayrollTaxService, IIntBusinessObjectService<IStatePayrollTax>
    {
        IEnumerable<ITaxablePayrollCategory> GetAllAllowableTaxablePayrollCategories();
    }

    public interface IPayRunService : IBusinessObjectService<IPayRun> { }

    /// <summary>The pay runs as the business layer keeps them: it makes the employees' payment templates and pays them.</summary>
    public interface IIntPayRunService : IPayRunService, IIntBusinessObjectService<IPayRun>
    {
        IProcessPayrollEmployeeFilter GetNewProcessPayrollEmployeeFilter();
        IPayRunEmployeeClassification GetNewPayRunEmployeeClassification();
        IPayRunCustomListValue GetNewPayRunCustomListValue();
        ITimesheetSelectionLine GetNewTimesheetSelectionLine(int employeeId, DateTime date, bool isChecked);
        IEnumerable<IEmployeePaymentTemplate> AddEmployeeTemplates(int payRunId, List<EmployeePayRunData> employeePayRunData, bool saveSingle);
        void DeleteItem(int id);
        IEnumerable<IEmployeePaymentEvent> ExecutePayRunFromTemplates(int payRunId, IEnumerable<int> templateIdsToDelete);
        IEnumerable<IEmployeePaymentEvent> ExecutePayRunFromTemplates(int payRunId, IEnumerable<int> templateIdsToDelete, out IEnumerable<IValidationResult> validationResults);
        void MarkSelectedTemplatesActive(int payRunId, IEnumerable<int> selectedTemplateIds);
    }

    /// <summary>What a pay run pays one employee for: the hours of the timesheets and activity slips it takes in.</summary>
    public class EmployeePayRunData
    {
        public EmployeePayRunData()
        {
            HourlyPayData = new List<IPayRunTimeAllocationData>();
        }

        public int EmployeeId { get; set; }
        public List<IPayRunTimeAllocationData> HourlyPayData { get; private set; }
    }

    public interface IEmployeePaymentTemplateService : IBusinessObjectService<IEmployeePaymentTemplate> { }

    public interface ICloseAPayrollYearService : IService
    {
        void CloseAPayrollYear(int newYear);
    }

    public interface IIntEmployeePaymentEventService : IService
    {
        bool HasEvents();
    }

    public interface IIntEmployeePayrollCategoryRegistersService : IIntBusinessObjectService<IEmployeePayrollCategoryRegisters>
    {
        bool HasRegisters();
        IEnumerable<IEmployeePayrollCategoryRegisters> GetRegistersByEmployeePayrollDetailsAndYear(int employeePayrollDetailsId, int payrollYear);
        IEmployeePayrollCategoryRegisters GetItemByKey(EmployeePayrollCategoryRegistersKey key);
        IEmployeePayrollCategoryRegisters GetNewItem(IEmployeePayrollCategoryRegisters registers, int employeePayrollDetailsId);
    }

    /// <summary>The ATO tax tables that a pay run's withholding is worked out from.</summary>
    public interface ITaxTableService : IService
    {
        void LoadTaxTableDataForDate(DateTime date);
        DateTime? LoadTaxTableForDate(DateTime date);
        DateTime? LoadTaxTableForDate(DateTime date, bool throwIfMissing);
        DateTime? GetTaxTableRevisionDate();
        DateTime? GetTaxTableRevisionDate(bool throwIfMissing);
        bool IsTaxTableDataLoaded();
        ITaxTable GetItemById(int id);
        ITaxTable GetTaxTableByDescription(string description);
    }

    public interface IEmployeePayrollDetailsService : IBusinessObjectService<IEmployeePayrollDetails>
    {
        IEmployeePayrollDetails GetEmployeePayrollDetailsByEmployee(int employeeId);
        IEmployeePayrollDetailsHourlyWagesLine GetNewHourlyLine();
        IEmployeeTerminationDetailsVO GetNewEmployeeTerminationDetailsVO(DateTime terminationDate);
        IEnumerable<IEmployeePayrollCategoryRegisters> GetCalculatedPayHistory(int employeeId, int payrollYear);
    }

    public interface IEmployeePaymentEventService : IBusinessObjectService<IEmployeePaymentEvent>
    {
        IEmployeePaymentEvent GetNewItem(IEmployeePaymentTemplate template);
    }
    public interface IPayLiabilityEventService : IBusinessObjectService<IPayLiabilityEvent> { }
    public interface IEmploymentClassificationService : IBusinessObjectService<IEmploymentClassification> { }
    public interface ISuperannuationFundService : IBusinessObjectService<ISuperannuationFund> { }
    public interface IWagesPayrollCategoryService : IBusinessObjectService<IWagesPayrollCategory>
    {
        IWagesPayrollCategory GetSystemHourlyWages();
    }
    public interface IIntWagesPayrollCategoryService : IIntBusinessObjectService<IWagesPayrollCategory> { }
    public interface IWagesGroupPayrollCategoryService : IBusinessObjectService<IWagesGroupPayrollCategory> { }
    public interface IIntWagesGroupPayrollCategoryService : IIntBusinessObjectService<IWagesGroupPayrollCategory> { }
    public interface IHourlyGroupPayrollCategoryService : IBusinessObjectService<IHourlyGroupPayrollCategory> { }
    public interface ITaxPayrollCategoryService : IBusinessObjectService<ITaxPayrollCategory> { }

    public interface IEntitlementPayrollCategoryService : IBusinessObjectService<IEntitlementPayrollCategory>
    {
        IEntitlementExemptPayrollCategoryRef GetNewExemptionPayrollCategoryRef();
    }

    public interface IDeductionPayrollCategoryService : IBusinessObjectService<IDeductionPayrollCategory> { }

    public interface IIntDeductionPayrollCategoryService : IIntBusinessObjectService<IDeductionPayrollCategory>
    {
        IDeductionExemptPayrollCategoryRef GetNewDeductionExemptPayrollCategoryRef();
        IEnumerable<IDeductionExemptPayrollCategorySummary> GetAllAllowableExemptions();
    }

    public interface IExpensePayrollCategoryService : IBusinessObjectService<IExpensePayrollCategory>
    {
        IExpenseExemptPayrollCategoryRef GetNewExpenseExemptPayrollCategoryRef();
    }

    public interface ISuperannuationDeductionBeforeTaxPayrollCategoryService : IBusinessObjectService<ISuperannuationDeductionBeforeTaxPayrollCategory> { }
    public interface ISuperannuationDeductionAfterTaxPayrollCategoryService : IBusinessObjectService<ISuperannuationDeductionAfterTaxPayrollCategory> { }
    public interface ISuperannuationExpensePayrollCategoryService : IBusinessObjectService<ISuperannuationExpensePayrollCategory> { }
    public interface IIntSuperannuationDeductionBeforeTaxPayrollCategoryService : IIntBusinessObjectService<ISuperannuationDeductionBeforeTaxPayrollCategory> { }
    public interface IIntSuperannuationDeductionAfterTaxPayrollCategoryService : IIntBusinessObjectService<ISuperannuationDeductionAfterTaxPayrollCategory> { }
    public interface IIntSuperannuationExpensePayrollCategoryService : IIntBusinessObjectService<ISuperannuationExpensePayrollCategory> { }

    /// <summary>Which employees' payroll details carry a payroll category.</summary>
    public interface IIntEmployeePayrollDetailsService : IService
    {
        IBasicPayrollCategoryRef GetNewBasicPayrollCategoryRefVO(int payrollCategoryId, PayrollCategoryType payrollCategoryType);
        void UpdateEmployeesWithPayrollDetailLine(IBasicPayrollCategoryRef payrollCategoryRef, IEnumerable<int> removeEmployees, IEnumerable<int> addEmployees);
        IEnumerable<int> GetEmployeesWithEntitlementDetailLine(IBasicPayrollCategoryRef payrollCategoryRef);
        IEnumerable<int> GetEmployeesWithExpenseDetailLine(IBasicPayrollCategoryRef payrollCategoryRef);
        IEnumerable<int> GetEmployeesWithSuperExpenseDetailLine(IBasicPayrollCategoryRef payrollCategoryRef);
        IEnumerable<int> GetEmployeesWithSuperDeductionAfterTaxDetailLine(IBasicPayrollCategoryRef payrollCategoryRef);
        IEnumerable<int> GetEmployeesWithSuperDeductionBeforeTaxDetailLine(IBasicPayrollCategoryRef payrollCategoryRef);
    }

    /// <summary>The timesheet entries of employees.</summary>
    public interface ITimesheetEntryService : IBusinessObjectService<ITimesheetEntry>
    {
    }
}
