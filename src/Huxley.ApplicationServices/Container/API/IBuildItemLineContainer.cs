using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>
    /// What the build items screen shows of a component item: its lookup, stock on hand and value, and its default locations.
    /// </summary>
    public interface IBuildItemLineContainer
    {
        IItemLookup ItemLookup { get; }
        decimal OnHand { get; }
        decimal CurrentValue { get; }
        int? InventoryAccountId { get; }
        ILocationLookup DefaultReceiveLocation { get; }
        ILocationLookup DefaultSellLocation { get; }
    }
}
