/*
 * Container for the state payroll tax screen. It holds the business rules, every state payroll tax
 * and the one that is active, and a new tax and a new payroll category reference being built. It
 * also holds the taxable payroll categories allowed overall and, under an int key, the categories
 * selected for each entry.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IStatePayrollTaxContainer : IObjectContainer
    {
        IEnumerable<IBusinessRuleDescriptor> StatePayrollTaxRules { get; set; }
        IEnumerable<IStatePayrollTax> StatePayrollTaxes { get; set; }
        IStatePayrollTax ActiveStatePayrollTax { get; set; }
        IStatePayrollTax NewStatePayrollTax { get; set; }
        IStatePayrollTaxPayrollCategoryRef NewPayrollCategoryRef { get; set; }
        IEnumerable<ITaxablePayrollCategory> AllowableTaxablePayrollCategories { get; set; }
        IDictionary<int, IEnumerable<ITaxablePayrollCategory>> StateSelectedPayrollCategories { get; set; }
    }
}
