// Stand-in for the product's API model (VALNEVIK.Huxley.API.Services.Forms).
using VALNEVIK.Huxley.API.Forms;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Forms
{
    public interface IFormPaymentSettingsService : IService
    {
        IFormPaymentSettings GetFormPaymentSettings();
    }
}
