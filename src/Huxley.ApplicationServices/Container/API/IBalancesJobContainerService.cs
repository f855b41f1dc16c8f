/*
 * Business service for job balances containers that adds no members to its base.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IBalancesJobContainerService : IObjectContainerBusinessService<IBalancesJobContainer>
    {
    }
}
