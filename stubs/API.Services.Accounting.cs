// Stand-in for the product's API model (VALNEVIK.Huxley.API.Services.Accounting).
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface ISaleEventService : IBusinessObjectService<ISaleEvent>
    {
    }
}
