/*
 * Builds superannuation payroll category containers, with one pair of methods for each of the
 * three kinds: expense, deduction after tax and deduction before tax. In each pair, GetNew returns
 * a composite for a new category and GetById returns one for the category with the given id. Both
 * methods load against the given object set versions, so callers pick the method that matches the
 * kind of category being opened.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISuperannuationPayrollCategoryContainerService : IObjectContainerBusinessService<ISuperannuationPayrollCategoryContainer>
    {
        ICompositeObject<ISuperannuationPayrollCategoryContainer> GetNewSuperannuationExpenseServiceContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions);
        ICompositeObject<ISuperannuationPayrollCategoryContainer> GetNewSuperannuationDeductionAfterTaxServiceContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions);
        ICompositeObject<ISuperannuationPayrollCategoryContainer> GetNewSuperannuationDeductionBeforeTaxServiceContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions);
        ICompositeObject<ISuperannuationPayrollCategoryContainer> GetByIdSuperannuationExpenseServiceContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions, int id);
        ICompositeObject<ISuperannuationPayrollCategoryContainer> GetByIdSuperannuationDeductionAfterTaxServiceContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions, int id);
        ICompositeObject<ISuperannuationPayrollCategoryContainer> GetByIdSuperannuationDeductionBeforeTaxServiceContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions, int id);
    }
}
