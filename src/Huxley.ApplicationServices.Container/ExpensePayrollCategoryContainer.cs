using System;
using System.Collections.Generic;

using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Carries an expense payroll category and its pending edits through
    /// ExpensePayrollCategoryContainerService. Each ExemptList tuple is read as (payroll category
    /// id, ExpenseExemptPayrollCategoryType value). A null ExemptList leaves existing exemptions
    /// untouched, while an empty one clears them all. Employee links are applied only when both
    /// RemoveLinkedEmployees and AddLinkedEmployees are non-null. Marked serializable, so new
    /// members must be serializable too.
    /// </summary>
    [Serializable]
    public class ExpensePayrollCategoryContainer : IExpensePayrollCategoryContainer
    {
        /// <summary>
        /// Gets or sets the payroll category.
        /// </summary>
        /// <value>
        /// The payroll category.
        /// </value>
        public IExpensePayrollCategory PayrollCategory { get; set; }

        /// <summary>
        /// Gets or sets the new exemption payroll category ref.
        /// </summary>
        /// <value>
        /// The new exemption payroll category ref.
        /// </value>
        public IExpenseExemptPayrollCategoryRef NewExemptionPayrollCategoryRef { get; internal set; }

        /// <summary>
        /// Gets or sets the remove linked employees.
        /// </summary>
        /// <value>
        /// The remove linked employees.
        /// </value>
        public IEnumerable<int> RemoveLinkedEmployees { get; set; }

        /// <summary>
        /// Gets or sets the add linked employees.
        /// </summary>
        /// <value>
        /// The add linked employees.
        /// </value>
        public IEnumerable<int> AddLinkedEmployees { get; set; }

        /// <summary>
        /// Gets or sets the exempt list.
        /// </summary>
        /// <value>
        /// The exempt list.
        /// </value>
        public IEnumerable<Tuple<int, int>> ExemptList { get; set; }

        /// <summary>
        /// Gets the selected employees.
        /// </summary>
        /// <value>
        /// The selected employees.
        /// </value>
        public IEnumerable<int> SelectedEmployees { get; internal set; }

        /// <summary>
        /// Gets or sets the wages payroll category.
        /// </summary>
        /// <value>
        /// The wages payroll category.
        /// </value>
        public IPayrollCategoryBase WagesPayrollCategory { get; set; }

        /// <summary>
        /// Gets or sets the limit payroll category.
        /// </summary>
        /// <value>
        /// The limit payroll category.
        /// </value>
        public IPayrollCategoryBase LimitPayrollCategory { get; set; }

        /// <summary>
        /// Gets the expense exemption payroll category validation rules.
        /// </summary>
        /// <value>
        /// The expense exemption payroll category validation rules.
        /// </value>
        public IEnumerable<IBusinessRuleDescriptor> ExpensePayrollCategoryRules { get; internal set; }
    }
}
