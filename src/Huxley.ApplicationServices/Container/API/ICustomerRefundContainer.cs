/*
 * Holds a pay-refund event beside settable sequences of cash receipt events and cash payment
 * events.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Events;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICustomerRefundContainer : IObjectContainer
    {
        IPayRefundEvent PayRefund { get; set; }
        IEnumerable<ICashReceiptEvent> CashReceipts { get; set; }
        IEnumerable<ICashPaymentEvent> CashPayments { get; set; }
    }
}
