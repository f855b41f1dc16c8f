/*
 * Every member has both a getter and a setter, so the whole container, card and payroll data
 * alike, is mutable in place. Payroll settings, entitlement summaries and payroll category
 * registers sit beside the card data in this one container rather than in a separate one.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Payroll;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>A card (customer, supplier, employee or personal) and, for an employee, its payroll details.</summary>
    public interface ICardContainer : IObjectContainer
    {
        ICard Card { get; set; }

        IEmployeePayrollDetails EmployeePayrollDetails { get; set; }

        CardType CardType { get; set; }
        ICardImage CardImage { get; set; }
        bool RemoveCardImage { get; set; }
        IEnumerable<ICustomList> CustomLists { get; set; }
        IEnumerable<ICustomField> CustomFields { get; set; }
        IEnumerable<ICardPaymentHistory> CardPaymentHistory { get; set; }
        IList<ICardRegister> CardRegisters { get; set; }
        /// <summary>
        /// Overdue has a matching OverdueForeign decimal; CurrentlyPastDue has no foreign
        /// counterpart.
        /// </summary>
        decimal CurrentlyPastDue { get; set; }
        decimal Overdue { get; set; }
        decimal OverdueForeign { get; set; }
        IEnumerable<ICardJobSummary> CardJobs { get; set; }
        IEnumerable<IPriceLevel> PriceLevels { get; set; }
        IPayrollSettings PayrollSettings { get; set; }
        IEnumerable<IEntitlementsPayrollCategorySummary> CurrentPayrollYearEntitlementsWithAccrualsSummary { get; set; }
        IList<IEmployeePayrollCategoryRegisters> EmployeePayrollCategoryRegisters { get; set; }
        /// <summary>
        /// This is a dictionary keyed by register objects, so with a standard Dictionary the
        /// lookups rely on that type's Equals and GetHashCode.
        /// </summary>
        IDictionary<IEmployeePayrollCategoryRegisters, decimal> EmployeePayrollCategoryRegistersList { get; set; }
        bool ShouldResetPayHistory { get; set; }
        bool SetAllTransactionAsTaxablePaymentsReporting { get; set; }
    }
}
