namespace VALNEVIK.Huxley.ApplicationServices.Core
{
    /// <summary>A bill as the find purchases screen lists it.</summary>
    public interface IFindPurchasesHelperObject
    {
        int PurchaseId { get; }
        string PurchaseEventId { get; }
        decimal? Amount { get; }
        string CardName { get; }
    }
}
