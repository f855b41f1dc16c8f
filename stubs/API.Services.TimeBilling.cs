// Stand-in for the product's API model (VALNEVIK.Huxley.API.Services.TimeBilling): the time billing business services.
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.TimeBilling
{
    public interface IActivitySlipService : IBusinessObjectService<IActivitySlip> { }
}
