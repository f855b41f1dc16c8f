// Stand-in for the product's API model (VALNEVIK.Huxley.API.MSuper).
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.MSuper
{
    public interface IPayDirectRegistrationStatus
    {
        PayDirectRegistrationStatus PayDirectRegistrationStatus { get; }
    }
}
