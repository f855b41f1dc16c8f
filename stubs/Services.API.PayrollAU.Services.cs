// Stand-in for the service layer's payroll services (VALNEVIK.Huxley.Services.API.PayrollAU.Services).
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.API.Services.PayrollAU;

namespace VALNEVIK.Huxley.Services.API.PayrollAU.Services
{
    public interface ISAPIElectronicReportingSpecificationService : IElectronicReportingSpecificationService { }

    public interface ISAPIElectronicReportingSpecificationDataTemplateService : IElectronicReportingSpecificationDataTemplateService
    {
        IPaymentSummaryProviderDetails GetNewProviderDetails();
        IPaymentSummaryProviderContactDetails GetNewProviderContactDetails();
        IStandardPaymentSummaryFieldPayrollCategoryRef GetNewStandardPaymentSummaryFieldPayrollCategoryRef();
        ISuperannuationPaymentSummaryFieldPayrollCategoryRef GetNewSuperannuationPaymentSummaryFieldPayrollCategoryRef();
    }

    public interface ISAPIPaymentSummarySessionService : IIntBusinessObjectService<IPaymentSummarySession>
    {
        IPaymentSummarySession GetPaymentSummarySession(int payrollYear, int electronicReportingSpecificationId);
    }

    public interface ISAPIEmployeePaymentSummaryService : IIntBusinessObjectService<IEmployeePaymentSummary>
    {
        bool AreEmployeePaymentSummariesForSession(int paymentSummarySessionId);
        IEnumerable<IEmployeePaymentSummary> GetEmployeePaymentSummaries(int paymentSummarySessionId);
        IEnumerable<IReportableEmployerPaymentSummary> CalculateGeneratedAmounts(int paymentSummarySessionId);
        IEnumerable<IReportableEmployerPaymentSummary> CalculateReportableEmployerSuper(int paymentSummarySessionId);
    }

    public interface ISAPIEmployeePayrollDetailsService : IEmployeePayrollDetailsService, IIntBusinessObjectService<IEmployeePayrollDetails> { }

    public interface ISAPIStatePayrollTaxService : IIntStatePayrollTaxService, IValidator { }

    public interface ISAPIPayrollSettingsService : IIntPayrollSettingsService
    {
    }

    public interface ISAPIEmployeePaymentEventService : IEmployeePaymentEventService, IIntBusinessObjectService<IEmployeePaymentEvent>
    {
        void ReimburseExpenses(int eventId, int lineId, int jobId);
        void UnReimburseExpenses(int eventId, int lineId, int jobId);
        bool IsFinanciallyEditable(IEmployeePaymentEvent employeePaymentEvent);
        IEmployeePaymentEvent GetReversal(IEmployeePaymentEvent employeePaymentEvent);
        string GetNextReversalEventId();
        IEmployeePaymentEvent GetItemById(IDataSession session, int id);
        void SetChequeAlreadyPrinted(List<int> ids, List<string> chequeNumbers);
    }

    public interface ISAPIEmployeePaymentTemplateService : IEmployeePaymentTemplateService, IIntBusinessObjectService<IEmployeePaymentTemplate>, ISAPIAggregateValidatingService
    {
        IEmployeePaymentTemplate GetItemById(IDataSession session, int id);
        IPayRunTimeAllocationData GetNewPayRunTimeAllocationData(int? timeSheetId, int? activitySlipId, decimal hours);
        IEnumerable<int> GetEmployeeEntitlementIdsWithLinkedWagesPayrollCategory(IDataSession session, int employeeId, int wagesPayrollCategoryId);
        IEnumerable<IEmployeePaymentTemplate> GetEmployeePaymentTemplatesByActivitySlipIds(IDataSession session, IEnumerable<int> activitySlipIds);
        IEnumerable<IEmployeePaymentTemplate> GetEmployeePaymentTemplatesByTimesheetIds(IDataSession session, IEnumerable<int> timesheetIds);
        IEmployeePaymentTemplate UpdateItem(IDataSession session, IEmployeePaymentTemplate template, bool validate);
    }

    public interface ISAPITimesheetEntryService : IIntBusinessObjectService<ITimesheetEntry>
    {
        ITimesheetEntry GetItemById(IDataSession session, int id);
        ITimesheetEntry InsertItem(IDataSession session, ITimesheetEntry timesheetEntry, out IEnumerable<IValidationResult> validationResults);
        ITimesheetEntry UpdateItem(IDataSession session, ITimesheetEntry timesheetEntry, out IEnumerable<IValidationResult> validationResults);
        void DeleteItem(IDataSession session, int id);
    }

    public interface ISAPIWagesPayrollCategoryService : IWagesPayrollCategoryService
    {
        IWagesPayrollCategory GetItemById(IDataSession session, int id);
    }

    /// <summary>The pay run service of the service layer: the business layer's with what it adds (process employee payments casts the pay run service it creates to it).</summary>
    public interface ISAPIPayRunService : IIntPayRunService
    {
        IEnumerable<IEmployeePayEvent> GetUnsentPayEvents(IDataSession session);
        IEnumerable<IEmployeePayEvent> GetEmployeePayEventsByPaymentEventId(IDataSession session, int employeePaymentEventId);
    }

    public interface ISAPIEntitlementPayrollCategoryService : IIntBusinessObjectService<IEntitlementPayrollCategory> { }
    public interface ISAPIExpensePayrollCategoryService : IIntBusinessObjectService<IExpensePayrollCategory> { }
}
