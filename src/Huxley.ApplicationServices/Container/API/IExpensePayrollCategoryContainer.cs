/*
 * Holds an expense payroll category being edited, with employees to link and unlink, the exemption
 * list, the wages and limit categories it refers to, and its validation rules.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IExpensePayrollCategoryContainer : IObjectContainer
    {
        IExpensePayrollCategory PayrollCategory { get; set; }
        /// <summary>
        /// Get-only, as are SelectedEmployees and the rules, so they cannot be set through this
        /// interface.
        /// </summary>
        IExpenseExemptPayrollCategoryRef NewExemptionPayrollCategoryRef { get; }
        IEnumerable<int> RemoveLinkedEmployees { get; set; }
        IEnumerable<int> AddLinkedEmployees { get; set; }
        IEnumerable<Tuple<int, int>> ExemptList { get; set; }
        IEnumerable<int> SelectedEmployees { get; }
        IPayrollCategoryBase WagesPayrollCategory { get; set; }
        IPayrollCategoryBase LimitPayrollCategory { get; set; }
        IEnumerable<IBusinessRuleDescriptor> ExpensePayrollCategoryRules { get; }
    }
}
