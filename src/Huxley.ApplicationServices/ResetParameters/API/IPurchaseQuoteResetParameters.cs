namespace VALNEVIK.Huxley.ApplicationServices.ResetParameters.API
{
    /// <summary>
    /// What a PurchaseQuote container starts from when it is reset: the card, the record it is loaded from and how.
    /// </summary>
    public interface IPurchaseQuoteResetParameters
    {
        bool LoadRecurring { get; set; }
        int ActionId { get; set; }
        int? CardId { get; set; }
    }
}
