/*
 * Uses the generic business service for opening-balance containers unchanged, adding no members.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IESAAccountsContainerService : IObjectContainerBusinessService<IESAAccountsContainer>
    {
    }
}
