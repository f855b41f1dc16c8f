/*
 * Container business service for the tax code container; it adds no members.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ITaxCodeContainerService : IObjectContainerBusinessService<ITaxCodeContainer>
    {
    }
}
