using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// The state payroll tax screen: each state's payroll tax, the one the company pays, and the payroll categories the user ticked
    /// as taxable, by state.
    /// </summary>
    [Serializable]
    public class StatePayrollTaxContainer : IStatePayrollTaxContainer
    {
        public IEnumerable<IBusinessRuleDescriptor> StatePayrollTaxRules { get; set; }
        public IEnumerable<IStatePayrollTax> StatePayrollTaxes { get; set; }
        public IStatePayrollTax ActiveStatePayrollTax { get; set; }
        public IStatePayrollTax NewStatePayrollTax { get; set; }
        public IStatePayrollTaxPayrollCategoryRef NewPayrollCategoryRef { get; set; }
        public IEnumerable<ITaxablePayrollCategory> AllowableTaxablePayrollCategories { get; set; }
        public IDictionary<int, IEnumerable<ITaxablePayrollCategory>> StateSelectedPayrollCategories { get; set; }
    }
}
