/*
 * Carries a sale order with the template and quote it came from, the next order ids, and a payment
 * taken today. The payment comes with its amount, its method both by id and as an object, its
 * details, and the bank or undeposited funds account. Card, layouts and slip data come from
 * SaleContainer.
 */
using System;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class SaleOrderContainer : SaleContainer, ISaleOrderContainer
    {
        public ISaleOrder SaleOrder { get; set; }
        public ISaleOrderTemplate TemplateSource { get; set; }
        public ISaleQuote ConvertedSaleQuote { get; set; }
        public string NextSaleOrderId { get; set; }
        public string NextMiscSaleOrderId { get; set; }
        public decimal PaidToday { get; set; }
        public decimal? PaidTodayForeign { get; set; }
        public IPaymentDetails PaymentDetails { get; set; }
        public bool IsUpdateCustomerPaymentDetails { get; set; }
        public bool IsPaymentBankAccount { get; set; }
        public int PaymentMethodId { get; set; }
        public IPaymentMethod PaymentMethod { get; set; }
        public IAccountLookup BankAccount { get; set; }
        public IAccountLookup UndepositedFundsAccount { get; set; }
    }
}
