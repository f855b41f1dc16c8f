namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>Whether receiving more than was ordered also saves a new order for the extra items, and receives them.</summary>
    public enum SavePurchaseOrderReceiveItem
    {
        False,
        True
    }
}
