/*
 * Receive-payment helper type that adds no members to its single-line transfer base.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    public class ReceivePaymentHelperObject : SimpleTransferSingleLineHelperObject, IReceivePaymentHelperObject
    {
    }
}
