/*
 * Declares the sale order service, which adds nothing to its base.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISaleOrderContainerService : IObjectContainerBusinessService<ISaleOrderContainer>
    {
    }
}
