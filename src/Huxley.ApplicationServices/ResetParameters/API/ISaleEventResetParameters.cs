using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.ApplicationServices.ResetParameters.API
{
    /// <summary>
    /// What a SaleEvent container starts from when it is reset: the card, the record it is loaded from and how.
    /// </summary>
    public interface ISaleEventResetParameters
    {
        int SaleId { get; set; }
        int? CardId { get; set; }
        int ActionId { get; set; }
        int BankAccountId { get; set; }
        int LastPaymentMethodId { get; set; }
        int DefaultPaymentMethodId { get; set; }
        ISaleQuote SaleQuote { get; set; }
        ISaleOrder SaleOrder { get; set; }
        IActivitySlipTransaction ActivitySlipTransaction { get; set; }
        LayoutType SessionLayout { get; set; }
        SaleEventContainerLoadingAction LoadingAction { get; set; }
    }
}
