/*
 * A one-line transfer that also carries the id and memo of its payment.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    public interface ISimpleTransferWithPaymentHelperObject : ISimpleTransferSingleLineHelperObject
    {
        string PaymentEventId { get; set; }
        string PaymentMemo { get; set; }
    }
}
