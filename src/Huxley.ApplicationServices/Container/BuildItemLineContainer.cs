using System;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
  /// <summary>
  /// Container class for the BuildItemLine Wrapper
  /// </summary>
  [Serializable]
  internal class BuildItemLineContainer : IBuildItemLineContainer
  {
    /// <summary>
    /// Model represents a particular item
    /// </summary>
    public IItemLookup ItemLookup { get; internal set; }

    /// <summary>
    /// On-hand quantity of the item
    /// </summary>
    public Decimal OnHand { get; internal set; }

    /// <summary>
    /// Gets or sets the current value.
    /// </summary>
    /// <value>The current value.</value>
    public Decimal CurrentValue { get; internal set; }

    /// <summary>
    /// Gets or sets the inventory account id.
    /// </summary>
    /// <value>The inventory account id.</value>
    public int? InventoryAccountId { get; internal set; }
    
    /// <summary>
    /// Description of the default receive location
    /// </summary>
    public ILocationLookup DefaultReceiveLocation { get; internal set; }

    /// <summary>
    /// Description of the default sell location
    /// </summary>
    public ILocationLookup DefaultSellLocation { get; internal set; }
  }
}
