// Stand-in for the product's API model (VALNEVIK.Huxley.API.Services.TimeBilling): the time billing business services.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.TimeBilling
{
    public interface IActivitySlipService : IBusinessObjectService<IActivitySlip>
    {
        decimal GetCostPerHourByCardId(int cardId);
    }

    public interface IActivityService : IBusinessObjectService<IActivity>
    {
        IActivity GetActivityByIdentifier(string identifier);
    }

    public interface IIntActivityService : IIntBusinessObjectService<IActivity>
    {
        IEnumerable<IActivity> GetMultipleItemsById(IEnumerable<int> ids);
    }

    public interface IIntActivitySlipService : IIntBusinessObjectService<IActivitySlip>
    {
        string GetNextEventId();
    }

    public interface IIntTimeBillingTaskRegistersService : IIntBusinessObjectService<ITimeBillingTaskRegisters> { }
}
