// Stand-in for the product's API model (VALNEVIK.Huxley.API.Entities.Events): the events refunds are paid with.
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.Entities.Events
{
    public interface IPayRefundEvent : IAggregateRoot
    {
        string EventId { get; set; }
        TransactionSourceOption? RefundSource { get; set; }
        int? CardId { get; set; }
        global::System.DateTime DateOccurred { get; set; }
        bool ChequeAlreadyPrinted { get; set; }
    }
}
