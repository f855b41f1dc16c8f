/*
 * Uses the generic business service for count-inventory containers unchanged, adding no members.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICountInventoryContainerService : IObjectContainerBusinessService<ICountInventoryContainer>
    {
    }
}
