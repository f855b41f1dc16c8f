// Stand-in for the product's accounting services (VALNEVIK.Huxley.Services.Accounting): the purchase event's process result that the new stack
// answers, and the inventory life-cycle visitor of the business layer, whose rules are not rebuilt (it leaves the orders and items received as they are).
using System;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.DataAccessLayer.Data;

namespace VALNEVIK.Huxley.Services.Accounting.EventManagement
{
    public class PurchaseEventService
    {
        /// <summary>What saving a bill in the new stack gave it: its ids and number.</summary>
        public class PurchaseEventProcessReturn
        {
            public string SavedEventId { get; set; }
            public int? SavedCardId { get; set; }
            public int SavedPurchaseId { get; set; }
            public Guid? SavedLifecycleUid { get; set; }
            public Guid? SavedUid { get; set; }
        }
    }
}

namespace VALNEVIK.Huxley.Services.Accounting.AccountingServices
{
    public class InventoryPurchaseEventLifeCycleVisitor
    {
        public InventoryPurchaseEventLifeCycleVisitor(ICompanyFile companyFile)
        {
        }

        public void ReversePurchaseOrderAndReceiveItemEvent(IDataContext session, IPurchaseEvent purchaseEvent)
        {
        }
    }
}
