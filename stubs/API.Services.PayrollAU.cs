// Stand-in for the product's API model (VALNEVIK.Huxley.API.Services.PayrollAU).
using VALNEVIK.Huxley.API.Entities;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.PayrollAU
{
    public interface IPayrollSettingsService : IService
    {
        IPayrollSettings GetPayrollSettings();
    }

    public interface IEmployeePaymentEventService : IBusinessObjectService<IEmployeePaymentEvent> { }
    public interface IPayLiabilityEventService : IBusinessObjectService<IPayLiabilityEvent> { }
    public interface IEmploymentClassificationService : IBusinessObjectService<IEmploymentClassification> { }
    public interface ISuperannuationFundService : IBusinessObjectService<ISuperannuationFund> { }
    public interface IWagesPayrollCategoryService : IBusinessObjectService<IWagesPayrollCategory> { }
    public interface IEntitlementPayrollCategoryService : IBusinessObjectService<IEntitlementPayrollCategory> { }
    public interface ITaxPayrollCategoryService : IBusinessObjectService<ITaxPayrollCategory> { }
    public interface IDeductionPayrollCategoryService : IBusinessObjectService<IDeductionPayrollCategory> { }
    public interface IExpensePayrollCategoryService : IBusinessObjectService<IExpensePayrollCategory> { }
    public interface ISuperannuationDeductionBeforeTaxPayrollCategoryService : IBusinessObjectService<ISuperannuationPayrollCategory> { }
    public interface ISuperannuationDeductionAfterTaxPayrollCategoryService : IBusinessObjectService<ISuperannuationPayrollCategory> { }
    public interface ISuperannuationExpensePayrollCategoryService : IBusinessObjectService<ISuperannuationPayrollCategory> { }
}
