// Stand-in for the service layer's payroll services (VALNEVIK.Huxley.Services.API.PayrollAU.Services).
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.PayrollAU;

namespace VALNEVIK.Huxley.Services.API.PayrollAU.Services
{
    public interface ISAPIPayrollSettingsService : IPayrollSettingsService
    {
    }

    public interface ISAPIEmployeePaymentEventService : IEmployeePaymentEventService
    {
        IEmployeePaymentEvent GetItemById(IDataSession session, int id);
        void SetChequeAlreadyPrinted(List<int> ids, List<string> chequeNumbers);
    }

    public interface ISAPIPayRunService : IPayRunService
    {
        IEnumerable<IEmployeePayEvent> GetUnsentPayEvents(IDataSession session);
    }

    public interface ISAPIEntitlementPayrollCategoryService : IIntBusinessObjectService<IEntitlementPayrollCategory> { }
    public interface ISAPIExpensePayrollCategoryService : IIntBusinessObjectService<IExpensePayrollCategory> { }
}
