/*
 * Declares the receive items service, which adds no members to its base.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IReceiveItemsContainerService : IObjectContainerBusinessService<IReceiveItemsContainer>
    {
    }
}
