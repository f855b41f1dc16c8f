/*
 * A serializable data holder for editing a superannuation payroll category. It carries the
 * category, its related before- and after-tax deduction categories, and the wages categories and
 * groups, including those used as the calculation basis. It also holds employee ids that are
 * selected as linked, to remove and to add. It has no behaviour.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using System;
using System.Collections.ObjectModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class SuperannuationPayrollCategoryContainer : ISuperannuationPayrollCategoryContainer
    {
        public ISuperannuationPayrollCategory SuperannuationPayrollCategory { get; set; }

        public ISuperannuationDeductionAfterTaxPayrollCategory SuperannuationDeductionAfterTaxPayrollCategory { get; set; }

        public ISuperannuationDeductionBeforeTaxPayrollCategory SuperannuationDeductionBeforeTaxPayrollCategory { get; set; }

        public IWagesPayrollCategory WagesPayrollCategory { get; set; }

        public IWagesGroupPayrollCategory WagesGroupPayrollCategory { get; set; }

        public IWagesPayrollCategory CalculationBasisWagesPayrollCategory { get; set; }

        public IWagesGroupPayrollCategory CalculationBasisWagesGroupPayrollCategory { get; set; }

        public ReadOnlyCollection<int> SelectedLinkedEmployees { get; set; }

        public IEnumerable<int> RemoveLinkedEmployees { get; set; }

        public IEnumerable<int> AddLinkedEmployees { get; set; }
    }
}
