// Stand-in for the service layer's event contracts (VALNEVIK.Huxley.Services.API.Events).
// Stand-in for the service layer's event contracts (VALNEVIK.Huxley.Services.API.Events): what the business layer adds to the API's events.
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.Services.API.Events
{
    public interface ISAPIPurchaseEvent : IPurchaseEvent
    {
        bool IsFinanciallyEditable { get; }
        object Clone();
    }

    public interface ISAPICashPaymentEvent : ICashPaymentEvent
    {
        bool DateOccurredIs13Period { get; set; }
        bool UseSuppliedUid { get; set; }
        int? SourceTemplateId { get; set; }
        object Clone();
    }

    public interface ISAPICashReceiptEvent : ICashReceiptEvent
    {
        bool DateOccurredIs13Period { get; set; }
        int? SourceTemplateId { get; set; }
        object Clone();
    }

    public interface ISAPIGeneralAccountingEvent : IGeneralAccountingEvent
    {
        int? SourceTemplateId { get; set; }
    }

    public interface ISAPISaleEvent : ISaleEvent
    {
        bool IsFinanciallyEditable { get; }
        object Clone();
    }

    public interface ISAPISettleSaleReturnEvent : ISettleSaleReturnEvent
    {
        int SaleEventId { get; set; }
    }
}
