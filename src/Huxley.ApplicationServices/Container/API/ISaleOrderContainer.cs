/*
 * Holds a sale order or the template it is edited as, the quote it was converted from and the next
 * order numbers. It also holds a payment made today with its method, its details and the accounts
 * it may go to.
 */
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>A sale order with a deposit paid today, or the recurring template it is edited as.</summary>
    public interface ISaleOrderContainer : ISaleContainer
    {
        ISaleOrder SaleOrder { get; set; }
        ISaleOrderTemplate TemplateSource { get; set; }
        ISaleQuote ConvertedSaleQuote { get; set; }
        string NextSaleOrderId { get; set; }
        string NextMiscSaleOrderId { get; set; }
        /// <summary>
        /// PaidToday is a plain decimal; PaidTodayForeign is nullable and may be absent.
        /// </summary>
        decimal PaidToday { get; set; }
        decimal? PaidTodayForeign { get; set; }
        IPaymentDetails PaymentDetails { get; set; }
        bool IsUpdateCustomerPaymentDetails { get; set; }
        bool IsPaymentBankAccount { get; set; }
        int PaymentMethodId { get; set; }
        IPaymentMethod PaymentMethod { get; set; }
        IAccountLookup BankAccount { get; set; }
        IAccountLookup UndepositedFundsAccount { get; set; }
    }
}
