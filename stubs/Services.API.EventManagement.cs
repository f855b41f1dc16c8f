// Stand-in for the service layer's event services (VALNEVIK.Huxley.Services.API.EventManagement).
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.Services.API.EventManagement
{
    public interface ISAPIInventoryAdjustmentEventService : IIntBusinessObjectService<IInventoryAdjustmentEvent>
    {
        bool IsFinanciallyEditable(IInventoryAdjustmentEvent inventoryAdjustmentEvent);
        string GetNextEventId();
        IInventoryAdjustmentEventLine GetNewLine();
        IInventoryAdjustmentEvent GetReversal(IInventoryAdjustmentEvent inventoryAdjustmentEvent);
    }
}
