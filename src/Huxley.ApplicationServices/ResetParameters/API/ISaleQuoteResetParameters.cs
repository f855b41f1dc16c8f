using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.ApplicationServices.ResetParameters.API
{
    /// <summary>
    /// What a SaleQuote container starts from when it is reset: the card, the record it is loaded from and how.
    /// </summary>
    public interface ISaleQuoteResetParameters
    {
        int? CardId { get; set; }
        int ActionId { get; set; }
        bool LoadRecurring { get; set; }
        LayoutType SessionLayout { get; set; }
    }
}
