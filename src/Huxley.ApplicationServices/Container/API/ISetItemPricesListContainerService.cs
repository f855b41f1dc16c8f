/*
 * Declares the set item prices list service, which adds nothing to its base.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISetItemPricesListContainerService : IObjectContainerBusinessService<ISetItemPricesListContainer>
    {
    }
}
