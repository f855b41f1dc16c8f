/*
 * Container for editing a superannuation payroll category of one of three kinds: expense,
 * deduction after tax or deduction before tax. It also holds the wages category and wages group
 * the category refers to, and a second pair used as its calculation basis.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISuperannuationPayrollCategoryContainer : IObjectContainer
    {
        ISuperannuationPayrollCategory SuperannuationPayrollCategory { get; set; }
        ISuperannuationDeductionAfterTaxPayrollCategory SuperannuationDeductionAfterTaxPayrollCategory { get; set; }
        ISuperannuationDeductionBeforeTaxPayrollCategory SuperannuationDeductionBeforeTaxPayrollCategory { get; set; }
        IWagesPayrollCategory WagesPayrollCategory { get; set; }
        IWagesGroupPayrollCategory WagesGroupPayrollCategory { get; set; }
        IWagesPayrollCategory CalculationBasisWagesPayrollCategory { get; set; }
        IWagesGroupPayrollCategory CalculationBasisWagesGroupPayrollCategory { get; set; }
        /// <summary>
        /// The linked employees are given as int ids. The selected set is read-only, while
        /// AddLinkedEmployees and RemoveLinkedEmployees carry separate lists of ids to link and to
        /// unlink.
        /// </summary>
        ReadOnlyCollection<int> SelectedLinkedEmployees { get; set; }
        IEnumerable<int> RemoveLinkedEmployees { get; set; }
        IEnumerable<int> AddLinkedEmployees { get; set; }
    }
}
