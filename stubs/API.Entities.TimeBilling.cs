// Stand-in for the product's API model (VALNEVIK.Huxley.API.Entities.TimeBilling).
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.Entities.TimeBilling
{
    public interface IActivity : IAggregateRoot
    {
    }

    public interface IActivitySlip : IAggregateRoot
    {
        int? JobId { get; set; }
    }

    public interface IActivitySlipTransaction : IAggregateRoot
    {
    }
}
