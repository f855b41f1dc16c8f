using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.ApplicationServices.ResetParameters.API
{
    /// <summary>
    /// What a SaleOrder container starts from when it is reset: the card, the record it is loaded from and how.
    /// </summary>
    public interface ISaleOrderResetParameters
    {
        int? CardId { get; set; }
        int? ActionId { get; set; }
        int LastPaymentMethodId { get; set; }
        int DefaultPaymentMethodId { get; set; }
        int? SaleId { get; set; }
        ISaleQuote SaleQuote { get; set; }
        LayoutType SessionLayout { get; set; }
    }
}
