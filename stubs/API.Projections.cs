// Stand-in for the product's API model (VALNEVIK.Huxley.API.Projections).

using System;

namespace VALNEVIK.Huxley.API.Projections
{
    public interface IValidationReferenceData
    {
    }

    public interface IPayRunValidationReferenceData
    {
    }

    public interface IBatchPaymentProjection
    {
    }

    public interface IBatchPaymentStatusProjection
    {
        Guid BatchPaymentId { get; set; }
        string Status { get; set; }
    }

    /// <summary>What is owed to a superannuation fund for an employee and a payroll category.</summary>
    public interface IPaySuperSummaryProjection
    {
        decimal Amount { get; set; }
    }

    public interface ISentEmailLogProjection
    {
    }

    public interface IPayRunSummaryProjection
    {
    }

    public interface IPayrollTimesheetSummaryProjection
    {
    }

    public interface ITimesheetEntryCalculationProjection
    {
    }

    public interface IPayrollSettingsProjection
    {
        int CurrentYear { get; set; }
        VALNEVIK.Huxley.API.Enums.SuperRateAssistantState SuperRateAssistantExecutionState { get; set; }
    }

    /// <summary>A payment as the new stack lists it.</summary>
    public interface IPaymentEventProjection
    {
    }

    /// <summary>A bill as the new stack lists it.</summary>
    public interface IPurchaseEventProjection
    {
    }
}
