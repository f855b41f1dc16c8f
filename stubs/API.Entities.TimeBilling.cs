// Stand-in for the product's API model (VALNEVIK.Huxley.API.Entities.TimeBilling).
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using System;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.API.Entities.TimeBilling
{
    [ImportExport(ImportExportAttributeName.Activity_Identifier, "Identifier", IsMandatory = true)]
    [ImportExport(ImportExportAttributeName.Activity_Name, "Name")]
    [ImportExport(ImportExportAttributeName.Activity_Description, "Description")]
    [ImportExport(ImportExportAttributeName.Activity_UseDescriptionOnSales, "UseDescriptionOnSales")]
    [ImportExport(ImportExportAttributeName.Activity_NonHourly, "UnitType")]
    [ImportExport(ImportExportAttributeName.Activity_NonChargeable, "Chargeable")]
    [ImportExport(ImportExportAttributeName.Activity_UseRate, "RateToUse")]
    [ImportExport(ImportExportAttributeName.Activity_Rate, "Rate")]
    [ImportExport(ImportExportAttributeName.Activity_IncomeAccount, "IncomeAccountId")]
    [ImportExport(ImportExportAttributeName.Activity_TaxCode, "SoldTaxCodeId")]
    [ImportExport(ImportExportAttributeName.Activity_UnitOfMeasure, "UnitDescription")]
    [ImportExport(ImportExportAttributeName.Activity_Inactive, "IsVisible")]
    public interface IActivity : IAggregateRoot
    {
        string Identifier { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        bool UseDescriptionOnSales { get; set; }
        ActivityRateSource ActivityRateType { get; set; }
        decimal? Rate { get; set; }
        bool IsVisible { get; set; }
        bool Chargeable { get; set; }
        int? IncomeAccountId { get; set; }
        int? SoldTaxCodeId { get; set; }
        ActivityUnit ActivityUnitType { get; set; }
        string UnitDescription { get; set; }
    }

    public partial interface IActivitySlip : IAggregateRoot
    {
        string Identifier { get; set; }
        int ElapsedTime { get; set; }
        int? JobId { get; set; }
        decimal AdjustmentCount { get; set; }
        decimal AdjustmentAmount { get; set; }
        decimal AlreadyBilledCount { get; set; }
        decimal AlreadyBilledAmount { get; set; }
        int ActivityId { get; set; }
        int CardId { get; set; }
        DateTime Date { get; set; }
        int? HourlySalaryPayrollCategoryId { get; set; }
        int ProviderCardId { get; set; }
        int? CustomerId { get; set; }
        decimal Rate { get; set; }
        decimal UnitCount { get; set; }
        decimal PaidToEmployeeAmount { get; set; }
        DateTime? StartTime { get; set; }
        DateTime? EndTime { get; set; }
        string StartStopDescription { get; set; }
        string Notes { get; set; }
    }

    /// <summary>The activity slips a time billing invoice bills, one line each.</summary>
    public interface IActivitySlipTransaction : IAggregateRoot
    {
        int CustomerId { get; set; }
        DateTime ActivitySlipTransactionDate { get; set; }
        IList<IActivitySlipTransactionLine> Lines { get; }
    }

    public interface IActivitySlipTransactionLine : IBusinessObject
    {
        int ActivitySlipId { get; set; }
        decimal Amount { get; set; }
        decimal Units { get; set; }
    }

    public enum ActivityUnit
    {
        Other,
        Hourly,
        NonHourly,
        Time = Hourly,
        Expense = NonHourly,
        Hours = Hourly,
        Count = NonHourly
    }

    /// <summary>Which rate an activity bills at: the employee's, the customer card's or its own.</summary>
    public enum ActivityRateSource
    {
        Employee,
        Card,
        Activity,
        Customer = Card
    }

    /// <summary>An activity's monthly units, sales and cost of sales for one year.</summary>
    public interface ITimeBillingTaskRegisters : IAggregateRoot
    {
        int Year { get; set; }
        int TimeBillingTaskId { get; set; }
        IList<ITimeBillingTaskRegister> Registers { get; }
    }

    public interface ITimeBillingTaskRegister
    {
        decimal Units { get; set; }
        decimal Sales { get; set; }
        decimal CostOfSales { get; set; }
    }

    /// <summary>Names the registers of an activity for a year.</summary>
    public class TimeBillingTaskRegistersKey
    {
        public TimeBillingTaskRegistersKey(int year, int timeBillingTaskId)
        {
            Year = year;
            TimeBillingTaskId = timeBillingTaskId;
        }

        public int Year { get; private set; }
        public int TimeBillingTaskId { get; private set; }
    }

    /// <summary>A slip a sale bills, with its activity and what it costs an hour.</summary>
    public interface ISaleEventSlipLineProjection
    {
        int SlipId { get; set; }
        IActivity Activity { get; set; }
        decimal CostPerHour { get; set; }
    }
}
