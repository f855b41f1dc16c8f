// Stand-in for the service layer's payroll services (VALNEVIK.Huxley.Services.API.PayrollAU.Services).
using VALNEVIK.Huxley.API.Services.PayrollAU;

namespace VALNEVIK.Huxley.Services.API.PayrollAU.Services
{
    public interface ISAPIPayrollSettingsService : IPayrollSettingsService
    {
    }
}
