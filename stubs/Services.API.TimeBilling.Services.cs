// Stand-in for the service layer's time billing services (VALNEVIK.Huxley.Services.API.TimeBilling.Services).
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.Services.API.TimeBilling.Services
{
    public interface IActivitySlipTransactionService : IService
    {
        IActivitySlipTransactionLine GetNewLine(int activitySlipId, decimal amount, decimal units);
    }
}
