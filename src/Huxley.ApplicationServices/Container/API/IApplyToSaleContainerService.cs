/*
 * Business service for apply-to-sale containers that adds no members to its base.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IApplyToSaleContainerService : IObjectContainerBusinessService<IApplyToSaleContainer>
    {
    }
}
