/*
 * Holds a deduction payroll category with two pairs of wages and wages-group categories, one pair
 * named for limits, plus a new exemption reference and the allowable exemption summaries.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IDeductionPayrollCategoryContainer : IObjectContainer
    {
        IDeductionPayrollCategory DeductionPayrollCategory { get; set; }
        /// <summary>
        /// Employee links change through two separate id lists, one to remove and one to add,
        /// rather than through a full replacement list.
        /// </summary>
        IList<int> RemoveLinkedEmployees { get; set; }
        IList<int> AddLinkedEmployees { get; set; }
        IWagesPayrollCategory WagesPayrollCategory { get; set; }
        IWagesGroupPayrollCategory WagesGroupPayrollCategory { get; set; }
        IWagesPayrollCategory LimitPayrollCategory { get; set; }
        IWagesGroupPayrollCategory LimitGroupPayrollCategory { get; set; }
        IDeductionExemptPayrollCategoryRef NewDeductionExemptPayrollCategoryRef { get; set; }
        IList<IDeductionExemptPayrollCategorySummary> AllAllowableExemptions { get; set; }
    }
}
