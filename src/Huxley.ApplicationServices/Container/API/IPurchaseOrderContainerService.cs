/*
 * Declares the order container service, which adds no members to its base.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPurchaseOrderContainerService : IObjectContainerBusinessService<IPurchaseOrderContainer>
    {
    }
}
