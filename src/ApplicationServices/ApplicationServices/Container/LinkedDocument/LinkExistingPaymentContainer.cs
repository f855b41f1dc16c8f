/*
 * Holds a payment event filter and the payment event projections found; the link-existing-payment
 * service fills in the list.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Projections;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    public class LinkExistingPaymentContainer : ILinkExistingPaymentContainer
    {
        public IGetPaymentEventsFilter Filter { get; set; }
        public IList<IPaymentEventProjection> PaymentEvents { get; set; }
    }
}
