/*
 * Standard container service for job balances, adding no members.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IJobBalancesContainerService : IObjectContainerBusinessService<IJobBalancesContainer>
    {
    }
}
