/*
 * A serializable property bag with no logic of its own. CardContainerService works on it through a
 * CompositeObjectBase and fills the lookups that suit CardType. Payroll details, settings,
 * entitlements and category registers only make sense for employee cards. Amounts owed and payment
 * history apply to the card's trading side.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Payroll;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// The card details screen's container: the card and its image, custom lists and registers, what the card owes or is owed, and for
    /// an employee the payroll details, entitlements and pay history.
    /// </summary>
    [Serializable]
    public class CardContainer : ICardContainer
    {
        public ICard Card { get; set; }
        public IEmployeePayrollDetails EmployeePayrollDetails { get; set; }
        /// <summary>
        /// CardType is set separately from Card, and CardContainerService.LoadData branches on a
        /// card type when choosing which lookups to load.
        /// </summary>
        public CardType CardType { get; set; }
        public ICardImage CardImage { get; set; }
        public bool RemoveCardImage { get; set; }
        public IEnumerable<ICustomList> CustomLists { get; set; }
        public IEnumerable<ICustomField> CustomFields { get; set; }
        public IEnumerable<ICardPaymentHistory> CardPaymentHistory { get; set; }
        public IList<ICardRegister> CardRegisters { get; set; }
        public decimal CurrentlyPastDue { get; set; }
        public decimal Overdue { get; set; }
        public decimal OverdueForeign { get; set; }
        public IEnumerable<ICardJobSummary> CardJobs { get; set; }
        public IEnumerable<IPriceLevel> PriceLevels { get; set; }
        public IPayrollSettings PayrollSettings { get; set; }
        public IEnumerable<IEntitlementsPayrollCategorySummary> CurrentPayrollYearEntitlementsWithAccrualsSummary { get; set; }
        public IList<IEmployeePayrollCategoryRegisters> EmployeePayrollCategoryRegisters { get; set; }
        /// <summary>
        /// Keyed by the register objects themselves, so a lookup goes by those objects' equality:
        /// by reference, unless their type overrides Equals and GetHashCode.
        /// </summary>
        public IDictionary<IEmployeePayrollCategoryRegisters, decimal> EmployeePayrollCategoryRegistersList { get; set; }
        public bool ShouldResetPayHistory { get; set; }
        public bool SetAllTransactionAsTaxablePaymentsReporting { get; set; }
    }
}
