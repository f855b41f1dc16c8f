// Stand-in for the service layer's event contracts (VALNEVIK.Huxley.Services.API.Events).
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.Services.API.Events
{
    public interface ISAPIPurchaseEvent : IPurchaseEvent
    {
        bool IsFinanciallyEditable { get; }
        object Clone();
    }
}
