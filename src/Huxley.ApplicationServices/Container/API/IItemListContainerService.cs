/*
 * Adds a list lookup filtered by item type, description, primary supplier and supplier item
 * number.
 */
using VALNEVIK.Huxley.Presentation.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IItemListContainerService : IObjectContainerBusinessService<IItemListContainer>
    {
        ICompositeObject<IItemListContainer> GetItemListContainer(ItemType itemType, string itemDescription, string primarySupplier, string supplierItemNo);
    }
}
