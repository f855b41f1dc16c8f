/*
 * Receive payment entered as one line; adds nothing to the single-line helper.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    public interface IReceivePaymentHelperObject : ISimpleTransferSingleLineHelperObject
    {
    }
}
