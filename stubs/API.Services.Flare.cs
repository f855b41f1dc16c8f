// Stand-in for the product's API model (VALNEVIK.Huxley.API.Services.Flare): the employee benefits service contract.
using VALNEVIK.Huxley.API.Entities.Flare;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Flare
{
    public interface IEmployeeBenefitsService : IService
    {
        IEmployeeBenefitsConsentState GetEmployeeBenefitsConsentState(string userToken, string userId);
        IEmployeeBenefitsUrl GetEmployeeBenefitsUrl(string userToken, string userId);
        IEmployeeBenefitsEmployeeCheck GetEmployeeBenefitsEmployeeCheck(string userToken, string userId);
        IEmployeeBenefitsBackfill EmployeeBenefitsBackfill(string userToken, string userId);
        IEmployeeBenefitsTaskSummary GetEmployeeBenefitsTaskSummary(string userToken, string userId);
    }
}
