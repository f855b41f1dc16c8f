namespace VALNEVIK.Huxley.ApplicationServices.Core
{
    /// <summary>A sale as the find sales screen lists it.</summary>
    public interface IFindSalesHelperObject
    {
        int SaleId { get; }
        string SaleEventId { get; }
        decimal? Amount { get; }
        string CardName { get; }
    }
}
